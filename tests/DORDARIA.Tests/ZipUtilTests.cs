/*
 * Round-trip tests for ZipUtil, plain and passcode-protected, on a random temp folder that holds
 * Jan/Jan.Bak; the constructor creates the folder and Dispose deletes it.
 */
using System;
using System.IO;
using DORDARIA.COMMON;
using Xunit;

namespace DORDARIA.Tests
{
    public class ZipUtilTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipUtilTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Jan"));
            File.WriteAllText(Path.Combine(root, "Jan", "Jan.Bak"), "backup data");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void BackupFolderZipsAndUnzipsBesideTheArchive()
        {
            string err = "";
            Assert.True(new ZipUtil().ZipOnly(Path.Combine(root, "Jan"), Path.Combine(root, "Jan.zip"), ref err));
            string restored = Path.Combine(root, "restore");
            Assert.True(new ZipUtil().UnzipOnly(Path.Combine(root, "Jan.zip"), restored, ref err));
            // Jan.Bak lands directly in the target folder, not under a Jan subfolder.
            Assert.Equal("backup data", File.ReadAllText(Path.Combine(restored, "Jan.Bak")));
            Assert.Equal("", err);
        }

        [Fact]
        public void ProtectedArchiveNeedsItsPasscode()
        {
            ZipUtil zip = new ZipUtil();
            string err = "", archive = Path.Combine(root, "Jan.zip"), restored = Path.Combine(root, "restore");
            Assert.True(zip.ZipAndEncrypt(Path.Combine(root, "Jan"), archive, "pass1", ref err));

            // Plain unzipping of a protected archive fails, and err names BadPasswordException.
            Assert.False(zip.UnzipOnly(archive, restored, ref err));
            Assert.Contains("BadPasswordException", err);

            // err is cleared before each call so that each assertion sees only that call's
            // message.
            err = "";
            Assert.False(zip.DecryptAndUnzip(archive, restored, "wrong", ref err));
            Assert.NotEqual("", err);

            err = "";
            // The right passcode still restores into the same folder after the failed attempts.
            Assert.True(zip.DecryptAndUnzip(archive, restored, "pass1", ref err));
            Assert.Equal("backup data", File.ReadAllText(Path.Combine(restored, "Jan.Bak")));
        }
    }
}
