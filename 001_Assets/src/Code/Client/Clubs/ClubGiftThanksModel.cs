/// <summary>
/// Data for a club gift whose sender members can thank. IsEligibleToThank passes a user only when
/// their id is in canThankUserIds and in neither ignoreUserIds nor alreadyThankUserIds. The ignore
/// list is checked before the already-thanked list, and either one is treated as empty when null.
/// </summary>
public class ClubGiftThanksModel : GAEMetaDataModel
{
    public string id;

    public string userId;
    public string userName;
    public string clubId;
    public string iapId;

    public string[] canThankUserIds;
    public string[] alreadyThankUserIds;
    public string[] ignoreUserIds;

    public string lastUpdate;
    public string createDate;
    private bool archive;

    public bool IsEligibleToThank(string userId_)
    {
        var isHe = false;
        foreach (var eligibleId in canThankUserIds)
        {
            if (eligibleId == userId_)
            {
                isHe = true;
                break;
            }
        }

        if (!isHe) return false;

        // In the ignore list return false
        if (ignoreUserIds != null)
        {
            foreach (var ignoreId in ignoreUserIds)
            {
                if (ignoreId == userId_)
                {
                    return false;
                }
            }
        }

        // Already thanked them return false;
        if (alreadyThankUserIds == null) return true;

        foreach (var thankedId in alreadyThankUserIds)
        {
            if (thankedId == userId_)
            {
                return false;
            }
        }

        return true;
    }
}
