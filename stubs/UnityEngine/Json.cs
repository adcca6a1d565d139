// Stand-in for the Unity engine: JsonUtility, with the engine's rules, parsed by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The engine's rules: only public and [SerializeField] instance fields (not [NonSerialized],
    /// not readonly, not properties) of serializable types; keys equal field names exactly;
    /// unknown keys ignored. Reading never leaves a nested serializable class or an array/List
    /// null (absent or null ones become empty); strings stay null. Null or empty input gives
    /// null; malformed input throws ArgumentException. Enums are numbers (names are read too).
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>The engine gives up on class nesting deeper than this.</summary>
        private const int MaxDepth = 10;

        /// <summary>
        /// Unity also offers FromJson(string, Type) and a public FromJsonOverwrite; neither is
        /// public here.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }

            // Any T is built here, while Unity rejects types derived from UnityEngine.Object in
            // FromJson, since those can only be filled by overwriting.
            var target = Create(typeof(T));
            Populate(target, Parse(json), 0);
            return (T)target;
        }

        /// <summary>
        /// Output is always compact; Unity's ToJson(object, bool prettyPrint) overload, which can
        /// indent, has no counterpart here.
        /// </summary>
        public static string ToJson(object obj) =>
            obj == null ? string.Empty : WriteObject(obj, 0).ToString(Formatting.None);

        /// <summary>Fills an existing object's serialized fields, as the engine loads an asset.</summary>
        internal static void Overwrite(string json, object target) => Populate(target, Parse(json), 0);

        private static JObject Parse(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }

            return token as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new Stack<Type>();
            for (var t = type; t != null && t.Assembly != typeof(JsonUtility).Assembly && t != typeof(object); t = t.BaseType)
            {
                chain.Push(t);
            }

            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType));
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }

            var element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }

            return IsNestedObject(type);
        }

        private static bool IsNestedObject(Type type) =>
            type.IsSerializable && !type.IsAbstract && !type.IsInterface && !type.IsPrimitive && !type.IsEnum
            && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type);

        /// <summary>The element type of a one-dimensional array or a List; null for anything else.</summary>
        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>Runs the parameterless constructor (field initialisers included) where there is one.</summary>
        private static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }

            return FormatterServices.GetUninitializedObject(type);
        }

        private static void Populate(object target, JObject json, int depth)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var token = json?.Property(field.Name, StringComparison.Ordinal)?.Value;
                var current = field.GetValue(target);
                var value = token == null ? current : Read(token, field.FieldType, current, depth + 1);
                field.SetValue(target, value ?? EmptyValue(field.FieldType, depth + 1));
            }
        }

        /// <summary>What an absent or null field reads as: strings stay null, the rest are empty.</summary>
        private static object EmptyValue(Type type, int depth)
        {
            if (type == typeof(string) || depth > MaxDepth)
            {
                return null;
            }

            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }

            var target = Create(type);
            if (ElementType(type) == null)
            {
                Populate(target, null, depth);
            }

            return target;
        }

        /// <summary>A value of the field's type, or the field's current value where the token does not fit.</summary>
        private static object Read(JToken token, Type type, object current, int depth)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            var element = ElementType(type);
            if (element != null)
            {
                if (!(token is JArray array))
                {
                    return current;
                }

                var items = array.Select(item => Read(item, element, null, depth) ?? EmptyValue(element, depth + 1)).ToList();
                if (type.IsArray)
                {
                    var result = Array.CreateInstance(element, items.Count);
                    for (var i = 0; i < items.Count; i++)
                    {
                        result.SetValue(items[i], i);
                    }

                    return result;
                }

                var list = (IList)Activator.CreateInstance(type);
                items.ForEach(item => list.Add(item));
                return list;
            }

            if (IsNestedObject(type))
            {
                if (!(token is JObject json) || depth > MaxDepth)
                {
                    return current;
                }

                var target = current ?? Create(type);
                Populate(target, json, depth);
                return target;
            }

            if (!(token is JValue value))
            {
                return current;
            }

            try
            {
                if (type.IsEnum)
                {
                    return value.Type == JTokenType.String
                        ? Enum.Parse(type, (string)value)
                        : Enum.ToObject(type, Convert.ToInt64(value.Value, CultureInfo.InvariantCulture));
                }

                return value.ToObject(type);
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException
                                              || exception is InvalidCastException || exception is OverflowException)
            {
                return current;
            }
        }

        private static JToken Write(object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                return new JValue((string)value ?? string.Empty);
            }

            if (type.IsEnum)
            {
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (type.IsPrimitive)
            {
                return new JValue(value);
            }

            var element = ElementType(type);
            if (element != null)
            {
                return new JArray(((IEnumerable)value ?? Array.Empty<object>()).Cast<object>()
                    .Select(item => Write(item, element, depth + 1)));
            }

            return WriteObject(value ?? Create(type), depth + 1);
        }

        private static JObject WriteObject(object obj, int depth)
        {
            var json = new JObject();
            if (depth > MaxDepth)
            {
                return json;
            }

            foreach (var field in SerializedFields(obj.GetType()))
            {
                json[field.Name] = Write(field.GetValue(obj), field.FieldType, depth);
            }

            return json;
        }
    }
}
