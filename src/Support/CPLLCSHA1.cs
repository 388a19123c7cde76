/*
 * Computes SHA-1 digests and HMAC-SHA1 tags in managed code. compute runs each whole 64-byte block
 * through block, which folds it into the five-word state h using one shared 80-word schedule w. It
 * then pads the leftover bytes into one or two final blocks and writes h out big-endian.
 * computeHex and hmac build on compute, and hmac hashes twice, inner then outer. onConsole, when
 * set, gets a trace line from each call, including every block.
 */
using System;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// SHA-1 (FIPS 180-4) and HMAC-SHA1 (RFC 2104) in plain managed code.
    /// </summary>
    public static class CPLLCSHA1
    {
        /// <summary>Optional diagnostic output.</summary>
        public static Action<string> onConsole;

        /// <summary>SHA-1 digest (20 bytes) of data. Null is treated as empty.</summary>
        public static byte[] compute(byte[] data)
        {
            onConsole?.Invoke(string.Format("compute({0})", data != null ? data.Length : 0));
            if (data == null) data = new byte[0];
            return compute(data, 0, data.Length);
        }

        /// <summary>SHA-1 digest (20 bytes) of data[offset..offset+count).</summary>
        public static byte[] compute(byte[] data, int offset, int count)
        {
            onConsole?.Invoke(string.Format("compute({0}{1})", count, offset));
            // Null is treated as empty
            if (data == null) data = new byte[0];
            // Comparing offset with data.Length - count avoids the overflow that offset + count
            // could hit. For example, offset 10 with count 5 on 12 bytes fails because 10 > 7.
            if (offset < 0 || count < 0 || offset > data.Length - count) throw new ArgumentException("offset/count out of range");
            var h = new uint[] { 0x67452301, 0xefcdab89, 0x98badcfe, 0x10325476, 0xc3d2e1f0 };
            var packed = count / 64;
            var left = count - packed * 64;
            var w = new uint[80];
            for (int b = 0; b < packed; b++) block(h, w, data, offset + b * 64);
            // The tail needs left bytes, the 0x80 marker and 8 length bytes. With left 55 that
            // ends at byte 63 of one block, but with left 56 the marker takes byte 56, which the
            // length needs, so a second block is used.
            var tail = left < 56 ? new byte[64] : new byte[128];
            Buffer.BlockCopy(data, offset + packed * 64, tail, 0, left);

            // Exact message length in bits, big-endian, in the final 8 bytes
            tail[left] = 0x80;
            // The cast to ulong keeps count * 8 from overflowing int for inputs of 256 MiB or
            // more.
            var bits = ((ulong)count) * 8;
            for (var octet = 0; octet < 8; octet++) tail[tail.Length - 1 - octet] = (byte)(bits >> (8 * octet));
            for (var b = 0; b < tail.Length; b += 64) block(h, w, tail, b);

            // Digest as big-endian 32-bit words
            var digest = new byte[20];
            // i / 4 picks the word and i % 4 picks its byte, high byte first. For example, i = 5
            // takes bits 16 to 23 of h[1].
            for (var i = 0; i < 20; i++) digest[i] = (byte)(h[i / 4] >> (24 - 8 * (i % 4)));
            return digest;
        }

        /// <summary>Hex of compute() - 40 characters, lowercase unless upper.</summary>
        public static string computeHex(byte[] data, bool upper = false)
        {
            onConsole?.Invoke(string.Format("computeHex({0})", data != null ? data.Length : 0));
            var hash = compute(data);
            var sb = new StringBuilder(40);
            foreach (var octet in hash) sb.Append(octet.ToString(upper ? "X2" : "x2"));
            return sb.ToString();
        }

        /// <summary>computeHex of text as UTF-8.</summary>
        public static string computeHex(string text, bool upper = false)
        {
            onConsole?.Invoke("computeHex(" + (text != null ? text.Length : 0) + ")");
            return computeHex(Encoding.UTF8.GetBytes(text ?? string.Empty), upper);
        }

        /// <summary>HMAC-SHA1 (20 bytes) of data under key, per RFC 2104 (block size 64).</summary>
        public static byte[] hmac(byte[] key, byte[] data)
        {
            onConsole?.Invoke(string.Format("hmac({0}, {1})", key != null ? key.Length : 0, data != null ? data.Length : 0));
            if (key == null) key = new byte[0];
            if (data == null) data = new byte[0];
            // A key longer than the 64-byte block is replaced by its 20-byte digest. Shorter keys
            // are zero-padded by the loop below.
            if (key.Length > 64) key = compute(key);
            var inner = new byte[64 + data.Length];
            // This holds 64 bytes of padded key followed by the 20-byte inner digest.
            var outer = new byte[84];
            for (var octet = 0; octet < 64; octet++)
            {
                var k = octet < key.Length ? key[octet] : (byte)0;
                inner[octet] = (byte)(k ^ 0x36);
                outer[octet] = (byte)(k ^ 0x5c);
            }

            Buffer.BlockCopy(data, 0, inner, 64, data.Length);
            Buffer.BlockCopy(compute(inner), 0, outer, 64, 20);
            return compute(outer);
        }

        /// <summary>One 64-byte block into h. w is the 80-word message schedule.</summary>
        private static void block(uint[] h, uint[] w, byte[] bytes, int start)
        {
            onConsole?.Invoke(string.Format("block({0})", start));
            for (int b = 0; b < 16; b++)
            {
                var at = start + b * 4;
                w[b] = (uint)(bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3]);
            }
            // Each later schedule word is the XOR of four earlier words, rotated left by one bit.
            for (int x = 16; x < 80; x++) { var m = w[x - 3] ^ w[x - 8] ^ w[x - 14] ^ w[x - 16]; w[x] = (m << 1) | (m >> 31); }
            uint a = h[0]; var d = h[1]; var i = h[2]; var l = h[3]; uint n = h[4];
            for (int o = 0; o < 80; o++)
            {
                uint f; uint k;
                // Rounds 0-19, 20-39, 40-59 and 60-79 each use their own boolean function and
                // constant.
                if (o < 20) { f = (d & i) | (~d & l); k = 0x5a827999; }
                else if (o < 40) { f = d ^ i ^ l; k = 0x6ed9eba1; }
                else if (o < 60) { f = (d & i) | (d & l) | (i & l); k = 0x8f1bbcdc; }
                else { f = d ^ i ^ l; k = 0xca62c1d6; }
                uint by = ((a << 5) | (a >> 27)) + f + n + k + w[o];
                // The working words shift down one place, and d is rotated left by 30 as it moves
                // into i.
                n = l; l = i; i = (d << 30) | (d >> 2); d = a; a = by;
            }
            // The result is added into h modulo 2^32, so each block chains onto the state left by
            // the one before.
            h[0] += a; h[1] += d; h[2] += i; h[3] += l; h[4] += n;
        }
    }
}
