using System;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ClubPerksEventsCfg : ScriptableObject {
	public static ClubPerksEventsCfg Inst{get{return TripeaksGlobals.Inst.clubEventsCfg;}}

	[SerializeField] EventData[] events;

	
	public List<ClubPerksEventsCfg.EventData> GetEvents(){
		string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
		if(string.IsNullOrEmpty(clubId))
			return null;

		List<EventData> list = new List<EventData>();
		
		foreach(var data in events){
			if(data.IsEligible(clubId))
				list.Add(data);
		}
		
		return list;
	}

	public List<ClubPerksEventsCfg.EventData> GetAllEventsRegardlessClubABGroup(){
		return new List<EventData> (events);
	}


	public ClubPerksEventsCfg.EventData GetEvent(string eventId){
		foreach(var data in events){
			if(eventId == data.eventId)
				return data;
		}
		return null;
	}
	
	[System.Serializable]
	public class EventData{
		public string eventId;
		public string eventGroupId;		//this eventGroupId is the unique ID for a group of events (multiple events which share the same time and schedule)
		public string startTime;
		public string endTime;
		public string[] perkIds;
		public string topClubRewardTiers_DEBUG;								//this is for debugging convenience, not using on client
		public TopClubRewardTier[] topClubRewardTiers;
		public string bannerTitle;
		public string bannerUrl;
		public int topMembers;								//top member count
		public float volcanoMax;							//Volcano's max number (max is 100)
		public float volcanoResetPoint;						//after erupt, volcano's max would reset to this number
		public int volcanoCoolDownMax;						//how long is the cooldown
		public int volcanoTributeDecrement;					//every tribute's decrement
		public float volcanoIgnitePoint;					//Volcano's ignite point (when volcano reach this point, Igniter Onslaught perk will be activatd, People will get larger amount tributes when this effect on )
		public float coinToContribution; 					//every coin, how much contribution that player would get
		public float tributeToContribution; 				//every tribute, how much contribution that player would get
		public int winLevelTributeTimes;					//every win, how many times tribute agiants Volcano
		public VolcanoSpeed[] volcanoSpeedInfo;
		public string clubAbTestName;
		public string clubAbTestCohort;
		public string ver;
		public TributeCfg tributeCfg;
		public EventBoosterCfg boosterCfg;
		
		public TopClubRewardTier[] TopClubRewardTiers {
			get {
				return topClubRewardTiers;
			}
		}
		
		public int TopClubCount {
			get {
				int topClubCount = 0;
				if(TopClubRewardTiers != null) {
					foreach(TopClubRewardTier tier in TopClubRewardTiers) {
						if(tier == null)
							continue;
						topClubCount = topClubCount >= tier.maxRank ? topClubCount : tier.maxRank;
					}
				}
				return topClubCount;
			}
		}

		public bool IsEligible(string clubId) {
			ClubModel club = ClubsCachedDataCenter.Inst.MyClub;
			if (club == null)
				return false;
			if(string.IsNullOrEmpty(clubAbTestName) || string.IsNullOrEmpty(clubAbTestCohort))
				return true;
			return club.IsInClubCohort(clubAbTestName,clubAbTestCohort);
		}

		public int HoursIntoEvent {
			get {
				DateTime now = CurrentTime.Now();
				DateTime eventTime = TimeUtils.GetDateTimeFromString(this.startTime,TimeUtils.DefaultTimeZone.Pacific,TimeUtils.DefaultTime.Min);
				return (int)(now - eventTime).TotalHours;
			}
		}
	}
	
	[System.Serializable]
	public class VolcanoSpeed {
		public float speed;						//speed by second
		public float seg;						//if seg = 12, then hour 1 to 12 will share the [speed] value
		public float totalHours;
	}
	
	[System.Serializable]
	public class TributeCfg {
		public int maxProgressSections;
		public int minLevelsPerSection;
		public int reducingCostInteval = 5;
		public int minTributeRefreshCoinCost = 1000;
		public int reducingCost = 400;
		public int tributeCount = 3;
		public int incompleteRefreshTimerInMinutes;
		public int completeReplenishTimerInMinutes;
		public int tributeRefreshCoinCost;
		public int SecsToRefreshOnComplete{
			get{
				return completeReplenishTimerInMinutes*60;
			}
		}
		public int SecsToRefreshOnIncomplete{
			get{
				return incompleteRefreshTimerInMinutes*60;
			}
		}
	}
	
	[System.Serializable]
	public class EventBoosterCfg {
		public float triggerPoint;
		public float triggerEffect = 0.2f;
	}
}
