using System.Windows;
using System.Windows.Controls;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher
{
    public partial class MainWindow : Window, IMainWindowController
    {
        public MainWindow()
        {
            this.InitializeComponent();
            this.Title = Configuration.Values.Common.Title;
            this.Loaded += this.MainWindow_Loaded;
        }

        /// <summary>
        /// Set by the result pages.
        /// </summary>
        public bool Is5Step { get; set; }

        public Window Window
        {
            get { return this; }
        }

        public void Navigate(PageBase page)
        {
            // The page is set on the session first, so button clicks reach the new page at once.
            Session.Current.CurrentPage = page;
            this.FramePages.Navigate(page);
        }

        /// <summary>
        /// Refreshes the header after a language change.
        /// </summary>
        public void UpdateProperties()
        {
            this.TextBlockPageTitle.UpdateTarget(TextBlock.TextProperty);
        }

        public void Exit(int exitCode)
        {
            // The code becomes the process exit code.
            Application.Current.Shutdown(exitCode);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The welcome page itself tells when no installed product was found.
            Session.Current.Initialize(this);
            this.Navigate(new WelcomePage(this));
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // A click before any page is shown does nothing.
            Session.Current.CurrentPage?.OnButtonClick(sender, e);
        }
    }
}
