/*
 * Static coroutines run a paired screen transition: TransitionIn stores the chosen type and plays
 * its opening, and TransitionOut later plays the closing for that stored type. A shared static
 * flag makes extra TransitionIn calls end at once, and makes TransitionOut do nothing unless a
 * TransitionIn came first.
 */
using System.Collections;
using UnityEngine;
using Src.Managers;

namespace Ixviro.V1_1
{
    public class TransitionManager
    {
        // Do not allow multiple transOut/transIn sequences
        // Some should allow zoom... but it just doesn't seem worth it.
        static bool transitionInProgress = false;
        /// <summary>
        /// TransitionOut takes no type, so it reads this to close with the type that TransitionIn
        /// opened.
        /// </summary>
        static TransType tTypeInProgress;

        public static IEnumerator TransitionIn(TransType tType, float delay = 0f)
        {
            if (transitionInProgress)
            {
                yield break;
            }
            transitionInProgress = true;
            tTypeInProgress = tType;

            yield return delay;

            switch (tType)
            {
                case TransType.CLOUDS:
                    yield return TransitionInClouds(); break;
                // IRIS plays nothing but still sets the flag, so it still needs a TransitionOut
                // before another TransitionIn can run.
                case TransType.IRIS: break;
            }
        }

        public static IEnumerator TransitionOut(float delay = 0f)
        {
            if (!transitionInProgress)
            {
                yield break;
            }

            yield return delay;

            switch (tTypeInProgress)
            {
                case TransType.CLOUDS:
                    yield return TransitionOutClouds(); break;
                case TransType.IRIS: break;
            }

            transitionInProgress = false;
        }

        static IEnumerator TransitionInClouds()
        {
            // Yields one frame at a time until the cloud instance exists, so StartLoading is
            // called on a live instance.
            while (!LoadingClouds.Inst)
            {
                yield return null;
            }

            LoadingClouds.Inst.StartLoading(true, null);

            while (LoadingClouds.Inst.IsCloudClosing)
            {
                yield return null;
            }
        }

        static IEnumerator TransitionOutClouds()
        {
            // Clears waiting first, then yields each frame until IsAnimating turns false.
            LoadingClouds.Inst.waiting = false;
            while (LoadingClouds.Inst.IsAnimating)
            {
                yield return null;
            }
        }
    }



}
