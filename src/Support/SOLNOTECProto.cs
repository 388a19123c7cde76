using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Read side of the protocol buffer wire format: a message is a sequence of
    /// (field key, value) pairs where a key is a varint packing the field number
    /// above three bits of wire type. Wire type 0 is a varint, 1 is a 64-bit fixed
    /// value, 2 is length-delimited and 5 is a 32-bit fixed value. A message is
    /// parsed once into values by field number rather than into a generated type.
    /// </summary>
    public class SOLNOTECProto
    {
        /// <summary>
        /// A null array parses as an empty message.
        /// </summary>
        public SOLNOTECProto(byte[] bytes) : this(bytes, 0, bytes != null ? bytes.Length : 0) { }

        /// <summary>Field number -> parsed values, in wire order: varint -> ulong, 32-bit -> fixed32, 64-bit -> fixed64, length-delimited -> byte[].</summary>
        private readonly Dictionary<int, List<object>> fields_ = new Dictionary<int, List<object>>();

        public SOLNOTECProto(byte[] bytes, int offset, int length)
        {
            if (bytes == null) return;
            var at = offset;
            var end = offset + length;
            if (offset < 0 || end > bytes.Length) throw new InvalidDataException("SOLNOTECProto out of range.");
            while (at < end)
            {
                var key = varint(bytes, ref at, end);
                // Something messed up if a field key is bigger than 32-bit.
                if (key >> 32 != 0) throw new InvalidDataException("SOLNOTECProto field key too large.");
                // For example, key 0x1A (26) is field 3, wire type 2.
                var field = (int)(key >> 3);
                var type = (int)(key & 7);
                // Field number 0 is not valid on the wire.
                if (field <= 0) throw new InvalidDataException("SOLNOTECProto field number out of range.");
                object value;
                switch (type)
                {
                    case 0: // varint
                        value = varint(bytes, ref at, end);
                        break;
                    case 1: // 64-bit
                        if (at + 8 > end) throw new InvalidDataException("SOLNOTECProto 64-bit field truncated.");
                        // BitConverter uses host byte order, which matches the little-endian wire
                        // format on little-endian machines.
                        value = new fixed64 { bits = BitConverter.ToUInt64(bytes, at) };
                        at += 8;
                        break;
                    case 5: // 32-bit
                        if (at + 4 > end) throw new InvalidDataException("SOLNOTECProto 32-bit field truncated.");
                        value = new fixed32 { bits = BitConverter.ToUInt32(bytes, at) };
                        at += 4;
                        break;
                    case 2: // LengthDelimited
                        // A length above long.MaxValue turns negative through the cast and is
                        // rejected by the check below, which compares with what is left so it
                        // cannot overflow.
                        var length_ = (long)varint(bytes, ref at, end);
                        if (length_ < 0 || length_ > end - at) throw new InvalidDataException("SOLNOTECProto length-delimited field truncated.");
                        var raw = new byte[length_];
                        // The int cast cannot overflow because length_ is at most end - at.
                        Buffer.BlockCopy(bytes, at, raw, 0, (int)length_);
                        at += (int)length_;
                        value = raw;
                        break;
                    default:
                        throw new InvalidDataException(string.Format("SOLNOTECProto unsupported wire type {0}.", type));
                }
                List<object> list;
                // Repeated occurrences are kept in arrival order; last() returns the final one.
                if (!fields_.TryGetValue(field, out list)) fields_[field] = list = new List<object>();
                list.Add(value);
            }
        }

        /// <summary>Parse, returning null instead of throwing on malformed input.</summary>
        public static SOLNOTECProto tryParse(byte[] bytes)
        {
            // Malformed input of any kind gives null; a null array gives an empty message, not
            // null.
            try { return new SOLNOTECProto(bytes); } catch { return null; }
        }

        /// <summary>Every field number that arrived.</summary>
        public IEnumerable<int> fields { get { return fields_.Keys; } }

        public bool has(int field) { return fields_.ContainsKey(field); }

        /// <summary>Number of occurrences of a repeated field.</summary>
        public int count(int field)
        {
            List<object> list;
            return fields_.TryGetValue(field, out list) ? list.Count : 0;
        }

        /// <summary>The last occurrence - later occurrences override earlier ones.</summary>
        private object last(int field)
        {
            List<object> list;
            return fields_.TryGetValue(field, out list) ? list[list.Count - 1] : null;
        }

        /// <summary>A varint, or the raw bits of a fixed field; 0 when absent.</summary>
        public ulong number(int field)
        {
            var value = last(field);
            // A length-delimited field reads as 0 here.
            return value is ulong ? (ulong)value : value is fixed32 ? ((fixed32)value).bits : value is fixed64 ? ((fixed64)value).bits : 0;
        }

        /// <summary>
        /// Keeps the low 32 bits, so a negative int written as its sign-extended 64-bit varint
        /// reads back unchanged. For example, -1 is written as 0xFFFFFFFFFFFFFFFF and reads back as
        /// -1.
        /// </summary>
        public int integer(int field) { return (int)number(field); }

        public bool flag(int field) { return number(field) != 0; }

        /// <summary>A 32-bit fixed field read back as its IEEE 754 float; a varint is converted by value.</summary>
        public float? single(int field)
        {
            var value = last(field);
            if (value is fixed32) return BitConverter.ToSingle(BitConverter.GetBytes(((fixed32)value).bits), 0);
            // Going through long makes a sign-extended varint read as negative. For example,
            // 0xFFFFFFFFFFFFFFFF gives -1f.
            if (value is ulong) return (float)(long)(ulong)value;
            return null;
        }

        /// <summary>A 64-bit fixed field read back as its IEEE 754 double.</summary>
        public double? real(int field)
        {
            var value = last(field);
            // Unlike single(), a varint gives null here.
            if (!(value is fixed64)) return null;
            return BitConverter.ToDouble(BitConverter.GetBytes(((fixed64)value).bits), 0);
        }

        /// <summary>Raw bytes of a length-delimited field.</summary>
        public byte[] bytes(int field)
        {
            return last(field) as byte[];
        }

        /// <summary>A length-delimited field as UTF-8 text; empty when absent.</summary>
        public string text(int field)
        {
            var value = bytes(field);
            return value != null ? Encoding.UTF8.GetString(value) : string.Empty;
        }

        /// <summary>A nested message that may not have arrived, as an empty parser.</summary>
        public SOLNOTECProto message(int field)
        {
            // Never null. Both a missing field and a malformed one give an empty parser.
            return tryParse(bytes(field) ?? new byte[0]) ?? new SOLNOTECProto(null);
        }

        public List<SOLNOTECProto> messages(int field)
        {
            var list = new List<SOLNOTECProto>();
            List<object> values;
            if (fields_.TryGetValue(field, out values))
                foreach (var value in values)
                    if (value is byte[])
                    {
                        var parser = tryParse((byte[])value);
                        // Malformed entries are dropped, so the list can be shorter than
                        // count(field).
                        if (parser != null) list.Add(parser);
                    }
            return list;
        }

        /// <summary>The values of a repeated varint field, either packed (one length-delimited occurrence holding back to back varints) or one occurrence per element.</summary>
        public List<ulong> numbers(int field)
        {
            var list = new List<ulong>();
            List<object> values;
            if (!fields_.TryGetValue(field, out values)) return list;
            foreach (var value in values)
            {
                if (value is ulong)
                {
                    list.Add((ulong)value);
                    continue;
                }
                var bytes = value as byte[];
                if (bytes == null) continue;
                var at = 0;
                // For a malformed packed payload, the values read before the error are kept and
                // the rest is dropped.
                try { while (at < bytes.Length) list.Add(varint(bytes, ref at, bytes.Length)); }
                catch { }
            }
            return list;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("Proto{");
            foreach (var pair in fields_)
                foreach (var value in pair.Value)
                {
                    if (sb.Length > "Proto{".Length) sb.Append(' ');
                    sb.Append(pair.Key).Append('=');
                    var bytes = value as byte[];
                    if (bytes != null)
                    {
                        // A length-delimited value that parses to at least one field is shown as a
                        // nested message, even if it was text.
                        var message = bytes.Length != 0 ? tryParse(bytes) : null;
                        if (message != null && message.fields_.Count > 0) sb.Append(message);
                        else sb.Append('"').Append(Encoding.UTF8.GetString(bytes)).Append('"');
                    }
                    else if (value is fixed32) sb.Append(BitConverter.ToSingle(BitConverter.GetBytes(((fixed32)value).bits), 0)).Append('f');
                    else if (value is fixed64) sb.Append(BitConverter.ToDouble(BitConverter.GetBytes(((fixed64)value).bits), 0)).Append('d');
                    else sb.Append(value);
                }
            return sb.Append('}').ToString();
        }

        /// <summary>Base-128 varint at bytes[at], advancing at.</summary>
        public static ulong varint(byte[] b, ref int at, int end)
        {
            // A caller's end past the array is clamped to its length.
            end = Math.Min(end, b.Length);
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (at >= end) throw new InvalidDataException("SOLNOTECProto varint truncated.");
                var octet = b[at++];
                value |= ((ulong)(octet & 0x7f)) << shift;
                if ((octet & 0x80) == 0) return value;
                // A varint may use at most 10 bytes, at shifts 0, 7 and so on up to 63. Bits
                // shifted past 64 are dropped.
                if (shift >= 63) throw new InvalidDataException("SOLNOTECProto varint too long.");
            }
        }

        /// <summary>Writes a base-128 varint.</summary>
        public static void writeVarint(Stream s, ulong v)
        {
            // Low 7 bits first, high bit set on every byte but the last. For example, 300 is
            // written as 0xAC 0x02.
            while (v >= 0x80) { s.WriteByte((byte)(v | 0x80)); v >>= 7; }
            s.WriteByte((byte)v);
        }

        /// <summary>Holds a 32-bit fixed field's raw bits, so it stays apart from a varint.</summary>
        private sealed class fixed32 { public uint bits; }

        /// <summary>Holds a 64-bit fixed field's raw bits, so it stays apart from a varint.</summary>
        private sealed class fixed64 { public ulong bits; }
    }

    /// <summary>Builds a protobuf message in wire order and serializes it.</summary>
    public class SOLNOTECProtoWriter
    {
        private readonly System.IO.MemoryStream s_ = new System.IO.MemoryStream();

        public SOLNOTECProtoWriter number(int field, ulong value)
        {
            if (field <= 0) throw new ArgumentOutOfRangeException("field");
            // For example, field 1 gives key 0x08.
            SOLNOTECProto.writeVarint(s_, ((ulong)field) << 3); // wire type 0
            SOLNOTECProto.writeVarint(s_, value);
            return this;
        }

        public SOLNOTECProtoWriter integer(int field, int value)
        {
            // A negative value is sign-extended to 64 bits, so -1 takes ten bytes;
            // SOLNOTECProto.integer() reverses this.
            return number(field, (ulong)value);
        }

        public SOLNOTECProtoWriter flag(int field, bool value)
        {
            return number(field, value ? 1UL : 0UL);
        }

        /// <summary>value's raw bits as a 32-bit fixed field (wire type 5)</summary>
        public SOLNOTECProtoWriter fixed32(int field, uint value)
        {
            SOLNOTECProto.writeVarint(s_, (((ulong)field) << 3) | 5); // wire type 5
            // BitConverter writes in host byte order.
            s_.Write(BitConverter.GetBytes(value), 0, 4);
            return this;
        }

        /// <summary>A float as a 32-bit fixed field (raw IEEE 754).</summary>
        public SOLNOTECProtoWriter single(int field, float value)
        {
            return fixed32(field, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
        }

        /// <summary>A length-delimited field; null is written as empty.</summary>
        public SOLNOTECProtoWriter bytes(int field, byte[] value)
        {
            value = value ?? new byte[0];
            if (field <= 0) throw new ArgumentOutOfRangeException("field");
            SOLNOTECProto.writeVarint(s_, (((ulong)field) << 3) | 2); // wire type 2
            SOLNOTECProto.writeVarint(s_, (ulong)value.Length);
            s_.Write(value, 0, value.Length);
            return this;
        }

        /// <summary>A UTF-8 string field; null is written as empty.</summary>
        public SOLNOTECProtoWriter text(int field, string value)
        {
            return bytes(field, System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>Nests inner's serialized form as a length-delimited field. A null inner is an empty message.</summary>
        public SOLNOTECProtoWriter message(int field, SOLNOTECProtoWriter inner)
        {
            // A null inner becomes a zero-length field.
            return bytes(field, inner != null ? inner.toArray() : null);
        }

        /// <summary>Appends already-serialized field bytes verbatim.</summary>
        public SOLNOTECProtoWriter raw(byte[] fields)
        {
            // The bytes must already be valid encoded fields; nothing checks them.
            if (fields != null) s_.Write(fields, 0, fields.Length);
            return this;
        }

        public byte[] toArray() { return s_.ToArray(); }
    }
}
