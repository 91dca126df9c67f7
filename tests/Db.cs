/*
 * Shared helpers that every test class uses to reach the database. Test parallelization is turned
 * off for the whole assembly, so tests that share table names or change process environment
 * variables never overlap.
 */
using System;
using TELLAVEL.Data.BrinoNex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELLAVEL.Data.BrinoNex.Tests
{
    /// <summary>
    /// The connection string of the test database: BRINONEX_CONNECTION, or the stand-in server
    /// that stubs/pg.sh starts.
    /// </summary>
    static class Db
    {
        internal static readonly string ConnectionString = Environment.GetEnvironmentVariable("BRINONEX_CONNECTION")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=54329;Database=brinonex;Uid=brinonex;Pwd=brinonex;BoolsAsChar=0";

        /// <summary>
        /// extra is appended unchanged, so it must begin with ";". The caller owns the open
        /// connection and disposes it.
        /// </summary>
        internal static IfxConnection Open(string extra = "")
        {
            IfxConnection connection = new IfxConnection(ConnectionString + extra);
            connection.Open();
            return connection;
        }

        internal static int Run(IfxConnection connection, string sql)
        {
            using (IfxCommand command = new IfxCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
