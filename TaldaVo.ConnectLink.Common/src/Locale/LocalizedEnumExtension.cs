/*
 * Turns an enum value into display text by looking up a key in the current locale string table,
 * falling back to the plain name when no entry exists. GetLocalizationKey builds the same key but
 * returns null instead of falling back.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace TaldaVo.ConnectLink.Common.Locale
{
    public static class LocalizedEnumExtension
    {
        public static string ToString(this Enum _enumValue, bool localize)
        {
            var enumValue = _enumValue.ToString();
            if (!localize)
            {
                return enumValue;
            }

            var enumType = _enumValue.GetType();
            var enumValues = Enum.GetNames(enumType);
            if (!enumValues.Contains(enumValue))
            {
                //this is not in the range of enum values.
                var errMsg = $"Could not localize out of range enum: {enumValue}. Valid range: ({String.Join(", ", enumValues)})";
            }

            // The key is the enum's full type name, a dot and the value name, such as
            // "X.AddressType.Home" for Home of a type X.AddressType.
            var key = enumType + "." + enumValue;
            if (!LocaleSelector.Instance.Strings.ContainsKey(key))
            {
                Trace.WriteLine("Using enum value instead of localized data. No locale key for enum: " + key);
                return enumValue;
            }

            return LocaleSelector.Instance.Strings[key];
        }

        public static string GetLocalizationKey(this Enum _enumValue)
        {
            var enumValue = _enumValue.ToString();

            var enumType = _enumValue.GetType();
            var enumValues = Enum.GetNames(enumType);
            // Combined flags or undefined numbers print as text that is not among the names, so
            // they yield null here.
            if (!enumValues.Contains(enumValue))
            {
                return null;
            }

            var key = enumType + "." + enumValue;
            if (!LocaleSelector.Instance.Strings.ContainsKey(key))
            {
                return null;
            }

            return key;
        }
    }
}
