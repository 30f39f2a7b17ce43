using System;
using System.Runtime.InteropServices;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern void ReleaseActCtx(IntPtr hActCtx);
    }
}
