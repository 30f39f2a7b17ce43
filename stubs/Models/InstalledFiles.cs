// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
using System;
using SolmeVik.ZenvaNex.DVD.Setup.Library.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Models
{
    [Serializable]
    public class InstalledFiles : ObservableList<InstalledFile>
    {
        public void Add(string source, string target, EInstallables installable, Version version, int volume)
        {
            this.Add(new InstalledFile(source, target, installable, version, volume));
            this.UpdateObservable();
        }

        /// <summary>
        /// Tells bound views that the list changed.
        /// </summary>
        public void UpdateObservable()
        {
            this.OnPropertiesChanged();
        }
    }
}
