using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Parsing helpers and lenient property readers for Json.NET objects. A reader returns the
    /// given default when the property is missing, null, or cannot be read as the asked type;
    /// names are matched exactly first, then without regard to case. Numbers and dates written as
    /// strings are read with the invariant culture.
    /// </summary>
    public static class JSONUtil
    {
        public static JObject JObjectParse(string json) { return JObject.Parse(json); }
        public static JArray JArrayParse(this string json) { return JArray.Parse(json); }

        private static JToken GetJProperty(JToken token, string name)
        {
            JToken value = token is JObject obj ? obj.GetValue(name, StringComparison.OrdinalIgnoreCase) : token?[name];
            return value == null || value.Type == JTokenType.Null || value.Type == JTokenType.Undefined ? null : value;
        }

        public static string GetJPropertyString(this JToken token, string name, string defaultValue = null)
        {
            JToken value = GetJProperty(token, name);
            return value == null ? defaultValue : value.Type == JTokenType.Date ? value.ToObject<DateTime>().ToString("o") : value.Type == JTokenType.Boolean ? ((bool)value ? "true" : "false") : value.ToString();
        }

        public static bool GetJPropertyBoolean(this JToken token, string name, bool defaultValue = false)
        {
            JToken value = GetJProperty(token, name);
            if (value == null) return defaultValue;
            if (value.Type == JTokenType.Boolean) return (bool)value;
            if (value.Type == JTokenType.Integer) return (long)value != 0;
            return bool.TryParse(value.ToString().Trim(), out bool b) ? b : defaultValue;
        }

        public static int GetJPropertyInt(this JToken token, string name, int defaultValue = 0)
        {
            JToken value = GetJProperty(token, name);
            return value != null && int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static double GetJPropertyDouble(this JToken token, string name, double defaultValue = 0)
        {
            JToken value = GetJProperty(token, name);
            if (value != null && (value.Type == JTokenType.Float || value.Type == JTokenType.Integer)) return (double)value;
            return value != null && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
        }

        public static decimal GetJPropertyDecimal(this JToken token, string name, decimal defaultValue = 0)
        {
            JToken value = GetJProperty(token, name);
            if (value != null && (value.Type == JTokenType.Float || value.Type == JTokenType.Integer)) return (decimal)value;
            return value != null && decimal.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? d : defaultValue;
        }

        public static DateTime GetJPropertyDateTime(this JToken token, string name, DateTime defaultValue = default(DateTime))
        {
            JToken value = GetJProperty(token, name);
            if (value != null && value.Type == JTokenType.Date) return (DateTime)value;
            return value != null && DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt) ? dt : defaultValue;
        }

        /// <summary>
        /// The property as a list of strings, whether it holds a JSON array or a comma separated
        /// string ("IBM, MSFT" gives IBM and MSFT). Null when the property is missing.
        /// </summary>
        public static List<string> GetJArrayOrCSV(this JToken token, string name)
        {
            JToken value = GetJProperty(token, name);
            if (value == null) return null;
            if (value is JArray arr) return arr.Select(X => X.ToString()).ToList();
            return value.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(X => X.Trim()).Where(X => X.Length > 0).ToList();
        }

        /// <summary>
        /// The dotted paths of every leaf property ("A.B.Price"), depth first; levels gets the
        /// paths of the nested objects that hold them ("A", "A.B").
        /// </summary>
        public static List<string> GetAllKeys(JObject obj, out List<string> levels)
        {
            var keys = new List<string>();
            levels = new List<string>();
            AddKeys(obj, null, keys, levels);
            return keys;
        }

        private static void AddKeys(JObject obj, string prefix, List<string> keys, List<string> levels)
        {
            if (obj == null) return;
            foreach (JProperty prop in obj.Properties())
            {
                string path = prefix == null ? prop.Name : prefix + "." + prop.Name;
                if (prop.Value is JObject child)
                {
                    levels.Add(path);
                    AddKeys(child, path, keys, levels);
                }
                else
                    keys.Add(path);
            }
        }

        /// <summary>
        /// The leading JSON object or array of text, up to and including its closing bracket, so
        /// several objects pasted one after another can be taken apart. Brackets inside strings
        /// are skipped. Text that never closes is returned whole.
        /// </summary>
        public static string ReadToJSONEnd(string text)
        {
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{' || c == '[') depth++;
                else if ((c == '}' || c == ']') && --depth == 0)
                    return text.Substring(0, i + 1);
            }
            return text;
        }
    }
}
