// Stand-in for JsonFx's JsonWriter: objects to JSON text, written by Newtonsoft.Json with JsonFx's member rules (see JsonFxContract).
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonFxSettings.Writing);
        }
    }
}
