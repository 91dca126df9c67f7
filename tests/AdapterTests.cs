/*
 * Tests IfxDataAdapter against table rd_t, set up by ReaderTests.Table. The asserts expect three
 * rows whose third name is "n3". One test fills through each of the three constructors. The other
 * runs update, delete and insert row by row, checks the events and the table's contents, and then
 * triggers a concurrency failure.
 */
using System;
using System.Data;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class AdapterTests
    {
        const string Select = "SELECT id, name FROM rd_t ORDER BY id";

        [Fact]
        public void FillThroughEachConstructor()
        {
            using IfxConnection c = ReaderTests.Table();
            // The third adapter is built from a connection string instead of the open connection
            // c.
            foreach (IfxDataAdapter a in new[] { new IfxDataAdapter(new IfxCommand(Select, c)), new IfxDataAdapter(Select, c), new IfxDataAdapter(Select, Db.ConnectionString) })
            {
                DataTable t = new DataTable();
                Assert.Equal(3, a.Fill(t));
                Assert.Equal("n3", t.Rows[2]["name"]);
            }
        }

        /// <summary>
        /// Only SourceColumn is set, so parameters bind by position in the order given: for the
        /// UPDATE, name first and then id.
        /// </summary>
        static IfxCommand Command(IfxConnection c, string sql, params string[] columns)
        {
            IfxCommand cmd = new IfxCommand(sql, c);
            foreach (string column in columns)
                cmd.Parameters.Add(new IfxParameter { SourceColumn = column });
            return cmd;
        }

        [Fact]
        public void UpdateRowByRowFiresEvents()
        {
            using IfxConnection c = ReaderTests.Table();
            IfxDataAdapter a = new IfxDataAdapter(Select, c);
            a.InsertCommand = Command(c, "INSERT INTO rd_t (id, name) VALUES (?, ?)", "id", "name");
            a.UpdateCommand = Command(c, "UPDATE rd_t SET name = ? WHERE id = ?", "name", "id");
            a.DeleteCommand = Command(c, "DELETE FROM rd_t WHERE id = ?", "id");
            string updating = "", updated = "";
            a.RowUpdating += (s, e) => updating += e.StatementType + " ";
            a.RowUpdated += (s, e) => updated += e.StatementType + " ";
            DataTable t = new DataTable();
            a.Fill(t);
            t.Rows[0]["name"] = "x";
            t.Rows[1].Delete();
            t.Rows.Add(4, "n4");
            // Update walks the rows in table order, so the modified row 0, the deleted row 1 and
            // the added row fire Update, Delete and Insert, and the call returns 3.
            Assert.Equal(3, a.Update(t));
            Assert.Equal("Update Delete Insert ", updating);
            Assert.Equal(updating, updated);
            Assert.Equal("x,n3,n4", new IfxCommand("SELECT string_agg(name, ',' ORDER BY id) FROM rd_t", c).ExecuteScalar());
            // After the first Update, Rows[2] is the row with id 4. Deleting it behind the
            // adapter's back makes the next UPDATE affect 0 rows, which the adapter reports as
            // DBConcurrencyException.
            Db.Run(c, "DELETE FROM rd_t WHERE id = 4");
            t.Rows[2]["name"] = "y";
            Assert.Throws<DBConcurrencyException>(() => a.Update(t));
        }
    }
}
