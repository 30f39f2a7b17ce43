using System.IO;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    public static class CustomActionUtils
    {
        /// <summary>
        /// The root of the folder's drive, e.g. "C:\"; a folder that is not set gives itself back.
        /// </summary>
        public static string GetDriveFromFolder(string folder)
        {
            return string.IsNullOrEmpty(folder) ? folder : Path.GetPathRoot(Path.GetFullPath(folder));
        }

        public static long GetDiscFreeSpace(string drive)
        {
            return new DriveInfo(drive).AvailableFreeSpace;
        }

        public static long GetDiscSpace(string drive)
        {
            return new DriveInfo(drive).TotalSize;
        }
    }
}
