/*
 * Tests IfxDataReader and the commands and adapters that feed it, mostly against rd_t as Table
 * builds it. Table opens a connection, recreates rd_t and inserts three rows through untyped
 * parameters. It then hands the open connection to the test, which disposes it. The tests cover
 * command behaviors, key information, scalar and non-query results, TableDirect, cancel and
 * timeout, and a reader that outlives its command.
 */
using System;
using System.Data;
using System.Threading;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class ReaderTests
    {
        /// <summary>rd_t with rows 1..3: name "n"+id, amount id*1.25, born NULL for id 2.</summary>
        internal static IfxConnection Table()
        {
            IfxConnection c = Db.Open();
            Db.Run(c, "DROP TABLE IF EXISTS rd_t");
            Db.Run(c, "CREATE TABLE rd_t (id int PRIMARY KEY, name varchar(20), amount numeric(10,2), born date)");
            for (int i = 1; i <= 3; i++)
            {
                IfxCommand cmd = new IfxCommand("INSERT INTO rd_t VALUES (?, ?, ?, ?)", c);
                // These are the four values for row i. i * 1.25m gives 1.25, 2.50 and 3.75, and
                // the date for row 3 is 3 January 2003.
                foreach (object v in new object[] { i, "n" + i, i * 1.25m, i == 2 ? DBNull.Value : new DateTime(2000 + i, 1, i) })
                    cmd.Parameters.Add(new IfxParameter { Value = v });
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        [Fact]
        public void ReaderReadsRowsOfSeveralTypes()
        {
            using IfxConnection c = Table();
            using IfxDataReader r = new IfxCommand("SELECT id, name, amount, born FROM rd_t ORDER BY id", c).ExecuteReader();
            Assert.Equal(4, r.FieldCount);
            Assert.Equal("amount", r.GetName(2));
            // GetOrdinal matches "BORN" to the column born, so name lookup ignores case.
            Assert.Equal(3, r.GetOrdinal("BORN"));
            Assert.Equal(typeof(decimal), r.GetFieldType(2));
            // HasRows is already true before the first Read.
            Assert.True(r.HasRows);
            Assert.True(r.Read());
            Assert.Equal(1, r.GetInt32(0));
            Assert.Equal("n1", r.GetString(1));
            Assert.Equal(1.25m, r.GetDecimal(2));
            Assert.Equal(new DateTime(2001, 1, 1), r.GetDateTime(3));
            Assert.True(r.Read());
            // GetValue returns a boxed int. In row 2, born is NULL while amount is not.
            Assert.Equal(2, r.GetValue(0));
            Assert.True(r.IsDBNull(3));
            Assert.False(r.IsDBNull(2));
            Assert.True(r.Read());
            Assert.False(r.Read());
            r.Close();
            using IfxDataReader none = new IfxCommand("SELECT id FROM rd_t WHERE id < 0", c).ExecuteReader();
            // A query that matches no rows still opens a reader, with HasRows false.
            Assert.False(none.HasRows);
        }

        [Fact]
        public void SingleRowSchemaOnlyNextResultAndRecordsAffected()
        {
            using IfxConnection c = Table();
            IfxCommand cmd = new IfxCommand("SELECT id FROM rd_t ORDER BY id", c);
            // SingleRow stops after one row even though three match. SchemaOnly then gives column
            // names but no rows.
            using (IfxDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow))
            {
                Assert.True(r.Read());
                Assert.False(r.Read());
            }
            using (IfxDataReader r = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                Assert.Equal("id", r.GetName(0));
                Assert.False(r.Read());
            }
            // Two statements in one text give two result sets, reached one per NextResult.
            cmd.CommandText = "SELECT 1; SELECT 2";
            using (IfxDataReader r = cmd.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal(1, r.GetInt32(0));
                Assert.True(r.NextResult());
                Assert.True(r.Read());
                Assert.Equal(2, r.GetInt32(0));
                Assert.False(r.NextResult());
            }
            cmd.CommandText = "UPDATE rd_t SET name = ? WHERE id > ?";
            cmd.Parameters.Add(new IfxParameter { Value = "x" });
            cmd.Parameters.Add(new IfxParameter { Value = 1 });
            // The UPDATE run through ExecuteReader reports its count: ids 2 and 3 are over 1, so
            // the count is 2.
            using (IfxDataReader r = cmd.ExecuteReader())
                Assert.Equal(2, r.RecordsAffected);
        }

        static DataTable Fill(IfxConnection c, string sql, int rows)
        {
            DataTable t = new DataTable();
            // AddWithKey makes Fill set PrimaryKey from key information. rows is the count Fill
            // must return.
            Assert.Equal(rows, new IfxDataAdapter(sql, c) { MissingSchemaAction = MissingSchemaAction.AddWithKey }.Fill(t));
            return t;
        }

        [Fact]
        public void KeyInfoGivesThePrimaryKey()
        {
            using IfxConnection c = Table();
            IfxCommand cmd = new IfxCommand("SELECT name, id FROM rd_t WHERE id > ?", c);
            cmd.Parameters.Add(new IfxParameter { Value = 0 });
            DataTable t = new DataTable();
            // FillSchema and a KeyInfo reader agree. The schema table's rows follow the select
            // list, so name at 0 is not a key and id at 1 is.
            new IfxDataAdapter(cmd).FillSchema(t, SchemaType.Source);
            Assert.Equal("id", Assert.Single(t.PrimaryKey).ColumnName);
            using (IfxDataReader r = cmd.ExecuteReader(CommandBehavior.KeyInfo))
            {
                DataTable s = r.GetSchemaTable();
                Assert.False((bool)s.Rows[0]["IsKey"]);
                Assert.True((bool)s.Rows[1]["IsKey"]);
            }
            Assert.Equal("id", Assert.Single(Fill(c, "SELECT name, id FROM rd_t", 3).PrimaryKey).ColumnName);
            Db.Run(c, "DROP TABLE IF EXISTS rd_k");
            Db.Run(c, "CREATE TABLE rd_k (a int, b int, PRIMARY KEY (a, b))");
            Db.Run(c, "INSERT INTO rd_k VALUES (1, 1), (1, 2)");
            // Selecting both columns of a composite key gives a two-column PrimaryKey. Selecting
            // only a gives none, since both rows have a = 1.
            Assert.Equal(2, Fill(c, "SELECT * FROM rd_k", 2).PrimaryKey.Length);
            Assert.Empty(Fill(c, "SELECT a FROM rd_k", 2).PrimaryKey);
        }

        [Fact]
        public void ScalarAndNonQuery()
        {
            using IfxConnection c = Table();
            IfxCommand cmd = new IfxCommand("SELECT name, id FROM rd_t WHERE id >= ? ORDER BY id", c);
            cmd.Parameters.Add(new IfxParameter { Value = 2 });
            // ExecuteScalar returns the first column of the first row, so id >= 2 ordered by id
            // gives "n2". With 9 no row matches, and the result is null, not DBNull.
            Assert.Equal("n2", cmd.ExecuteScalar());
            cmd.Parameters[0].Value = 9;
            Assert.Null(cmd.ExecuteScalar());
            cmd = new IfxCommand("UPDATE rd_t SET name = ? WHERE id >= ?", c);
            cmd.Parameters.Add(new IfxParameter { Value = "x" });
            cmd.Parameters.Add(new IfxParameter { Value = 2 });
            // Only ids 2 and 3 match, so ExecuteNonQuery returns 2.
            Assert.Equal(2, cmd.ExecuteNonQuery());
        }

        [Fact]
        public void TableDirectReadsTheTable()
        {
            using IfxConnection c = Table();
            // With TableDirect the text is a table name, and the reader returns all of that
            // table's rows and columns.
            IfxCommand cmd = new IfxCommand("rd_t", c) { CommandType = CommandType.TableDirect };
            using IfxDataReader r = cmd.ExecuteReader();
            int rows = 0;
            while (r.Read()) rows++;
            Assert.Equal(3, rows);
            Assert.Equal(4, r.FieldCount);
        }

        [Fact]
        public void CancelAndTimeoutEndAStatement()
        {
            using IfxConnection c = Db.Open();
            IfxCommand cmd = new IfxCommand("SELECT pg_sleep(?)", c);
            cmd.Parameters.Add(new IfxParameter { Value = 0.0 });
            // A zero-second sleep first shows the statement runs.
            cmd.ExecuteNonQuery();
            cmd.Parameters[0].Value = 3.0;
            // A Cancel from another thread after 300 ms ends the 3-second sleep, and a 1-second
            // CommandTimeout then ends it too. Both failures must carry SQLSTATE 57014 in the
            // message.
            new Thread(() => { Thread.Sleep(300); cmd.Cancel(); }).Start();
            Assert.Contains("57014", Assert.Throws<IfxException>(() => cmd.ExecuteNonQuery()).Message);
            cmd.CommandTimeout = 1;
            Assert.Contains("57014", Assert.Throws<IfxException>(() => cmd.ExecuteNonQuery()).Message);
            // With the sleep back at zero, the same command runs again, still under the 1-second
            // timeout.
            cmd.Parameters[0].Value = 0.0;
            cmd.ExecuteNonQuery();
        }

        [Fact]
        public void DisposingACommandLeavesItsReaderOpen()
        {
            using IfxConnection c = Table();
            IfxCommand cmd = new IfxCommand("SELECT id FROM rd_t ORDER BY id", c);
            IfxDataReader r = cmd.ExecuteReader();
            // Disposing the command does not close its reader, so rows still come back. After
            // r.Close the connection takes another command, whose count comes back as a long.
            cmd.Dispose();
            Assert.True(r.Read());
            Assert.Equal(1, r.GetInt32(0));
            r.Close();
            Assert.Equal(3L, new IfxCommand("SELECT count(*) FROM rd_t", c).ExecuteScalar());
        }
    }
}
