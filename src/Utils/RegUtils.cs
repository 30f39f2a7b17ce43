using Microsoft.Win32;
using System;
using System.Linq;
using SolmeVik.ZenvaNex.DVD.Setup.Library;
using SolmeVik.ZenvaNex.DVD.Setup.Library.Models;
using PatcherSession = SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup.Session;
using PatcherConfiguration = SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup.Configuration;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    /// <summary>
    /// The Window Registry utility.
    /// </summary>
    public static class RegUtils
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is 64-bit.
        /// </summary>
        /// <value><c>true</c> if this instance is 64-bit; otherwise, <c>false</c>.</value>
        public static bool Is64Bit { get; set; }

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <returns>Configuration.</returns>
		public static PatcherConfiguration GetConfiguration()
		{
			try
			{
				var configurationEncoded = GetProductInstallSessionValue("Configuration", null)?.ToString();
				// The stored value is an encoded string; an empty or missing value gives null, and
				// a decode failure is caught and also gives null.
				return string.IsNullOrEmpty(configurationEncoded) ? null : configurationEncoded.DeserializeFromEncodedString<PatcherConfiguration>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the session.
		/// </summary>
		/// <returns>Session.</returns>
		public static PatcherSession GetSession()
		{
			try
			{
				var sessionEncoded = GetProductInstallSessionValue("Session", null)?.ToString();
				return string.IsNullOrEmpty(sessionEncoded) ? null : sessionEncoded.DeserializeFromEncodedString<PatcherSession>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the session raw.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetSessionRaw()
		{
			try
			{
				// Returns the stored string without decoding it.
				var sessionEncoded = GetProductInstallSessionValue("Session", null)?.ToString();
				return string.IsNullOrEmpty(sessionEncoded) ? null : sessionEncoded;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the bundle id.
		/// </summary>
		/// <param name="bundleUpgradeCode">The bundle upgrade code.</param>
		/// <returns>System.String.</returns>
		public static string GetBundleId(string bundleUpgradeCode)
		{
			RegistryKey reg = null;
			try
			{
				// Braces and dashes are stripped from both sides so "{A1B2-...}" and "A1B2..."
				// compare equal; letter case is still compared exactly.
				string propBundleUpgradeCode = bundleUpgradeCode.Replace("{", "").Replace("}", "").Replace("-", "");

				// The 32-bit view under Wow6432Node is tried first; the native path is used only
				// when that whole Uninstall key cannot be opened, not when the bundle is absent
				// from it.
				string productKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
				reg = Registry.LocalMachine.OpenSubKey(productKey);
				if (reg == null)
				{
					productKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
					reg = Registry.LocalMachine.OpenSubKey(productKey);
					if (reg == null)
						return null;
				}

				// Each uninstall subkey is scanned in turn; the first one whose stored upgrade
				// code matches wins, so the order of GetSubKeyNames decides between duplicates.
				foreach (string regKey in reg.GetSubKeyNames())
				{
					var regSub = reg.OpenSubKey(regKey);
					if (regSub != null)
					{
						string propVal = null;
						// BundleUpgradeCode is stored as a multi-string; only its first element is
						// compared, and entries of any other type read as null and are skipped.
						var prop = regSub.GetValue("BundleUpgradeCode") as string[];
						string bundle = string.Empty;
						if (prop != null && prop.Any())
						{
							propVal = prop[0].Replace("{", "").Replace("}", "").Replace("-", "");
							// The bundle id is the subkey's own name, taken as the last segment of
							// its full registry path.
							bundle = regSub.Name.Split('\\').Last();
						}
						// The subkey is closed before the comparison so that the early return does
						// not leave it open.
						regSub.Close();
						if (propVal == propBundleUpgradeCode)
							return bundle;
					}
				}

				return null;
			}
			catch
			{
				return null;
			}
			finally
			{
				if (reg != null)
				{
					reg.Close();
					reg = null;
				}
			}
		}

		/// <summary>
		/// Changes the uninstall exe file in registry for bundle.
		/// </summary>
		/// <param name="bundleUpgradeCode">The bundle upgrade code.</param>
		/// <returns><c>true</c> if the bundle was found, <c>false</c> otherwise.</returns>
		public static bool ChangeUninstallExeFileInRegistryForBundle(string bundleUpgradeCode)
		{
			string bundleId = GetBundleId(bundleUpgradeCode);
			if (string.IsNullOrEmpty(bundleId))
				return false;

			RegistryKey reg = null;
			try
			{
				string productKey = $"SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{bundleId}";
				// Opened writable, so the caller needs write access to HKLM; without it the
				// exception is not caught here and reaches the caller.
				reg = Registry.LocalMachine.OpenSubKey(productKey, true);
				if (reg == null)	
				{
					productKey = $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{bundleId}";
					reg = Registry.LocalMachine.OpenSubKey(productKey, true);
				}

				// Only the path segment "\InstallMain.exe" is swapped for the launcher name, so
				// arguments stay intact: "C:\x\InstallMain.exe /uninstall" becomes
				// "C:\x\<launcher> /uninstall". A missing value is written back as an empty
				// string.
				var val = reg?.GetValue("QuietUninstallString")?.ToString()?.Replace("\\InstallMain.exe", "\\" + Library.Constants.EFile.InstallerLauncher);
				reg?.SetValue("QuietUninstallString", val ?? string.Empty);
				val = reg?.GetValue("UninstallString")?.ToString()?.Replace("\\InstallMain.exe", "\\" + Library.Constants.EFile.InstallerLauncher);
				reg?.SetValue("UninstallString", val ?? string.Empty);
				
				// Reaching this point returns true whenever a bundle id was found, including when
				// neither key path could be opened.
				return true;
			}
			finally
			{
				if (reg != null)
				{
					reg.Close();
					reg = null;
				}
			}
		}

		/// <summary>
		/// Gets the bundle cache path.
		/// </summary>
		/// <param name="bundleUpgradeCode">The bundle upgrade code.</param>
		/// <returns>System.String.</returns>
		public static string GetBundleCachePath(string bundleUpgradeCode)
		{
			string bundleId = GetBundleId(bundleUpgradeCode);
			if (string.IsNullOrEmpty(bundleId))
				return null;

			RegistryKey reg = null;
			try
			{
				string productKey = $"SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{bundleId}";
				reg = Registry.LocalMachine.OpenSubKey(productKey);
				if (reg == null)	
				{
					productKey = $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{bundleId}";
					reg = Registry.LocalMachine.OpenSubKey(productKey);
				}

				var val = reg?.GetValue("BundleCachePath")?.ToString();
				// Null means no bundle matched; an empty string means the bundle was found but has
				// no cache path value.
				return string.IsNullOrEmpty(val) ? string.Empty : val;
			}
			finally
			{
				if (reg != null)
				{
					reg.Close();
					reg = null;
				}
			}
		}

		/// <summary>
		/// Gets the installed data files.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledDataFiles()
		{
			try
			{
				// The current session's value serves as the fallback when the registry holds
				// nothing; the remaining installed-file readers follow the same pattern with their
				// own value names.
				var files = GetProductInstallSessionValue("Data", PatcherSession.Current.InstalledDataFiles)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the installed data patches.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledDataPatches()
		{
			try
			{
				var files = GetProductInstallSessionValue("DataPatches", PatcherSession.Current.InstalledDataPatches)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the installed media files.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledMediaFiles()
		{
			try
			{
				var files = GetProductInstallSessionValue("Media", PatcherSession.Current.InstalledMediaFiles)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the installed media patches.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledMediaPatches()
		{
			try
			{
				var files = GetProductInstallSessionValue("MediaPatches", PatcherSession.Current.InstalledMediaPatches)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the installed program files.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledProgramFiles()
		{
			try
			{
				var files = GetProductInstallSessionValue("Program", PatcherSession.Current.InstalledProgramFiles)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the installed program patches.
		/// </summary>
		/// <returns>InstalledFiles.</returns>
		public static InstalledFiles GetInstalledProgramPatches()
		{
			try
			{
				var files = GetProductInstallSessionValue("ProgramPatches", PatcherSession.Current.InstalledProgramPatches)?.ToString();
				return string.IsNullOrEmpty(files) ? null : files.DeserializeFromEncodedString<InstalledFiles>(true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the install folder.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetInstallFolder()
		{
			try
			{
				// A null from the registry read, including after an error, falls back to the
				// session's folder.
				return GetProductValue("InstallPath", PatcherSession.Current.InstallFolder)?.ToString() ?? PatcherSession.Current.InstallFolder;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the install folder data.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetInstallFolderData()
		{
			try
			{
				return GetProductValue("InstallPathData", PatcherSession.Current.InstallFolderData)?.ToString() ?? PatcherSession.Current.InstallFolderData;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the install folder media.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetInstallFolderMedia()
		{
			try
			{
				return GetProductValue("InstallPathMedia", PatcherSession.Current.InstallFolderMedia)?.ToString() ?? PatcherSession.Current.InstallFolderMedia;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the install mode.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public static int GetInstallMode()
		{
			try
			{
				var mode = GetProductValue("InstallMode", (int) PatcherSession.Current.SetupMode);
				// The stored value must be a DWORD; any other type fails the cast and is reported
				// as 0.
				return mode == null ? 0 : (int) mode;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <returns>System.String.</returns>
		public static string GetTitle()
		{
			try
			{
				return GetProductValue("Title", PatcherConfiguration.Values.Common.Title)?.ToString() ?? PatcherConfiguration.Values.Common.Title;
			}
			catch
			{
				return string.Empty;
			}
		}

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>System.Version.</returns>
        public static Version GetVersion()
        {
            try
            {
				var val = GetProductValue("Version", PatcherConfiguration.Values.Common.Version.ToString())?.ToString();
                // A value that is not a valid version string throws inside this try and yields
                // null rather than the configured version.
                return val != null ? new Version(val) : PatcherConfiguration.Values.Common.Version;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the patch number.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetPatchNumber()
        {
            try
            {
				var val = GetProductValue("Patch", "-1")?.ToString();
                // Missing or non-numeric values both give -1, meaning no patch recorded.
                return val != null ? int.Parse(val) : -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Sets the patch number.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public static bool SetPatchNumber(int patchNumber)
        {
            try
            {
                // SetProductValue catches its own errors and skips silently when the key cannot be
                // opened, so this returns true in those cases too.
                SetProductValue("Patch", patchNumber);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance is data installed.
        /// </summary>
        /// <returns><c>true</c> if this instance is data installed; otherwise, <c>false</c>.</returns>
        public static bool IsDataInstalled()
        {
            try
            {
				var isDataInstalled = GetProductValue("IsDataInstalled", PatcherSession.Current.IsInstallWithData); 
				// Only a DWORD equal to 1 counts as installed, or the session's flag when the value
				// is missing; a string "1" fails the cast and gives false.
				return isDataInstalled != null && ((isDataInstalled as bool?) ?? (int)isDataInstalled == 1);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance is media installed.
        /// </summary>
        /// <returns><c>true</c> if this instance is media installed; otherwise, <c>false</c>.</returns>
        public static bool IsMediaInstalled()
        {
            try
            {
				var isMediaInstalled = GetProductValue("IsMediaInstalled", PatcherSession.Current.IsInstallWithMedia);
				return isMediaInstalled != null && ((isMediaInstalled as bool?) ?? (int)isMediaInstalled == 1);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance is installed.
        /// </summary>
        /// <returns><c>true</c> if this instance is installed; otherwise, <c>false</c>.</returns>
		public static bool IsInstalled()
		{
			// Short-circuits, so the later flags are read only when the earlier ones are false.
			return IsProgramInstalled() || IsDataInstalled() || IsMediaInstalled();
		}

        /// <summary>
        /// Determines whether [is program installed].
        /// </summary>
        /// <returns><c>true</c> if this instance is program installed; otherwise, <c>false</c>.</returns>
		public static bool IsProgramInstalled()
		{
			try
			{
				var isProgramInstalled = GetProductValue("IsProgramInstalled", PatcherSession.Current.IsInstallWithProgram);
				return isProgramInstalled != null && ((isProgramInstalled as bool?) ?? (int)isProgramInstalled == 1);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the hive.
		/// </summary>
		/// <returns>RegistryKey.</returns>
		private static RegistryKey GetHive()
		{
			return Registry.LocalMachine;
		}

		/// <summary>
		/// Gets the product install session key.
		/// </summary>
		/// <returns>System.String.</returns>
		internal static string GetProductInstallSessionKey()
		{
			try
			{
				var productKey = GetProductKey();
				// Session-level values live in the InstallSession subkey under the product key.
				return $"{productKey}\\InstallSession";
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the product install session value.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>System.Object.</returns>
		private static object GetProductInstallSessionValue(string name, object defaultValue)
		{
			try
			{
				var productKey = GetProductInstallSessionKey();
				object val = null;

				if (Is64Bit)
				{
					val = RegistryWow6432Extensions.GetRegKey64(
						RegistryWow6432Extensions.HKEY_LOCAL_MACHINE,
						productKey,
						RegistryWow6432Extensions.RegSAM.WOW64_64Key,
						name);
				}
				else
				{
					using (var key = Registry.LocalMachine.OpenSubKey(productKey))
					{
						val = key?.GetValue(name, defaultValue);
					}
				}

				if (val == null)
				{
					// A missing key or value yields the caller's default rather than null.
					return defaultValue;
				}

				return val;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the product key.
		/// </summary>
		/// <returns>System.String.</returns>
		internal static string GetProductKey()
		{
			try
			{
				// For example, manufacturer "M" and short name "P" give "SOFTWARE\M\P"; this
				// depends on PatcherSession.Current being set.
				return $"SOFTWARE\\{PatcherSession.Current.Manufacturer}\\{PatcherSession.Current.ProductShortName}";
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the product value.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>System.Object.</returns>
		private static object GetProductValue(string name, object defaultValue)
		{
			try
			{
				var productKey = GetProductKey();
				object val = null;
				if (Is64Bit)
				{
					val = RegistryWow6432Extensions.GetRegKey64(
						RegistryWow6432Extensions.HKEY_LOCAL_MACHINE,
						productKey,
						RegistryWow6432Extensions.RegSAM.WOW64_64Key,
						name
					);
				}
				else
				{
					using (var key = Registry.LocalMachine.OpenSubKey(productKey))
					{
						val = key?.GetValue(name, defaultValue);
					}
				}

				if (val == null)
				{
					return defaultValue;
				}

				return val;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Sets the product value.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		private static void SetProductValue(string name, object value)
        {
            try
            {
                var productKey = GetProductKey();
                // Writing requires the product key to already exist; it is never created here.
                using (var key = Registry.LocalMachine.OpenSubKey(productKey, true))
                {
                    key?.SetValue(name, value);
                }
            }
            catch (Exception)
			{
			}
        }
    }
}
