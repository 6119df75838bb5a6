/*
 * Tests QueryResultHelper.GetParameterQueryResults against an in-memory SQLite database that a
 * TdsServer exposes on a local port. The constructor creates two tables, seeds three regions whose
 * codes link to names, starts the server and builds the connection string from its Port. Each test
 * builds a ParameterQueryInfo, wraps it with Field, and checks the returned key and description
 * pairs or the error message.
 */
using System;
using System.Linq;
using CrystalDecisions.Shared;
using Microsoft.Data.Sqlite;
using SqlServer;
using WelreRia.GuiGenerator;
using WelreRiaClient.Classes;
using Xunit;

namespace Tests
{
    public sealed class QueryResultHelperTests : IDisposable
    {
        /// <summary>
        /// An in-memory database exists only while this connection stays open, so the connection is
        /// kept for the whole test and closed last.
        /// </summary>
        private readonly SqliteConnection database = new SqliteConnection("Data Source=:memory:");
        private readonly TdsServer server;
        private readonly string connectionString;

        public QueryResultHelperTests()
        {
            database.Open();
            Execute("CREATE TABLE Regions (Code NVARCHAR(10), Country NVARCHAR(10), Id INT, At DATETIME, Active BIT)");
            Execute("CREATE TABLE RegionNames (Code NVARCHAR(10), Name NVARCHAR(50))");
            foreach (var (code, name) in new[] { ("N", "North"), ("S", "South"), ("E", "East") })
            {
                // All three rows share Country 'UK', Id 7 and the same timestamp, so only Code
                // tells them apart.
                Execute("INSERT INTO Regions (Code, Country, Id, At, Active) VALUES ($code, 'UK', 7, $at, 1)", ("$code", code), ("$at", new DateTime(2026, 1, 31, 13, 45, 30)));
                Execute("INSERT INTO RegionNames (Code, Name) VALUES ($code, $name)", ("$code", code), ("$name", name));
            }
            server = new TdsServer(database);
            connectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=report;Password=report";
        }

        public void Dispose()
        {
            // The server was built on the database connection, so it is stopped before that
            // connection is closed.
            server.Dispose();
            database.Dispose();
        }

        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = database.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                command.ExecuteNonQuery();
            }
        }

        private static ClientParameterField Field(ParameterQueryInfo queryInfo)
        {
            return new ClientParameterField { ParameterName = "Region", QueryInfo = queryInfo };
        }

        [Fact]
        public void GetParameterQueryResultsReadsKeysAndDescriptions()
        {
            // The names sorted descending by description are South, North, East, and RecordLimit 2
            // keeps the first two, giving S then N.
            var queryInfo = new ParameterQueryInfo { DatabaseName = "Sales", SchemaName = "dbo", TableName = "Regions", ColumnKeyName = "Code", ColumnDescriptionName = "Name", TableNameDescription = "RegionNames", RecordLimit = 2, DefaultValueSortMethod = DefaultValueSortMethod.BasedOnDescription, DefaultValueSortOrder = DefaultValueSortOrder.AlphabeticalDescending };

            var results = QueryResultHelper.GetParameterQueryResults(connectionString, Field(queryInfo));

            Assert.Equal(string.Empty, results.ExceptionErrorMessage);
            Assert.Equal(new[] { ("S", "South"), ("N", "North") }, results.Select(r => (r.KeyValue, r.DescriptionValue)));
        }

        [Fact]
        public void GetParameterQueryResultsReportsErrorsAndEmptyInput()
        {
            // The trailing semicolon leaves an empty second link column name, which produces the
            // message asserted below.
            var blankLink = new ParameterQueryInfo { TableName = "Regions", ColumnKeyName = "Code", HierarchicalLinkColumnNameListString = "Country;" };
            var missingTable = new ParameterQueryInfo { TableName = "Missing", ColumnKeyName = "Code" };

            Assert.StartsWith("All Hierarchical Link Column Names must be specified.", QueryResultHelper.GetParameterQueryResults(connectionString, Field(blankLink)).ExceptionErrorMessage);
            Assert.Equal("SQLite Error 1: 'no such table: Missing'.", QueryResultHelper.GetParameterQueryResults(connectionString, Field(missingTable)).ExceptionErrorMessage);
            // With an empty connection string, the test expects an empty result, not just an error
            // message.
            Assert.Empty(QueryResultHelper.GetParameterQueryResults(string.Empty, Field(missingTable)));
        }

        [Theory]
        [InlineData("At", "01/31/2026 13:45:30")]
        [InlineData("Active", "True")]
        public void GetParameterQueryResultsReadsEachColumnType(string descriptionColumn, string expected)
        {
            // Every row has Id 7, so the key is "7" whichever row comes back, and RecordLimit 1
            // makes Assert.Single hold.
            var queryInfo = new ParameterQueryInfo { TableName = "Regions", ColumnKeyName = "Id", ColumnDescriptionName = descriptionColumn, RecordLimit = 1 };

            var result = Assert.Single(QueryResultHelper.GetParameterQueryResults(connectionString, Field(queryInfo)));

            Assert.Equal(("7", expected), (result.KeyValue, result.DescriptionValue));
        }
    }
}
