namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants
{
    public enum ESetupMode
    {
        /// <summary>
        /// Unknown is the default value of an unset field.
        /// </summary>
        Unknown,
        PatchSingleUserOrClient,
        PatchNetworkServer
    }
}
