/*
 * JSON helpers built partly on Unity's JsonUtility and partly on a reflection-based writer. ToJson
 * walks an object's public instance fields recursively, turning strings, booleans, numbers, arrays
 * and nested objects into JSON text, skipping nulls and empty objects, with strings passed through
 * a character filter and escaping. The reading side wraps Unity's parser, adding an array wrapper
 * for top-level arrays and a key and value list form for string dictionaries. FormatJson
 * pretty-prints any JSON string without parsing it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Globalization;

namespace Calrora.Internal.Utility
{
    public static class CalroraJsonUtility
    {
        /// <summary>
        /// Collects already encoded field values by name and joins them into an object literal;
        /// values are inserted verbatim, so they must already be valid JSON.
        /// </summary>
        private class JsonObject
        {
            private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

            public void AddField(string name, string value)
            {
                fields.Add(name, value);
            }

            public string ToString()
            {
                var jsonString = "{";

                foreach (var field in fields)
                {
                    jsonString += "\"" + field.Key + "\":" + field.Value + ",";
                }

                if (fields.Count > 0)
                {
                    // Drops the trailing comma after the last field, so two fields give
                    // {"a":1,"b":2} and none give {}.
                    jsonString = jsonString.Remove(jsonString.Length - 1);
                }

                jsonString += "}";

                return jsonString;
            }
        }

        /// <summary>
        /// Stores a dictionary as parallel key and value lists, a shape JsonUtility can serialize,
        /// since it does not handle Dictionary directly.
        /// </summary>
        [Serializable]
        private class SerializableDictionary<TKey, TValue>
        {
            public List<TKey> keys = new List<TKey>();
            public List<TValue> values = new List<TValue>();

            public SerializableDictionary(Dictionary<TKey, TValue> dictionary)
            {
                foreach (var kvp in dictionary)
                {
                    keys.Add(kvp.Key);
                    values.Add(kvp.Value);
                }
            }

            public Dictionary<TKey, TValue> ToDictionary()
            {
                var dictionary = new Dictionary<TKey, TValue>();

                // Pairs are rebuilt up to the shorter list, so an extra key or value is dropped,
                // and a repeated key makes Add throw.
                for (int index = 0; index != Math.Min(keys.Count, values.Count); index++)
                {
                    dictionary.Add(keys[index], values[index]);
                }

                return dictionary;
            }
        }

        public static string ToJson(object obj)
        {
            // Arrays become a JSON array at the top level; any other value must be non-null, since
            // SerializeObject calls GetType on it.
            if (obj != null && obj.GetType().IsArray)
            {
                return ArrayToJson(obj);
            }
            var jsonObject = new JsonObject();
            SerializeObject(jsonObject, obj);
            return jsonObject.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return JsonUtility.FromJson<T>(json);
        }
        
        /// <summary>
        /// Converts a JSON array string to an array of type T.
        /// Unity's JsonUtility requires top-level JSON in the form { "array": [...] }
        /// </summary>
        /// <typeparam name="T">The type of elements in the array</typeparam>
        /// <param name="json">JSON array string starting with [</param>
        /// <returns>Array of type T</returns>
        public static T[] FromJsonArray<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                // Check if the json starts with [ (an array)
                if (json.TrimStart().StartsWith("["))
                {
                    // Wrap the array in an object with a field named "array"
                    string wrappedJson = "{\"array\":" + json + "}";
                    // Example: [1,2] becomes {"array":[1,2]}, which maps onto the wrapper's array
                    // field.
                    ArrayWrapper<T> wrapper = JsonUtility.FromJson<ArrayWrapper<T>>(wrappedJson);
                    return wrapper.array;
                }
                
                // If the json is already an object or has unbalanced brackets,
                // try to extract the array part
                if (json.Contains("[") && json.Contains("]"))
                {
                    // Takes the text from the first [ to the last ], so {"items":[1,2]} yields
                    // [1,2].
                    int start = json.IndexOf('[');
                    int end = json.LastIndexOf(']') + 1;
                    
                    if (start >= 0 && end > start)
                    {
                        string arrayPart = json.Substring(start, end - start);
                        string wrappedJson = "{\"array\":" + arrayPart + "}";
                        ArrayWrapper<T> wrapper = JsonUtility.FromJson<ArrayWrapper<T>>(wrappedJson);
                        return wrapper.array;
                    }
                }
                
                // If we couldn't handle it above, try the original approach
                ArrayWrapper<T> arr = JsonUtility.FromJson<ArrayWrapper<T>>(json);
                // Reached only when no [ is followed later by a ], so the text must already be an
                // object with an array field.
                return arr.array;
            }
            catch (Exception e)
            {
                // Parse errors are logged through Unity directly, bypassing the AMDebug logging
                // mode, and null is returned.
                Debug.LogWarning($"Failed to deserialize JSON to array: {json}. Error: {e.Message}");
                return null;
            }
        }

        [Serializable]
        private class ArrayWrapper<T>
        {
            public T[] array;
        }

        private static string ToStringSafe(string inputString)
        {
            const string pattern =
                "[^a-zA-Z0-9!#€%&\\/\\(\\)=\\?@£$\\|\\[\\]=+\\-_'´,;.:<>\\*\\^\\\"\\\\s]"; //Without #€&%/()=?@£$|[]+-_'´,;.:<>*^\"\\s
            // Each character outside the allowed class becomes one space rather than being
            // removed.
            return Regex.Replace(inputString, pattern, " ");
        }

        private static void SerializeObject(JsonObject json, object obj)
        {
            // Only public instance fields are written, so properties and private fields never
            // appear in the output.
            var customFields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);

            foreach (var field in customFields)
            {
                var value = field.GetValue(obj);
                if (value == null)
                {
                    // Null fields are omitted instead of written as null.
                    continue;
                }

                var jsonString = GetJsonString(value);

                // A nested object whose own fields are all null or empty serializes to {} and is
                // dropped as well.
                if (jsonString != "{}")
                {
                    json.AddField(field.Name, jsonString);
                }
            }
        }

        public static string[] DictionaryToStringArray(Dictionary<string, string> dictionary)
        {
            var array = new List<string>();
            if (dictionary != null)
            {
                foreach (var kvp in dictionary)
                {
                    // Keys and values are sanitized without quotes and joined as key:value, so the
                    // pair a and b gives a:b.
                    array.Add(SanitizeString(kvp.Key, false) + ":" + SanitizeString(kvp.Value, false));
                }
            }

            return array.ToArray();
        }

        public static string DictionaryToJson(Dictionary<string, string> dictionary)
        {
            // The dictionary must not be null, because the wrapper constructor enumerates it.
            return JsonUtility.ToJson(new SerializableDictionary<string, string>(dictionary));
        }

        public static Dictionary<string, string> GetDictionaryFromJson(string jsonString)
        {
            var deserializedDictionary =
                JsonUtility.FromJson<SerializableDictionary<string, string>>(jsonString);
            return deserializedDictionary.ToDictionary();
        }

        private static string GetJsonString(object obj)
        {
            switch (obj)
            {
                // Strings are filtered, escaped and quoted by SanitizeString.
                case string _:
                    return SanitizeString(obj);
                case bool _:
                    // bool.ToString gives True or False, lowered here to JSON's true and false.
                    return obj.ToString().ToLower();
                case int _:
                case long _:
                case short _:
                case float _:
                case double _:
                case decimal _:
                    // Invariant culture keeps '.' as the decimal point under any device locale, so
                    // 1.5 never becomes 1,5, and keeps '-' as the minus sign.
                    return ((IConvertible)obj).ToString(CultureInfo.InvariantCulture);
            }

            // Arrays of any element type recurse element by element, and everything else is
            // treated as a nested object.
            if (obj.GetType().IsArray)
            {
                return ArrayToJson(obj);
            }

            var nextJsonObject = new JsonObject();
            SerializeObject(nextJsonObject, obj);
            return nextJsonObject.ToString();
        }

        private static string SanitizeString(object obj, bool addQuotationMarks = true)
        {
            var sanitizedString = ToStringSafe(obj.ToString());
            var returnString = String.Empty;
            // Backslashes are doubled before quotes are escaped; in the reverse order, the
            // backslash added for a quote would be doubled too. Example: a"b becomes a\"b.
            sanitizedString = sanitizedString.Replace("\\", "\\\\"); //double-escape backslashes
            sanitizedString = sanitizedString.Replace("\"", "\\\""); //escape quotations
            for (var i = 0; i < sanitizedString.Length; i++)
            {
                var character = sanitizedString[i];
                // Control characters such as newlines and tabs are dropped after escaping, so they
                // never reach the output.
                if (!char.IsControl(character))
                {
                    returnString += character;
                }
            }

            returnString.TrimEnd('\\');
            return addQuotationMarks ? "\"" + returnString + "\"" : returnString;
        }

        private static string ArrayToJson(object obj)
        {
            var stringBuilder = new StringBuilder();
            var array = (Array)obj;

            stringBuilder.Append("[");
            // Elements are comma separated with no spaces, so new[]{1,2} gives [1,2] and an empty
            // array gives [].
            for (var i = 0; i < array.Length; i++)
            {
                if (i > 0)
                    stringBuilder.Append(",");

                var value = array.GetValue(i);
                stringBuilder.Append(GetJsonString(value));
            }
            stringBuilder.Append("]");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Formats JSON string to make it more readable by adding line breaks and indentation
        /// </summary>
        public static string FormatJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                return json;

            try
            {
                // Works character by character without parsing, tracking only whether the cursor
                // is inside a string and the nesting depth, with two spaces of indent per level.
                var stringBuilder = new StringBuilder();
                bool inQuotes = false;
                int indentLevel = 0;

                foreach (char c in json)
                {
                    switch (c)
                    {
                        // Example: {"a":1} becomes {, a line break, two spaces, "a": 1, a line
                        // break and }.
                        case '{':
                        case '[':
                            stringBuilder.Append(c);
                            if (!inQuotes)
                            {
                                stringBuilder.AppendLine();
                                indentLevel++;
                                stringBuilder.Append(new string(' ', indentLevel * 2));
                            }
                            break;

                        case '}':
                        case ']':
                            if (!inQuotes)
                            {
                                stringBuilder.AppendLine();
                                indentLevel--;
                                stringBuilder.Append(new string(' ', indentLevel * 2));
                            }
                            stringBuilder.Append(c);
                            break;

                        case '"':
                            stringBuilder.Append(c);
                            // A quote preceded by an odd run of backslashes inside a string is
                            // escaped, so for example \" keeps inQuotes set and \\" does not.
                            int backslashes = 0;
                            while (inQuotes && stringBuilder[stringBuilder.Length - 2 - backslashes] == '\\') backslashes++;
                            bool isEscaped = backslashes % 2 == 1;
                            if (!isEscaped) inQuotes = !inQuotes;
                            break;

                        case ',':
                            stringBuilder.Append(c);
                            if (!inQuotes)
                            {
                                stringBuilder.AppendLine();
                                stringBuilder.Append(new string(' ', indentLevel * 2));
                            }
                            break;

                        // A space follows each colon outside strings, giving "key": value.
                        case ':':
                            stringBuilder.Append(c);
                            if (!inQuotes)
                                stringBuilder.Append(" ");
                            break;

                        default:
                            stringBuilder.Append(c);
                            break;
                    }
                }

                return stringBuilder.ToString();
            }
            catch
            {
                // Any exception while formatting returns the input unchanged.
                return json;
            }
        }
    }
}
