/*
 * Inbox settings asset holding the news and daily-coins switches and the daily ad dismiss
 * threshold and cooldown days; Inst returns the copy held by TripeaksGlobals.
 */
using UnityEngine;

public class InboxCfg : ScriptableObject 
{  
    public bool isAllowNews;
    public bool isShowDailyCoins = true;
    public int dailyAdDismissThreshold = 3;
    public int dailyAdDismissSingleCoolDownDays = 1;
    public int dailyAdDismissMaxCoolDownDays = 3;

    public static InboxCfg Inst
	{
		get{ return TripeaksGlobals.Inst.inboxCfg; }
	}
}
