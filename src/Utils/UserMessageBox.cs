using System.Windows;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    public static class UserMessageBox
    {
        public static void ShowInfo(string title, string text, IMainWindowController owner = null)
        {
            Show(title, text, owner, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowWarning(string title, string text, IMainWindowController owner = null)
        {
            Show(title, text, owner, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowCriticalError(string title, string text, IMainWindowController owner = null)
        {
            Show(title, text, owner, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool ShowQuestion(string title, string text, IMainWindowController owner = null)
        {
            // Any answer other than Yes gives false.
            return Show(title, text, owner, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private static MessageBoxResult Show(string title, string text, IMainWindowController owner, MessageBoxButton button, MessageBoxImage image)
        {
            // With a window, the box is owned by that window; otherwise it is shown without an
            // owner. MessageBox.Show takes the text before the caption.
            return owner?.Window == null
                ? MessageBox.Show(text, title, button, image)
                : MessageBox.Show(owner.Window, text, title, button, image);
        }
    }
}
