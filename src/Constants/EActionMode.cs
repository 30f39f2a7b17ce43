namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants
{
    /// <summary>
    /// None is the default value of an unset field.
    /// </summary>
    public enum EActionMode
    {
        None,
        Install
    }
}
