/*
 * Builds a connection string from BRINONEX_CONNECTION, or from a built-in default, and adds the
 * two locale settings either way. It then recreates a table and fills a DataTable with five new
 * rows. An IfxDataAdapter inserts those rows with a three-parameter INSERT in batches of two, and
 * the example prints the count. Finally it fills a DataSet through the adapter's SELECT and prints
 * the rows in id order.
 */
using System;
using System.Data;
using TELLAVEL.Data.BrinoNex;

// Creates a table, inserts rows through IfxDataAdapter in batches, fills a DataSet and prints it.
class Program
{
    static void Main()
    {
        // The locale suffix is added to whichever string is chosen. Batch inserts refuse other
        // locales, as BatchInsertTests shows.
        string connectionString = (Environment.GetEnvironmentVariable("BRINONEX_CONNECTION")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=54329;Database=brinonex;Uid=brinonex;Pwd=brinonex;BoolsAsChar=0")
            + ";DB_LOCALE=zh_cn.utf8;CLIENT_LOCALE=zh_cn.utf8";
        using (IfxConnection connection = new IfxConnection(connectionString))
        {
            connection.Open();
            // Dropping the table first lets the example run again.
            new IfxCommand("DROP TABLE IF EXISTS example_city", connection).ExecuteNonQuery();
            new IfxCommand("CREATE TABLE example_city (id int PRIMARY KEY, name varchar(40), population numeric(12,0))", connection).ExecuteNonQuery();

            IfxDataAdapter adapter = new IfxDataAdapter("SELECT id, name, population FROM example_city ORDER BY id", connection);
            // Parameters bind by position to the ? markers, so their order must match the column
            // list. SourceColumn tells the adapter which DataTable column feeds each parameter.
            adapter.InsertCommand = new IfxCommand("INSERT INTO example_city (id, name, population) VALUES (?, ?, ?)", connection);
            adapter.InsertCommand.Parameters.Add(new IfxParameter { ParameterName = "id", DbType = DbType.Int32, SourceColumn = "id" });
            adapter.InsertCommand.Parameters.Add(new IfxParameter { ParameterName = "name", DbType = DbType.String, SourceColumn = "name" });
            adapter.InsertCommand.Parameters.Add(new IfxParameter { ParameterName = "population", DbType = DbType.Decimal, SourceColumn = "population" });
            adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            // With five added rows and batch size 2, the inserts go in groups of 2, 2 and 1.
            adapter.UpdateBatchSize = 2;

            DataTable cities = new DataTable("example_city");
            cities.Columns.Add("id", typeof(int));
            cities.Columns.Add("name", typeof(string));
            cities.Columns.Add("population", typeof(decimal));
            // Rows added to a new table are in the Added state, which is why Update issues inserts
            // for them. The non-ASCII names need the UTF-8 locale.
            cities.Rows.Add(1, "Paris", 2102650m);
            cities.Rows.Add(2, "上海", 24870895m);
            cities.Rows.Add(3, "Zürich", 421878m);
            cities.Rows.Add(4, "Lagos", 15388000m);
            cities.Rows.Add(5, "Lima", 10151200m);
            // Prints the number of rows affected, 5 here.
            Console.WriteLine("inserted: " + adapter.Update(cities));

            DataSet result = new DataSet();
            // Fill runs the SELECT and builds the "cities" table from the result's columns.
            adapter.Fill(result, "cities");
            foreach (DataRow row in result.Tables["cities"].Rows)
            {
                Console.WriteLine(row["id"] + " " + row["name"] + " " + row["population"]);
            }
        }
    }
}
