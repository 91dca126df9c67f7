/*
 * Declares P/Invoke signatures for the native call-level library, which follows the ODBC function
 * set. Each call returns the native short return code, which the caller must check; details come
 * from SQLGetDiagRecW. Handles are IntPtr and form a chain: an environment handle from
 * SQLAllocHandle is needed to allocate a connection handle, which is needed for statement handles,
 * and SQLFreeHandle releases each one. A statement is either prepared with SQLPrepareW and run
 * with SQLExecute, or run at once with SQLExecDirectW. Results are then described with
 * SQLNumResultCols and SQLDescribeColW and read by SQLFetch followed by SQLGetData for each
 * column. The W entry points that declare CharSet.Unicode marshal strings as UTF-16.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// The entry points of the database's native call-level library.
        /// </summary>
        internal static class Ifx32
        {
            /// <summary>
            /// Every entry point below loads from this one library name.
            /// </summary>
            internal const string LibraryName = "brinonexcli";

            /// <summary>
            /// For an environment, inputHandle is IntPtr.Zero; for a connection it is the
            /// environment, and for a statement the connection. The new handle comes back through
            /// outputHandle.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLAllocHandle(TELLAVEL.Data.BrinoNex.Ifx32.SQL_HANDLE handleType, IntPtr inputHandle, out IntPtr outputHandle);

            [DllImport(LibraryName)]
            internal static extern short SQLFreeHandle(TELLAVEL.Data.BrinoNex.Ifx32.SQL_HANDLE handleType, IntPtr handle);

            /// <summary>
            /// The value is an IntPtr, so integer attributes travel in the pointer value itself.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLSetEnvAttr(IntPtr henv, int attribute, IntPtr value, int stringLength);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLDriverConnectW(IntPtr hdbc, IntPtr hwnd, string connectionString, short length, IntPtr outConnectionString, short bufferLength, out short outLength, ushort driverCompletion);

            [DllImport(LibraryName)]
            internal static extern short SQLDisconnect(IntPtr hdbc);

            /// <summary>
            /// These two overloads share one entry point: the IntPtr form passes an integer
            /// attribute by value, and the string form marshals a UTF-16 text attribute.
            /// </summary>
            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLSetConnectAttrW(IntPtr hdbc, int attribute, IntPtr value, int stringLength);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLSetConnectAttrW(IntPtr hdbc, int attribute, string value, int stringLength);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLGetInfoW(IntPtr hdbc, ushort infoType, StringBuilder value, short bufferLength, out short stringLength);

            /// <summary>
            /// completionType picks commit or rollback for the transaction on the given handle.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLEndTran(TELLAVEL.Data.BrinoNex.Ifx32.SQL_HANDLE handleType, IntPtr handle, short completionType);

            /// <summary>
            /// The option chooses what to release on the statement, such as closing its cursor or
            /// unbinding its parameters, without freeing the handle itself.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLFreeStmt(IntPtr hstmt, TELLAVEL.Data.BrinoNex.Ifx32.STMT option);

            [DllImport(LibraryName)]
            internal static extern short SQLSetStmtAttrW(IntPtr hstmt, int attribute, IntPtr value, int stringLength);

            [DllImport(LibraryName)]
            internal static extern short SQLGetStmtAttrW(IntPtr hstmt, int attribute, IntPtr value, int bufferLength, out int stringLength);

            /// <summary>
            /// Cancels work running on the statement handle.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLCancel(IntPtr hstmt);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLPrepareW(IntPtr hstmt, string statementText, int textLength);

            [DllImport(LibraryName)]
            internal static extern short SQLExecute(IntPtr hstmt);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLExecDirectW(IntPtr hstmt, string statementText, int textLength);

            /// <summary>
            /// Parameter numbers start at 1, in the order of the ? markers.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLDescribeParam(IntPtr hstmt, ushort parameterNumber, out short dataType, out ulong parameterSize, out short decimalDigits, out short nullable);

            /// <summary>
            /// The driver keeps parameterValue and strLenOrInd as addresses and reads them at
            /// execute time. The memory behind them must stay fixed and alive until execution ends.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLBindParameter(IntPtr hstmt, ushort parameterNumber, short inputOutputType, short valueType, short parameterType, ulong columnSize, short decimalDigits, IntPtr parameterValue, IntPtr bufferLength, IntPtr strLenOrInd);

            [DllImport(LibraryName)]
            internal static extern short SQLNumResultCols(IntPtr hstmt, out short columnCount);

            /// <summary>
            /// Column numbers start at 1. The caller sizes the StringBuilder for the column name.
            /// </summary>
            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLDescribeColW(IntPtr hstmt, ushort columnNumber, StringBuilder columnName, short bufferLength, out short nameLength, out short dataType, out ulong columnSize, out short decimalDigits, out short nullable);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLColAttributeW(IntPtr hstmt, ushort columnNumber, ushort fieldIdentifier, StringBuilder characterAttribute, short bufferLength, out short stringLength, out IntPtr numericAttribute);

            [DllImport(LibraryName)]
            internal static extern short SQLFetch(IntPtr hstmt);

            /// <summary>
            /// Can be called again on one column to read long data in parts. strLenOrInd returns
            /// the data's length or a null indicator.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLGetData(IntPtr hstmt, ushort columnNumber, TELLAVEL.Data.BrinoNex.Ifx32.SQL_C targetType, IntPtr targetValue, IntPtr bufferLength, out IntPtr strLenOrInd);

            /// <summary>
            /// Moves to the statement's next result set, if there is one.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLMoreResults(IntPtr hstmt);

            /// <summary>
            /// rowCount is an IntPtr because the native count is pointer-sized.
            /// </summary>
            [DllImport(LibraryName)]
            internal static extern short SQLRowCount(IntPtr hstmt, out IntPtr rowCount);

            /// <summary>
            /// Record numbers start at 1. Calling with increasing recNumber walks all diagnostics
            /// until the call stops returning success.
            /// </summary>
            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLGetDiagRecW(TELLAVEL.Data.BrinoNex.Ifx32.SQL_HANDLE handleType, IntPtr handle, short recNumber, StringBuilder sqlState, out int nativeError, StringBuilder messageText, short bufferLength, out short textLength);

            [DllImport(LibraryName, CharSet = CharSet.Unicode)]
            internal static extern short SQLPrimaryKeysW(IntPtr hstmt, string catalogName, short nameLength1, string schemaName, short nameLength2, string tableName, short nameLength3);
        }
    }
}
