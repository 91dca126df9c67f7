/*
 * Manages one native connection: Open allocates an environment handle, sets the interface version,
 * allocates a connection handle and connects, freeing whatever it got if any step throws. Commands
 * register through weak references so that Close can shut each live one before rolling back the
 * local transaction, disconnecting and freeing the handles. The _executing and _fetching flags let
 * one command at a time hold the connection: a command calls SetStateExecuting, then either
 * SetStateFetchingTrue while its reader is open or SetStateExecutingFalse. BeginDbTransaction
 * turns autocommit off, and EndTransaction commits or rolls back and turns it back on. Native
 * failures become exceptions through HandleError.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Security;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The environment and connection handles of an open connection.
    /// </summary>
    internal sealed class DBCWrapper
    {
        /// <summary>
        /// Both handles are zero while closed; FreeHandles resets them to zero so it can run again
        /// harmlessly.
        /// </summary>
        internal IntPtr henv;
        internal IntPtr hdbc;
    }

    /// <summary>
    /// A connection to the database through its native call-level interface. The connection string
    /// goes to SQLDriverConnectW as written.
    /// </summary>
    public sealed class IfxConnection : DbConnection
    {
        /// <summary>
        /// Unrestricted, so Open's Demand asks callers for full trust.
        /// </summary>
        internal static readonly PermissionSet IfxPermission = new PermissionSet(PermissionState.Unrestricted);

        string _connectionString = String.Empty;
        internal DBCWrapper _dbcWrapper = new DBCWrapper();
        ConnectionState _state = ConnectionState.Closed;
        /// <summary>
        /// At most one of these is left true by the setters below; both are cleared on Close.
        /// </summary>
        bool _executing;
        bool _fetching;
        IfxTransaction _localTransaction;
        /// <summary>
        /// Weak references let collected commands drop out instead of being kept alive by the
        /// connection.
        /// </summary>
        readonly List<WeakReference> _commands = new List<WeakReference>();
        readonly object _latch = new object();
        readonly TypeMap _mappingTable = new TypeMap();

        public IfxConnection(string connectionString)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(connectionString);
            ConnectionString = connectionString;
            if(tracer != null) tracer.ApiExit();
        }

        /// <summary>
        /// Cannot be changed once the connection is open. A null value is stored as the empty
        /// string.
        /// </summary>
        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                if (ConnectionState.Closed != _state)
                {
                    throw ADP.InvalidOperation("The ConnectionString property cannot be changed while the connection is open.");
                }
                _connectionString = value ?? String.Empty;
                if(tracer != null) tracer.ApiExit();
            }
        }

        public override string Database
        {
            // When closed, the value is read from the connection string keyword; when open, it is
            // asked of the driver.
            get { return IsOpen ? GetInfo(16) : GetKeyword("Database"); }
        }

        public override string DataSource
        {
            get { return IsOpen ? GetInfo(13) : GetKeyword("Server"); }
        }

        public override string ServerVersion
        {
            // Unlike Database and DataSource, this has no offline fallback and throws unless the
            // connection is open.
            get
            {
                CheckState("ServerVersion");
                return GetInfo(18);
            }
        }

        public override ConnectionState State
        {
            get { return _state; }
        }

        internal bool IsOpen
        {
            get { return ConnectionState.Open == _state; }
        }

        internal TypeMap MappingTable
        {
            get { return _mappingTable; }
        }

        internal string ClientLocale
        {
            get { return GetKeyword("CLIENT_LOCALE"); }
        }

        internal string DatabaseLocale
        {
            get { return GetKeyword("DB_LOCALE"); }
        }

        /// <summary>
        /// The connection string is parsed anew on each call with ODBC rules and case-insensitive
        /// keys. A missing keyword gives the empty string, and a malformed string throws from the
        /// builder.
        /// </summary>
        string GetKeyword(string keyword)
        {
            object value;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(true);
            builder.ConnectionString = _connectionString;
            return builder.TryGetValue(keyword, out value) ? value.ToString() : String.Empty;
        }

        string GetInfo(ushort infoType)
        {
            short length;
            StringBuilder value = new StringBuilder(256);
            // The buffer length is passed in bytes: 256 wide characters make 512.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLGetInfoW(_dbcWrapper.hdbc, infoType, value, (short)(value.Capacity * 2), out length);
            // HandleError throws only for ERROR and INVALID_HANDLE, so on SUCCESS_WITH_INFO the
            // buffer's text is still returned.
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                HandleError(_dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
            }
            return value.ToString();
        }

        public override void Open()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            IfxPermission.Demand();
            if (ConnectionState.Closed != _state)
            {
                throw ADP.InvalidOperation("The connection is already open.");
            }
            // The allocation happens before the try, but its result is checked inside, so the
            // catch still frees a handle written despite failure.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLAllocHandle(Ifx32.SQL_HANDLE.ENV, IntPtr.Zero, out _dbcWrapper.henv);
            try
            {
                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    throw new IfxException("SQLAllocHandle: the environment handle could not be allocated.", retcode);
                }
                // SQL_ATTR_ODBC_VERSION: the provider speaks version 3 of the interface.
                UnsafeNativeMethods.Ifx32.SQLSetEnvAttr(_dbcWrapper.henv, 200, (IntPtr)3, 0);
                retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLAllocHandle(Ifx32.SQL_HANDLE.DBC, _dbcWrapper.henv, out _dbcWrapper.hdbc);
                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    HandleError(_dbcWrapper.henv, Ifx32.SQL_HANDLE.ENV, retcode);
                }
                short length;
                // The connection string is handed over unchanged, with no window handle and no
                // output buffer.
                retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLDriverConnectW(_dbcWrapper.hdbc, IntPtr.Zero, _connectionString, -3, IntPtr.Zero, 0, out length, 0);
                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    HandleError(_dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
                }
            }
            catch
            {
                // This frees the connection handle before the environment handle, then rethrows,
                // so a failed Open leaves the object Closed and reusable.
                FreeHandles();
                throw;
            }
            // The state becomes Open only after every step succeeded; StateChange fires after
            // that.
            _state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
            if(tracer != null) tracer.ApiExit();
        }

        public override void Close()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            // Close on a closed connection does nothing. The order matters: commands release their
            // statements before the transaction ends and the handles go.
            if (ConnectionState.Closed != _state)
            {
                // Iterates over a copy, so the loop is unaffected if the list changes meanwhile.
                foreach (WeakReference reference in _commands.ToArray())
                {
                    IfxCommand command = (IfxCommand)reference.Target;
                    if (null != command)
                    {
                        command.CloseFromConnection();
                    }
                }
                if (null != _localTransaction)
                {
                    _localTransaction.Rollback();
                }
                UnsafeNativeMethods.Ifx32.SQLDisconnect(_dbcWrapper.hdbc);
                FreeHandles();
                _executing = false;
                _fetching = false;
                _state = ConnectionState.Closed;
                OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
            }
            if(tracer != null) tracer.ApiExit();
        }

        /// <summary>
        /// The connection handle is allocated from the environment, so it is freed first.
        /// </summary>
        void FreeHandles()
        {
            if (IntPtr.Zero != _dbcWrapper.hdbc)
            {
                UnsafeNativeMethods.Ifx32.SQLFreeHandle(Ifx32.SQL_HANDLE.DBC, _dbcWrapper.hdbc);
                _dbcWrapper.hdbc = IntPtr.Zero;
            }
            if (IntPtr.Zero != _dbcWrapper.henv)
            {
                UnsafeNativeMethods.Ifx32.SQLFreeHandle(Ifx32.SQL_HANDLE.ENV, _dbcWrapper.henv);
                _dbcWrapper.henv = IntPtr.Zero;
            }
        }

        public override void ChangeDatabase(string value)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(value);
            CheckState("ChangeDatabase");
            // SQL_ATTR_CURRENT_CATALOG
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetConnectAttrW(_dbcWrapper.hdbc, 109, value, -3);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                HandleError(_dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
            }
            if(tracer != null) tracer.ApiExit();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(isolationLevel);
            CheckState("BeginTransaction");
            if (null != _localTransaction)
            {
                throw ADP.InvalidOperation("The connection does not support parallel transactions.");
            }
            int txnIsolation;
            switch (isolationLevel)
            {
                case IsolationLevel.ReadUncommitted: txnIsolation = 1; break;
                case IsolationLevel.ReadCommitted: txnIsolation = 2; break;
                case IsolationLevel.RepeatableRead: txnIsolation = 4; break;
                case IsolationLevel.Serializable: txnIsolation = 8; break;
                default: txnIsolation = 0; break;
            }
            // Zero comes from isolation levels outside the four mapped ones; the attribute is then
            // left unset and the driver's current level applies.
            if (0 != txnIsolation)
            {
                // SQL_ATTR_TXN_ISOLATION
                SetConnectAttr(108, txnIsolation);
            }
            // SQL_ATTR_AUTOCOMMIT off: statements run in the transaction until it ends.
            SetConnectAttr(102, 0);
            // The transaction is kept here so SetStateExecuting can hand it to each command, and
            // so a second BeginTransaction is refused.
            _localTransaction = new IfxTransaction(this, isolationLevel);
            if(tracer != null) tracer.ApiExit();
            return _localTransaction;
        }

        internal void EndTransaction(bool commit)
        {
            // Cleared before the native call, so the connection no longer reports a transaction
            // even if SQLEndTran throws.
            _localTransaction = null;
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLEndTran(Ifx32.SQL_HANDLE.DBC, _dbcWrapper.hdbc, (short)(commit ? 0 : 1));
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                HandleError(_dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
            }
            // Autocommit is restored so that statements outside a transaction commit on their own
            // again.
            SetConnectAttr(102, 1);
        }

        void SetConnectAttr(int attribute, int value)
        {
            // The integer value is passed in the pointer argument, with SQL_IS_UINTEGER as its
            // length.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetConnectAttrW(_dbcWrapper.hdbc, attribute, (IntPtr)value, Ifx32.SQL_IS_UINTEGER);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                HandleError(_dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            IfxCommand command = new IfxCommand();
            command.Connection = this;
            if(tracer != null) tracer.ApiExit();
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        internal void AddCommand(IfxCommand command)
        {
            // Dead references are pruned on every add, so the list does not grow with collected
            // commands.
            _commands.RemoveAll(delegate(WeakReference reference) { return !reference.IsAlive; });
            _commands.Add(new WeakReference(command));
        }

        internal void RemoveCommand(IfxCommand command)
        {
            _commands.RemoveAll(delegate(WeakReference reference) { return !reference.IsAlive || command == reference.Target; });
        }

        internal void CheckState(string method)
        {
            if (ConnectionState.Open != _state)
            {
                throw ADP.OpenConnectionRequired(method, _state);
            }
        }

        internal void GetLatch(string caller)
        {
            // Monitor is reentrant for the same thread, and each GetLatch must be paired with
            // ReleaseLatch on that thread.
            Monitor.Enter(_latch);
        }

        internal void ReleaseLatch(string caller)
        {
            Monitor.Exit(_latch);
        }

        /// <summary>
        /// Marks the connection executing for a command and returns the transaction it runs in. A
        /// connection still busy with another command's reader is refused, once commands whose
        /// readers were abandoned have been recovered.
        /// </summary>
        internal IfxTransaction SetStateExecuting(string method, IfxTransaction transaction)
        {
            if (_executing || _fetching)
            {
                // Flags left by a command collected with its reader belong to no live command.
                bool busy = false;
                // A command that has been collected is skipped because its Target is null. A live
                // command whose RecoverFromConnection returns false marks the connection busy.
                foreach (WeakReference reference in _commands.ToArray())
                {
                    IfxCommand command = (IfxCommand)reference.Target;
                    if (null != command && !command.RecoverFromConnection())
                    {
                        busy = true;
                    }
                }
                if (busy)
                {
                    throw ADP.InvalidOperation(method + " requires an available connection; the connection is busy with another command's open data reader.");
                }
            }
            // Returns the current local transaction, which is null when none was begun.
            _executing = true;
            return _localTransaction;
        }

        /// <summary>
        /// The command holds no reader: also a command that failed after the connection went fetching.
        /// </summary>
        internal void SetStateExecutingFalse()
        {
            // Clears fetching too, so a command that fails after its reader started does not leave
            // the connection blocked.
            _executing = false;
            _fetching = false;
        }

        internal void SetStateFetchingTrue()
        {
            _executing = false;
            _fetching = true;
        }

        internal void SetStateFetchingFalse()
        {
            _fetching = false;
        }

        /// <summary>
        /// Throws the handle's diagnostics for ERROR and INVALID_HANDLE; other codes, such as
        /// SUCCESS_WITH_INFO, return quietly.
        /// </summary>
        internal void HandleError(IntPtr handle, Ifx32.SQL_HANDLE handleType, Ifx32.RETCODE retcode)
        {
            // Any other code returns quietly, which is why callers that test only for SUCCESS
            // still go on after SUCCESS_WITH_INFO.
            if (Ifx32.RETCODE.ERROR == retcode || Ifx32.RETCODE.INVALID_HANDLE == retcode)
            {
                throw new IfxException(Ifx32.GetDiagErrors(handle, handleType, retcode), retcode);
            }
        }
    }
}
