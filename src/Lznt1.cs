/*
 * Decompresses a chunked LZ77-style stream into a caller-supplied buffer and returns how many
 * bytes were written. Each chunk begins with a 2-byte header giving its stored size and whether it
 * is compressed. Compressed chunks mix literal bytes with back-references into bytes that the same
 * chunk has already produced.
 */
using System;

namespace RegistryPlugin.AppCompatFlags
{
    public static class Lznt1
    {
        private const int ChunkSize = 4096;

        public static int Decompress(byte[] data, int offset, int count, byte[] output)
        {
            // Clamps the scan range to the array, so an overlong count is cut short and a negative
            // count decodes nothing.
            var end = Math.Min(data.Length, offset + Math.Max(0, count));
            var pos = offset;
            var outPos = 0;
            while (pos + 2 <= end)
            {
                var header = BitConverter.ToUInt16(data, pos);
                pos += 2;
                if (header == 0)
                    break; // end of compressed stream

                // The low 12 bits hold the stored size minus one, so 0x0FFF means 4096 bytes, and
                // bit 15 marks the chunk as compressed.
                var chunkSize = (header & 0x0FFF) + 1;
                var chunkEnd = Math.Min(end, pos + chunkSize);
                // Back-references may only reach into the current chunk's output, so the chunk's
                // start position is remembered.
                var chunkOutStart = outPos;

                if ((header & 0x8000) == 0)
                {
                    // uncompressed chunk
                    var n = Math.Min(chunkEnd - pos, output.Length - outPos);
                    Buffer.BlockCopy(data, pos, output, outPos, n);
                    outPos += n;
                    pos    = chunkEnd;
                    continue;
                }

                // compressed chunk: alternating token-flag byte and 8 items
                while (pos < chunkEnd && outPos < output.Length)
                {
                    var flags = data[pos++];
                    // Each flag bit, starting with the least significant, selects a literal byte
                    // (0) or a 2-byte back-reference (1).
                    for (var bit = 0; bit < 8 && pos < chunkEnd && outPos < output.Length; bit++, flags >>= 1)
                    {
                        if ((flags & 1) == 0)
                        {
                            output[outPos++] = data[pos++];
                            continue;
                        }
                        // back-reference
                        if (pos + 2 > chunkEnd)
                            return outPos;
                        var token = BitConverter.ToUInt16(data, pos);
                        pos += 2;
                        var lengthBits = 12;
                        // Length bits shrink from 12 as the chunk's output grows past 16 bytes,
                        // and offset bits widen to match. Example: with 100 bytes already out, 99
                        // takes 3 halvings to drop below 16, so lengthBits is 9.
                        for (var t = outPos - chunkOutStart - 1; t >= 0x10; t >>= 1)
                            lengthBits--;
                        var disp = (token >> lengthBits) + 1;
                        // Example with lengthBits 12 and token 0x3005: disp is 3 + 1 = 4, and len
                        // is 5 + 3 = 8.
                        var len  = (token & ((1 << lengthBits) - 1)) + 3;
                        if (disp > outPos - chunkOutStart)
                            return outPos; // invalid back-reference
                        // Copying byte by byte lets a reference longer than its distance repeat
                        // the bytes it has just written, and no chunk yields more than 4096 bytes.
                        for (var i = 0; i < len && outPos < output.Length && outPos - chunkOutStart < ChunkSize; i++, outPos++)
                            output[outPos] = output[outPos - disp];
                    }
                }
                // Skips whatever is left unread in the chunk once the output buffer is full.
                pos = chunkEnd;
            }
            return outPos;
        }
    }
}
