/*
 * Wraps a dictionary of login-provider user data, reports Facebook as the provider, and exposes
 * the email from a nested session entry. Serialize and Deserialize hand over and replace the same
 * dictionary instance rather than a copy.
 */
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Json;

namespace Raltero.Core.Services
{
    public class FacebookUserData: IExternalUserData, IJsonSerialization
    {
        private Dictionary<string, object> facebookData;

        public FacebookUserData(Dictionary<string, object> data)
        {
            Validation.CheckNotNull(data, "data");
            this.facebookData = data;
        }

        public LoginProviderType Provider
        {
            get { return LoginProviderType.Facebook; }
        }

        public string Email
        {
            get
            {
                // Expects a "facebookSession" key whose value is a dictionary; a missing key
                // throws KeyNotFoundException, while a missing "email" entry gives null.
                var fbSessionData = this.facebookData["facebookSession"] as Dictionary<string, object>;
                object email;
                fbSessionData.TryGetValue("email", out email);
                return email as string;
            }
        }

        public Dictionary<string, object> Data
        {
            get { return this.facebookData; }
        }

        public Dictionary<string, object> Serialize()
        {
            return this.facebookData;
        }

        public void Deserialize(Dictionary<string, object> values)
        {
            this.facebookData = values;
        }
    }
}
