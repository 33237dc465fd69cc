using UnityEngine;

// The popup that tells the player the rank reached in the ended leaderboard event and the coins it won.
public class LeaderboardRewardUI : MonoBehaviour
{
	public static LeaderboardRewardUI Inst;

	public GameObject panel;
	public TextField rankText;
	public TextField rewardText;

	void Awake ()
	{
		Inst = this;
	}

	void OnDestroy ()
	{
		if (Inst == this) {
			Inst = null;
		}
	}

	public void ShowReward (int rank, int rewardAmount)
	{
		rankText.DrawLocalizedText ("#" + rank);
		rewardText.DrawLocalizedText (string.Format ("{0:n0}", rewardAmount));
		panel.SetActive (true);
	}
}
