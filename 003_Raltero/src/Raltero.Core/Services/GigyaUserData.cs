/*
 * Holds a key/value dictionary from an external login together with the provider type it came
 * from, and reads its "email" entry as a string. Serialize hands back the stored dictionary itself
 * and Deserialize swaps in the given one, so this object and the serializer share the same
 * instance.
 */
using System.Collections.Generic;

using Raltero.Utils.Json;
using Raltero.Utils;
using Raltero.Api;

namespace Raltero.Core.Services
{
    public class GigyaUserData : IExternalUserData, IJsonSerialization
    {
        private Dictionary<string, object> gigyaData;

        public GigyaUserData(LoginProviderType provider, Dictionary<string, object> data)
        {
            Validation.CheckNotNull(data, "data");

            Provider = provider;
            gigyaData = data;
        }

        public LoginProviderType Provider { get; private set; }

        public string Email
        {
            get
            {
                object emailObject;
                // TryGetValue leaves emailObject null when the key is absent, and the as cast
                // gives null when the value is not a string, so Email is null in both cases.
                gigyaData.TryGetValue("email", out emailObject);
                return emailObject as string;
            }
        }

        /// <summary>
        /// This should be IDictionary serializable so a JSON serialization library can serialize it
        /// </summary>
        /// <value>The data.</value>
        public Dictionary<string, object> Data
        {
            get
            {
                return gigyaData;
            }
        }

        public Dictionary<string, object> Serialize()
        {
            return gigyaData;
        }

        public void Deserialize(Dictionary<string, object> values)
        {
            gigyaData = values;
        }
    }
}
