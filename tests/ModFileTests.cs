/*
 * Tests ModFile. GetPath must reject a relative name that climbs out of the given folder, and
 * IsValid must be false for a missing file or different content and true once the bytes match the
 * listed hash.
 */
using System.IO;
using ModDownloader.Downloader;
using Xunit;

namespace ModDownloader.Tests {
    public class ModFileTests {
        [Fact]
        public void GetPathRefusesAFileOutsideTheModFolder() {
            ModFile file = new ModFile { File = "..\\x" };

            Assert.Throws<InvalidDataException>(() => file.GetPath(Path.GetTempPath()));
        }

        [Fact]
        public void IsValidChecksThatTheFileExistsWithTheListedMd5() {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // md5 of "hello\n"
            ModFile file = new ModFile { File = "mod.cpp", Md5 = "b1946ac92492d2347c6235b4d2611184", Size = 6 };
            try {
                Assert.False(file.IsValid(folder));

                File.WriteAllText(Path.Combine(folder, "mod.cpp"), "hullo\n");
                // hullo has the same six-byte length as the listed size, so only the hash
                // comparison can reject it.
                Assert.False(file.IsValid(folder));

                File.WriteAllText(Path.Combine(folder, "mod.cpp"), "hello\n");
                Assert.True(file.IsValid(folder));
            } finally {
                Directory.Delete(folder, true);
            }
        }
    }
}
