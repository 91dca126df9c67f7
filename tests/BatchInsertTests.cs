/*
 * Tests the adapter's batched insert path. Adapter builds an INSERT with one ? and one parameter
 * per column, and sets batch size 3. Ids makes a table of Added rows, and Read fills the table
 * back through the SELECT. The tests check a full round trip, the refusals that must throw before
 * any row is written, and how a unique-key failure marks only its own batch.
 */
using System;
using System.Data;
using TELLAVEL.Data.BrinoNex;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class BatchInsertTests
    {
        /// <summary>
        /// Sets both locales to one of the two the batch path accepts; without this, Update throws
        /// the locale message tested below.
        /// </summary>
        const string Utf8 = ";DB_LOCALE=zh_cn.utf8;CLIENT_LOCALE=zh_cn.utf8";

        static IfxDataAdapter Adapter(IfxConnection c, string table, params (string, DbType)[] cols)
        {
            var a = new IfxDataAdapter("SELECT * FROM " + table + " ORDER BY 1", c);
            string names = string.Join(",", Array.ConvertAll(cols, p => p.Item1));
            // For bt_rows with id and name, this gives "INSERT INTO bt_rows (id,name) VALUES
            // (?,?)".
            a.InsertCommand = new IfxCommand("INSERT INTO " + table + " (" + names + ") VALUES (" + string.Join(",", Array.ConvertAll(cols, _ => "?")) + ")", c);
            foreach (var (n, t) in cols)
                a.InsertCommand.Parameters.Add(new IfxParameter { ParameterName = n, DbType = t, SourceColumn = n });
            a.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            a.UpdateBatchSize = 3;
            return a;
        }

        static DataTable Ids(params int[] ids)
        {
            var t = new DataTable();
            t.Columns.Add("id", typeof(int));
            foreach (int id in ids) t.Rows.Add(id);
            return t;
        }

        static DataTable Read(IfxDataAdapter a)
        {
            var t = new DataTable();
            a.Fill(t);
            return t;
        }

        [Fact]
        public void UpdateInsertsAddedRowsInBatches()
        {
            using var c = Db.Open(Utf8);
            Db.Run(c, "DROP TABLE IF EXISTS bt_rows");
            Db.Run(c, "CREATE TABLE bt_rows (id int PRIMARY KEY, amount numeric(12,2), name varchar(40), day date)");
            var a = Adapter(c, "bt_rows", ("id", DbType.Int32), ("amount", DbType.Decimal), ("name", DbType.String), ("day", DbType.Date));
            var t = Ids();
            t.Columns.Add("amount", typeof(decimal));
            t.Columns.Add("name", typeof(string));
            t.Columns.Add("day", typeof(DateTime));
            // Eight rows at batch size 3 go as 3, 3 and 2. Row 4's amount and row 5's name are
            // null. Row 1's amount is -1234567890.12 + 1 = -1234567889.12, which fills all ten
            // integer digits of numeric(12,2).
            for (int i = 1; i <= 8; i++)
                t.Rows.Add(i, i == 4 ? DBNull.Value : -1234567890.12m + i, i == 5 ? DBNull.Value : "上海 Zürich " + i, new DateTime(2020, 1, i));
            Assert.Equal(8, a.Update(t));
            // Only row 9 is Added now, since the first Update accepted the first eight, so batch
            // size 1 inserts it alone.
            a.UpdateBatchSize = 1;
            t.Rows.Add(9, 9m, "九", new DateTime(2020, 1, 9));
            Assert.Equal(1, a.Update(t));
            var back = Read(a);
            Assert.Equal(9, back.Rows.Count);
            // Whole item arrays must match, so decimals, dates, nulls and non-ASCII text must all
            // come back unchanged.
            for (int i = 0; i < 9; i++)
                Assert.Equal(t.Rows[i].ItemArray, back.Rows[i].ItemArray);
        }

        [Fact]
        public void BatchRefusalsThrowBeforeAnythingIsWritten()
        {
            using var c = Db.Open(Utf8);
            Db.Run(c, "DROP TABLE IF EXISTS bt_refused");
            Db.Run(c, "CREATE TABLE bt_refused (id int, name text, data bytea)");
            var a = Adapter(c, "bt_refused", ("id", DbType.Int32));
            Assert.Equal("UpdateBatchSize should be greater than 0.", Assert.Throws<Exception>(() => a.UpdateBatchSize = 0).Message);

            // Rows 1 and 2 are accepted, then one is modified, one deleted and one added. With
            // batch size above 1, any change that is not an insert refuses the whole Update.
            var changed = Ids(1, 2);
            changed.AcceptChanges();
            changed.Rows[0]["id"] = 5;
            changed.Rows[1].Delete();
            changed.Rows.Add(3);
            Assert.Equal("Only insert operation supports UpdateBatchSize > 1.", Assert.Throws<Exception>(() => a.Update(changed)).Message);
            // RejectChanges restores both original rows and drops the added one, so the second
            // attempt has only a delete and an insert, and is still refused.
            changed.RejectChanges();
            changed.Rows[1].Delete();
            changed.Rows.Add(3);
            Assert.Equal("Only insert operation supports UpdateBatchSize > 1.", Assert.Throws<Exception>(() => a.Update(changed)).Message);

            a.InsertCommand.Parameters[0].IfxType = IfxType.NVarChar;
            Assert.Contains("not support nvarchar", Assert.Throws<Exception>(() => a.Update(Ids(1, 2))).Message);
            // A String parameter is accepted for the varchar column in the test above but refused
            // here for the text column. So this check goes by the column type, not only the
            // parameter's DbType.
            a = Adapter(c, "bt_refused", ("id", DbType.Int32), ("data", DbType.Binary));
            Assert.Contains("not support big object", Assert.Throws<Exception>(() => a.Update(Ids(1, 2))).Message);
            a = Adapter(c, "bt_refused", ("id", DbType.Int32), ("name", DbType.String));
            Assert.Contains("not support big object", Assert.Throws<Exception>(() => a.Update(Ids(1, 2))).Message);

            // A connection opened without the locale suffix refuses batching. Read then finds the
            // table empty, showing that every refusal above happened before any row was written.
            using var plain = Db.Open();
            a = Adapter(plain, "bt_refused", ("id", DbType.Int32));
            Assert.Equal("Invalid DatabaseLocale or ClientLocale, it should be zh_cn.utf8 or zh_cn.gb18030-2000", Assert.Throws<Exception>(() => a.Update(Ids(1, 2))).Message);
            Assert.Equal(0, Read(a).Rows.Count);
        }

        [Fact]
        public void UniqueKeyBreakFailsItsBatchThroughRowStatuses()
        {
            using var c = Db.Open(Utf8);
            Db.Run(c, "DROP TABLE IF EXISTS bt_unique");
            Db.Run(c, "CREATE TABLE bt_unique (id int PRIMARY KEY)");
            var a = Adapter(c, "bt_unique", ("id", DbType.Int32));
            // With ContinueUpdateOnError, a failed batch marks its rows with errors instead of
            // stopping Update.
            a.ContinueUpdateOnError = true;
            var t = Ids(1, 2, 3, 2, 5, 6, 7);
            // The batches hold ids 1, 2, 3, then 2, 5, 6, then 7. The duplicate 2 fails the whole
            // second batch, so 4 rows are inserted.
            Assert.Equal(4, a.Update(t));
            // 23505 is the SQLSTATE for a unique-key violation.
            Assert.Contains("23505", t.Rows[3].RowError);
            for (int i = 0; i < 7; i++)
                Assert.Equal(i is >= 3 and < 6, t.Rows[i].HasErrors);
            Assert.Equal(new object[] { 1, 2, 3, 7 }, Array.ConvertAll(Read(a).Select(), r => r[0]));
        }
    }
}
