/*
 * Exercises the file-system helpers in PathUtils against a fresh temporary folder, with one folder
 * per test. The constructor creates that folder, each test builds files under it through
 * CreateFile, and Dispose removes it afterwards. The tests cover path joining, folder copying with
 * and without overwrite, emptying a folder and the strict sub-directory check.
 */
using System;
using System.IO;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;
using Xunit;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Tests
{
    public class PathUtilsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the new GUID gives each test its own
        /// folder and the tests share no files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "PathUtilsTests", Guid.NewGuid().ToString("N"));

        public PathUtilsTests()
        {
            Directory.CreateDirectory(this.root);
        }

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(this.root, "*", SearchOption.AllDirectories))
            {
                // Clears read-only flags first, so the read-only file from the copy test does not
                // make the recursive delete fail.
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(this.root, true);
        }

        [Fact]
        public void Combine_JoinsParts_AndARootedPartReplacesTheEarlierOnes()
        {
            Assert.Equal(Path.Combine("install", "Patch", "Program"), PathUtils.Combine("install", "Patch", "Program"));
            // Because this.root is rooted, the earlier "install" part is dropped, just as
            // Path.Combine does.
            Assert.Equal(Path.Combine(this.root, "Backup"), PathUtils.Combine("install", this.root, "Backup"));
        }

        [Fact]
        public void CopyFolder_CopiesSubfolders_AndClearsReadOnly()
        {
            var source = this.CreateFile(Path.Combine("source", "sub", "a.txt"), "a");
            File.SetAttributes(source, FileAttributes.ReadOnly);

            PathUtils.CopyFolder(Path.Combine(this.root, "source"), Path.Combine(this.root, "target"), true);

            var copy = Path.Combine(this.root, "target", "sub", "a.txt");
            Assert.Equal("a", File.ReadAllText(copy));
            // The source was made read-only, so this checks that the copy does not carry the flag
            // over.
            Assert.False(File.GetAttributes(copy).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void CopyFolder_WithoutOverwrite_ThrowsOnAnExistingFile()
        {
            this.CreateFile(Path.Combine("source", "a.txt"), "new");
            var existing = this.CreateFile(Path.Combine("target", "a.txt"), "old");

            // With the fourth argument left out, the clash with target/a.txt throws and the old
            // content stays.
            Assert.Throws<IOException>(() => PathUtils.CopyFolder(Path.Combine(this.root, "source"), Path.Combine(this.root, "target"), true));
            Assert.Equal("old", File.ReadAllText(existing));

            // Passing true as the fourth argument lets the copy replace the existing file.
            PathUtils.CopyFolder(Path.Combine(this.root, "source"), Path.Combine(this.root, "target"), true, true);
            Assert.Equal("new", File.ReadAllText(existing));
        }

        [Fact]
        public void DeleteDirectory_EmptiesTheFolder_AndKeepsIt()
        {
            this.CreateFile(Path.Combine("folder", "a.txt"), "a");
            this.CreateFile(Path.Combine("folder", "sub", "b.txt"), "b");
            var folder = Path.Combine(this.root, "folder");

            PathUtils.DeleteDirectory(folder);

            // The folder itself survives; only its contents are removed.
            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.GetFileSystemEntries(folder));

            this.CreateFile(Path.Combine("folder", "sub", "deep", "c.txt"), "c");

            PathUtils.DeleteDirectory(folder, true);

            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void IsSubDirectoryOf_IsStrict()
        {
            var parent = Path.Combine(this.root, "parent");

            Assert.True(PathUtils.IsSubDirectoryOf(Path.Combine(parent, "a", "b"), parent));
            Assert.False(PathUtils.IsSubDirectoryOf(parent, parent));
            // "parent2" starts with the same text as "parent", so a plain string-prefix test would
            // wrongly return true here.
            Assert.False(PathUtils.IsSubDirectoryOf(Path.Combine(this.root, "parent2"), parent));
        }

        private string CreateFile(string relativePath, string content)
        {
            var path = Path.Combine(this.root, relativePath);
            // Creates any missing parent folders so that nested relative paths can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }
    }
}
