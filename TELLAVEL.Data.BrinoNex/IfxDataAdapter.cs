namespace TELLAVEL.Data.BrinoNex
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.ComponentModel;
    
        
	/// <summary>
	/// Represents a set of data commands and a database connection that are used 
	/// to fill the data set and update the IfxDatabase.
	/// </summary>
	[System.ComponentModel.Designer("TELLAVEL.Data.BrinoNex.IfxDataAdapterDesigner, TELLAVEL.Data.BrinoNex")]
    [System.ComponentModel.DefaultEvent("RowUpdated")]
	public sealed class IfxDataAdapter : DbDataAdapter, IDbDataAdapter
    {
		private IfxCommand cmdSelect;
		private IfxCommand cmdInsert;
		private IfxCommand cmdUpdate;
		private IfxCommand cmdDelete;
        /// <summary>
        /// Starts at 1, which keeps the adapter on the plain row-by-row path until a larger batch
        /// size is set.
        /// </summary>
        private int updateBatchSize = 1;

        /// <summary>
        /// Position of the next row within the current batch. AddToBatch returns it and
        /// ExecuteBatch resets it to 0.
        /// </summary>
        private int commandIndex;
        private bool isBatchInsert = false;
        private IfxCommand batchInsertCommand;
        /// <summary>
        /// Per-row results from the last failed batch insert, indexed by the value AddToBatch
        /// returned. It stays null after a successful execute.
        /// </summary>
        private Int16[] batchInsertRowsStatus;
        private Exception batchInsertException;

        /// <summary>
        /// Initializes a new instance of the <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> class.
        /// </summary>
		public IfxDataAdapter()
		{
		    IfxTrace tracer = IfxTrace.GetIfxTrace();
		    if(tracer != null) tracer.ApiEntry();
			// The adapter's finalizer is turned off, so nothing here is cleaned up by
			// finalization. The constructors below do the same.
			GC.SuppressFinalize(this);

		    if(tracer != null) tracer.ApiExit();
		}

        /// <summary>		
		/// Initializes a new instance of the <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> class
        ///	with the specified selectCommand.
        /// </summary>
        /// <param name="selectCommand">A <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// that is a select statement or stored procedure and is set as the 
        /// <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/> property of the data adapter.
		/// </param>
        public IfxDataAdapter(IfxCommand selectCommand)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(selectCommand);
            GC.SuppressFinalize(this);
            SelectCommand = selectCommand;
            if(tracer != null) tracer.ApiExit();
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> class.
		/// </summary>
		/// <param name="selectCommandText">A string that is a select statement
		/// or stored procedure to be used by the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>.</param>
		/// <param name="selectConnection">A <see cref="TELLAVEL.Data.BrinoNex.IfxConnection"/>
		/// that represents the connection. </param>
		public IfxDataAdapter(string selectCommandText, IfxConnection selectConnection)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(selectCommandText, selectConnection);
            GC.SuppressFinalize(this);
            SelectCommand = new IfxCommand(selectCommandText, selectConnection);
            if(tracer != null) tracer.ApiExit();
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> class.
		/// </summary>
		/// <param name="selectCommandText">A string that is a select statement or stored
		///<para>procedure to be used by the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>.</para></param>
		/// <param name="selectConnectionString">The connection string.</param>
		public IfxDataAdapter(string selectCommandText, string selectConnectionString)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(selectCommandText, selectConnectionString);
            GC.SuppressFinalize(this);
            // The adapter creates this connection itself from the string. The caller gets no
            // direct reference to it other than through SelectCommand.
            SelectCommand = new IfxCommand(selectCommandText, new IfxConnection(selectConnectionString));
            if(tracer != null) tracer.ApiExit();
        }

        /// <summary>
        /// Gets or sets a <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// during an <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to delete records in the data source for deleted rows
        /// in the data set.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// A <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/> used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to delete records in the data source for deleted rows in the data set.
        /// </returns>
        /// <remarks>
        /// <para>
        /// During <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>,
        /// if this property is not set and primary key information is present
        /// in the <see cref="P:System.Data.DataSet.DataSetName"/>, then the DeleteCommand can
        /// be generated automatically if you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>
        /// property and use the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>.
        /// Then, any additional commands that you do not set are generated by the
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>. This generation logic requires key column
        /// information to be present in the data set.
        /// </para>
        /// <para>
        /// When you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.DeleteCommand"/>,
        /// you must explicitly set the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// property. If you Clone a
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>, the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// is set to null. This enables you to use a clone
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> for a different connection.
        /// </para>
        /// <para>
        /// If you specify a <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.DeleteCommand"/>,
        /// and you want the primary keys in the
        /// <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.TableMappings"/> to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>,
        /// then you must also set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxCommand.UpdatedRowSource"/>
        /// property of the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// to
        /// <see cref="P:System.Data.UpdateRowSource.OutputParameters"/>
        /// or
        /// <see cref="P:System.Data.UpdateRowSource.Both"/>.
        /// </para>
        /// Note that to enable the automatically generated
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> values to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>, you can register an
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object as a listener for
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxRowUpdatingEventArgs"/> events. However, you can only associate
        /// one <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object with one
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> object at a time.
        /// For more information, see the Command Builders
        /// topic in the .NET Framework General Reference
        /// documentation.
        /// </remarks>
        [IfxDescription("DbDataAdapter_DeleteCommand")]
        [DefaultValue (null)]
        [IfxCategory("DataCategory_Update")]
        public IfxCommand DeleteCommand
		{
			get 
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry();
			    if(tracer != null) tracer.ApiExit();
                return cmdDelete;
            }
			set
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                cmdDelete = value;
                if(tracer != null) tracer.ApiExit();
            }
		}

        /// <summary>
        /// Gets or sets a <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to insert records into the data source for new rows in the data set.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// A <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/> used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to insert records into the data source for new rows in the data set.
        /// </returns>
        /// <remarks>
        /// <para>
        /// During <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>,
        /// if this property is not set and primary key information is present
        /// in the <see cref="P:System.Data.DataSet.DataSetName"/>, then the InsertCommand can
        /// be generated automatically if you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>
        /// property and use the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>.
        /// Then, any additional commands that you do not set are generated by the
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>. This generation logic requires key column
        /// information to be present in the data set.
        /// </para>
        /// <para>
        /// When you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.InsertCommand"/>,
        /// you must explicitly set the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// property. If you Clone a
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>, the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// is set to null. This enables you to use a clone
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> for a different connection.
        /// </para>
        /// <para>
        /// If you specify a <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.InsertCommand"/>,
        /// and you want the primary keys in the
        /// <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.TableMappings"/> to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>,
        /// then you must also set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxCommand.UpdatedRowSource"/>
        /// property of the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// to
        /// <see cref="P:System.Data.UpdateRowSource.OutputParameters"/>
        /// or
        /// <see cref="P:System.Data.UpdateRowSource.Both"/>.
        /// </para>
        /// Note that to enable the automatically generated
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> values to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>, you can register an
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object as a listener for
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxRowUpdatingEventArgs"/> events. However, you can only associate
        /// one <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object with one
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> object at a time.
        /// For more information, see the Command Builders
        /// topic in the .NET Framework General Reference
        /// documentation.
        /// </remarks>
        [IfxDescription("DbDataAdapter_InsertCommand")]
        [DefaultValue (null)]
        [IfxCategory("DataCategory_Update")]
        public IfxCommand InsertCommand
		{
			get 
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry();
                if(tracer != null) tracer.ApiExit();
		        return cmdInsert;
            }
			set
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                cmdInsert = value;
                if(tracer != null) tracer.ApiExit();
            }
		}

        /// <summary>
        /// Gets or sets a <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Fill(System.Data.DataSet)"/>
        /// to select records from data source for placement in
        /// the <see cref="T:System.Data.DataSet"/>.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// A <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/> used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Fill(System.Data.DataSet)"/>
        /// to select records from the data source for placement in the <see cref="T:System.Data.DataSet"/>.
        /// </returns>
        /// <remarks>
        /// <para>
        /// When you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>
        /// you must explicitly set the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// property. If you Clone a <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> the
        /// <see cref="P:System.Data.IDbCommand.Connection"/> is set to null. This allows
        /// you to use a clone <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> for a different
        /// connection.
        /// </para>
        /// <para>
        /// If the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/> does not return any rows,
        /// no tables are added to the <see cref="T:System.Data.DataSet"/>, and no exception is raised.
        /// </para>
        /// </remarks>
        [DefaultValue (null)]
        [IfxDescription("DbDataAdapter_SelectCommand")]
        [IfxCategory("DataCategory_Fill")]
        public IfxCommand SelectCommand
		{
			get 
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry();
                if(tracer != null) tracer.ApiExit();
                return cmdSelect;
            }
			set
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);

                cmdSelect = value;

                if(tracer != null) tracer.ApiExit();
            }
		}

        /// <summary>
        /// Gets or sets a <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/> 
        /// used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to update records in the data source for modified rows in the data set.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// A <see cref="TELLAVEL.Data.BrinoNex.IfxCommand"/> used during <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>
        /// to update records in the data source for modified rows in the data set.
        /// </returns>
        /// <remarks>
        /// <para>
        /// During <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>,
        /// if this property is not set and primary key information is present
        /// in the <see cref="P:System.Data.DataSet.DataSetName"/>, then the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.UpdateCommand"/>
        /// can be generated automatically if you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.SelectCommand"/>
        /// property and use the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>.
        /// Then, any additional commands that you do not set are generated by the
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/>. This generation logic requires key column
        /// information to be present in the data set.
        /// </para>
        /// <para>
        /// When you set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.UpdateCommand"/>,
        /// you must explicitly set the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// property. If you Clone a
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>, the <see cref="P:System.Data.IDbCommand.Connection"/>
        /// is set to null. This enables you to use a clone
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> for a different connection.
        /// </para>
        /// <para>
        /// If you specify an <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.UpdateCommand"/>,
        /// and you want the primary keys in the
        /// <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.TableMappings"/> to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>,
        /// then you must also set the <see cref="P:TELLAVEL.Data.BrinoNex.IfxCommand.UpdatedRowSource"/>
        /// property of the <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/>
        /// to
        /// <see cref="P:System.Data.UpdateRowSource.OutputParameters"/>
        /// or
        /// <see cref="P:System.Data.UpdateRowSource.Both"/>.
        /// </para>
        /// Note that to enable the automatically generated
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommand"/> values to be refreshed in the
        /// <see cref="T:System.Data.DataSet"/>, you can register an
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object as a listener for
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxRowUpdatingEventArgs"/> events. However, you can only associate
        /// one <see cref="T:TELLAVEL.Data.BrinoNex.IfxCommandBuilder"/> object with one
        /// <see cref="T:TELLAVEL.Data.BrinoNex.IfxDataAdapter"/> object at a time.
        /// For more information, see the Command Builders
        /// topic in the .NET Framework General Reference
        /// documentation.
        /// </remarks>
        [IfxDescription("DbDataAdapter_UpdateCommand")]
        [DefaultValue (null)]
        [IfxCategory("DataCategory_Update")]
        public IfxCommand UpdateCommand
		{
			get 
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry();
                if(tracer != null) tracer.ApiExit();
                return cmdUpdate;
            }
			set
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                cmdUpdate = value;
                if(tracer != null) tracer.ApiExit();
            }
		}
        /// <summary>
        /// Private key objects for the base class's Events list. Each event needs its own instance
        /// so that the two handler lists stay apart.
        /// </summary>
        private static readonly object EventRowUpdated = new object();
        /// <summary>
        /// Occurs during Update after a command is executed against the data source.
        /// The attempt to update is made, so the event fires.
        /// </summary>
		public event IfxRowUpdatedEventHandler RowUpdated
        {
            add 
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                Events.AddHandler(EventRowUpdated, value);
                if(tracer != null) tracer.ApiExit();
            }
            remove
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                Events.RemoveHandler(EventRowUpdated, value);
                if(tracer != null) tracer.ApiExit();
            }
        }

        private static readonly object EventRowUpdating = new object();
        /// <summary>
        /// Occurs during Update before a command is executed against the data source.
        /// The attempt to update is made, so the event fires.
        /// </summary>
        public event IfxRowUpdatingEventHandler RowUpdating
        {
            // When a command builder subscribes, any command builder handler already present is
            // removed first. Only one builder at a time listens to one adapter, and other handlers
            // keep their place.
            add 
            {
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
            
                   // Only one CommandBuilder is kept per DataAdapter.
                IfxRowUpdatingEventHandler handler = (IfxRowUpdatingEventHandler)Events[EventRowUpdating];
                // The check reads value.Target, so a null handler only passes safely while no
                // handler is registered yet.
                if ((handler != null) && (value.Target is Common.CommandBuilder))
                {
                    IfxRowUpdatingEventHandler builder = (IfxRowUpdatingEventHandler)Common.CommandBuilder.FindBuilder(handler);
                    if (builder != null)
                        Events.RemoveHandler(EventRowUpdating, builder);
                }
                Events.AddHandler(EventRowUpdating, value);
                
                if(tracer != null) tracer.ApiExit();
            }
            remove
            { 
                IfxTrace tracer = IfxTrace.GetIfxTrace();
                if(tracer != null) tracer.ApiEntry(value);
                Events.RemoveHandler(EventRowUpdating, value);
                if(tracer != null) tracer.ApiExit();
            }
        }
		#region IDataAdapter implementation
		IDbCommand IDbDataAdapter.DeleteCommand  
		{ 
				// The interface getters return the fields directly. The DeleteCommand and
				// InsertCommand getters here skip tracing, while the SelectCommand and
				// UpdateCommand getters below trace.
				get { return cmdDelete;  }
				// A command that is not an IfxCommand throws an invalid cast here. Null passes
				// through and clears the command.
				set { DeleteCommand = (IfxCommand) value; }
		}

		IDbCommand IDbDataAdapter.InsertCommand  
		{ 
				get { return cmdInsert;  }
				set { InsertCommand = (IfxCommand)value; }
		}

		IDbCommand IDbDataAdapter.SelectCommand  
		{ 
				get 
			{
				IfxTrace tracer = IfxTrace.GetIfxTrace();
				if(tracer != null) tracer.ApiEntry();
			if(tracer != null) tracer.ApiExit();
				return cmdSelect;  
			}
				set 
			{
				IfxTrace tracer = IfxTrace.GetIfxTrace();
				if(tracer != null) tracer.ApiEntry(value);
				// Setting through the public property keeps interface and typed access on the same
				// field.
				SelectCommand = (IfxCommand)value; 
			    if(tracer != null) tracer.ApiExit();
            }
		}

		IDbCommand IDbDataAdapter.UpdateCommand  
		{ 
				get 
			{
				IfxTrace tracer = IfxTrace.GetIfxTrace();
				if(tracer != null) tracer.ApiEntry();
                if(tracer != null) tracer.ApiExit();
				return cmdUpdate; 
			}
				set 
			{
				IfxTrace tracer = IfxTrace.GetIfxTrace();
				if(tracer != null) tracer.ApiEntry(value);
				UpdateCommand = (IfxCommand)value;
				if(tracer != null) tracer.ApiExit();
            }
		}

        public override int UpdateBatchSize
        {
            get { return updateBatchSize; }
            set
            {
                // Zero and negative values throw. 1 means row-by-row updates, and larger values
                // turn on batch insert mode.
                if (value <= 0)
                {
                    throw new Exception("UpdateBatchSize should be greater than 0.");
                }
                updateBatchSize = value;
            }
        }

        /// <summary>
        /// Checks the rows before the base adapter sends them. With a batch size above 1, a single
        /// deleted or modified row rejects the whole call before anything is written, because only
        /// inserts can be batched.
        /// </summary>
        protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
        {
            bool shouldSetToFalse = false;
            if (updateBatchSize > 1)
            {
                foreach (DataRow dataRow in dataRows)
                {
                    if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Modified)
                    {
                        shouldSetToFalse = true;
                        break;
                    }
                }
                if (shouldSetToFalse)
                {
                    throw new Exception("Only insert operation supports UpdateBatchSize > 1.");
                }
            }
            // Batch mode is on only when the rows are all inserts, at least one row is present,
            // and the batch size is above 1. An empty row array or a batch size of 1 uses the
            // plain row-by-row path.
            this.isBatchInsert = (!shouldSetToFalse && dataRows.Length > 0 && updateBatchSize > 1);
            if (this.isBatchInsert)
            {
                // The insert command must be set whenever batch mode is on. Its locale, big object
                // columns and parameter types are checked before any row is sent.
                if (InsertCommand.ValidateAndGetDbLocaleEncoding() == null)
                {
                    throw new Exception("Invalid DatabaseLocale or ClientLocale, it should be zh_cn.utf8 or zh_cn.gb18030-2000");
                }
                if (InsertCommand.HasBigObjectInInsertStatement() ) {
                    throw new Exception("Batch insert feature does not support big object data type, please set UpdateBatchSize to 1.");
                }
                // A single NVarChar parameter on the insert command is enough to stop batch mode
                // for the whole update.
                foreach (IfxParameter parameter in this.InsertCommand.Parameters)
                { 
                    if (parameter.IfxType == IfxType.NVarChar) {
                        throw new Exception("Batch insert feature does not support nvarchar data type, please set UpdateBatchSize to 1.");
                    }
                }
                // The flag is copied onto the adapter's insert command. The batch command is
                // cloned from that command, so the flag is set before AddToBatch runs.
                InsertCommand.IsBatchInsert = this.isBatchInsert;
            }
            return base.Update(dataRows, tableMapping);
        }

        /// <summary>
        /// Called before a batched update starts. The command is only dropped here and not
        /// disposed; disposal happens in ClearBatch.
        /// </summary>
        protected override void InitializeBatching()
        {
            this.batchInsertCommand = null;
            this.commandIndex = 0;
        }

        /// <summary>
        /// Turns each row's insert command into a group of parameters on one shared command. The
        /// first row's command is cloned to serve as the batch command. Later rows add clones of
        /// their own parameters to it. Cloning keeps the adapter's InsertCommand unchanged, since
        /// the base adapter reuses that command for every row.
        /// </summary>
        protected override int AddToBatch(IDbCommand command)
        {
            if (this.isBatchInsert)
            {
                if (this.batchInsertCommand == null)
                {
                    this.batchInsertCommand = (IfxCommand)((ICloneable)command).Clone();
                    // The parameter count of a single row is recorded before later rows append
                    // theirs. With 3 parameters per row and 4 rows, the batch command holds 12
                    // parameters in row order, and this count is how they split back into rows.
                    this.batchInsertCommand.BatchInsertSingleRowParameterCount = command.Parameters.Count;
                }
                else
                {
                    IDataParameterCollection parameters = this.batchInsertCommand.Parameters;
                    foreach (ICloneable parameter in command.Parameters)
                    {
                        parameters.Add(parameter.Clone());
                    }
                }
                // Returns 0, 1, 2, and so on. GetBatchedRecordsAffected takes this value as the
                // row's index in the status array, so it must stay zero based and in insert order.
                return this.commandIndex++;
            }
            // Any command reaching here outside batch insert mode is refused. Update already
            // rejects deleted and modified rows when the batch size is above 1.
            throw new Exception("Batch Update only support insert operation.");
        }

        /// <summary>
        /// Sends all collected rows as one insert and returns the records affected for the whole
        /// batch.
        /// </summary>
        protected override int ExecuteBatch()
        {
            if (this.isBatchInsert && this.batchInsertCommand != null)
            {
                // The row index restarts so that rows collected for the next batch are numbered
                // from 0 again.
                this.commandIndex = 0;
                int recordsAffected = 0;
                try
                {
                    recordsAffected += this.batchInsertCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The per-row status is read before the exception leaves, so
                    // GetBatchedRecordsAffected can still mark which rows failed. Rows with status
                    // 5 are given this same exception.
                    batchInsertRowsStatus = this.batchInsertCommand.GetBatchInsertRowsStatus();
                    this.batchInsertException = e;
                    throw e;
                }
                return recordsAffected;
            }
            throw new Exception("Batch Update only support insert operation.");
        }

        /// <summary>
        /// Disposes the combined command so the next batch starts with a fresh clone in AddToBatch.
        /// The status array is cleared so results from one batch are never read for the next.
        /// Nothing is done when batch insert mode is off.
        /// </summary>
        protected override void ClearBatch()
        {
            if (isBatchInsert)
            {
                if (this.batchInsertCommand != null)
                {
                    this.batchInsertCommand.Dispose();
                    this.batchInsertCommand = null;
                }
                this.batchInsertRowsStatus = null;
            }
        }

        /// <summary>
        /// Batching ends the same way a batch is cleared, so the combined command is disposed even
        /// when the update stops early. The insert command leaves batch insert mode, so a later
        /// row-by-row update or execute of it runs as a single insert.
        /// </summary>
        protected override void TerminateBatching()
        {
            this.ClearBatch();
            if (isBatchInsert)
            {
                InsertCommand.IsBatchInsert = false;
            }
        }

        /// <summary>
        /// Reports the outcome of one batched row back to the base adapter. The identifier is the
        /// value AddToBatch returned for that row, so it is the row's position in the combined
        /// insert and lines up with the index in the row status array. Status 0 means one record
        /// affected and no error. Status 5 hands back the exception caught in ExecuteBatch. Status
        /// 7 reports a separate error. Both 5 and 7 count zero records affected. Status 6 and any
        /// other value throw, which ends the update. If the status array is null, as after a
        /// successful run, every row gets one record affected and no error.
        /// </summary>
        protected override bool GetBatchedRecordsAffected(int commandIdentifier, out int recordsAffected, out Exception error)
        {
            if (isBatchInsert)
            {
                recordsAffected = 1;
                error = null;
                // The loop stops at once when the status array is null, so rows with no status
                // keep the defaults set above.
                for (int i = 0; batchInsertRowsStatus != null && i < batchInsertRowsStatus.Length; i++) {
                    if (commandIdentifier == i) {
                        switch (batchInsertRowsStatus[i])
                            {
                            case 5:
                                error = this.batchInsertException;
                                recordsAffected = 0;
                                break;
                            case 7:
                                error = new Exception("unused data.");
                                recordsAffected = 0;
                                break;
                            case 0:
                                recordsAffected = 1;
                                error = null;
                                break;
                            case 6:
                            default:
                                throw new Exception("Invalid row status.");
                        }
                    }
                }
                return true;
            }
            // Outside batch insert mode the base adapter's own bookkeeping is used unchanged.
            return base.GetBatchedRecordsAffected(commandIdentifier, out recordsAffected, out error);
        }
        #endregion


        /// <summary>
        /// Initiates the <see cref="M:TELLAVEL.Data.BrinoNex.IfxDataAdapter.RowUpdated"/> event.
        /// </summary>
        /// <param name="dataRow">The <see cref="System.Data.DataRow"/> sent through an <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>.</param>
        /// <param name="command">The <see cref="System.Data.IDbCommand"/> executed when <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/> is called.</param>
        /// <param name="statementType">One of the <see cref="System.Data.StatementType"/> values that specifies the type of query executed.</param>
        /// <param name="tableMapping">The <see cref="System.Data.Common.DataTableMapping"/> sent through an <see cref="P:TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>.</param>
        /// <returns>A new <see cref="TELLAVEL.Data.BrinoNex.IfxRowUpdatedEventArgs"/> instance.</returns>
        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            // Returns this provider's argument type, which OnRowUpdated needs before it will call
            // handlers.
            return new IfxRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }

        /// <summary>
        /// Initiates the RowUpdating event
        /// </summary>
        /// <param name="dataRow">The <see cref="System.Data.DataRow"/> sent through an <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>.</param>
        /// <param name="command">The <see cref="System.Data.IDbCommand"/> to execute during <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>.</param>
        /// <param name="statementType">One of the <see cref="System.Data.StatementType"/> values that specifies the type of query executed.</param>
        /// <param name="tableMapping">The <see cref="System.Data.Common.DataTableMapping"/> sent through an <see cref="TELLAVEL.Data.BrinoNex.IfxDataAdapter.Update(System.Data.DataSet)"/>.</param>
        /// <returns>A new <see cref="TELLAVEL.Data.BrinoNex.IfxRowUpdatingEventArgs"/> instance.</returns>
        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            // Returns this provider's argument type, which OnRowUpdating needs before it will call
            // handlers.
            return new IfxRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }

        /// <summary>
        /// Raises the RowUpdated event of a .NET Framework data provider.
        /// </summary>
        /// <param name="value">A <see cref="TELLAVEL.Data.BrinoNex.IfxRowUpdatedEventArgs"/> that contains the event data.</param>
        protected override void OnRowUpdated(RowUpdatedEventArgs value)
        {
            // Handlers run only when the arguments are this provider's type. Arguments of another
            // type raise nothing and throw no error.
            IfxRowUpdatedEventHandler handler = (IfxRowUpdatedEventHandler)Events[EventRowUpdated];
            if ((handler != null) && (value is IfxRowUpdatedEventArgs))
                handler(this, (IfxRowUpdatedEventArgs)value);
        }

        /// <summary>
        /// Raises the RowUpdating event of a .NET Framework data provider.
        /// </summary>
        /// <param name="value">A <see cref="TELLAVEL.Data.BrinoNex.IfxRowUpdatingEventArgs"/> that contains the event data.</param>
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            // Handlers run only when the arguments are this provider's type. Arguments of another
            // type are passed over silently.
            IfxRowUpdatingEventHandler handler = (IfxRowUpdatingEventHandler)Events[EventRowUpdating];
            if ((handler != null) && (value is IfxRowUpdatingEventArgs))
                handler(this, (IfxRowUpdatingEventArgs)value);
        }
	}
}
