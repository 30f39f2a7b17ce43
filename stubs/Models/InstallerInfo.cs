// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
using System;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Models
{
    /// <summary>
    /// The state of the running installation: its current message and whether it is busy.
    /// </summary>
    [Serializable]
    public class InstallerInfo
    {
        public string Message { get; set; }

        public bool IsBusy { get; set; }
    }
}
