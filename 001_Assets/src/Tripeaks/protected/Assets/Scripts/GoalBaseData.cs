using System;
using System.Linq;


public abstract class GoalBaseData
{
	public string		id;									// ID to reference if when loading other client and server data
	// must be alphanumeric, lowercase, separated by dashes.
	public string 		titleStrId;							// the id in the language table to look up the string format for the title
	public int			target;								// The "cost" of the goal 
	public string		rewardId;						// the id to get the reward from the reward db
	public int			maxCompletions;						// -1 = indefinite times
	public int			difficulty;							// this value will typically be the same amongst a type, but can vary to have some charms be more or less difficult than others.
    public bool         slotCompatible;

	public int	activationWeight = 10;				// Quests are selected weighted by this value

	public abstract System.Type GetSyncDataType();

	//For use when loading the base data
	protected GoalBaseData()
	{
	}

	public virtual bool ActivationCriteriaMet()
	{
		//By default uuest can be activated if it has completions remaining, note post completion data timer or other factors may allow it to be finished permanently, but it cannot be reactivated.
		//For example Daily Login has data stating it was finised as stat World 11, after that it has completions left but it can't be activated because the base class sees no valid windwos of progression.
		GoalSyncBaseData goalSd = GoalSyncNamespace.Inst.GetGoalForId(id);

		if (goalSd == null 
		    || maxCompletions == -1 //Unlimited
		    || goalSd.numTimesCompleted.Data < maxCompletions)
		{
			return true;
		}
		return false;
	}

	protected virtual bool IncrementCriteriaMet(GoalSyncBaseData goalSD)
	{
		//By default incrementing is allowed if the quest is active.
		//Any special conditions can be added in child classes, see DailyLogin which checks for the new day.
		if (goalSD == null || goalSD.IsComplete())
		{
			return false;
		}
		return true;
	}

	public GoalRewardData GetRewardData()
	{
		GoalDataDB db = GoalDataDB.Inst;
		return (db == false) ? null : db.GetGoalRewardById(this.rewardId);
	}

	public virtual string	GetTitleText()
	{
		return string.Format(Text.Inst.TranslateIfContains(titleStrId), target);
	}
}
