/*
 * Wraps Microsoft.Win32.Registry so callers read and write string values by hive, subkey path and
 * value name. Each public Read or Write method forwards its hive to ReadFrom or WriteTo. Those two
 * open the subkey, act on one value and close the handle through using.
 */
using Microsoft.Win32;

namespace welviza.utils
{
    /// <summary>
    /// Reads and writes string values under the registry hives; the pririrex pair fixes the key to
    /// Software\welviza under the current user.
    /// </summary>
    class RegUtils
    {
        #region pririrex
        /// <summary>
        /// Returns null when the key or the value is absent.
        /// </summary>
        public static string ReadPririrex(string name)
        {
            return ReadCurrentUser("Software\\welviza", name);
        }
        public static void WritePririrex(string name, string value)
        {
            WriteCurrentUser("Software\\welviza", name, value);
        }
        #endregion

        #region read and write
        public static string ReadLocalMachine(string key, string name)
        {
            return ReadFrom(Registry.LocalMachine, key, name);
        }
        public static void WriteLocalMachine(string key, string name, string value)
        {
            WriteTo(Registry.LocalMachine, key, name, value);
        }

        public static string ReadClassRoot(string key, string name)
        {
            return ReadFrom(Registry.ClassesRoot, key, name);
        }
        public static void WriteClassRoot(string key, string name, string value)
        {
            WriteTo(Registry.ClassesRoot, key, name, value);
        }

        public static string ReadCurrentUser(string key, string name)
        {
            return ReadFrom(Registry.CurrentUser, key, name);
        }
        public static void WriteCurrentUser(string key, string name, string value)
        {
            WriteTo(Registry.CurrentUser, key, name, value);
        }

        public static string ReadUsers(string key, string name)
        {
            return ReadFrom(Registry.Users, key, name);
        }
        public static void WriteUsers(string key, string name, string value)
        {
            WriteTo(Registry.Users, key, name, value);
        }

        public static string ReadCurrentConfig(string key, string name)
        {
            return ReadFrom(Registry.CurrentConfig, key, name);
        }
        public static void WriteCurrentConfig(string key, string name, string value)
        {
            WriteTo(Registry.CurrentConfig, key, name, value);
        }

        /// <summary>
        /// OpenSubKey opens the key read-only and returns null for a missing subkey, which using
        /// tolerates. A value stored as another type is converted with ToString, so a DWORD 5 comes
        /// back as "5".
        /// </summary>
        private static string ReadFrom(RegistryKey root, string key, string name)
        {
            using (RegistryKey rk = root.OpenSubKey(key))
            {
                if (rk != null)
                {
                    object ov = rk.GetValue(name);
                    if (ov == null)
                    {
                        return null;
                    }
                    return ov.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// CreateSubKey creates any missing keys along the path and opens the result writable.
        /// SetValue with a string stores it as a string value, replacing an existing value of the
        /// same name whatever its type.
        /// </summary>
        private static void WriteTo(RegistryKey root, string key, string name, string value)
        {
            using (RegistryKey rk = root.CreateSubKey(key))
            {
                if (rk != null)
                {
                    rk.SetValue(name, value);
                }
            }
        }
        #endregion
    }
}
