// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
using System;
using SolmeVik.ZenvaNex.DVD.Setup.Library.Constants;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Models
{
    /// <summary>
    /// The record of one installed file: where it came from, where it went, as what and in which
    /// version and volume.
    /// </summary>
    [Serializable]
    public class InstalledFile
    {
        private readonly string source;
        private readonly EInstallables installable;
        private readonly Version version;
        private readonly int volume;

        public InstalledFile(string source, string target, EInstallables installable, Version version, int volume)
        {
            this.source = source;
            this.TargetFullPath = target;
            this.installable = installable;
            this.version = version;
            this.volume = volume;
        }

        public string TargetFullPath { get; private set; }
    }
}
