using System;

namespace SOLNOTEC.Support
{
    public static partial class SOLNOTECPem
    {
        /// <summary>DER cursor: each call reads one element at the position and moves past it (read enters it).</summary>
        private sealed partial class DerReader
        {
            /// <summary>Expects tag and moves into its content.</summary>
            public void read(int tag)
            {
                header(tag);
            }

            /// <summary>One INTEGER, without its leading zero sign bytes.</summary>
            public byte[] integer()
            {
                var value = raw(0x02);
                int skip = 0;
                while (skip < value.Length - 1 && value[skip] == 0) skip++;
                if (skip == 0) return value;
                var result = new byte[value.Length - skip];
                Buffer.BlockCopy(value, skip, result, 0, result.Length);
                return result;
            }

            /// <summary>Skips one SEQUENCE.</summary>
            public void seq()
            {
                raw(0x30);
            }

            /// <summary>The content of the next element, which must carry tag.</summary>
            public byte[] raw(int tag)
            {
                int length = header(tag);
                var result = new byte[length];
                Buffer.BlockCopy(data, at, result, 0, length);
                at += length;
                return result;
            }

            /// <summary>Reads the tag and length; returns the content length with at on the content.</summary>
            private int header(int tag)
            {
                if (at >= data.Length || data[at] != tag) throw new FormatException(string.Format("DER: expected tag 0x{0:x2} at {1}", tag, at));
                at++;
                int length = next();
                if (length >= 0x80)
                {
                    int bytes = length & 0x7f;
                    if (bytes == 0 || bytes > 4) throw new FormatException("DER: bad length at " + at);
                    length = 0;
                    for (int i = 0; i < bytes; i++) length = (length << 8) | next();
                }
                if (length < 0 || length > data.Length - at) throw new FormatException("DER: length past the end at " + at);
                return length;
            }

            private int next()
            {
                if (at >= data.Length) throw new FormatException("DER: unexpected end");
                return data[at++];
            }
        }
    }
}
