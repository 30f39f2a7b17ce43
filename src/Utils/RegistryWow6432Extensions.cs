using Microsoft.Win32;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    /// <summary>
    /// Reads values from the 64-bit view of the registry, whatever the bitness of the process.
    /// </summary>
    public static class RegistryWow6432Extensions
    {
        public const RegistryHive HKEY_LOCAL_MACHINE = RegistryHive.LocalMachine;

        public enum RegSAM
        {
            WOW64_64Key = RegistryView.Registry64
        }

        /// <summary>
        /// The value, or null when the key or the value is missing.
        /// </summary>
        public static object GetRegKey64(RegistryHive hive, string subKey, RegSAM sam, string valueName)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, (RegistryView)sam))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key?.GetValue(valueName);
            }
        }
    }
}
