/*
 * Shows a news campaign in the inbox: the campaign id saved at Initialize is looked up in the
 * campaign config to fill the title, body, button and icon, and accepting triggers the campaign's
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class InboxNewsUIController : InboxMessageBaseUIController 
{
    private string campaignId;

    public override void Initialize(string campaignId_, InboxListItemUIController uiController_, bool isActive)
    {
        base.Initialize(campaignId_, uiController_, isActive);

        campaignId = campaignId_;
    }

    public override void SetText()
    {
        DIPSCampaign campaign = DIPSCfg.Inst.GetCampaignByID(campaignId);
        if (campaign != null)
        {
            title.text = Text.Inst.TranslateIfContains(campaign.inboxTitle);
            text.text = Text.Inst.TranslateIfContains(campaign.inboxMsg);
            if (campaign.showViewBtn == true)
            {
                // A missing or empty button label falls back to the translated "View"; when
                // showViewBtn is false the OK button is hidden instead.
                okBtnText.text = (!string.IsNullOrEmpty(campaign.viewBtnText))
                    ? Text.Inst.TranslateIfContains(campaign.viewBtnText)
                    : Text.Inst.TranslateIfContains("View");
                okBtn.gameObject.SetActive(true);
            }
            else
            {
                okBtn.gameObject.SetActive(false);
            }
        }
    }

    public override void SetImage()
    {       
        DIPSCampaign campaign = DIPSCfg.Inst.GetCampaignByID(campaignId);
        // The icon is downloaded only when the image carries a UrlToUIImage component and the
        // campaign has a non-empty icon URL.
        if (campaign != null && string.IsNullOrEmpty(campaign.iconUrl) == false)
        {
            UrlToUIImage urlToImg = this.image.GetComponent<UrlToUIImage>();
            if (urlToImg)
            {
                urlToImg.DownloadImage(campaign.iconUrl);
                this.image.material = null;
            }
        }
    }

    public override void OnClickAccept()
    {
        base.OnClickAccept();
        // The click is reported to analytics before the campaign is looked up, so it is sent even
        // when no campaign is found.
        TripeaksAnalyticsV2.SendUIEvent("inbox", "news_clicked", campaignId);
        DIPSCampaign campaign = DIPSCfg.Inst.GetCampaignByID(campaignId);
        if (campaign != null)
        {
            campaign.TriggerPopup(DIPSTriggerType.NONE);
        }
    }
}
