// Stands in for the Facebook SDK's Utilities: reading result dictionaries and building an access token from a stored one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object resultObj;
            if (dictionary.TryGetValue(key, out resultObj) && resultObj is T)
            {
                value = (T)resultObj;
                return true;
            }
            value = default(T);
            return false;
        }

        public static string ToCommaSeparateList(IEnumerable<string> list)
        {
            if (list == null)
            {
                return string.Empty;
            }
            return string.Join(",", list.ToArray());
        }

        public static AccessToken ParseAccessTokenFromResult(IDictionary<string, object> resultDictionary)
        {
            string userID;
            string accessToken;
            TryGetValue(resultDictionary, LoginResult.UserIdKey, out userID);
            TryGetValue(resultDictionary, LoginResult.AccessTokenKey, out accessToken);
            return new AccessToken(accessToken, userID, ParseExpirationDate(resultDictionary),
                ParsePermissions(resultDictionary), ParseLastRefresh(resultDictionary));
        }

        // Seconds since 1970; none or 0: DateTime.MaxValue.
        static DateTime ParseExpirationDate(IDictionary<string, object> resultDictionary)
        {
            string expiration;
            int seconds;
            if (TryGetValue(resultDictionary, LoginResult.ExpirationTimestampKey, out expiration)
                && int.TryParse(expiration, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) && seconds > 0)
            {
                return FromTimestamp(seconds);
            }
            return DateTime.MaxValue;
        }

        static IEnumerable<string> ParsePermissions(IDictionary<string, object> resultDictionary)
        {
            string permissions;
            if (TryGetValue(resultDictionary, LoginResult.PermissionsKey, out permissions))
            {
                return permissions.Split(',').ToList();
            }
            IEnumerable<object> permissionList;
            if (TryGetValue(resultDictionary, LoginResult.PermissionsKey, out permissionList))
            {
                return permissionList.Select(p => p.ToString()).ToList();
            }
            return new List<string>();
        }

        static DateTime? ParseLastRefresh(IDictionary<string, object> resultDictionary)
        {
            string lastRefresh;
            int seconds;
            if (TryGetValue(resultDictionary, "last_refresh", out lastRefresh)
                && int.TryParse(lastRefresh, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) && seconds > 0)
            {
                return FromTimestamp(seconds);
            }
            return null;
        }

        static DateTime FromTimestamp(int timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
        }
    }
}
