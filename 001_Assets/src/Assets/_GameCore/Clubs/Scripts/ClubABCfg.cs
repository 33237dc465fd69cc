/*
 * Holds the game's club A/B tests and assigns a club to a cohort of a named test using only the
 * club id and the test configuration, so every device computes the same answer. GetClubCohort
 * finds the test by name and hands off to ClubABTest.GetCohortByClubId. That method first checks
 * AND and OR prerequisites by asking other tests through ClubABCfg.Inst. It then uses one
 * MD5-based bucket to gate enrollment and a second to pick a weighted cohort. A null result means
 * the club is outside the test. The static DEBUG methods replay these assignments over id lists
 * read from disk and log spread and stability figures.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ClubABCfg : ScriptableObject
{
	public ClubABTest[] abTests;

	/// <summary>
	/// Resolves to the asset held by TripeaksGlobals.Inst. Prerequisite checks in ClubABTest go
	/// through this property, so it must be set before any cohort lookup runs.
	/// </summary>
	public static ClubABCfg Inst
	{
		get
		{
            return TripeaksGlobals.Inst.clubAbCfg;
		}
	}

	/// <summary>
	/// Returns null in two cases: no test has that name, or the test leaves the club out through
	/// prerequisites or enrollment. Only the warning, logged in the first case, tells the two
	/// apart.
	/// </summary>
	public ClubCohort GetClubCohort(string clubId, string clubAbTestName)
	{
		ClubABTest abTest = GetClubABTest(clubAbTestName);
		if (abTest == null)
		{
			TPL.Warn("no clubAbTestName: " + clubAbTestName, TPL.Topic.CLUBS);
			return null;
		}
		return abTest.GetCohortByClubId(clubId);
	}

	/// <summary>
	/// Exact, case-sensitive name match over abTests. With duplicate names the first one in the
	/// array wins, and no match gives null.
	/// </summary>
	public ClubABTest GetClubABTest(string name)
	{
		foreach (var test in abTests)
		{
			if (test.name == name)
			{
				return test;
			}
		}

		return null;
	}
}

[System.Serializable]
public class ClubABTest
{
    [System.Serializable]
    public class Prerequisite
    {
        public string abName;
        public string cohortName;
    }

	public string name;
	/// <summary>
	/// Percentage of clubs let in, compared with a bucket in 0..99. 100 admits every club that
	/// passes the prerequisites, and 0 admits none.
	/// </summary>
	public int enrollmentWeight = 100;
	public ClubCohort[] cohorts;
    /// <summary>
    /// OrPre needs at least one listed test to place the club in the named cohort, while AndPre
    /// needs all of them. Null or empty arrays impose nothing.
    /// </summary>
    public Prerequisite[] OrPre;
    public Prerequisite[] AndPre;

	public ClubCohort GetCohortByName(string cohortName)
	{
		foreach (var cohort in cohorts)
		{
			if (cohort.name == cohortName)
			{
				return cohort;
			}
		}
		return null;
	}

	/// <summary>
	/// Each prerequisite is evaluated by calling this same method on the other test. Prerequisite
	/// chains must therefore not lead back to this test, or the recursion never ends.
	/// </summary>
	public ClubCohort GetCohortByClubId(string clubId)
	{
        /// AndPre check
        int i;
        // A missing test or a cohort mismatch on any AND entry excludes the club at once.
        if (AndPre != null && AndPre.Length > 0)
        {
            for (i = 0; i < AndPre.Length; ++i)
            {
                var candidateAB = ClubABCfg.Inst.GetClubABTest(AndPre[i].abName);
                if (candidateAB != null)
                {
                    var candidateCohort = candidateAB.GetCohortByClubId(clubId);
                    if (candidateCohort == null || candidateCohort.name != AndPre[i].cohortName)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// OrPre check
        if (OrPre != null && OrPre.Length > 0)
        {
            // Unlike AndPre, a named test that does not exist is skipped here rather than
            // excluding the club. Only finding no match at all excludes it.
            var foundCohort = false;
            for (i = 0; i < OrPre.Length; ++i)
            {
                var candidateAB = ClubABCfg.Inst.GetClubABTest(OrPre[i].abName);
                if (candidateAB != null)
                {
                    var candidateCohort = candidateAB.GetCohortByClubId(clubId);
                    if (candidateCohort != null && candidateCohort.name == OrPre[i].cohortName)
                    {
                        foundCohort = true;
                        break;
                    }
                }
            }

            if (!foundCohort)
            {
                return null;
            }
        }

		// The enrollment bucket hashes name + clubId, while the cohort pick hashes clubId + name,
		// so the two draws come from different strings. C# % keeps the sign of the dividend, so a
		// negative hash gives -99..-1, and adding 100 maps it into 0..99. For example, -37 becomes
		// 63, which stays enrolled only if enrollmentWeight is above 63.
		var enrollHash = Md5Sum(this.name + clubId);
		var enrollment = StableHashCode(enrollHash) % 100;
		if (enrollment < 0)
		{
			enrollment += 100;
		}
		if (enrollment >= this.enrollmentWeight)
		{
			return null;
		}

		// The weights must sum to more than zero. An empty cohorts array or all-zero weights make
		// the modulo below throw DivideByZeroException.
		int totalWeight = 0;
		foreach (var cohort in this.cohorts)
		{
			totalWeight += cohort.weight;
		}

		var hash = Md5Sum(clubId + this.name);
        var hc = StableHashCode(hash);
		// Maps the hash into 0..totalWeight-1, with the same sign correction as the enrollment
		// bucket.
		var hv = hc % totalWeight;
		if (hv < 0)
		{
			hv += totalWeight;
		}

		// Walks running totals to find the bucket hv falls into. With weights 50, 30, 20 and hv
		// 66, the totals are 50 then 80, so the second cohort is returned. A zero-weight cohort
		// adds nothing to the total and is never chosen.
		int trunctedVal = 0;
		foreach (var cohort in this.cohorts)
		{
			trunctedVal += cohort.weight;
			if (hv < trunctedVal)
			{
				return cohort;
			}
		}

        return this.cohorts[0];
	}

	// string.GetHashCode as the game's Mono runtime computes it: the same in every run and on every device
	// (.NET's string hash changes from run to run, which would move a club to another cohort).
	private static int StableHashCode(string str)
	{
		int h = 0;
		int i = 0;
		// Computes h = h * 31 + c over the characters two at a time, letting int arithmetic wrap
		// on overflow. For "ab" this gives 97, then 97 * 31 + 98 = 3105. The check after the loop
		// adds the last character when the length is odd.
		for (; i < str.Length - 1; i += 2)
		{
			h = (h << 5) - h + str[i];
			h = (h << 5) - h + str[i + 1];
		}
		if (i < str.Length)
		{
			h = (h << 5) - h + str[i];
		}
		return h;
	}

	/// <summary>
	/// Hashes the UTF-8 bytes of the input with MD5 and returns them as lowercase hex, two digits
	/// per byte. The 16-byte digest already yields 32 characters, so the final PadLeft changes
	/// nothing.
	/// </summary>
	private static string Md5Sum(string strToEncrypt)
	{
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
        
        // Convert the hash bytes to a string (base 16)
        string hashString = "";
        
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Convert.ToString(b, 16) drops leading zeros, so 0x0a would come out as "a". Padding
            // to two digits keeps every byte at a fixed width.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
	}

    // ----------------------------------- DEBUG ------------------------------------------
    // DEBUG Hash Difference
    public static void DEBUG_TestHash(string abTestName, int dataSet)
    {
        long totalDiff = 0;

        // dataSet 0 reads the base file, and any other value appends its number to the file name.
        // Each line is taken as one id.
        string[] uuids = System.IO.File.ReadAllLines("/Users/devuser/Downloads/100000uuids" + (dataSet == 0 ? "" : dataSet.ToString()) + ".txt");

        int totalCount = 0;
        foreach(var userId in uuids)
        {
            var hash1 = Md5Sum(userId + abTestName);
            var hash2 = Md5Sum(abTestName + userId);

            // Uses the runtime's string.GetHashCode, not StableHashCode, and % 100 keeps the sign.
            // Each value is therefore in -99..99, and a difference can reach 198.
            var hc1 = hash1.GetHashCode() % 100;
            var hc2 = hash2.GetHashCode() % 100;

            var diff = Mathf.Abs(hc1 - hc2);
            totalDiff += diff;
            totalCount++;
        }

        Debug.Log("Avg difference is " + ((float)totalDiff / totalCount));
    }

    // DEBUG random generator to make sure split is random enough
    public static int DEBUG_TestRandom(string abTestName, int dataSet, int baseline, int enabled, string abTestName2)
    {
        // The third cohort has weight 0 and is never picked. enrollmentWeight keeps its default of
        // 100 and there are no prerequisites, so GetCohortByClubId returns a cohort for every id
        // and cohort is never null below.
        int[] cohorts = { baseline, enabled, 0 };
        var cohortCount = cohorts.Length;

        var abTest = new ClubABTest();
        abTest.name = abTestName;
        abTest.cohorts = new ClubCohort[cohortCount];
        for (int i=0; i < cohortCount; ++i)
        {
            abTest.cohorts[i] = new ClubCohort();
            abTest.cohorts[i].name = ""+i;
            abTest.cohorts[i].weight = cohorts[i];
        }

        var hash = Mathf.Abs(abTestName.GetHashCode());
        var lessThanHash = 0;

        // Get original AB test on the clubId
        Dictionary<string, string> oldCohort = new Dictionary<string, string>();

        string[] uuids = System.IO.File.ReadAllLines("/Users/devuser/Downloads/100000uuids" + (dataSet == 0 ? "" : dataSet.ToString()) + ".txt");
       

        foreach (var userId in uuids)
        {
            var cohort = abTest.GetCohortByClubId(userId);
            // Dictionary.Add throws on a repeated key, so each id in the file must be unique.
            oldCohort.Add(userId, cohort.name);

            if (Mathf.Abs(userId.GetHashCode()) < hash) {
                lessThanHash++;
            }
        }

        var abTest2 = new ClubABTest();
        abTest2.name = abTestName2;
        abTest2.cohorts = new ClubCohort[cohortCount];
        for (int i = 0; i < cohortCount; ++i)
        {
            abTest2.cohorts[i] = new ClubCohort();
            abTest2.cohorts[i].name = "" + i;
            abTest2.cohorts[i].weight = cohorts[i];
        }
        // Both tests use identical weights and differ only in name. inSame therefore counts ids
        // that keep their cohort when the test is renamed, and total counts those that move.
        int inSame = 0;
        var total = 0;
        foreach (var userId in uuids)
        {
            var cohort = abTest2.GetCohortByClubId(userId);
            if (cohort.name == oldCohort[userId])
            {
                inSame++;
            } else
            {
                total++;
            }
        }

        Debug.Log("In the same cohort - " + inSame);
        Debug.Log("In the diff cohort - " + total);
        Debug.Log("Less than hash - " + lessThanHash);

        return inSame;
    }

    // Finding next name that gives 50 : 50 split
    public static string DEBUG_FindNextSeed(string abTestName, int eventNum, int threshold = 200)
    {
        // Two cohorts split 50/50 plus a zero-weight third, so ids land only in "0" or "1".
        int[] cohorts = { 50, 50, 0 };
        var cohortCount = cohorts.Length;

        var abTest = new ClubABTest();
        abTest.name = abTestName;
        abTest.cohorts = new ClubCohort[cohortCount];
        for (int i = 0; i < cohortCount; ++i)
        {
            abTest.cohorts[i] = new ClubCohort();
            abTest.cohorts[i].name = "" + i;
            abTest.cohorts[i].weight = cohorts[i];
        }

        // Get original AB test on the clubId
        Dictionary<string, string> oldCohort = new Dictionary<string, string>();

        string[] uuids = System.IO.File.ReadAllLines("/Users/devuser/Downloads/100000uuids.txt");

        foreach (var userId in uuids)
        {
            var cohort = abTest.GetCohortByClubId(userId);
            oldCohort.Add(userId, cohort.name);
        }

        var abTest2 = new ClubABTest();
        abTest2.cohorts = new ClubCohort[cohortCount];
        for (int i = 0; i < cohortCount; ++i)
        {
            abTest2.cohorts[i] = new ClubCohort();
            abTest2.cohorts[i].name = "" + i;
            abTest2.cohorts[i].weight = cohorts[i];
        }

        string allowedChars = "`1234567890-=~!@#$%^&*()_+qwertyuiop[]asdfghjkl;zxcvbnm,./";
        // Candidate names are built from the first two dash-separated parts of abTestName. It
        // needs at least two non-empty parts, or seeds[1] throws.
        var seeds = abTestName.Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);

        int charsCount = allowedChars.Length;

        int bestVal = 5000;
        string bestSeed = null;

        // Tries every ordered pair of allowedChars as a two-character suffix. It returns the first
        // name whose stay count is within threshold of 5000, and otherwise falls back to the
        // closest one found.
        for (int i = 0; i < charsCount; ++i)
        {
            for (int j = 0; j < charsCount; ++j)
            {
                // Update generated string name
                var postfixCard = "" + allowedChars[i] + allowedChars[j];
                var newAbTestName = seeds[0] + "-" + seeds[1] + "-" + postfixCard + "-" + eventNum;
                abTest2.name = newAbTestName;

                var totalInSame = 0;
                foreach (var userId in uuids)
                {
                    var newCohort = abTest2.GetCohortByClubId(userId);
                    if (newCohort.name == oldCohort[userId])
                    {
                        totalInSame++;
                    }
                }

                // Distance from 5000 stays. For example, 5150 gives 150, which is within the
                // default threshold of 200 and ends the search.
                var val = Mathf.Abs(totalInSame - 5000);

                if (val < bestVal)
                {
                    bestVal = val;

                    bestSeed = newAbTestName;
                }

                if (val <= threshold)
                {
                    Debug.Log("best candidate - " + newAbTestName + "with " + totalInSame + " stays at the same cohort and " + (10000 - totalInSame) + " will switch to another cohort");
                    return newAbTestName;
                }
            }
        }


        var bestStay = 5000 - bestVal;
        Debug.Log("best candidate - " + bestSeed + "with " + bestStay + " stays at the same cohort and " + (10000 - bestStay) + " will switch to another cohort");
        return bestSeed;
    }

    // DEBUG Distribution simulator
    public static void DEBUG_TestGenerateCohorts(string abTestName, int dataSet, int enrollmentRate, int baseline, int enabled)
    {
        // Only two cohorts here, and enrollmentRate becomes the enrollment weight. Ids outside it
        // come back as null and are counted as unenrolled.
        int[] cohorts = { baseline, enabled };
        var cohortCount = cohorts.Length;

        var abTest = new ClubABTest();
        abTest.name = abTestName;
        abTest.cohorts = new ClubCohort[cohortCount];
        for (int i=0; i < cohortCount; ++i)
        {
            abTest.cohorts[i] = new ClubCohort();
            abTest.cohorts[i].name = ""+i;
            abTest.cohorts[i].weight = cohorts[i];
        }

        abTest.enrollmentWeight = enrollmentRate;

        Dictionary<string, int> dict = new Dictionary<string, int>();
        int unEnrollmentCount = 0;

        string[] uuids = System.IO.File.ReadAllLines("/Users/devuser/Downloads/100000uuids" + (dataSet == 0 ? "" : dataSet.ToString()) + ".txt");
  
        foreach (var userId in uuids)
        {
            var cohort = abTest.GetCohortByClubId(userId);
            if (cohort == null)
            {
                unEnrollmentCount++;
                continue;
            }

            if (dict.ContainsKey(cohort.name))
            {
                dict[cohort.name] = dict[cohort.name] + 1;
            }
            else
            {
                dict[cohort.name] = 1;
            }
        }

        // Deviation is measured against 100000 / cohortCount per cohort, an even split of all ids.
        // With two cohorts holding 49800 and 50200, squaresum is 80000, and the logged figure is
        // sqrt(80000 / 2) = 200.
        int squaresum = 0;

        int maxNum = 0;
        int minNum = 0;

        for (int i=0; i < cohortCount; ++i)
        {
            var cohortName = ""+i;
            var currentNum = dict.ContainsKey(cohortName) ? dict[cohortName] : 0;
            if (i == 0)
            {
                minNum = currentNum;
                maxNum = currentNum;
            } else
            {
                minNum = currentNum < minNum ? currentNum : minNum;
                maxNum = currentNum > maxNum ? currentNum : maxNum;
            }
            

            squaresum += (currentNum - (100000 / cohortCount)) *(currentNum - (100000 / cohortCount));
            Debug.Log(cohortName + " : " + currentNum);
        }

        Debug.Log("The square variance is " + Mathf.Sqrt((float)squaresum / cohortCount));
        Debug.Log("The min is " + minNum + " and max is " + maxNum);


        Debug.Log("The unenrollment count is " + unEnrollmentCount);
    }
}

/// <summary>
/// name is what prerequisites and ClubModel compare against. weight is relative to the other
/// cohorts of the same test, not a percentage.
/// </summary>
[System.Serializable]
public class ClubCohort
{
    public string name;
    public int weight;
}
