using System.Collections.Generic;

namespace Raltero.Utils.Json
{
    /// <summary>
    /// An object that converts itself to and from a JSON dictionary.
    /// </summary>
    public interface IJsonSerialization
    {
        Dictionary<string, object> Serialize();

        void Deserialize(Dictionary<string, object> values);
    }
}
