/*
 * Client-side club summary. IsInClubCohort reports whether the club belongs to a given cohort. It
 * uses the assignment stored in abTests when one exists. Otherwise it computes one through
 * ClubABCfg, stores it locally and sends it to the server with AssignAbTest. In both paths it
 * records an analytics event at most once per test and cohort on this device.
 */
using System.Collections.Generic;

/**
 * A slimmed version of the club API summary object, containing the
 * minimum amount of information necessary to represent a club on the
 * client.
 */
public class ClubModel : GAEMetaDataModel
{
    public string clubId;
    public string name;
    public string createTime;
    public string motto;
    public string ownerId;
    public string iconId;
    public string langId;

    public int memberCount;

    public int requiredIslandId = 1;

    public string membership;

    public static int MAX_NUM_CLUB_MEMBER = 25;

    public string recommendedResultType;

    public Dictionary<string, string> abTests;

    public static readonly string Membership_Invite = "invite";
    public static readonly string Membership_Public = "public";

    public string QuotedMotto
    {
        get
        {
            // A null motto formats as an empty string, giving just two quote marks.
            return string.Format("\"{0}\"", motto);
        }
    }
    public bool IsInClubCohort(string abTestName, string cohortName)
    {
        if (abTests == null)
        {
            abTests = new Dictionary<string, string>();
        }

        // A stored assignment is used as it is, without rechecking prerequisites or enrollment.
        if (abTests.ContainsKey(abTestName))
        {
            var result = abTests[abTestName];

            ReportAnalyticsClubAB(abTestName, result);

            return result == cohortName;
        }

        // A null result (no such test, or the club is not enrolled) is not cached, so later calls
        // compute it again.
        var cohort = ClubABCfg.Inst.GetClubCohort(clubId, abTestName);
        if (cohort != null)
        {
            abTests.Add(abTestName, cohort.name);

            // The callback ignores the outcome, so the entry just added to abTests stays even if
            // the server call fails.
            ClubsOperationManager.Inst.AssignAbTest(clubId, abTestName, cohort.name, delegate (ClubModel clubModel, ClubsOperationError error) {} );

            ReportAnalyticsClubAB(abTestName, cohort.name);

            return cohort.name == cohortName;
        }

        TPL.Warn("no matching club a/b test", TPL.Topic.CLUBS);
        return false;
    }

    private void ReportAnalyticsClubAB(string abTestName, string cohortName)
    {
        // PlayerPrefs.GetInt gives 0 for a missing key. The event is therefore sent on the first
        // report of each test and cohort pair and not again on this device.
        var analyticsReportedKey = "club_ab_analytics_reported_" + abTestName + "_" + cohortName;

        int reported = UnityEngine.PlayerPrefs.GetInt(analyticsReportedKey);

        if (reported != 1)
        {
            UnityEngine.PlayerPrefs.SetInt(analyticsReportedKey, 1);
            TripeaksAnalyticsV2.SendUIEvent("clubs_abtest", abTestName, cohortName);
        }
    }
}
