/*
 * Holds the patcher's settings, read from an INI file into two nested groups: product details in
 * ConfigurationCommon and disk-space needs in ConfigurationRequiredSpace. A shared static instance
 * is built lazily by Values, and the Load* methods replace it with whatever the matching Acquire*
 * method returns, which may be null. Each Acquire* method builds a Configuration without loading,
 * runs Load on one folder, and returns it only when INI data was read. The server variant instead
 * decodes an install.registry file and rebuilds the object from a serialized value inside it. Only
 * the two groups take part in serialization.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using IniParser;
using IniParser.Model;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup {
    /// <summary>
    /// Custom serialization writes only the two groups, so IniData and IniParser are not carried
    /// into a deserialized copy.
    /// </summary>
    [Serializable]
    public class Configuration : ISerializable {
        /// <summary>
        /// Shared instance behind Values, replaced by every Load* method; when a Load* method sets
        /// it to null, the next read of Values builds and loads a fresh one.
        /// </summary>
        private static Configuration instance;

        private ConfigurationCommon common;

        private ConfigurationRequiredSpace requiredSpace;

        /// <summary>
        /// Deserialization constructor; it restores only the two groups, and IniParser stays unset
        /// because only the other constructor assigns it.
        /// </summary>
        public Configuration(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            this.common = info.GetValue("common", typeof(ConfigurationCommon)) as ConfigurationCommon;
            this.requiredSpace = info.GetValue("requiredSpace", typeof(ConfigurationRequiredSpace)) as ConfigurationRequiredSpace;
        }

        /// <summary>
        /// With load false the groups are filled from defaults at once, so callers that run Load on
        /// a folder without a settings file still get non-null groups.
        /// </summary>
        internal Configuration(bool load = true) {
            this.IniParser = new FileIniDataParser();

            if (load) {
                this.Load();
            }
            else {
                this.common = new ConfigurationCommon(this);
                this.requiredSpace = new ConfigurationRequiredSpace(this);
            }
        }

        public ConfigurationCommon Common {
            get { return this.common; }
        }

        public ConfigurationRequiredSpace RequiredSpace {
            get { return this.requiredSpace; }
        }

        /// <summary>
        /// Lazily creates the shared instance through the loading constructor, which reads
        /// settings.ini from the application folder or falls back to RegUtils.
        /// </summary>
        public static Configuration Values {
            get { return instance ?? (instance = new Configuration()); }
        }

        private IniData IniData {
            get;
            set;
        }

        private FileIniDataParser IniParser {
            get;
        }

        /// <summary>
        /// Returns null when a non-empty folder is missing; an empty folder is accepted and makes
        /// Load look in the application folder instead.
        /// </summary>
        public static Configuration AcquireFromCustomFolder(string customFolder, string customFileName = null) {
            if (!string.IsNullOrEmpty(customFolder) && !Directory.Exists(customFolder)) {
                return null;
            }

            var configuration = new Configuration(false);
            // Load with an empty path takes the application-folder branch, so the custom file name
            // is looked up there too.
            configuration.Load(customFolder, string.IsNullOrEmpty(customFileName) ? "settings.ini" : customFileName);

            // IniData stays null when no file was found, so a default-only configuration is never
            // returned.
            if (configuration.IniData != null) {
                return configuration;
            }

            return null;
        }

        public static Configuration AcquireFromExecutingFolder() {
            // Location of the running assembly; GetDirectoryName can return null for a root or
            // empty path, which the next check handles.
            var executingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingFolder == null || !Directory.Exists(executingFolder)) {
                return null;
            }

            var configuration = new Configuration(false);
            configuration.Load(executingFolder);

            if (configuration.IniData != null) {
                return configuration;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the executing-folder variant, but the folder comes from the session's
        /// LaunchFolder.
        /// </summary>
        public static Configuration AcquireFromLaunchFolder(Session session) {
            var launchFolder = session.LaunchFolder;
            if ((launchFolder == null) || !Directory.Exists(launchFolder)) {
                return null;
            }

            var configuration = new Configuration(false);
            configuration.Load(launchFolder);

            if (configuration.IniData != null) {
                return configuration;
            }

            return null;
        }

        /// <summary>
        /// Unlike the other Acquire* methods, this one does not read settings.ini, and exceptions
        /// from reading, decoding or parsing are not caught here.
        /// </summary>
        public static Configuration AcquireFromServerInstallRegistry(string serverInstallFolder) {
            if ((serverInstallFolder == null) || !Directory.Exists(serverInstallFolder)) {
                return null;
            }

            // The whole install.registry text is decoded into a string holding INI text, which is
            // wrapped in a stream so StreamIniDataParser can read it.
            using (var stream = GeneralUtils.GenerateStreamFromString(File.ReadAllText(Path.Combine(serverInstallFolder, "install.registry")).DeserializeFromEncodedString<string>(true))) {
                using (var reader = new StreamReader(stream)) {
                    var parser = new StreamIniDataParser();
                    // The Configuration key of the InstallSession section holds another encoded
                    // value, decoded into a full Configuration through the serialization
                    // constructor.
                    return parser.ReadData(reader)["InstallSession"]["Configuration"].DeserializeFromEncodedString<Configuration>(true);
                }
            }
        }

        public static void LoadFromCustomFolder(string customFolder, string customFileName = null) {
            instance = AcquireFromCustomFolder(customFolder, customFileName);
        }

        public static void LoadFromExecutingFolder() {
            instance = AcquireFromExecutingFolder();
        }

        public static void LoadFromLaunchFolder(Session session) {
            instance = AcquireFromLaunchFolder(session);
        }

        public static void LoadFromServerRegistry(string serverInstallFolder) {
            instance = AcquireFromServerInstallRegistry(serverInstallFolder);
        }

        /// <summary>
        /// Decodes a string produced from a serialized Configuration and makes it the shared
        /// instance.
        /// </summary>
        public static void LoadFromString(string serializedEncodedString) {
            instance = serializedEncodedString.DeserializeFromEncodedString<Configuration>(true);
        }

        /// <summary>
        /// Writes the two groups under the same keys the serialization constructor reads back.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo oInfo, StreamingContext oContext) {
            oInfo.AddValue("common", this.common);
            oInfo.AddValue("requiredSpace", this.requiredSpace);
        }

        /// <summary>
        /// Checks only the application folder, matching the first branch of Load.
        /// </summary>
        private bool Exists(string customFile = null) {
            return File.Exists(Path.Combine(Session.Current.ApplicationFolder, string.IsNullOrEmpty(customFile) ? "settings.ini" : customFile));
        }

        /// <summary>
        /// Without a path it tries the application folder and then RegUtils; with a path it reads
        /// only that folder. A missing file leaves IniData null and keeps whatever groups the
        /// constructor set.
        /// </summary>
        private void Load(string customPath = null, string customFile = null) {
            if (string.IsNullOrEmpty(customPath)) {
                if (this.Exists(customFile)) {
                    this.IniData = this.IniParser.ReadFile(Path.Combine(Session.Current.ApplicationFolder, string.IsNullOrEmpty(customFile) ? "settings.ini" : customFile));
                    this.common = new ConfigurationCommon(this);
                    this.requiredSpace = new ConfigurationRequiredSpace(this);
                }
                else {
                    // Fallback when no settings file exists: the groups and IniData are taken from
                    // the configuration RegUtils returns. If it returns null, the groups stay
                    // unset, which leaves them null when called from the loading constructor.
                    var configuration = RegUtils.GetConfiguration();
                    if (configuration != null) {
                        this.IniData = configuration.IniData;
                        this.common = configuration.common;
                        this.requiredSpace = configuration.requiredSpace;
                    }
                }
            }
            else {
                // Example: customPath "D:\\setup" with no file name gives
                // "D:\\setup\\settings.ini".
                var iniFile = Path.Combine(customPath, string.IsNullOrEmpty(customFile) ? "settings.ini" : customFile);
                if (File.Exists(iniFile)) {
                    this.IniData = this.IniParser.ReadFile(iniFile);
                    this.common = new ConfigurationCommon(this);
                    this.requiredSpace = new ConfigurationRequiredSpace(this);
                }
            }
        }

        /// <summary>
        /// Product details, each with a fallback used when its INI key is empty or absent.
        /// </summary>
        [Serializable]
        public class ConfigurationCommon : ISerializable {
            private string executable;

            private string id;

            private string productId;

            private string manufacturer;

            private string name;

            private string longName;

            private string title;

            private Version version;

            private string versionName;

            private int patchNumber;

            /// <summary>
            /// Reads the fields back by the keys written in GetObjectData; version is rebuilt from
            /// its text form.
            /// </summary>
            public ConfigurationCommon(SerializationInfo info, StreamingContext context) {
                if (info == null) {
                    throw new ArgumentNullException("info");
                }

                this.title = info.GetString("title");
                this.manufacturer = info.GetString("manufacturer");
                this.name = info.GetString("name");
                this.longName = info.GetString("longName");

                this.version = new Version(info.GetString("version"));
                this.versionName = info.GetString("versionName");
                this.id = info.GetString("id");
                this.productId = info.GetString("productId");
                this.executable = info.GetString("executable");
                this.patchNumber = info.GetInt32("patchNumber");
            }

            /// <summary>
            /// When configuration or its IniData is null, the null-conditional chain yields null
            /// for every key, so all fields take their defaults.
            /// </summary>
            public ConfigurationCommon(Configuration configuration) {
                // patch settings
                var titleValue = configuration?.IniData?["Common"]["Title"];
                var nameValue = configuration?.IniData?["Common"]["Name"];
                var longNameValue = configuration?.IniData?["Common"]["LongName"];
                var manufacturerValue = configuration?.IniData?["Common"]["Manufacturer"];
                var versionValue = configuration?.IniData?["Common"]["Version"];
                var versionNameValue = configuration?.IniData?["Common"]["VersionName"];
                var idValue = configuration?.IniData?["Common"]["Id"];
                var productIdValue = configuration?.IniData?["Common"]["ProductId"];
                var executableValue = configuration?.IniData?["Common"]["Executable"];
                var patchNumberValue = configuration?.IniData?["Common"]["PatchNumber"];

                this.title = string.IsNullOrEmpty(titleValue) ? "ZenvaNex DVD Setup" : titleValue;
                this.manufacturer = string.IsNullOrEmpty(manufacturerValue) ? "Example Vendor Ltd" : manufacturerValue;
                this.name = string.IsNullOrEmpty(nameValue) ? "Catalogue" : nameValue;
                this.longName = string.IsNullOrEmpty(longNameValue) ? "ZenvaNex Catalogue" : longNameValue;
                this.version = string.IsNullOrEmpty(versionValue) ? new Version(1, 0, 0, 0): new Version(versionValue);
                this.versionName = string.IsNullOrEmpty(versionNameValue) ? string.Empty : versionNameValue;
                this.id = string.IsNullOrEmpty(idValue) ? "00000000000000000000000000000000" : idValue;
                this.productId = string.IsNullOrEmpty(productIdValue) ? "00000000000000000000000000000000" : productIdValue;
                this.executable = string.IsNullOrEmpty(executableValue) ? string.Empty : executableValue;
                // Defaults to 1 when empty; any non-numeric text makes int.Parse throw, ending
                // construction.
                this.patchNumber = string.IsNullOrEmpty(patchNumberValue) ? 1 : int.Parse(patchNumberValue);
            }

            public string Executable {
                get { return this.executable; }
                internal set { this.executable = value; }
            }

            public string Id {
                get { return this.id; }
                internal set { this.id = value; }
            }

            public string ProductId {
                get { return this.productId; }
                internal set { this.productId = value; }
            }

            public string Manufacturer {
                get { return this.manufacturer; }
                internal set { this.manufacturer = value; }
            }

            public string Name {
                get { return this.name; }
                internal set { this.name = value; }
            }

            public string LongName {
                get { return this.longName; }
                internal set { this.longName = value; }
            }

            public string Title {
                get { return this.title; }
                internal set { this.title = value; }
            }

            public int PatchNumber {
                get { return this.patchNumber; }
                internal set { this.patchNumber = value; }
            }

            public Version Version {
                get { return this.version; }
                internal set { this.version = value; }
            }

            public string VersionName {
                get { return this.versionName; }
                internal set { this.versionName = value; }
            }

            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            void ISerializable.GetObjectData(SerializationInfo oInfo, StreamingContext oContext) {
                oInfo.AddValue("title", this.title);
                oInfo.AddValue("manufacturer", this.manufacturer);
                oInfo.AddValue("name", this.name);
                oInfo.AddValue("longName", this.longName);
                oInfo.AddValue("version", this.version);
                oInfo.AddValue("versionName", this.versionName);
                oInfo.AddValue("id", this.id);
                oInfo.AddValue("productId", this.productId);
                oInfo.AddValue("executable", this.executable);
                oInfo.AddValue("patchNumber", this.patchNumber);
            }
        }

        /// <summary>
        /// Disk space the setup needs, kept as a number plus a unit string and converted to bytes
        /// on request.
        /// </summary>
        [Serializable]
        public class ConfigurationRequiredSpace : ObservableObject, ISerializable {
            private int total;

            private string totalUnit;

            public ConfigurationRequiredSpace(SerializationInfo info, StreamingContext context) {
                if (info == null) {
                    throw new ArgumentNullException("info");
                }

                this.total = info.GetInt32("total");
                this.totalUnit = info.GetString("totalUnit");
            }

            /// <summary>
            /// When parsing fails, it returns early, leaving total at 0 and totalUnit null rather
            /// than the empty string ParseIniValue set.
            /// </summary>
            public ConfigurationRequiredSpace(Configuration configuration) {
                // retrieve values
                int totalValueBytes;
                string totalValueUnit;
                // A missing Total key passes null, which ParseIniValue reports as a failure.
                if (!ParseIniValue(configuration?.IniData?["RequiredSpace"]["Total"], out totalValueBytes, out totalValueUnit)) {
                    return;
                }

                // required space
                this.total = totalValueBytes;
                this.totalUnit = totalValueUnit;
            }

            public int Total {
                get { return this.total; }
            }

            /// <summary>
            /// Text form of the byte count, produced by GeneralUtils.FormatBytes from TotalInBytes.
            /// </summary>
            public string TotalAsString {
                get { return GeneralUtils.FormatBytes(this.TotalInBytes); }
            }

            /// <summary>
            /// Combines the stored number and unit through GeneralUtils.ToBytes; the number alone
            /// is in TotalUnit units, not bytes.
            /// </summary>
            public long TotalInBytes {
                get { return GeneralUtils.ToBytes(this.Total, this.TotalUnit); }
            }

            public string TotalUnit {
                get { return this.totalUnit; }
            }

            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            void ISerializable.GetObjectData(SerializationInfo oInfo, StreamingContext oContext) {
                oInfo.AddValue("total", this.total);
                oInfo.AddValue("totalUnit", this.totalUnit);
            }

            /// <summary>
            /// Splits text such as "500 MB" into its number and unit; the out parameter named bytes
            /// receives the number as written.
            /// </summary>
            protected static bool ParseIniValue(string value, out int bytes, out string unit) {
                bytes = 0;
                unit = string.Empty;
                // Lowercasing lets the unit pattern match "MB" as well as "mb".
                value = value?.ToLower();

                try {
                    // Takes the first run of digits; for "1.5 gb" that is only 1, and text with no
                    // digits leaves 0 and still returns true.
                    var bytesRegex = new Regex(@"([0-9]+)");
                    var bytesMatch = bytesRegex.Match(value);
                    if (bytesMatch.Success) {
                        bytes = Convert.ToInt32(bytesMatch.Value);
                    }

                    // Positions are scanned left to right, so the first unit letters in the text
                    // win; "500 mb" gives "mb". At one position "bb" is tried before "b".
                    var unitRegex = new Regex("(bb|kb|mb|gb|tb|b)");
                    var unitMatch = unitRegex.Match(value);
                    if (unitMatch.Success) {
                        unit = unitMatch.Value;
                    }

                    // Reached even when neither number nor unit matched, so success does not mean
                    // a unit was found.
                    return true;
                }
                catch (ArgumentException) {
                    return false;
                }
                catch (OverflowException) {
                    return false;
                }
            }
        }
    }
}
