/*
 * Keeps a set of hash strings in memory, loaded from the current user's registry at construction
 * and extended by Add. Entries are stored as LicenseHash_0, LicenseHash_1 and so on, and
 * LicenseCount says how many to read back.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace FenveLix.FlasherWpf.Lib
{
    public class LicenseHashesStore
    {
        private static readonly string REG_KEY_LOCATION = @"HKEY_CURRENT_USER\Software\fenveLix\Flasher";
        private static readonly string REG_KEY_LICENSE_COUNT = "LicenseCount";
        private static readonly string REG_KEY_LICENSE_HASH = "LicenseHash_";

        private readonly HashSet<string> hashSet;

        public LicenseHashesStore()
        {
            hashSet = new HashSet<string>();
            ReadFromRegistry();
        }

        private void ReadFromRegistry()
        {
            // GetValue returns null when the key is missing, so nothing is loaded. Under an
            // existing key without a count it returns the default 0.
            object count = Registry.GetValue(REG_KEY_LOCATION, REG_KEY_LICENSE_COUNT, 0);
            if (count != null)
            {
                int c = (int) count;
                for (int i = 0; i < c; i++)
                {
                    // An index whose value is missing is skipped.
                    string value = (string)Registry.GetValue(REG_KEY_LOCATION, REG_KEY_LICENSE_HASH + i, null);
                    if (value != null)
                    {
                        hashSet.Add(value);
                    }
                }
            }
        }

        public bool Contains(string hashStr)
        {
            return hashSet.Contains(hashStr);
        }

        public void Add(string hashStr)
        {
            // Only a string that is new to the set is written. It is stored under the index set
            // size minus one, and the count is then updated to the new size.
            if (hashSet.Add(hashStr))
            {
                int i = hashSet.Count - 1;
                Registry.SetValue(REG_KEY_LOCATION, REG_KEY_LICENSE_HASH + i, hashStr);
                Registry.SetValue(REG_KEY_LOCATION, REG_KEY_LICENSE_COUNT, hashSet.Count);
            }
        }
    }
}
