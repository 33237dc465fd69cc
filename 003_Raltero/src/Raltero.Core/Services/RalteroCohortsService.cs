/*
 * Keeps named cohort entries, each expected to be a dictionary holding string "type" and "value"
 * entries. Boolean and string lookups return false or "baseline" whenever an entry is missing or
 * malformed. AddCohortData tags each entry dictionary it handles with a "cohortType" key holding
 * the given enum value, and RemoveCohortData later drops every entry whose tag equals a given
 * value. The constructor stores the caller's dictionary itself and then runs AddCohortData over
 * that same dictionary, so every key already exists and only the tagging branch runs.
 */
using Raltero.Utils;

using Raltero.Api;
using System.Collections.Generic;

namespace Raltero.Core.Services
{
    [System.Obsolete]
    public class RalteroCohortsService : IRalteroCohortsService
    {
        public enum cohortType
        {
            userCohort = 0,
            deviceCohort,
            VIRARITY
        }

        private const string CohortBooleanType = "boolean";
        private const string CohortBooleanTrueValue = "1";
        private const string CohortBooleanFalseValue = "0";
        private const string CohortBooleanBaselineValue = "0";

        private const string CohortTypeKey = "type";
        private const string CohortValueKey = "value";

        private const string CohortStringType = "string";
        private const string CohortStringBaselineValue = "baseline";
      

        public RalteroCohortsService(Dictionary<string, object> cohorts, System.Enum type)
        {
            Validation.CheckNotNull(cohorts, "cohorts");

            CohortsDictionary = cohorts;
            AddCohortData(cohorts, type);
        }

        /// <summary>
        /// The cohorts dictionary
        /// </summary>
        /// <value>The cohorts dictionary.</value>
        public Dictionary<string, object> CohortsDictionary
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the boolean cohort.
        /// </summary>
        /// <returns>The boolean cohort.</returns>
        /// <param name="cohortName">Cohort name.</param>
        public bool GetBooleanCohort(string cohortName)
        {
            Validation.CheckNotNull(cohortName, "cohortName");
            if (!CohortsDictionary.ContainsKey(cohortName))
            {
                return false;
            }
                       
            // The as cast yields null for an entry that is not a dictionary, and such an entry is
            // treated like a missing one.
            var cohort = CohortsDictionary[cohortName] as Dictionary<string, object>;
            if (cohort == null || !cohort.ContainsKey(CohortTypeKey) || !cohort.ContainsKey(CohortValueKey))
            {
                return false;
            }
            
            var type = cohort[CohortTypeKey] as string;
            var value = cohort[CohortValueKey] as string;

            // Only type "boolean" with value exactly "1" is true; a value of "0" or "true", or an
            // entry of string type, all give false.
            if (type != null && value != null && type == CohortBooleanType && value == CohortBooleanTrueValue)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gets the string cohort.
        /// </summary>
        /// <returns>The string cohort.</returns>
        /// <param name="cohortName">Cohort name.</param>
        public string GetStringCohort(string cohortName)
        {
            Validation.CheckString(cohortName, "cohortName");
            if (!CohortsDictionary.ContainsKey(cohortName))
            {
                return CohortStringBaselineValue;
            }
            
            var cohort = CohortsDictionary[cohortName] as Dictionary<string, object>;
            if (cohort == null || !cohort.ContainsKey(CohortTypeKey) || !cohort.ContainsKey(CohortValueKey))
            {
                return CohortStringBaselineValue;
            }
            
            var type = cohort[CohortTypeKey] as string;
            var value = cohort[CohortValueKey] as string;

            // A string-typed entry returns its value as stored; an entry of any other type falls
            // back to "baseline".
            if (type != null && value != null && type == CohortStringType)
            {
                return value;
            }
            
            return CohortStringBaselineValue;
        }


        /// <summary>
        /// Add new cohort data to existing cohorts.
        /// </summary>
        /// <param name="cohortData">Cohort data.</param>
        public void AddCohortData(Dictionary<string, object> cohortData, System.Enum type, bool forceAdd = false)
        {
            Validation.CheckNotNull(cohortData, "cohortData");

            // Entries whose value is not a dictionary are skipped in both branches, so they are
            // never stored or tagged.
            foreach(var cohortEntry in cohortData)
            {
                if (!CohortsDictionary.ContainsKey(cohortEntry.Key))
                {
                    var cohortDictionary = cohortEntry.Value as Dictionary<string, object>;
                    // append the type info to the dictionary
                    if (cohortDictionary != null)
                    {
                        // This changes the caller's nested dictionary, and Dictionary.Add throws
                        // ArgumentException if that dictionary already holds a cohortType key.
                        cohortDictionary.Add("cohortType", type);

                        CohortsDictionary.Add(cohortEntry.Key, cohortEntry.Value);
                    }
                }
                else
                {
                    var cohortDictionary = cohortEntry.Value as Dictionary<string, object>;
                    if (cohortDictionary != null)
                    {
                        // once it is set, it can not be changed
                        if (!cohortDictionary.ContainsKey("cohortType"))
                        {
                            cohortDictionary.Add("cohortType", type);
                        }

                        // Without forceAdd, an existing key keeps its stored entry even though the
                        // incoming dictionary was tagged. With forceAdd the incoming dictionary
                        // replaces it: for a stored value of "0" and an incoming value of "1",
                        // only forceAdd makes GetBooleanCohort return true.
                        if (forceAdd)
                        {
                            CohortsDictionary[cohortEntry.Key] = cohortDictionary;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove the cohort data based on type
        /// </summary>
        /// <param name="type">Cohort type.</param>
        public void RemoveCohortData(System.Enum type)
        {
            // Keys are gathered first and removed after the loop, because changing a Dictionary
            // while enumerating it throws InvalidOperationException.
            var itemsToRemove = new List<KeyValuePair<string, object>>();

            foreach(var cohortEntry in CohortsDictionary)
            {
                if (cohortEntry.Value is Dictionary<string, object>)
                {
                    object existingValue;
                    var existingDictionary = cohortEntry.Value as Dictionary<string, object>;
                    if (existingDictionary.TryGetValue("cohortType", out existingValue) && existingValue != null)
                    {
                        // Boxed enum Equals is true only for the same enum type and value, so
                        // userCohort matches userCohort but no member of another enum that also
                        // has value 0. Untagged entries are never removed.
                        if (existingValue.Equals(type))
                        {
                            itemsToRemove.Add(cohortEntry);
                        }
                    }
                }
            }

            foreach(var item in itemsToRemove)
            {
                CohortsDictionary.Remove(item.Key);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a user can play the given game.
        /// </summary>
        /// <param name="gameDescriptor">Descriptor of the game.</param>
        [System.Obsolete]
        public bool CanUserPlayGame(IGameDescriptor gameDescriptor)
        {
            // wof_slots3d and wof_slots read the same cohort with opposite results, so exactly one
            // of the two is playable for a given user; any other game id is allowed.
            switch(gameDescriptor.GameId)
            {
                case "wof_slots3d":
                    return GetBooleanCohort("MobilePlayNewWofSlotsTake2");
                case "wof_slots":
                    return !GetBooleanCohort("MobilePlayNewWofSlotsTake2");
                case "mondo_bingo":
                    return GetBooleanCohort("MobileMondoBingo");
                case "ghostbusters_slots":
                    return GetBooleanCohort("MobilePlayGhostbustersSlots");
                default:
                    return true;
            }
        }
    }
}
