/*
 * Gives the numeric codes of the native call-level interface as typed enums, so callers cast raw
 * results to RETCODE and compare them by name. It also turns a handle's diagnostic records into a
 * single message, which IfxConnection.HandleError throws.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Text;

    /// <summary>
    /// Codes of the database's native call-level interface (ODBC 3 numbering).
    /// </summary>
    internal static class Ifx32
    {
        /// <summary>
        /// The enum is short to match the native return type. A code with no member still casts; it
        /// just matches no name.
        /// </summary>
        internal enum RETCODE : short
        {
            SUCCESS = 0,
            SUCCESS_WITH_INFO = 1,
            ERROR = -1,
            INVALID_HANDLE = -2,
            NEED_DATA = 99,
            NO_DATA = 100
        }

        internal enum STMT : short
        {
            SQL_CLOSE = 0,
            SQL_UNBIND = 2,
            SQL_RESET_PARAMS = 3
        }

        internal enum SQL_HANDLE : short
        {
            ENV = 1,
            DBC = 2,
            STMT = 3
        }

        internal enum SQL_ATTR
        {
            QUERY_TIMEOUT = 0,
            PARAM_BIND_TYPE = 18,
            PARAM_STATUS_PTR = 20,
            PARAMSET_SIZE = 22,
            APP_ROW_DESC = 10010,
            APP_PARAM_DESC = 10011,
            IMP_ROW_DESC = 10012,
            IMP_PARAM_DESC = 10013
        }

        internal enum SQL_TYPE : short
        {
            CHAR = 1,
            NUMERIC = 2,
            DECIMAL = 3,
            INTEGER = 4,
            SMALLINT = 5,
            FLOAT = 6,
            REAL = 7,
            DOUBLE = 8,
            VARCHAR = 12,
            TYPE_DATE = 91,
            TYPE_TIME = 92,
            TYPE_TIMESTAMP = 93,
            LONGVARCHAR = -1,
            BINARY = -2,
            VARBINARY = -3,
            LONGVARBINARY = -4,
            BIGINT = -5,
            TINYINT = -6,
            BIT = -7,
            WCHAR = -8,
            WVARCHAR = -9,
            WLONGVARCHAR = -10,
            GUID = -11,
            UDT_FIXED = -100,
            UDT_VARYING = -101,
            UDT_BLOB = -102,
            UDT_CLOB = -103
        }

        /// <summary>
        /// These C types describe the layout of program buffers, while SQL_TYPE describes the
        /// server column. The same number can appear in both, as CHAR = 1 does.
        /// </summary>
        internal enum SQL_C : short
        {
            CHAR = 1,
            NUMERIC = 2,
            REAL = 7,
            DOUBLE = 8,
            TYPE_DATE = 91,
            TYPE_TIME = 92,
            TYPE_TIMESTAMP = 93,
            BINARY = -2,
            BIT = -7,
            WCHAR = -8,
            SSHORT = -15,
            SLONG = -16,
            SBIGINT = -25,
            UTINYINT = -28
        }

        internal const int SQL_TRUE = 1;
        /// <summary>
        /// This goes as the length argument when the attribute value travels in the pointer itself,
        /// as in IfxConnection.SetConnectAttr.
        /// </summary>
        internal const int SQL_IS_UINTEGER = -5;
        internal const int SQL_IS_INTEGER = -6;

        /// <summary>
        /// The diagnostic records of a handle, one line each: "ERROR [SQLSTATE] text".
        /// </summary>
        internal static string GetDiagErrors(IntPtr handle, SQL_HANDLE handleType, RETCODE retcode)
        {
            StringBuilder errors = new StringBuilder();
            // Capacity 6 holds a five-character SQLSTATE plus its terminator.
            StringBuilder state = new StringBuilder(6);
            StringBuilder message = new StringBuilder(1024);
            int nativeError;
            short textLength;
            // Diagnostic records are numbered from 1. A zero handle skips the loop and falls
            // through to the fallback line.
            for (short record = 1; IntPtr.Zero != handle; record++)
            {
                RETCODE rc = (RETCODE)UnsafeNativeMethods.Ifx32.SQLGetDiagRecW(handleType, handle, record, state, out nativeError, message, (short)message.Capacity, out textLength);
                /// <summary>
                /// Past the last record the call returns a code other than the two successes, which
                /// ends the loop.
                /// </summary>
                if (RETCODE.SUCCESS != rc && RETCODE.SUCCESS_WITH_INFO != rc)
                {
                    break;
                }
                if (0 < errors.Length)
                {
                    errors.AppendLine();
                }
                /// <summary>
                /// Each line is prefixed with the caller's retcode rather than a per-record code,
                /// so two records under ERROR give two lines of the form "ERROR [state] text".
                /// </summary>
                errors.Append(retcode).Append(" [").Append(state).Append("] ").Append(message);
            }
            if (0 == errors.Length)
            {
                // The message is never empty, e.g. "ERROR: no error information available.".
                errors.Append(retcode).Append(": no error information available.");
            }
            return errors.ToString();
        }
    }
}
