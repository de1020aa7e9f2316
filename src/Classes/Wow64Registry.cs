/*
 * Reads and deletes Windows registry keys and values through direct advapi32 calls that open every
 * key in the 64-bit registry view, so a 32-bit process reaches the same keys a 64-bit one would
 * instead of the redirected ones. Each public method turns a RegistryBranch into a predefined root
 * handle with RegistryBranchToHKEY, opens the named key with RegOpenKeyEx, and then runs one query
 * or delete on the handle it got back. Failures come back as null, 0 or false rather than as
 * exceptions. No state is kept between calls beyond the constant root handles.
 */
namespace MusicManager.Classes {
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class Wow64Registry {
        /// <summary>
        /// Access rights and view flags combined into the sam argument of RegOpenKeyEx;
        /// KEY_WOW64_64KEY picks the 64-bit view whatever the bitness of the process.
        /// </summary>
        private const int KEY_QUERY_VALUE = 0x1;
        private const int KEY_SET_VALUE = 0x2;
        private const int KEY_CREATE_SUB_KEY = 0x4;
        private const int KEY_ENUMERATE_SUB_KEYS = 0x8;
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int KEY_WOW64_32KEY = 0x0200;
        /// <summary>
        /// Every advapi32 result in this class is compared against this code, and any other value
        /// counts as failure.
        /// </summary>
        private const int ERROR_SUCCESS = 0x0;

        /// <summary>
        /// Predefined root key handles passed as the parent to RegOpenKeyEx; UIntPtr keeps them
        /// pointer-sized so they marshal as native handles in both 32-bit and 64-bit processes.
        /// </summary>
        private static UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000);
        private static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out UIntPtr phkResult);
        /// <summary>
        /// The three RegQueryValueExW overloads differ only in how lpData is marshalled: a
        /// StringBuilder for text, a byte array for raw data and a ref uint for a 32-bit number. In
        /// each, lpcbData goes in as the buffer size and comes back as the stored size.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, byte[] lpData, ref int lpcbData);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, ref uint lpData, ref int lpcbData);
        /// <summary>
        /// Takes a view flag in options so the delete targets the same view the parent key was
        /// opened in.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegDeleteKeyEx(UIntPtr hKey, string lpSubKey, uint options, int lpReserved);
        [DllImport("advapi32.dll", EntryPoint = "RegDeleteValueW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegDeleteValue(UIntPtr hKey, string lpValue);
        [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx")]
        internal static extern int RegEnumKeyExA(UIntPtr hKey, int dwIndex, ref byte lpName, ref int lpcbName, int lpReserved, string lpClass, ref int lpcbClass, ref Int64 lpftLastWriteTime);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKey")]
        internal static extern int RegQueryInfoKeyA(UIntPtr hKey, string lpClass, ref int lpcbClass, int lpReserved, ref int lpcSubKeys, ref int lpcbMaxSubKeyLen, ref int lpcbMaxClassLen, ref int lpcValues, ref int lpcbMaxValueNameLen, ref int lpcbMaxValueLen, ref int lpcbSecurityDescriptor, ref Int64 lpftLastWriteTime);

        /// <summary>
        /// True only if the key can be opened for querying in the 64-bit view, so a key that exists
        /// but refuses query access also reports false.
        /// </summary>
        internal static bool KeyExists(RegistryBranch branch, string key) {
            UIntPtr subkey = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            return Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out subkey) == ERROR_SUCCESS;
        }

        internal static string GetStringValue(RegistryBranch branch, string key, string value) {
            UIntPtr subkey = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            // Open the key in the 64-bit registry view.
            if (Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out subkey) != ERROR_SUCCESS) {
                return null;
            }

            uint type = 0;
            // The builder's capacity is passed as the buffer size; a value that does not fit makes
            // the query fail and the method return null.
            StringBuilder strbuild = new StringBuilder(2048);
            int len = strbuild.Capacity;

            // The value type written to type is not inspected, so no check is made that the stored
            // value is text.
            if (Wow64Registry.RegQueryValueEx(subkey, value, 0, out type, strbuild, ref len) != ERROR_SUCCESS) {
                return null;
            }

            return strbuild.ToString();
        }

        /// <summary>
        /// Returns 0 both on any failure and for a stored 0, so callers cannot tell a missing value
        /// from a zero one.
        /// </summary>
        internal static uint GetUIntValue(RegistryBranch branch, string key, string value) {
            UIntPtr subkey = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            // Open the key in the 64-bit registry view.
            if (Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out subkey) != ERROR_SUCCESS) {
                return 0;
            }

            uint type = 0;
            uint intReturnValue = 0;
            // The buffer is exactly four bytes; a stored value larger than that makes the query
            // fail and 0 is returned.
            int len = sizeof(uint);

            if (Wow64Registry.RegQueryValueEx(subkey, value, 0, out type, ref intReturnValue, ref len) != ERROR_SUCCESS) {
                return 0;
            }

            return intReturnValue;
        }

        internal static byte[] GetByteValue(RegistryBranch branch, string key, string value) {
            UIntPtr subkey = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            // Open the key in the 64-bit registry view.
            if (Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out subkey) != ERROR_SUCCESS) {
                return null;
            }

            uint type = 0;
            byte[] byReturnValue = new byte[2048];
            // A stored value longer than 2048 bytes makes the query fail and the method return
            // null.
            int len = 2048;

            if (Wow64Registry.RegQueryValueEx(subkey, value, 0, out type, byReturnValue, ref len) != ERROR_SUCCESS) {
                return null;
            }

            // The call rewrote len to the number of bytes actually stored, so this copy trims the
            // unused tail of the 2048-byte buffer; a 16-byte value yields a 16-element array.
            byte[] withoutNulls = new byte[len];
            for (int i = 0; i < len; i++) {
                withoutNulls[i] = byReturnValue[i];
            }

            return withoutNulls;
        }

        /// <summary>
        /// Opens the parent key in the 64-bit view and deletes its named child in that same view;
        /// the API refuses a child that still has subkeys of its own, which shows up here as false.
        /// </summary>
        internal static bool DeleteSubkey(RegistryBranch branch, string key, string subkey) {
            UIntPtr subkey2 = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            // Open the key in the 64-bit registry view.
            if (Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out subkey2) != ERROR_SUCCESS) {
                return false;
            }

            return Wow64Registry.RegDeleteKeyEx(subkey2, subkey, KEY_WOW64_64KEY, 0) == ERROR_SUCCESS;
        }

        internal static bool DeleteValue(RegistryBranch branch, string key, string value) {
            UIntPtr subkey = UIntPtr.Zero;
            UIntPtr baseKey = RegistryBranchToHKEY(branch);

            // Open the key in the 64-bit registry view.
            if (Wow64Registry.RegOpenKeyEx(baseKey, key, 0, KEY_WOW64_64KEY | KEY_SET_VALUE, out subkey) != ERROR_SUCCESS) {
                return false;
            }

            return Wow64Registry.RegDeleteValue(subkey, value) == ERROR_SUCCESS;
        }

        /// <summary>
        /// Any branch other than the three listed yields UIntPtr.Zero, which RegOpenKeyEx rejects
        /// as a parent, so every caller falls through to its failure result.
        /// </summary>
        private static UIntPtr RegistryBranchToHKEY(RegistryBranch branch) {
            if (branch == RegistryBranch.ClassesRoot) {
                return HKEY_CLASSES_ROOT;
            }
            else if (branch == RegistryBranch.CurrentUser) {
                return HKEY_CURRENT_USER;
            }
            else if (branch == RegistryBranch.LocalMachine) {
                return HKEY_LOCAL_MACHINE;
            }
            else {
                return UIntPtr.Zero;
            }
        }
    }
}
