/*
 * Declares the handler delegates and argument types for the provider's row-update events. The two
 * argument classes add no members; each passes the row, command, statement type and table mapping
 * on to its System.Data.Common base class.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System.Data;
    using System.Data.Common;

    public delegate void IfxRowUpdatedEventHandler(object sender, IfxRowUpdatedEventArgs e);

    public delegate void IfxRowUpdatingEventHandler(object sender, IfxRowUpdatingEventArgs e);

    public sealed class IfxRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public IfxRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }
    }

    public sealed class IfxRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public IfxRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }
    }
}
