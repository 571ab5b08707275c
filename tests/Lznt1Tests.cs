using System.Text;
using Xunit;

namespace RegistryPlugin.AppCompatFlags.Tests
{
    public class Lznt1Tests
    {
        // Compressed chunk (header 0xB004, 5 bytes): flags 0x04, literals "ab", then token 0x1003
        // (12 length bits: displacement 2, length 6), which overlaps its own output: "abababab".
        private static readonly byte[] Compressed = [0x04, 0xB0, 0x04, .. "ab"u8, 0x03, 0x10];

        // Raw chunk (header 0x3002, 3 bytes): "xyz".
        private static readonly byte[] Raw = [0x02, 0x30, .. "xyz"u8];

        private static string Decode(byte[] data, int offset, int count, int size)
        {
            var output = new byte[size];
            var written = Lznt1.Decompress(data, offset, count, output);
            return Encoding.ASCII.GetString(output, 0, written);
        }

        private static string Decode(byte[] data, int size = 64) => Decode(data, 0, data.Length, size);

        [Fact]
        public void DecodesCompressedThenRawChunkUpToTheEndMark()
        {
            Assert.Equal("ababababxyz", Decode([.. Compressed, .. Raw, 0x00, 0x00, .. Raw]));
        }

        [Fact]
        public void NarrowsTheLengthFieldPastSixteenBytesOfOutput()
        {
            // 17 literals, then token 0x8001: with 11 length bits, displacement 17 and length 4.
            byte[] data = [0x15, 0xB0, 0x00, .. "01234567"u8, 0x00, .. "89ABCDEF"u8, 0x02, .. "G"u8, 0x01, 0x80];
            Assert.Equal("0123456789ABCDEFG0123", Decode(data));
        }

        [Fact]
        public void StopsAtBadInputWithWhatWasWritten()
        {
            // Raw "xyz", then a compressed chunk whose first token (displacement 1) reaches back
            // before the chunk's start.
            Assert.Equal("xyz", Decode([.. Raw, 0x02, 0xB0, 0x01, 0x00, 0x00]));
            // A token cut off after its first byte.
            Assert.Equal("a", Decode([0x03, 0xB0, 0x02, .. "a"u8, 0x00]));
        }

        [Fact]
        public void KeepsToTheOutputAndTheGivenRange()
        {
            Assert.Equal("ababa", Decode(Compressed, 5));
            Assert.Equal("xy", Decode(Raw, 2));
            Assert.Equal("xy", Decode([.. Raw, .. Raw], 5, 4, 64));
            Assert.Equal("", Decode(Raw, 0, -1, 64));
            Assert.Equal("xyz", Decode(Raw, 0, 100, 64));
        }
    }
}
