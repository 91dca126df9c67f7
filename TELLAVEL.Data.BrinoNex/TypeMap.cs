/*
 * Holds two kinds of instance. The static entries are immutable and built by the private
 * constructor. Tables come from the internal constructor, and their only state is _udtAsBytes.
 * Every lookup, from an IfxType, DbType, .NET type or SQL type, returns one of the static entries.
 * Only the user-defined-type choice depends on the table, so a table set to "bytes" hands out the
 * byte[] entry. Clone copies that flag into a fresh table, so changing the format on one table
 * leaves the other unchanged. ToManaged is meant to be called on an entry, since on a table _type
 * is null.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Data;
    using System.Globalization;

    /// <summary>
    /// One mapping between a provider type, a DbType, a .NET type, an SQL type and the C type its
    /// values travel in; and, as the table a connection owns and each command clones, the lookups
    /// over those mappings with the command's user-defined-type format.
    /// </summary>
    internal sealed class TypeMap
    {
        /// <summary>
        /// These five fields are set only on the static entries; on a table they keep their default
        /// values.
        /// </summary>
        internal readonly IfxType _ifxType;
        internal readonly DbType _dbType;
        internal readonly Type _type;
        internal readonly Ifx32.SQL_TYPE _sql_type;
        internal readonly Ifx32.SQL_C _sql_c;

        // Text types other than NVarChar travel as bytes in the database locale's code set, so a
        // batch insert can write them; NVarChar travels as UTF-16.
        static readonly TypeMap _bigInt = new TypeMap(IfxType.BigInt, DbType.Int64, typeof(long), Ifx32.SQL_TYPE.BIGINT, Ifx32.SQL_C.SBIGINT);
        static readonly TypeMap _integer = new TypeMap(IfxType.Integer, DbType.Int32, typeof(int), Ifx32.SQL_TYPE.INTEGER, Ifx32.SQL_C.SLONG);
        static readonly TypeMap _smallInt = new TypeMap(IfxType.SmallInt, DbType.Int16, typeof(short), Ifx32.SQL_TYPE.SMALLINT, Ifx32.SQL_C.SSHORT);
        /// <summary>
        /// Decimal values travel in the CHAR C type, that is, as text.
        /// </summary>
        static readonly TypeMap _decimal = new TypeMap(IfxType.Decimal, DbType.Decimal, typeof(decimal), Ifx32.SQL_TYPE.DECIMAL, Ifx32.SQL_C.CHAR);
        static readonly TypeMap _float = new TypeMap(IfxType.Float, DbType.Double, typeof(double), Ifx32.SQL_TYPE.DOUBLE, Ifx32.SQL_C.DOUBLE);
        static readonly TypeMap _smallFloat = new TypeMap(IfxType.SmallFloat, DbType.Single, typeof(float), Ifx32.SQL_TYPE.REAL, Ifx32.SQL_C.REAL);
        static readonly TypeMap _boolean = new TypeMap(IfxType.Boolean, DbType.Boolean, typeof(bool), Ifx32.SQL_TYPE.BIT, Ifx32.SQL_C.BIT);
        static readonly TypeMap _char = new TypeMap(IfxType.Char, DbType.StringFixedLength, typeof(string), Ifx32.SQL_TYPE.CHAR, Ifx32.SQL_C.CHAR);
        static readonly TypeMap _varChar = new TypeMap(IfxType.VarChar, DbType.String, typeof(string), Ifx32.SQL_TYPE.VARCHAR, Ifx32.SQL_C.CHAR);
        static readonly TypeMap _nVarChar = new TypeMap(IfxType.NVarChar, DbType.String, typeof(string), Ifx32.SQL_TYPE.WVARCHAR, Ifx32.SQL_C.WCHAR);
        static readonly TypeMap _lVarChar = new TypeMap(IfxType.LVarChar, DbType.String, typeof(string), Ifx32.SQL_TYPE.VARCHAR, Ifx32.SQL_C.CHAR);
        static readonly TypeMap _text = new TypeMap(IfxType.Text, DbType.String, typeof(string), Ifx32.SQL_TYPE.WLONGVARCHAR, Ifx32.SQL_C.WCHAR);
        static readonly TypeMap _clob = new TypeMap(IfxType.Clob, DbType.String, typeof(string), Ifx32.SQL_TYPE.WLONGVARCHAR, Ifx32.SQL_C.WCHAR);
        static readonly TypeMap _byte = new TypeMap(IfxType.Byte, DbType.Binary, typeof(byte[]), Ifx32.SQL_TYPE.LONGVARBINARY, Ifx32.SQL_C.BINARY);
        static readonly TypeMap _blob = new TypeMap(IfxType.Blob, DbType.Binary, typeof(byte[]), Ifx32.SQL_TYPE.LONGVARBINARY, Ifx32.SQL_C.BINARY);
        static readonly TypeMap _date = new TypeMap(IfxType.Date, DbType.Date, typeof(DateTime), Ifx32.SQL_TYPE.TYPE_DATE, Ifx32.SQL_C.TYPE_DATE);
        static readonly TypeMap _dateTime = new TypeMap(IfxType.DateTime, DbType.DateTime, typeof(DateTime), Ifx32.SQL_TYPE.TYPE_TIMESTAMP, Ifx32.SQL_C.TYPE_TIMESTAMP);
        /// <summary>
        /// Cursor shares BigInt's DbType, .NET type, SQL type and C type, but has its own IfxType
        /// so that FromIfxType can find it.
        /// </summary>
        static readonly TypeMap _cursor = new TypeMap(IfxType.Cursor, DbType.Int64, typeof(long), Ifx32.SQL_TYPE.BIGINT, Ifx32.SQL_C.SBIGINT);
        /// <summary>
        /// The two user-defined-type entries are kept out of _maps; the Udt property picks between
        /// them.
        /// </summary>
        static readonly TypeMap _udtString = new TypeMap(IfxType.Udt, DbType.String, typeof(string), Ifx32.SQL_TYPE.UDT_VARYING, Ifx32.SQL_C.WCHAR);
        static readonly TypeMap _udtBytes = new TypeMap(IfxType.Udt, DbType.Binary, typeof(byte[]), Ifx32.SQL_TYPE.UDT_VARYING, Ifx32.SQL_C.BINARY);

        /// <summary>
        /// FromIfxType searches this array in order. Each IfxType except Udt has exactly one entry,
        /// so the first match is the only one.
        /// </summary>
        static readonly TypeMap[] _maps =
        {
            _bigInt, _integer, _smallInt, _decimal, _float, _smallFloat, _boolean, _char, _varChar, _nVarChar,
            _lVarChar, _text, _clob, _byte, _blob, _date, _dateTime, _cursor
        };

        /// <summary>
        /// False selects the string entry for user-defined types, true the byte[] entry.
        /// </summary>
        bool _udtAsBytes;

        /// <summary>
        /// A table: user-defined types map to string until SetUserDefinedTypeMaps says otherwise.
        /// </summary>
        internal TypeMap()
        {
        }

        TypeMap(IfxType ifxType, DbType dbType, Type type, Ifx32.SQL_TYPE sqlType, Ifx32.SQL_C sqlC)
        {
            _ifxType = ifxType;
            _dbType = dbType;
            _type = type;
            _sql_type = sqlType;
            _sql_c = sqlC;
        }

        internal TypeMap Clone()
        {
            TypeMap clone = new TypeMap();
            clone._udtAsBytes = _udtAsBytes;
            return clone;
        }

        /// <summary>
        /// "bytes" maps user-defined types to byte[] and DbType.Binary; null, "" or "string" to
        /// string and DbType.String. Case is ignored.
        /// </summary>
        internal void SetUserDefinedTypeMaps(string format)
        {
            // Null and empty count as "string". For example, "" and "STRING" set false, "Bytes"
            // sets true, and "binary" throws and leaves the flag unchanged.
            if (String.IsNullOrEmpty(format) || String.Equals(format, "string", StringComparison.OrdinalIgnoreCase))
            {
                _udtAsBytes = false;
            }
            else if (String.Equals(format, "bytes", StringComparison.OrdinalIgnoreCase))
            {
                _udtAsBytes = true;
            }
            else
            {
                throw new ArgumentException("UserDefinedTypeFormat must be \"bytes\" or \"string\".", "format");
            }
        }

        TypeMap Udt
        {
            get { return _udtAsBytes ? _udtBytes : _udtString; }
        }

        internal TypeMap FromIfxType(IfxType ifxType)
        {
            if (IfxType.Udt == ifxType)
            {
                return Udt;
            }
            // Array.Find returns null when nothing matches, which can happen only for a value
            // outside the enum.
            return Array.Find(_maps, delegate(TypeMap map) { return map._ifxType == ifxType; });
        }

        /// <summary>
        /// Several DbTypes fold onto one entry: Byte and SByte to SmallInt, Currency and VarNumeric
        /// to Decimal, DateTime2 to DateTime, and both fixed-length string types to Char. Any other
        /// value, including String, AnsiString, Guid and Time, falls to VarChar. So this lookup
        /// never returns NVarChar, LVarChar, Text, Clob, Blob, Cursor or a user-defined type.
        /// </summary>
        internal TypeMap FromDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Int64: return _bigInt;
                case DbType.Int32: return _integer;
                case DbType.Int16:
                case DbType.Byte:
                case DbType.SByte: return _smallInt;
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric: return _decimal;
                case DbType.Double: return _float;
                case DbType.Single: return _smallFloat;
                case DbType.Boolean: return _boolean;
                case DbType.StringFixedLength:
                case DbType.AnsiStringFixedLength: return _char;
                case DbType.Binary: return _byte;
                case DbType.Date: return _date;
                case DbType.DateTime:
                case DbType.DateTime2: return _dateTime;
                default: return _varChar;
            }
        }

        /// <summary>
        /// byte[] has to be caught here, because its TypeCode is Object, which DbTypeOf turns into
        /// String and so VarChar. Everything else goes from TypeCode to DbType to entry. For
        /// example, typeof(byte) gives TypeCode.Byte, then DbType.Int16, then SmallInt. A null type
        /// reaches TypeCode.Empty and so VarChar.
        /// </summary>
        internal TypeMap FromSystemType(Type type)
        {
            if (typeof(byte[]) == type)
            {
                return _byte;
            }
            if (typeof(char[]) == type || typeof(string) == type)
            {
                return _varChar;
            }
            return FromDbType(DbTypeOf(Type.GetTypeCode(type)));
        }

        /// <summary>
        /// Unsigned integers, Char, Empty, DBNull and Object all fall to DbType.String.
        /// </summary>
        static DbType DbTypeOf(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int16:
                case TypeCode.Byte:
                case TypeCode.SByte: return DbType.Int16;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.DateTime: return DbType.DateTime;
                default: return DbType.String;
            }
        }

        /// <summary>
        /// A value read from the database, as this mapping's .NET type.
        /// </summary>
        internal object ToManaged(object value)
        {
            // Returns the value unchanged when its runtime type already matches. Otherwise it
            // converts with the invariant culture: an int read for the BigInt entry becomes a
            // long, and the string "1.5" for Decimal parses with '.' whatever the thread's
            // culture. A null value throws at GetType.
            return (_type == value.GetType()) ? value : Convert.ChangeType(value, _type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The mapping of a column or parameter the database describes with an SQL type.
        /// </summary>
        internal TypeMap FromSqlType(Ifx32.SQL_TYPE sqlType)
        {
            // NUMERIC goes to Decimal and FLOAT to the double entry. UDT_BLOB and UDT_CLOB get
            // Blob and Clob, while UDT_FIXED and UDT_VARYING follow the table's format. Any type
            // not listed, such as CHAR, VARCHAR, WVARCHAR or the long text types, falls to
            // NVarChar, so those columns read back as string.
            switch (sqlType)
            {
                case Ifx32.SQL_TYPE.BIGINT: return _bigInt;
                case Ifx32.SQL_TYPE.INTEGER: return _integer;
                case Ifx32.SQL_TYPE.SMALLINT:
                case Ifx32.SQL_TYPE.TINYINT: return _smallInt;
                case Ifx32.SQL_TYPE.NUMERIC:
                case Ifx32.SQL_TYPE.DECIMAL: return _decimal;
                case Ifx32.SQL_TYPE.FLOAT:
                case Ifx32.SQL_TYPE.DOUBLE: return _float;
                case Ifx32.SQL_TYPE.REAL: return _smallFloat;
                case Ifx32.SQL_TYPE.BIT: return _boolean;
                case Ifx32.SQL_TYPE.BINARY:
                case Ifx32.SQL_TYPE.VARBINARY:
                case Ifx32.SQL_TYPE.LONGVARBINARY: return _byte;
                case Ifx32.SQL_TYPE.UDT_BLOB: return _blob;
                case Ifx32.SQL_TYPE.UDT_CLOB: return _clob;
                case Ifx32.SQL_TYPE.UDT_FIXED:
                case Ifx32.SQL_TYPE.UDT_VARYING: return Udt;
                case Ifx32.SQL_TYPE.TYPE_DATE: return _date;
                case Ifx32.SQL_TYPE.TYPE_TIMESTAMP: return _dateTime;
                default: return _nVarChar;
            }
        }
    }
}
