/*
 * Stand-in for the Empowering framework's registry helper. A path is "HKLM\Key\...\ValueName" or
 * "HKCU\..." (long hive names too); a path ending in "\" names the key's default value. It hands on
 * to Microsoft.Win32.Registry.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace Alririo.Empowering.Shared
{
    public class RegControl
    {
        public enum OpenType { ReadOnly, ReadWrite }

        /// <summary>Stands in RegGetValues' list for a subkey that lacks the value.</summary>
        public static readonly string empty = String.Empty;

        private static RegistryKey root(string path, out string subKey)
        {
            int slash = path.IndexOf('\\');
            string hive = slash < 0 ? path : path.Substring(0, slash);
            subKey = slash < 0 ? "" : path.Substring(slash + 1);
            switch (hive.ToUpperInvariant())
            {
                case "HKLM": case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKCU": case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                default: throw new ArgumentException("Unknown registry hive: " + hive);
            }
        }

        private static RegistryKey openKey(string keyPath, bool writable, bool create)
        {
            string subKey;
            RegistryKey hive = root(keyPath.TrimEnd('\\'), out subKey);
            if (subKey.Length == 0)
                return hive;
            return create ? hive.CreateSubKey(subKey) : hive.OpenSubKey(subKey, writable);
        }

        private static void split(string path, out string keyPath, out string valueName)
        {
            int last = path.LastIndexOf('\\');
            keyPath = path.Substring(0, last);
            valueName = path.Substring(last + 1);
        }

        public static object RegGetValue(string path)
        {
            string keyPath, valueName;
            split(path, out keyPath, out valueName);
            using (RegistryKey key = openKey(keyPath, false, false))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }

        public static void RegSetValue(string path, object value)
        {
            string keyPath, valueName;
            split(path, out keyPath, out valueName);
            using (RegistryKey key = openKey(keyPath, true, true))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>For each subkey of keyPath its value of that name, or empty where it has none.</summary>
        public static ArrayList RegGetValues(string keyPath, string valueName)
        {
            ArrayList values = new ArrayList();
            using (RegistryKey key = openKey(keyPath, false, false))
            {
                if (key == null)
                    return values;
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(name))
                    {
                        object value = sub == null ? null : sub.GetValue(valueName);
                        values.Add(value ?? empty);
                    }
                }
            }
            return values;
        }

        /// <summary>Sets the value on every subkey of keyPath.</summary>
        public static void RegSetValues(string keyPath, string valueName, object value)
        {
            using (RegistryKey key = openKey(keyPath, false, false))
            {
                if (key == null)
                    return;
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(name, true))
                    {
                        sub.SetValue(valueName, value);
                    }
                }
            }
        }

        /// <summary>
        /// The opened key (writable for ReadWrite) and the value name, or null where the key can't
        /// be opened. The caller closes the key.
        /// </summary>
        public static ArrayList OpenRegValue(string path, OpenType type)
        {
            string keyPath, valueName;
            split(path, out keyPath, out valueName);
            RegistryKey key;
            try
            {
                key = openKey(keyPath, type == OpenType.ReadWrite, false);
            }
            catch (Exception)
            {
                return null;
            }
            if (key == null)
                return null;
            ArrayList result = new ArrayList();
            result.Add(key);
            result.Add(valueName);
            return result;
        }
    }
}
