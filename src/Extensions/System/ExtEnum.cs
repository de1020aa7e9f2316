/*
 * Reads the text of the DescriptionAttribute on an enum member. It looks up the field named by the
 * value's invariant-culture name and returns the first attribute's Description, or an empty string
 * when the member declares none.
 */
using System;

using System.ComponentModel;
using System.Globalization;

namespace MusicManager.Extensions.System
{
    internal static class ExtEnum
    {
        internal static string GetDescription(this Enum value)
        {
            Type type = value.GetType();
            var fi = type.GetField(value.ToString(CultureInfo.InvariantCulture));
            var attributes = (fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[]);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return string.Empty;
        }
    }
}
