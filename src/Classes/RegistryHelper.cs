using System;
using Microsoft.Win32;

namespace MusicManager.Classes
{
    /// <summary>
    /// Reads DWORD values that may be missing from a registry key.
    /// </summary>
    internal static class RegistryHelper
    {
        /// <summary>
        /// The value as uint; null when it is missing or not a number.
        /// </summary>
        internal static uint? GetUInt32Value(RegistryKey key, string name)
        {
            try
            {
                object value = key.GetValue(name);
                if (value != null)
                    return unchecked((uint)Convert.ToInt64(value));
            }
            catch (Exception ex)
            {
                Logger.LogException("5db3dc26-ebd8-47bf-aacc-56be3e464d78", ex);
            }
            return null;
        }

        /// <summary>
        /// The value as int; null when it is missing or not a number.
        /// </summary>
        internal static int? GetInt32Value(RegistryKey key, string name)
        {
            uint? value = GetUInt32Value(key, name);
            return value.HasValue ? unchecked((int)value.Value) : (int?)null;
        }
    }
}
