using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the announcements to present to the user.
    /// Returns the list of announcements.
    /// </summary>
    class GetAnnouncementsRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetAnnouncementsMethod = "getAnnouncements";

        private const string AnnouncementsKey = "announcements";

        #region Constructors

        public GetAnnouncementsRequestHandler(IUserSession userSession, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetAnnouncementsMethod, clientHandler)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            var announcementData = pcr.Result[AnnouncementsKey] as IList<object>;
            if (announcementData == null)
            {
                throw new System.ArgumentException(string.Format("Expecting response/result to contain field '{0}'",
                    AnnouncementsKey));
            }
            IList<IRalteroAnnouncement> announcements = new List<IRalteroAnnouncement>();
            foreach (Dictionary<string, object> announcement in announcementData)
            {
                announcements.Add(new RalteroAnnouncement(announcement));
            }
            return new AsyncCallResult(announcements);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("Announcements = {0}", result.GetResult<IList<IRalteroAnnouncement>>().Count);
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Announcements: user={0}", UserSession.Username); }
        }
    }
}
