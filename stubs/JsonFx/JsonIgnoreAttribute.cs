// Stand-in for JsonFx's JsonIgnore attribute: the member it marks is neither written nor read.
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class JsonIgnoreAttribute : Attribute { }
}
