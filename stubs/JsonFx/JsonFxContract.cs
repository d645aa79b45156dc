// Stand-in for JsonFx's member rules, handed to Newtonsoft.Json: public fields and public read-write properties, JsonIgnore honoured, enums by name (read by name or number), values replaced rather than merged.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    internal class JsonFxContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Private members marked with Newtonsoft's JsonProperty are not listed, unlike
        /// Newtonsoft's default resolver, which includes them.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            foreach (FieldInfo f in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!f.IsDefined(typeof(JsonIgnoreAttribute), true)) members.Add(f);
            foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite) continue;
                if (p.GetGetMethod() == null || p.IsDefined(typeof(JsonIgnoreAttribute), true)) continue;
                members.Add(p);
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            FieldInfo field = member as FieldInfo;
            property.Writable = field == null || !field.IsInitOnly;
            // Clearing Ignored means Newtonsoft's own JsonIgnore does not drop a listed member;
            // only the JsonFx attribute filtered above does.
            property.Ignored = false;
            return property;
        }
    }

    internal static class JsonFxSettings
    {
        static JsonSerializerSettings Make(NullValueHandling nulls)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new JsonFxContractResolver(),
                NullValueHandling = nulls,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Error,
            };
            settings.Converters.Add(new StringEnumConverter());
            return settings;
        }

        // A null in the text leaves the member at its default; written nulls stay in the text.
        internal static readonly JsonSerializerSettings Reading = Make(NullValueHandling.Ignore);
        internal static readonly JsonSerializerSettings Writing = Make(NullValueHandling.Include);
    }
}
