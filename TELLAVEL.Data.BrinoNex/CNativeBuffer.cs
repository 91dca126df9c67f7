namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Unmanaged memory that the call-level interface reads parameter values from and writes
    /// column and output values into, in the layout of the C types.
    /// </summary>
    internal sealed class CNativeBuffer : IDisposable
    {
        IntPtr _address;
        int _length;

        internal CNativeBuffer(int size)
        {
            Allocate(size);
        }

        internal IntPtr Address
        {
            get { return _address; }
        }

        internal int Length
        {
            get { return _length; }
        }

        void Allocate(int size)
        {
            _length = Math.Max(size, 1);
            _address = Marshal.AllocHGlobal(_length);
            Marshal.Copy(new byte[_length], 0, _address, _length);
        }

        /// <summary>
        /// Grows the buffer to hold at least size bytes; the contents are not kept.
        /// </summary>
        internal void EnsureAlloc(int size)
        {
            if (size > _length)
            {
                Dispose();
                Allocate(size);
            }
        }

        public void Dispose()
        {
            if (IntPtr.Zero != _address)
            {
                Marshal.FreeHGlobal(_address);
                _address = IntPtr.Zero;
            }
        }

        internal static IntPtr IntPtrOffset(IntPtr pointer, int offset)
        {
            return pointer + offset;
        }

        /// <summary>
        /// The bytes a text or binary value takes as the given C type; null for fixed-size types.
        /// </summary>
        internal static byte[] GetBytes(object value, Ifx32.SQL_C sqlC, Encoding encoding)
        {
            switch (sqlC)
            {
                case Ifx32.SQL_C.BINARY:
                    return (byte[])value;
                case Ifx32.SQL_C.CHAR:
                case Ifx32.SQL_C.WCHAR:
                    char[] chars = value as char[];
                    string text = (null != chars) ? new string(chars) : Convert.ToString(value, CultureInfo.InvariantCulture);
                    return (Ifx32.SQL_C.WCHAR == sqlC ? Encoding.Unicode : encoding).GetBytes(text);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes a value as the given C type at offset and returns its length in bytes. Text and
        /// binary values come as the bytes GetBytes gave.
        /// </summary>
        internal int MarshalToNative(int offset, object value, byte[] bytes, Ifx32.SQL_C sqlC)
        {
            IntPtr p = _address + offset;
            switch (sqlC)
            {
                case Ifx32.SQL_C.SBIGINT:
                    Marshal.WriteInt64(p, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return 8;
                case Ifx32.SQL_C.SLONG:
                    Marshal.WriteInt32(p, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    return 4;
                case Ifx32.SQL_C.SSHORT:
                    Marshal.WriteInt16(p, Convert.ToInt16(value, CultureInfo.InvariantCulture));
                    return 2;
                case Ifx32.SQL_C.DOUBLE:
                    Marshal.WriteInt64(p, BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                    return 8;
                case Ifx32.SQL_C.REAL:
                    Marshal.WriteInt32(p, BitConverter.SingleToInt32Bits(Convert.ToSingle(value, CultureInfo.InvariantCulture)));
                    return 4;
                case Ifx32.SQL_C.BIT:
                    Marshal.WriteByte(p, Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0);
                    return 1;
                case Ifx32.SQL_C.TYPE_DATE:
                case Ifx32.SQL_C.TYPE_TIMESTAMP:
                    // SQL_DATE_STRUCT: year, month, day; SQL_TIMESTAMP_STRUCT adds hour, minute,
                    // second and the fraction in nanoseconds.
                    DateTime d = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    Marshal.WriteInt16(p, 0, (short)d.Year);
                    Marshal.WriteInt16(p, 2, (short)d.Month);
                    Marshal.WriteInt16(p, 4, (short)d.Day);
                    if (Ifx32.SQL_C.TYPE_DATE == sqlC)
                    {
                        return 6;
                    }
                    Marshal.WriteInt16(p, 6, (short)d.Hour);
                    Marshal.WriteInt16(p, 8, (short)d.Minute);
                    Marshal.WriteInt16(p, 10, (short)d.Second);
                    Marshal.WriteInt32(p, 12, (int)(d.Ticks % TimeSpan.TicksPerSecond * 100));
                    return 16;
                default:
                    Marshal.Copy(bytes, 0, p, bytes.Length);
                    return bytes.Length;
            }
        }

        /// <summary>
        /// Reads a value of the given C type at offset; length is the byte count of text and
        /// binary values.
        /// </summary>
        internal object MarshalToManaged(int offset, Ifx32.SQL_C sqlC, int length, Encoding encoding)
        {
            IntPtr p = _address + offset;
            switch (sqlC)
            {
                case Ifx32.SQL_C.SBIGINT:
                    return Marshal.ReadInt64(p);
                case Ifx32.SQL_C.SLONG:
                    return Marshal.ReadInt32(p);
                case Ifx32.SQL_C.SSHORT:
                    return Marshal.ReadInt16(p);
                case Ifx32.SQL_C.DOUBLE:
                    return BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p));
                case Ifx32.SQL_C.REAL:
                    return BitConverter.Int32BitsToSingle(Marshal.ReadInt32(p));
                case Ifx32.SQL_C.BIT:
                    return 0 != Marshal.ReadByte(p);
                case Ifx32.SQL_C.TYPE_DATE:
                    return new DateTime(Marshal.ReadInt16(p, 0), Marshal.ReadInt16(p, 2), Marshal.ReadInt16(p, 4));
                case Ifx32.SQL_C.TYPE_TIMESTAMP:
                    return new DateTime(Marshal.ReadInt16(p, 0), Marshal.ReadInt16(p, 2), Marshal.ReadInt16(p, 4),
                        Marshal.ReadInt16(p, 6), Marshal.ReadInt16(p, 8), Marshal.ReadInt16(p, 10)).AddTicks(Marshal.ReadInt32(p, 12) / 100);
                default:
                    byte[] bytes = new byte[length];
                    Marshal.Copy(p, bytes, 0, length);
                    return GetValue(bytes, sqlC, encoding);
            }
        }

        /// <summary>
        /// The bytes of a text or binary value of the C type that the buffer holds, from the length
        /// the interface reported: a longer value, or SQL_NO_TOTAL (-4), fills the buffer less the
        /// terminator.
        /// </summary>
        internal int GetValueLength(long length, Ifx32.SQL_C sqlC)
        {
            int room = _length - ((Ifx32.SQL_C.WCHAR == sqlC) ? 2 : (Ifx32.SQL_C.CHAR == sqlC ? 1 : 0));
            return (0 > length || length > room) ? room : (int)length;
        }

        /// <summary>
        /// The value a text or binary C type's bytes hold: the reverse of GetBytes.
        /// </summary>
        internal static object GetValue(byte[] bytes, Ifx32.SQL_C sqlC, Encoding encoding)
        {
            if (Ifx32.SQL_C.BINARY == sqlC)
            {
                return bytes;
            }
            return (Ifx32.SQL_C.WCHAR == sqlC ? Encoding.Unicode : encoding).GetString(bytes);
        }

        /// <summary>
        /// Writes one row's value for row-wise parameter binding: the data at dataOffset and its
        /// pointer-sized length or null indicator at lenOffset.
        /// </summary>
        internal void MarshalToNativeRowBinding(object value, IfxType ifxType, Ifx32.SQL_C sqlC, byte precision, int columnSize, Encoding encoding, int dataOffset, int lenOffset)
        {
            if (null == value || DBNull.Value == value)
            {
                Marshal.WriteIntPtr(_address + lenOffset, (IntPtr)(-1));
                return;
            }
            byte[] bytes = GetBytes(value, sqlC, encoding);
            if (null != bytes && bytes.Length > columnSize)
            {
                throw new ArgumentException("A " + ifxType + " value of " + bytes.Length + " bytes does not fit its column of " + columnSize + " bytes.");
            }
            Marshal.WriteIntPtr(_address + lenOffset, (IntPtr)MarshalToNative(dataOffset, value, bytes, sqlC));
        }
    }
}
