// Stands in for the Swrve SDK's SwrveSDK: keeps the events and user updates it is given; has no campaigns, so shows no message.
using System.Collections.Generic;
using Swrve;
using Swrve.Messaging;

public class SwrveSDK
{
    public readonly List<KeyValuePair<string, Dictionary<string, string>>> NamedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();
    public readonly List<Dictionary<string, string>> UserUpdates = new List<Dictionary<string, string>>();

    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrvePushNotificationListener PushNotificationListener;

    public bool Initialised { get; private set; }

    public void Init(int appId, string apiKey, SwrveConfig config)
    {
        Initialised = true;
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        NamedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(name, payload));
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        UserUpdates.Add(attributes);
    }

    public SwrveMessage GetMessageForEvent(string eventName)
    {
        return null;
    }

    public bool IsMessageDispaying()
    {
        return false;
    }
}
