/*
 * Checks, validates, copies and removes folders for a setup patcher, mostly by working on Windows
 * path strings. Install-folder checking runs through ValidateInstallFolder. It sorts a path into
 * local or network, then calls the path-syntax check, the protected-folder check and a
 * write-and-delete probe, folding each failure into a flags value. The protected-folder check
 * lowercases candidates and strips trailing backslashes through NormalizeFolder before comparing
 * them with special folders, and it calls IsSubDirectoryOf for the trees that must also block
 * nested folders. Native calls into shlwapi and mpr supply the network test and the mapped-drive
 * lookup; every method is static and no fields hold state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    public static class PathUtils
    {
        #region External Methods

        /// <summary>
        /// Native test for whether a path names a network location, such as a UNC path;
        /// IsNetworkPath passes its argument straight through.
        /// </summary>
        [DllImport("shlwapi.dll")]
        private static extern bool PathIsNetworkPath(string pszPath);

        /// <summary>
        /// Fills remoteName with the network name behind a local device such as "Z:". length
        /// carries the buffer size in characters, and a return of zero means success, which is the
        /// only case GetUncPath uses.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);
        #endregion //External Methods



        #region Public Methods

        /// <summary>
        /// Compares free space on the install folder's drive against the configured requirement.
        /// Each out dictionary holds the single key "total", so the final All over valid reduces to
        /// that one comparison.
        /// </summary>
        public static bool CheckInstallFolderDiscSpace(Session session, Configuration configuration, out Dictionary<string, long> freeSpace, out Dictionary<string, long> totalSpace, out Dictionary<string, long> availSpace, out Dictionary<string, bool> valid, out Dictionary<string, bool> install)
        {
            freeSpace = new Dictionary<string, long>() { { "total", 0 } };
            totalSpace = new Dictionary<string, long>() { { "total", 0 } };
            availSpace = new Dictionary<string, long>() { { "total", 0 } };
            valid = new Dictionary<string, bool>() { { "total", true } };
            install = new Dictionary<string, bool>() { { "total", true } };

            var drive = CustomActionUtils.GetDriveFromFolder(session.InstallFolder);

            freeSpace["total"] = CustomActionUtils.GetDiscFreeSpace(drive);
            totalSpace["total"] = CustomActionUtils.GetDiscSpace(drive);
            install["total"] = true;

            // Strictly greater, so free space equal to RequiredSpace.TotalInBytes counts as
            // insufficient: 500 free against 500 required gives false.
            valid["total"] = freeSpace["total"] > configuration.RequiredSpace.TotalInBytes;

            return valid.All(p => p.Value);
        }

        public static string Combine(params string[] path)
        {
            // Folds the parts left to right from an empty seed. Path.Combine with an empty first
            // part returns the second unchanged, so ("C:\", "a", "b") yields "C:\a\b". A rooted
            // part later in the list discards everything before it, as Path.Combine does, and no
            // arguments give an empty string.
            return path.Aggregate(string.Empty, Path.Combine);
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, creating it when absent, and
        /// recurses into each subfolder only when copySubDirs is set. With overwrite false, an
        /// existing destination file makes CopyTo throw and stops the copy partway.
        /// </summary>
        public static void CopyFolder(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite = false, bool removeReadOnlyFlag = true)
        {
            var directoryInfo = new DirectoryInfo(sourceDirName);

            if (!directoryInfo.Exists) {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // The subfolder list is taken before the destination is created, so a destination
            // placed inside the source is not in the snapshot and is not copied into itself.
            DirectoryInfo[] directories = directoryInfo.GetDirectories();

            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            foreach (FileInfo file in directoryInfo.GetFiles()) {
                string destFilePath = Path.Combine(destDirName, file.Name);
                file.CopyTo(destFilePath, overwrite);
                // Copies keep the source attributes, so a read-only source file gives a read-only
                // copy unless the flag is cleared here.
                if (removeReadOnlyFlag) {
                    FileUtils.SetReadOnlyAttribute(destFilePath, false);
                }
            }

            if (copySubDirs) {
                foreach (var subdir in directories) {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    CopyFolder(subdir.FullName, temppath, copySubDirs, overwrite, removeReadOnlyFlag);
                }
            }
        }

        /// <summary>
        /// Empties a folder but leaves the folder itself in place. Top-level files are deleted one
        /// by one, and each listed subfolder is deleted with its whole contents, so recursive only
        /// widens the listing and does not change what ends up removed. A missing folder makes
        /// GetFiles throw.
        /// </summary>
        public static void DeleteDirectory(string directory, bool recursive = false)
        {
            var directoryInfo = new DirectoryInfo(directory);

            foreach (FileInfo file in directoryInfo.GetFiles())
                file.Delete();

            // A nested folder listed after its parent is already gone with it.
            foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories("*", (recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)))
                if (Directory.Exists(subDirectory.FullName))
                    subDirectory.Delete(true);
        }

        /// <summary>
        /// Turns a path on a mapped drive letter into its UNC form. Any path without a letter-colon
        /// prefix, or whose drive is not a network connection, is returned as given.
        /// </summary>
        public static string GetUncPath(string originalPath)
        {
            // size starts as the buffer capacity of 512 characters and is passed by reference so
            // the native call knows how much room it has.
            var sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {X}:\ syntax
            if (originalPath.Length <= 2 || originalPath[1] != ':') {
                return originalPath;
            }
            char driveLetter = originalPath[0];
            // Accepts a letter in either case; any other first character means there is no drive
            // mapping to look up.
            if (driveLetter < 'a' || driveLetter > 'z') {
                if (driveLetter < 'A' || driveLetter > 'Z') {
                    return originalPath;
                }
            }

            // query WNet to get the UNC path
            if (WNetGetConnection(originalPath.Substring(0, 2),
                                  sb, ref size) != 0) {
                return originalPath;
            }
            // Keeps the part of the full path after its drive root: "Z:\data\x" has root "Z:\" of
            // length 3, leaving "data\x".
            string pathRoot = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);

            // Trailing whitespace is trimmed from the buffer before joining. If "Z:" is mapped to
            // "\\srv\share", then "Z:\data\x" becomes "\\srv\share\data\x".
            return Path.Combine(sb.ToString().TrimEnd(), pathRoot);
        }

        /// <summary>
        /// Returns false for a missing folder, so false does not by itself mean the folder has
        /// content. Anything at any depth counts: a single empty nested subfolder makes the result
        /// false.
        /// </summary>
        public static bool IsDirectoryEmpty(string directory)
        {
            var directoryInfo = new DirectoryInfo(directory);
            return directoryInfo.Exists && !directoryInfo.GetDirectories("*", SearchOption.AllDirectories).Any() && !directoryInfo.GetFiles("*.*", SearchOption.AllDirectories).Any();
        }

        /// <summary>
        /// Local here means any path the native network test rejects. Writeability is proved by
        /// actually creating and deleting a probe file.
        /// </summary>
        public static bool IsLocalPathAccessibleAndWriteable(string path)
        {
            if (IsNetworkPath(path)) {
                return false;
            }

            return WriteTestFile(path);
        }

        public static bool IsNetworkPath(string path)
        {
            return PathIsNetworkPath(path);
        }

        /// <summary>
        /// Mirror of the local check: non-network paths fail at once, and network paths must pass
        /// the same probe-file test.
        /// </summary>
        public static bool IsNetworkPathAccessibleAndWriteable(string path)
        {
            if (!IsNetworkPath(path)) {
                return false;
            }

            return WriteTestFile(path);
        }

        /// <summary>
        /// True only when other is a strict ancestor of candidate; a folder is not a subdirectory
        /// of itself.
        /// </summary>
        public static bool IsSubDirectoryOf(string candidate, string other)
        {
            bool isSubdirectory = false;

            try {
                var candidateDirectoryInfo = new DirectoryInfo(candidate);
                var otherDirectoryInfo = new DirectoryInfo(other);

                while (candidateDirectoryInfo.Parent != null) {
                    // The comparison is ordinal and case-sensitive on full names, so "C:\A" would
                    // not match "c:\a". The calls in this class pass lowercase strings for both
                    // arguments.
                    if (candidateDirectoryInfo.Parent.FullName == otherDirectoryInfo.FullName) {
                        isSubdirectory = true;
                        break;
                    } else candidateDirectoryInfo = candidateDirectoryInfo.Parent;
                }
            } catch ( Exception ex ) {
                // Any failure building or walking the paths is logged and treated as not nested,
                // so bad input does not throw from here.
                System.Diagnostics.Trace.WriteLine(string.Format("Unable to check directories {0} and {1}: {2}", candidate, other, ex));
            }

            return isSubdirectory;
        }

        /// <summary>
        /// Decides whether a folder may be used as an install or uninstall target, rejecting drive
        /// roots and a set of user and system folders. UNC paths longer than the two leading
        /// backslashes are accepted without further checks.
        /// </summary>
        public static bool IsTargetFolderSafeForInstallUninstall(string folder)
        {
            if (string.IsNullOrEmpty(folder)) {
                return false;
            }

            // Lowercases the folder so that every comparison below, all of them ordinal, works on
            // lowercase strings.
            folder = NormalizeFolder(folder);
            if (!folder.StartsWith(@"\\") && folder.EndsWith(@"\")) {
                folder = folder.Substring(0, folder.Length - 1);
            }

            // A bare letter is read as a drive: "d" becomes "d:\", which the drive-root test below
            // then rejects.
            if (1 == folder.Length) {
                folder += @":\";
            }

            if (folder.StartsWith(@"\\")) {
                if (2 >= folder.Length) {
                    return false;
                }

                return true;
            }

            if (!Path.IsPathRooted(folder)) {
                return false;
            }

            // Holds the drive letter of folder's own root with the colon and backslash removed, so
            // "d:\" gives "d".
            var systemDriveLetter = Path.GetPathRoot(folder)
                                        .Replace(":", string.Empty)
                                        .Replace(@"\", string.Empty)
                                        .ToLower();

            // The folder with the same characters removed. It equals the drive letter only when
            // the folder is nothing but a drive root, as with "d:", which gives "d" on both sides.
            var newFolder = folder.Replace(":", string.Empty)
                                  .Replace(@"\", string.Empty);

            var localApplicationData = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
                                                .FullName;
            localApplicationData = Directory.GetParent(localApplicationData)
                                            .FullName
                                            .ToLower();

            var userFolder = Directory.GetParent(localApplicationData)
                                      .FullName;

            // Parent of the system folder, lowercased; with "C:\Windows\System32" it is
            // "c:\windows". Its root also supplies the drive used for systemDriveTempFolder.
            var windowsFolder = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System))
                                         .FullName
                                         .ToLower();

            // These come straight from the environment rather than from GetFolderPath. Further
            // down they are lowercased and stripped of a trailing backslash before comparison.
            var programFilesX64 = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            var programFilesX86 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");

            var systemDrivePath = Path.GetPathRoot(windowsFolder);
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var appDataFolder = Directory.GetParent(applicationDataFolder)
                                       .FullName;
            var myDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var myComputerFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

            var myDocumentsFolderData = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var myMusicFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            var myPicturesFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            var tempFolder = Path.GetTempPath();
            var systemDriveTempFolder = Path.Combine(systemDrivePath, "temp");

            if (systemDriveLetter == newFolder) {
                return false;
            }

            // Every candidate goes through the same normalization as folder, so each equality
            // below is a plain lowercase string match with no trailing backslash.
            localApplicationData = NormalizeFolder(localApplicationData);
            userFolder = NormalizeFolder(userFolder);
            desktopFolder = NormalizeFolder(desktopFolder);
            applicationDataFolder = NormalizeFolder(applicationDataFolder);
            appDataFolder = NormalizeFolder(appDataFolder);
            myDocumentsFolder = NormalizeFolder(myDocumentsFolder);
            myComputerFolder = NormalizeFolder(myComputerFolder);
            myDocumentsFolderData = NormalizeFolder(myDocumentsFolderData);
            myMusicFolder = NormalizeFolder(myMusicFolder);
            myPicturesFolder = NormalizeFolder(myPicturesFolder);
            tempFolder = NormalizeFolder(tempFolder);
            systemDriveTempFolder = NormalizeFolder(systemDriveTempFolder);

            // Desktop, documents, roaming data and its parent, the profile folder and the users
            // folder block only an exact match; a folder nested inside them is allowed.
            if (desktopFolder == folder) {
                return false;
            }

            if (appDataFolder == folder) {
                return false;
            }

            if (applicationDataFolder == folder) {
                return false;
            }

            if (myDocumentsFolder == folder) {
                return false;
            }

            if (myComputerFolder == folder) {
                return false;
            }

            if (myDocumentsFolderData == folder) {
                return false;
            }

            if (myMusicFolder == folder) {
                return false;
            }

            // Music, pictures, both temp folders and the Windows folder also block everything
            // beneath them, via IsSubDirectoryOf.
            if (IsSubDirectoryOf(folder, myMusicFolder)) {
                return false;
            }

            if (myPicturesFolder == folder) {
                return false;
            }

            if (IsSubDirectoryOf(folder, myPicturesFolder)) {
                return false;
            }

            if (tempFolder == folder) {
                return false;
            }

            if (IsSubDirectoryOf(folder, tempFolder)) {
                return false;
            }

            if (systemDriveTempFolder == folder) {
                return false;
            }

            if (IsSubDirectoryOf(folder, systemDriveTempFolder)) {
                return false;
            }

            if (localApplicationData == folder) {
                return false;
            }

            if (userFolder == folder) {
                return false;
            }

            if (folder == windowsFolder) {
                return false;
            }

            if (IsSubDirectoryOf(folder, windowsFolder)) {
                return false;
            }

            // The Program Files folders block only an exact match, so a product subfolder under
            // them passes.
            if (!string.IsNullOrEmpty(programFilesX64)) {
                programFilesX64 = programFilesX64.ToLower();

                if (programFilesX64.EndsWith(@"\")) {
                    programFilesX64 = programFilesX64.Substring(0, programFilesX64.Length - 1);
                }

                if (folder == programFilesX64) {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(programFilesX86)) {
                programFilesX86 = programFilesX86.ToLower();

                if (programFilesX86.EndsWith(@"\")) {
                    programFilesX86 = programFilesX86.Substring(0, programFilesX86.Length - 1);
                }

                if (folder == programFilesX86) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws on a null path, since Trim is called first. Blank input and a root that
        /// GetPathRoot rejects both give false.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            // If no path specified, then not valid.
            if (path.Trim() == string.Empty) {
                return false;
            }

            string pathRoot;

            try {
                pathRoot = Path.GetPathRoot(path);
            } catch (ArgumentException) {
                return false;
            }

            // GetPathRoot() does not check for invalid characters within the path,
            //   so we need to get the index of the first invalid character.
            int invalidChar = pathRoot.IndexOfAny(Path.GetInvalidPathChars());

            if (invalidChar >= 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a folder and then its parent, each only if empty. The child is handled first so
        /// that removing it can leave the parent empty in the same call.
        /// </summary>
        public static void SafeRemoveDirectoryWithParent(string directory)
        {
            // Be safe. First, make sure it is an empty dir.
            var parentDir = Directory.GetParent(directory);

            if (!Directory.Exists(directory) && !parentDir.Exists) {
                return;
            }

            // Directory.Delete without recursion would throw on a folder with content; the
            // emptiness check turns that case into a silent skip.
            if (Directory.Exists(directory) && IsDirectoryEmpty(directory)) {
                // Ok, now it's empty and we took everything the package put there:
                Directory.Delete(directory);
            }

            // The parent must also pass the protected-folder check, so a Program Files folder that
            // becomes empty, for example, is kept.
            if (parentDir.Exists && IsTargetFolderSafeForInstallUninstall(parentDir.FullName) && IsDirectoryEmpty(parentDir.FullName)) {
                // Ok, now it's empty and we took everything the package put there:
                parentDir.Delete(true);
            }
        }

        /// <summary>
        /// Adds an allow rule granting full control over the folder, without removing existing
        /// entries. The rule goes either to the well-known everyone group or to the current user,
        /// given as domain\name. It is built without inheritance flags, so it covers the folder
        /// itself and not the files or subfolders within it.
        /// </summary>
        public static void SetDirectoryAccessRule(string directory, bool everyone = false)
        {
            // Get a DirectorySecurity object that represents the 
            // current security settings.

            var dSecurity = Directory.GetAccessControl(directory);

            FileSystemAccessRule fsAccessRule = everyone ? new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow) :
                new FileSystemAccessRule(Environment.UserDomainName + @"\" + Environment.UserName, FileSystemRights.FullControl, AccessControlType.Allow);

            // Add the FileSystemAccessRule to the security settings and apply them to the folder.
            dSecurity.AddAccessRule(fsAccessRule);
            // Writes the whole modified security descriptor back; without this call the added rule
            // stays only in memory.
            Directory.SetAccessControl(directory, dSecurity);
        }

        /// <summary>
        /// Returns true only when no check failed; the result then holds Valid. installFolderType
        /// holds Local or Network, or Unknown for an empty folder. Throws on a null installFolder,
        /// since Trim runs first.
        /// </summary>
        public static bool ValidateInstallFolder(string installFolder, bool checkExistence, bool allowRootFolders,
                                                 out EInstallFolderType installFolderType,
                                                 out EInstallFolderValidationResult installFolderValidationResult)
        {
            installFolderType = EInstallFolderType.Unknown;
            installFolderValidationResult = EInstallFolderValidationResult.Valid;

            // Surrounding spaces are trimmed, so a blank entry counts as empty and gets Malformed.
            string folder = installFolder.Trim();

            // 1. Check Folder is not empty
            if (string.IsNullOrEmpty(folder)) {
                // The first failure replaces Valid and later ones are ORed in, so Valid never
                // mixes with failure bits. For example, Malformed (16) followed by NotAllowed (4)
                // gives 20.
                installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.Malformed : EInstallFolderValidationResult.Malformed;
            } else {
                // Network paths get only the writeability probe; the syntax, existence and
                // protected-folder checks run for local paths only.
                installFolderType = IsNetworkPath(folder) ? EInstallFolderType.Network : EInstallFolderType.Local;

                if (installFolderType == EInstallFolderType.Network) {
                    if (!IsNetworkPathAccessibleAndWriteable(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.NotWriteableOrAccesible : EInstallFolderValidationResult.NotWriteableOrAccesible;
                    }
                } else {
                    if (!IsValidPath(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.Malformed : EInstallFolderValidationResult.Malformed;
                    } else if (checkExistence && !Directory.Exists(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.NotWriteableOrAccesible : EInstallFolderValidationResult.NotWriteableOrAccesible;
                    }

                    // Setting allowRootFolders skips the protected-folder check entirely, letting
                    // drive roots and special folders through.
                    if (!allowRootFolders && !IsTargetFolderSafeForInstallUninstall(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.NotAllowed : EInstallFolderValidationResult.NotAllowed;
                    }

                    // The probe also fails for a missing folder, so NotWriteableOrAccesible is set
                    // for a nonexistent local folder even when checkExistence is false.
                    if (!IsLocalPathAccessibleAndWriteable(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.NotWriteableOrAccesible : EInstallFolderValidationResult.NotWriteableOrAccesible;
                    }

                    if (!allowRootFolders && !IsTargetFolderSafeForInstallUninstall(folder)) {
                        installFolderValidationResult = installFolderValidationResult != EInstallFolderValidationResult.Valid ? installFolderValidationResult | EInstallFolderValidationResult.NotAllowed : EInstallFolderValidationResult.NotAllowed;
                    }
                }
            }

            return installFolderValidationResult == EInstallFolderValidationResult.Valid;
        }
        #endregion //Public Methods



        #region Private Methods

        /// <summary>
        /// Lowercases with the current culture and drops one trailing backslash, except for strings
        /// starting with "\\", which keep it. A drive root "C:\" becomes "c:", and null or empty
        /// input comes back unchanged.
        /// </summary>
        private static string NormalizeFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder)) {
                return folder;
            }

            folder = folder.ToLower();
            if (!folder.StartsWith(@"\\") && folder.EndsWith(@"\")) {
                // This deals with the fact that sometimes folders come with an ending \
                folder = folder.Substring(0, folder.Length - 1);
            }
            return folder;
        }

        /// <summary>
        /// Proves write access by creating and then deleting a file named "~test" in the folder.
        /// Any exception, including a missing folder or a failed delete, yields false. An existing
        /// file of that name is overwritten and then removed.
        /// </summary>
        private static bool WriteTestFile(string path)
        {
            try {
                if (!new DirectoryInfo(path).Exists) {
                    return false;
                }

                try {
                    File.WriteAllText(Path.Combine(path, @"~test"), "test");
                } catch {
                    return false;
                }

                try {
                    File.Delete(Path.Combine(path, @"~test"));
                } catch {
                    return false;
                }

                return true;
            } catch {
                return false;
            }
        }


        #endregion //Private Methods
        /// <summary>
        /// Bit flags in which Valid is a bit of its own. A failed result is any combination of the
        /// other three, and ValidateInstallFolder never produces None.
        /// </summary>
        [Flags]
        public enum EInstallFolderValidationResult
        {
            None = 0,
            Valid = 2,
            NotAllowed = 4,
            NotWriteableOrAccesible = 8,
            Malformed = 16
        }
        /// <summary>
        /// ValidateInstallFolder leaves Unknown in place only when it gets an empty folder.
        /// </summary>
        public enum EInstallFolderType
        {
            Unknown = 0,
            Local = 1,
            Network = 2
        }
    }
}
