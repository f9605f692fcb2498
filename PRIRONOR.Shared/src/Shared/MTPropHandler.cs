/*
 * Reads and writes properties by reflection in two modes: static properties of StaticType, which
 * must be set before the static helpers are used, and instance properties of any object. Instance
 * lookups go through GetProperty, which only returns public properties carrying
 * MTPropertyAttribute, so unmarked properties are ignored. SetPropertyValues takes KeyVal
 * name/string pairs, finds each property and parses the string into its type, falling back to the
 * attribute's DefaultValue. IsEqualPropertyValue compares a stored string with a property's
 * current value as text, and the category methods filter by CategoryAttribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Contexts;
using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
    public class MTPropHandler
    {
        public MTPropHandler()
        {
        }

        /// <summary>
        /// GetStaticProperty and GetStaticPropertiesByCategory dereference StaticType, so they
        /// throw NullReferenceException if it was never set.
        /// </summary>
        public MTPropHandler(System.Type staticType)
        {
            StaticType = staticType;
        }

        public System.Type StaticType {get; set;}
        public object GetStaticPropertyValue(string propertyName)
        {
            // This goes through GetStaticProperty, so a blank or unknown name yields null instead
            // of throwing.
            return GetPropertyValue(GetStaticProperty(propertyName));
        }

        public object GetPropertyValue(PropertyInfo property)
        {
            if (property == null) return null;
            // A null target works only for static properties; an instance property throws
            // TargetException here.
            return property.GetValue(null, null);
        }

        public object GetPropertyValue(object obj, PropertyInfo property)
        {
            if (property == null) return null;
            return property.GetValue(obj, null);
        }

        public object GetStaticPropertyDefault(string propertyName)
        {
            return GetPropertyDefault(GetStaticProperty(propertyName));
        }

        public object GetPropertyDefault(PropertyInfo property)
        {
            if (property == null) return null;
            // Returns the first System.ComponentModel DefaultValueAttribute found, or null when
            // there is none. This is separate from MTPropertyAttribute.DefaultValue, which
            // SetPropertyValues uses.
            foreach (DefaultValueAttribute d in (DefaultValueAttribute[])property.GetCustomAttributes(typeof(DefaultValueAttribute), true))
            {
                return (d).Value;
            }
            return null;
        }

        public void SetStaticPropertyValue(string propertyName, object value)
        {
            SetPropertyValue(GetStaticProperty(propertyName), value);
        }

        public void SetPropertyValue(PropertyInfo property, object value)
        {
            if (property == null) return;
            // The same static-only rule as GetPropertyValue(PropertyInfo) applies. The value must
            // already have the property's type, or SetValue throws ArgumentException.
            property.SetValue(null, value, null);
        }

        /// <summary>
        /// Each pair is handled in its own try block, so one failing property is logged and the
        /// remaining pairs are still applied. KV.K must match the property name exactly, including
        /// case.
        /// </summary>
        public void SetPropertyValues(object instance, List<KeyVal> siteParams)
        {
            System.Type type = instance.GetType();

            foreach (KeyVal KV in siteParams)
            {

                try
                {
                    PropertyInfo property = GetProperty(type, KV.K);
                    // Unknown names and properties without MTPropertyAttribute are skipped
                    // silently.
                    if (property == null)
                    {
                        continue;
                    }
                    // The switch is on the full type name, so nullable types, enums and every
                    // other type reach default and are left unchanged.
                    switch (property.PropertyType.ToString())
                    {
                        case "System.String":
                            // Strings are assigned as given, with no default fallback, so a null V
                            // sets null.
                            property.SetValue(instance, KV.V, null);
                            break;
                        // Text "true" or "false" in any case sets the parsed value. Otherwise the
                        // first MTPropertyAttribute's DefaultValue is parsed, and if that also
                        // fails the property keeps its current value. For example, V "yes" with
                        // the default "True" sets true.
                        case "System.Boolean":
                            bool b1 = false;
                            if (bool.TryParse(KV.V, out b1)) property.SetValue(instance, b1, null);
                            bool b = false;
                            if (!bool.TryParse(KV.V, out b))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];
                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    if (bool.TryParse(MTPs[0].DefaultValue, out b)) property.SetValue(instance, b, null);
                                }
                            }
                            else
                                property.SetValue(instance, b, null);
                            break;
                        case "System.Int32":
                            int i = 0;
                            // The TryParse extension comes from PRIRONOR.Util. When the stored
                            // value fails, the attribute default is parsed with the partly filled
                            // i as the fallback.
                            if (!KV.V.TryParse(out i))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];

                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    // Unlike the bool case, a value is set here whenever the
                                    // property has an attribute, even when the default text also
                                    // fails to parse.
                                    property.SetValue(instance, MTPs[0].DefaultValue.TryParse(i), null);
                                }
                            }
                            else
                                property.SetValue(instance, i, null);
                            break;
                        case "System.Int64":
                            // The Int64, Decimal, Single and Double cases repeat the Int32 pattern
                            // with the matching extension overload.
                            Int64 l = 0;
                            if (!KV.V.TryParse(out l))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];

                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    property.SetValue(instance, MTPs[0].DefaultValue.TryParse(l), null);
                                }
                            }
                            else
                                property.SetValue(instance, l, null);
                            break;
                        case "System.Decimal":
                            decimal dec = 0;
                            if (!KV.V.TryParse(out dec))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];

                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    property.SetValue(instance, MTPs[0].DefaultValue.TryParse(dec), null);
                                }
                            }
                            else
                                property.SetValue(instance, dec, null);
                            break;
                        case "System.Single":
                            float S = 0;
                            if (!KV.V.TryParse(out S))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];

                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    property.SetValue(instance, MTPs[0].DefaultValue.TryParse(S), null);
                                }
                            }
                            else
                                property.SetValue(instance, S, null);
                            break;
                        case "System.Double":
                            double db = 0;
                            if (!KV.V.TryParse(out db))
                            {
                                MTPropertyAttribute[] MTPs = property.GetCustomAttributes(typeof(MTPropertyAttribute), false) as MTPropertyAttribute[];

                                if (MTPs != null && MTPs.Count() > 0)
                                {
                                    property.SetValue(instance, MTPs[0].DefaultValue.TryParse(db), null);
                                }
                            }
                            else
                                property.SetValue(instance, db, null);
                            break;
                        default:
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures are logged through MTError and the loop moves on to the next pair.
                    // These include a wrong-typed value, a throwing setter, a null V on a numeric
                    // property, or an ambiguous name.
                    PRIRONOR.Util.MTError.AddError((MTErrorObj.ErrorTypes.Error), (MTErrorObj.Severities.High), (MTErrorObj.Actions.Log), exception: ex);
                }
            }
        }


        /// το compareparam που θα του δωθεί ΠΡΕΠΕΙ να είναι του ιδιου τυπου με το property
        public bool IsEqualPropertyValue(object instance, List<KeyVal> compareParams, string propertyName)
        {
            try
            {
                // Missing input returns false rather than throwing.
                if (instance == null || compareParams == null || string.IsNullOrWhiteSpace(propertyName))
                {
                    return false;
                }

                string compareValue = "";
                // Only the first pair with an exactly matching key counts. A missing pair or a
                // null V becomes "", which equals a property whose value is null or empty.
                KeyVal KV = compareParams.FirstOrDefault(X => X.K == propertyName);
                if (KV != null)
                    compareValue = KV.V;

                if (compareValue == null)
                    compareValue = "";

                // Unknown or unmarked properties give false, the same result as a mismatch.
                PropertyInfo prop = GetProperty(instance.GetType(), propertyName);
                if (prop == null)
                {
                    return false;
                }

                object o = GetPropertyValue(instance, prop);
                string currentValue = o == null ? "" : o.ToString();
                // The comparison is ordinal and case-sensitive on text. For example, a bool
                // property holding true gives "True" and matches only "True", not "true". An int 5
                // matches "5" but not "05".
                return compareValue.Equals(currentValue);
            }
            catch (System.Exception ex)
            {
                PRIRONOR.Util.MTErrorObj.ErrorTypes errorType = MTErrorObj.ErrorTypes.Error;
                PRIRONOR.Util.MTErrorObj.Severities severity = MTErrorObj.Severities.High;
                PRIRONOR.Util.MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                // The property name is logged with the error, and every exception path ends in
                // false.
                string junk = string.Format(@"propertyName={0}", propertyName);
                MTError.AddError(errorType, severity, action, exception: ex, details: junk);
            }
            return false;
        }


        public System.Reflection.PropertyInfo GetProperty(System.Type type, string propertyName)
        {
            // Type.GetProperty finds public instance or static properties, case-sensitive. It
            // throws AmbiguousMatchException when several properties share the name; both callers
            // in this class catch that.
            System.Reflection.PropertyInfo p = type.GetProperty(propertyName);
            if (p != null)
            {
                // Only properties marked with MTPropertyAttribute are returned, which limits what
                // SetPropertyValues and IsEqualPropertyValue can reach.
                MTPropertyAttribute[] MTPs = (MTPropertyAttribute[])p.GetCustomAttributes(typeof(MTPropertyAttribute), false);
                if (MTPs.Length > 0) return p;
            }
            return null;
        }

        public System.Collections.Generic.List<System.Reflection.PropertyInfo> GetProperties(System.Type type, string Category = null)
        {
            PropertyInfo[] PIs = type.GetProperties();


            List<PropertyInfo> PPIs = new List<PropertyInfo>();

            foreach (PropertyInfo PI in PIs)
            {
                // With a category given, the first CategoryAttribute's text must match exactly and
                // MTPropertyAttribute is not required. With no category, every public property
                // marked with MTPropertyAttribute qualifies.
                if (!string.IsNullOrWhiteSpace(Category))
                {
                    CategoryAttribute[] CAs = (CategoryAttribute[])PI.GetCustomAttributes(typeof(CategoryAttribute), false);
                    if (CAs.Length == 0 || CAs[0].Category != Category)
                    {
                        continue;
                    }
                }
                else
                {
                    MTPropertyAttribute[] MTPs = (MTPropertyAttribute[])PI.GetCustomAttributes(typeof(MTPropertyAttribute), false);
                    if (MTPs.Length == 0)
                    {
                        continue;
                    }
                }
                PPIs.Add(PI);
            }
            // The list order follows Type.GetProperties, which .NET does not guarantee to be
            // declaration order. Unlike GetStaticPropertiesByCategory, this list is not sorted.
            return PPIs;
        }

        public PropertyInfo GetStaticProperty(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName)) return null;
            PropertyInfo p = null;
            // FlattenHierarchy also finds public static properties declared on base classes of
            // StaticType.
            p = StaticType.GetProperty(propertyName,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            return p;
        }

        public List<PropertyInfo> GetStaticPropertiesByCategory(string filterCategory)
        {
            PropertyInfo[] PIs = StaticType.GetProperties(
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            List<PropertyInfo> PPIs = new List<PropertyInfo>();

            foreach (PropertyInfo PI in PIs)
            {
                CategoryAttribute[] CAs = (CategoryAttribute[])PI.GetCustomAttributes(typeof(CategoryAttribute), false);
                if (CAs.Length == 0) continue;
                // Keeps properties whose category equals filterCategory exactly, so an unmatched
                // filter returns an empty list.
                CategoryAttribute CA = CAs.FirstOrDefault(a => a.Category == filterCategory);
                if (CA == null) continue;
                PPIs.Add(PI);
            }
            // The sort is applied because reflection gives no ordering guarantee for the returned
            // properties.
            PPIs.Sort(new DeclarationOrderComparator());
            return PPIs;
        }

        public System.Type GetStaticPropertyType(string propertyName)
        {
            // Returns null for a blank or unknown name, since both GetStaticProperty and
            // GetPropertyType pass null through.
            return GetPropertyType(GetStaticProperty(propertyName));
        }

        public System.Type GetPropertyType(PropertyInfo property)
        {
            if (property == null) return null;
            return property.PropertyType;
        }
    }

}
