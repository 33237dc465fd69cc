using System.Collections.Generic;

public static class SocialUtils
{
	// scores the friends that play the game (their Facebook entry carries the game's score)
	public static void FillScoreTableForOrderingFriends(Dictionary<Dictionary<string, object>, int> scoreTable)
	{
		foreach (FriendData friend in SocialManager.Inst.friendsData)
		{
			object score;
			if (friend.dict != null && friend.dict.TryGetValue("score", out score))
			{
				scoreTable[friend.dict] = System.Convert.ToInt32(score);
			}
		}
	}
}
