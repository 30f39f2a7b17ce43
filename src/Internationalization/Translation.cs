/*
 * Holds every user-facing text of the setup in one lazily created shared instance, which is filled
 * with English defaults when it is constructed. Calling SetLanguage stores the chosen language and
 * then overlays the defaults with the Strings section of that language's UTF-8 INI file. Each key
 * is matched by exact name to a public string property through reflection. Line-break tokens in
 * the file values are turned into real newlines, and one change notification is raised after the
 * whole overlay. Keys with no matching property are ignored, and properties with no key keep
 * whatever text they had before.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable;
using IniParser;
using IniParser.Model;

#pragma warning disable 1591
namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization
{
    /// <summary>
    /// Class containing translated strings
    /// </summary>
    [Serializable]
    public class Translation : ObservableObject
    {
        /// <summary>
        /// Backing field for Strings, which stays null until the first access.
        /// </summary>
        private static Translation instance;

        /// <summary>
        /// Private so that Strings is the only way to obtain an instance; defaults are filled here
        /// so that text is available before any SetLanguage call.
        /// </summary>
        private Translation()
        {
            this.SetDefaults();
        }

        public static Translation Strings
        {
            get
            {
                // Creates the instance on the first read and returns that same object on every
                // later read, so all callers and bindings share one set of texts.
                return instance ?? (instance = new Translation());
            }
        }

        #region Strings



        /// <summary>
        /// Each string property name is also the INI key that UpdateStrings looks for, compared
        /// case-sensitively; String and string are the same type, so properties declared either way
        /// are found.
        /// </summary>
        public String AnotherInstanceAlreadyRunningMessage
        {
            get;
            set;
        }

        public String AnotherInstanceAlreadyRunningTitle
        {
            get;
            set;
        }

        public string AvailableSpace
        {
            get;
            set;
        }

        public string Cancel
        {
            get;
            set;
        }

        public string CouldNotRemoveDirectories
        {
            get;
            set;
        }

        public string CouldNotRemoveDirectory
        {
            get;
            set;
        }

        public string CouldNotRollback
        {
            get;
            set;
        }

        public string Data
        {
            get;
            set;
        }

        public string DataFile
        {
            get;
            set;
        }

        public string DataFiles
        {
            get;
            set;
        }

        public string DataPatch
        {
            get;
            set;
        }

        public string DataPatches
        {
            get;
            set;
        }

        public string Error
        {
            get;
            set;
        }

        public string ErrorCopyFilesInstall
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public string Failure
        {
            get;
            set;
        }

        public string File
        {
            get;
            set;
        }

        public string Files
        {
            get;
            set;
        }

        public string Finished
        {
            get;
            set;
        }

        public string Folders
        {
            get;
            set;
        }

        public string HigherPatchInstalled
        {
            get;
            set;
        }

        public string Install
        {
            get;
            set;
        }

        public string Installation
        {
            get;
            set;
        }

        public string InstallData
        {
            get;
            set;
        }

        public string InstallFile
        {
            get;
            set;
        }

        public string InstallingPreRequisites
        {
            get;
            set;
        }

        public string InstallLocalWelcomeText
        {
            get;
            set;
        }

        public string InstallPath
        {
            get;
            set;
        }

        public string InstallProgramFolderDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Only SetLanguage assigns this, so it stays null until a language is chosen; because its
        /// type is Language, it is never a target of the string overlay.
        /// </summary>
        public Language Language
        {
            get;
            private set;
        }

        public string Location
        {
            get;
            set;
        }

        public string Media
        {
            get;
            set;
        }

        public string MediaFile
        {
            get;
            set;
        }

        public string MediaFiles
        {
            get;
            set;
        }

        public string MediaPatch
        {
            get;
            set;
        }

        public string MediaPatches
        {
            get;
            set;
        }

        public string Next
        {
            get;
            set;
        }

        public string No
        {
            get;
            set;
        }

        public string NotAllowed
        {
            get;
            set;
        }

        public string NotEnoughDiscSpaceNotice
        {
            get;
            set;
        }

        public string NotEnoughSpaceUserMessage
        {
            get;
            set;
        }

        public string NotInstalled
        {
            get;
            set;
        }

        public string Of
        {
            get;
            set;
        }

        public string Ok
        {
            get;
            set;
        }

        public string OpenLogFiles
        {
            get;
            set;
        }

        public string Patch
        {
            get;
            set;
        }

        public string Patches
        {
            get;
            set;
        }

        public string PatchNotPossible
        {
            get;
            set;
        }

        public string Previous
        {
            get;
            set;
        }

        public string ProductNotInstalled
        {
            get;
            set;
        }

        public string Program
        {
            get;
            set;
        }

        public string ProgramFile
        {
            get;
            set;
        }

        public string ProgramFiles
        {
            get;
            set;
        }

        public string ProgramPatch
        {
            get;
            set;
        }

        public string ProgramPatches
        {
            get;
            set;
        }

        public string Quit
        {
            get;
            set;
        }

        public string QuitNow
        {
            get;
            set;
        }

        public string RegistryKeyCouldNotBeCreatedMessage
        {
            get;
            set;
        }

        public string RequiredSpace
        {
            get;
            set;
        }

        public string ReviewSettingsAndClickInstall
        {
            get;
            set;
        }

        public string Rollback
        {
            get;
            set;
        }

        public string SamePatchInstalled
        {
            get;
            set;
        }

        public string SourcePathMissing
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }

        public string Step
        {
            get;
            set;
        }

        public string Success
        {
            get;
            set;
        }

        public string SuccessInstallWelcomeText
        {
            get;
            set;
        }

        public string Summary
        {
            get;
            set;
        }

        public string Tongue
        {
            get;
            set;
        }

        public string Unknown
        {
            get;
            set;
        }

        public string UserCancelledInstallation
        {
            get;
            set;
        }

        public string Volumes
        {
            get;
            set;
        }

        public string Warning
        {
            get;
            set;
        }

        public string Welcome
        {
            get;
            set;
        }

        public string WelcomeText
        {
            get;
            set;
        }

        public string Yes
        {
            get;
            set;
        }

        #endregion
        
        /// <summary>
        /// The language must be stored before UpdateStrings runs, because UpdateStrings reads the
        /// file path from this.Language. In the reverse order it would load the previous language's
        /// file, or throw a NullReferenceException on the first call while Language is still null.
        /// </summary>
        public void SetLanguage(Language language)
        {
            this.Language = language;
            this.UpdateStrings();
        }

        /// <summary>
        /// Fills the English baseline once per instance and is not called again on a language
        /// switch, so a key that is absent from a later INI file keeps the text of the language
        /// loaded before it rather than returning to these values. These values use real CR LF
        /// escapes and composite-format placeholders such as {0} and {1}, which this class never
        /// fills.
        /// </summary>
        private void SetDefaults()
        {
            this.PatchNotPossible = "Patching the associated product is not possible.";
            this.ProductNotInstalled = "The product has not been found to be installed on your system.";
            this.AnotherInstanceAlreadyRunningMessage = "Another instance of the setup application is already running. You may only run one instance at a time.";
            this.AnotherInstanceAlreadyRunningTitle = "Setup already running.";
            this.AvailableSpace = "Available space";
            this.Cancel = "Cancel";
            this.CouldNotRemoveDirectories = "Could not completely remove all the directiories from the system. Mode: {0}\r\n\r\n{1}";
            this.CouldNotRemoveDirectory = "Could not remove the directory {0} from the system.\r\n\r\n{1}";
            this.CouldNotRollback = "Could not completely rollback the product.\r\n\r\n{0}";
            this.Data = "Data";
            this.DataFile = "Data file";
            this.DataFiles = "Data files";
            this.DataPatch = "Data patch";
            this.DataPatches = "Data patches";
            this.Error = "Error";
            this.ErrorCopyFilesInstall = "Errors occured while trying to copy files from {0} to {1}!\r\n\r\nInstallation will be rolled back.";
            this.ErrorMessage = "An error with the code {0} occured.\r\n\r\n{1}";
            this.Failure = "Failure";
            this.File = "File";
            this.Files = "Files";
            this.Finished = "Finished";
            this.Folders = "Folders";
            this.Install = "Install";
            this.InstallPath = "Install path: ";
            this.InstallFile = "File: ";
            this.InstallData = "Data: ";
            this.Installation = "Installation";
            this.InstallLocalWelcomeText = "Please select the desired locations for the features of your installation.";
            this.InstallingPreRequisites = "Verifying and installing required pre-requisites (.NET 3.5, .NET 4.5.2, VC_REDIST 2015 X86). Please wait, this can take a while...";
            this.Location = "Location";
            this.Media = "Media";
            this.MediaFile = "Media file";
            this.MediaFiles = "Media files";
            this.MediaPatch = "Media patch";
            this.MediaPatches = "Media patches";
            this.Next = "Next";
            this.No = "No";
            this.NotEnoughDiscSpaceNotice = "Not enough disc space!";
            this.NotEnoughSpaceUserMessage = "Not enough space on {0}.\r\n\r\nPlease verify that you fullfill the following requirements:\r\n\r\nProgram: {1}\r\nData: {2}\r\nMedia: {3}";
            this.NotInstalled = "Not installed";
            this.Of = "of";
            this.Ok = "Ok";
            this.Patch = "Patch";
            this.Patches = "Patches";
            this.Previous = "Previous";
            this.Program = "Program";
            this.ProgramFile = "Program file";
            this.ProgramFiles = "Program files";
            this.ProgramPatch = "Program patch";
            this.ProgramPatches = "Program patches";
            this.Quit = "Quit";
            this.QuitNow = "Quit now?";
            this.RegistryKeyCouldNotBeCreatedMessage = "Registry Key {0} could not be created!";
            this.RequiredSpace = "Required space";
            this.ReviewSettingsAndClickInstall = "Please review your settings and click on Install to start the installation process.";
            this.Rollback = "Rollback";
            this.SourcePathMissing = "Something has gone wrong! The SourcePath = {0} does not exist! Installation will be rolled back.";
            this.Status = "Status";
            this.Success = "Success";
            this.SuccessInstallWelcomeText = "Your translated string goes here";
            this.Summary = "Summary";
            this.Tongue = "Language:";
            this.Unknown = "Unknown";
            this.UserCancelledInstallation = "User cancelled installation. Could not install the product. Rollback will be performed.";
            this.Volumes = "Volumes";
            this.Warning = "Warning";
            this.Welcome = "Welcome";
            this.WelcomeText = "Welcome to the installation of the ZenvaNex Catalogue DVD.";
            this.Yes = "Yes";
            this.InstallProgramFolderDescription = "The specified location is a path to the local machine.";
            this.Step = "Step";
            this.OpenLogFiles = "Open log files";
            this.NotAllowed = "Not allowed";
            this.HigherPatchInstalled = "A newer patch has been already installed on the system.";
            this.SamePatchInstalled = "This patch has been already installed on the system.";
            // The last three assignments target properties declared after this method; where a
            // property is declared in the class does not matter for this assignment or for the
            // reflection lookup.
            this.PatchNotCompatibleToAppVersion = "The patch target version differs from the installed application version.";
            this.OverwriteSamePatch = "Do you want to re-install / overwrite the current installed patch?";
            this.ExecutableProcessRunning = "The process Catalogue.exe is still running.Please terminate it before proceeding.";
        }

        /// <summary>
        /// Declared outside the Strings region but still public string properties, so SetDefaults
        /// covers them and the reflection in UpdateStrings can overwrite them.
        /// </summary>
        public String PatchNotCompatibleToAppVersion { get; set; }

        public string OverwriteSamePatch { get; set; }

      public string ExecutableProcessRunning { get; set; }

        /// <summary>
        /// Overlays translated values onto the current ones rather than resetting them first. It
        /// reads this.Language.File without a null check, so it relies on SetLanguage assigning
        /// Language first.
        /// </summary>
        private void UpdateStrings()
        {
            var dp = new FileIniDataParser();
            // Reads the whole INI file named by the language's File member, decoding it as UTF-8.
            IniData data = dp.ReadFile(this.Language.File, Encoding.UTF8);
            // Collects the public instance properties of type string once, so each key lookup
            // below only compares names; Language and any other non-string property can never be
            // matched.
            PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType == typeof(String)).ToArray();

            // Walks only the Strings section, so keys in any other section are never read.
            foreach (KeyData kd in data["Strings"])
            {
                // Skips keys that do not exactly name a string property, so a misspelled or extra
                // key has no effect and raises no error.
                if (properties.Any(p => p.Name == kd.KeyName))
                {
                    // Tokens that mean a line break in the file; the verbatim strings are literal
                    // backslash sequences, not control characters. The two-character form comes
                    // before the single one because replacing the single form first would turn a
                    // literal backslash-r-backslash-n into a backslash-r followed by a newline.
                    string[] lbs = { @"\r\n", @"\n", "&#x0a;", "<LineBreak/>", "||" };

                    string text = kd.Value;

                    foreach (string lb in lbs)
                    {
                        // Each token is replaced everywhere in the value, in array order. For
                        // example, Line1||Line2 becomes Line1, Environment.NewLine, Line2, and
                        // A<LineBreak/>B ends up as A and B on separate lines.
                        text = text.Replace(lb, Environment.NewLine);
                    }

                    // Any has already confirmed a match, so the null-conditional never skips here;
                    // the null argument means the property is not indexed.
                    properties.FirstOrDefault(p => p.Name == kd.KeyName)?.SetValue(this, text, null);
                }
            }

            // The auto-property setters raise no notification of their own, so this single call
            // after the loop is the only signal this method gives that the texts changed.
            this.OnPropertiesChanged();
        }
    }
}
