/*
 * Holds the state of a patch setup run in one shared, observable object that UI bindings can watch
 * and that can be written to and rebuilt from an encoded string. `Initialize` drives startup. It
 * refuses to run while the product executable is running, then looks in the registry for an
 * existing installation. `InitializeLocalMode` fills in folders, languages and EULAs, reads the
 * installed version and patch number, and returns a code that `Initialize` turns into a message or
 * an exit. `GetObjectData` and the protected constructor form a matched pair keyed by field name.
 * `Overwrite` copies another session's fields into this one, as when restoring from an
 * install-registry string or from the registry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using SolmeVik.ZenvaNex.DVD.Setup.Library.Constants;
using IniParser;
using SolmeVik.ZenvaNex.DVD.Setup.Library.Models;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization;
using static SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization.Translation;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable.Range;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup
{
    /// <summary>
    /// Session Class Singleton
    /// </summary>
    [Serializable]
    public class Session : ObservableObject, ISerializable
    {
        /// <summary>
        /// Backing store for `Current`. It is created lazily on first access and replaced outright
        /// by `LoadFromString`.
        /// </summary>
        [NonSerialized]
        private static Session instance;

        /// <summary>
        /// Set only by the `SetupMode` setter and by deserialization. The `ActionMode` property has
        /// no setter.
        /// </summary>
        private EActionMode actionMode;
        private List<ESetupMode> allowedSetupModes;
        private string applicationFolder;
        private string bundleUpgradeCode;

        /// <summary>
        /// Holds the page shown at the moment. It is left out of `GetObjectData`, so it is null
        /// after deserialization.
        /// </summary>
        [NonSerialized]
        private PageBase currentPage;

        private string driveLetter;
        private ObservableDictionary<string, string> eulaFiles;
        private string eulaFolder;
        private bool hasEulas;
        private InstallerInfo installData;
        private InstalledFiles installedDataFiles;
        private InstalledFiles installedDataPatches;
        private InstalledFiles installedMediaFiles;
        private InstalledFiles installedMediaPatches;
        private InstalledFiles installedProgramFiles;
        private InstalledFiles installedProgramPatches;
        private string installFolder;
        private string installFolderData;
        /// <summary>
        /// The `...Original` fields hold the folder values as they stood when `StoreOriginalValues`
        /// last ran.
        /// </summary>
        private string installFolderDataOriginal;
        private string installFolderMedia;
        private string installFolderMediaOriginal;
        private string installFolderNetworkServer;
        private string installFolderNetworkServerOriginal;
        private string installFolderOriginal;
        private EInstallMode installMode;
        /// <summary>
        /// Whether the session was created in a 64-bit process. `Initialize` copies it to
        /// `RegUtils.Is64Bit` before any registry lookup.
        /// </summary>
        private bool is64Bit;
        private bool isDebugMode;
        /// <summary>
        /// Nullable: null means no answer has been recorded yet. `InitializeLocalMode` sets it to
        /// true when no EULA files exist, so that case needs no agreement.
        /// </summary>
        private bool? isEulaAgreed;
        private bool isInitialized;
        private bool isInstall;
        private bool? isInstallWithData;
        private bool? isInstallWithMedia;
        private bool? isInstallWithProgram;
        private bool isModify;
        private bool isNetworkClient;
        private bool isNetworkServer;
        private bool isRepair;
        private bool isUninstall;
        private bool isUpdate;
        private string languageFolder;
        private string pricingCountriesFolder;
        private ObservableDictionary<string, Language> languages;
        private string manufacturer;
        private string manufacturerFolder;
        private string manufacturerFolderOriginal;
        private string productLongName;
        private string productShortName;
        private Language selectedLanguage;
        private ESetupMode setupMode;
        private string setupModeName;
        private string sourceFolder;
        private bool startedFromArp;
        private string tempFolder;
        private ObservableRangeCollection<int> volumesRequired;
        private string temporaryNetworkClientInstallFolder;
        private string installFolderNetworkServerUnc;
        private bool removeUserSettingsUponUninstall;
        private string uninstallerLocation;
        private string networkSource;
        private string launchFolder;

        /// <summary>
        /// Has only a private setter. The value arrives through deserialization or `Overwrite`,
        /// both of which write the field directly.
        /// </summary>
        public string UninstallerLocation
        {
            get
            {
                return uninstallerLocation;
            }

            private set
            {
                SetAndNotify(ref uninstallerLocation, value, () => UninstallerLocation);
            }
        }

        /// <summary>
        /// Set by `InitializeLocalMode` to the "Countries" folder beside the setup executable.
        /// `PreparePackageCache` uses it as one of its copy sources.
        /// </summary>
        public string PricingCountriesFolder
        {
            get { return pricingCountriesFolder; }
            private set
            {
                SetAndNotify(ref pricingCountriesFolder, value, () => PricingCountriesFolder);
            }
        }

        /// <summary>
        /// Assigned at the start of every `Initialize` call and used as the owner of message boxes
        /// and for `Exit`. It is not serialized.
        /// </summary>
        public IMainWindowController AppWindow { get; set; }

        #region Constructors

        /// <summary>
        /// Rebuilds a session from the keys written by `GetObjectData`. Key names and types here
        /// must match that method exactly, or `SerializationInfo` throws for the missing entry.
        /// Many values go through property setters, which raise change notifications and, for
        /// `SetupMode`, recompute dependent state. The order of the reads below therefore matters.
        /// </summary>
        protected Session(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Read from the stored data rather than from `IntPtr.Size`, so a restored session
            // keeps the bitness of the process that wrote it.
            is64Bit = info.GetBoolean("is64Bit");

            // These empty collections are placeholders: `eulaFiles`, `languages`,
            // `volumesRequired` and the installed-file lists are all replaced by stored values
            // further down.
            languages = new ObservableDictionary<string, Language>();
            eulaFiles = new ObservableDictionary<string, string>();
            volumesRequired = new ObservableRangeCollection<int>();

            installedProgramFiles = new InstalledFiles();
            installedDataFiles = new InstalledFiles();
            installedMediaFiles = new InstalledFiles();

            AllowedSetupModes = info.GetValue("allowedSetupModes", typeof(List<ESetupMode>)) as List<ESetupMode>;
            ApplicationFolder = info.GetString("applicationFolder");
            DriveLetter = info.GetString("driveLetter");
            eulaFiles = info.GetValue("eulaFiles", typeof(ObservableDictionary<string, string>)) as ObservableDictionary<string, string>;
            EulaFolder = info.GetString("eulaFolder");
            HasEulas = info.GetBoolean("hasEulas");
            InstallData = info.GetValue("installData", typeof(InstallerInfo)) as InstallerInfo;
            InstallFolder = info.GetString("installFolder");
            InstallFolderData = info.GetString("installFolderData");
            InstallFolderMedia = info.GetString("installFolderMedia");
            InstallFolderOriginal = info.GetString("installFolderOriginal");
            InstallFolderDataOriginal = info.GetString("installFolderDataOriginal");
            InstallFolderMediaOriginal = info.GetString("installFolderMediaOriginal");
            InstalledProgramFiles = info.GetValue("installedProgramFiles", typeof(InstalledFiles)) as InstalledFiles;
            InstalledDataFiles = info.GetValue("installedDataFiles", typeof(InstalledFiles)) as InstalledFiles;
            InstalledMediaFiles = info.GetValue("installedMediaFiles", typeof(InstalledFiles)) as InstalledFiles;
            InstalledProgramPatches = info.GetValue("installedProgramPatches", typeof(InstalledFiles)) as InstalledFiles;
            InstalledDataPatches = info.GetValue("installedDataPatches", typeof(InstalledFiles)) as InstalledFiles;
            InstalledMediaPatches = info.GetValue("installedMediaPatches", typeof(InstalledFiles)) as InstalledFiles;
            // Restoring true here makes a later `Initialize` call return false right after
            // refreshing `AppWindow` and `ApplicationFolder`.
            IsInitialized = info.GetBoolean("isInitialized");
            IsEulaAgreed = info.GetValue("isEulaAgreed", typeof(bool?)) as bool?;
            IsInstallWithData = info.GetValue("isInstallWithData", typeof(bool?)) as bool?;
            IsInstallWithMedia = info.GetValue("isInstallWithMedia", typeof(bool?)) as bool?;
            IsInstallWithProgram = info.GetValue("isInstallWithProgram", typeof(bool?)) as bool?;
            LanguageFolder = info.GetString("languageFolder");
            languages = info.GetValue("languages", typeof(ObservableDictionary<string, Language>)) as ObservableDictionary<string, Language>;
            SelectedLanguage = info.GetValue("selectedLanguage", typeof(Language)) as Language;
            // The name is read before the mode because the `SetupMode` setter assigns
            // `SetupModeName` for both patch modes. For those modes the stored name is
            // overwritten, while for `Unknown` it survives.
            SetupModeName = info.GetString("setupModeName");
            // A stored mode other than `Unknown` or one of the two patch modes makes the setter
            // throw `ArgumentOutOfRangeException`, which aborts deserialization.
            SetupMode = (ESetupMode)info.GetValue("setupMode", typeof(ESetupMode));
            InstallMode = (EInstallMode)info.GetValue("installMode", typeof(EInstallMode));
            VolumesRequired = info.GetValue("volumesRequired", typeof(ObservableRangeCollection<int>)) as ObservableRangeCollection<int>;
            Manufacturer = info.GetString("manufacturer");
            ProductShortName = info.GetString("productShortName");
            ProductLongName = info.GetString("productLongName");
            BundleUpgradeCode = info.GetString("bundleUpgradeCode");
            SourceFolder = info.GetString("sourceFolder");
            // The flags are restored after `SetupMode` because that setter clears and re-derives
            // them. Reading them here means the stored values win over the derived ones.
            isRepair = info.GetBoolean("isRepair");
            isModify = info.GetBoolean("isModify");
            isUninstall = info.GetBoolean("isUninstall");
            isInstall = info.GetBoolean("isInstall");
            isUpdate = info.GetBoolean("isUpdate");
            isNetworkServer = info.GetBoolean("isNetworkServer");
            isNetworkClient = info.GetBoolean("isNetworkClient");
            TempFolder = info.GetString("tempFolder");
            // Also restored after the `SetupMode` setter, so the stored action mode replaces the
            // one the switch chose.
            actionMode = (EActionMode)info.GetValue("actionMode", typeof(EActionMode));
            InstallFolderNetworkServer = info.GetString("installFolderNetworkServer");
            InstallFolderNetworkServerOriginal = info.GetString("installFolderNetworkServerOriginal");
            temporaryNetworkClientInstallFolder = info.GetString("temporaryNetworkClientInstallFolder");
            InstallFolderNetworkServerUnc = info.GetString("installFolderNetworkServerUnc");
            removeUserSettingsUponUninstall = info.GetBoolean("removeUserSettingsUponUninstall");
            uninstallerLocation = info.GetString("uninstallerLocation");
            pricingCountriesFolder = info.GetString("pricingCountriesFolder");
            networkSource = info.GetString("networkSource");
            launchFolder = info.GetString("launchFolder");
            // Every one of the six installed-file lists that is non-null and has entries gets
            // `UpdateObservable` called. Null or empty lists are skipped.
            foreach (var f in new[] { InstalledProgramFiles, InstalledDataFiles, InstalledMediaFiles, InstalledProgramPatches, InstalledDataPatches, InstalledMediaPatches })
            {
                if (f != null && f.Count > 0)
                {
                    f.UpdateObservable();
                }
            }
        }

        /// <summary>
        /// Private so that outside code obtains sessions only through `Current` or `New`.
        /// </summary>
        private Session()
        {
            // `IntPtr.Size` is 8 in a 64-bit process and 4 in a 32-bit one.
            is64Bit = IntPtr.Size == 8;

            languages = new ObservableDictionary<string, Language>();
            eulaFiles = new ObservableDictionary<string, string>();
            volumesRequired = new ObservableRangeCollection<int>();

            installedProgramFiles = new InstalledFiles();
            installedDataFiles = new InstalledFiles();
            installedMediaFiles = new InstalledFiles();

            // Unlike the deserialization constructor, all six installed-file lists start as empty
            // lists here, so their getters never return null on a fresh session.
            installedProgramPatches = new InstalledFiles();
            installedDataPatches = new InstalledFiles();
            installedMediaPatches = new InstalledFiles();

            installData = new InstallerInfo();
            // Product naming is taken from the loaded configuration at construction time, so the
            // configuration must be available before `Current` is first touched.
            Manufacturer = Configuration.Values.Common.Manufacturer;
            ProductShortName = Configuration.Values.Common.Name;
            ProductLongName = Configuration.Values.Common.LongName;
        }
        #endregion Constructors

        /// <summary>
        /// Raised by the `SetupMode` setter with a null sender, after the flags are updated and
        /// before its final `SetAndNotify`.
        /// </summary>
        public event EventHandler OnSetupModeChanged;

        #region Properties

        public EActionMode ActionMode
        {
            get { return actionMode; }
        }

        /// <summary>
        /// Builds a new list on each access by appending program, data and media patches in that
        /// order, skipping null or empty sources. Adding to or removing from the returned list
        /// leaves the session's own lists unchanged.
        /// </summary>
        public InstalledFiles AllInstalledPatches
        {
            get
            {
                var ret = new InstalledFiles();
                if (installedProgramPatches != null && installedProgramPatches.Any())
                {
                    ret.AddRange(installedProgramPatches);
                }
                if (installedDataPatches != null && installedDataPatches.Any())
                {
                    ret.AddRange(installedDataPatches);
                }
                if (installedMediaPatches != null && installedMediaPatches.Any())
                {
                    ret.AddRange(installedMediaPatches);
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets/sets the list of allowed setup modes.
        /// </summary>
        public List<ESetupMode> AllowedSetupModes
        {
            get { return allowedSetupModes; }
            set { allowedSetupModes = value; }
        }

        /// <summary>
        /// Gets/sets the path to the application folder
        /// </summary>
        public string ApplicationFolder
        {
            get { return applicationFolder; }
            private set { applicationFolder = value; }
        }

        /// <summary>
        /// Gets/sets the installers BundleUpgradeCode
        /// </summary>
        public string BundleUpgradeCode
        {
            get { return bundleUpgradeCode; }
            private set { bundleUpgradeCode = value; }
        }

        /// <summary>
        /// ACHTUNG, zuweisung von Instanz schiebt Attribut Instanz wech - neu laden in Singleton-Klasse!!!
        /// </summary>
        public static Session Current
        {
            // Created on first access with the private constructor. After `LoadFromString`
            // replaces the instance, any reference taken earlier still points at the old object.
            get { return instance ?? (instance = new Session()); }
        }

        /// <summary>
        /// Returns a separate session that is not stored in `Current`. `InitializeServerMode` uses
        /// one as a scratch object to deserialize into.
        /// </summary>
        public static Session New()
        {
            return new Session();
        }

        /// <summary>
        /// Forwards the given name to `OnPropertyChanged`, defaulting to an empty string when no
        /// name is passed.
        /// </summary>
        public void RaisePropertyChanges(string propertyName = "")
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Gets a reference to the current page. Has no influence on (de)serialization
        /// </summary>
        [XmlIgnore]
        public PageBase CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// Gets/sets the drives letter
        /// </summary>
        public string DriveLetter
        {
            get { return driveLetter; }
            private set { driveLetter = value; }
        }

        public ObservableDictionary<string, string> EulaFiles
        {
            get { return eulaFiles; }
        }

        /// <summary>
        /// Gets/sets the path to the folder with license files
        /// </summary>
        public string EulaFolder
        {
            get { return eulaFolder; }
            private set { eulaFolder = value; }
        }

        /// <summary>
        /// Gets/sets if lizenz files are found
        /// </summary>
        public bool HasEulas
        {
            get { return hasEulas; }
            private set { hasEulas = value; }
        }

        /// <summary>
        /// Replaced wholesale by deserialization and `Overwrite`. The constructor starts it as an
        /// empty `InstallerInfo`.
        /// </summary>
        public InstallerInfo InstallData
        {
            get { return installData; }
            set { SetAndNotify(ref installData, value, () => InstallData); }
        }

        public InstalledFiles InstalledDataFiles
        {
            get { return installedDataFiles; }
            set { SetAndNotify(ref installedDataFiles, value, () => InstalledDataFiles); }
        }
        public InstalledFiles InstalledDataPatches
        {
            get { return installedDataPatches; }
            set { SetAndNotify(ref installedDataPatches, value, () => InstalledDataPatches); }
        }

        public InstalledFiles InstalledMediaFiles
        {
            get { return installedMediaFiles; }
            set { SetAndNotify(ref installedMediaFiles, value, () => InstalledMediaFiles); }
        }
        public InstalledFiles InstalledMediaPatches
        {
            get { return installedMediaPatches; }
            set { SetAndNotify(ref installedMediaPatches, value, () => InstalledMediaPatches); }
        }

        public InstalledFiles InstalledProgramFiles
        {
            get { return installedProgramFiles; }
            set { SetAndNotify(ref installedProgramFiles, value, () => InstalledProgramFiles); }
        }

        public InstalledFiles InstalledProgramPatches
        {
            get { return installedProgramPatches; }
            set { SetAndNotify(ref installedProgramPatches, value, () => InstalledProgramPatches); }
        }

        /// <summary>
        /// Gets/sets the path to the main copy
        /// </summary>
        public string InstallFolder
        {
            get { return installFolder; }
            set { SetAndNotify(ref installFolder, value, () => InstallFolder); }
        }

        /// <summary>
        /// Gets/sets the path to the data copy
        /// </summary>
        public string InstallFolderData
        {
            get { return installFolderData; }
            set { SetAndNotify(ref installFolderData, value, () => InstallFolderData); }
        }

        /// <summary>
        /// Gets/sets the orginal path to the data copy
        /// </summary>
        public string InstallFolderDataOriginal
        {
            get { return installFolderDataOriginal; }
            set { installFolderDataOriginal = value; }
        }

        /// <summary>
        /// Gets/sets the path to the media copy
        /// </summary>
        public string InstallFolderMedia
        {
            get { return installFolderMedia; }
            set { SetAndNotify(ref installFolderMedia, value, () => InstallFolderMedia); }
        }

        /// <summary>
        /// Gets/sets the original path to the media copy
        /// </summary>
        public string InstallFolderMediaOriginal
        {
            get { return installFolderMediaOriginal; }
            set { installFolderMediaOriginal = value; }
        }

        /// <summary>
        /// Gets/sets the path to the network installation
        /// </summary>
        public string InstallFolderNetworkServer
        {
            get { return installFolderNetworkServer; }
            set { SetAndNotify(ref installFolderNetworkServer, value, () => InstallFolderNetworkServer); }
        }

        /// <summary>
        /// Gets/sets the unc path to the network installation
        /// </summary>
        public string InstallFolderNetworkServerUnc
        {
            get { return installFolderNetworkServerUnc; }
            set { SetAndNotify(ref installFolderNetworkServerUnc, value, () => InstallFolderNetworkServerUnc); }
        }

        /// <summary>
        /// Gets/sets the original path to the network installation
        /// </summary>
        public string InstallFolderNetworkServerOriginal
        {
            get { return installFolderNetworkServerOriginal; }
            set { SetAndNotify(ref installFolderNetworkServerOriginal, value, () => InstallFolderNetworkServerOriginal); }
        }

        /// <summary>
        /// Gets/sets the original path to the main copy
        /// </summary>
        public string InstallFolderOriginal
        {
            get { return installFolderOriginal; }
            set { installFolderOriginal = value; }
        }

        public EInstallMode InstallMode
        {
            get { return installMode; }
            set { SetAndNotify(ref installMode, value, () => InstallMode); }
        }

        /// <summary>
        /// Assigning this does not update `RegUtils.Is64Bit`. Only `Initialize` copies the value
        /// across.
        /// </summary>
        public bool Is64Bit
        {
            get { return is64Bit; }
            set { is64Bit = value; }
        }

        public bool IsDebugMode
        {
            get { return isDebugMode; }
            set { SetAndNotify(ref isDebugMode, value, () => IsDebugMode); }
        }

        public bool? IsEulaAgreed
        {
            get { return isEulaAgreed; }
            set { SetAndNotify(ref isEulaAgreed, value, () => IsEulaAgreed); }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            set { SetAndNotify(ref isInitialized, value, () => IsInitialized); }
        }

        public bool IsInstall
        {
            get { return isInstall; }
        }

        public bool? IsInstallWithData
        {
            get { return isInstallWithData; }
            set
            {
                SetAndNotify(ref isInstallWithData, value, () => IsInstallWithData);
                // Raises a second notification so bindings on the derived Yes/No text refresh
                // along with the flag.
                OnPropertyChanged("IsInstallWithDataString");
            }
        }

        public string IsInstallWithDataString
        {
            get
            {
                // Null and false both map to `Strings.No`; only true maps to `Strings.Yes`.
                return IsInstallWithData.HasValue && IsInstallWithData.Value
                           ? Strings.Yes
                           : Strings.No;
            }
        }

        public bool? IsInstallWithMedia
        {
            get { return isInstallWithMedia; }
            set
            {
                SetAndNotify(ref isInstallWithMedia, value, () => IsInstallWithMedia);
                OnPropertyChanged("IsInstallWithMediaString");
            }
        }

        public string IsInstallWithMediaString
        {
            get
            {
                return IsInstallWithMedia.HasValue && IsInstallWithMedia.Value
                           ? Strings.Yes
                           : Strings.No;
            }
        }

        public bool? IsInstallWithProgram
        {
            get { return isInstallWithProgram; }
            set
            {
                SetAndNotify(ref isInstallWithProgram, value, () => IsInstallWithProgram);
                OnPropertyChanged("IsInstallWithProgramString");
            }
        }

        public string IsInstallWithProgramString
        {
            get
            {
                return IsInstallWithProgram.HasValue && IsInstallWithProgram.Value
                           ? Strings.Yes
                           : Strings.No;
            }
        }

        public bool IsNetworkClient
        {
            get { return isNetworkClient; }
        }

        public string TemporaryNetworkClientInstallFolder
        {
            get { return temporaryNetworkClientInstallFolder; }
        }

        public bool IsNetworkServer
        {
            get { return isNetworkServer; }
        }

        public bool IsRepair
        {
            get { return isRepair; }
        }

        public bool IsUninstall
        {
            get { return isUninstall; }
        }

        public bool IsUpdate
        {
            get { return isUpdate; }
        }

        public bool IsModify
        {
            get { return isModify; }
        }

        /// <summary>
        /// Gets/sets the path to the folder with string resource files
        /// </summary>
        public string LanguageFolder
        {
            get { return languageFolder; }
            private set { SetAndNotify(ref languageFolder, value, () => LanguageFolder); }
        }

        public ObservableDictionary<string, Language> Languages
        {
            get { return languages; }
        }

        /// <summary>
        /// Gets/sets the name of the manufacturer
        /// </summary>
        public string Manufacturer
        {
            get { return manufacturer; }
            set { SetAndNotify(ref manufacturer, value, () => Manufacturer); }
        }

        /// <summary>
        /// Gets/sets the path to the main copy Manufacturer part
        /// </summary>
        public string ManufacturerFolder
        {
            get { return manufacturerFolder; }
            set { SetAndNotify(ref manufacturerFolder, value, () => ManufacturerFolder); }
        }

        /// <summary>
        /// Gets/sets the original path to the main copy Manufacturer part
        /// </summary>
        public string ManufacturerFolderOriginal
        {
            get { return manufacturerFolderOriginal; }
            set { manufacturerFolderOriginal = value; }
        }

        /// <summary>
        /// Gets an observable list of "no data files found entry"
        /// </summary>
        public InstalledFiles NoInstalledDataFiles
        {
            get
            {
                // Builds a fresh one-entry placeholder list on each access. The entry has an empty
                // path, the display text, the data category, `new Version()` (0.0) and 0.
                var ret = new InstalledFiles()
                              {
                                  new InstalledFile(
                                      string.Empty,
                                      "<No Data Files installed>",
                                      EInstallables.Data,
                                      new Version(),
                                      0)
                              };
                return ret;
            }
        }

        /// <summary>
        /// Gets an observable list of "no media files found entry"
        /// </summary>
        public InstalledFiles NoInstalledMediaFiles
        {
            get
            {
                var ret = new InstalledFiles()
                              {
                                  new InstalledFile(
                                      string.Empty,
                                      "<No Media Files installed>",
                                      EInstallables.Media,
                                      new Version(),
                                      0)
                              };
                return ret;
            }
        }

        /// <summary>
        /// Gets an observable list of "no patches found entry"
        /// </summary>
        public InstalledFiles NoInstalledPatches
        {
            get
            {
                var ret = new InstalledFiles()
                              {
                                  new InstalledFile(
                                      string.Empty,
                                      "<No Patches installed>",
                                      EInstallables.PatchProgram,
                                      new Version(),
                                      0)
                              };
                return ret;
            }
        }

        /// <summary>
        /// Gets an observable list of "no program files found entry"
        /// </summary>
        public InstalledFiles NoInstalledProgramFiles
        {
            get
            {
                var ret = new InstalledFiles()
                              {
                                  new InstalledFile(
                                      string.Empty,
                                      "<No Program Files installed>",
                                      EInstallables.Program,
                                      new Version(),
                                      0)
                              };
                return ret;
            }
        }

        /// <summary>
        /// Gets/sets the long name of the product
        /// </summary>
        public string ProductLongName
        {
            get { return productLongName; }
            set { SetAndNotify(ref productLongName, value, () => ProductLongName); }
        }

        /// <summary>
        /// Gets/sets the short name of the product
        /// </summary>
        public string ProductShortName
        {
            get { return productShortName; }
            set { SetAndNotify(ref productShortName, value, () => ProductShortName); }
        }

        public Language SelectedLanguage
        {
            get { return selectedLanguage; }
            set { SetAndNotify(ref selectedLanguage, value, () => SelectedLanguage); }
        }

        public ESetupMode SetupMode
        {
            get { return setupMode; }
            set
            {
                // The field is written first because the `switch` below reads `SetupMode` through
                // the getter.
                setupMode = value;

                // Six of the seven mode flags are cleared before the switch sets the ones for the
                // new mode. `isUpdate` is not touched here.
                isRepair = false;
                isModify = false;
                isUninstall = false;
                isInstall = false;
                isNetworkServer = false;
                isNetworkClient = false;
                switch (SetupMode)
                {
                    // `Unknown` sets no flags and leaves `SetupModeName` unchanged. `ActionMode`
                    // becomes `None`.
                    case ESetupMode.Unknown:
                        actionMode = EActionMode.None;
                        break;

                    // Example: after `SetupMode = PatchSingleUserOrClient`, `IsInstall` is true,
                    // the other five cleared flags are false, and `ActionMode` is `Install`.
                    case ESetupMode.PatchSingleUserOrClient:
                        SetupModeName = "Single-User / Client Patch";
                        isInstall = true;
                        actionMode = EActionMode.Install;
                        break;

                    // This mode sets both `isInstall` and `isNetworkClient`, with `ActionMode`
                    // `Install`.
                    case ESetupMode.PatchNetworkServer:
                        SetupModeName = "Network Server Patch";
                        isInstall = true;
                        isNetworkClient = true;
                        actionMode = EActionMode.Install;
                        break;

                    default:
                        // Any other mode throws after the field has already been assigned and the
                        // flags cleared, so the object keeps the rejected mode.
                        throw new ArgumentOutOfRangeException();
                }
                // Raise event to notify the main window to reload step dependent images etc.
                if (OnSetupModeChanged != null)
                    OnSetupModeChanged(null, EventArgs.Empty);
                // Called after the field already holds the value.
                SetAndNotify(ref setupMode, value, () => SetupMode);
            }
        }

        public string SetupModeName
        {
            get { return setupModeName; }
            private set { SetAndNotify(ref setupModeName, value, () => SetupModeName); }
        }

        /// <summary>
        /// Gets/sets the path to the source file folder
        /// </summary>
        public string SourceFolder
        {
            get { return sourceFolder; }
            private set { sourceFolder = value; }
        }

        /// <summary>
        /// Gets/sets the path to the temporary file folder
        /// </summary>
        public string TempFolder
        {
            get { return tempFolder; }
            private set { tempFolder = value; }
        }

        public ObservableRangeCollection<int> VolumesRequired
        {
            get { return volumesRequired; }
            private set { SetAndNotify(ref volumesRequired, value, () => VolumesRequired); }
        }

        private bool StartedFromArp
        {
            get { return startedFromArp; }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Replaces the singleton with a session decoded from the string. Handlers and references
        /// attached to the previous instance stay with the old object.
        /// </summary>
        public static void LoadFromString(string serializedEncodedString)
        {
            instance = serializedEncodedString.DeserializeFromEncodedString<Session>(true);
        }

        /// <summary>
        /// Returns true only on a first successful setup of an existing installation. It returns
        /// false on repeat calls, on the not-installed path, on every refusal (after calling
        /// `AppWindow.Exit`), and on any exception, which is logged.
        /// </summary>
        public bool Initialize(IMainWindowController appWindowController)
        {
            try
            {
                AppWindow = appWindowController;

                // Computed before the `IsInitialized` check, so even a repeated call refreshes the
                // folder of the running assembly.
                ApplicationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (IsInitialized)
                    return false;

                // Must run before any `RegUtils` call below so registry lookups use the session's
                // bitness.
                RegUtils.Is64Bit = is64Bit;

                var procName = Path.GetFileNameWithoutExtension(Configuration.Values.Common.Executable);
                // The process name is the configured executable's file name without its extension.
                // A match stops setup with a critical error.
                if (GeneralUtils.IsProcessRunning(procName))
                {
                    UserMessageBox.ShowCriticalError(
                        Strings.Error,
                        Strings.ExecutableProcessRunning);
                    AppWindow.Exit(1626);
                    return false;
                }

                // Look in the registry if we are installed.
                if (RegUtils.IsInstalled())
                {
                    // An existing installation puts the session into the single-user/client patch
                    // mode. That sets `ActionMode` to `Install` and raises `OnSetupModeChanged`.
                    SetupMode = ESetupMode.PatchSingleUserOrClient;
                    // Any positive value read from the registry means `Custom`; zero or negative
                    // means `Standard`.
                    InstallMode = RegUtils.GetInstallMode() > 0 ? EInstallMode.Custom : EInstallMode.Standard;

                    // Load from local directory
                    switch (InitializeLocalMode())
                    {
                        // A result of 0 matches no case, so control leaves the switch and reaches
                        // `IsInitialized = true`. Codes -1, 10 and 20 always exit.
                        case -1:
                            UserMessageBox.ShowWarning(
                                Strings.Error,
                                Strings.PatchNotPossible,
                                AppWindow);
                            AppWindow.Exit(1626);
                            return false;

                        case 10: // Product version mismatch
                            UserMessageBox.ShowWarning(
                                Strings.PatchNotPossible,
                                Strings.PatchNotCompatibleToAppVersion,
                                AppWindow);
                            AppWindow.Exit(1626);
                            return false;

                        case 20: // Higher patch already installed
                            UserMessageBox.ShowWarning(
                                Strings.PatchNotPossible,
                                Strings.HigherPatchInstalled,
                                AppWindow);
                            AppWindow.Exit(1626);
                            return false;

                        case 30: // Same patch already installed
                            if (!UserMessageBox.ShowQuestion(
                                Strings.SamePatchInstalled,
                                string.Format("{0}\r\n\r\n{1}", Strings.SamePatchInstalled, Strings.OverwriteSamePatch),
                                AppWindow))
                            {
                                AppWindow.Exit(1626);
                                return false;
                            }

                            // `InitializeLocalMode` returns 30 before doing its final snapshot and
                            // EULA steps, so they are repeated here once the user agrees to
                            // overwrite.
                            StoreOriginalValues();

                            HasEulas = EulaFiles.Any();
                            IsEulaAgreed = !HasEulas;
                            break;
                    }
                }
                else
                {
                    // Without an installation the session only loads EULA and language data, so
                    // messages can be localized. It then returns false without marking itself
                    // initialized.
                    SetupMode = ESetupMode.Unknown;

                    EulaFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Eulas");
                    LanguageFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Languages");
                    SelectedLanguage = new Language(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

                    // These calls go through `Current`, so they act on the singleton even if
                    // `Initialize` was called on another instance.
                    Current.InitializeEula();
                    Current.InitializeLocalization();

                    return false;
                }

                // Reached only for result 0, or result 30 with the user's consent.
                IsInitialized = true;
                OnPropertiesChanged();

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged and the method falls through to return false. No exit
                // is requested on this path.
                LogUtils.LogInfo(string.Format("{0}\r\n\r\n{1}", ex.Message, ex.StackTrace));
            }

            return false;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo oInfo, StreamingContext oContext)
        {
            // Writes every field except `currentPage`, `isDebugMode`, `startedFromArp`,
            // `manufacturerFolder` and `manufacturerFolderOriginal`. Auto-properties such as
            // `AppWindow` are not written either. Any key added here needs a matching read in the
            // protected constructor.
            oInfo.AddValue("is64Bit", is64Bit);
            oInfo.AddValue("allowedSetupModes", allowedSetupModes);
            oInfo.AddValue("applicationFolder", applicationFolder);
            oInfo.AddValue("driveLetter", driveLetter);
            oInfo.AddValue("eulaFiles", eulaFiles);
            oInfo.AddValue("eulaFolder", eulaFolder);
            oInfo.AddValue("hasEulas", hasEulas);
            oInfo.AddValue("installData", installData);
            oInfo.AddValue("installFolder", installFolder);
            oInfo.AddValue("installFolderData", installFolderData);
            oInfo.AddValue("installFolderMedia", installFolderMedia);
            oInfo.AddValue("installFolderOriginal", installFolderOriginal);
            oInfo.AddValue("installFolderDataOriginal", installFolderDataOriginal);
            oInfo.AddValue("installFolderMediaOriginal", installFolderMediaOriginal);
            oInfo.AddValue("installedProgramFiles", installedProgramFiles);
            oInfo.AddValue("installedDataFiles", installedDataFiles);
            oInfo.AddValue("installedMediaFiles", installedMediaFiles);
            oInfo.AddValue("installedProgramPatches", installedProgramPatches);
            oInfo.AddValue("installedDataPatches", installedDataPatches);
            oInfo.AddValue("installedMediaPatches", installedMediaPatches);
            oInfo.AddValue("isEulaAgreed", isEulaAgreed);
            oInfo.AddValue("isInitialized", isInitialized);
            oInfo.AddValue("isInstallWithData", isInstallWithData);
            oInfo.AddValue("isInstallWithMedia", isInstallWithMedia);
            oInfo.AddValue("isInstallWithProgram", isInstallWithProgram);
            oInfo.AddValue("languageFolder", languageFolder);
            oInfo.AddValue("languages", languages);
            oInfo.AddValue("selectedLanguage", selectedLanguage);
            oInfo.AddValue("setupModeName", setupModeName);
            oInfo.AddValue("volumesRequired", volumesRequired);
            oInfo.AddValue("manufacturer", manufacturer);
            oInfo.AddValue("productShortName", productShortName);
            oInfo.AddValue("productLongName", productLongName);
            oInfo.AddValue("bundleUpgradeCode", bundleUpgradeCode);
            oInfo.AddValue("sourceFolder", sourceFolder);
            oInfo.AddValue("isRepair", isRepair);
            oInfo.AddValue("isModify", isModify);
            oInfo.AddValue("isUninstall", isUninstall);
            oInfo.AddValue("isInstall", isInstall);
            oInfo.AddValue("isNetworkServer", isNetworkServer);
            oInfo.AddValue("isNetworkClient", isNetworkClient);
            oInfo.AddValue("isUpdate", isUpdate);
            oInfo.AddValue("tempFolder", tempFolder);
            oInfo.AddValue("setupMode", setupMode);
            oInfo.AddValue("installMode", installMode);
            oInfo.AddValue("actionMode", actionMode);
            oInfo.AddValue("installFolderNetworkServer", installFolderNetworkServer);
            oInfo.AddValue("installFolderNetworkServerOriginal", installFolderNetworkServerOriginal);
            oInfo.AddValue("temporaryNetworkClientInstallFolder", temporaryNetworkClientInstallFolder);
            oInfo.AddValue("installFolderNetworkServerUnc", installFolderNetworkServerUnc);
            oInfo.AddValue("removeUserSettingsUponUninstall", removeUserSettingsUponUninstall);
            oInfo.AddValue("uninstallerLocation", uninstallerLocation);
            oInfo.AddValue("pricingCountriesFolder", pricingCountriesFolder);
            oInfo.AddValue("networkSource", networkSource);
            oInfo.AddValue("launchFolder", launchFolder);
        }

        #endregion Public Methods

        #region Methods

        /// <summary>
        /// A plain field-backed property with no change notification. `InitializeServerMode` uses
        /// it as the second place to look for configuration.
        /// </summary>
        public string LaunchFolder
        {
            get
            {
                return launchFolder;
            }

            set
            {
                launchFolder = value;
            }
        }

        /// <summary>
        /// If the folder is missing, it returns early and leaves `EulaFiles` exactly as it was.
        /// Otherwise the dictionary is rebuilt from the `*.eula` files found there.
        /// </summary>
        private void InitializeEula()
        {
            //check if EULA directory exists
            if (!Directory.Exists(EulaFolder))
                return;

            EulaFiles.Clear();

            //List all Eula files in dir
            foreach (var eulaFile in Directory.GetFiles(EulaFolder, "*.eula"))
            {
                var fileName = Path.GetFileNameWithoutExtension(eulaFile);
                if (fileName != null)
                {
                    // Keys are lower-cased file names without extension, so "EN.eula" is stored
                    // under "en" with its full path as the value.
                    var fileNameLowerCase = fileName.ToLower();
                    EulaFiles.Add(fileNameLowerCase, eulaFile);
                }
            }
        }

        /// <summary>
        /// Loads local settings and compares the installed product with this setup. It returns -1
        /// when settings cannot be loaded or on any exception, 10 when the versions differ, 20 when
        /// a higher patch is installed, 30 when the same patch is installed, and 0 when patching
        /// can proceed.
        /// </summary>
        private int InitializeLocalMode()
        {
            try
            {
                AllowedSetupModes = new List<ESetupMode>();

                // This check uses `Current`'s flag, which is set only by deserialization or
                // `Overwrite`, not by the patch mode set just before.
                if (Current.IsNetworkClient)
                {
                    Current.NetworkSource = ApplicationFolder;
                }

                EulaFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Eulas");
                LanguageFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Languages");
                SelectedLanguage = new Language(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

                PricingCountriesFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Countries");

                // Example: an `ApplicationFolder` of "C:\Apps\Setup" gives root "C:\" and drive
                // letter "C". A UNC folder's root contains no colon, so `DriveLetter` becomes
                // empty.
                var rootPath = ApplicationFolder != null ? Path.GetPathRoot(new FileInfo(ApplicationFolder).FullName) : string.Empty;
                DriveLetter = !string.IsNullOrEmpty(rootPath) && rootPath.IndexOf(':') >= 0 ? rootPath.Substring(0, rootPath.IndexOf(':')) : string.Empty;

                // Validate settings.ini file
                if (!ValidateSettingsFile() && !IsNetworkClient)
                {
                    // Fails only when "settings.ini" is missing beside the executable and no
                    // installation is registered, and the session is not a network client.
                    UserMessageBox.ShowCriticalError(
                        Current.ProductLongName,
                        string.Format("Could not load {0}!", "settings.ini"));
                    return -1;
                }

                // Localization is loaded before the version checks, so the warnings `Initialize`
                // shows for codes 10, 20 and 30 use the selected language.
                InitializeLocalization();
                InitializeEula();

                // If found get the InstallFolder path from the registry
                InstallFolder = RegUtils.GetInstallFolder();
                // Folder paths and component flags are read from the registry before the checks,
                // so they are set even when a nonzero code is returned.
                InstallFolderData = RegUtils.GetInstallFolderData();
                InstallFolderMedia = RegUtils.GetInstallFolderMedia();

                IsInstallWithProgram = RegUtils.IsProgramInstalled();
                IsInstallWithData = RegUtils.IsDataInstalled();
                IsInstallWithMedia = RegUtils.IsMediaInstalled();

                // The installed version must equal the setup's configured version exactly. Only
                // then are patch numbers compared.
                var appVersion = RegUtils.GetVersion();
                var setupVersion = Configuration.Values.Common.Version;
                var appPatchNr = RegUtils.GetPatchNumber();
                var setupPatchNr = Configuration.Values.Common.PatchNumber;

                // Check if patchable
                if (appVersion.CompareTo(setupVersion) != 0)
                {
                    return 10;
                }

                // Warn user if patch already installed. Question is shown in parent function
                if (setupPatchNr < appPatchNr)
                {
                    // Example: setup patch 3 against installed patch 5 returns 20; 5 against 5
                    // returns 30; 6 against 5 continues.
                    return 20; // Higher patch already installed
                }

                if (setupPatchNr == appPatchNr)
                {
                    return 30; // Same patch already installed
                }

                // Snapshots the folders read from the registry as their original values.
                StoreOriginalValues();

                HasEulas = EulaFiles.Any();
                // With no EULA files found, agreement is recorded as already given.
                IsEulaAgreed = !HasEulas;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// A plain field-backed property with no change notification. It is serialized and copied
        /// by `Overwrite`.
        /// </summary>
        public bool RemoveUserSettingsUponUninstall
        {
            get
            {
                return removeUserSettingsUponUninstall;
            }

            set
            {
                removeUserSettingsUponUninstall = value;
            }
        }

        /// <summary>
        /// Rebuilds `Languages` from the `*.lang` files and then resolves `SelectedLanguage`
        /// against it. If the folder is missing, it returns before touching `Languages`,
        /// `SelectedLanguage` or `Strings`. The debug message boxes appear only when `IsDebugMode`
        /// is set.
        /// </summary>
        private void InitializeLocalization()
        {
            if (IsDebugMode)
            {
                UserMessageBox.ShowInfo("debug", "InitializeLocalization", AppWindow);
            }

            if (!Directory.Exists(LanguageFolder))
                return;

            Languages.Clear();

            if (IsDebugMode)
            {
                UserMessageBox.ShowInfo("debug", $"InitializeLocalization::LanguageFolder {LanguageFolder}", AppWindow);
            }

            // Each file is parsed as INI data. Its global "LanguageCode" value, lower-cased,
            // becomes both the dictionary key and the code of the new `Language`.
            var languageFiles = Directory.GetFiles(LanguageFolder, "*.lang");
            var parser = new FileIniDataParser();

            foreach (var languageFile in languageFiles)
            {
                if (IsDebugMode)
                {
                    UserMessageBox.ShowInfo("debug", $"InitializeLocalization::languageFile {languageFile}");
                }

                var data = parser.ReadFile(languageFile);

                Languages.Add(data.Global["LanguageCode"].ToLower(), new Language(data.Global["LanguageCode"].ToLower()));
            }

            if (SelectedLanguage != null)
            {
                if (IsDebugMode)
                {
                    UserMessageBox.ShowInfo("debug", $"InitializeLocalization::SelectedLanguage {SelectedLanguage.Title}({SelectedLanguage.Culture.EnglishName})) ({SelectedLanguage.TwoLetterIsoCode})");

                }

                // The selected language is swapped for the matching instance in `Languages`.
                // Example: with UI culture "de" and only en.lang and fr.lang present, no code
                // matches and the "en" entry is chosen. If "en" is absent too, the default pair's
                // null value is selected and passed to `Strings.SetLanguage`.
                SelectedLanguage = Languages.Values.FirstOrDefault(p => p.TwoLetterIsoCode == SelectedLanguage.TwoLetterIsoCode) ?? Languages.FirstOrDefault(p => p.Key == "en").Value;
                Strings.SetLanguage(SelectedLanguage);
            }
            else
            {
                // With no prior selection, the "en" entry is chosen, or null if no "en" file was
                // loaded.
                SelectedLanguage = Languages.FirstOrDefault(p => p.Key == "en").Value;
                Strings.SetLanguage(Languages.FirstOrDefault(p => p.Key == "en").Value);
            }
        }

        /// <summary>
        /// Restores a session from the encoded "install.registry" file in `ApplicationFolder`, then
        /// reloads languages and EULAs and acquires a configuration. It returns false if the file
        /// is missing or on any exception, and true otherwise.
        /// </summary>
        private bool InitializeServerMode()
        {
            try
            {
                //If we started in baseline patch mode, read baseline installation information from "install.registry" in the program folder
                var filePathAndName = Path.Combine(ApplicationFolder, "install.registry");
                if (!File.Exists(filePathAndName))
                    return false;

                var serializedEncodedString = File.ReadAllText(filePathAndName);

                // Load Session from string
                var sessionFromIni = New();
                // Deserializing into a scratch session and then calling `Overwrite` moves the
                // stored fields into this instance, including `applicationFolder`. The folder
                // paths built below therefore use the restored `ApplicationFolder`.
                sessionFromIni.LoadServerInstallRegistryFromString(serializedEncodedString);

                // Update/Overwrite members
                Overwrite(sessionFromIni);

                // Override the Eula-folder with the current location. Eula-folder includes language specific info (en.eula etc...)
                EulaFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Eulas");
                LanguageFolder = Path.Combine(ApplicationFolder ?? string.Empty, "Languages");

                //Track selected language (de etc...) and restore after initialization
                string selLangCode = null;
                if (SelectedLanguage != null)
                {
                    selLangCode = SelectedLanguage.TwoLetterIsoCode;
                    // Clearing the selection makes `InitializeLocalization` take its null branch
                    // and set the strings to English. The saved code is then reapplied below.
                    SelectedLanguage = null;
                }

                InitializeLocalization();

                if (!string.IsNullOrEmpty(selLangCode))
                {
                    // Reselects by the saved code without calling `Strings.SetLanguage`. If no
                    // loaded language has that code, `SelectedLanguage` becomes null.
                    SelectedLanguage = Languages.Values.FirstOrDefault(p => p.TwoLetterIsoCode == selLangCode);
                }

                InitializeEula();
                HasEulas = EulaFiles.Any();
                // Set to true whether or not any EULA files were found.
                IsEulaAgreed = true;

                StoreOriginalValues();

                Configuration config = null;
                // Network clients take configuration from the server install registry. Otherwise
                // `ApplicationFolder` is tried first and `LaunchFolder` is used only when that
                // returns null.
                if (Current.IsNetworkClient)
                {
                    config = Configuration.AcquireFromServerInstallRegistry(ApplicationFolder);
                }
                else
                {
                    config = Configuration.AcquireFromCustomFolder(ApplicationFolder);
                    if (config == null)
                    {
                        config = Configuration.AcquireFromCustomFolder(Current.LaunchFolder);
                    }
                }

                if (config != null)
                {
                    var appVersion = RegUtils.GetVersion();
                    var configVersion = config.Common.Version;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets/sets if the application should be restarted after the installer has ended
        /// </summary>
        public bool RunExecutableAfterShutdown { get; set; }

        /// <summary>
        /// Gets/sets if the system should be restarted after the installer has ended
        /// </summary>
        public bool RestartSystemAfterShutdown { get; set; }

        /// <summary>
        /// Decodes the raw text into an INI string and parses it. Both values come from the
        /// "InstallSession" section: "Configuration" goes to the global `Configuration` first, then
        /// "Session" is decoded and copied into this instance. A missing section or key throws to
        /// the caller.
        /// </summary>
        private void LoadServerInstallRegistryFromString(string rawString)
        {
            using (Stream stream = GeneralUtils.GenerateStreamFromString(rawString.DeserializeFromEncodedString<string>(true)))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    StreamIniDataParser parser = new StreamIniDataParser();
                    var inidata = parser.ReadData(reader);

                    Configuration.LoadFromString(inidata["InstallSession"]["Configuration"]);
                    OverwriteFromString(inidata["InstallSession"]["Session"]);
                }
            }
        }

        /// <summary>
        /// Decodes a separate session from the string and copies its fields into this one. The
        /// decoded object itself is then discarded.
        /// </summary>
        private void OverwriteFromString(string rawString)
        {
            Session session = rawString.DeserializeFromEncodedString<Session>(true);
            Overwrite(session);
        }

        /// <summary>
        /// Like `OverwriteFromString`, but the source session comes from `RegUtils.GetSession()`.
        /// </summary>
        private void OverwriteFromRegistry()
        {
            Session session = RegUtils.GetSession();
            Overwrite(session);
        }

        /// <summary>
        /// Copies fields directly, bypassing setters, so no change notifications are raised.
        /// Collections and other objects are shared by reference with the source afterwards.
        /// `setupMode`, `installMode`, `actionMode`, `isRepair`, `isModify`, `isUninstall`,
        /// `isInstall`, `isUpdate`, `launchFolder`, `manufacturerFolder`,
        /// `manufacturerFolderOriginal`, `isDebugMode`, `startedFromArp` and `currentPage` keep
        /// their current values.
        /// </summary>
        private void Overwrite(Session session)
        {
            is64Bit = session.is64Bit;
            allowedSetupModes = session.allowedSetupModes;
            applicationFolder = session.applicationFolder;
            driveLetter = session.driveLetter;
            eulaFiles = session.eulaFiles;
            eulaFolder = session.eulaFolder;
            hasEulas = session.hasEulas;
            installData = session.installData;
            installFolder = session.installFolder;
            installFolderData = session.installFolderData;
            installFolderMedia = session.installFolderMedia;
            installFolderOriginal = session.installFolderOriginal;
            installFolderDataOriginal = session.installFolderDataOriginal;
            installFolderMediaOriginal = session.installFolderMediaOriginal;
            installedProgramFiles = session.installedProgramFiles;
            installedDataFiles = session.installedDataFiles;
            installedMediaFiles = session.installedMediaFiles;
            installedProgramPatches = session.installedProgramPatches;
            installedDataPatches = session.installedDataPatches;
            installedMediaPatches = session.installedMediaPatches;

            isEulaAgreed = session.isEulaAgreed;
            isInitialized = session.isInitialized;
            isInstallWithData = session.isInstallWithData;
            isInstallWithMedia = session.isInstallWithMedia;
            isInstallWithProgram = session.isInstallWithProgram;
            isNetworkClient = session.isNetworkClient;
            isNetworkServer = session.isNetworkServer;
            languageFolder = session.languageFolder;
            languages = session.languages;
            selectedLanguage = session.selectedLanguage;
            setupModeName = session.setupModeName;
            volumesRequired = session.volumesRequired;
            manufacturer = session.manufacturer;
            productShortName = session.productShortName;
            productLongName = session.productLongName;
            bundleUpgradeCode = session.bundleUpgradeCode;
            sourceFolder = session.sourceFolder;
            tempFolder = session.tempFolder;
            installFolderNetworkServer = session.installFolderNetworkServer;
            installFolderNetworkServerOriginal = session.installFolderNetworkServerOriginal;
            temporaryNetworkClientInstallFolder = session.temporaryNetworkClientInstallFolder;
            installFolderNetworkServerUnc = session.installFolderNetworkServerUnc;
            removeUserSettingsUponUninstall = session.removeUserSettingsUponUninstall;
            uninstallerLocation = session.uninstallerLocation;
            pricingCountriesFolder = session.pricingCountriesFolder;
            networkSource = session.networkSource;
        }

        /// <summary>
        /// Rebuilds a cache folder named after `BundleUpgradeCode` under the common application
        /// data folder. It copies the countries, language and EULA files into it, plus the
        /// installer launcher, which it marks hidden. It returns false on any exception, which can
        /// leave a partly built cache.
        /// </summary>
        private bool PreparePackageCache()
        {
            try
            {
                if (IsDebugMode)
                {
                    UserMessageBox.ShowInfo("debug", "PreparePackageCache", AppWindow);
                }

                // Temporary cache folder in the common application data folder
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Example: with code "X", the cache is `<CommonApplicationData>\X`, so every run
                // with the same code reuses one location.
                TempFolder = PathUtils.Combine(localAppDataPath, BundleUpgradeCode);
                if (IsDebugMode)
                {
                    UserMessageBox.ShowInfo("debug", $"TempFolder = {TempFolder}", AppWindow);
                }
                // Src folders
                var dirPricingCountries = new DirectoryInfo(Current.PricingCountriesFolder);
                var dirLanguageFiles = new DirectoryInfo(Current.LanguageFolder);
                var dirEulaFiles = new DirectoryInfo(Current.EulaFolder);
                // Dst folders
                var tempFolderDirInfo = new DirectoryInfo(TempFolder);
                if (tempFolderDirInfo.Exists)
                {
                    try
                    {
                        // Recursive delete is tried first. If it throws, the fallback removes
                        // whatever it can, one file and then one directory at a time, ignoring
                        // each failure, so files in use may remain.
                        tempFolderDirInfo.Delete(true);
                    }
                    catch (Exception)
                    {
                        // Delete files within use
                        foreach (var f in tempFolderDirInfo.GetFiles("*.*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                f.Delete();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Delete empty directories
                        foreach (var d in tempFolderDirInfo.GetDirectories("*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                if (d.Exists)
                                {
                                    d.Delete(true);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // The new folder gets its access rule only when it is created here. If the old
                // folder survived the cleanup, only the subfolders below get the rule.
                if (!tempFolderDirInfo.Exists)
                {
                    tempFolderDirInfo.Create();
                    PathUtils.SetDirectoryAccessRule(tempFolder, true);
                }
                // Create subfolders and adjust permissions
                var dirCountriesDst = tempFolderDirInfo.CreateSubdirectory(dirPricingCountries.Name);
                var dirLanguageDst = tempFolderDirInfo.CreateSubdirectory(dirLanguageFiles.Name);
                var dirEulaDst = tempFolderDirInfo.CreateSubdirectory(dirEulaFiles.Name);
                // Each subfolder is named after its source folder, for example "Languages", and
                // `CreateSubdirectory` also succeeds when it already exists.
                PathUtils.SetDirectoryAccessRule(dirCountriesDst.FullName, true);
                PathUtils.SetDirectoryAccessRule(dirLanguageDst.FullName, true);
                PathUtils.SetDirectoryAccessRule(dirEulaDst.FullName, true);

                // Copy files
                foreach (var fi in dirPricingCountries.GetFiles("*.*", SearchOption.AllDirectories))
                {
                    // Files are found recursively but copied by name alone, so nested files land
                    // flat in the subfolder. A later file with the same name overwrites an earlier
                    // one. The read-only flag is cleared on each copy.
                    var dstFilePathAndName = Path.Combine(dirCountriesDst.FullName, fi.Name);
                    fi.CopyTo(dstFilePathAndName, true);
                    FileUtils.SetReadOnlyAttribute(dstFilePathAndName, false);
                }

                foreach (var fi in dirLanguageFiles.GetFiles("*.*", SearchOption.AllDirectories))
                {
                    var dstFilePathAndName = Path.Combine(dirLanguageDst.FullName, fi.Name);
                    fi.CopyTo(dstFilePathAndName, true);
                    FileUtils.SetReadOnlyAttribute(dstFilePathAndName, false);
                }

                foreach (var fi in dirEulaFiles.GetFiles("*.*", SearchOption.AllDirectories))
                {
                    var dstFilePathAndName = Path.Combine(dirEulaDst.FullName, fi.Name);
                    fi.CopyTo(dstFilePathAndName, true);
                    FileUtils.SetReadOnlyAttribute(dstFilePathAndName, false);
                }

                // Copy the installer launcher
                var srcLauncherPath = PathUtils.Combine(Current.ApplicationFolder, Library.Constants.EFile.InstallerLauncher);
                var dstLauncherPath = PathUtils.Combine(tempFolderDirInfo.FullName, Library.Constants.EFile.InstallerLauncher);
                // The launcher is copied into the cache root, overwriting any old copy, then made
                // writable and hidden.
                File.Copy(srcLauncherPath, dstLauncherPath, true);
                FileUtils.SetReadOnlyAttribute(dstLauncherPath, false);
                FileUtils.SetHideAttribute(dstLauncherPath, true);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the current install, data, media, network server and manufacturer folders into
        /// their `...Original` counterparts. Only `InstallFolderNetworkServerOriginal` raises a
        /// change notification.
        /// </summary>
        private void StoreOriginalValues()
        {
            InstallFolderOriginal = InstallFolder;
            InstallFolderDataOriginal = InstallFolderData;
            InstallFolderMediaOriginal = InstallFolderMedia;
            InstallFolderNetworkServerOriginal = InstallFolderNetworkServer;
            ManufacturerFolderOriginal = ManufacturerFolder;
        }

        /// <summary>
        /// A null `ApplicationFolder` makes `Path.Combine` throw. Inside `InitializeLocalMode` that
        /// is caught and reported as -1.
        /// </summary>
        private bool ValidateSettingsFile()
        {
            return File.Exists(Path.Combine(Current.ApplicationFolder, "settings.ini")) || RegUtils.IsInstalled();
        }

        /// <summary>
        /// Set by `InitializeLocalMode` to `ApplicationFolder` when the current session is a
        /// network client. It is serialized and copied by `Overwrite`.
        /// </summary>
        public string NetworkSource
        {
            get { return networkSource; }
            set { SetAndNotify(ref networkSource, value, () => NetworkSource); }
        }

        #endregion Methods
    }
}
