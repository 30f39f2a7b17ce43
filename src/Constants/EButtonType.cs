namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants
{
    /// <summary>
    /// PageBase.GetButton maps every value other than Next and Previous to Quit.
    /// </summary>
    public enum EButtonType
    {
        Next,
        Previous,
        Quit
    }
}
