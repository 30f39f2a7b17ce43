/*
 * Runs the patch while showing its progress. The constructor creates a Setup.Patcher and
 * subscribes to its events. The Loaded handler hides every navigation button, marks the session
 * busy, replays the stored command and calls Patch. The Completed handler records the result and
 * navigates to a success or failure page. Progress messages are copied into the shared session
 * state and logged, and the Unloaded handler clears the busy flag and detaches the three handlers.
 */
using System.Windows;
using System.Windows.Controls;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages
{
    public partial class ProgressPage : PageBase
    {
        private string buttonCommand;
        private Setup.Patcher patcher;

        public string ButtonCommand
        {
            get { return buttonCommand; }
            private set
            {
                buttonCommand = value;
                OnPropertyChanged("ButtonCommand");
            }
        }


        /// <summary>
        /// buttonCommand is replayed as a button click when the page loads, so the command
        /// runs before patching starts.
        /// </summary>
        public ProgressPage(IMainWindowController mainWindowController, string buttonCommand)
            : base(mainWindowController, "Progress")
        {
            InitializeComponent();

            patcher = new Setup.Patcher();
            patcher.Run += Patcher_Run;
            patcher.Completed += Patcher_Completed;
            patcher.ProgressChanged += Patcher_ProgressChanged;

            ButtonCommand = buttonCommand;

            Loaded += ProgressPage_Loaded;
            Unloaded += ProgressPage_Unloaded;
        }

        private void ProgressPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the busy flag set in the Loaded handler, so it is not left on after this page
            // goes away.
            Session.Current.InstallData.IsBusy = false;

            patcher.Run -= Patcher_Run;
            patcher.Completed -= Patcher_Completed;
            patcher.ProgressChanged -= Patcher_ProgressChanged;
        }

        private void ProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonVisibility(EButtonType.Next, false);
            SetButtonVisibility(EButtonType.Previous, false);
            SetButtonVisibility(EButtonType.Quit, false);
            
            Session.Current.InstallData.IsBusy = true;

            // A throwaway Button carries the command in its Tag, so the shared click handler runs
            // it as if a real button had been pressed.
            OnButtonClick(new Button() { Tag = ButtonCommand }, new RoutedEventArgs());

            // An empty property name tells WPF bindings that every property changed. This
            // refreshes PagePreTitle and PageTitle, which raise no notifications of their own.
            OnPropertyChanged(string.Empty);

            Session.Current.InstallData.Message = Strings.InstallingPreRequisites;

            // Patch is called last, so the message and the busy flag are already set when the
            // patcher starts reporting.
            patcher.Patch();
        }

        private void Patcher_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The patch number is recorded only when the patch succeeded; the configuration is
            // updated either way.
            if (patcher.Success)
            {
                RegUtils.SetPatchNumber(Setup.Configuration.Values.Common.PatchNumber);
            }

            LogUtils.LogInfo("Patching completed...");
            LogUtils.LogInfo("Updating configuration...");

            patcher.UpdateAppConfig();

            if (patcher.Success)
            {
                AppController.Navigate(new SuccessPage(AppController));
            }
            else
            {
                // patcher.Errors is handed to FailurePage, which joins the exception messages into
                // its error text.
                AppController.Navigate(new FailurePage(AppController, patcher.Errors));
            }
        }

        private void Patcher_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The progress text comes from UserState, the object passed with each report. The
            // percentage in e is not used.
            Session.Current.InstallData.Message = e.UserState.ToString();
            LogUtils.LogInfo(Session.Current.InstallData.Message);
        }

        private void Patcher_Run(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
        }

        public string PagePreTitle
        {
            get { return Strings.Installation; }
        }

        public string PageTitle
        {
            get { return string.Format("{0}: {1}", Strings.Install, Strings.Patch); }
        }
    }
}
