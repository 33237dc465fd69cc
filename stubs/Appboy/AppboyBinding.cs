// Stands in for the Appboy (Braze) SDK's AppboyBinding: keeps the user, attributes, events and purchases it is given; sends nothing.
using System.Collections.Generic;

namespace Appboy
{
    public static class AppboyBinding
    {
        public static readonly List<string> CustomEvents = new List<string>();
        public static readonly List<KeyValuePair<string, decimal>> Purchases = new List<KeyValuePair<string, decimal>>();
        public static readonly Dictionary<string, object> CustomUserAttributes = new Dictionary<string, object>();
        public static string UserId;
        public static string UserEmail;

        public static void ChangeUser(string userId)
        {
            UserId = userId;
        }

        public static void SetUserEmail(string email)
        {
            UserEmail = email;
        }

        public static void LogCustomEvent(string eventName)
        {
            CustomEvents.Add(eventName);
        }

        public static void LogPurchase(string productId, string currencyCode, decimal price)
        {
            Purchases.Add(new KeyValuePair<string, decimal>(productId + " " + currencyCode, price));
        }

        public static void SetCustomUserAttribute(string key, string value)
        {
            CustomUserAttributes[key] = value;
        }

        public static void SetCustomUserAttribute(string key, bool value)
        {
            CustomUserAttributes[key] = value;
        }

        public static void UnsetCustomUserAttribute(string key)
        {
            CustomUserAttributes.Remove(key);
        }
    }
}
