using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Enum Utilities
    /// </summary>
    public sealed class EnumUtil
    {
        /// <summary>
        /// Gets the power of 2.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns></returns>
        public static int GetPowerOf2(int n)
        {
            // using a constant multiplication and shift operation
            // to get the index of the more significant bit
            return MultiplyDeBruijnBitPosition2[(uint)(n * 0x077CB531U) >> 27];
        }

        /// <summary>
        /// Internal used for assigning the index value based on value being fed
        /// </summary>
        static int[] MultiplyDeBruijnBitPosition2 =
        {
          0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8,
          31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9
        };


        /// <summary>
        /// The name a value is declared under first. A value that other spellings share (aliases added
        /// after the member) prints under any of its names with ToString, so its description and
        /// translation are looked up under the first; values no single name holds print as ToString.
        /// </summary>
        public static string DeclaredName(System.Enum value)
        {
            foreach (System.Reflection.FieldInfo f in value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                if (value.Equals(f.GetValue(null))) return f.Name;
            return value.ToString();
        }

        /// <summary>
        /// Turns a long Enum Int value into a string (its value info in the attribute) 
        /// </summary>
        /// <param name="value">the enum value to convert</param>
        /// <returns>the description of the enum</returns>
        public static string GetEnumString(System.Enum value)
        {
            try
            {
                string name = DeclaredName(value);
                System.Reflection.FieldInfo fi = value.GetType().GetField(name);
                if (fi != null)
                {
                    // I18N Support:
                    if (MTTranslate.Enabled)
                    {
                        // Example formatting for Enums: 'enums.Example.EDataSourceType.static'
                        string translateKey = fi.DeclaringType.FullName + "." + name;
                        translateKey = translateKey.ReplaceAll("+", "."); // no nest values ".NestedAODs."

                        if (MTTranslate.Main != null)
                        {
                            string tval = MTTranslate.Main.GetString(MTTranslate.Prefix_Enums + translateKey, MTLanguages.Current);
                            if (tval != null)
                                return tval;
                        }
                    }

                    DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attributes.Length > 0)
                        return attributes[0].Description;
                    else
                        return name;
                }

                return name;
            }
            catch (Exception Exp)
            {
                Trace.WriteLine(string.Format("EnumUtil.GetEnumString ERROR: {0}\n\n{1}", Exp.Message, MiscUtil.CleanStackTrace(Exp.StackTrace)), MTLogging.CAT_Warning);
            }

            return null;
        }

        /// <summary>
        /// Get Base non-translated Description Attribute Enum Value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumStringBase(System.Enum value)
        {
            try
            {
                string name = DeclaredName(value);
                System.Reflection.FieldInfo fi = value.GetType().GetField(name);
                if (fi != null)
                {
                    DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attributes.Length > 0)
                        return attributes[0].Description;
                    else
                        return name;
                }

                return name;
            }
            catch (Exception Exp)
            {
                Trace.WriteLine(string.Format("EnumUtil.GetEnumString ERROR: {0}\n\n{1}", Exp.Message, MiscUtil.CleanStackTrace(Exp.StackTrace)), MTLogging.CAT_Warning);
            }

            return null;
        }


        /// <summary>
        /// Turns a long Enum Int value into a string (its value info in the attribute) 
        /// </summary>
        /// <param name="value">the enum value to convert</param>
        /// <returns>the description of the enum</returns>
        public static string GetEnumLongDescription(System.Enum value)
        {
            try
            {
                string name = DeclaredName(value);
                System.Reflection.FieldInfo fi = value.GetType().GetField(name);
                if (fi != null)
                {
                    // I18N Support:
                    if (MTTranslate.Enabled)
                    {
                        // Example formatting for Enums: 'enums.Example.EDataSourceType.static'
                        string translateKey = fi.DeclaringType.FullName + "." + name;
                        translateKey = translateKey.ReplaceAll("+", "."); // no nest values ".NestedAODs."

                        if (MTTranslate.Main != null)
                        {
                            string tval = MTTranslate.Main.GetString(MTTranslate.Prefix_Enums + translateKey + ":L", MTLanguages.Current);
                            if (tval != null)
                                return tval;
                        }
                    }

                    LongDescriptionAttribute[] attributes = (LongDescriptionAttribute[])fi.GetCustomAttributes(typeof(LongDescriptionAttribute), false);
                    if (attributes.Length > 0)
                        return attributes[0].Description;
                    else
                        return name;
                }

                return name;
            }
            catch (Exception Exp)
            {
                Trace.WriteLine(string.Format("EnumUtil.GetEnumLongDescription ERROR: {0}\n\n{1}", Exp.Message, MiscUtil.CleanStackTrace(Exp.StackTrace)), MTLogging.CAT_Warning);
            }

            return null;
        }


        /// <summary>
        /// Convert a Enum Type and string value into the Enum value
        /// Use the Enum string conversions to convert back to its value
        /// </summary>
        /// <param name="enumType">the enum to loop thru</param>
        /// <param name="value">the string enum to match</param>
        /// <returns>the enum value as an object</returns>
        public static object GetStringEnum(Type enumType, string value)
        {
            try
            {
                if (value == null) 
                    return null;

                value = value.ToLower();

                Array enumValues = Enum.GetValues(enumType);
                foreach (Enum enumVal in enumValues)
                {
                    string enumValStr = GetEnumString(enumVal);
                    enumValStr = enumValStr.ToLower();
                    if (enumValStr == value)
                        return enumVal;
                }
            }
            catch (Exception Exp) 
            {
                Trace.WriteLine(string.Format("EnumUtil.GetStringEnum ERROR: {0}\r\n{1}", Exp.Message, MiscUtil.CleanStackTrace(Exp.StackTrace)), MTLogging.CAT_Warning);
            }

            return null;
        }

        /// <summary>
        /// Convert string to enum, using the enum's ToString() name.
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static TEnum GetStringEnum<TEnum>(string value, TEnum defaultValue, bool ignoreCase = true) where TEnum : struct
        {
            // using the enum svalue ToString
            TEnum res;
            if (Enum.TryParse<TEnum>(value, ignoreCase, out res))
                return res;

            return defaultValue;
        }

        /// <summary>
        /// Convert a Enum Type and string value into the Enum value
        /// Use the Enum ToString version
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetEnumFromName(Type enumType, string value)
        {
            try
            {
                if (value == null)
                    return null;

                value = value.ToLower();

                Array enumValues = Enum.GetValues(enumType);
                foreach (Enum enumVal in enumValues)
                {
                    string enumValStr = enumVal.ToString();
                    enumValStr = enumValStr.ToLower();
                    if (enumValStr == value)
                        return enumVal;
                }
            }
            catch (Exception Exp) 
            {
                Trace.WriteLine(string.Format("EnumUtil.GetStringEnum ERROR: {0}\r\n{1}", Exp.Message, MiscUtil.CleanStackTrace(Exp.StackTrace)), MTLogging.CAT_Warning);
            }

            return null;
        }


        public static List<string> ToString<T>(IEnumerable<T> list)
        {
            if (list == null)
                return null;

            List<string> res = new List<string>();
            foreach (T o in list)
            {
                res.Add(o.ToString());
            }
            return res;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum)]
    public class LongDescriptionAttribute : Attribute
    {
        public LongDescriptionAttribute(string longDesc)
        {
            Description = longDesc;
        }

        public string Description { get; private set; }
    }
}
