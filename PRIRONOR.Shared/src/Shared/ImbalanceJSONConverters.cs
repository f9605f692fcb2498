/*
 * Newtonsoft.Json converters that write colors, color values held as long, tick counts and dates
 * as JSON strings and read them back. Each ReadJson casts reader.Value to string, so the token
 * must be a string or null. A number token would make the cast throw InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace PRIRONOR.Shared
{
    public class MTJSONColorConverter : JsonConverter<MTColor>
    {
        public override void WriteJson(JsonWriter writer, MTColor value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToJSONValue());
        }

        public override MTColor ReadJson(JsonReader reader, Type objectType, MTColor existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string value = (string)reader.Value;
            return MTColor.FromNameForPaintbar(value);
        }
    }

    public class MTJSONColorLongConverter : JsonConverter<long>
    {
        public override void WriteJson(JsonWriter writer, long value, JsonSerializer serializer)
        {
            // The long is wrapped in an MTColor, so it is written in the same form that
            // MTJSONColorConverter writes.
            writer.WriteValue(new MTColor(value).ToJSONValue());
        }

        public override long ReadJson(JsonReader reader, Type objectType, long existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string value = (string)reader.Value;
            return (long)MTColor.FromJSONValue(value);
        }
    }

    public class MTJSONTimespanTicksConverter : JsonConverter<long>
    {
        public override void WriteJson(JsonWriter writer, long value, JsonSerializer serializer)
        {
            // long.MaxValue is written as "0", and "0" reads back as 0 ticks, not as
            // long.MaxValue. Any other value uses the constant "c" format: 900,000,000 ticks is
            // written as "00:01:30".
            if (value == long.MaxValue)
                writer.WriteValue("0");
            else
                writer.WriteValue(new TimeSpan(value).ToString("c"));
        }

        public override long ReadJson(JsonReader reader, Type objectType, long existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string value = (string)reader.Value;
            // Null or unparseable text yields 0 instead of throwing.
            if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out TimeSpan ts))
                return 0;
            return ts.Ticks;
        }
    }


    public class MTJSONDateTimeConverter : JsonConverter<DateTime>
    {
        /// <summary>
        /// Set only by the constructor that takes a flag. When it is set, a value whose time of day
        /// is exactly midnight is written without a time part.
        /// </summary>
        bool DateOnly = false;

        public MTJSONDateTimeConverter() { }
        public MTJSONDateTimeConverter(bool dateOnly) : this()
        {
            DateOnly = dateOnly;
        }
        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {
            if (DateOnly && value.TimeOfDay.Ticks == 0)
                writer.WriteValue(value.ToString("yyyy-MM-dd"));
            else
                writer.WriteValue(value.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
        }

        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string val = (string)reader.Value;
            if (!string.IsNullOrEmpty(val))
            {
                // A trailing "Z" is dropped so DateTime.Parse keeps the clock time as written
                // instead of converting it to local time.
                if (val.EndsWith("Z"))
                    val = val.Remove(val.Length - 1);
                // Parsing uses the current culture and throws on text it cannot read.
                DateTime y = DateTime.Parse(val);
                return y;
            }
            // Null or empty text gives default(DateTime), which is DateTime.MinValue.
            return default;
        }
    }
}
