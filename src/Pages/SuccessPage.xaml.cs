/*
 * Shows the end screen of a successful patch run. It uses the same finishing button bar as the
 * failure page, plus a welcome text and an optional restart notice bound through
 * NeedsRestartVisibility.
 */
using System.Windows;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages
{
    public partial class SuccessPage : PageBase
    {
        private string executableText;
        private Visibility executableVisibility;

        public bool NeedsRestart { get; private set; }

        public Visibility NeedsRestartVisibility
        {
            // Derived from NeedsRestart, which this class sets only in the constructor. This value
            // therefore does not change after construction and raises no notification.
            get { return NeedsRestart ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// needsRestart defaults to false, so the restart notice stays collapsed unless a caller
        /// asks for it.
        /// </summary>
        public SuccessPage(IMainWindowController mainWindowController, bool needsRestart = false)
            : base(mainWindowController, "Success")
        {
            NeedsRestart = needsRestart;

            InitializeComponent();

            Loaded += SuccessPage_Loaded;

            (mainWindowController.Window as MainWindow).Is5Step = true;
        }

        public string ExecutableText
        {
            get { return executableText; }
            private set
            {
                executableText = value;
                OnPropertyChanged("ExecutableText");
            }
        }

        public Visibility ExecutableVisibility
        {
            get { return executableVisibility; }
            private set
            {
                executableVisibility = value;
                OnPropertyChanged("ExecutableVisibility");
            }
        }

        public string WelcomeText
        {
            get { return Strings.SuccessInstallWelcomeText; }
        }

        private void SuccessPage_Loaded(object sender, RoutedEventArgs e)
        {
            ResetButton(EButtonType.Next);
            ResetButton(EButtonType.Previous);
            ResetButton(EButtonType.Quit);
            
            ConfigureDefaultButtons(true, "EXEC_QUIT_SILENT", false, "EXEC_QUIT_SILENT", false);
            
            SetButtonVisibility(EButtonType.Next, true);
            SetButtonVisibility(EButtonType.Previous, false);
            SetButtonVisibility(EButtonType.Quit, false);
            SetButtonText(EButtonType.Next, Strings.Finished);
            SetButtonImage(EButtonType.Next, "CancelIcon");

            // Hidden, unlike Collapsed, keeps the layout space of the executable area while
            // showing nothing.
            ExecutableVisibility = Visibility.Hidden;
            ExecutableText = string.Empty;

            // Raised for all properties so that WelcomeText, PageTitle and NeedsRestartVisibility,
            // which have no notifications of their own, are read again.
            OnPropertyChanged(string.Empty);
        }

        public string PageTitle
        {
            get { return string.Format("{0}: {1}", Strings.Installation, Strings.Patch); }
        }
    }
}
