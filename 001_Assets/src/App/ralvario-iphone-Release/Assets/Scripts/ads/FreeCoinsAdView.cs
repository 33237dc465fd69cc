/*
 * Holds the free-coins button's three reward groups (coins, free play, wild) and the coin amount
 * text, and shows, hides or sets them when FreeCoinsAdController asks. Each setter does nothing
 * when its scene reference is unassigned, so a partly wired prefab does not throw.
 */
using UnityEngine;
using UnityEngine.UI;

using Raltero.Core;

namespace Ads
{
    public class FreeCoinsAdView : Ixviro.V1_1.UIBaseController
    {
        /// <summary>
        /// Named arguments for the ShowHide helpers.
        /// </summary>
        const bool  SHOW = true;
        const bool   HIDE = false;

        /// <summary>
        /// The first instance to wake claims this; FreeCoinsAdController polls it until it is set.
        /// </summary>
        public static FreeCoinsAdView Inst = null;

        public GameObject coinRewardGroup;
        public GameObject freePlayRewardGroup;
        public GameObject wildRewardGroup;

        public UnityEngine.UI.Text coinAmountText;

        AdLogger adLogger;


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

        void Init()
        {
            adLogger = AdLogger.Inst;
            InfoLog("Initialization");
        }

        // CoinGroup
        public void ShowCoinRewardGroup() { ShowHideCoinRewardGroup(SHOW); }
        public void HideCoinRewardGroup() { ShowHideCoinRewardGroup(HIDE); }

        // FreePlayGroup
        public void ShowFreePlayRewardGroup() { ShowHideFreePlayRewardGroup(SHOW); }
        public void HideFreePlayRewardGroup() { ShowHideFreePlayRewardGroup(HIDE); }

        // WildGroup
        public void ShowWildRewardGroup() { ShowHideWildRewardGroup(SHOW); }
        public void HideWildRewardGroup() { ShowHideWildRewardGroup(HIDE); }

        // CoinAmountText
        public void SetCoinRewardAmount(string copy)
        {
            // Takes already formatted text; the controller applies the number formatting and any
            // prefix.
            if (coinAmountText != null)
            {
                coinAmountText.text = copy;
            }
        }


        /// <summary>
        /// Each helper changes only its own group, so the caller must hide the others.
        /// </summary>
        void ShowHideCoinRewardGroup(bool active)
        {
            if (coinRewardGroup != null)
            {
                DebugLog("ShowHideCoinRewardGroup called with:{0}", active.ToString());
                coinRewardGroup.SetActive(active);
            }
        }

        void ShowHideFreePlayRewardGroup(bool active)
        {
            if (freePlayRewardGroup != null)
            {
                DebugLog("ShowHideFreePlayRewardGroup called with:{0}", active.ToString());
                freePlayRewardGroup.SetActive(active);
            }
        }

        void ShowHideWildRewardGroup(bool active)
        {
            if (wildRewardGroup != null) 
            {
                DebugLog("ShowHideWildRewardGroup called with:{0}", active.ToString());
                wildRewardGroup.SetActive(active);
            }
        }

        void DebugLog(string msg, params string[] formatter)
        {
            if (adLogger != null)
            {
            }
        }

        /// <summary>
        /// Tags messages with this class name.
        /// </summary>
        void InfoLog(string msg, params string[] formatter)
        {
            if (adLogger != null)
            {
                adLogger.InfoLog("FreeCoinsAdView", msg, formatter);
            }
        }
}

}
