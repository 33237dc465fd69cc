/*
 * Renders one chat row from a message slot. Setup chooses the shown name and fills the message
 * text. System messages arrive as "__"-separated content: a translation key, then parameters.
 * Setup reloads the portrait only when the icon ids differ from the previous message's, then sets
 * the timestamp and background. Portraits load through a callback, so each Setup draws a fresh
 * seed and a callback whose captured seed no longer matches drops its sprite. RefreshIcon and the
 * click handlers read msgSlot, so they rely on a prior Setup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ChatEntryItemUI : MonoBehaviour {
    public UnityEngine.UI.Text usernameTextUI;
    public UnityEngine.UI.Text msgTextUI;
    public Image msgBackgroundImgUI;
    public GameObject userPortraitGO;
    public Color defaultBackgroundColor;
    public Color altBackgroundColor;
    public Color defaultTextColor;
    public Color systemTextColor;
    public GameObject resendBtnGO;
    public GameObject upgradeBtnGO;
    public UnityEngine.UI.Text btnResendTextUI;
    public UnityEngine.UI.Text timestampTextUI;
    public UnityEngine.UI.Text btnUpgradeTextUI;

    public ChatUIController.ChatMessageSlot msgSlot;

    /// <summary>
    /// Stays -1 until the first Setup; after that it holds that call's random seed, which pending
    /// portrait callbacks compare against.
    /// </summary>
    int setupSeed = -1;

    void Awake() {
        // The upgrade label does not depend on the message, so it is set once here rather than in
        // every Setup.
        btnUpgradeTextUI.text = Text.Inst.TranslateIfContains(ClubsText.NEW_SYSTEM_MESSAGE_BTN_TEXT);
    }

    public void Setup (ChatUIController.ChatMessageSlot msgSlot_) {
        resendBtnGO.SetActive(false);
        upgradeBtnGO.SetActive(false);

        // Read before msgSlot is replaced below, because the portrait comparison needs the message
        // this row showed last.
        ChatMessageModel prevMsg = msgSlot != null ? msgSlot.msg : null;
        ChatMessageModel currMsg = msgSlot_.msg;

        msgSlot = msgSlot_;

        // PendingResend and Failure survive a re-setup, so a failed row keeps its resend button
        // through UpdateTimeStamp; every other status resets to Default.
        if (msgSlot.status != ChatUIController.ChatMessageSlotStatus.PendingResend && msgSlot.status != ChatUIController.ChatMessageSlotStatus.Failure) 
        {
            msgSlot.status = ChatUIController.ChatMessageSlotStatus.Default;
        }

        setupSeed = UnityEngine.Random.Range(1, 100);
        // Local copy captured by the portrait callback; the field may change if Setup runs again
        // before the sprite arrives.
        int setupCode = setupSeed;

        string username = null;
        // Name priority: translated sysName for system messages, then the message's username, then
        // the default guest name.
        if(currMsg.sysMsg && currMsg.sysName != null) {
            username = Text.Inst.TranslateIfContains(currMsg.sysName);
        } else if(!string.IsNullOrEmpty(currMsg.username)) {
            username = currMsg.username;
        } else {
            username = ProfilePageData.Inst.defaultGuestName;
        }

        upgradeBtnGO.SetActive(false);

        //text
        if (currMsg.sysMsg) {
            msgTextUI.alignment = TextAnchor.MiddleCenter;
            msgTextUI.color = systemTextColor;

            // E.g. "sys_chat_name_change__A__B" splits into three parts: the key, then "A" and
            // "B".
            string[] splits = currMsg.content.Split(new string[]{"__"}, StringSplitOptions.None);
            if(splits.Length <= 0) {
                TPL.Error("System message from server is wrong : " + currMsg.content, TPL.Topic.CLUBS);
                InlinePicText.DrawLocalizedText(msgTextUI, ClubsText.UNKNOWN_CHAT_MESSAGE_TYPE);
                usernameTextUI.text = username;
            } else {
                string msgKey = splits[0];
                // An unrecognised key falls to the else branch, which shows a generic
                // new-message-type text and reveals the upgrade button.
                if(Text.Inst.Contains(msgKey)) {
                    string displayedMsg = Text.Inst.TranslateIfContains(msgKey);

                    //have more than one params in the message
                    if(splits.Length >= 3) {
                        //this is specific for "sys_chat_name_change" just cuz I'm lazy.
                        if(msgKey == "sys_chat_name_change") {
                            // For this key, splits[1] becomes the name label below, and the format
                            // arguments come from splits.Sublist(2, -1).
                            displayedMsg = string.Format(displayedMsg, splits.Sublist(2, -1));
                        } else if (msgKey == "sys_chat_perk_completion" || msgKey == "sys_chat_perk_almost_completion" || msgKey == "sys_chat_perk_half_completion") {
                            string perkId = splits.Length < 3 ? null : splits[2];
                            int perkIdInt = 0;

                            // A non-numeric id parses to 0, and anything outside 1..7 becomes 1.
                            // So "5" gives "[[perk5]]" and "9" gives "[[perk1]]". The format then
                            // receives "[[perk]]" and that tag as its two arguments.
                            int.TryParse(perkId, out perkIdInt);
                            if(perkIdInt < 1 || perkIdInt > 7) {
                                perkIdInt = 1;
                            }

                            displayedMsg = string.Format(displayedMsg, "[[perk]]", "[[perk" + perkIdInt.ToString() + "]]");
                        } else {
                            displayedMsg = string.Format(displayedMsg, splits.Sublist(1, -1));
                        }
                    }

                    //username depends on type of message.
                    if (msgKey == "sys_chat_name_change") {
                        // The "(_null_)" marker means no name, so the default guest name is shown
                        // instead.
                        usernameTextUI.text = splits[1] != "(_null_)" ? splits[1] : ProfilePageData.Inst.defaultGuestName;
                    } else {
                        usernameTextUI.text = username;
                    }
                    
                    InlinePicText.DrawLocalizedText(msgTextUI, displayedMsg);
                } else {
                    usernameTextUI.text = username;
                    InlinePicText.DrawLocalizedText(msgTextUI, Text.Inst.TranslateIfContains(ClubsText.NEW_SYSTEM_MESSAGE_TYPE));
                    upgradeBtnGO.SetActive(true);
                }
            }
        } else {
            msgTextUI.alignment = TextAnchor.UpperLeft;
            msgTextUI.color = defaultTextColor;

            usernameTextUI.text = username;
            InlinePicText.DrawLocalizedText(msgTextUI, currMsg.content);
        }

        //icon pic
        //Check the ids of both past and current message.
        //If there is no change in Ids, then there's no need to call
        //UserPortraitUIController.SetSpriteWithGO.  Note that sysIconId
        //has higher priority than picId.
        bool updatePic = true;
        // Four cases skip the reload, all needing a previous message. Both are system messages
        // with the same non-null sysIconId. Neither has a sysIconId and they share a non-null
        // picId other than "facebook". Both picIds are null and the facebookIds match. The old
        // picId is "facebook" and the facebookIds match.
        if(prevMsg != null) {
            if(prevMsg.sysMsg && currMsg.sysMsg && prevMsg.sysIconId == currMsg.sysIconId && prevMsg.sysIconId != null) {
                updatePic = false;
            }

            if(updatePic && prevMsg.sysIconId == null && currMsg.sysIconId == null
                && prevMsg.picId != null && prevMsg.picId == currMsg.picId && prevMsg.picId != "facebook") {
                updatePic = false;
            }

            if(updatePic && prevMsg.sysIconId == null && currMsg.sysIconId == null
                && prevMsg.picId == null && currMsg.picId == null
                && prevMsg.facebookId == currMsg.facebookId) {
                updatePic = false;
            }

            if(updatePic && prevMsg.sysIconId == null && currMsg.sysIconId == null
                && prevMsg.picId == "facebook"
                && prevMsg.facebookId == currMsg.facebookId) {
                updatePic = false;
            }    
        }
        
        //only update when there're changes.
        if(updatePic) {
            // sysIconId is used only for a system message with a non-empty sysIconId; otherwise
            // picId is used, with facebookId passed alongside.
            string iconId = string.IsNullOrEmpty(currMsg.sysIconId) || currMsg.sysMsg == false ? currMsg.picId : currMsg.sysIconId;

            PortraitCollectionData.Inst.GetSpriteById(iconId, (Sprite spr) => {
                // A newer Setup has replaced setupSeed, so this sprite belongs to a message the
                // row no longer shows.
                if(setupCode != setupSeed) {
                    //this message is already out of date.
                    return;
                }

                // Unity's overloaded bool check is false once the component is destroyed, so a
                // late callback doesn't touch a dead row.
                if(!this) return;
                UserPortraitUIController.SetSpriteWithGO(userPortraitGO, spr, iconId, false, true, false);
            }, currMsg.facebookId);
        }

        //timestamp
        UpdateTimeStamp(msgSlot);

        //bg
        if (msgSlot.useAltBg) {
            msgBackgroundImgUI.color = altBackgroundColor;
        } else {
            msgBackgroundImgUI.color = defaultBackgroundColor;
        }

    }

    /// <summary>
    /// Reloads the current portrait with the same icon-id rule as Setup, but without the change
    /// comparison or the seed check.
    /// </summary>
    public void RefreshIcon () {
        if(msgSlot == null) return;

        ChatMessageModel currMsg = msgSlot.msg;

        //icon pic
        string iconId = string.IsNullOrEmpty(currMsg.sysIconId) || currMsg.sysMsg == false ? currMsg.picId : currMsg.sysIconId;

        PortraitCollectionData.Inst.GetSpriteById(iconId, (Sprite spr) => {

            if(!this) return;
            UserPortraitUIController.SetSpriteWithGO(userPortraitGO, spr, iconId, false, true, false);
        }, currMsg.facebookId);
    }

    void UpdateTimeStamp(ChatUIController.ChatMessageSlot msgSlot_) {
        ChatMessageModel msg = msgSlot_.msg;

        // A failed send shows the literal "failure" in place of a time and offers the resend
        // button.
        if(msgSlot_.status == ChatUIController.ChatMessageSlotStatus.Failure) {
            timestampTextUI.text = "failure";
            resendBtnGO.SetActive(true);
        } else {
            UpdateTimeStamp(msg.lastUpdate);
            resendBtnGO.SetActive(false);
        }
    }

    /// <summary>
    /// Integer division truncates. For example, 119 s gives "now", 3599 s gives 59 minutes, 5399 s
    /// gives 1 hour and 90000 s gives 1 day. A time that will not parse gives "unknown", and a
    /// negative difference (a time ahead of CurrentTime.Now) also gives "now".
    /// </summary>
    void UpdateTimeStamp(string timeStr) {
        DateTime t;
        bool success = false;
        long diffInSeconds = -1;

        success = DateTime.TryParse(timeStr, out t);
        if(success) {    
            diffInSeconds = (long)((CurrentTime.Now() - t).TotalSeconds);
        }        

        string ret = null;
        if(!success) {
            ret = "unknown";
        } else if (diffInSeconds < 120) {
            ret = Text.Inst.TranslateIfContains("chat_time_now");
        } else if(diffInSeconds < 3600) {
            ret = string.Format(Text.Inst.TranslateIfContains("chat_time_minutes"), diffInSeconds / 60);
        } else if(diffInSeconds < 86400) {
            ret = string.Format(Text.Inst.TranslateIfContains("chat_time_hours"), diffInSeconds / 3600);
        } else {
            ret = string.Format(Text.Inst.TranslateIfContains("chat_time_days"), diffInSeconds / 86400);
        }

        timestampTextUI.text = ret;
    }

    /// <summary>
    /// Hands the slot to the chat controller for resending; the returned handle is always null.
    /// </summary>
    public CoroutineHandle OnResendClicked () {
        ChatUIController.Inst.ResendButtonClicked(msgSlot);
        return null;
    }

    /// <summary>
    /// Opens a fixed store page through Application.OpenURL; it ignores the message.
    /// </summary>
    public void OnUpgradeClicked () {
        string url = "https://play.google.com/store/apps/details?id=com.example.tripeaks";
        Application.OpenURL(url);
    }
}
