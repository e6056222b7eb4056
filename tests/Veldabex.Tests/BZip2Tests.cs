/*
 * Round-trips 20000 patterned bytes through BZip2 from the veldabex alias assembly, requiring a
 * shorter compressed form and the identical bytes back.
 */
extern alias veldabex;
using System.IO;
using System.Linq;
using Xunit;
using BZip2 = veldabex::ICSharpCode.SharpZipLib.BZip2.BZip2;

namespace Veldabex.Tests
{
    public class BZip2Tests
    {
        [Fact]
        public void CompressesAndDecompressesToTheSameBytes()
        {
            byte[] original = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7 % 251)).ToArray();
            var compressed = new MemoryStream();
            // With false the helper leaves compressed open, so its Length can still be read below.
            BZip2.Compress(new MemoryStream(original), compressed, false, 9);

            var restored = new MemoryStream();
            BZip2.Decompress(new MemoryStream(compressed.ToArray()), restored, false);

            Assert.True(compressed.Length < original.Length);
            Assert.Equal(original, restored.ToArray());
        }
    }
}
