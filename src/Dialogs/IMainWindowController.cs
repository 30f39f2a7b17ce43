using System.Windows;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs
{
    /// <summary>
    /// What the pages and the session steer the main window through.
    /// </summary>
    public interface IMainWindowController
    {
        Window Window { get; }

        void Navigate(PageBase page);

        void UpdateProperties();

        void Exit(int exitCode);
    }
}
