using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs
{
    /// <summary>
    /// A wizard page; it steers the main window's Next, Previous and Quit buttons, whose clicks
    /// come back to the current page's OnButtonClick.
    /// </summary>
    public class PageBase : Page, INotifyPropertyChanged
    {
        public PageBase(IMainWindowController mainWindowController, string pageName)
        {
            this.AppController = mainWindowController;
            this.Title = pageName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMainWindowController AppController { get; private set; }

        /// <summary>
        /// Runs the command in the sender's Tag; the Quit button asks first and ends on the
        /// cancelled failure page.
        /// </summary>
        public void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Quit is handled before any Tag is read, so a command in its Tag never runs.
            if (sender == this.GetButton(EButtonType.Quit))
            {
                // Answering No keeps the current page.
                if (UserMessageBox.ShowQuestion(Strings.Quit, Strings.QuitNow, this.AppController))
                {
                    this.AppController.Navigate(new FailurePage(this.AppController, null, true));
                }

                return;
            }

            // A sender that is not a FrameworkElement, a Tag that is not a string, or an unknown
            // command does nothing.
            switch ((sender as FrameworkElement)?.Tag as string)
            {
                case "GOTO_PAGE_WELCOME":
                    this.AppController.Navigate(new WelcomePage(this.AppController));
                    break;

                // Both commands lead to the same summary page.
                case "GOTO_PAGE_INSTALLMODIFYUPDATESUMMARY":
                case "GOTO_PAGE_INSTALL_SERVER":
                    this.AppController.Navigate(new SummaryPage(this.AppController));
                    break;

                case "EXEC_INSTALL":
                    // The progress page replays its command on load, so it gets none.
                    this.AppController.Navigate(new ProgressPage(this.AppController, null));
                    break;

                case "EXEC_QUIT_SILENT":
                    this.AppController.Exit(0);
                    break;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void ResetButton(EButtonType buttonType)
        {
            var button = this.GetButton(buttonType);
            // Quit's text is the default for any value other than Next and Previous.
            this.SetButtonText(buttonType, buttonType == EButtonType.Next ? Strings.Next : buttonType == EButtonType.Previous ? Strings.Previous : Strings.Quit);
            this.SetButtonImage(buttonType, null);
            button.Visibility = Visibility.Visible;
            button.IsEnabled = true;
            // A null Tag makes a click do nothing until a command is set again.
            button.Tag = null;
        }

        /// <summary>
        /// The commands become the Tags that OnButtonClick reads. Quit gets none because its click
        /// is handled before any Tag is read.
        /// </summary>
        protected void ConfigureDefaultButtons(bool nextEnabled, string nextCommand, bool previousEnabled, string previousCommand, bool quitEnabled)
        {
            this.SetButtonEnabled(EButtonType.Next, nextEnabled);
            this.GetButton(EButtonType.Next).Tag = nextCommand;
            this.SetButtonEnabled(EButtonType.Previous, previousEnabled);
            this.GetButton(EButtonType.Previous).Tag = previousCommand;
            this.SetButtonEnabled(EButtonType.Quit, quitEnabled);
        }

        protected void SetButtonVisibility(EButtonType buttonType, bool visible)
        {
            this.GetButton(buttonType).Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected void SetButtonText(EButtonType buttonType, string text)
        {
            ((TextBlock)this.GetButtonContent(buttonType).Children[1]).Text = text;
        }

        /// <summary>
        /// Shows the image resource with that key on the button; null removes the image.
        /// </summary>
        protected void SetButtonImage(EButtonType buttonType, string resourceKey)
        {
            var button = this.GetButton(buttonType);
            ((Image)((StackPanel)button.Content).Children[0]).Source = resourceKey == null ? null : button.TryFindResource(resourceKey) as ImageSource;
        }

        protected void SetButtonEnabled(EButtonType buttonType, bool enabled)
        {
            this.GetButton(buttonType).IsEnabled = enabled;
        }

        private Button GetButton(EButtonType buttonType)
        {
            // This throws InvalidCastException when the controller's window is not a MainWindow.
            var mainWindow = (MainWindow)this.AppController.Window;
            switch (buttonType)
            {
                case EButtonType.Next:
                    return mainWindow.ButtonNext;
                case EButtonType.Previous:
                    return mainWindow.ButtonPrevious;
                default:
                    return mainWindow.ButtonQuit;
            }
        }

        private StackPanel GetButtonContent(EButtonType buttonType)
        {
            return (StackPanel)this.GetButton(buttonType).Content;
        }
    }
}
