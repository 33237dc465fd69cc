/// <summary>
/// Data for one club free-gift session: its club, time window, count, and the ids of users who
/// clicked and who claimed.
/// </summary>
public class ClubFreeGiftModel : GAEMetaDataModel
{
    public string ver;
    public string sessionId;
    public string clubId;
    public string startDate;
    public string endDate;
    public int count;
    public string[] clickedUserIds;
    public string[] claimedUserIds;
}
