using System.IO;
using System.Linq;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// True when both files have the same content.
        /// </summary>
        public static bool FilesAreEqual(string first, string second)
        {
            // Files of different lengths are never read. Otherwise both are read whole into
            // memory, and a missing file throws.
            return new FileInfo(first).Length == new FileInfo(second).Length
                   && File.ReadAllBytes(first).SequenceEqual(File.ReadAllBytes(second));
        }

        public static void SetReadOnlyAttribute(string path, bool readOnly)
        {
            SetAttribute(path, FileAttributes.ReadOnly, readOnly);
        }

        public static void SetHideAttribute(string path, bool hidden)
        {
            SetAttribute(path, FileAttributes.Hidden, hidden);
        }

        private static void SetAttribute(string path, FileAttributes attribute, bool set)
        {
            var attributes = File.GetAttributes(path);
            // The other attribute bits are kept; only this one bit is set or cleared.
            File.SetAttributes(path, set ? attributes | attribute : attributes & ~attribute);
        }
    }
}
