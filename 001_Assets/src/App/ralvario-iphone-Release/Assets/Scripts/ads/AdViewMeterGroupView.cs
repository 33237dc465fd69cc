/*
 * Draws the ad-view progress meter: a bar whose right edge (RectTransform.offsetMax.x) moves from
 * a negative start toward zero as ads are watched, tick marks that split it into one segment per
 * ad, and an image for the final reward. Awake records the bar's start offset and the tick
 * position once. SetupInitialMeter must then run with the ad count, so the per-ad offsets exist
 * before UpdateMeterProgressBar indexes them. UpdateMeterProgressBar either snaps the bar back to
 * empty or hands an animation to UpdateMgr, and calls the supplied callback when it is done, which
 * lets the caller chain dialogs after the bar moves.
 */
using System;
using Ixviro.V1_1;

namespace Ads
{

using Ads;
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

    public class AdViewMeterGroupView : UIBaseController
    {
        /// <summary>
        /// Set by the first instance to wake; any later instance leaves it as it is and skips Init.
        /// </summary>
        public static AdViewMeterGroupView Inst = null;

        /// <summary>
        /// Seconds the bar takes to cover one step; the same value is also yielded after the
        /// animation ends.
        /// </summary>
        const float PROGRESSBAR_ANIMATION_DURATION = 1.5f;

        /// <summary>
        /// Maps the final reward type names passed to ShowFinalRewardType to their images.
        /// </summary>
        IDictionary<string, GameObject> rewardTypeImages;

        GameObject[] tickMarkGameObjects;

        /// <summary>
        /// These three fields hold Int16.MinValue until Init reads the real layout values from the
        /// scene.
        /// </summary>
        float meterEmptyPosition_X = System.Int16.MinValue;
        float meterLength = System.Int16.MinValue;
        float meterTickInitalPositionX = System.Int16.MinValue;
        /// <summary>
        /// Cumulative distance from the empty position to each ad's boundary; entry i is the
        /// distance after i+1 ads.
        /// </summary>
        float[] meterGap_XOffSets;

        AdLogger adLogger;

        public GameObject adMeterPanel;

        public GameObject imageTokenchest;
        public GameObject imageFreePlay;
        public GameObject imageWild;
        public GameObject imageWoodchest;
        public GameObject imageSpark;
        public GameObject meter;
        public GameObject meterTick;


		void Awake()
		{
			if (Inst == null)
			{
                Inst = this;
				Init();
			}
		}

		void Destroy()
		{
			if (Inst != null)
			{
                Inst = null;
			}
		}

        /// <summary>
        /// Must run while the meter is laid out empty: the bar's starting offsetMax.x becomes the
        /// empty position and its absolute value the full length, so the bar is full when
        /// offsetMax.x reaches 0. For a start offset of -300 the length is 300.
        /// </summary>
        void Init()
        {
            adLogger = AdLogger.Inst;
            InfoLog("Initialization");

            rewardTypeImages = new Dictionary<string, GameObject>();
            rewardTypeImages.Add("Tokenchest", imageTokenchest);
            rewardTypeImages.Add("FreePlay", imageFreePlay);
            rewardTypeImages.Add("Wild", imageWild);
            rewardTypeImages.Add("Woodchest", imageWoodchest);
            rewardTypeImages.Add("Spark", imageSpark);

            // All reward images start hidden; unassigned slots fail the Unity null test and are
            // skipped.
            rewardTypeImages.ToList().ForEach((pair) => 
            {
                if (pair.Value) 
                {
                    pair.Value.SetActive(false);
                }
            } );

            meterEmptyPosition_X = GetInitialMeterOffsetMax().x;
            meterLength = Math.Abs(meterEmptyPosition_X);
            meterTickInitalPositionX = GetIntialMeterTickPositionX();
        }

        /// <summary>
        /// Must run with a positive count before UpdateMeterProgressBar, because the bar's target
        /// positions come from the offsets stored here.
        /// </summary>
        public void SetupInitialMeter(int adCount)
        {
            meterGap_XOffSets = SetupMeterGap_XOffSets(adCount);
            RenderTickMarks(adCount, meterGap_XOffSets);
        }

        public void ShowMeter() 
        {
            InfoLog("Showing Meter");
            adMeterPanel.SetActive(true);
        }

        public void HideMeter() 
        {
            InfoLog("Hiding Meter");
            adMeterPanel.SetActive(false);
        }

        /// <summary>
        /// Only switches the matching image on; unknown names are ignored and images already shown
        /// are left as they are.
        /// </summary>
        public void ShowFinalRewardType(string type)
        {
            InfoLog("Setting reward image type to: {0}", type);
            if(rewardTypeImages.ContainsKey(type)) { rewardTypeImages[type].SetActive(true); };
        }

        /// <summary>
        /// adsConsumed is expected to run from 0 to adsAllowedWithinFlow, the count last passed to
        /// SetupInitialMeter; higher values index past the offset array.
        /// </summary>
        public void UpdateMeterProgressBar(int adsConsumed, int adsAllowedWithinFlow, Action postUpdateCallback = null) 
        {
           postUpdateCallback = postUpdateCallback ?? Noop();

           DebugLog("UpdateMeterProgressBar called with adsConsumed:{0}, adsAllowedWithinFlow:{1}", adsConsumed.ToString(), adsAllowedWithinFlow.ToString());

           var ProgressBarRextTransform = meter.GetComponent<RectTransform>();
           float progressbarFromX = ProgressBarRextTransform.offsetMax.x;
           float progressbarToX;

           if(adsConsumed > 0)
           {
               if(adsConsumed == adsAllowedWithinFlow)
               {
                   /*   Special Case,  There is a seemilng bug with RectTransform's where the offsetMax, will not progress
                    *   past half way point despite setting it, by using the 'end of range,' as the destion, min,max value.
                    *   This special case will occasionally cause a jerk of the progressBar because it sets it to zero,
                    *   but that outcome is preferred to the progress bar showning 1/2 way to the end and stopped 
                    *   on the last ad view occurance.
                    */
                    progressbarToX = 0f;  // Force progress to the full bar right. 
               }
               else
               {
                   // Example: with an empty position of -300 and 3 ads the offsets are 100, 200
                   // and 300, so after one ad the target is -200.
                   progressbarToX = meterEmptyPosition_X + meterGap_XOffSets[adsConsumed - 1];
               }
               // The animation starts from the bar's current position, so repeated calls continue
               // from wherever it was last drawn, not from empty.
               UpdateMgr.Inst.StartSequence(AnimateProgressBarUpdate(progressbarFromX, progressbarToX, PROGRESSBAR_ANIMATION_DURATION, postUpdateCallback));
           }
           else
           {
               /*   Edge case where adsConsumed is 0. This will usually be a new start of a flow or a cool down period 
                *   finished.  
                */
               ProgressBarRextTransform.offsetMax = new Vector2(meterEmptyPosition_X, ProgressBarRextTransform.offsetMax.y);

               // In this branch the callback runs before the method returns, unlike the animated
               // branch.
               postUpdateCallback.Invoke();
           }
        }

        #region private methods

        /// <summary>
        /// Splits the meter length evenly and rounds the per-ad length to two decimals in decimal
        /// arithmetic, so the last offset can differ slightly from the full length: 300 over 7 ads
        /// gives 42.86 per ad and a last offset of 300.02. A count of 0 returns an empty array, and
        /// a negative count throws when the array is allocated.
        /// </summary>
        float[] SetupMeterGap_XOffSets(int adCount)
        {
            float[] mediaboardMeterGaps_XOffSets = new float[adCount];

            float meterLengthPerAd = meterLength;

            DebugLog("meterLengthd :{0}", meterLength.ToString());

            if (adCount >= 1)
            {
                meterLengthPerAd = (float)Math.Round((decimal)meterLength / (decimal)adCount, 2);
                DebugLog("meterLengthPerAd :{0}", meterLengthPerAd.ToString());
                for (int d = 1; d <= adCount; d++)
                {
                    mediaboardMeterGaps_XOffSets[d - 1] = meterLengthPerAd * d;
                    DebugLog("gapNum number:{0}, MeterXOffSets: {1}, ", d.ToString(), mediaboardMeterGaps_XOffSets[d - 1].ToString());
                }
            }

            return mediaboardMeterGaps_XOffSets;
        }

        /// <summary>
        /// With more than one ad, the scene tick stays as tick 0 and is cloned for the rest. Tick i
        /// is placed at the original tick X plus offset i, so each tick sits at the end of its ad's
        /// segment. With one ad or none, the single tick is hidden.
        /// </summary>
        void RenderTickMarks(int adCount, float[] xOffSets)
        {
            if (adCount > 1)
            {
                tickMarkGameObjects = new GameObject[xOffSets.Length];
                tickMarkGameObjects[0] = meterTick;

                for (int c = 0; c < xOffSets.Length; c++)
                {
                    RectTransform rect;
                    GameObject meterTickObj;
                    if (!tickMarkGameObjects[c])
                    {
                        tickMarkGameObjects[c] = CloneMeterTick(tickMarkGameObjects[0]);
                    }
                    meterTickObj = tickMarkGameObjects[c];
                    rect = meterTickObj.GetComponent<RectTransform>();

                    float tickLocalPosition_X = meterTickInitalPositionX + xOffSets[c];
                    DebugLog("RenderTickMarks - Tick number:{0}, setting localPostion X to: {1}, ", c.ToString(), tickLocalPosition_X.ToString());
                    rect.localPosition = new Vector3(tickLocalPosition_X, rect.localPosition.y, rect.localPosition.z);
                }
            }
            else
            {
                meterTick.SetActive(false);
            }
        }

        /// <summary>
        /// Copies the parent and local transform onto the duplicate so the clone starts exactly
        /// where the original sits before it is repositioned.
        /// </summary>
        GameObject CloneMeterTick(GameObject meterTick)
        {
            var parent = meterTick.transform.parent;
            var position = meterTick.transform.localPosition;
            var rotation = meterTick.transform.localRotation;
            var scale = meterTick.transform.localScale;

            var clone = SceneHelper.Duplicate(meterTick);
            clone.transform.SetParent(parent.transform);
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            clone.transform.localScale = scale;

            return clone;
        }

        /// <summary>
        /// Moves offsetMax.x up by distance/seconds for each second of frame time until it reaches
        /// toX, so the last frame can step slightly past toX. If toX is not above fromX, the loop
        /// is skipped and only the wait and the callback run. A duration that is not positive falls
        /// back to 1 second.
        /// </summary>
        IEnumerator AnimateProgressBarUpdate(float fromX, float toX, float seconds, Action postUpdateCallback)
        {
            postUpdateCallback = postUpdateCallback ?? Noop();

            DebugLog($"AnimateProgressBarUpdate called, with fromX:{fromX}, toX:{toX}, seconds{seconds}");
            // Assumes both positions are at or below zero, as offsets from the empty position are;
            // -300 to -200 gives 100.
            float distance = Math.Abs(Math.Abs(fromX) - Math.Abs(toX));
            RectTransform transform = meter.GetComponent<RectTransform>();

            DebugLog($"AnimateProgressBarUpdate distance:{distance}");

            seconds = seconds > 0 ? seconds : 1;
            float newOffSetMax_X = fromX;

            while (transform.offsetMax.x < toX)
            {
                newOffSetMax_X += distance * Time.deltaTime / seconds;
                transform.offsetMax = new Vector2(newOffSetMax_X, transform.offsetMax.y);                
                yield return null;
            }

            /*     Had to hack in some delay to prevent the subsequent coin flyover and text update from 
             *     interferring and making the completion of the progress bar slightly off..   
             */
             yield return PROGRESSBAR_ANIMATION_DURATION;

            postUpdateCallback.Invoke();

            DebugLog("AnimateProgressBarUpdate done");

        }

        /// <summary>
        /// These two readers are called once from Init, so they capture the layout as it is at
        /// Awake.
        /// </summary>
        Vector2 GetInitialMeterOffsetMax()
        {
            var meterTransform = meter.GetComponent<RectTransform>();
            return meterTransform.offsetMax;
        }

        float GetIntialMeterTickPositionX()
        {
            var tickTransform = meterTick.GetComponent<RectTransform>();
            return tickTransform.localPosition.x;
        }

        /// <summary>
        /// Default callback, so Invoke is never called on null.
        /// </summary>
        Action Noop() { return delegate { DebugLog("Noop"); }; }

        void DebugLog(string msg, params string[] formatter)
        {
            if (adLogger != null)
            {
            }
        }

        /// <summary>
        /// Tags every message with this class name for AdLogger.
        /// </summary>
        void InfoLog(string msg, params string[] formatter)
        {
            if (adLogger != null)
            {
                adLogger.InfoLog("AdViewMeterGroupView", msg, formatter);
            }
        }

        #endregion
    }

}
