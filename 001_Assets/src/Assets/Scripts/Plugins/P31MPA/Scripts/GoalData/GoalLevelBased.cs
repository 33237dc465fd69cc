/*
 * Timed goals that must be given a level; GoalDataDB calls AssignLevelData after picking one.
 */
using UnityEngine;

public abstract class GoalLevelBased : GoalTimedData
{
    public abstract void AssignLevelData();
}
