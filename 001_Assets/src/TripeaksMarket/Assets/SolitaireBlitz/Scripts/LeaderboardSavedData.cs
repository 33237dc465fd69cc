using System.Collections.Generic;

// What the player keeps of the leaderboard events (saved by LeaderboardEventPlayerDB).
[System.Serializable]
public class LeaderboardSavedData
{
	public int pendingTokenReward;
	public LeaderboardPlayerInfo playerInfo;
	public List<LeaderboardEventPlayerData> eventPlayerDatas = new List<LeaderboardEventPlayerData>();

	// the player's data for the event running now (null when none runs)
	public LeaderboardEventPlayerData GetOrCreateCurrentEventPlayerData()
	{
		LeaderboardEventStaticData currentEvent = LeaderboardEventStaticDB.Inst.GetCurrentEvent();
		if (currentEvent == null)
		{
			return null;
		}
		foreach (LeaderboardEventPlayerData data in eventPlayerDatas)
		{
			if (data.eventId == currentEvent.eventId)
			{
				return data;
			}
		}
		LeaderboardEventPlayerData created = new LeaderboardEventPlayerData(currentEvent.eventId);
		eventPlayerDatas.Add(created);
		return created;
	}

	// the player's data for the latest event that is over (unrewardedOnly: one not rewarded yet), or null
	public LeaderboardEventPlayerData GetRewardableEventPlayerData(bool unrewardedOnly)
	{
		for (int i = eventPlayerDatas.Count - 1; i >= 0; i--)
		{
			LeaderboardEventPlayerData data = eventPlayerDatas[i];
			LeaderboardEventStaticData eventData = data.GetEventData();
			if (eventData != null && eventData.IsOver() && !(unrewardedOnly && data.rewarded))
			{
				return data;
			}
		}
		return null;
	}
}
