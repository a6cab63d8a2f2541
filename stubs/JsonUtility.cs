// Stand-in for Unity's JsonUtility: System.Text.Json with Unity's rules (public fields only, no
// properties, no fields marked [NonSerialized]).
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = Options(false), pretty = Options(true);

        static JsonSerializerOptions Options(bool indented) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = indented,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityRules } },
        };

        /// <summary>
        /// Only public fields take part here. Private fields marked SerializeField, which Unity's
        /// JsonUtility includes, are skipped. Dictionaries and top-level arrays work here, unlike
        /// in Unity.
        /// </summary>
        static void UnityRules(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var member = info.Properties[i].AttributeProvider;
                if (member is PropertyInfo || member is FieldInfo f && f.IsDefined(typeof(NonSerializedAttribute))) info.Properties.RemoveAt(i);
            }
            // Unity also fills classes whose parameterless constructor is not public.
            if (info.CreateObject == null && info.Type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                info.CreateObject = () => Activator.CreateInstance(info.Type, true);
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, compact);
    }
}
