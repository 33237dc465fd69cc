/*
 * Runs named callbacks picked from a serialized list, either by name or at random. Name lookups go
 * through a dictionary built on first use from eventJunctions, while random picks index the array
 * directly. The "AndWait" variants return the callback's CoroutineHandle so a caller can wait on
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixviro.V1_1
{
    public class EventJunction : MonoBehaviour
    {
        [System.Serializable]
        public class Junction
        {
            public string name;
            public EventCallback callback;
        }

        public Junction[] eventJunctions;
        public bool debugLog = false;

        /// <summary>
        /// Built once on the first name lookup, so edits to eventJunctions after that are not seen
        /// by name lookups.
        /// </summary>
        private Dictionary<string, Junction> eventJunctionsCache;

        [EventDisplayPriority(1)]
        public void DoJunction(string junctionName)
        {
            DoJunctionInternal(junctionName);
        }

        /// <summary>
        /// Returns null for an unknown name; otherwise whatever the matching callback's Invoke
        /// returns.
        /// </summary>
        private CoroutineHandle DoJunctionInternal(string junctionName)
        {
            if (eventJunctionsCache == null)
            {
                BuildCache();
            }

            Junction junction = null;
            if (eventJunctionsCache.TryGetValue(junctionName, out junction))
            {
                return junction.callback.Invoke();
            }
            return null;
        }

        [EventDisplayPriority(1)]
        public void DoRandomJunction()
        {
            if (eventJunctions.Length == 0)
            {
                return;
            }

            // Random.Range with int arguments excludes the maximum, so each entry has an equal
            // chance.
            Junction junction = eventJunctions[UnityEngine.Random.Range(0, eventJunctions.Length)];
            junction.callback.Invoke();
        }


        [Waitable(true)]
        [EventDisplayPriority(1)]
        public object DoJunctionAndWait(string junctionName)
        {
            return DoJunctionInternal(junctionName);
        }


        [Waitable(true)]
        [EventDisplayPriority(1)]
        public object DoRandomJunctionAndWait()
        {
            if (eventJunctions.Length == 0)
            {
                return null;
            }

            Junction junction = eventJunctions[UnityEngine.Random.Range(0, eventJunctions.Length)];
            return junction.callback.Invoke();
        }

        private void BuildCache()
        {
            eventJunctionsCache = new Dictionary<string, Junction>();
            foreach (Junction junction in eventJunctions)
            {
                // Indexer assignment lets a later duplicate name replace an earlier one.
                eventJunctionsCache[junction.name] = junction;
            }
        }
    }
}
