/*
 * Computes a standard MD5 digest of a byte range, a whole byte array or UTF-8 text. The range
 * overload runs every whole 64-byte block through Transform, which updates a shared four-word
 * state and reuses one 16-word buffer. It then builds a one- or two-block padded tail holding the
 * leftover bytes, a 0x80 marker and the bit length, and transforms that too. The final state is
 * written out little-endian as 16 bytes. computeHex formats those bytes as text, and onConsole,
 * when set, gets a trace message on each call, including every block.
 */
using System;
using System.Linq;

namespace SOLNOTEC.Support
{

    // --------------------------------------------------------------------------
    // MD5 (RFC 1321) in pure managed code; the output is plain MD5, as lowercase or
    // uppercase hex from computeHex.
    public static class CPLLCMD5
    {
        /// <summary>
        /// Optional trace hook; because Transform also reports through it, a set hook fires once
        /// per 64-byte block, which adds cost on large inputs.
        /// </summary>
        public static Action<string> onConsole;

        // RFC 1321 round constants K[i], and the per-round left-rotate amounts.
        static readonly uint[] sines = {
            0xd76aa478u, 0xe8c7b756u, 0x242070dbu, 0xc1bdceeeu,
            0xf57c0fafu, 0x4787c62au, 0xa8304613u, 0xfd469501u,
            0x698098d8u, 0x8b44f7afu, 0xffff5bb1u, 0x895cd7beu,
            0x6b901122u, 0xfd987193u, 0xa679438eu, 0x49b40821u,
            0xf61e2562u, 0xc040b340u, 0x265e5a51u, 0xe9b6c7aau,
            0xd62f105du, 0x02441453u, 0xd8a1e681u, 0xe7d3fbc8u,
            0x21e1cde6u, 0xc33707d6u, 0xf4d50d87u, 0x455a14edu,
            0xa9e3e905u, 0xfcefa3f8u, 0x676f02d9u, 0x8d2a4c8au,
            0xfffa3942u, 0x8771f681u, 0x6d9d6122u, 0xfde5380cu,
            0xa4beea44u, 0x4bdecfa9u, 0xf6bb4b60u, 0xbebfbc70u,
            0x289b7ec6u, 0xeaa127fau, 0xd4ef3085u, 0x04881d05u,
            0xd9d4d039u, 0xe6db99e5u, 0x1fa27cf8u, 0xc4ac5665u,
            0xf4292244u, 0x432aff97u, 0xab9423a7u, 0xfc93a039u,
            0x655b59c3u, 0x8f0ccc92u, 0xffeff47du, 0x85845dd1u,
            0x6fa87e4fu, 0xfe2ce6e0u, 0xa3014314u, 0x4e0811a1u,
            0xf7537e82u, 0xbd3af235u, 0x2ad7d2bbu, 0xeb86d391u
        };

        /// <summary>
        /// Four rotate amounts per 16-round group, indexed by round alongside sines.
        /// </summary>
        static readonly int[] shifts = {
            7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
            5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
            4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
            6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
        };

        public static byte[] compute(byte[] data)
        {
            onConsole?.Invoke(string.Format(ap.le(995160105), data != null ? data.Length : 0));
            // A null array is hashed as empty input, which still yields a full digest from one
            // padded block.
            if (data == null) data = new byte[0];
            return compute(data, 0, data.Length);
        }

        public static byte[] compute(byte[] data, int offset, int count)
        {
            onConsole?.Invoke(string.Format(ap.le(995160264), count, offset));
            if (data == null) data = new byte[0];
            // The bound is written as offset > Length - count so offset + count cannot overflow;
            // for example, Length 10, offset 8, count 5 gives 8 > 5 and throws.
            if (offset < 0 || count < 0 || offset > data.Length - count) throw new ArgumentException(ap.le(995160208));

            // RFC 1321 initial state A, B, C, D
            uint[] state = new uint[] { 0x67452301, 0xefcdab89, 0x98badcfe, 0x10325476 };

            // Current 16-word block
            uint[] block = new uint[16];

            // Number of whole 64-byte blocks
            int fullBlocks = count / 64;

            // Bytes left over after the whole blocks
            int remainder;
            // For count 120 there is one whole block and a remainder of 56.
            remainder = count % 64;

            int i;
            // Whole blocks are read straight from the caller's array at their offsets, without
            // copying.
            for (i = 0; i < fullBlocks; i++) Transform(state, block, data, offset + i * 64);

            int j;
            byte[] padded;
            // The tail needs the 0x80 byte plus 8 length bytes, so remainder 55 fits one block and
            // remainder 56, as in the count 120 case, needs 128 bytes.
            padded = new byte[remainder < 56 ? 64 : 128];


            // The length of the message being hashed in bits - NOT the padded result.
            ulong bitLength = (ulong)count * 8;


            Buffer.BlockCopy(data, offset + fullBlocks * 64, padded, 0, remainder);

            // Index remainder is at most 63 and always inside padded; the bytes after it stay zero
            // from allocation.
            padded[remainder] = 0x80;

            // Message length, little-endian, in the last 8 bytes
            for (j = 0; j < 8; j++) padded[padded.Length - 8 + j] = (byte)(bitLength >> (8 * j));

            // Final block(s)
            for (int k = 0; k < padded.Length; k += 64) Transform(state, block, padded, k);

            byte[] hash;
            hash = new byte[16];

            int l;
            // Byte l comes from word l/4, shifted by 8*(l%4); for example, l = 5 takes bits 8–15
            // of state[1].
            for (l = 0; l < 16; l++) hash[l] = (byte)(state[l / 4] >> (8 * (l % 4)));

            return hash;
        }

        public static string computeHex(byte[] data, bool upper = false)
        {
            onConsole?.Invoke(string.Format(ap.le(995160245), data != null ? data.Length : 0));
            byte[] hash = compute(data);

            System.Text.StringBuilder sb = new System.Text.StringBuilder(32);
            foreach (byte b in hash)
                sb.Append(b.ToString(upper ? ap.le(995099349) : ap.le(995108998)));
            return sb.ToString();
        }

        public static string computeHex(string text, bool upper = false)
        {
            // Null text is hashed as the empty string.
            onConsole?.Invoke(ap.le(995160409) + (text != null ? text.Length : 0) + ap.le(995107652));
            // Text is hashed as UTF-8.
            return computeHex(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty), upper);
        }


        // --------------------------------------------------------------------------
        // One 64-byte block of `data` at `offset` into `state`.
        private static void Transform(uint[] state, uint[] block, byte[] data, int offset)
        {
            onConsole?.Invoke(string.Format(ap.le(995160437), offset));
            int round;

            uint b, c, d, f;

            // Little-endian 32-bit words of the block
            int word;
            for (word = 0; word < 16; word++)
            {
                int i = offset + word * 4;

                // Assembles each word little-endian, so data[i] is the low byte.
                block[word] = data[i + 0] |
                    ((uint)data[i + 1] << 8) |
                    ((uint)data[i + 2] << 16) |
                    ((uint)data[i + 3] << 24);
            }

            int g;

            uint a = state[0];
            b = state[1];
            c = state[2];
            d = state[3];

            for (round = 0; round < 64; round++)
            {
                // g picks the message word per group; for example, round 17 gives 86&15 = 6, round
                // 33 gives 104&15 = 8 and round 50 gives 350&15 = 14.
                if      (round < 16) { f = b & c | ~b & d; g = round; }
                else if (round < 32) { f = d & b | ~d & c; g = (5 * round + 1) & 15; }
                else if (round < 48) { f = b ^ c ^ d;      g = (3 * round + 5) & 15; }
                else                 { f = c ^ (b | ~d);   g = (7 * round) & 15; }

                f = f + a + sines[round] + block[g];

                a = d;
                d = c;
                c = b;
                // Rotate-left of f by a shift between 4 and 23, so the right shift by 32 minus
                // that amount stays within range.
                b += (f << shifts[round]) | (f >> (32 - shifts[round]));
            }

            // Adding rather than assigning carries each block's result into the next, so state
            // must persist across calls for one message.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
        }
    }
}
