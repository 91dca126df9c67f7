/*
 * Serves rows from a native call-level statement handle as a forward-only DbDataReader. Columns
 * are described lazily through Columns and LoadColumns, and each description also resets the
 * per-result row state and adds the row count of a result without columns to RecordsAffected. Read
 * fetches a row and copies every column into _values through FetchValue, so the typed getters only
 * convert objects that were already fetched. MoreResults walks the statement's results and, once
 * they run out, moves on to the next returned cursor statement the command supplies; FirstResult,
 * NextResult and Close all go through it. Close runs under a mutex, drains the remaining results,
 * frees the statements and can finish a command disposal or close the connection.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Reads the results of a command's statement: each row's values are fetched whole on Read, so
    /// they can be read in any order.
    /// </summary>
    public sealed class IfxDataReader : DbDataReader
    {
        /// <summary>
        /// Describes one result column as SQLDescribeColW reports it, together with the type
        /// mapping used to fetch and convert its values.
        /// </summary>
        sealed class Column
        {
            internal string name;
            internal Ifx32.SQL_TYPE sqlType;
            /// <summary>
            /// Chosen from the command's mapping table by the SQL type; its C type drives
            /// FetchValue and its ToManaged converts each fetched value.
            /// </summary>
            internal TypeMap map;
            internal ulong size;
            internal short digits;
            internal bool nullable;
        }

        /// <summary>
        /// UTF-8 without a byte order mark, passed to CNativeBuffer.GetValue when the pieces of a
        /// text value are assembled.
        /// </summary>
        static readonly Encoding _utf8 = new UTF8Encoding(false);

        /// <summary>
        /// Close holds this for its whole body, so two Close calls run one after the other and the
        /// second one sees _isClosed already set.
        /// </summary>
        internal Mutex _mutexDispose = new Mutex();
        IntPtr _stmt;
        /// <summary>
        /// Separate statement that MarkKeyColumns uses for primary-key catalog queries; zero means
        /// no key information can be looked up.
        /// </summary>
        readonly IntPtr _keyinfostmt;
        /// <summary>
        /// Statement of a returned cursor; while non-zero it replaces _stmt in every describe,
        /// fetch and more-results call made through Stmt.
        /// </summary>
        IntPtr _cursorStmt;
        readonly IfxCommand _command;
        readonly CommandBehavior _behavior;
        readonly CMDWrapper _cmdWrapper;
        /// <summary>
        /// Nothing in the reader reads these; holding them keeps the bound parameter memory
        /// reachable for as long as the reader is.
        /// </summary>
        CNativeBuffer[] _paramValueBuffers;
        CNativeBuffer[] _paramLenIndBuffers;
        bool _isClosed;
        bool _disposeCommand;
        /// <summary>
        /// -1 until a result without columns reports a row count, which LoadColumns then adds;
        /// example: updates of 3 and then 2 rows give 3 and then 5.
        /// </summary>
        int _recordsAffected = -1;
        Column[] _columns;
        object[] _values;
        /// <summary>
        /// Rows fetched in the current result; SingleRow stops reading after the first one, and
        /// HasRows tests this count.
        /// </summary>
        int _rowsRead;
        /// <summary>
        /// Set once SQLFetch returns NO_DATA, so later Read and HasRows calls do not fetch again.
        /// </summary>
        bool _noMoreRows;
        /// <summary>
        /// True when HasRows has already fetched a row, which the next Read must hand out without
        /// fetching.
        /// </summary>
        bool _peeked;

        internal IfxDataReader(IntPtr stmt, IntPtr keyinfostmt, IfxCommand command, CommandBehavior behavior, CMDWrapper cmdWrapper)
        {
            _stmt = stmt;
            _keyinfostmt = keyinfostmt;
            _command = command;
            _behavior = behavior;
            _cmdWrapper = cmdWrapper;
        }

        /// <summary>
        /// Every native call of the reader goes through this, so setting _cursorStmt redirects the
        /// whole reader to the cursor's statement.
        /// </summary>
        IntPtr Stmt
        {
            get { return (IntPtr.Zero != _cursorStmt) ? _cursorStmt : _stmt; }
        }

        /// <summary>
        /// True only when every flag in behavior is set; example: IsBehavior(SchemaOnly | KeyInfo)
        /// is false when only SchemaOnly was given.
        /// </summary>
        internal bool IsBehavior(CommandBehavior behavior)
        {
            return behavior == (_behavior & behavior);
        }

        /// <summary>
        /// Holds the buffers the parameters are bound to while the reader lives; the command reads
        /// the output values from them.
        /// </summary>
        internal void SetParameterBuffers(CNativeBuffer[] valueBuffers, CNativeBuffer[] lenIndBuffers)
        {
            _paramValueBuffers = valueBuffers;
            _paramLenIndBuffers = lenIndBuffers;
        }

        /// <summary>
        /// Reads from the statement of a returned cursor instead of the command's statement.
        /// </summary>
        internal void SetCursorIdStmtHandle(IntPtr stmt)
        {
            // Any earlier cursor statement is freed first, so replacing it does not leave its
            // handle allocated.
            FreeCursorStatement();
            _cursorStmt = stmt;
        }

        void FreeCursorStatement()
        {
            if (IntPtr.Zero != _cursorStmt)
            {
                UnsafeNativeMethods.Ifx32.SQLFreeHandle(Ifx32.SQL_HANDLE.STMT, _cursorStmt);
                _cursorStmt = IntPtr.Zero;
            }
        }

        void HandleError(IntPtr stmt, Ifx32.RETCODE retcode)
        {
            // Only SUCCESS skips the connection's HandleError; SUCCESS_WITH_INFO is passed on like
            // any failure code.
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _command._connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }
        }

        /// <summary>
        /// Positions the reader on the first result that has columns, counting the rows of the
        /// results before it.
        /// </summary>
        internal void FirstResult()
        {
            // Each MoreResults call describes the new result, so the empty loop stops at the first
            // result with columns or when no results remain.
            while (0 == Columns.Length && MoreResults())
            {
            }
        }

        Column[] Columns
        {
            get
            {
                // Null before the first use and after nothing else; LoadColumns replaces the array
                // on each change of result.
                if (null == _columns)
                {
                    LoadColumns();
                }
                return _columns;
            }
        }

        void LoadColumns()
        {
            short count;
            // A count of 0 marks a result that carries only a row count, such as an UPDATE, rather
            // than rows.
            HandleError(Stmt, (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLNumResultCols(Stmt, out count));
            _columns = new Column[count];
            // One 256-character buffer is reused for every column name, and its capacity is passed
            // as the buffer length, so longer names come back cut short.
            StringBuilder name = new StringBuilder(256);
            for (ushort i = 0; i < count; i++)
            {
                short nameLength, sqlType, digits, nullable;
                ulong size;
                // Column numbers start at 1 in the call-level interface, hence i + 1.
                HandleError(Stmt, (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLDescribeColW(Stmt, (ushort)(i + 1), name, (short)name.Capacity, out nameLength, out sqlType, out size, out digits, out nullable));
                Column column = new Column();
                column.name = name.ToString();
                column.sqlType = (Ifx32.SQL_TYPE)sqlType;
                column.map = _command.MappingTable.FromSqlType(column.sqlType);
                column.size = size;
                column.digits = digits;
                column.nullable = (0 != nullable);
                _columns[i] = column;
            }
            // A new result starts with no current row and a fresh fetch state, so SingleRow and
            // HasRows apply to each result on its own.
            _values = null;
            _rowsRead = 0;
            _noMoreRows = false;
            _peeked = false;
            // Only a result without columns adds to RecordsAffected, and not under SchemaOnly.
            if (0 == count && !IsBehavior(CommandBehavior.SchemaOnly))
            {
                IntPtr rowCount;
                // A negative count is skipped, because the driver uses -1 for a count it cannot
                // give, so RecordsAffected stays -1 until a real count arrives.
                if (Ifx32.RETCODE.SUCCESS == (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLRowCount(Stmt, out rowCount) && 0 <= rowCount.ToInt64())
                {
                    // Math.Max treats the initial -1 as 0; example: -1 plus a count of 4 gives 4,
                    // and a later count of 0 keeps it at 4.
                    _recordsAffected = Math.Max(_recordsAffected, 0) + (int)rowCount.ToInt64();
                }
            }
        }

        /// <summary>
        /// Moves to the statement's next result, or to the next returned cursor's statement.
        /// </summary>
        bool MoreResults()
        {
            // NO_DATA means this statement has no further results; any other code is checked, and
            // the statement's next result is then described.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLMoreResults(Stmt);
            if (Ifx32.RETCODE.NO_DATA == retcode)
            {
                // The command is asked for the next cursor only while a cursor statement is
                // already in use; zero means none remain.
                IntPtr next = (IntPtr.Zero != _cursorStmt) ? _command.GetNextCursorStmtHandle() : IntPtr.Zero;
                if (IntPtr.Zero == next)
                {
                    return false;
                }
                SetCursorIdStmtHandle(next);
            }
            else
            {
                HandleError(Stmt, retcode);
            }
            // Describing the new result also resets the row state and adds its row count when it
            // has no columns.
            LoadColumns();
            return true;
        }

        public override bool NextResult()
        {
            CheckOpen();
            // Both behaviors limit the reader to its first result, so no later result is visited.
            if (IsBehavior(CommandBehavior.SchemaOnly) || IsBehavior(CommandBehavior.SingleResult))
            {
                return false;
            }
            while (MoreResults())
            {
                // MoreResults has just reloaded _columns, so the field is read directly; results
                // without columns are passed over.
                if (0 < _columns.Length)
                {
                    return true;
                }
            }
            // An empty array, not null, keeps Columns from describing the exhausted statement
            // again, so Read and FieldCount then see no columns.
            _columns = new Column[0];
            return false;
        }

        void CheckOpen()
        {
            if (_isClosed)
            {
                throw ADP.InvalidOperation("Invalid attempt to read when the reader is closed.");
            }
        }

        public override bool Read()
        {
            CheckOpen();
            // Hands out the row that HasRows fetched; its values are already in _values.
            if (_peeked)
            {
                _peeked = false;
                return true;
            }
            // Each of these ends reading without a fetch: schema only, a result with no columns,
            // an exhausted result, or SingleRow after its one row.
            if (IsBehavior(CommandBehavior.SchemaOnly) || 0 == Columns.Length || _noMoreRows || (IsBehavior(CommandBehavior.SingleRow) && 0 < _rowsRead))
            {
                _values = null;
                return false;
            }
            // SQLGetData generally needs columns in ascending order after a fetch, so every column
            // is read right here, from first to last.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLFetch(Stmt);
            if (Ifx32.RETCODE.NO_DATA == retcode)
            {
                _noMoreRows = true;
                _values = null;
                return false;
            }
            HandleError(Stmt, retcode);
            _values = new object[_columns.Length];
            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = FetchValue(Stmt, (ushort)(i + 1), _columns[i].map._sql_c);
            }
            _rowsRead++;
            return true;
        }

        /// <summary>
        /// One column's value of the current row, as the C type; text and binary values longer
        /// than the buffer come in pieces.
        /// </summary>
        object FetchValue(IntPtr stmt, ushort ordinal, Ifx32.SQL_C sqlC)
        {
            // One native buffer owned by the command wrapper serves every call, so each piece is
            // copied out before the next SQLGetData overwrites it.
            CNativeBuffer buffer = _cmdWrapper._dataReaderBuf;
            // Fixed-size C types arrive whole in one call; only character and binary types may
            // need several calls.
            bool isFixed = (Ifx32.SQL_C.CHAR != sqlC && Ifx32.SQL_C.WCHAR != sqlC && Ifx32.SQL_C.BINARY != sqlC);
            MemoryStream data = new MemoryStream();
            Ifx32.RETCODE retcode;
            do
            {
                IntPtr indicator;
                // The indicator gives the length of the data still to come, or -1 for NULL.
                retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLGetData(stmt, ordinal, sqlC, buffer.Address, (IntPtr)buffer.Length, out indicator);
                // NO_DATA ends the loop; whatever was gathered so far, possibly nothing, becomes
                // the value.
                if (Ifx32.RETCODE.NO_DATA == retcode)
                {
                    break;
                }
                HandleError(stmt, retcode);
                long length = indicator.ToInt64();
                if (-1 == length)
                {
                    return DBNull.Value;
                }
                if (isFixed)
                {
                    return buffer.MarshalToManaged(0, sqlC, 0, null);
                }
                // Bytes of this piece are appended; the loop repeats while SQLGetData reports
                // SUCCESS_WITH_INFO, its sign that the data was cut short and more remains.
                int read = buffer.GetValueLength(length, sqlC);
                data.Write((byte[])buffer.MarshalToManaged(0, Ifx32.SQL_C.BINARY, read, null), 0, read);
            }
            while (Ifx32.RETCODE.SUCCESS_WITH_INFO == retcode);
            // The bytes of all pieces are passed with _utf8 to CNativeBuffer.GetValue and become
            // one value of the C type.
            return CNativeBuffer.GetValue(data.ToArray(), sqlC, _utf8);
        }

        public override object GetValue(int ordinal)
        {
            CheckOpen();
            // _values is null before the first Read and after any Read that returns false.
            if (null == _values)
            {
                throw ADP.InvalidOperation("Invalid attempt to read when no data is present.");
            }
            object value = _values[ordinal];
            // DBNull passes through unconverted; any other value goes through the column's mapping
            // into its managed type.
            return (DBNull.Value == value) ? value : _columns[ordinal].map.ToManaged(value);
        }

        public override int GetValues(object[] values)
        {
            // Copies no more than the caller's array holds or the row has, and returns how many
            // were copied.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return DBNull.Value == GetValue(ordinal);
        }

        public override bool GetBoolean(int ordinal) { return (bool)GetValue(ordinal); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        /// <summary>
        /// Reads the whole string and returns its first character.
        /// </summary>
        public override char GetChar(int ordinal) { return GetString(ordinal)[0]; }
        public override DateTime GetDateTime(int ordinal) { return (DateTime)GetValue(ordinal); }
        public override decimal GetDecimal(int ordinal) { return (decimal)GetValue(ordinal); }
        public override double GetDouble(int ordinal) { return (double)GetValue(ordinal); }
        public override float GetFloat(int ordinal) { return (float)GetValue(ordinal); }
        /// <summary>
        /// A GUID is read as text and parsed.
        /// </summary>
        public override Guid GetGuid(int ordinal) { return Guid.Parse(GetString(ordinal)); }
        public override short GetInt16(int ordinal) { return (short)GetValue(ordinal); }
        public override int GetInt32(int ordinal) { return (int)GetValue(ordinal); }
        public override long GetInt64(int ordinal) { return (long)GetValue(ordinal); }
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return CopyArray((byte[])GetValue(ordinal), dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return CopyArray(GetString(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length);
        }

        static long CopyArray(Array value, long dataOffset, Array buffer, int bufferOffset, int length)
        {
            // A null buffer asks only for the total length of the value, as DbDataReader defines
            // it.
            if (null == buffer)
            {
                return value.Length;
            }
            // Copies at most length elements starting at dataOffset; example: 10 elements, offset
            // 8 and length 5 copy 2.
            int count = (int)Math.Max(0, Math.Min(length, value.Length - dataOffset));
            Array.Copy(value, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override int FieldCount
        {
            get
            {
                CheckOpen();
                return Columns.Length;
            }
        }

        public override string GetName(int ordinal)
        {
            return Columns[ordinal].name;
        }

        public override int GetOrdinal(string name)
        {
            // The exact match is tried first, so it wins over an earlier column whose name differs
            // only in case.
            int ordinal = Array.FindIndex(Columns, delegate(Column c) { return c.name == name; });
            if (-1 == ordinal)
            {
                // _columns is already loaded by the Columns call above.
                ordinal = Array.FindIndex(_columns, delegate(Column c) { return String.Equals(c.name, name, StringComparison.OrdinalIgnoreCase); });
            }
            if (-1 == ordinal)
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        public override string GetDataTypeName(int ordinal)
        {
            // Returns the member name of the SQL type enumeration.
            return Columns[ordinal].sqlType.ToString();
        }

        public override Type GetFieldType(int ordinal)
        {
            return Columns[ordinal].map._type;
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override bool HasRows
        {
            get
            {
                // The first row is fetched ahead and handed out by the next Read.
                if (0 == _rowsRead && !_noMoreRows)
                {
                    // A successful Read raises _rowsRead, and _peeked makes the next Read return
                    // that row instead of fetching another.
                    _peeked = Read();
                }
                return 0 < _rowsRead;
            }
        }

        public override bool IsClosed
        {
            get { return _isClosed; }
        }

        public override int RecordsAffected
        {
            get { return _recordsAffected; }
        }

        public override IEnumerator GetEnumerator()
        {
            // With CloseConnection the enumerator closes the reader when it is done, and Close
            // then closes the connection.
            return new DbEnumerator(this, IsBehavior(CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// Returns one string descriptor field of a column, or an empty string when the call does
        /// not succeed.
        /// </summary>
        string GetColumnAttribute(ushort ordinal, ushort field)
        {
            short length;
            IntPtr numeric;
            StringBuilder value = new StringBuilder(256);
            // The buffer length is given in bytes, so it is twice the 256-character capacity.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLColAttributeW(Stmt, ordinal, field, value, (short)(value.Capacity * 2), out length, out numeric);
            return (Ifx32.RETCODE.SUCCESS == retcode) ? value.ToString() : String.Empty;
        }

        public override DataTable GetSchemaTable()
        {
            CheckOpen();
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            schema.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            schema.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            schema.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
            schema.Columns.Add(SchemaTableColumn.IsLong, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.BaseSchemaName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.BaseTableName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            // Each schema row combines the described column with three string attributes; IsKey
            // starts false, and MarkKeyColumns may set it.
            for (int i = 0; i < Columns.Length; i++)
            {
                Column column = _columns[i];
                // Column size is clipped to int for ColumnSize and to short for NumericPrecision;
                // example: a size of 70000 gives 70000 and 32767. An empty base column name falls
                // back to the result name.
                ushort ordinal = (ushort)(i + 1);
                string baseColumn = GetColumnAttribute(ordinal, 22);
                // SQL_DESC_BASE_COLUMN_NAME 22, SQL_DESC_SCHEMA_NAME 16, SQL_DESC_BASE_TABLE_NAME 23
                schema.Rows.Add(column.name, i, (int)Math.Min(column.size, int.MaxValue), (short)Math.Min(column.size, (ulong)short.MaxValue), column.digits,
                    column.map._type, (int)column.sqlType, column.sqlType == Ifx32.SQL_TYPE.LONGVARBINARY || column.sqlType == Ifx32.SQL_TYPE.LONGVARCHAR || column.sqlType == Ifx32.SQL_TYPE.WLONGVARCHAR,
                    column.nullable, false, GetColumnAttribute(ordinal, 16), GetColumnAttribute(ordinal, 23), String.IsNullOrEmpty(baseColumn) ? column.name : baseColumn);
            }
            // Key columns are looked up only when KeyInfo was requested and a key-info statement
            // was supplied.
            if (IsBehavior(CommandBehavior.KeyInfo) && IntPtr.Zero != _keyinfostmt)
            {
                MarkKeyColumns(schema);
            }
            return schema;
        }

        /// <summary>
        /// Marks IsKey on the columns of the base tables' primary keys that the result holds whole,
        /// which the key-info statement reads.
        /// </summary>
        void MarkKeyColumns(DataTable schema)
        {
            // Each base table is queried once, however many of its columns the result has; rows
            // without a base table are skipped.
            List<string> tables = new List<string>();
            foreach (DataRow row in schema.Rows)
            {
                string table = (string)row[SchemaTableColumn.BaseTableName];
                if (0 == table.Length || tables.Contains(table))
                {
                    continue;
                }
                tables.Add(table);
                string schemaName = (string)row[SchemaTableColumn.BaseSchemaName];
                // An empty schema name is passed as null, not as an empty name; -3 marks the names
                // as null-terminated strings.
                Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrimaryKeysW(_keyinfostmt, null, 0, 0 == schemaName.Length ? null : schemaName, -3, table, -3);
                HandleError(_keyinfostmt, retcode);
                List<DataRow> keyColumns = new List<DataRow>();
                // Stays true only while every key column fetched matches at least one result
                // column of this table.
                bool wholeKey = true;
                while (Ifx32.RETCODE.NO_DATA != (retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLFetch(_keyinfostmt)))
                {
                    HandleError(_keyinfostmt, retcode);
                    // Column 4 of the primary key result is COLUMN_NAME.
                    object keyColumn = FetchValue(_keyinfostmt, 4, Ifx32.SQL_C.WCHAR);
                    // The count before this key column's search; growth afterwards shows that a
                    // result column matched.
                    int found = keyColumns.Count;
                    foreach (DataRow column in schema.Rows)
                    {
                        // BaseColumnName may hold the result column name when the base column
                        // attribute was empty.
                        if (table == (string)column[SchemaTableColumn.BaseTableName] && keyColumn.Equals(column[SchemaTableColumn.BaseColumnName]))
                        {
                            keyColumns.Add(column);
                        }
                    }
                    wholeKey &= found < keyColumns.Count;
                }
                // Closes the catalog cursor so the key-info statement can run the next table's
                // query.
                UnsafeNativeMethods.Ifx32.SQLFreeStmt(_keyinfostmt, Ifx32.STMT.SQL_CLOSE);
                // Part of a key identifies no row: its columns are marked only when all are in the result.
                for (int i = 0; wholeKey && i < keyColumns.Count; i++)
                {
                    keyColumns[i][SchemaTableColumn.IsKey] = true;
                }
            }
        }

        /// <summary>
        /// The command is being disposed while this reader is open: the reader frees the command's
        /// statement when it closes.
        /// </summary>
        internal void OnTermDisposeCommand()
        {
            // Close reads this flag to release the command's statement and remove the command from
            // its connection.
            _disposeCommand = true;
        }

        public override void Close()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            // The finally below releases the mutex even on the early return or an exception.
            _mutexDispose.WaitOne();
            try
            {
                if (_isClosed)
                {
                    return;
                }
                // The results not read yet still count their rows.
                try
                {
                    // IfxException from the remaining results is swallowed so that closing still
                    // completes; SchemaOnly readers skip draining entirely.
                    while (!IsBehavior(CommandBehavior.SchemaOnly) && MoreResults())
                    {
                    }
                }
                catch (IfxException)
                {
                }
                // Set before any handle is freed, so CheckOpen rejects all later use of the
                // reader.
                _isClosed = true;
                // SQL_CLOSE only closes the cursor and keeps the command's statement for reuse,
                // while a cursor statement is freed entirely.
                UnsafeNativeMethods.Ifx32.SQLFreeStmt(_stmt, Ifx32.STMT.SQL_CLOSE);
                FreeCursorStatement();
                _command.CloseFromDataReader();
                IfxConnection connection = _command._connection;
                // When the command was disposed while this reader was open, the reader completes
                // that disposal here.
                if (_disposeCommand)
                {
                    _cmdWrapper.DismissStatement(true);
                    if (null != connection)
                    {
                        connection.RemoveCommand(_command);
                    }
                }
                // Closing the connection comes last, after the statements have been released.
                if (IsBehavior(CommandBehavior.CloseConnection) && null != connection)
                {
                    connection.Close();
                }
            }
            finally
            {
                _mutexDispose.ReleaseMutex();
                if(tracer != null) tracer.ApiExit();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only a disposing call closes; a finalizer call does not touch the native handles.
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
