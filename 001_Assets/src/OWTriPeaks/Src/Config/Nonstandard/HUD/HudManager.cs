using System;
using System.Collections.Generic;
using UnityEngine;
using Src;
using Src.Managers;

[System.Serializable]
/*
 * This class stores which components of the HUD to show or hide on each screen
 */
public class HudState
{
    public string uiName;
    public bool[] state = new bool[HudCfg.NUM_HUD_ELEMENTS];
}

/*
 * If we add more ui screens, we need to also update HudCfg.NUM_UI_SCREENS.
 * Similarly, if we add more hud elements, we need to also update HudCfg.NUM_HUD_ELEMENTS.
 * Those two values must be kept up to date.
 */

public class HudCfg : ScriptableObject
{
    public static int NUM_UI_SCREENS = 14; //No screens have been deleted since inception, only added so less problematic
    public static int NUM_HUD_ELEMENTS = 15; //Don't change this number becaue the ones I deleted still exist as placeholders


    private HudState currentHudState;
    public HudState[] hudStates;

    public HudCfg()
    {
        hudStates = new HudState[NUM_UI_SCREENS];
        classTypeToUIEnum = new Dictionary<Type, UIScreen>()
        {
            {typeof(IslandController), UIScreen.ISLAND},
            {typeof(TreasureShrineUIController), UIScreen.TREASURE_SHRINE},
            {typeof(ClubMainScreenController), UIScreen.CLUB_MAIN},
            {typeof(ClubPerkIslandUIController), UIScreen.CLUB_PERK},
        };
    }

    public static HudCfg Inst
    {
        get
        {
            return TripeaksGlobals.Inst.hudCfg;
        }
    }

    private Dictionary<System.Type, UIScreen> classTypeToUIEnum;

    public HudState[] GetHudStates()
    {
        return hudStates;
    }

    public HudState GetHudStateForUI(System.Type uiType)
    {
        UIScreen uiScreen;
        if (classTypeToUIEnum.TryGetValue(uiType, out uiScreen))
        {
            return hudStates[(int) uiScreen];
        }

        return null;
    }

    public HudElement[] GetHudElements()
    {
        HudElement[] r = new HudElement[NUM_HUD_ELEMENTS];
        int idx = 0;
        foreach (HudElement i in Enum.GetValues(typeof(HudElement)))
        {
            r[idx] = i;
            idx++;
        }
        return r;
    }

    //A UIScreen is a panel of UI that we know the key by.
    //Thus, things like NPC convos won't have a UIScreen.
    public UIScreen[] GetUIScreens()
    {
        UIScreen[] r = new UIScreen[NUM_UI_SCREENS];
        int idx = 0;
        foreach (UIScreen i in Enum.GetValues(typeof(UIScreen)))
        {
            r[idx] = i;
            idx++;
        }
        return r;
    }
}

/*
 * This class tracks the visibility of the ui hud
 *
 */
public class HudController
{
    private static HudController inst;

    public static HudController Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new HudController();
            }
            return inst;
        }
    }

    public void UpdateHud(Ixviro.V1_1.IContextSwitchUI uiScreen)
    {
        if (uiScreen == null)
        {
            return;
        }
        var uiType = uiScreen.GetType();
        var hudState = HudCfg.Inst.GetHudStateForUI(uiType);
        if (hudState == null)
        {
            return;
        }

        var removeComb = true;

        int idx = 0;

        foreach (HudElement i in Enum.GetValues(typeof(HudElement)))
        {
            if (hudState.state[(int)i])
            {
                ShowHudElement(i, true);
            }
            else
            {
                HideHudElement(i);
            }
            idx++;
        }
    }

    /**
     * This is one of those god functions I don't like because the switch case is long, but it does serve the purpose.
     *
     * @param element This element represents
     * @param show this is here to tell our callers if the element is being shown or hidden. The functions this calls should internally check if they can show.
     */
    public void ShowHudElement(HudElement element, bool show)
    {
        switch (element)
        {
            case HudElement.FREE:
                FreeCoinsHUDController.Inst.TryShow();
                break;
            case HudElement.CLUBS:
                ClubHudButtonController.Inst.TryShow();
                break;
            case HudElement.QUESTS:
                DCHudButtonUIController.Inst.TryShow();
                break;
            case HudElement.VIP:
                RalteroHud.Inst.ToggleVIPHud(true);
                break;
            case HudElement.COIN_METER:
                RalteroHud.Inst.TryShow();
                break;
            case HudElement.BUY:
                RalteroHud.Inst.TryShow();
                break;
            case HudElement.MENU:
                RalteroHud.Inst.TryShow();
                break;
            case HudElement.LEADERBOARD:
                LeaderboardHudUINew.Inst.UpdateHudState();
                break;
            case HudElement.EXPERT:
                TriPeaks.Inst.SetBriefcaseViewsToClickable();
                break;
            case HudElement.WORLD:
                WorldSelectorButtonController.Inst.TryShow();
                break;
            case HudElement.MAP:
                IslandBackButtonController.Inst.TryShow();
                break;
            case HudElement.EXIT:
                break;
            case HudElement.INBOX:
                InboxHudButtonUIController.Inst.TryShow();
                break;
            case HudElement.SHARE:
                ShareAppHudButtonUICtrl.Inst.TryShow();
                break;
            case HudElement.CHAT:
                ChatManager.Inst.TryShow();
                break;
        }
    }


    public void HideHudElement(HudElement element)
    {
        switch (element)
        {
            case HudElement.FREE:
                FreeCoinsHUDController.Inst.Hide();
                break;
            case HudElement.CLUBS:
                ClubHudButtonController.Inst.Hide();
                break;
            case HudElement.QUESTS:
                DCHudButtonUIController.Inst.Hide();
                break;
            case HudElement.VIP:
                RalteroHud.Inst.ToggleVIPHud(false);
                break;
            case HudElement.COIN_METER:
                RalteroHud.Inst.Hide();
                break;
            case HudElement.BUY:
                RalteroHud.Inst.Hide();
                break;
            case HudElement.MENU:
                RalteroHud.Inst.Hide();
                break;
            case HudElement.LEADERBOARD:
                LeaderboardHudUINew.Inst.Hide();
                break;
            case HudElement.EXPERT:
                TriPeaks.Inst.SetBriefcaseViewsToPassthrough();
                break;
            case HudElement.WORLD:
                WorldSelectorButtonController.Inst.Hide();
                break;
            case HudElement.MAP:
                IslandBackButtonController.Inst.Hide();
                break;
            case HudElement.EXIT:
                break;
            case HudElement.INBOX:
                InboxHudButtonUIController.Inst.Hide();
                break;
            case HudElement.SHARE:
                ShareAppHudButtonUICtrl.Inst.Hide();
                break;
            case HudElement.CHAT:
                ChatManager.Inst.TryHide();
                break;
        }
    }
}
