// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
using Microsoft.Win32;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.CustomActions
{
    public static class InstallActions
    {
        /// <summary>
        /// Writes the current session, configuration and file lists to the product's InstallSession
        /// key, where RegUtils reads them. The real library is handed the installer engine's
        /// session; it is not used here.
        /// </summary>
        public static void UpdateRegistry(object session)
        {
            var current = Session.Current;
            using (var key = Registry.LocalMachine.CreateSubKey(RegUtils.GetProductInstallSessionKey()))
            {
                key.SetValue("Session", current.SerializeToEncodedString(true));
                key.SetValue("Configuration", Configuration.Values.SerializeToEncodedString(true));
                key.SetValue("Program", current.InstalledProgramFiles.SerializeToEncodedString(true));
                key.SetValue("Data", current.InstalledDataFiles.SerializeToEncodedString(true));
                key.SetValue("Media", current.InstalledMediaFiles.SerializeToEncodedString(true));
                key.SetValue("ProgramPatches", current.InstalledProgramPatches.SerializeToEncodedString(true));
                key.SetValue("DataPatches", current.InstalledDataPatches.SerializeToEncodedString(true));
                key.SetValue("MediaPatches", current.InstalledMediaPatches.SerializeToEncodedString(true));
            }
        }
    }
}
