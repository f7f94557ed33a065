using System;
using Microsoft.Win32;

namespace RalveLix
{
    /// <summary>
    /// Reads and writes string values under SubKey of BaseRegistryKey.
    /// </summary>
    public class CRegistry
    {
        public RegistryKey BaseRegistryKey = Registry.CurrentUser;
        public string SubKey = string.Empty;

        /// <summary>
        /// The stored value as text, or string.Empty when the key or the value is missing.
        /// </summary>
        public string Read(string keyName)
        {
            using (RegistryKey subKey = BaseRegistryKey.OpenSubKey(SubKey))
            {
                if (null == subKey)
                {
                    return string.Empty;
                }
                return Convert.ToString(subKey.GetValue(keyName, string.Empty));
            }
        }

        /// <summary>
        /// Stores the value as its text, creating the subkey when needed.
        /// </summary>
        public void Write(string keyName, object value)
        {
            using (RegistryKey subKey = BaseRegistryKey.CreateSubKey(SubKey))
            {
                subKey.SetValue(keyName, Convert.ToString(value));
            }
        }
    }
}
