using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The clubs' A/B tests: a club's cohort follows from its id alone (the same on every device and in every run),
    // by the test's enrollment weight, its cohorts' weights and its prerequisite tests.
    public class ClubCohortTests
    {
        static ClubABTest Test(string name, int enrollmentWeight, params ClubCohort[] cohorts)
        {
            return new ClubABTest { name = name, enrollmentWeight = enrollmentWeight, cohorts = cohorts };
        }

        static ClubCohort Cohort(string name, int weight)
        {
            return new ClubCohort { name = name, weight = weight };
        }

        static string CohortName(string clubId, string test)
        {
            ClubCohort cohort = ClubABCfg.Inst.GetClubCohort(clubId, test);
            return cohort == null ? null : cohort.name;
        }

        [Fact]
        public void AClubsCohortIsFixedByItsIdTheWeightsAndThePrerequisites()
        {
            GameObject globals = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals cfg = globals.AddComponent<TripeaksGlobals>();
                cfg.clubAbCfg = ScriptableObject.CreateInstance<ClubABCfg>();
                ClubABTest onlyA = Test("onlyA", 100, Cohort("x", 1));
                onlyA.AndPre = new[] { new ClubABTest.Prerequisite { abName = "gifts", cohortName = "A" } };
                cfg.clubAbCfg.abTests = new[] { Test("gifts", 100, Cohort("A", 50), Cohort("B", 50)), Test("perks", 50, Cohort("on", 1)), onlyA };

                Assert.Equal(new[] { "A", "B", "B", "A", "A", "B" },
                    new[] { "club-1", "club-2", "club-3", "club-4", "club-5", "club-6" }.Select(id => CohortName(id, "gifts")));
                Assert.Equal(new[] { null, "on", null, "on" },
                    new[] { "club-1", "club-2", "club-3", "club-5" }.Select(id => CohortName(id, "perks")));
                Assert.Equal("x", CohortName("club-1", "onlyA"));
                Assert.Null(CohortName("club-2", "onlyA"));
                Assert.Null(CohortName("club-1", "unknown"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
