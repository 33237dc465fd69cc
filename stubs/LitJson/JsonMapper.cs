// Stands in for LitJson's JsonMapper, handing on to Newtonsoft.Json (public fields and properties, as LitJson maps them).
using Newtonsoft.Json;

namespace LitJson
{
    public class JsonMapper
    {
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
