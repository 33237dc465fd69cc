/*
 * A Unity component that saves the player data when the app pauses or quits and starts a network
 * sync on resume. Awake stores the instance in a static field and records the frame, so a resume
 * callback arriving on that same frame is ignored.
 */
using Ixviro.V1_0;
using UnityEngine;

public class PlayerDataCohortMgr : MonoBehaviour
{
    public static readonly int DISABLED = 0;

	public int status = DISABLED;

    public static PlayerDataCohortMgr inst;
    private int awakeFrame = 0;

    public static readonly int WRITE_ONLY = 1;
    public static readonly int FULL_USE = 2;

	private void Awake()
	{
        PlayerDataCohortMgr.inst = this;
        awakeFrame = Time.frameCount;
	}

    private void OnDestroy()
    {
        PlayerDataCohortMgr.inst = null;
    }

    private void OnApplicationPause(bool pause)
	{
        if (!pause && Time.frameCount == awakeFrame)
        {
            return;
        }

        PlayerData.Log("PlayerDataCohortMgr.OnApplicationPause: " + pause);

        if (pause)
        {
            PlayerData.Save();
        }
        else
        {
            PlayerData.Log("GAENewtorkUtil.Sync from resume");

            // check if Facebook is logged in and are synced
            // if logged in sync, but facebookid is not synced do not try to sync and log a message
            if(Facebook.Unity.FB.IsLoggedIn)
            {
                PlayerData playerData = PlayerData.GetPlayerData();
                // On resume, if the SDK reports a login but the stored facebookId differs from its
                // user id, the sync is skipped because that login's sync has not finished.
                if(FacebookAPI.SafeUserId != playerData.facebookId)
                {
                    PlayerData.Log("GAENetworkUtil.Sync do not sync here because FB sync hasn't been finished");
                    return;
                }
            }

            CertificateUtils.EnsureValidationHooked();
            GAENetworkUtil.Inst.Sync();
        }
	}

    private void OnApplicationQuit() { PlayerData.Save(); }
}
