using System;
using Microsoft.Win32;

namespace MusicManager.Classes
{
    /// <summary>
    /// Reads registry values in the view this process is given: a 32-bit process on a 64-bit Windows is redirected
    /// to the 32-bit view (Wow6432Node), where Wow64Registry reads the 64-bit one. A missing key or value reads as empty.
    /// </summary>
    internal static class RedirectedRegistry
    {
        #region Values

        /// <summary>
        /// The bytes of a binary value; an empty array when the key or the value is missing.
        /// </summary>
        internal static byte[] GetByteValue(RegistryBranch branch, string key, string value)
        {
            try
            {
                object data = GetValue(branch, key, value);
                if (data is byte[])
                {
                    return (byte[])data;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("3757e90a-f234-4e03-9283-8e6e2f0e3270", ex);
            }
            return new byte[0];
        }

        /// <summary>
        /// A DWORD value; 0 when the key or the value is missing.
        /// </summary>
        internal static uint GetUIntValue(RegistryBranch branch, string key, string value)
        {
            try
            {
                object data = GetValue(branch, key, value);
                if (data is int || data is long || data is uint)
                {
                    return unchecked((uint)Convert.ToInt64(data));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("fe56a77a-81d6-4d55-8f1c-e35429ed2b5f", ex);
            }
            return 0;
        }

        #endregion

        #region Keys

        private static object GetValue(RegistryBranch branch, string key, string value)
        {
            try
            {
                RegistryKey root = GetRoot(branch);
                if (root == null || string.IsNullOrEmpty(key))
                {
                    return null;
                }

                using (RegistryKey subKey = root.OpenSubKey(key, false))
                {
                    return (subKey == null) ? null : subKey.GetValue(value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("76c5df31-a142-45e0-9064-429f2a4a43ea", ex);
            }
            return null;
        }

        private static RegistryKey GetRoot(RegistryBranch branch)
        {
            switch (branch)
            {
                case RegistryBranch.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegistryBranch.CurrentUser:
                    return Registry.CurrentUser;
                case RegistryBranch.LocalMachine:
                    return Registry.LocalMachine;
                default:
                    return null;
            }
        }

        #endregion
    }
}
