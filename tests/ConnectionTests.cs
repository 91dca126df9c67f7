/*
 * Tests an IfxConnection's life cycle against the test database: opening and closing,
 * transactions, errors on misuse, and the rule of one open reader per connection. Two helpers
 * serve the tests. Count runs SELECT count(*) over a table or a derived table. Insert adds one id
 * to cn_tx, optionally inside a transaction, and TransactionCommitKeepsRollbackDrops recreates
 * cn_tx before Insert uses it.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// table is pasted into the SQL as written, so a derived table such as "(SELECT 1) t" works
        /// and counts 1. The boxed scalar is widened to long, so callers compare against 1L.
        /// </summary>
        static long Count(IfxConnection c, string table)
        {
            using (IfxCommand cmd = new IfxCommand("SELECT count(*) FROM " + table, c))
                return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// With t null the command carries no transaction of its own. The id goes in as one untyped
        /// parameter bound to the ? marker.
        /// </summary>
        static void Insert(IfxConnection c, int id, IfxTransaction t = null)
        {
            using (IfxCommand cmd = new IfxCommand("INSERT INTO cn_tx VALUES (?)", c, t))
            {
                cmd.Parameters.Add(new IfxParameter { Value = id });
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void OpenRunCloseAndWrongPassword()
        {
            IfxConnection c = new IfxConnection(Db.ConnectionString);
            Assert.Equal(ConnectionState.Closed, c.State);
            c.Open();
            Assert.Equal(ConnectionState.Open, c.State);
            Assert.Equal(1L, Count(c, "(SELECT 1) t"));
            c.Close();
            Assert.Equal(ConnectionState.Closed, c.State);
            // The appended Pwd is expected to make Open fail, and a failed Open must leave the
            // state Closed.
            c = new IfxConnection(Db.ConnectionString + ";Pwd=wrong");
            Assert.Throws<IfxException>(() => c.Open());
            Assert.Equal(ConnectionState.Closed, c.State);
        }

        [Fact]
        public void TransactionCommitKeepsRollbackDrops()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS cn_tx");
                Db.Run(c, "CREATE TABLE cn_tx (id int)");
                IfxTransaction t = (IfxTransaction)c.BeginTransaction();
                Insert(c, 1, t);
                t.Commit();
                Assert.Equal(1L, Count(c, "cn_tx"));
                t = (IfxTransaction)c.BeginTransaction();
                // No transaction is passed here, yet the rollback below removes row 2. The test
                // expects a command on a connection with an open transaction to run inside it, and
                // the count of 2 shows the row is visible within that transaction.
                Insert(c, 2);
                Assert.Equal(2L, Count(c, "cn_tx"));
                t.Rollback();
                Assert.Equal(1L, Count(c, "cn_tx"));
            }
        }

        [Fact]
        public void MisuseThrowsAdpErrors()
        {
            IfxConnection closed = new IfxConnection(Db.ConnectionString);
            IfxCommand cmd = new IfxCommand("SELECT 1", closed);
            // Each misuse gives its own message. A command with a connection that is set but
            // closed gives the open-connection message, and Prepare has its own resource text. A
            // command with no connection gives the connection-required message, and empty text on
            // an open connection gives the command-text message.
            Assert.Equal(ADP.OpenConnectionRequired("ExecuteNonQuery", ConnectionState.Closed).Message,
                Assert.Throws<InvalidOperationException>(() => cmd.ExecuteNonQuery()).Message);
            Assert.Equal(Res.IfxCommand_Prepare_ExpectsAnOpenConnection,
                Assert.Throws<InvalidOperationException>(() => cmd.Prepare()).Message);
            cmd = new IfxCommand("SELECT 1");
            Assert.Equal(ADP.ConnectionRequired("ExecuteReader").Message,
                Assert.Throws<InvalidOperationException>(() => cmd.ExecuteReader()).Message);
            using (IfxConnection c = Db.Open())
            {
                cmd = new IfxCommand("", c);
                Assert.Equal(ADP.CommandTextRequired("ExecuteScalar").Message,
                    Assert.Throws<InvalidOperationException>(() => cmd.ExecuteScalar()).Message);
                cmd.CommandText = "SELECT 1";
                // Once the text is set, the same command runs, and ExecuteScalar returns a boxed
                // int, not a long.
                Assert.Equal(1, cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void SecondCommandWaitsForOpenReader()
        {
            using (IfxConnection c = Db.Open())
            {
                IfxCommand first = new IfxCommand("SELECT 1", c);
                IfxDataReader r = first.ExecuteReader();
                // While the first reader is open, a second command on the same connection must
                // throw rather than run.
                Assert.Throws<InvalidOperationException>(() => Count(c, "(SELECT 1) t"));
                r.Close();
                Assert.Equal(1L, Count(c, "(SELECT 1) t"));
                // The reader made inside Abandon is never closed. Once it is unreachable and
                // finalizers have run, the connection is expected to accept commands again.
                Abandon(c);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.Equal(1L, Count(c, "(SELECT 1) t"));
            }
        }

        /// <summary>
        /// NoInlining keeps the reader in Abandon's own frame, so no local in the caller holds it
        /// while GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Abandon(IfxConnection c)
        {
            new IfxCommand("SELECT 1", c).ExecuteReader();
        }
    }
}
