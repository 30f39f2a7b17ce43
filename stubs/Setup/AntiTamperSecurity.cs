// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: a plain mark under the product key that the patcher renews; nothing here reads it.
using System;
using Microsoft.Win32;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Setup
{
    public class AntiTamperSecurity
    {
        protected virtual string MarkName
        {
            get { return "PatchMark"; }
        }

        public void Clear()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegUtils.GetProductKey(), true))
            {
                key?.DeleteValue(this.MarkName, false);
            }
        }

        public void Stamp()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegUtils.GetProductKey(), true))
            {
                key?.SetValue(this.MarkName, DateTime.UtcNow.ToString("o"));
            }
        }
    }

    /// <summary>
    /// The mark of the older form, which the patcher only removes.
    /// </summary>
    public class AntiTamperSecurityOld : AntiTamperSecurity
    {
        protected override string MarkName
        {
            get { return "PatchMarkOld"; }
        }
    }
}
