// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Constants
{
    public enum EInstallables
    {
        Program,
        Data,
        Media,
        PatchProgram,
        PatchData,
        PatchMedia
    }
}
