// A player of a leaderboard event as the server ranks it.
public class LeaderboardServerPlayer : GAEMetaDataModel
{
    public string eventId;
    public string playerId;
    public string displayName;
    public string facebookId;
    public string picId;
    public long eventPoints;
    public int rank;
    public long redStarBoosterTimestamp;
    public PlayerModelLevelTrack[] levelData;
}
