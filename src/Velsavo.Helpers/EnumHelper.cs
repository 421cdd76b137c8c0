/*
 * Maps enum members to display text and back, and parses values with fallbacks. The display text
 * is a member's DescriptionAttribute, or the member's name when it has none. Most methods catch
 * exceptions and return a fallback instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Velsavo.Helpers
{
    public class EnumHelper
    {
        /// <summary>
        /// See: https://stackoverflow.com/questions/18220583/best-way-to-set-combobox-datasource-to-enum
        /// </summary>
        public static object GetDescriptionDataSourceForEnum(Type enumType)
        {
            // Builds a list of anonymous objects with description and value properties, sorted by
            // the underlying numeric value. A type that is not an enum makes GetValues throw, and
            // the catch then returns null.
            try
            {
                return (from System.Enum value in System.Enum.GetValues(enumType)
                        select new
                        {
                            value = value,
                            member = enumType.GetField(value.ToString())
                        } into item
                        select new
                        {
                            value = item.value,
                            description = (((DescriptionAttribute)Attribute.GetCustomAttribute(item.member, typeof(DescriptionAttribute))))?.Description ?? item.value.ToString()
                        } into item
                        orderby item.value
                        select new { item.description, item.value }).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetDescriptionFromEnumValue(System.Enum value)
        {
            try
            {
                // A value that is not a single defined member, such as an undefined number, has no
                // matching field. The null field then throws, and the catch returns
                // value.ToString().
                DescriptionAttribute attribute = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).SingleOrDefault() as DescriptionAttribute;
                return attribute == null ? value.ToString() : attribute.Description;
            }
            catch (Exception)
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Matches the description exactly and case-sensitively, and never matches by member name.
        /// Throws ArgumentException when T is not an enum.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException();
            }

            var field = (from f in type.GetFields()
                         from a in f.GetCustomAttributes(typeof(DescriptionAttribute), false)
                         where ((DescriptionAttribute)a).Description == description
                         select new { f, a }).SingleOrDefault();

            if (field != null)
            {
                // GetRawConstantValue returns the member's value boxed as the underlying type, for
                // example an int, which the cast turns into T.
                return (T)field.f.GetRawConstantValue();
            }

            // When nothing matches, the result is the member with value zero, or zero itself if no
            // member has that value.
            return default(T);
        }

        public static List<T> GetEnumValues<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        public static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            try
            {
                T enumValue;
                // The match ignores case, and numeric text such as "7" parses even when no member
                // has that value. A null string returns defaultValue.
                if (!Enum.TryParse<T>(value, true, out enumValue))
                {
                    return defaultValue;
                }

                return enumValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static T ParseEnum<T>(object value, T defaultValue) where T : struct
        {
            // Enum.IsDefined accepts a name, which must match case-sensitively, a value of T, or a
            // value of its underlying type. Any other value type makes it throw ArgumentException,
            // which is not caught here. For example, the int 2 passes when a member has the value
            // 2, and parsing "2" then returns that member.
            if (value != null && Enum.IsDefined(typeof(T), value))
            {
                T enumValue;
                Enum.TryParse<T>((value?.ToString() ?? ""), true, out enumValue);
                return enumValue;
            }
            else
            {
                return defaultValue;
            }
        }

        public static bool IsValidMember<T>(object value) where T : struct
        {
            return (value != null && Enum.IsDefined(typeof(T), value));
        }
    }
}
