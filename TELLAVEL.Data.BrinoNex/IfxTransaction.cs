/*
 * Wraps one transaction on an IfxConnection. Commit and Rollback both go through End, which
 * detaches the connection before asking it to finish the transaction, so a transaction can end
 * only once. After that, Connection returns null and a second Commit or Rollback throws. Disposing
 * a transaction that is still attached to an open connection rolls it back; if the connection is
 * closed, disposal does nothing.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System.Data;
    using System.Data.Common;

    public sealed class IfxTransaction : DbTransaction
    {
        IfxConnection _connection;
        readonly IsolationLevel _isolationLevel;

        internal IfxTransaction(IfxConnection connection, IsolationLevel isolationLevel)
        {
            _connection = connection;
            _isolationLevel = isolationLevel;
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
        }

        public override void Commit()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            End(true);
            if(tracer != null) tracer.ApiExit();
        }

        public override void Rollback()
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry();
            End(false);
            if(tracer != null) tracer.ApiExit();
        }

        void End(bool commit)
        {
            if (null == _connection)
            {
                throw ADP.InvalidOperation("This transaction has completed; it is no longer usable.");
            }
            // The field is cleared before EndTransaction runs, so even if that call throws, the
            // transaction counts as completed and cannot be ended again.
            IfxConnection connection = _connection;
            _connection = null;
            connection.EndTransaction(commit);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != _connection && _connection.IsOpen)
            {
                End(false);
            }
            base.Dispose(disposing);
        }
    }
}
