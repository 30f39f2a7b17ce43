// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Constants
{
    public static class EFile
    {
        public const string InstallerLauncher = "InstallLauncher.exe";

        /// <summary>
        /// The product's XML configuration file in the install folder.
        /// </summary>
        public const string AppConfiguration = "App.config";
    }
}
