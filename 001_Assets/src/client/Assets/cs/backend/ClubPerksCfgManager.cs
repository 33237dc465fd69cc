/*
 * Answers questions about club perk events against the current Pacific time: which event is
 * running, which one ended last, which starts next, and which perk config matches an id. The event
 * getters return null when the perk feature flag is off or no event list is available. They parse
 * each event's start and end strings the same way, and log and skip any entry whose time fails to
 * parse. The scans expect the event list to be in chronological order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClubPerksCfgManager {
	private static ClubPerksCfgManager inst;
	/// <summary>
	/// Lazy singleton, created on first access.
	/// </summary>
	public static ClubPerksCfgManager Inst { get{ if(inst == null) inst = new ClubPerksCfgManager(); return inst;} }
	
	/// <summary>
	/// Linear scan of the perk table where the first match wins, so a duplicate perk id hides later
	/// entries; a miss logs an error and returns null, so callers must null-check.
	/// </summary>
	public PerkCfgData GetPerkById(string perkId) {
		foreach(PerkCfgData data in ClubPerksDBCfg.Inst.perks) {
			if(data.perkId == perkId)
				return data;
		}
		TPL.Error("no perk for perk id "+perkId, TPL.Topic.CLUBS);
		return null;
	}
	
	/// <summary>
	/// Only considers events this club is eligible for by AB cohort, unlike CurrentEventGroupId,
	/// and returns null when the club id is not cached.
	/// </summary>
	public ClubPerksEventsCfg.EventData CurrentEvent{
		get{
			if(!ClubsCfg.Inst || !ClubsCfg.Inst.PERK_FEATURE_ON)
				return null;
			DateTime pacificNow = CurrentTime.Now();
			List<ClubPerksEventsCfg.EventData> events = ClubPerksEventsCfg.Inst.GetEvents();
			if(events == null)
				return null;
			foreach(var data in events) {
				try{
					DateTime startTime = TimeUtils.GetDateTimeFromString(data.startTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					DateTime endTime = TimeUtils.GetDateTimeFromString(data.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					// Both bounds are exclusive: for an event from 10:00 to 18:00 Pacific, a time
					// of exactly 10:00 or 18:00 finds no current event, while 10:01 returns it.
					if(startTime.CompareTo(pacificNow) < 0 && endTime.CompareTo(pacificNow) > 0)
						return data;
				}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
			}
			return null;
		}	
	}

	// the player's club perks of the event running now
	public ClubPerksModel CurrentClubPerks {
		get{
			// A cached model from an ended event is dropped here because its group id no longer
			// matches the running event's group.
			ClubPerksModel perks = ClubsCachedDataCenter.Inst.GetCurrentClubPerksModelEvenExpired();
			if(perks == null || perks.eventGroupId != CurrentEventGroupId)
				return null;
			return perks;
		}
	}

	public string CurrentEventGroupId {
		get{
			if(!ClubsCfg.Inst || !ClubsCfg.Inst.PERK_FEATURE_ON)
				return null;

			// Scans every event regardless of cohort, so the group id returned does not depend on
			// which AB cohort the club is in.
			List<ClubPerksEventsCfg.EventData> events = ClubPerksEventsCfg.Inst.GetAllEventsRegardlessClubABGroup(); 

			if(events == null || events.Count == 0)
				return null;
			
			DateTime pacificNow = CurrentTime.Now();
			
			foreach(var data in events){
				try{
					DateTime startTime = TimeUtils.GetDateTimeFromString(data.startTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					DateTime endTime = TimeUtils.GetDateTimeFromString(data.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					if(startTime.CompareTo(pacificNow) < 0 && endTime.CompareTo(pacificNow) > 0)
						return data.eventGroupId;
				}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
			}
			
			return null;
		}	
	}
	
	public string PreviousEventGroupId {
		get{
			if(!ClubsCfg.Inst || !ClubsCfg.Inst.PERK_FEATURE_ON)
				return null;
			
			List<ClubPerksEventsCfg.EventData> events = ClubPerksEventsCfg.Inst.GetAllEventsRegardlessClubABGroup();

			if(events == null || events.Count == 0)
				return null;
			
			ClubPerksEventsCfg.EventData prevData = null;
			DateTime pacificNow = CurrentTime.Now();
			
			// Walks forward remembering the last event that has ended; the first event not yet
			// ended stops the walk and yields the one before it. With ends on the 1st, 8th and
			// 15th and now on the 10th, the 8th's group is returned. An event ending exactly now
			// counts as ended.
			foreach(var data in events){
				try{
					DateTime endTime = TimeUtils.GetDateTimeFromString(data.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					if(endTime.CompareTo(pacificNow) <= 0)
						prevData = data;
					else
						return prevData != null ? prevData.eventGroupId : null;
				}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
			}
			
			return null;
		}	
	}
	
	public ClubPerksEventsCfg.EventData PreviousEvent{
		get{
			if(!ClubsCfg.Inst || !ClubsCfg.Inst.PERK_FEATURE_ON)
				return null;
			
			ClubPerksEventsCfg.EventData prevData = null;
			DateTime pacificNow = CurrentTime.Now();
			List<ClubPerksEventsCfg.EventData> events = ClubPerksEventsCfg.Inst.GetEvents();
			if(events == null)
				return null;
			foreach(var data in events){
				try{
					DateTime endTime = TimeUtils.GetDateTimeFromString(data.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					if(endTime.CompareTo(pacificNow) <= 0)
						prevData = data;
					else
						return prevData;
				}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
			}
			// Reached when every eligible event has ended, so the last one in the list is
			// returned.
			return prevData;
		}	
	}
	
	public ClubPerksEventsCfg.EventData NextEvent{
		get{
			if(!ClubsCfg.Inst || !ClubsCfg.Inst.PERK_FEATURE_ON)
				return null;
			
			ClubPerksEventsCfg.EventData nxtEvent = null;
			List<ClubPerksEventsCfg.EventData> events = ClubPerksEventsCfg.Inst.GetEvents();
			if(events == null)
				return null;
			
			DateTime pacificNow = CurrentTime.Now();
			foreach(var data in events){
				try{
					DateTime startTime = TimeUtils.GetDateTimeFromString(data.startTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
					// Start must be strictly after now, so a running event is never returned as
					// next.
					if(startTime.CompareTo(pacificNow) > 0){
						nxtEvent = data;
						break;
					}
				}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
			}
			
			return nxtEvent;
		}	
	}

	public DateTime ParseEventTime(string eventTime){
		try{
			return TimeUtils.GetDateTimeFromString(eventTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
		}catch(FormatException fe) { TPL.Error(fe, TPL.Topic.CLUBS); }
		// An unparseable time becomes DateTime.MaxValue, so it compares as never reached instead
		// of throwing.
		return DateTime.MaxValue;
	}
	
	/// <summary>
	/// Null when no eligible event is running.
	/// </summary>
	public ClubPerksEventsCfg.TributeCfg GetTributeCfg(){
		ClubPerksEventsCfg.EventData data = CurrentEvent;
		if( data ==  null)
			return null;
		return data.tributeCfg;
	}
}
