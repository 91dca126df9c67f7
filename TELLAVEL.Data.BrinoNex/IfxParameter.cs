/*
 * Holds one command parameter and binds it to a statement through SQLBindParameter. Its mapping
 * comes from GetTypeMap, which prefers a type set explicitly, then the type of Value, then the
 * string mapping. Bind encodes Value, sizes and fills the native value buffer, writes the length
 * or -1 for null into the length buffer and binds both. The map used is kept in _boundMap, which
 * GetOutputValue needs after execution to copy an output value back into Value. ClearBinding and
 * Clone drop that map, and PerformRowBinding binds row memory that the caller supplies.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlTypes;
    using System.Runtime.InteropServices;
    using System.Text;

    public sealed class IfxParameter : DbParameter, ICloneable
    {
        /// <summary>
        /// Used when no command or command table is given, and for turning a DbType into an
        /// IfxType.
        /// </summary>
        static readonly TypeMap _defaultTable = new TypeMap();
        static readonly Encoding _utf8 = new UTF8Encoding(false);

        string _parameterName = String.Empty;
        string _sourceColumn = String.Empty;
        ParameterDirection _direction = ParameterDirection.Input;
        DataRowVersion _sourceVersion = DataRowVersion.Current;
        bool _isNullable;
        bool _sourceColumnNullMapping;
        int _size;
        byte _precision;
        byte _scale;
        IfxType _ifxType;
        bool _typeSet;
        internal object userValue;
        /// <summary>
        /// The map of the last Bind; null means the parameter is not bound, and GetOutputValue then
        /// leaves Value unchanged.
        /// </summary>
        TypeMap _boundMap;

        public IfxParameter()
        {
        }

        /// <summary>
        /// The type set through IfxType or DbType; unset, the type of Value, and VarChar for none.
        /// </summary>
        TypeMap GetTypeMap(IfxCommand command)
        {
            TypeMap table = (null != command && null != command.MappingTable) ? command.MappingTable : _defaultTable;
            if (_typeSet)
            {
                return table.FromIfxType(_ifxType);
            }
            // Null and DBNull carry no type, so both fall through to the String mapping.
            if (null != userValue && DBNull.Value != userValue)
            {
                return table.FromSystemType(userValue.GetType());
            }
            return table.FromDbType(DbType.String);
        }

        public IfxType IfxType
        {
            // Reads through GetTypeMap with no command, so with no type set this reports the
            // default table's mapping for Value's current type.
            get { return GetTypeMap(null)._ifxType; }
            set
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                _ifxType = value;
                _typeSet = true;
                if(tracer != null) tracer.ApiExit();
            }
        }

        public override DbType DbType
        {
            get { return GetTypeMap(null)._dbType; }
            // Stored as the IfxType the default table maps to, so reading DbType back returns that
            // mapping's DbType.
            set { IfxType = _defaultTable.FromDbType(value)._ifxType; }
        }

        public override void ResetDbType()
        {
            // _ifxType keeps its value, but with _typeSet false the type comes from Value again.
            _typeSet = false;
        }

        public override ParameterDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public override bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        public override string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value ?? String.Empty; }
        }

        public override byte Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }

        public override byte Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public override int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public override string SourceColumn
        {
            get { return _sourceColumn; }
            set { _sourceColumn = value ?? String.Empty; }
        }

        public override bool SourceColumnNullMapping
        {
            get { return _sourceColumnNullMapping; }
            set { _sourceColumnNullMapping = value; }
        }

        public override DataRowVersion SourceVersion
        {
            get { return _sourceVersion; }
            set { _sourceVersion = value; }
        }

        public override object Value
        {
            get { return userValue; }
            set
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                userValue = value;
                if(tracer != null) tracer.ApiExit();
            }
        }

        object ICloneable.Clone()
        {
            // MemberwiseClone shares Value's object with the original; the clone stays unbound
            // until its own Bind.
            IfxParameter clone = (IfxParameter)MemberwiseClone();
            clone._boundMap = null;
            return clone;
        }

        public override string ToString()
        {
            return _parameterName;
        }

        /// <summary>
        /// The value as the database takes it (null for no value) and the mapping it travels in.
        /// </summary>
        internal object GetOdbcValueAndTypeMap(IntPtr stmt, IfxCommand command, short ordinal, out TypeMap typeMap)
        {
            typeMap = GetTypeMap(command);
            // Output and return-value parameters send no value, and DBNull becomes null, which
            // Bind writes as the NULL indicator.
            if (ParameterDirection.Output == _direction || ParameterDirection.ReturnValue == _direction || DBNull.Value == userValue)
            {
                return null;
            }
            return userValue;
        }

        internal byte GetParameterPrecision(object value)
        {
            // A decimal supplies its own precision through SqlDecimal; example: 123.45m has
            // precision 5 and scale 2. Any other value uses the Precision property.
            return (value is decimal) ? new SqlDecimal((decimal)value).Precision : _precision;
        }

        byte GetParameterScale(object value)
        {
            return (value is decimal) ? new SqlDecimal((decimal)value).Scale : _scale;
        }

        static short InputOutputType(ParameterDirection direction)
        {
            // These are the call-level interface codes for input (1), input-output (2) and output
            // (4); Input and any other direction bind as input.
            switch (direction)
            {
                case ParameterDirection.InputOutput: return 2;
                case ParameterDirection.Output:
                // SQLBindParameter takes no SQL_RETURN_VALUE (5): a return value binds as output.
                case ParameterDirection.ReturnValue: return 4;
                default: return 1;
            }
        }

        /// <summary>
        /// Writes the value into the command's buffers for this parameter and binds them.
        /// </summary>
        internal void Bind(IfxDataReader reader, IntPtr stmt, IfxCommand command, short ordinal, CNativeBuffer value, CNativeBuffer lenInd)
        {
            TypeMap map;
            object odbcValue = GetOdbcValueAndTypeMap(stmt, command, ordinal, out map);
            byte[] bytes = (null == odbcValue) ? null : CNativeBuffer.GetBytes(odbcValue, map._sql_c, _utf8);
            // The column size is the larger of Size and the encoded length; example: Size 10 and a
            // 24-byte value give 24.
            int columnSize = Math.Max(_size, null == bytes ? 0 : bytes.Length);
            // Example: a 6-byte value with Size 0 gets max(6, 4000 × 2) + 2 = 8002 bytes, and with
            // Size 100 it gets 202.
            if (null != bytes || Ifx32.SQL_C.CHAR == map._sql_c || Ifx32.SQL_C.WCHAR == map._sql_c || Ifx32.SQL_C.BINARY == map._sql_c)
            {
                // Text and binary output values get room for the size set, or 4000 characters,
                // and the terminator.
                value.EnsureAlloc(Math.Max(null == bytes ? 0 : bytes.Length, (0 < _size ? _size : 4000) * 2) + 2);
            }
            else
            {
                // A null of a fixed-size C type gets a 16-byte buffer to receive an output value.
                value.EnsureAlloc(16);
            }
            // -1 is the NULL indicator; otherwise MarshalToNative returns the length written,
            // which the driver reads from the length buffer at execution.
            int length = (null == odbcValue) ? -1 : value.MarshalToNative(0, odbcValue, bytes, map._sql_c);
            Marshal.WriteIntPtr(lenInd.Address, (IntPtr)length);
            // The size of wide text is counted in characters of two bytes each; example: 24
            // becomes 12.
            if (Ifx32.SQL_C.WCHAR == map._sql_c)
            {
                columnSize /= 2;
            }
            // A DECIMAL binds with its precision as the column size, and a null value uses the
            // Precision property.
            if (Ifx32.SQL_TYPE.DECIMAL == map._sql_type)
            {
                columnSize = GetParameterPrecision(odbcValue);
            }
            // The column size is at least 1; example: a null VARCHAR with Size 0 binds with size
            // 1.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLBindParameter(stmt, (ushort)ordinal, InputOutputType(_direction), (short)map._sql_c, (short)map._sql_type,
                (ulong)Math.Max(columnSize, 1), GetParameterScale(odbcValue), value.Address, (IntPtr)value.Length, lenInd.Address);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                command.Connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }
            _boundMap = map;
        }

        /// <summary>
        /// Copies an Output, InputOutput or ReturnValue parameter's value back into Value.
        /// </summary>
        internal void GetOutputValue(IntPtr stmt, CNativeBuffer value, CNativeBuffer lenInd)
        {
            // Input parameters and unbound ones have nothing to read back.
            if (ParameterDirection.Input == _direction || null == _boundMap)
            {
                return;
            }
            // The length buffer now holds what the driver wrote at execution: -1 for NULL, or else
            // the value's length.
            long length = Marshal.ReadIntPtr(lenInd.Address).ToInt64();
            if (-1 == length)
            {
                userValue = DBNull.Value;
                return;
            }
            // The bytes are read as the bound C type and then mapped to the managed type,
            // overwriting Value.
            userValue = _boundMap.ToManaged(value.MarshalToManaged(0, _boundMap._sql_c, value.GetValueLength(length, _boundMap._sql_c), _utf8));
        }

        internal void ClearBinding()
        {
            _boundMap = null;
        }

        /// <summary>
        /// Binds the first row's slot of a row-wise parameter array for a batch insert.
        /// </summary>
        internal void PerformRowBinding(IntPtr stmt, IfxCommand command, short ordinal, IntPtr data, IntPtr lenInd, int size)
        {
            TypeMap map = GetTypeMap(command);
            // Always binds as input, with size serving as both the column size and the buffer
            // length, and with the Scale property instead of a scale taken from Value.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLBindParameter(stmt, (ushort)ordinal, 1, (short)map._sql_c, (short)map._sql_type,
                (ulong)size, _scale, data, (IntPtr)size, lenInd);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                command.Connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }
        }
    }
}
