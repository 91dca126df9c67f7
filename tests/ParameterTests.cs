/*
 * Tests how IfxParameter values travel to and from the server: plain values, stored-procedure
 * return and output values, prepared reuse, large values, cloning, user-defined type mapping and
 * returned cursors. Proc builds a StoredProcedure command by name. Param appends a typed parameter
 * with a direction and returns it, so the test can read its Value after execution. Each test opens
 * its own connection and recreates the tables or functions it needs, often with several statements
 * in one Db.Run batch.
 */
using System;
using System.Data;
using System.Linq;
using TELLAVEL.Data.BrinoNex;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class ParameterTests
    {
        static IfxCommand Proc(IfxConnection c, string name)
        {
            return new IfxCommand(name, c) { CommandType = CommandType.StoredProcedure };
        }

        static IfxParameter Param(IfxCommand cmd, IfxType type, ParameterDirection direction, object value = null)
        {
            IfxParameter p = new IfxParameter { IfxType = type, Direction = direction, Value = value };
            cmd.Parameters.Add(p);
            return p;
        }

        [Fact]
        public void ValuesRoundTrip()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS pm_v; CREATE TABLE pm_v (i int, l bigint, s smallint, d numeric(12,4), f float8, t varchar(40), dt timestamp, b boolean, y bytea, n int)");
                DateTime dt = new DateTime(2024, 2, 29, 13, 45, 6, 123);
                // One value per pm_v column, in order. No type is set on these parameters, so each
                // type is inferred from the value: int, long, short, decimal, double, a string
                // with a non-ASCII char, a DateTime with milliseconds, bool, byte[], and DBNull
                // for n.
                object[] v = { 42, 1L << 40, (short)-7, -12345.6789m, 2.5, "héllo", dt, true, new byte[] { 0, 1, 255 }, DBNull.Value };
                using (IfxCommand cmd = new IfxCommand("INSERT INTO pm_v VALUES (?,?,?,?,?,?,?,?,?,?)", c))
                {
                    foreach (object x in v) cmd.Parameters.Add(new IfxParameter { Value = x });
                    Assert.Equal(1, cmd.ExecuteNonQuery());
                }
                // The lookup mixes parameters typed by DbType and by IfxType. The match on dt
                // succeeds only if the milliseconds survived the insert.
                using (IfxCommand cmd = new IfxCommand("SELECT * FROM pm_v WHERE i = ? AND l = ? AND dt = ? AND b = ?", c))
                {
                    cmd.Parameters.Add(new IfxParameter { DbType = DbType.Int32, Value = 42 });
                    cmd.Parameters.Add(new IfxParameter { IfxType = IfxType.BigInt, Value = 1L << 40 });
                    cmd.Parameters.Add(new IfxParameter { DbType = DbType.DateTime, Value = dt });
                    cmd.Parameters.Add(new IfxParameter { IfxType = IfxType.Boolean, Value = true });
                    using (IfxDataReader r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        object[] got = new object[r.FieldCount];
                        r.GetValues(got);
                        // Every column, DBNull and the byte array included, must come back equal
                        // to what went in.
                        Assert.Equal(v, got);
                        Assert.False(r.Read());
                    }
                }
            }
        }

        [Fact]
        public void StoredProcedureReturnAndOutputValues()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "CREATE OR REPLACE FUNCTION pm_add(a int, b int) RETURNS int AS 'SELECT a + b' LANGUAGE sql");
                Db.Run(c, "CREATE OR REPLACE FUNCTION pm_io(a int, INOUT b int, OUT t text) AS 'SELECT a * b, ''né'' || a' LANGUAGE sql");
                using (IfxCommand cmd = Proc(c, "pm_add"))
                {
                    // Added first here, the ReturnValue parameter becomes the leading ?= of the
                    // call escape shown in AdjustedCommandText. The two inputs fill the remaining
                    // markers, and 2 + 40 gives 42.
                    IfxParameter ret = Param(cmd, IfxType.Integer, ParameterDirection.ReturnValue);
                    Param(cmd, IfxType.Integer, ParameterDirection.Input, 2);
                    Param(cmd, IfxType.Integer, ParameterDirection.Input, 40);
                    Assert.Equal("{?=CALL pm_add(?,?)}", cmd.AdjustedCommandText);
                    cmd.ExecuteNonQuery();
                    Assert.Equal(42, ret.Value);
                }
                using (IfxCommand cmd = Proc(c, "pm_io"))
                {
                    // pm_io gets a = 6 and b = 7. It returns b = 6 * 7 = 42 through the
                    // InputOutput parameter and t = 'né' || 6 = "né6" through the Output one, and
                    // both are read from Value after the call.
                    Param(cmd, IfxType.Integer, ParameterDirection.Input, 6);
                    IfxParameter b = Param(cmd, IfxType.Integer, ParameterDirection.InputOutput, 7);
                    IfxParameter t = Param(cmd, IfxType.VarChar, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    Assert.Equal(42, b.Value);
                    Assert.Equal("né6", t.Value);
                }
                Db.Run(c, "CREATE OR REPLACE FUNCTION pm_one() RETURNS int AS 'SELECT 1' LANGUAGE sql");
                using (IfxCommand cmd = Proc(c, "pm_one"))
                {
                    // With no parameters, the function's result comes back as the scalar.
                    // ExecuteNonQuery on the same command also runs without a ReturnValue
                    // parameter.
                    Assert.Equal(1, cmd.ExecuteScalar());
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void PreparedCommandRunsWithEachExecutionsValues()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS pm_p; CREATE TABLE pm_p (a int, t text)");
                using (IfxCommand cmd = new IfxCommand("INSERT INTO pm_p VALUES (?, ?)", c))
                {
                    IfxParameter a = new IfxParameter { IfxType = IfxType.Integer };
                    IfxParameter t = new IfxParameter { IfxType = IfxType.VarChar };
                    cmd.Parameters.Add(a);
                    cmd.Parameters.Add(t);
                    // The command is prepared once, then run three times. Each run must send the
                    // values set just before it, not those present at Prepare.
                    cmd.Prepare();
                    for (int i = 1; i <= 3; i++)
                    {
                        a.Value = i;
                        // For i = 1 this is 'b' repeated 5000 times; i = 2 gives 'c' 10000 times
                        // and i = 3 gives 'd' 15000 times.
                        t.Value = new string((char)('a' + i), i * 5000);
                        cmd.ExecuteNonQuery();
                    }
                }
                using (IfxCommand cmd = new IfxCommand("SELECT string_agg(a || left(t, 1) || length(t), ',' ORDER BY a) FROM pm_p", c))
                {
                    // Each row yields a, then t's first char, then t's length. The rows read
                    // "1b5000", "2c10000" and "3d15000", joined in order of a.
                    Assert.Equal("1b5000,2c10000,3d15000", cmd.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void LargeObjectsReadBackWhole()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS pm_lob; CREATE TABLE pm_lob (b bytea, t text)");
                byte[] blob = new byte[200001];
                // A fixed seed gives the same bytes on every run.
                new Random(5).NextBytes(blob);
                // The cycle a, é, €, z mixes chars that take one, two and three bytes in UTF-8.
                char[] clob = Enumerable.Range(0, 100001).Select(i => "aé€z"[i % 4]).ToArray();
                using (IfxCommand cmd = new IfxCommand("INSERT INTO pm_lob VALUES (?, ?)", c))
                {
                    cmd.Parameters.Add(new IfxParameter { IfxType = IfxType.Blob, Value = blob });
                    cmd.Parameters.Add(new IfxParameter { IfxType = IfxType.Clob, Value = clob });
                    cmd.ExecuteNonQuery();
                    // Inserting Blob and Clob values is expected to set the command's _loautoset
                    // flag.
                    Assert.True(cmd._loautoset);
                }
                using (IfxCommand cmd = new IfxCommand("SELECT b, t FROM pm_lob", c))
                using (IfxDataReader r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    // The whole byte array must match, and the char array, read back as one
                    // string, must match too.
                    Assert.Equal(blob, r.GetValue(0));
                    Assert.Equal(new string(clob), r.GetString(1));
                }
            }
        }

        [Fact]
        public void CloneRunsOnItsOwnValues()
        {
            using (IfxConnection c = Db.Open())
            using (IfxCommand cmd = new IfxCommand("SELECT ? || ?", c))
            {
                cmd.Parameters.Add(new IfxParameter { Value = "x" });
                cmd.Parameters.Add(new IfxParameter { Value = "y" });
                Assert.Equal("xy", cmd.ExecuteScalar());
                // The clone gets its own parameter objects. Setting its second value to "zz" gives
                // "xzz" from the clone, while the original still gives "xy" and keeps "y".
                using (IfxCommand clone = (IfxCommand)((ICloneable)cmd).Clone())
                {
                    clone.Parameters[1].Value = "zz";
                    Assert.Equal("xzz", clone.ExecuteScalar());
                    Assert.Equal("xy", cmd.ExecuteScalar());
                    Assert.Equal("y", cmd.Parameters[1].Value);
                }
                // A command that has never had a connection clones too, and runs once given one.
                using (IfxCommand loose = (IfxCommand)((ICloneable)new IfxCommand("SELECT 'a' || 'b'")).Clone())
                {
                    loose.Connection = c;
                    Assert.Equal("ab", loose.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void UserDefinedTypeFormatStaysOnItsCommand()
        {
            IfxConnection c = new IfxConnection(Db.ConnectionString);
            // Both commands share a connection that is never opened. The mapping lives on each
            // command, so nothing here reaches the server.
            IfxCommand bytes = new IfxCommand("x", c), other = new IfxCommand("x", c);
            // With "Bytes", the Udt IfxType and the UDT_VARYING SQL type both map to byte[] and
            // DbType.Binary, on this command only. A clone carries the format, while other and a
            // fresh command keep the string mapping.
            bytes.UserDefinedTypeFormat = "Bytes";
            Assert.Equal(typeof(byte[]), bytes.MappingTable.FromIfxType(IfxType.Udt)._type);
            Assert.Equal(DbType.Binary, bytes.MappingTable.FromSqlType(Ifx32.SQL_TYPE.UDT_VARYING)._dbType);
            Assert.Equal(DbType.Binary, ((IfxCommand)((ICloneable)bytes).Clone()).MappingTable.FromIfxType(IfxType.Udt)._dbType);
            Assert.Equal(DbType.String, other.MappingTable.FromIfxType(IfxType.Udt)._dbType);
            Assert.Equal(typeof(string), new IfxCommand("x", c).MappingTable.FromSqlType(Ifx32.SQL_TYPE.UDT_VARYING)._type);
            // Setting "string" switches this command back to the string mapping.
            bytes.UserDefinedTypeFormat = "string";
            Assert.Equal(DbType.String, bytes.MappingTable.FromSqlType(Ifx32.SQL_TYPE.UDT_VARYING)._dbType);
            // Set before the command has a connection, the format holds once it has one.
            IfxCommand early = new IfxCommand("x") { UserDefinedTypeFormat = "Bytes", Connection = c };
            Assert.Equal(DbType.Binary, early.MappingTable.FromIfxType(IfxType.Udt)._dbType);
            // A name outside the accepted formats throws ArgumentException, even with no
            // connection.
            Assert.Throws<ArgumentException>(() => new IfxCommand("x").UserDefinedTypeFormat = "xml");
        }

        [Fact]
        public void ReturnedCursorsAreReadThroughTheReader()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS pm_emp; CREATE TABLE pm_emp (id int, name text); INSERT INTO pm_emp VALUES (1, 'a'), (2, 'b'), (3, 'c')");
                Db.Run(c, "CREATE OR REPLACE FUNCTION pm_emps(lo int) RETURNS refcursor AS $$ DECLARE r refcursor := '101'; BEGIN OPEN r FOR SELECT id, name FROM pm_emp WHERE id >= lo ORDER BY id; RETURN r; END $$ LANGUAGE plpgsql");
                Db.Run(c, "CREATE OR REPLACE FUNCTION pm_two(OUT x refcursor, OUT y refcursor) AS $$ BEGIN x := '201'; y := '202'; OPEN x FOR SELECT name FROM pm_emp WHERE id = 1; OPEN y FOR SELECT id FROM pm_emp WHERE id > 1 ORDER BY id; END $$ LANGUAGE plpgsql");
                // The cursors are opened and read inside one transaction. After Commit the same
                // call is expected to fail.
                IfxTransaction t = (IfxTransaction)c.BeginTransaction();
                using (IfxCommand cmd = Proc(c, "pm_emps"))
                {
                    cmd.Transaction = t;
                    // With the cursor as the ReturnValue, ExecuteReader reads the rows it points
                    // at. lo = 2 gives (2, "b") and (3, "c"), and there is no further result set.
                    Param(cmd, IfxType.Cursor, ParameterDirection.ReturnValue);
                    Param(cmd, IfxType.Integer, ParameterDirection.Input, 2);
                    using (IfxDataReader r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        // GetInt32 plus GetString concatenates to "2b" for the first row.
                        Assert.Equal("2b", r.GetInt32(0) + r.GetString(1));
                        Assert.True(r.Read());
                        Assert.Equal(3, r.GetInt32(0));
                        Assert.False(r.Read());
                        Assert.False(r.NextResult());
                    }
                }
                using (IfxCommand cmd = Proc(c, "pm_two"))
                {
                    cmd.Transaction = t;
                    // The two Output cursors become two result sets in parameter order. x holds
                    // the single name for id 1, and NextResult moves to y with ids 2 and 3.
                    Param(cmd, IfxType.Cursor, ParameterDirection.Output);
                    Param(cmd, IfxType.Cursor, ParameterDirection.Output);
                    using (IfxDataReader r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal("a", r.GetString(0));
                        Assert.False(r.Read());
                        Assert.True(r.NextResult());
                        Assert.True(r.Read());
                        Assert.Equal(2, r.GetInt32(0));
                        Assert.True(r.Read());
                        Assert.False(r.Read());
                        Assert.False(r.NextResult());
                    }
                }
                t.Commit();
                // Outside a transaction the cursor is gone when the call returns: the server says so.
                using (IfxCommand cmd = Proc(c, "pm_emps"))
                {
                    Param(cmd, IfxType.Cursor, ParameterDirection.ReturnValue);
                    Param(cmd, IfxType.Integer, ParameterDirection.Input, 2);
                    // The IfxException message must include the server's SQLSTATE 34000.
                    Assert.Contains("34000", Assert.Throws<IfxException>(() => cmd.ExecuteReader()).Message);
                }
                // The failed call leaves the connection usable for a plain command.
                Assert.Equal(1, new IfxCommand("SELECT 1", c).ExecuteScalar());
            }
        }
    }
}
