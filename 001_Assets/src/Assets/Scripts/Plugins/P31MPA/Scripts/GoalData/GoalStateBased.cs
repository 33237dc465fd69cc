public abstract class GoalStateBased : CollectionGoalBaseData 
{
    // bool to decide whether we should flush after update or not.
    // This is needed because users have to be logged on to flush
    public abstract void UpdateProgress(bool shouldFlush = true);
}
