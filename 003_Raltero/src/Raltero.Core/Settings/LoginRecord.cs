/*
 * Holds one login's details in a string-keyed dictionary so the record can be written to and read
 * back from JSON settings. It is built either from a live user session, copying provider, user
 * name, session id, a UTC timestamp and the password if it is set, or around a dictionary that has
 * already been parsed. Every property reads and writes through the private indexer, so the
 * dictionary is the only state. Serialize returns that same dictionary object, not a copy.
 */
namespace Raltero.Core.Settings
{
    using System;
    using System.Collections.Generic;

    using Raltero.Api;
    using Raltero.Utils.Json;
    using JsonValues = System.Collections.Generic.Dictionary<string, object>;

    internal class LoginRecord : ILoginRecord, IJsonSerialization
    {
        private const string LoginTypeKey = "LoginType";
        private const string UsernameKey = "Username";
        private const string PasswordKey = "Password";
        private const string WhenKey = "When";
        private const string SessionIdKey = "SessionId";

        private JsonValues values;

        public LoginRecord(IUserSession userSession)
        {
            this.values = new JsonValues();
            this.When = DateTime.UtcNow;
            this.LoginType = userSession.LoginProvider;
            this.Username = userSession.Username;
            this.RalteroSessionId = userSession.SessionId;
            // A null password leaves the key absent, and the getter then returns null all the
            // same.
            if (userSession.Password != null)
            {
                this.Password = userSession.Password;
            }
        }

        public LoginRecord(JsonValues values)
        {
            // The dictionary is kept as given, so later changes through the setters write into the
            // caller's dictionary.
            this.values = values;
        }

        private object this[string key]
        {
            get
            {
                object value;
                // TryGetValue leaves value null for a missing key, so the string getters return
                // null instead of throwing.
                this.values.TryGetValue(key, out value);
                return value;
            }
            set { this.values[key] = value; }
        }

        public LoginProviderType LoginType
        {
            get
            {
                // Convert.ToInt32 accepts any boxed numeric type, and it turns a missing key
                // (null) into 0.
                var value = Convert.ToInt32(this[LoginTypeKey]);
                return (LoginProviderType)value;
            }

            private set
            {
                this[LoginTypeKey] = (long)value;
            }
        }

        public string Username
        {
            get { return this[UsernameKey] as string; }

            private set
            {
                this[UsernameKey] = value;
            }
        }

        public string Password
        {
            get { return this[PasswordKey] as string; }

            private set
            {
                this[PasswordKey] = value;
            }
        }

        public JsonValues Serialize()
        {
            return this.values;
        }

        public void Deserialize(JsonValues values)
        {
            this.values = values;
        }

        public DateTime When
        {
            get
            {
                // The unboxing cast needs the stored object to be exactly a boxed long holding
                // ticks; a missing key or any other numeric type throws.
                return new DateTime((long)this[WhenKey], System.DateTimeKind.Utc);
            }

            private set
            {
                this[WhenKey] = value.Ticks;
            }
        }

        public string RalteroSessionId
        {
            get { return this[SessionIdKey] as string; }

            private set
            {
                this[SessionIdKey] = value;
            }
        }
    }
}
