/*
 * Tests driver plumbing that is not about values. It covers the attribute text that designers read
 * through TypeDescriptor, tracing switched by environment variables, and how server errors reach
 * IfxException messages. The trace test changes process-wide environment variables and restores
 * them in finally.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace TELLAVEL.Data.BrinoNex.Tests
{
    public class PlumbingTests
    {
        [Fact]
        public void DesignerShowsResourceText()
        {
            // TypeDescriptor exposes the Category and Description attributes declared on
            // CommandText.
            PropertyDescriptor p = TypeDescriptor.GetProperties(typeof(IfxCommand))["CommandText"];
            Assert.Equal("Data", p.Category);
            Assert.Equal("Command text to execute.", p.Description);
            PropertyDescriptorCollection a = TypeDescriptor.GetProperties(typeof(IfxDataAdapter));
            // On the adapter, SelectCommand is filed under "Fill" and the other three commands
            // under "Update". Each of the four descriptions begins "Used during ".
            foreach (string name in new[] { "Delete", "Insert", "Select", "Update" })
            {
                p = a[name + "Command"];
                Assert.Equal(name == "Select" ? "Fill" : "Update", p.Category);
                Assert.StartsWith("Used during ", p.Description);
            }
        }

        [Fact]
        public void TraceWritesCommandEntryAndExitOnlyWhenOn()
        {
            // GetTempFileName creates the file empty, so a length of 0 shows that nothing was
            // written while the level was "0".
            string path = Path.GetTempFileName();
            string level = Environment.GetEnvironmentVariable("BRINONEX_TRACE");
            string file = Environment.GetEnvironmentVariable("BRINONEX_TRACEPATH");
            try
            {
                Environment.SetEnvironmentVariable("BRINONEX_TRACE", "0");
                Environment.SetEnvironmentVariable("BRINONEX_TRACEPATH", path);
                using (IfxConnection c = Db.Open())
                {
                    Db.Run(c, "SELECT 1");
                    Assert.Equal(0, new FileInfo(path).Length);
                    // The level changes while the connection is already open. The Entry and Exit
                    // lines from the next command show that the setting is read per command, not
                    // at Open.
                    Environment.SetEnvironmentVariable("BRINONEX_TRACE", "1");
                    Db.Run(c, "SELECT 1");
                }
                string trace = File.ReadAllText(path);
                Assert.Contains("Entry: IfxCommand.ExecuteNonQuery", trace);
                Assert.Contains("Exit: IfxCommand.ExecuteNonQuery", trace);
            }
            finally
            {
                // Setting a variable back to null removes it if it was unset before the test.
                Environment.SetEnvironmentVariable("BRINONEX_TRACE", level);
                Environment.SetEnvironmentVariable("BRINONEX_TRACEPATH", file);
                File.Delete(path);
            }
        }

        [Fact]
        public void RejectedStatementThrowsSqlStateAndText()
        {
            using (IfxConnection c = Db.Open())
            {
                Db.Run(c, "DROP TABLE IF EXISTS cn_dup");
                Db.Run(c, "CREATE TABLE cn_dup (id int PRIMARY KEY)");
                IfxCommand insert = new IfxCommand("INSERT INTO cn_dup VALUES (?)", c);
                insert.Parameters.Add(new IfxParameter { Value = 1 });
                insert.ExecuteNonQuery();
                // A syntax error sits between the two inserts. The message carries the SQLSTATE in
                // brackets plus the server's text.
                IfxException e = Assert.Throws<IfxException>(() => Db.Run(c, "SELEC 1"));
                Assert.Contains("[42601]", e.Message);
                Assert.Contains("syntax error", e.Message);
                // The same insert command still runs after the failed statement, and the repeated
                // key 1 now breaks the primary key.
                e = Assert.Throws<IfxException>(() => insert.ExecuteNonQuery());
                Assert.Contains("[23505]", e.Message);
                Assert.Contains("duplicate key", e.Message);
            }
        }
    }
}
