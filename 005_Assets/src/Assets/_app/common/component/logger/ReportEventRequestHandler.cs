/*
 * Reports a generic event made of a category, an action, a campaign identifier and a label, plus
 * optional extra pairs. The four named values are stored first as request parameters, so later
 * extra data cannot override them. The private properties read them back only to build the audit
 * text. A reply with an ack field counts as success.
 */
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report a generic event to the Proxy service.
    /// </summary>
    class ReportEventRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportEventMethod = "notifyEvent";

        private const string CategoryKey = "category";
        private const string ActionKey = "action";
        private const string CampaignKey = "label";
        private const string LabelKey = "alternateLabel";
        private const string AckKey = "ack";

        #region Constructors

        public ReportEventRequestHandler(IUserSession userSession, string category, string action, string campaignIdentifier,
            string label, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportEventMethod, clientHandler)
        {
            // Null arguments are still stored as null values, so each of these four keys is
            // present in the request.
            this.AddParameter(CategoryKey, category);
            this.AddParameter(ActionKey, action);
            // The campaign identifier travels under the "label" key and the label under
            // "alternateLabel"; the constant names follow the meaning, not the wire key.
            this.AddParameter(CampaignKey, campaignIdentifier);
            this.AddParameter(LabelKey, label);
            // Extra pairs whose keys match any of the four above are dropped, because this merge
            // does not overwrite.
            this.AddParameters(extraData);
        }

        #endregion

        #region Private Properties

        private string Category
        {
            get { return GetParameter<string>(CategoryKey, null); }
        }

        private string Action
        {
            get { return GetParameter<string>(ActionKey, null); }
        }

        private string Campaign
        {
            get { return GetParameter<string>(CampaignKey, null); }
        }

        private string Label
        {
            get { return GetParameter<string>(LabelKey, null); }
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return pcr.Result.ContainsKey(AckKey) ? AsyncCallResult.True : AsyncCallResult.False;
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            return result.GetResult<bool>() ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get
            {
                // Null values print as empty text in string.Format, e.g. "category=game,
                // action=start, campaign=, label=".
                return string.Format("category={0}, action={1}, campaign={2}, label={3}",
                    this.Category, this.Action, this.Campaign, this.Label);
            }
        }
    }
}
