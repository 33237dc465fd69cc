/*
 * Club member record that sorts members by totalContribution, highest first, then by most recent
 * lastUpdate. ClubMemberCompare wraps CompareTo for use as a sort comparison.
 */
using System;

public class ClubMemberModel : GAEMetaDataModel, IComparable<ClubMemberModel>
{
    public string userId;
    public string clubId;

    public string name;
    public string picId;
    public string joinTime;
    public string lastUpdate;
    public string facebookId;
    public string langId;

    public long lifetimeContribution;
    public long coinContribution;

    // Tribute contribution - only used for A/B test for now
    public long tributeContribution;
    public int tributeNum;
    public string eventId;

    // Help booster active perk that gives team members a boost when active
    public string helpPerkId;

    /// <summary>
    /// lifetimeContribution is not part of this sum, so ranking ignores it.
    /// </summary>
    public long totalContribution
    {
        get
        {
            return coinContribution + tributeContribution;
        }
    }

    // 1. Highest total contribution
    // 2. Most recent updates, if have no contribution
    public int CompareTo(ClubMemberModel other)
    {
        if (other == null)
        {
            return 1;
        }

        // On a tie, a member whose lastUpdate fails to parse sorts ahead. An unparseable date on
        // this member gives -1, and an unparseable date on the other gives 1.
        if (this.totalContribution == other.totalContribution)
        {
            DateTime myDateTime;
            if (!DateTime.TryParse(this.lastUpdate, out myDateTime))
            {
                return -1;
            }

            DateTime otherDateTime;
            if (!DateTime.TryParse(other.lastUpdate, out otherDateTime))
            {
                return 1;
            }

            // Negated so the later timestamp comes first.
            return -myDateTime.CompareTo(otherDateTime);
        }

        // Operands are reversed for descending order. For example, 500 against 200 returns -1,
        // which puts the 500 member first.
        return other.totalContribution.CompareTo(this.totalContribution);
    }

    /// <summary>
    /// A null first argument returns -1 whatever the second is. A null second argument with a
    /// non-null first returns 1 through CompareTo.
    /// </summary>
    public static int ClubMemberCompare(ClubMemberModel member1, ClubMemberModel member2)
    {
        if (member1 == null)
        {
            return -1;
        }
        else
        {
            return member1.CompareTo(member2);
        }
    }
}
