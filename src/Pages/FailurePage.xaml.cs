/*
 * Shows the end screen of a failed or cancelled patch run. The constructor turns either the cancel
 * flag or a list of exceptions into a message and a hexadecimal code. The Loaded handler then
 * rebuilds the button bar so that only a finishing Next button remains. A link on the page starts
 * a process for the log folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages
{
    public partial class FailurePage : PageBase
    {
        private string errorCode;
        private string errorMessage;

        public string ErrorCode
        {
            get { return errorCode; }
            private set
            {
                errorCode = value;
                OnPropertyChanged("ErrorCode");
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            private set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        private bool Canceled { get; set; }

        public FailurePage(IMainWindowController mainWindowController, IEnumerable<Exception> errors, bool canceled = false)
            : base(mainWindowController, "Failure")
        {
            Canceled = canceled;

            InitializeComponent();

            // When canceled is true the errors sequence is not read, so it may be empty or null.
            // The code becomes "0x00000642", which is 1602 written as eight lowercase hex digits.
            if (canceled)
            {
                errorMessage = Strings.UserCancelledInstallation;
                ErrorCode = string.Format("0x{0:x8}", 1602);
            }
            else
            {
                // Messages are separated by a blank line. An empty sequence gives an empty
                // message, and a null sequence makes Select throw ArgumentNullException.
                errorMessage = string.Join("\r\n\r\n", errors.Select(p => p.Message).ToArray());
                // Negative values are formatted as their 32-bit two's complement, so -1 shows as
                // "0xffffffff".
                ErrorCode = string.Format("0x{0:x8}", -1);
            }

            Loaded += FailurePage_Loaded;

            (mainWindowController.Window as MainWindow).Is5Step = true;
        }

        private void FailurePage_Loaded(object sender, RoutedEventArgs e)
        {
            ResetButton(EButtonType.Next);
            ResetButton(EButtonType.Previous);
            ResetButton(EButtonType.Quit);

            ConfigureDefaultButtons(true, "EXEC_QUIT_SILENT", false, "EXEC_QUIT_SILENT", false);
            
            // Of the three buttons only Next stays visible, relabelled as finished and given the
            // cancel icon.
            SetButtonVisibility(EButtonType.Next, true);
            SetButtonVisibility(EButtonType.Previous, false);
            SetButtonVisibility(EButtonType.Quit, false);
            SetButtonText(EButtonType.Next, Strings.Finished);
            SetButtonImage(EButtonType.Next, "CancelIcon");

            TextPageTitle.Text = Strings.Failure;
            TextBlockLinkToLogFolder.Text = Strings.OpenLogFiles;
        }

        private void TextBlockLinkToLogFolder_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handles a left-button release on the log link text by passing the log folder path to
            // Process.Start.
            Process.Start(LogUtils.LogFolder);
        }
    }
}
