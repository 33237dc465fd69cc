using System;
using System.Collections.Generic;
using UnityEngine;

public class GoalSyncNamespace : SyncDataPlayerNamespace
{
	private static GoalSyncNamespace inst;

	// Variables to hold sync state on the player
	public SyncListData		goals				= new SyncListData();
	public SyncListData		displayIds			= new SyncListData();
	public SyncPrimitiveData<int>	lastActivateDay		= new SyncPrimitiveData<int>();
	public SyncPrimitiveData<int>	lastActivateMonth	= new SyncPrimitiveData<int>();
	public SyncPrimitiveData<int>	lastActivateYear	= new SyncPrimitiveData<int>();
	public SyncDictData 	goalTypes = new SyncDictData();
	public SyncDictData 	goalSlots = new SyncDictData();
	public SyncIntData		dailySlotGoalsCompleted = new SyncIntData();

	// This is the singleton instance. It is loaded from local storage and if not found a new one is created.
	public static GoalSyncNamespace	Inst
	{
		get
		{
			if (inst == null)
			{
				GamePrefs.Load(ref inst);
				inst.PostDeserialization();
			}
			return inst;
		}
	}

	public TimeSpan GetRemainingTime()
	{
		DateTime now = CurrentTime.Now();
		TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(now);
		now = now.Add (offset);
		DateTime activateTime;
		if (lastActivateYear.Data == 0 || lastActivateMonth.Data == 0 || lastActivateDay.Data == 0)
		{
			activateTime = new DateTime (1, 1, 1);
		}
		else
		{
			activateTime = new DateTime (lastActivateYear.Data, lastActivateMonth.Data, lastActivateDay.Data).AddDays (1);
		}

		TimeSpan remain = activateTime.Subtract (now);
		if (remain.Ticks >= 0)
			return remain;
		else
			return new TimeSpan (0, 0, 0);
	}

	public TimeSpan TimeSinceLastActivation()
	{
		DateTime now = CurrentTime.Now();
		TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(now);
		now = now.Add (offset);
		DateTime activateTime;
		if (lastActivateYear.Data == 0 || lastActivateMonth.Data == 0 || lastActivateDay.Data == 0)
		{
			activateTime = new DateTime (1, 1, 1);
		}
		else
		{
			activateTime = new DateTime (lastActivateYear.Data, lastActivateMonth.Data, lastActivateDay.Data);
		}

		return now.Subtract (activateTime);
	}

	public void ResetQuestTimer(int numDays)
	{
		DateTime activateTime = new DateTime (lastActivateYear.Data, lastActivateMonth.Data, lastActivateDay.Data);
		activateTime = activateTime.Subtract (new TimeSpan (numDays, 0, 0, 0));
		lastActivateYear.Data = activateTime.Year;
		lastActivateMonth.Data = activateTime.Month;
		lastActivateDay.Data = activateTime.Day;
	}

	public GoalSyncBaseData ActivateSpecificGoal(string goalId, GoalSlotSyncData slotData = null)
	{
		if (slotData == null)
		{
			List<GoalSyncBaseData> activeGoals = GetActiveGoals ();
			//Don't activate if too many are already active
			if (activeGoals.Count >= GoalDataDB.Inst.maxNumConcurrentGoals)
			{
				return null;
			}
		}

		return ActivateGoal (slotData, goalId);
	}

	public void ActivateTimers()
	{
		List<GoalSyncBaseData> activeGoals = GetActiveGoals ();
		foreach (GoalSyncBaseData goal in activeGoals)
		{
			GoalTimedSyncData timedGoal = goal as GoalTimedSyncData;
			if (timedGoal != null && !timedGoal.IsTimerActive())
			{
				timedGoal.ActivateTimer ();
			}
		}
	}


	private bool IsClubMember()
	{
		bool isMember = false;

		string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall ();

		if (clubId != null)
		{
			isMember = true;
		}

		return isMember;
	}
		
	public void DailyGoalCheck()
	{
		if (!GoalDataDB.Inst.DAILY_QUESTS_ENABLED || !GoalDataDB.Inst.FeatureLevelRequirementMet())
		{
			return;
		}

		//if the Daily Quests are on, do this check
		List<GoalSlotSyncData> activeSlots = GetActiveSlots ();
		if(activeSlots.Count >0)
		{
			GoalCheckForSlots ();
			GoalCheckForSpecialEventSlot ();
		}
	}

	private void GoalCheckForSpecialEventSlot()
	{
		GoalSlotSyncData specialEventSlot = GetSlotData ("special_event_slot");
		if (specialEventSlot != null)
		{
			//Check to see if the slot's current goal should be reset
			if (specialEventSlot.CurrentGoalId != null)
			{
				GoalSpecialEventSyncData currentGoal = GoalSyncNamespace.Inst.GetGoalForId (specialEventSlot.CurrentGoalId) as GoalSpecialEventSyncData;
				if (currentGoal == null || !currentGoal.IsActive())
				{
					specialEventSlot.CurrentGoalId = null;
				}
			}
				
			//See if the slot has a goal available
			if (specialEventSlot.CurrentGoalId == null)
			{
				foreach (GoalSpecialEventData eventQuest in GoalDataDB.Inst.specialEventGoals)
				{
					if (eventQuest.IsInTimeWindow () && eventQuest.ActivationCriteriaMet ())
					{
						CreateGoalSyncData(eventQuest);
						if (specialEventSlot != null && eventQuest != null)
						{
							specialEventSlot.CurrentGoalId = eventQuest.id;
						}
						break;
					}
				} //end foreach quest
			}//end if currentgoalid==null
		}//end if specialEventSlot!=null
	}

	private TimeSpan GetElapsedTime(DateTime now)
	{
		DateTime lastActivateTime;
		if (lastActivateYear.Data == 0)
		{
			lastActivateTime = new DateTime(1, 1, 1);
		} else
		{
			lastActivateTime = new DateTime(lastActivateYear.Data, lastActivateMonth.Data, lastActivateDay.Data, GoalDataDB.Inst.RESET_HOURS_PAST_MIDNIGHT, 0, 0);
		}
		TimeSpan elapsedTime = now.Subtract(lastActivateTime);

		return elapsedTime;
	}

	public void GoalCheckForSlots()
	{
		DateTime now = CurrentTime.Now().ToLocalTime();

		TimeSpan elapsedTime = GetElapsedTime(now);

		// if at least one day has passed, expire the old goal and create a new one
		if (elapsedTime.Days >= 1)
		{
            // perform daily slot reset
            List<GoalSlotSyncData> allGoalSlots = GetAllSlots();
            foreach (GoalSlotSyncData slotToReset in allGoalSlots)
            {
                slotToReset.DoDailyReset();
            }

            //Update the stored data to count as if today just started
            lastActivateYear.Data = now.Year;
			lastActivateMonth.Data = now.Month;
			lastActivateDay.Data = now.Day;

            //reset the global dailyGoalCap tracker
            dailySlotGoalsCompleted.ApplyDelta(-dailySlotGoalsCompleted.Data);
		}

		int numRecentlyCompletedGoals = 0;

		List<GoalSyncBaseData> activeGoals = GetActiveGoals();
		foreach (GoalSyncBaseData goal in activeGoals)
		{
            //If no more progress possible
            GoalSlotSyncData goalSlot = GetSlotFromGoalId(goal.Id);
            if (goalSlot == null)
            {
				//deactivate timed goals if their timer is expired
				GoalTimedSyncData timedGoal = goal as GoalTimedSyncData;
				if (timedGoal != null && timedGoal.IsExpired())
				{
					timedGoal.Deactivate();
				}
				else //we stop trying to make new goals if there are still timed goals that will be available soon
				{
	                numRecentlyCompletedGoals++;
				}
            }
		}

		//If all goals are complete, create a new goal.
		if (numRecentlyCompletedGoals == 0)
		{
            List<GoalSlotSyncData> activeSlots = GetActiveSlots ();
            foreach(GoalSlotSyncData slot in activeSlots)
            {
                //Check to see if the slot's current goal should be reset
                if (slot.CurrentGoalId != null)
                {
                    GoalSyncBaseData currentGoal = GoalSyncNamespace.Inst.GetGoalForId (slot.CurrentGoalId);
                    if (currentGoal == null || !currentGoal.IsActive())
                    {
                        slot.CurrentGoalId = null;
                    }
                }

                //assign a new goal to fill the empty slot
                if (slot.CurrentGoalId == null && !IsDailyGoalCapHit(slot))
                {
                    ActivateGoal(slot);
                }
            }
		}
		Flush ();
	}

	public GoalSyncBaseData	ActivateGoal(GoalSlotSyncData slotData, string goalId=null)
	{
        if (slotData == null || (slotData != null && slotData.CurrentGoalId == null))
        {
            List<GoalSyncBaseData> activeGoals = GetActiveGoals();
            GoalBaseData goalStaticData = null;

            if (goalId == null)
            {
                goalStaticData = TripeaksGlobals.Inst.goalDb.GetRandomGoal(activeGoals, slotData);
            }
            else
            {
                goalStaticData = TripeaksGlobals.Inst.goalDb.GetSpecificGoal(activeGoals, slotData, goalId);
            }

            //Don't activate if there isn't anything to activate.
            if (goalStaticData == null)
            {
                return null;
            }

            if (slotData != null && goalStaticData != null)
            {
                slotData.CurrentGoalId = goalStaticData.id;
            }

            return CreateGoalSyncData(goalStaticData);
        }
        else
        {
            return null;
        }
	}

	private GoalSyncBaseData CreateGoalSyncData(GoalBaseData goalStaticData)
	{
		GoalSyncBaseData goalSyncData = null;
		SyncListData.Iterator iter = goals.GetIterator ();
		GoalSyncBaseData currentGoalData = iter.Data as GoalSyncBaseData;
		while (currentGoalData != null)
		{
			if (currentGoalData.Id != null && currentGoalData.Id.Equals (goalStaticData.id))
			{
				//found active goal with matching id
				goalSyncData = currentGoalData;

				if (goalSyncData.IsActive())
				{
					Debug.LogError ("Goal already active, this should not ahve been chosen by GetRandomGoal");
				}
				else
				{
					goalSyncData.Initialize (goalStaticData);
				}
				break;
			}

			iter = iter.Next ();
			currentGoalData = iter.Data as GoalSyncBaseData;
		}

		if (goalSyncData == null)
		{
			//didn't find active goal with matching id (either due to never activating or it CanReset)
			goalSyncData = Activator.CreateInstance (goalStaticData.GetSyncDataType ()) as GoalSyncBaseData;
			goalSyncData.Initialize (goalStaticData);
			if (goalSyncData != null)
			{
				goals.Add (goalSyncData);
				Flush ();
			}
		}

		return goalSyncData;
	}

	public GoalSyncBaseData	GetNewGoal(string oldGoalId, bool questCompleted)
	{
		GoalSyncBaseData newGoal = null;
		List<GoalSlotSyncData> activeSlots = GetActiveSlots ();
		if (activeSlots.Count > 0)
		{
			GoalTypeSyncData qot = GetTypeFromGoalId(oldGoalId);
			GoalSlotSyncData slotToReset = GetSlotFromGoalId(oldGoalId);


            // Special case the "Single" quest that is on the quest landscape.
            GoalSlotSyncData defaultSlot = GetSlotData(GoalDataDB.Inst.DEFAULT_SLOT_ID);
            bool newDefaultSlot = false;
            if (slotToReset == null && defaultSlot.CurrentGoalId == null)
            {
                newDefaultSlot = true;
                slotToReset = defaultSlot;
            }

			if (qot != null && slotToReset != null)
			{
                if(!newDefaultSlot)
                {
    				if (questCompleted)
    				{
    					qot.OnQuestSuccess(slotToReset);
    					slotToReset.OnQuestSuccess();
                        this.dailySlotGoalsCompleted.ApplyDelta(1);
    				}
    				else
    				{
    					qot.OnQuestFail(slotToReset);
    					slotToReset.OnQuestFail();
    				}
                }

				//If the slot is active and there are available goals, activate
				if (slotToReset.IsActive() && !IsDailyGoalCapHit(slotToReset))
				{
					newGoal = ActivateGoal (slotToReset);

                    // Analytics for Unlock Quest slot event (Quest slot unlocked)
                    TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.QUEST_SLOT, 0);
				}
			}
		}

		return newGoal;
	}
    // returns true only if the daily cap for completing goals is hit
    private bool IsDailyGoalCapHit( GoalSlotSyncData slotData)
    {
        // if they've hit the cap for completing goals per day, they don't get new goals until the next day
        return dailySlotGoalsCompleted.Data >= GoalDataDB.Inst.dailyGoalCapGlobal || 
            slotData.dailyGoalsCompleted.Data >= GoalDataDB.Inst.dailyGoalCapPerSlot;
    }

    //don't edit the list retuirn by this function.  make a new one if needed
    public List<GoalSlotSyncData> GetActiveSlots()
    {
        // look for goal slots we maybe haven't opened yet
        List<GoalSlotSyncData> slots = new List<GoalSlotSyncData>();
        foreach (string goalSlotKey in GoalDataDB.Inst.SlotIds)
            {
                GoalSlotSyncData slot = GetSlotData(goalSlotKey);
                if (slot.IsActive())
                {
                    slots.Add(slot);
                }
            }

        return slots;
    }

    //don't edit the list retuirn by this function.  make a new one if needed
    public List<GoalSlotSyncData> GetInUseSlots()
    {
        // look for goal slots we maybe haven't opened yet
        List<GoalSlotSyncData> slots = new List<GoalSlotSyncData>();
        foreach (string goalSlotKey in GoalDataDB.Inst.SlotIds)
            {
                GoalSlotSyncData slot = GetSlotData(goalSlotKey);
                if (slot.CurrentGoalId != null)
                {
                    slots.Add(slot);
                }
            }

        return slots;
    }

    //don't edit the list retuirn by this function.  make a new one if needed
    public List<GoalSlotSyncData> GetAllSlots()
    {
        // look for goal slots we maybe haven't opened yet
        List<GoalSlotSyncData> slots = new List<GoalSlotSyncData>();
        foreach (string goalSlotKey in GoalDataDB.Inst.SlotIds)
            {
                GoalSlotSyncData slot = GetSlotData(goalSlotKey);
                slots.Add(slot);
            }

        return slots;
    }

    public GoalSlotSyncData GetSlotData(string slotId)
    {
        GoalSlotSyncData slot = null;
        // find an open slot
        if (!goalSlots.Contains(slotId))
        {
            slot = new GoalSlotSyncData();

            goalSlots.Add(slotId, slot);
            slot.Initialize(slotId);
        }
        else
        {
            foreach (string availableSlotKey in GoalDataDB.Inst.SlotIds)
            {
                if (slotId.Equals(availableSlotKey))
                {
                    //found slot with matching id
                    slot = goalSlots[slotId] as GoalSlotSyncData;
                    break;
                }
            }
        }
        return slot;
    }

    public GoalSlotSyncData GetSlotFromGoalId (string goalId)
    {
        foreach (string slotType in GoalDataDB.Inst.SlotIds)
        {
            GoalSlotSyncData slotData = GetSlotData(slotType);
            if (slotData != null && slotData.CurrentGoalId != null && slotData.CurrentGoalId.Equals(goalId))
            {
                return slotData;
            }
        }

        return null;
    }

	public GoalTypeSyncData GetTypeFromGoalId(string goalId)
	{
        GoalSyncBaseData goalData = GetGoalForId(goalId);
        if (goalData != null)
        {
            System.Type goalStaticDataType = goalData.GetStaticDataType();
            return GetTypeDataFromGoalType(goalStaticDataType);
        }
        else
        {
            return null;
        }
    }

    public GoalTypeSyncData GetTypeDataFromGoalType(System.Type goalStaticDataType)
    {
        string goalKey = goalStaticDataType.ToString ();
        GoalTypeSyncData goalType = null;
        if (goalTypes.Contains (goalKey))
        {
            goalType = goalTypes [goalKey] as GoalTypeSyncData;
        }
        else
        {
            goalTypes.Add (goalKey, new GoalTypeSyncData ());
            goalType = goalTypes [goalKey] as GoalTypeSyncData;
            goalType.Initialize (goalKey);
        }
        return goalType;
    }

    public void SendTypeDifficultyStateAnalytics()
    {
        List <GoalBaseData[]> allGoals = GoalDataDB.Inst.GetGoalCollectionByType();
        foreach (GoalBaseData[] goalType in allGoals)
        {
            if (goalType.Length > 0)
            {
                //assume all goals in this collection are of the same exact type
                GoalTypeSyncData goalData = GetTypeDataFromGoalType(goalType[0].GetType());
                TripeaksAnalyticsV2.SendUIEvent("quest",
                                            "difficulty_state",
                                                goalData.goalType.Data,
                                                string.Empty,
                                                string.Empty,
                                                goalData.baseDifficultyLevel.Data);
            }
        }
    }

    public int GetDifficultyForType(System.Type type, GoalSlotSyncData slotData, int maxDifficulty)
    {
        string goalKey = type.ToString();
        int baseDifficultyLevel = 0;
        if (goalTypes.Contains(goalKey))
        {
            GoalTypeSyncData goalType = goalTypes[goalKey] as GoalTypeSyncData;
            baseDifficultyLevel = goalType.BaseDifficultyLevel;
        }
        else
        {
            goalTypes.Add(goalKey, new GoalTypeSyncData());
            (goalTypes[goalKey] as GoalTypeSyncData).Initialize(goalKey);
            baseDifficultyLevel = (goalTypes[goalKey] as GoalTypeSyncData).BaseDifficultyLevel;
        }
         
        int finalDifficulty = baseDifficultyLevel + slotData.CurrentDifficultyDelta;
        return Mathf.Clamp(finalDifficulty,1,maxDifficulty);
    }
		
	public System.Type GetGoalTypeToActivate(List<GoalBaseData[]> goals)
	{
		DateTime earliest = CurrentTime.Now();
		System.Type selectedType = null;
		GoalTypeSyncData goalTypeData = null;
		foreach (GoalBaseData[] type in goals)
		{
			string goalKey = type[0].GetType().ToString();
			DateTime typeLastActivation;
			GoalTypeSyncData typeData;
			if (goalTypes.Contains (goalKey))
			{
				typeData = goalTypes[goalKey] as GoalTypeSyncData;
				typeLastActivation = typeData.LastActivation;
			}
			else
			{
				goalTypes.Add (goalKey, new GoalTypeSyncData());
				typeData = goalTypes [goalKey] as GoalTypeSyncData;
				typeData.Initialize (goalKey);
				typeLastActivation = typeData.LastActivation;
			}

            if (typeLastActivation.CompareTo (earliest) <= 0)
			{
				earliest = typeLastActivation;
				selectedType = type [0].GetType ();
                goalTypeData = typeData;
            }			
		}

        if(goalTypeData != null && selectedType != null)
        {
            goalTypeData.lastActivateTime.Data = CurrentTime.Now().ToString();
            return selectedType;
        }
        else
        {
            //if nothing has been a activated yet, activate a random type.
            int randomType = UnityEngine.Random.Range (0, goals.Count);
            return goals[randomType][0].GetType ();
        }
	}

	public int GetRandomDisplayId()
	{
		int numIds = 6;
		//Repopulate the id list
		if (displayIds.Count < numIds)
		{
			int numIdsToAdd = numIds - displayIds.Count;
			int numExisting = displayIds.Count;

			for (int i = 0; i < numIdsToAdd; i++)
			{
				SyncPrimitiveData<int> newId = new SyncPrimitiveData<int> ();
				newId.Data = i + numExisting;
				displayIds.Add (newId);
			}
		}

		List<int> activeIds = new List<int> ();
		SyncListData.Iterator iter = displayIds.GetIterator ();
		SyncPrimitiveData<int> currentId = iter.Data as SyncPrimitiveData<int>;
		while (currentId != null)
		{
			if (currentId.Data >= 0 && currentId.Data < numIds)
			{
				activeIds.Add (currentId.Data);
			}

			iter = iter.Next ();
			currentId = iter.Data as SyncPrimitiveData<int>;
		}

		if (activeIds.Count == 0)
		{
			//If for some reason we're min active goals, use goals that are inactive instead of -1.
			iter = displayIds.GetIterator ();
			currentId = iter.Data as SyncPrimitiveData<int>;
			int idNum = 0;
			List<GoalSyncBaseData> activeGoals = GetActiveGoals();
			while (currentId != null)
			{
				currentId.Data = idNum;
				//Removing any values currently in use
				foreach (GoalSyncBaseData goal in activeGoals)
				{
					if (goal.displayId.Data == idNum)
					{
						currentId.Data = -1;
						break;
					}
				}

                if (currentId.Data >= 0 && currentId.Data < numIds)
				{
					activeIds.Add (idNum);
				}

				idNum ++;
				iter = iter.Next ();
				currentId = iter.Data as SyncPrimitiveData<int>;
			}
		}

		int randIdNum = UnityEngine.Random.Range (0, activeIds.Count);
		int randId = activeIds[randIdNum];
		iter = displayIds.GetIterator ();
		currentId = iter.Data as SyncPrimitiveData<int>;
		while (currentId != null)
		{
			if (currentId.Data == randId)
			{
				currentId.Data = -1;
				break;
			}

			iter = iter.Next ();
			currentId = iter.Data as SyncPrimitiveData<int>;
		}

		return randId;
	}

	public void CollectRewardForId(string goalId)
	{
		List<GoalSyncBaseData> activeGoals = GetActiveGoals();
		foreach (GoalSyncBaseData goal in activeGoals)
		{
			if (goal.Id.Equals (goalId))
			{
				goal.CollectReward ();
				break;
			}
		}
	}

	public GoalSyncBaseData GetGoalForId(string goalId)
	{
		SyncListData.Iterator iter = goals.GetIterator();
		GoalSyncBaseData existingGoal = iter.Data as GoalSyncBaseData;
		while (existingGoal != null)
		{
			if (existingGoal.Id != null && existingGoal.Id.Equals (goalId))
			{
				return existingGoal;
			}
			iter = iter.Next ();
			existingGoal = iter.Data as GoalSyncBaseData;
		}

		return null;
	}

	//Returns list of goals that are active and of the given type.
	public List<T> GetActiveGoalsOfType<T>() where T : GoalSyncBaseData
	{
		SyncListData.Iterator iter = goals.GetIterator();
		GoalSyncBaseData existingGoal = iter.Data as GoalSyncBaseData;
		List<T> activeGoalsOfType = new List<T>();
		while (existingGoal != null)
		{
			if (existingGoal is T && existingGoal.IsActive() )
			{
				activeGoalsOfType.Add(existingGoal as T);
			}
			iter = iter.Next ();
			existingGoal = iter.Data as GoalSyncBaseData;
		}
		return activeGoalsOfType;
	}

	// Returns all goals which are currently active
	public List<GoalSyncBaseData> GetActiveGoals()
	{
		SyncListData.Iterator iter = goals.GetIterator ();
		GoalSyncBaseData goal = iter.Data as GoalSyncBaseData;
		List<GoalSyncBaseData> activeGoals = new List<GoalSyncBaseData> ();
		while (goal != null)
		{
			if (goal.IsActive () && goal.GetGoalData()!=null)
			{
				activeGoals.Add (goal);
			}

			iter = iter.Next ();
			goal = iter.Data as GoalSyncBaseData;
		}

		//This hack is in place to to have the club daily quest show up as complete even if user doesn't login on day 1.
		foreach (GoalSyncBaseData c in activeGoals)
		{
			if(c.Id == "joinClub-global" && ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall()!=null)
			{
				c.AddProgress (1,true);
			}
		}

		return activeGoals;
	}

	// Gets the first (and typically only) active goal of a specific type.
	public T	GetActiveGoal<T>() where T : GoalSyncBaseData
	{
		List<GoalSyncBaseData> activeGoals = GetActiveGoals();
		foreach (GoalSyncBaseData goal in activeGoals)
		{
			T typedGoal = goal as T;
			if (typedGoal != null)
			{
				return typedGoal;
			}
		}

		return null;
	}

	//This method only activates the next available goal of a given type.  
	public GoalSyncBaseData DebugActivateRandomGoalOfType(System.Type type, string slotId)
	{
		GoalSlotSyncData slotData = null;
		if (slotId != null)
		{
			slotData = GetSlotData (slotId);
		}

		List<GoalSyncBaseData> activeGoals = GetActiveGoals();

		//Don't activate if too many are already active
		if (slotData == null && activeGoals.Count >= GoalDataDB.Inst.maxNumConcurrentGoals)
		{
			return null;
		}

		//Don't activate if the slot already has an active goal
		if (slotData == null || (slotData != null && slotData.CurrentGoalId == null))
        {
            GoalBaseData goalStaticData = TripeaksGlobals.Inst.goalDb.DebugGetRandomGoalOfType (activeGoals, slotData, type);
            if (goalStaticData == null)
            {
                return null;
            }

            if (slotData != null && goalStaticData != null)
            {
                slotData.CurrentGoalId = goalStaticData.id;
            }

            return CreateGoalSyncData (goalStaticData);
        }
        else
        {
            return null;
        }
	}
}
