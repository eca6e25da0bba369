/*
 * Lets System.Text.Json read and write enums using the names given in their EnumMember attributes.
 * The non-generic factory accepts any enum type and uses reflection to build the generic converter
 * for that type. The generic converter derives from the built-in string enum converter. It passes
 * a naming policy built from the enum's EnumMember values and still accepts integer values on
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;


public sealed class JsonStringEnumMemberConverter : JsonConverterFactory
{
    public JsonStringEnumMemberConverter()
    {
    }

    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsEnum;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // The generic instance is itself a converter factory, since JsonStringEnumConverter<TEnum>
        // derives from JsonConverterFactory, so it is asked in turn for the actual converter.
        return ((JsonConverterFactory)Activator.CreateInstance(
            typeof(JsonStringEnumMemberConverter<>).MakeGenericType(typeToConvert)))
            .CreateConverter(typeToConvert, options);
    }
}


public sealed class JsonStringEnumMemberConverter<TEnum>
    : JsonStringEnumConverter<TEnum> where TEnum : struct, Enum
{
    public JsonStringEnumMemberConverter()
        : base(namingPolicy: BuildNamingPolicy(), allowIntegerValues: true)
    {
    }

    private static JsonNamingPolicy BuildNamingPolicy()
    {
        // Each public static field of an enum is one of its members; members without the
        // attribute, or with a null Value, are dropped and keep their declared name.
        Dictionary<string, string> mapping = typeof(TEnum)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(fieldInfo => (fieldInfo.Name, Value: fieldInfo.GetCustomAttribute<EnumMemberAttribute>()?.Value))
            .Where(pair => pair.Value != null)
            .ToDictionary(pair => pair.Name, pair => pair.Value);

        // If no member is mapped, null is passed as the policy, so the base converter writes plain
        // member names.
        return mapping.Count > 0 ? new EnumMemberNamingPolicy(mapping) : null;
    }

    private sealed class EnumMemberNamingPolicy : JsonNamingPolicy
    {
        private readonly Dictionary<string, string> nameMap;

        public EnumMemberNamingPolicy(Dictionary<string, string> mapping) =>
            nameMap = mapping;

        /// <summary>
        /// Any name not in the map passes through unchanged.
        /// </summary>
        public override string ConvertName(string name) =>
            nameMap.TryGetValue(name, out string customName) ? customName : name;
    }
}
