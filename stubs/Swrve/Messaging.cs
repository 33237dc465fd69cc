// Stands in for the Swrve SDK's in-app messaging types (Swrve.Messaging).
namespace Swrve.Messaging
{
    public class SwrveMessage
    {
        public int Id;
        public string Name;
    }

    public class SwrveMessageFormat
    {
        public SwrveMessage Message;
    }

    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);
        void OnShowing(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }

    public interface ISwrveCustomButtonListener
    {
        void OnAction(string customAction);
    }
}
