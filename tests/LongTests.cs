/*
 * Checks ToBytes on zero, which gives 0B, and on 1536 bytes, which gives 1.5KB (1536 / 1024).
 */
using ModDownloader.Extensions;
using Xunit;

namespace ModDownloader.Tests {
    public class LongTests {
        [Fact]
        public void ToBytesWritesZeroAndFractionalKilobytes() {
            Assert.Equal("0B", 0L.ToBytes(1));
            Assert.Equal("1.5KB", 1536L.ToBytes(1));
        }
    }
}
