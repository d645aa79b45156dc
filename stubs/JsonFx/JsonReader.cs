// Stand-in for JsonFx's JsonReader: JSON text to objects of the given type, read by Newtonsoft.Json with JsonFx's member rules (see JsonFxContract).
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        // Null or blank text gives the type's default.
        public static T Deserialize<T>(string value)
        {
            return (T)Deserialize(value, typeof(T));
        }

        public static object Deserialize(string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(value, type, JsonFxSettings.Reading);
        }
    }
}
