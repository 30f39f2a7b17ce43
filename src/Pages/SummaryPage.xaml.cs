/*
 * Builds the install summary page. On load it sets labels and the button bar. It then asks
 * PathUtils for free, total and validity results for the install folders and shows the figures for
 * the program drive. The Install button is enabled only when the space check passes, and a notice
 * becomes visible when it fails. Data, media and program each have a string, a check flag and a
 * brush property behind the bindings. The derived Text and Visibility properties are refreshed by
 * one all-properties notification at the end of the update.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages
{
    public partial class SummaryPage : PageBase
    {
        /// <summary>
        /// Each of the three areas (data, media, program) uses the same trio of fields: display
        /// text, check flag and text brush.
        /// </summary>
        private string availableSpaceData;
        private bool availableSpaceDataCheck;
        private SolidColorBrush availableSpaceDataForeground;
        private string availableSpaceMedia;
        private bool availableSpaceMediaCheck;
        private SolidColorBrush availableSpaceMediaForeground;
        private string availableSpaceProgram;
        private bool availableSpaceProgramCheck;
        private SolidColorBrush availableSpaceProgramForeground;
        /// <summary>
        /// Starts false, so NoticeNotEnoughDiscSpaceVisibility reports Visible until
        /// UpdateDiscSpaceInformation has run.
        /// </summary>
        private bool hasEnoughDiscSpace;

        public SummaryPage(IMainWindowController mainWindowController)
            : base(mainWindowController, "SummaryPage")
        {
            InitializeComponent();

            Unloaded += InstallSummaryPage_Unloaded;
            Loaded += InstallSummaryPage_Loaded;
        }

        public string AvailableSpaceData
        {
            get { return availableSpaceData; }
            private set
            {
                availableSpaceData = value;
                OnPropertyChanged("AvailableSpaceData");
            }
        }

        /// <summary>
        /// Unlike the text and brush properties, the check flags have public setters, so code
        /// outside this class can change them too.
        /// </summary>
        public bool AvailableSpaceDataCheck
        {
            get { return availableSpaceDataCheck; }
            set
            {
                availableSpaceDataCheck = value;
                OnPropertyChanged("AvailableSpaceDataCheck");
            }
        }

        public SolidColorBrush AvailableSpaceDataForeground
        {
            get { return availableSpaceDataForeground; }
            private set
            {
                availableSpaceDataForeground = value;
                OnPropertyChanged("AvailableSpaceDataForeground");
            }
        }

        public string AvailableSpaceDataText
        {
            // string.Format with one placeholder yields the value itself, or an empty string when
            // the value is null.
            get { return string.Format("{0}", AvailableSpaceData); }
        }

        public string AvailableSpaceMedia
        {
            get { return availableSpaceMedia; }
            private set
            {
                availableSpaceMedia = value;
                OnPropertyChanged("AvailableSpaceMedia");
            }
        }

        public bool AvailableSpaceMediaCheck
        {
            get { return availableSpaceMediaCheck; }
            set
            {
                availableSpaceMediaCheck = value;
                OnPropertyChanged("AvailableSpaceMediaCheck");
            }
        }

        public SolidColorBrush AvailableSpaceMediaForeground
        {
            get { return availableSpaceMediaForeground; }
            private set
            {
                availableSpaceMediaForeground = value;
                OnPropertyChanged("AvailableSpaceMediaForeground");
            }
        }

        public string AvailableSpaceMediaText
        {
            get { return string.Format("{0}", AvailableSpaceMedia); }
        }

        public string AvailableSpaceProgram
        {
            get { return availableSpaceProgram; }
            private set
            {
                availableSpaceProgram = value;
                OnPropertyChanged("AvailableSpaceProgram");
            }
        }

        public bool AvailableSpaceProgramCheck
        {
            get { return availableSpaceProgramCheck; }
            set
            {
                availableSpaceProgramCheck = value;
                OnPropertyChanged("AvailableSpaceProgramCheck");
            }
        }

        public SolidColorBrush AvailableSpaceProgramForeground
        {
            get { return availableSpaceProgramForeground; }
            private set
            {
                availableSpaceProgramForeground = value;
                OnPropertyChanged("AvailableSpaceProgramForeground");
            }
        }

        public string AvailableSpaceProgramText
        {
            get { return string.Format("{0}", AvailableSpaceProgram); }
        }

        public Visibility NoticeNotEnoughDiscSpaceVisibility
        {
            // Inverse of hasEnoughDiscSpace. It has no notification of its own and is refreshed by
            // the all-properties notification at the end of UpdateDiscSpaceInformation.
            get { return hasEnoughDiscSpace ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string PagePreTitle
        {
            get { return string.Format("{0}", Strings.Installation); }
        }

        public string PageTitle
        {
            get { return string.Format("{0}: {1}", Strings.Summary, Strings.Patch); }
        }

        private void InitializeButtonConfiguration()
        {
            SetButtonVisibility(EButtonType.Previous, true);
            // Shows Previous and passes the EXEC_INSTALL and GOTO_PAGE_WELCOME command strings to
            // the shared button setup.
            ConfigureDefaultButtons(true, "EXEC_INSTALL", true, "GOTO_PAGE_WELCOME", true);
        }

        private void InstallSummaryPage_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeButtonConfiguration();

            SetButtonText(EButtonType.Next, Strings.Install);
            SetButtonImage(EButtonType.Next, "RestrictionShieldIcon");

            TextBlockInstallableRequiredSpace.Text = Strings.RequiredSpace;
            TextBlockInstallableAvailableSpace.Text = Strings.AvailableSpace;
            TextBlockInstallTitle.Text = Strings.Program;
            // The required space is taken as text from the configuration rather than computed
            // here.
            TextBlockInstallRequiredSpace.Text = Setup.Configuration.Values.RequiredSpace.TotalAsString;
            TextBlockMessageHintInstall.Text = Strings.ReviewSettingsAndClickInstall;
            TextBlockNoticeNotEnoughDiscSpace.Text = Strings.NotEnoughDiscSpaceNotice;

            // Runs after the button setup, so the enabled state it sets for Next is the last one
            // applied.
            UpdateDiscSpaceInformation();
        }

        private void InstallSummaryPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are detached on the first unload. If this same instance is shown
            // again, the Loaded setup and the space check do not run again.
            Unloaded -= InstallSummaryPage_Unloaded;
            Loaded -= InstallSummaryPage_Loaded;
        }

        private void UpdateDiscSpaceInformation()
        {
            CustomActionUtils.GetDriveFromFolder(Session.Current.InstallFolder);
            CustomActionUtils.GetDriveFromFolder(Session.Current.InstallFolderData);
            CustomActionUtils.GetDriveFromFolder(Session.Current.InstallFolderMedia);

            Dictionary<string, long> freeDiscSpace;
            Dictionary<string, long> totalDiscSpace;
            Dictionary<string, long> availDiscSpace;
            Dictionary<string, bool> validDiscSpace;
            Dictionary<string, bool> installDiscSpace;

            // The check fills five dictionaries and returns the overall result. Only their "total"
            // entries are read here, and a missing key would throw KeyNotFoundException.
            hasEnoughDiscSpace = PathUtils.CheckInstallFolderDiscSpace(Session.Current, Setup.Configuration.Values, out freeDiscSpace, out totalDiscSpace, out availDiscSpace, out validDiscSpace, out installDiscSpace);

            // Produces text such as "1.2 GB of 40 GB", with the drive's free space first and its
            // total size second.
            AvailableSpaceProgram = string.Format("{0} {1} {2}", GeneralUtils.FormatBytes(freeDiscSpace["total"]), Strings.Of, GeneralUtils.FormatBytes(totalDiscSpace["total"]));

            // Install is enabled only when the check passed; the notice visibility follows the
            // same flag.
            SetButtonEnabled(EButtonType.Next, hasEnoughDiscSpace);

            // When the install flag is off, the space text is replaced by the not-installed
            // string in grey; otherwise it is coloured green or red according to the valid flag.
            if (installDiscSpace["total"])
            {
                // ConvertFromString returns an object, which must be cast to Color before the
                // brush is built.
                AvailableSpaceProgramForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(validDiscSpace["total"] ? "#009900" : "#990000"));
                AvailableSpaceProgramCheck = true;
            }
            else
            {
                AvailableSpaceProgramForeground = new SolidColorBrush(Colors.DimGray);
                // This overwrites the drive text set above, and the check flag keeps whatever
                // value it had.
                AvailableSpaceProgram = Strings.NotInstalled;
            }

            // One notification for every property updates the Text wrappers and the notice
            // visibility, which are computed and raise nothing themselves.
            OnPropertyChanged(string.Empty);
        }
    }
}
