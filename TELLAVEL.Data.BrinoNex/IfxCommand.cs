namespace TELLAVEL.Data.BrinoNex
{
	using System;
	using TELLAVEL.Data.Common;
	using System.Data;
	using System.Data.Common;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Text;
	/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand"]/*' />
    public sealed class IfxCommand : DbCommand, ICloneable, IDbCommand
    {
        #region Fields
        
        /// <summary>
        /// Set by Cancel and consumed by GetStatementHandle, which closes the open cursor on an
        /// existing handle before reusing it and then clears the flag.
        /// </summary>
        bool _canceling;
		/// <summary>
		/// True once SQLPrepareW has succeeded on the current handle; ExecuteReaderObject then
		/// calls SQLExecute instead of SQLExecDirectW. Cleared by OnSchemaChanging, by allocating a
		/// new handle, and by Dispose and CloseFromConnection.
		/// </summary>
		bool _isPrepared;
        string _cmdText;
        internal IfxConnection _connection;
        /// <summary>
        /// Per-command copy of the connection's type map; stays null until a connection is
        /// assigned.
        /// </summary>
        TypeMap mappingTable;
        string userDefinedTypeFormat;
        IfxTransaction transaction;
        /// <summary>
        /// Only a weak reference, so the command does not keep its reader alive; a reader collected
        /// without being closed is detected through IsAlive in DisposeDeadDataReader.
        /// </summary>
        WeakReference weakDataReaderReference;
        /// <summary>
        /// Holds the native statement handles and buffers; created lazily by GetStatementHandle and
        /// set to null by Dispose and CloseFromConnection.
        /// </summary>
        internal CMDWrapper _cmdWrapper;
		   /// <summary>
		   /// Stored inverted, so the field's default of false reads back as DesignTimeVisible ==
		   /// true.
		   /// </summary>
		   bool designTimeVisible;
		IfxParameterCollection _parameterCollection;
		/// <summary>
		/// Closed when idle, Executing from ValidateConnectionAndTransaction until execution ends,
		/// Fetching once a reader has been handed out; ExecuteReaderObject uses Fetching as its
		/// success marker.
		/// </summary>
		ConnectionState cmdState;

		int _rowFetchCount;
		/// <summary>
		/// Once the large-object attribute has been turned on for this command, this stays true, so
		/// later executions skip the per-parameter type check.
		/// </summary>
		internal bool _loautoset;
		
		/// <summary>
		/// Selects the row-wise binding path in ExecuteReaderObject instead of binding each
		/// parameter on its own.
		/// </summary>
		private bool isBatchInsert;
        /// <summary>
        /// Number of parameters that form one row; the parameter collection holds the rows back to
        /// back, so 12 parameters with 3 per row make 4 rows.
        /// </summary>
        private int batchInsertSingleRowParameterCount;
        /// <summary>
        /// Byte size of each column's data slot within one row, filled by
        /// SetupRowBindingFormatData.
        /// </summary>
        private int [] batchInsertColumnsSize;
        /// <summary>
        /// Offset of each column's data slot from the start of a row.
        /// </summary>
        private int [] batchInsertColumnsDataPosition;
        /// <summary>
        /// Offset of each column's length/indicator slot from the start of a row.
        /// </summary>
        private int[] batchInsertColumnsLengthPosition;
        /// <summary>
        /// Total bytes of one row: for every column, a pointer-sized length slot plus its data
        /// slot.
        /// </summary>
        private int batchInsertRowSize;

        #endregion
		
	
		#region Properties

        /// <summary>
        /// Reads and writes the wrapper's handle directly, so _cmdWrapper must already exist, as it
        /// does after GetStatementHandle.
        /// </summary>
        internal IntPtr StatementHandle
        {
            get { return _cmdWrapper._stmt; }
            set { _cmdWrapper._stmt = value; }
        }

        internal TypeMap MappingTable
        {
            get {	return mappingTable; }
        }

        internal bool IsPrepared
        {
            get {	return _isPrepared; }
        }
        #endregion

        #region Private properties
        /// <summary>
        /// Timeout in seconds, sent to the driver on each execution; ResetCommandTimeout restores
        /// this same default.
        /// </summary>
        int commandTimeout = 30;
        /// <summary>
        /// Turns false the first time the driver rejects the timeout attribute, so later executions
        /// stop trying; the Connection setter turns it back on for a new connection.
        /// </summary>
        bool supportsCommandTimeout = true;
		   CommandType commandType = System.Data.CommandType.Text;
		   UpdateRowSource updatedRowSource = System.Data.UpdateRowSource.Both;
        /// <summary>
        /// Caches four descriptor handles, indexed by attribute code minus APP_ROW_DESC; every slot
        /// is zeroed whenever the statement handle is discarded, so descriptors of an old statement
        /// are not reused.
        /// </summary>
        IntPtr[] _hdesc = new IntPtr[4];
        
        /// <summary>
        /// -1 means no later cursor parameter remains; any other value is the index of the cursor
        /// parameter last handed out, and GetNextCursorStmtHandle resumes its search just after it.
        /// </summary>
        int moreResult = -1; // variable used to track result sets within ref cursors among
                             // multiple parameters 
        #endregion

        /// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.IfxCommand"]/*' />
        public IfxCommand(){
            // GetIfxTrace may return null, in which case tracing is skipped; the public members
            // here all bracket their work with ApiEntry and ApiExit in the same way.
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }

			// Finalization is suppressed from the start, so releasing the native resources depends
			// on Dispose or on the connection calling CloseFromConnection.
			System.GC.SuppressFinalize(this);
			moreResult = -1; // Default
			if(cmdTracer != null){
               cmdTracer.ApiExit();
            }
        }
        
		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.IfxCommand1"]/*' />
		public IfxCommand(string cmdText){
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry(cmdText);
            }

			System.GC.SuppressFinalize(this);
			// Going through the property runs OnSchemaChanging, which has nothing to reset yet
			// because no handle or reader exists.
			CommandText = cmdText;
			moreResult = -1; // Default
			if(cmdTracer != null){
               cmdTracer.ApiExit();
            }
        }
        
		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.IfxCommand2"]/*' />
		public IfxCommand(string cmdText, IfxConnection connection){
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry(cmdText, connection.ToString() );
            }

			System.GC.SuppressFinalize(this);
			CommandText = cmdText;
			// Assigning through the property registers the command with the connection and copies
			// the connection's type map.
			Connection = connection;
			moreResult = -1; // Default
			if(cmdTracer != null){
               cmdTracer.ApiExit();
            }
        }
        
		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.IfxCommand3"]/*' />
		public IfxCommand(string cmdText, IfxConnection connection, IfxTransaction transaction){
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry(cmdText, connection, transaction );
            }

			System.GC.SuppressFinalize(this);
			CommandText = cmdText;
			Connection = connection;
			Transaction = transaction;
			moreResult = -1; // Default
			if(cmdTracer != null){
               cmdTracer.ApiExit();
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.IfxCommand4"]/*' />
		public IfxCommand(string cmdText, IfxConnection connection, int rowFetchCount){
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry(cmdText, connection.ToString(),rowFetchCount.ToString());
            }

			System.GC.SuppressFinalize(this);
			CommandText = cmdText;
			Connection = connection;
			// Written straight to the field, with no validation.
			_rowFetchCount = rowFetchCount;
			moreResult = -1; // Default
			if(cmdTracer != null){
               cmdTracer.ApiExit();
            }
        }

        /// <summary>
        /// Reclaims state after a reader was garbage collected while the command was still
        /// Fetching: it closes the cursor on both statement handles, keeping the handles for reuse,
        /// and resets the states through CloseFromDataReader. It does nothing while the reader is
        /// alive or the command is not Fetching.
        /// </summary>
        void DisposeDeadDataReader()
        {
            if (System.Data.ConnectionState.Fetching == cmdState                                                                      &&
                null                                != weakDataReaderReference                                                        &&
                !weakDataReaderReference.IsAlive                                                    )
            {
                if (null != _cmdWrapper)
                {
                    if (IntPtr.Zero != _cmdWrapper._stmt) { UnsafeNativeMethods.Ifx32.SQLFreeStmt(_cmdWrapper._stmt, Ifx32.STMT.SQL_CLOSE); }
                    if (IntPtr.Zero != _cmdWrapper._keyinfostmt) { UnsafeNativeMethods.Ifx32.SQLFreeStmt(_cmdWrapper._keyinfostmt, Ifx32.STMT.SQL_CLOSE); }
                }
                CloseFromDataReader();
            }
        }

        /// <summary>
        /// Disposes the reader if it is still alive and, whenever a reader was tracked at all,
        /// resets the command and connection states through CloseFromDataReader.
        /// </summary>
        void DisposeDataReader()
        {
            if (null != weakDataReaderReference) 
            {
                // Copying Target into a local keeps the reader reachable between the liveness test
                // and the Dispose call.
                IDisposable o = (IDisposable) weakDataReaderReference.Target;
                if ((null != o) && weakDataReaderReference.IsAlive) 
                {
                    o.Dispose();
                }
                CloseFromDataReader();
            }
        }

        /// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Dispose"]/*' />
        override protected void Dispose(bool disposing)
        {
            // The native row-binding and row-status buffers are released on both the disposing and
            // the finalizing path, before anything else.
            if (null != _cmdWrapper)
            {
                if (_cmdWrapper._paramRowBindingBuffer != null)
                {
                    _cmdWrapper._paramRowBindingBuffer.Dispose();
                    _cmdWrapper._paramRowBindingBuffer = null;
                }
                if (_cmdWrapper._paramRowStatusBuffer != null)
                {
                    _cmdWrapper._paramRowStatusBuffer.Dispose();
                    _cmdWrapper._paramRowStatusBuffer = null;
                }
               
            }

            // When a reader is still alive, disposal is handed to that reader under its dispose
            // mutex and the method returns at once, skipping the handle cleanup and base.Dispose
            // below.
            if (disposing) { // release operational objects
                IfxDataReader liveReader = null;
                if (null != weakDataReaderReference)
                {
                    // The local copy keeps the reader from being collected between reading Target
                    // and testing IsAlive.
                    IfxDataReader o = (IfxDataReader) weakDataReaderReference.Target;
                    if (weakDataReaderReference.IsAlive)
                    {
                        liveReader = o;
                    }
			    }
                if (null != liveReader)
                {
                    // The mutex keeps this call from overlapping with the reader's own disposal.
                    liveReader._mutexDispose.WaitOne();
                    liveReader.OnTermDisposeCommand();
                    liveReader._mutexDispose.ReleaseMutex();
                    return;
                }
                else
				{
                    _parameterCollection = null;
                    transaction = null;
                    if (null != _connection)
                    {
                        // Removes this command from the connection's list before dropping the
                        // reference, so the connection no longer holds it.
                        _connection.RemoveCommand(this);
                        _connection = null;
                    }
                    if ((null == liveReader) && (null != _cmdWrapper))
                    {
                        // We are here when: Command is being canceled 
                        //                      AND
                        //                   ((there is not even a DataReader associated with this command, e.g:- you 
                        //                   do not have any data in your table, or you have not read any rows yet, this case corresponds to liveReader==null
                        //                   OR
                        //                   (there is a DataReader but has been closed on cancel, this case corresponds to weakDataReaderReference.IsAlive = false)
                        //                   )
                        // dismiss handle we own:- on client, if no memory leak occurs, no need to be 
                        // paranoid and explicitly free the statement handle
                        _cmdWrapper.DismissStatement(true);
                    }
				}
            }
            // Reached when disposing is false, or when no reader was alive; the wrapper is dropped
            // and the cached descriptors cleared because they belonged to the statement just
            // dismissed.
            _cmdWrapper = null;

			for(short i=0;i<4;i++){
				_hdesc[i] = IntPtr.Zero;
			}
			_isPrepared=false;
            base.Dispose(disposing);
			GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Exposes the flag set by Cancel and cleared by GetStatementHandle.
		/// </summary>
		internal bool Canceling
        {
			get {
				return _canceling;
			}
			set {
				_canceling = value;
			}
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.CommandText"]/*' />
		[IfxDescription("DbCommand_CommandText"), DefaultValue(""), IfxCategory("DataCategory_Data"),
		RefreshProperties(RefreshProperties.All)]
		public override string CommandText
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
				// A command whose text was never set reports an empty string instead of null.
				if(_cmdText==null){
					return String.Empty;
				}
                return _cmdText;
            }
            set
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
				// OnSchemaChanging runs only on a real change; if it throws because a reader is
				// active, the assignment is skipped and the old text stays.
				if (_cmdText != value) {
					OnSchemaChanging();
                    _cmdText = value;
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.CommandTimeout"]/*' />
		[IfxDescription("DbCommand_CommandTimeout"), DefaultValue(30)]
		public override int CommandTimeout
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return commandTimeout;
            }
            set
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
                // Negative values throw; zero is accepted and passed to the driver like any other
                // value.
                if(value<0) {
                    throw ADP.InvalidCommandTimeout(value);
                }
                commandTimeout = value;
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
        }

		public int RowFetchCount
		{
			set 
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry();
				}
				_rowFetchCount = value;
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
			}
			get 
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry();
				}
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
				return _rowFetchCount;
			}
	    }
        
		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.ResetCommandTimeout"]/*' />
		public void ResetCommandTimeout()
        {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
            // Restores the same 30-second default the field starts with.
            commandTimeout = 30;
            if ( cmdTracer != null ){
                cmdTracer.ApiExit();
            }
        }

        /// <summary>
        /// Unbinds columns, then resets parameters, each only if the step before succeeded, and
        /// finally sets statement attribute 27 to 1. The returned code is that of the last call
        /// made. A zero handle returns SUCCESS without any native call, which lets OnSchemaChanging
        /// pass both handles without checking them.
        /// </summary>
        static internal Ifx32.RETCODE ResetStatement(IntPtr hstmt) {
            Ifx32.RETCODE retcode = Ifx32.RETCODE.SUCCESS;
            if (IntPtr.Zero != hstmt) {
                if (retcode == Ifx32.RETCODE.SUCCESS) {
                    retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLFreeStmt(hstmt, Ifx32.STMT.SQL_UNBIND);
                }
                if (retcode == Ifx32.RETCODE.SUCCESS) {
                    retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLFreeStmt(hstmt, Ifx32.STMT.SQL_RESET_PARAMS);
                }
                // This call runs whatever the earlier results were, so its code replaces theirs in
                // the return value.
                retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(hstmt, 27, (System.IntPtr)1, Ifx32.SQL_IS_UINTEGER);
            }
            return retcode;
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.CommandType"]/*' />
		[IfxDescription("DbCommand_CommandType"), DefaultValue(CommandType.Text), IfxCategory("DataCategory_Data"),
		RefreshProperties(RefreshProperties.All)]
		public override CommandType CommandType
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return commandType;
            }
            set
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
				// OnSchemaChanging runs before the value is validated, so an invalid value still
				// clears the prepared state and resets the statement before the exception is
				// thrown.
				if (commandType != value) {
					OnSchemaChanging();
					// The switch only validates: Text, StoredProcedure and TableDirect are
					// accepted, any other value throws and commandType keeps its old value.
					switch (value) {
                       case System.Data.CommandType.Text:
                           break;
                       case System.Data.CommandType.StoredProcedure:
                           break;
                       case System.Data.CommandType.TableDirect:
                           break;
                       default:
                            throw ADP.InvalidCommandType(value);
                    }
					commandType = value;
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Connection"]/*' />
		[IfxDescription("DbCommand_Connection"), DefaultValue(null), IfxCategory("DataCategory_Behavior")]
		public IfxConnection Connection
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }

                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return _connection;
            }
		    set
		    {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
				// Nothing happens when both old and new are null or when the same connection is
				// assigned again.
				if ((null != value) || (null != _connection)) {
					if (value != _connection) {
						OnSchemaChanging();
						if (null != _connection) {
							_connection.RemoveCommand(this);
							if (null != _cmdWrapper) {
								// The statement handle belongs to the old connection, so it is
								// dismissed before switching.
								_cmdWrapper.DismissStatement(false);
							}
						}
						_connection = value;
						if (null != _connection) {
							// Each command keeps its own copy of the connection's type map, so
							// UserDefinedTypeFormat changes stay local to it; a format set earlier
							// carries over to the copy.
							mappingTable = _connection.MappingTable.Clone();
							mappingTable.SetUserDefinedTypeMaps(userDefinedTypeFormat);
						}
						// The new connection's driver gets a fresh chance to accept the query
						// timeout.
						supportsCommandTimeout = true;
						if (null != _connection) {
							_connection.AddCommand(this);
						}
                    }
				}
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
		    }
		}
		IDbConnection IDbCommand.Connection 
        {
			get
            {	
				return Connection;
			}
			set
            {
                // A direct cast, so assigning a connection of another type throws
                // InvalidCastException.
                Connection = (IfxConnection)value;
			}
		}

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.UserDefinedTypeFormat"]/*' />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string UserDefinedTypeFormat
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return userDefinedTypeFormat;
            }
            set
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
                // The raw value is stored even if the check below throws, because the assignment
                // comes first.
                userDefinedTypeFormat = value;
                // With no connection yet there is no type map, so the format is only checked here;
                // the Connection setter applies it when it copies one.
                (mappingTable ?? new TypeMap()).SetUserDefinedTypeMaps(value);
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.DesignTimeVisible"]/*' />
		[DefaultValue(true), DesignOnly(true), Browsable(false)]
		public override bool DesignTimeVisible
		{
			get
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry();
				}
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
                // Reads back the inverted field; see its declaration.
                return !designTimeVisible;
			}
			set
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry(value);
				}
				designTimeVisible = !value;
				// Tells designers to read this component's properties again after the change.
				TypeDescriptor.Refresh(this);
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
			}
		}

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Parameters"]/*' />
		[IfxDescription("DbCommand_Parameters"), IfxCategory("DataCategory_Data"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public IfxParameterCollection Parameters
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
				// Created on first access; until then _parameterCollection stays null, which
				// several methods test to skip binding.
				if (null == _parameterCollection) {
					_parameterCollection = new IfxParameterCollection(this);
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return _parameterCollection;
            }
        }
		IDataParameterCollection IDbCommand.Parameters 
        {
			get {	
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return Parameters;
			}
		}
        /// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Transaction"]/*' />
        [IfxDescription("DbCommand_Transaction"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IfxTransaction Transaction
        {
            get
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry();
                }

                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
                return transaction;
            }
            set
            {
                IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

                if(cmdTracer != null){
                    cmdTracer.ApiEntry(value);
                }
                // Same change test as CommandText: an active reader makes OnSchemaChanging throw
                // and the old transaction stays.
                if (transaction != value)
                {
                    OnSchemaChanging();
                    transaction = value;
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
        }
        IDbTransaction IDbCommand.Transaction {
            get { return Transaction; }
            // Direct cast; a transaction of another type throws InvalidCastException.
            set { Transaction = (IfxTransaction)value; }
        }
        
		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.UpdatedRowSource"]/*' />
		[IfxDescription("DbCommand_UpdatedRowSource"), IfxCategory("DataCategory_Behavior"), DefaultValue(UpdateRowSource.Both)]
		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry();
				}
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
				return updatedRowSource;
			}
			set
			{
				IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

				if(cmdTracer != null){
					cmdTracer.ApiEntry(value);
				}
				// Only the four defined values are stored; a number cast to the enum that is
				// outside them reaches default and throws. Unlike the other setters, this one does
				// not run OnSchemaChanging.
				switch (value) {
					case System.Data.UpdateRowSource.None:
					case System.Data.UpdateRowSource.OutputParameters:
					case System.Data.UpdateRowSource.FirstReturnedRecord:
					case System.Data.UpdateRowSource.Both:
						updatedRowSource = value;
						break;
					default:
						throw ADP.InvalidUpdateRowSource((int)value);
				}			
				if ( cmdTracer != null ){
					cmdTracer.ApiExit();
				}
			}
		}
    	#region Internal Methods
		// Internal Methods for accessing private members

        internal IntPtr GetDescriptorHandle(Ifx32.SQL_ATTR descType){
            // Descriptor attribute codes start at APP_ROW_DESC (10010), so subtracting it indexes
            // the four cached slots; codes outside 10010..10013 would fall outside the array.
            if (IntPtr.Zero == _hdesc[descType - Ifx32.SQL_ATTR.APP_ROW_DESC]){
			    // Fetches a descriptor handle at most once per slot: the driver writes it into the
			    // wrapper's reader buffer, it is read back from offset 0 and cached. Requires
			    // _cmdWrapper with its reader buffer, as set up by GetStatementHandle.
			    int length=0;
                Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLGetStmtAttrW(_cmdWrapper._stmt, (int)descType, _cmdWrapper._dataReaderBuf.Address, IntPtr.Size, out length);
				if(retcode!=Ifx32.RETCODE.SUCCESS){
                    _connection.HandleError(_cmdWrapper._stmt,Ifx32.SQL_HANDLE.STMT, retcode);
				}
				_hdesc[descType - Ifx32.SQL_ATTR.APP_ROW_DESC] = Marshal.ReadIntPtr(_cmdWrapper._dataReaderBuf.Address, 0);
			}
			return _hdesc[descType - Ifx32.SQL_ATTR.APP_ROW_DESC];
		}
		
        
        // Obtain the statement handle from the CMDWrapper
		// If the statement handle does not exist at the server
		// obtain a handle to a statement and set it in the command wrapper
        internal IntPtr GetStatementHandle(){
            // Creates the wrapper lazily and refreshes its connection and text on every call, so
            // the wrapper always follows the current properties.
            if (null == _cmdWrapper) {
				_cmdWrapper = new CMDWrapper();
            }
            _cmdWrapper._connection = _connection;
                        
            _cmdWrapper._cmdText = _cmdText;
                
           if (null == _cmdWrapper._dataReaderBuf) {
                // The 64 KB reader buffer is allocated once per wrapper and reused by later
                // executions.
                _cmdWrapper._dataReaderBuf = new CNativeBuffer(65536);
                _cmdWrapper.isDisposed = false;
            }
            
            IntPtr locStmt = _cmdWrapper._stmt;
            if (IntPtr.Zero != locStmt)
            {
                // A pending Cancel closes the cursor left open on the reused handle before
                // anything is bound to it.
                if (_canceling)
                {
                    UnsafeNativeMethods.Ifx32.SQLFreeStmt(_cmdWrapper._stmt, Ifx32.STMT.SQL_CLOSE);
                    _canceling = false;
                }

                // Unbind the parameters if they are bound
                // Fetch IFX.NET does not have a way to Unbind only column parameters
                // or param parameters, hence SQL_UNBIND will be used to remove both
                if (_parameterCollection != null && _parameterCollection.Count > 0 &&
                    _parameterCollection.CollectionIsBound && _parameterCollection.BindingIsValid)
                {
                    UnsafeNativeMethods.Ifx32.SQLFreeStmt(locStmt, Ifx32.STMT.SQL_UNBIND);
                    // Marks the collection unbound so the next execution binds every parameter
                    // again.
                    _parameterCollection.CollectionIsBound = false;
                }
            }
            else
            {
                // A newly allocated handle has nothing prepared on it, so the prepared flag is
                // cleared.
                _isPrepared = false;
                AllocateStatementHandle(out locStmt);

                _cmdWrapper._stmt = locStmt;
                _cmdWrapper.isDisposed = false;
            }
            return locStmt;
        }

        /// <summary>
        /// Obtains a keyinfo statement handle from the command wrapper. if none exists, one is
        ///  allocated and returned.
        /// </summary>
        /// <returns></returns>
        private IntPtr GetKeyInfoStatementHandle()
        {
            // Assumes the wrapper exists; ExecuteReaderObject calls this only after
            // GetStatementHandle. An existing key-info handle is reused.
            IntPtr locStmt = _cmdWrapper._keyinfostmt;

            if (IntPtr.Zero == locStmt)
            {
                AllocateStatementHandle(out locStmt);

                _cmdWrapper._keyinfostmt = locStmt;
            }
            return locStmt;
        }

        private void AllocateStatementHandle(out IntPtr stmt)
        {
            // Allocates the handle from the connection's handle; on failure the diagnostics are
            // read from the connection handle because the statement does not exist.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLAllocHandle(Ifx32.SQL_HANDLE.STMT, _connection._dbcWrapper.hdbc, out stmt);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(_connection._dbcWrapper.hdbc, Ifx32.SQL_HANDLE.DBC, retcode);
            }
        }

        /// <summary>
		/// Attempt to cancel this command.
		/// </summary>
		public override void Cancel() {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }


            // Cancel needs an open connection and throws otherwise.
            if (null == _connection) {
                throw ADP.ConnectionRequired("Cancel");
            }
            if (ConnectionState.Open != _connection.State) {
                throw ADP.OpenConnectionRequired("Cancel", _connection.State);
            }
			// When the command wrapper is present and we have a stmt handle we may not really
			// have executed
			_canceling = true;
			// The flag is set even without a statement handle; it is consumed only by a later
			// GetStatementHandle call that finds an existing handle.
			if ((_cmdWrapper != null) && ( _cmdWrapper._stmt != IntPtr.Zero ))
			{
			    UnsafeNativeMethods.Ifx32.SQLCancel(_cmdWrapper._stmt);
			}
			
            if ( cmdTracer != null ){
                cmdTracer.ApiExit();
            }
        }

        /// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Clone"]/*' />
        Object ICloneable.Clone()
        {
            // Copies settings through the public setters, so the clone registers with the same
            // connection and runs their checks; native handles, prepared state and batch layouts
            // are not copied and are rebuilt when the clone executes.
            IfxCommand clone = new IfxCommand();
            clone.CommandText  = CommandText;
            clone.CommandTimeout  = CommandTimeout;
            clone.CommandType  = CommandType;
            clone.Connection = Connection;
            clone.Transaction  = Transaction;
			clone.supportsCommandTimeout = supportsCommandTimeout;
            clone.UpdatedRowSource  = UpdatedRowSource;
            // The field is set directly, so the format check in the property setter is skipped.
            clone.userDefinedTypeFormat = userDefinedTypeFormat;
            // Replaces the map the Connection setter copied from the connection with a copy of
            // this command's own map, or null when this command has none.
            clone.mappingTable = mappingTable?.Clone();
            clone.batchInsertSingleRowParameterCount = batchInsertSingleRowParameterCount;
            clone.isBatchInsert = isBatchInsert;
            // Testing the field first avoids creating an empty collection just to count it.
            if ((null != _parameterCollection) && (0 < Parameters.Count))
            {
                IfxParameterCollection c = clone.Parameters;
                foreach(ICloneable p in Parameters)
                {
                    // Each parameter is cloned, so later edits on either command do not affect the
                    // other.
                    c.Add(p.Clone());
                }
            }
            return clone;
        }

        internal bool RecoverFromConnection()
        {
            // Returns true when the command is idle, including after a collected reader has just
            // been reclaimed.
            DisposeDeadDataReader();
            return (ConnectionState.Closed == cmdState);
        }

        internal void CloseFromConnection()
        {
            // Full teardown: the reader is disposed, the statement dismissed, the wrapper dropped,
            // and the prepared flag, descriptor cache and transaction cleared; the command stays
            // registered with its connection.
            DisposeDataReader();
            if (null != _cmdWrapper) 
            {
                _cmdWrapper.DismissStatement(true);
            }
            _cmdWrapper = null;
			_isPrepared=false;
			for(short i=0;i<4;i++){
				_hdesc[i] = IntPtr.Zero;
			}
            transaction = null;
        }

        internal void CloseFromDataReader() 
        {
			// Drops the reader reference and clears the connection flag matching the current
			// state: Fetching clears the fetching flag, any other state the executing flag. The
			// command always ends up Closed.
			weakDataReaderReference = null;
            if (null != _connection) 
            {
				if (ConnectionState.Fetching == cmdState)
				{
					_connection.SetStateFetchingFalse();
				}
				else 
				{
					_connection.SetStateExecutingFalse();
				}
			}
			cmdState = ConnectionState.Closed;
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.CreateParameter"]/*' />
		public IfxParameter CreateParameter() {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
            
			// Returns a new parameter that is not added to Parameters.
			IfxParameter temp = new IfxParameter();
            if ( cmdTracer != null ){
                         cmdTracer.ApiExit();
            }
			return temp;
		}
		IDbDataParameter IDbCommand.CreateParameter() {
			return CreateParameter();
		}

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.ExecuteNonQuery"]/*' />
		public override int ExecuteNonQuery() 
        {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
			// The permission demand runs before any work; a failed demand throws before execution.
			IfxConnection.IfxPermission.Demand();
            int ret = -1;
            IDataReader reader = null;

            try 
            {
                // Goes through the full reader path; Close comes before RecordsAffected is read,
                // and ret stays -1 only when nothing ran.
                reader = ExecuteReaderObject(CommandBehavior.Default, "ExecuteNonQuery");
                reader.Close();
				ret = reader.RecordsAffected;
            }
            finally 
            {
                if (null != reader) 
                {
                    // Runs also when execution threw after the reader was created; when
                    // ExecuteReaderObject itself throws, reader is still null and nothing is
                    // disposed.
                    reader.Dispose();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
			return ret;
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.ExecuteReader"]/*' />
		public IfxDataReader ExecuteReader()
        {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
            if ( cmdTracer != null ){
                cmdTracer.ApiExit();
            }
			// ApiExit is logged before the execution starts, so the trace does not span it.
			return ExecuteReader(CommandBehavior.Default);
		}
		IDataReader IDbCommand.ExecuteReader() {
			return ExecuteReader();
		}

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.ExecuteReader1"]/*' />
		public IfxDataReader ExecuteReader(CommandBehavior behavior) 
        {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry(behavior);
            }
            IfxConnection.IfxPermission.Demand();
            
            if ( cmdTracer != null ){
                 cmdTracer.ApiExit();
            }
			// The trace ends here, before the execution it wraps.
			return ExecuteReaderObject(behavior, "ExecuteReader");
		}
		IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) 
		{
			return ExecuteReader(behavior);
		}

		private IfxDataReader ExecuteReaderObject(CommandBehavior behavior, string method)
        {
			// Records whether the latch was taken, so the finally block releases only a latch this
			// call holds.
			bool needToReleaseLatch = false;
            IfxDataReader dataReader = null;
            try
            {
                // The latch is taken only when a connection exists and is not closed; otherwise
                // the checks below throw without holding it.
                if ((null != _connection) && (ConnectionState.Closed != _connection.State))
                {
                    _connection.GetLatch("IfxCommand:ExecuteReaderObject");
                    needToReleaseLatch = true;
                }
				// Thrown while cmdState is still Closed, so the finally block has no state to undo
				// and only releases the latch.
				if ((null == _cmdText) || (0 == _cmdText.Length))
				{
					throw ADP.CommandTextRequired(method);
				}
                // From here the connection is marked executing and cmdState is Executing, so any
                // later failure is undone in the finally block.
                ValidateConnectionAndTransaction(method);

                // undo the user's SingleResult/SingleRow collusion
                if (CommandBehavior.SingleRow == (CommandBehavior.SingleRow & behavior))
                {
                    // SingleRow implies SingleResult: a behavior of SingleRow (8) becomes
                    // SingleRow | SingleResult (9).
                    behavior |= CommandBehavior.SingleResult;

                }
                IntPtr hstmt = GetStatementHandle();
                IntPtr keyinfostmt = IntPtr.Zero;
                // A second handle is needed only when key information is requested.
                if (CommandBehavior.KeyInfo == (behavior & CommandBehavior.KeyInfo))
                {
                    keyinfostmt = GetKeyInfoStatementHandle();
                }
                // The reader is created before execution so the finally block can dispose it if
                // any later step fails.
                dataReader = new IfxDataReader(hstmt, keyinfostmt, this, behavior, _cmdWrapper);

                // default CommandTimeout to 30 seconds, to match msSql
                
                Ifx32.RETCODE retcode;
				// The timeout is tried on every execution while supported; a rejection quietly
				// disables it for this command until the connection changes.
				if (supportsCommandTimeout) {
					retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(hstmt, (int)Ifx32.SQL_ATTR.QUERY_TIMEOUT, (IntPtr)CommandTimeout, Ifx32.SQL_IS_UINTEGER);
					// FXCop suggested using do/while loop, but not needed since no real error handling here
					if (retcode != Ifx32.RETCODE.SUCCESS) {
						supportsCommandTimeout = false;
					}
				}
                
				// When behavior is KeyInfo or SchemaOnly, then we need to prepare the statement.
                // This gets us the colInfo.
				if ((dataReader.IsBehavior(CommandBehavior.KeyInfo)) || (dataReader.IsBehavior(CommandBehavior.SchemaOnly)))
				{
					// Prepares for KeyInfo and SchemaOnly; the flag is set before the result is
					// checked, and a failure goes to HandleError.
					retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrepareW(hstmt, AdjustedCommandText, -3);
					_isPrepared=true;
					if (retcode != Ifx32.RETCODE.SUCCESS)
					{
						_connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
					}
				}
                // SchemaOnly skips binding and execution, leaving the reader with only the
                // prepared metadata.
                if (!dataReader.IsBehavior(CommandBehavior.SchemaOnly))
				{
                    // bind all parameters following the setting of the various attributes
                    if (null != _parameterCollection)
                    {
                        // An empty collection binds nothing and leaves the binding flags as they
                        // were.
                        if (0 < _parameterCollection.Count)
                        {
                            
                            if (isBatchInsert)
                            {
                                // The order matters: the layout sizes the row, SetupInsertCursor
                                // allocates buffers from that size, the values are marshalled into
                                // those buffers, and only then is each column bound to its slot in
                                // the first row.
                                SetupRowBindingFormatData(hstmt);
                                SetupInsertCursor(hstmt);
                                PrepareRowBindingData(hstmt);
                                PerformRowBinding(hstmt);
                            }
                            else
                            {
                                //cache this because it won't change and divide this is expensive
                                //and we use it twice                        
                                int nParameterCount = _parameterCollection.Count;
                                // One value buffer and one length buffer per parameter; the reader
                                // receives the same buffers.
                                _cmdWrapper.ReAllocParameterBuffers(nParameterCount);

                                dataReader.SetParameterBuffers(_cmdWrapper._paramValueBuffers, _cmdWrapper._paramLenIndBuffers);

                                for (int paramIndex = 0; paramIndex < nParameterCount; paramIndex++)
                                {
                                    //if you detect a BLOB or a CLOB you sould set the attribute to SQL_TRUE, as per the sample we got.
                                    //BLOB values are detected as byte[] and CLOB values as char[].
                                    if (null != _parameterCollection[paramIndex].userValue && false == _loautoset)
                                    {
                                        // The large-object attribute is set at most once per
                                        // command, when a Blob parameter holds a byte[] or a Clob
                                        // parameter holds a char[]; the types are matched by their
                                        // runtime names, and a failure throws at once.
                                        if (((_parameterCollection[paramIndex].userValue.GetType().Name == "Byte[]" && _parameterCollection[paramIndex].IfxType == IfxType.Blob))
                                             || ((_parameterCollection[paramIndex].userValue.GetType().Name == "Char[]" && _parameterCollection[paramIndex].IfxType == IfxType.Clob)))
                                        {
                                            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(hstmt, 2262, (System.IntPtr)Ifx32.SQL_TRUE, Ifx32.SQL_IS_INTEGER);
                                            _loautoset = true;
                                            if (retcode != Ifx32.RETCODE.SUCCESS)
                                            {
                                                throw ODC.ExceptionNoInfoMsg("SQL_INFX_ATTR_LO_AUTOMATIC");
                                            }
                                        }
                                    }
                                    // Parameter numbers are 1-based, so the parameter at index 0
                                    // binds as number 1.
                                    _parameterCollection[paramIndex].Bind(dataReader, hstmt, this, (short)(paramIndex + 1), _cmdWrapper._paramValueBuffers[paramIndex], _cmdWrapper._paramLenIndBuffers[paramIndex]);
                                }
                            }
                            // These flags tell GetStatementHandle to unbind before the next
                            // execution.
                            _parameterCollection.CollectionIsBound = true;
                            _parameterCollection.BindingIsValid = true;
                        }
                    }

                    if (dataReader.IsBehavior(CommandBehavior.KeyInfo) || _isPrepared)
                    {
                        // A statement prepared by Prepare, by the KeyInfo path or by batch setup
                        // is executed as prepared; otherwise the text is sent with a direct
                        // execute.
                        retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLExecute(hstmt);
                    }
                    else
                    {
                        retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLExecDirectW(hstmt, AdjustedCommandText, -3);
                    }
                    // NO_DATA is accepted as success.
                    if ((retcode!=Ifx32.RETCODE.SUCCESS) && (Ifx32.RETCODE.NO_DATA != retcode))
                    {
                        // Batch insert errors are thrown directly with their diagnostics; other
                        // errors go through the connection's HandleError.
                        if (isBatchInsert)
                            throw new IfxException(Ifx32.GetDiagErrors(hstmt, Ifx32.SQL_HANDLE.STMT, retcode),retcode);
                        else
                        _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
                    }
                }
                // The reader is tracked before the connection is marked fetching.
                weakDataReaderReference = new WeakReference(dataReader);
				// mark connection as fetching data
				_connection.SetStateFetchingTrue();

                //if an output parameter is a plsql ref cursor, we need to handle the
                //backend resultset cursor for that parameter first -- make sure the
                //backend resultset does not reset the open reference cursor
                //should be the first loop before we handle parsing column buffers; a batch
                //insert or a SchemaOnly prepare binds no per-parameter buffers and returns no cursor
                IfxParameter cursorParam = (isBatchInsert || dataReader.IsBehavior(CommandBehavior.SchemaOnly)) ? null : GetOutputCursorParameter();
                // A batch insert or a SchemaOnly call never looks for a cursor; otherwise the
                // first output cursor parameter gets its own statement handle.
                if (cursorParam != null)
                {
                    // A zero handle is not passed on to the reader.
                    IntPtr cursHandle = GenerateCursorStmtHandle(cursorParam);
                    if (cursHandle != IntPtr.Zero)
                    {
                        //set the outref cursor handle in the datareader
                        dataReader.SetCursorIdStmtHandle(cursHandle);
                    }
                }

				// SchemaOnly readers are left where they are, without moving to a first result.
				if (!dataReader.IsBehavior(CommandBehavior.SchemaOnly))
				{
                    // backend resultsets are now included in the datareader
                    dataReader.FirstResult();
				}
                // Set last, so reaching Fetching means success; the finally block treats any other
                // state as a failure to undo.
                cmdState = ConnectionState.Fetching;
            }
            finally
            {
                // Failure cleanup: bindings are cleared, the reader disposed, states reset and the
                // row buffer freed; none of this runs on success.
                if (ConnectionState.Fetching != cmdState)
                {
                    if (null != dataReader)
                    {
                        int count = (null != _parameterCollection) ? _parameterCollection.Count : 0;
                        for (int i = 0; i < count; ++i)
                        {
                            _parameterCollection[i].ClearBinding();
                        }
                        dataReader.Dispose();
                    }

                    // Skipped when the failure came before ValidateConnectionAndTransaction, since
                    // the connection was never marked executing.
                    if (ConnectionState.Closed != cmdState)
                    {	// only possible after connection is allocated
                        cmdState = ConnectionState.Closed;
                        //It is best to call SetStateExecutingFalse here, instead of in the if below.
                        _connection.SetStateExecutingFalse();
                    }
                    // Only the row data buffer is freed; the row status buffer stays, so
                    // GetBatchInsertRowsStatus can still read per-row results after a failed
                    // batch.
                    if(_cmdWrapper!=null && _cmdWrapper._paramRowBindingBuffer != null)
                    {
                        _cmdWrapper._paramRowBindingBuffer.Dispose();
                        _cmdWrapper._paramRowBindingBuffer = null;
                    }
                }
				// The latch is released on success and on failure.
				if (needToReleaseLatch && null != _connection) 
				{
					_connection.ReleaseLatch("IfxCommand:ExecuteReaderObject");
				}
            }
            return dataReader;
        }

        /// <summary>
        /// Iterates through all the output paramater and checks if any of the output
        /// is of type RefCursor and returns the correct cursor. The moreResult variable
        /// if >= 0, is used to keep track of subsequent result sets. The nextresult method
        /// in the IfxDataReader assures that all the result sets are gone through
        /// </summary>
        /// <returns></returns>
        private IfxParameter GetOutputCursorParameter()
        {
            // Walks every parameter in order, reading back the value of each non-cursor parameter
            // whatever its direction, and of the first non-input cursor parameter; later cursor
            // parameters are left for GetNextCursorStmtHandle. With parameters [int, out cursor,
            // out cursor], index 1 is returned and moreResult becomes 1; with the only cursor
            // last, moreResult stays -1.
            bool found = false;
            IfxParameter ifxReturn = null;

            IfxParameterCollection localParams = Parameters;
            // Reset on every execution, so a cursor search from an earlier run never carries over.
            moreResult = -1;
            int index = 0;
            while (index < localParams.Count)
            {
                if (localParams[index].IfxType == IfxType.Cursor)
                {
                    if (!found && localParams[index].Direction != ParameterDirection.Input)
                    {
                        if (index + 1 == localParams.Count)
                        {
                            moreResult = -1;
                        }
                        else
                        {
                            moreResult = index;
                        }
                        // Reading the output value fills the parameter's Value, which
                        // GenerateCursorStmtHandle then passes to the driver.
                        localParams[index].GetOutputValue(_cmdWrapper._stmt, _cmdWrapper._paramValueBuffers[index], _cmdWrapper._paramLenIndBuffers[index]);
                        ifxReturn = localParams[index];
                        found = true;
                    }
                }
                else
                {
                    localParams[index].GetOutputValue(_cmdWrapper._stmt, _cmdWrapper._paramValueBuffers[index], _cmdWrapper._paramLenIndBuffers[index]);
                }
                index++;
            }
            return ifxReturn;
        }

        /// <summary>
        /// A utility to create a cursor handle based on the 
        /// IfxParameter passed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private IntPtr GenerateCursorStmtHandle(IfxParameter param)
        {
            // A null parameter returns a zero handle without allocating anything.
            IntPtr hstmt = IntPtr.Zero;
            if (param == null) return hstmt;

            // Each cursor gets a newly allocated handle, separate from the command's own
            // statement.
            AllocateStatementHandle(out hstmt);

            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(hstmt, 2284, (System.IntPtr) Ifx32.SQL_TRUE, Ifx32.SQL_IS_UINTEGER);
            if (retcode != Ifx32.RETCODE.SUCCESS && Ifx32.RETCODE.NO_DATA != retcode)
            {
                _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            // The cast requires the output value to be a boxed long; any other boxed type throws
            // InvalidCastException.
            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(hstmt, 2285, (System.IntPtr)(long)param.Value, Ifx32.SQL_IS_INTEGER);
            if (retcode != Ifx32.RETCODE.SUCCESS && Ifx32.RETCODE.NO_DATA != retcode)
            {
                _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            // Prepared with null text, so the statement is defined only by the attributes set
            // above; NO_DATA is accepted at each step.
            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrepareW(hstmt, null, -3);
            if (retcode != Ifx32.RETCODE.SUCCESS && Ifx32.RETCODE.NO_DATA != retcode)
            {
                _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            return hstmt;
        }

        /// <summary>
        /// Iterates through other parameters if any and checks for out params of type
        /// RefCursor. if there are any generates a cursor handle otherwise returns
        /// IntPtr.Zero
        /// </summary>
        /// <returns></returns>
        internal IntPtr GetNextCursorStmtHandle()
        {
            // -1 means no cursor parameter remains after the one last handed out.
            if (moreResult == -1) return IntPtr.Zero;

            IfxParameterCollection locParameters = Parameters;

            if (locParameters.Count > 0)
            {
                // The search resumes just after the last cursor returned; with parameters [cursor,
                // int, cursor] and moreResult 0, it checks index 1, finds the cursor at 2, sets
                // moreResult to -1 because that is the last parameter, and returns its handle.
                int index = moreResult + 1;
                while (index < locParameters.Count)
                {
                    IfxParameter lparam = locParameters[index];
                    if (lparam.IfxType == IfxType.Cursor && lparam.Direction != ParameterDirection.Input)
                    {
                        if (index + 1 == locParameters.Count)
                        {
                            moreResult = -1;
                        }
                        else
                        {
                            moreResult = index;
                        }
                        lparam.GetOutputValue(_cmdWrapper._stmt, _cmdWrapper._paramValueBuffers[index], _cmdWrapper._paramLenIndBuffers[index]);
                        return GenerateCursorStmtHandle(lparam);
                    }
                    index++;
                }
            }

            // Reaching the end without a match ends the sequence for good.
            moreResult = -1;
            return IntPtr.Zero;
        }

        private void PerformRowBinding(IntPtr stmt)
        {
            // Binds each column to its slot in the first row only; with row-wise binding set up in
            // SetupInsertCursor, the driver reaches later rows by stepping one row size at a time.
            for (int howmanyparams = 0; howmanyparams < batchInsertSingleRowParameterCount; howmanyparams++)
            {
                IntPtr ind_ptr, data_ptr;
                data_ptr = CNativeBuffer.IntPtrOffset(_cmdWrapper._paramRowBindingBuffer.Address, batchInsertColumnsDataPosition[howmanyparams]); // + zero for the first iteration

                ind_ptr = CNativeBuffer.IntPtrOffset(_cmdWrapper._paramRowBindingBuffer.Address, batchInsertColumnsLengthPosition[howmanyparams]); // + zero for the first iteration;

                _parameterCollection[howmanyparams].PerformRowBinding(stmt, this, (short)(howmanyparams + 1), data_ptr, ind_ptr, batchInsertColumnsSize[howmanyparams]);
            }
        }

        internal Encoding ValidateAndGetDbLocaleEncoding()
        {
            // Picks the charset: both locales empty gives "en_US.819"; only the client empty gives
            // the database locale; the database empty with a client set throws; equal locales give
            // the database locale, as does the client "en_us.cp1252" with the database
            // "en_us.819"; any other pair throws.
            String clientLocale = Connection.ClientLocale.ToLower();
            String databaseLocale = Connection.DatabaseLocale.ToLower();
            String charset = String.Empty;
            if (String.IsNullOrEmpty(clientLocale) && String.IsNullOrEmpty(databaseLocale))
            {
                charset = "en_US.819"; //ISO8859-1
            }
            else if (String.IsNullOrEmpty(clientLocale))
            {
                charset = databaseLocale;
            }
            else
            {
                if (String.IsNullOrEmpty(databaseLocale))
                    throw new Exception("Both DatabaseLocale and ClientLocale should be same as Server character set.");
                // Both values are already lowercased, so the case-insensitive compare also matches
                // them exactly.
                if ((String.Compare(clientLocale,databaseLocale,true)) == 0)
                    charset = databaseLocale;
                else if (clientLocale == "en_us.cp1252" && databaseLocale == "en_us.819")
                    charset = databaseLocale;
                else
                    throw new Exception("Both DatabaseLocale and ClientLocale should be same as Server character set.");
            }
            // The caller treats a null result as an unsupported locale.
            return DrameLiaEncoding.GetEncoding(charset);
        }

        private void PrepareRowBindingData(IntPtr stmt)
        {
            // Text values are encoded with the database charset, so a locale mismatch fails before
            // anything is written into the buffer.
            Encoding dbEncoding = ValidateAndGetDbLocaleEncoding();

            if (dbEncoding == null)
                throw new Exception("Invalid DatabaseLocale or ClientLocale, it should be zh_cn.utf8 or zh_cn.gb18030-2000.");
            //++++++++++++++++++++++++++ DATA AND LENGTH  ++++++++++++++++++++++++++++++
            for (int index = 0; index < _parameterCollection.Count; index++)
            {
                IfxParameter lparam = _parameterCollection[index];

                TypeMap typeMap;
                // Parameter numbers passed to the driver are 1-based across the whole collection,
                // not per row.
                object tempobject = lparam.GetOdbcValueAndTypeMap(stmt, this, (short)(index + 1), out typeMap);
                byte precision = lparam.GetParameterPrecision(tempobject);

                // Maps the flat index onto the row layout: with 3 parameters per row, index 7 is
                // row 2, column 1.
                int rowIndex = index / batchInsertSingleRowParameterCount;
                int colIndex = index % batchInsertSingleRowParameterCount;

                // With a 30-byte row and column 1's data at offset 20, index 7 is written at 2 *
                // 30 + 20 = 80.
                int dataOffset = rowIndex * batchInsertRowSize + batchInsertColumnsDataPosition[colIndex];
                int lenOffset = rowIndex * batchInsertRowSize + batchInsertColumnsLengthPosition[colIndex];

                _cmdWrapper._paramRowBindingBuffer.MarshalToNativeRowBinding(tempobject, lparam.IfxType,
                            typeMap._sql_c, precision, batchInsertColumnsSize[colIndex], dbEncoding, dataOffset, lenOffset);
            }
        }

        private void SetupInsertCursor(IntPtr stmt)
        {
            // Statement attribute 2255 is switched on before the array size and bind type are set.
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(stmt, 2255, (System.IntPtr)Ifx32.SQL_TRUE, 0);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            // Integer division, so Count is expected to be a whole multiple of the per-row count:
            // 12 parameters with 3 per row give 4 rows.
            int arraySize = _parameterCollection.Count / batchInsertSingleRowParameterCount;
            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(stmt, (int)Ifx32.SQL_ATTR.PARAMSET_SIZE, (System.IntPtr)arraySize, 0);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            // Setting the bind type to the row size selects row-wise binding with that stride.
            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(stmt, (int)Ifx32.SQL_ATTR.PARAM_BIND_TYPE, (System.IntPtr)batchInsertRowSize, 0); //sizeofrow
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }

            // Buffers for all rows and their statuses are allocated only after the layout is
            // known.
            _cmdWrapper.AllocParamRowBindingBuffers(batchInsertRowSize, arraySize);

            // The driver writes one status value per row here; GetBatchInsertRowsStatus reads them
            // back.
            retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLSetStmtAttrW(stmt, (int)Ifx32.SQL_ATTR.PARAM_STATUS_PTR, _cmdWrapper._paramRowStatusBuffer.Address, 0);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }
        }
        
        #endregion
        
        #region Batch Insert methods

        internal bool IsBatchInsert
        {
            get
            {
                return isBatchInsert;
            }
            set
            {
                // Set from outside before execution; ExecuteReaderObject reads it to choose the
                // binding path.
                isBatchInsert = value;
            }
        }

        internal int BatchInsertSingleRowParameterCount
        {
            get
            {
                return batchInsertSingleRowParameterCount;
            }
            set
            {
                // Must be above zero before a batch execution, since the row count is the
                // parameter count divided by it.
                batchInsertSingleRowParameterCount = value;
            }
        }

        /// <summary>
        /// detects the lvarchar/blob/clob column types 
        /// </summary>
        /// <returns></returns>
        internal bool HasBigObjectInInsertStatement()
        {
            // Prepares the current text on the command's statement handle and describes every
            // parameter; the result is true if any of them is a blob, clob or long
            // binary/character type.
            IntPtr hstmt = GetStatementHandle();
            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrepareW(hstmt, AdjustedCommandText, -3);
            if (retcode != Ifx32.RETCODE.SUCCESS)
            {
                _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
            }
            bool hasBigObjs = false;
            ulong sqlTypeSize = 0;
            short decDigits = 0;
            bool isNullable = false;
            Ifx32.SQL_TYPE sqlType = Ifx32.SQL_TYPE.CHAR;
            for (int index = 0; index < _parameterCollection.Count; index++)
            {
                // The index is passed zero-based; DescribeParameter adds one.
                retcode = DescribeParameter((short)index, out sqlType, out sqlTypeSize, out decDigits, out isNullable);

                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode);
                }
                if (sqlType == Ifx32.SQL_TYPE.UDT_BLOB || sqlType == Ifx32.SQL_TYPE.UDT_CLOB
                     || sqlType == Ifx32.SQL_TYPE.LONGVARBINARY || sqlType == Ifx32.SQL_TYPE.LONGVARCHAR || sqlType == Ifx32.SQL_TYPE.WLONGVARCHAR)
                {
                    hasBigObjs = true;
                }
            }
            return hasBigObjs;
        }

        /// <summary>
        /// Gets the status of insert operation for each row, in batch insert operation
        /// </summary>
        /// <returns></returns>
        internal short[] GetBatchInsertRowsStatus()
        {
            short[] result = null;
            // Returns null when no batch buffers have been allocated.
            if (null != _cmdWrapper._paramRowStatusBuffer)
            {
                result = new short[(Parameters.Count / BatchInsertSingleRowParameterCount)];
                for (int index = 0; index < (Parameters.Count / BatchInsertSingleRowParameterCount); index++)
                {
                    // One 16-bit status per row at 2-byte steps, so row 3 is read at offset 6.
                    result[index] = Marshal.ReadInt16(CNativeBuffer.IntPtrOffset(_cmdWrapper._paramRowStatusBuffer.Address, index * 2));
                }
            }
            return result;
        }

        #endregion

        #region RowBinding Setup methods

        /// <summary>
        /// Calculates the fixed length data (in the sql_c format) for a single row, always from first row
        /// </summary>
        /// <param name="stmt"></param>
        private void SetupRowBindingFormatData(IntPtr stmt)
        {
            Ifx32.RETCODE retcode;
            // Prepares only when no earlier step has, since describing parameters needs a prepared
            // statement.
            if (!_isPrepared) //we may have prepared it already to get column type info.
            {
                retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrepareW(stmt, AdjustedCommandText, -3);
                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
                }
                _isPrepared = true;
            }
            Ifx32.SQL_TYPE sqlType = Ifx32.SQL_TYPE.CHAR;
            ulong sqlTypeSize = 0;
            short decDigits = 0;
            bool isNullable = false;
            // The layout is rebuilt from scratch on every batch execution.
            batchInsertRowSize = 0;
            batchInsertColumnsSize = new int[batchInsertSingleRowParameterCount];
            batchInsertColumnsDataPosition = new int[batchInsertSingleRowParameterCount];
            batchInsertColumnsLengthPosition = new int[batchInsertSingleRowParameterCount];

            for (int index = 0; index < batchInsertSingleRowParameterCount; index++)
            {
                retcode = DescribeParameter((short)index, out sqlType, out sqlTypeSize, out decDigits, out isNullable);
                if (retcode != Ifx32.RETCODE.SUCCESS)
                {
                    _connection.HandleError(stmt, Ifx32.SQL_HANDLE.STMT, retcode);
                }
                // For Decimal, we need sqlTypeSize*2
                // We always need sqlTypeSize*2 since we don't know upfront what will be user
                // defined precision and scale
                if (sqlType == Ifx32.SQL_TYPE.DECIMAL)
                {
                    // With a reported size of 16, a decimal column reserves 32 bytes of data.
                    sqlTypeSize *= 2;
                }

                // Each column takes a pointer-sized length slot followed by its data: on a 64-bit
                // process, sizes 4 and 10 place column 0's length at 0 and data at 8, column 1's
                // length at 12 and data at 20, for a 30-byte row.
                batchInsertColumnsLengthPosition[index] = batchInsertRowSize;
                batchInsertRowSize += IntPtr.Size;//reserve length fields
                batchInsertColumnsDataPosition[index] = batchInsertRowSize;//offset of data for this column
                batchInsertColumnsSize[index] = (int)sqlTypeSize;
                batchInsertRowSize += (int)sqlTypeSize;//for actual data
            }
        }

        #endregion

        #region Misc Methods

        /// <summary>
		/// Executes the query, and returns the first column of the first row
		/// in the result set returned by the query. Extra columns or rows are
		/// ignored.
		/// </summary>
		/// <returns>
		/// The first column of the first row in the result set, or a null
		/// reference if the result set is empty.
		/// </returns>
		public override Object ExecuteScalar() {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
            IfxConnection.IfxPermission.Demand();
            Object val = null;
            IDataReader reader = null;

            try 
            {
                // Uses the full reader path with default behavior; the reader is disposed in
                // finally whatever happens.
                reader = ExecuteReaderObject(CommandBehavior.Default, "ExecuteScalar");
                if (reader.Read())
                {
                    // A row with no columns also gives null.
                    if (0 < reader.FieldCount) 
                    {
                        val = reader.GetValue(0);
                    }
                }
            }
            finally 
            {
                if (null != reader) 
                {
                    reader.Dispose();
                }
                if ( cmdTracer != null ){
                    cmdTracer.ApiExit();
                }
            }
			return val; // return the first row, first column
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.OnSchemaChanging"]/*' />
		internal void OnSchemaChanging() 
        {
            // The prepared flag is cleared first, so it stays cleared even when the method then
            // throws.
            _isPrepared = false;
            if (ConnectionState.Closed != cmdState) 
            {
                // A reader that was collected without being closed is reclaimed first; only a live
                // reader makes the change fail.
                DisposeDeadDataReader();
                if (ConnectionState.Closed != cmdState) 
                {
                    // if we must have a valid handle, then fail
                    throw ADP.CommandIsActive(this,cmdState);
                }
            }
            // Both handles are reset, and the results are ignored; a zero handle is skipped inside
            // ResetStatement.
            if (null != _cmdWrapper) 
            {
                // as long as we have something to reset, make sure its reset
                ResetStatement(_cmdWrapper._stmt);
                ResetStatement(_cmdWrapper._keyinfostmt);
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.Prepare"]/*' />
		public override void Prepare() 
        {
            IfxTrace cmdTracer = IfxTrace.GetIfxTrace();

            if(cmdTracer != null){
                cmdTracer.ApiEntry();
            }
			IfxConnection.IfxPermission.Demand();
            // Requires an open connection and throws otherwise.
            if ((null == _connection) || !_connection.IsOpen) {
				throw ADP.InvalidOperation(Res.IfxCommand_Prepare_ExpectsAnOpenConnection);
            }
			// TableDirect returns without preparing and leaves the prepared flag unchanged.
			if (CommandType == System.Data.CommandType.TableDirect) {
				return;
			}
            // obtain statement handle from CMDWrapper or create a new one
            // (failing if necessary)
			IntPtr hstmt = GetStatementHandle();

            // let the ODBC driver do some prepares
			Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLPrepareW(hstmt, AdjustedCommandText, -3);
            if (retcode!=Ifx32.RETCODE.SUCCESS) {
                _connection.HandleError(hstmt, Ifx32.SQL_HANDLE.STMT, retcode );
            }
            // Marks the statement prepared so the next execution calls SQLExecute on this handle,
            // unless a property change or a new handle clears the flag first.
            _isPrepared = true;
			StatementHandle = hstmt;
            if ( cmdTracer != null ){
                cmdTracer.ApiExit();
            }
        }

		/// <include file='doc\IfxCommand.uex' path='docs/doc[@for="IfxCommand.ValidateConnectionAndTransaction"]/*' />
		private void ValidateConnectionAndTransaction(string method)
        {
            // Throws without a connection; otherwise checks its state and marks it executing for
            // this method.
            if (null == _connection) 
            {
                throw  ADP.ConnectionRequired(method);
            }
			_connection.CheckState(method);
			// The returned transaction is stored in the field directly, bypassing the setter and
			// its OnSchemaChanging call.
			transaction = _connection.SetStateExecuting(method, Transaction);
            cmdState = ConnectionState.Executing;
        }
        

        // internal because DataAdapter wants to call at Fill/Update time, not just PrepareCommand
        internal Ifx32.RETCODE DescribeParameter(short paramNum, out Ifx32.SQL_TYPE sqlType, out ulong size, out short decDigits, out bool isNullable) {
            // Takes a zero-based number and passes it to the driver as 1-based; the statement must
            // already be prepared.
            short sqlTypeLocal = 0;
            short isNullableLocal = 0;

            Ifx32.RETCODE retcode = (Ifx32.RETCODE)UnsafeNativeMethods.Ifx32.SQLDescribeParam(_cmdWrapper._stmt,
                (ushort)(paramNum + 1),
                out sqlTypeLocal,
                out size,
                out decDigits,
                out isNullableLocal);

            sqlType = (Ifx32.SQL_TYPE)sqlTypeLocal;
            // Any nonzero nullability code counts as nullable.
            isNullable = (isNullableLocal != 0);
            return retcode;
        }


		internal string AdjustedCommandText {
			get {
				string cmdText;
				// TableDirect treats the text as a table name: "orders" becomes "SELECT * FROM
				// orders".
				if (commandType==System.Data.CommandType.TableDirect){
					cmdText = "SELECT * FROM " + _cmdText;
				}
				else if (commandType==System.Data.CommandType.StoredProcedure){
					// Builds a call escape with one placeholder per non-return parameter: for
					// procedure p with parameters [ReturnValue, Input, Output] the result is
					// "{?=CALL p(?,?)}".
					if (_parameterCollection!=null && _parameterCollection.Count>0){
						int j;
						StringBuilder sb = new StringBuilder();
						// Only a ReturnValue parameter in first position produces the leading
						// "?="; one placed elsewhere is simply left out of the list.
						if (_parameterCollection[0].Direction==System.Data.ParameterDirection.ReturnValue){
							sb.Append("{?=CALL " + _cmdText + "(");
						}
						else{
							sb.Append("{CALL " + _cmdText+"(");
						}
						for (j=0;j<_parameterCollection.Count;j++){
							if (_parameterCollection[j].Direction!=System.Data.ParameterDirection.ReturnValue){
								// A comma is added only after an earlier "?", so the first
								// placeholder directly follows "(".
								if (String.Compare(sb[sb.Length-1].ToString(),"?")==0){
									sb.Append(",");
								}
								sb.Append("?");
							}
						}
						sb.Append(")}");
						cmdText = sb.ToString();
					}
					else{
						// With no parameters the procedure is called with an empty argument list:
						// "EXECUTE PROCEDURE p();".
						cmdText = "EXECUTE PROCEDURE " + _cmdText + "();";
					}
				}
				else{
					cmdText = _cmdText;
				}
				return cmdText;
			}
		}

		#endregion

		#region Ado.Net 2.0 Members

        /// <summary>
        /// Connects the base DbCommand members to the typed ones; the setters use direct casts, so
        /// objects from another provider throw InvalidCastException.
        /// </summary>
        protected override DbConnection DbConnection
        {
            get
            {
                return Connection;
            }
            set
            {
                Connection = (IfxConnection)value;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get
            {
                return Transaction;
            }
            set
            {
                Transaction = (IfxTransaction)value;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            return CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                return Parameters;
            }
        }
		#endregion
	}
}
