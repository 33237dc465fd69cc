// Stands in for the Swrve SDK's SwrveConfig: holds the settings given.
namespace Swrve
{
    public class SwrveConfig
    {
        public string UserId;
        public string AppVersion;
        public string AppStore;
        public bool PushNotificationEnabled;
        public string GCMSenderId;
        public string GCMPushNotificationTitle;
    }
}
