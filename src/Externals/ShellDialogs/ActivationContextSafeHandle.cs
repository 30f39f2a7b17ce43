/*
 * Wraps a native activation context handle so that it is released through ReleaseActCtx when the
 * wrapper is disposed or finalized, with zero and minus one treated as no handle.
 */
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Externals.ShellDialogs
{
    /// <summary>
    /// Handle for an activation context
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1905:AvoidNonStandardAnsiUnicodeVariants", Justification = "Does not contain any non-standard ANSI / Unicode variants", MessageId = "Microsoft.Interoperability.ActivationContextSafeHandle")]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class ActivationContextSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes the wrapper own the handle, which is what allows ReleaseHandle to
        /// run.
        /// </summary>
        public ActivationContextSafeHandle()
            : base(true)
        {
        }

        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            NativeMethods.ReleaseActCtx(this.handle);
            // Always reports success, because the result of ReleaseActCtx is not checked.
            return true;
        }
    }
}
