// Example: the caller's part. Reads a report's GUI fields and lookup settings, looks up the dynamic parameter's
// values in the SQL Server stand-in, and applies a client's values to the report.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Microsoft.Data.Sqlite;
using SqlServer;
using WelreRia.GuiGenerator;
using WelreRiaClient.Classes;

namespace ReportParameters
{
    public static class Program
    {
        /// <summary>
        /// The in-memory database and the server exist only inside the two using blocks, so the
        /// lookup has to run there; applying values afterwards needs neither of them.
        /// </summary>
        public static void Main()
        {
            // Both files are resolved against the application's base directory, so they must be
            // copied next to the built program; the report is the stub's own XML definition.
            var reportName = Path.Combine(AppContext.BaseDirectory, "SalesReport.xml");
            var queryInfo = new XmlDocument();
            queryInfo.Load(Path.Combine(AppContext.BaseDirectory, "QueryInfo.xml"));

            // An in-memory SQLite database lives only while this connection stays open, so the
            // Regions table has to be created and queried on this same connection.
            using (var database = new SqliteConnection("Data Source=:memory:"))
            {
                database.Open();
                AddRegions(database);
                // The nested using blocks stop the server before the connection it runs batches on
                // is closed.
                using (var server = new TdsServer(database))
                {
                    // Fields with no saved settings get "Sales" as their database and "dbo" as
                    // their schema, with a limit of 1000, as the helper tests show.
                    var container = CrystalParameterFieldHelper.GetReportClientContainer(reportName, queryInfo.DocumentElement, "Sales", "dbo", null);
                    Console.WriteLine("Query info is set: " + container.QueryInfoIsSet);
                    foreach (var field in container.ClientParameterFields)
                        Console.WriteLine("Field {0} ({1}, {2}): lookup in {3}.{4}.{5}, key '{6}', description '{7}', limit {8}", field.ParameterName, field.DefaultValueSortMethod, field.DefaultValueSortOrder,
                            field.QueryInfo.DatabaseName, field.QueryInfo.SchemaName, field.QueryInfo.TableName, field.QueryInfo.ColumnKeyName, field.QueryInfo.ColumnDescriptionName, field.QueryInfo.RecordLimit);

                    var report = new ReportDocument();
                    report.Load(reportName);
                    // Each name is a subreport link's linked parameter with its "{?...}" wrapper
                    // removed, so "{?Pm-Region}" prints as "Pm-Region".
                    Console.WriteLine("Sub-report links: " + string.Join(", ", CrystalParameterFieldHelper.GetSubReportLinkNames(report)));

                    var connectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=example;Password=example";
                    var regions = QueryResultHelper.GetParameterQueryResults(connectionString, container.ClientParameterFields.Find(f => f.ParameterName == "Region"));
                    foreach (var region in regions)
                        Console.WriteLine("Region value: {0} = {1}", region.KeyValue, region.DescriptionValue);
                }
            }

            var values = new ClientParameterValueList();
            values.ClientParameters.Add(new ClientParameterValue { ParameterName = "Region" });
            values.ClientParameters[0].ParameterValueList.Add(new ClientParameterIndividualValue { ActualValue = "S" });
            values.ClientParameters.Add(new ClientParameterValue { ParameterName = "Period" });
            // The range "2026-01-01#:#2026-03-31" is split at "#:#" into a start and an end date,
            // both inclusive.
            values.ClientParameters[1].ParameterValueList.Add(new ClientParameterIndividualValue { ActualValue = "2026-01-01#:#2026-03-31", LowerBoundType = ClientRangeBoundType.BoundInclusive, UpperBoundType = ClientRangeBoundType.BoundInclusive });
            // A parameter with no individual values ends up with IsNoValue set on the report
            // field, as the Pm-Region case in the tests shows.
            values.ClientParameters.Add(new ClientParameterValue { ParameterName = "MinimumTotal" });
            // The serialise and deserialise round trip turns the values into the byte form a
            // client would send, then back again.
            values = CrystalParameterFieldHelper.DeserialiseClientParameters(CrystalParameterFieldHelper.SerialiseClientParameters(values));

            // A fresh load starts every field with empty current values, so only the values
            // applied below show up in the output.
            var reportAgain = new ReportDocument();
            reportAgain.Load(reportName);
            // An empty string means every value was applied; otherwise the text names the value
            // that failed to parse.
            Console.WriteLine("Set parameter values, error: '{0}'", CrystalParameterFieldHelper.SetParameterValues(reportAgain, queryInfo.DocumentElement, values));
            foreach (ParameterField parameterField in reportAgain.ParameterFields)
                Console.WriteLine("{0}: {1}", parameterField.Name, ToText(parameterField.CurrentValues));
        }

        /// <summary>
        /// Creates Regions(Code, Name) and inserts four rows from "code:name" pairs, e.g. "S:South"
        /// gives Code S and Name South; NVARCHAR columns reach the client as text.
        /// </summary>
        private static void AddRegions(SqliteConnection database)
        {
            using (var command = database.CreateCommand())
            {
                command.CommandText = "CREATE TABLE Regions (Code NVARCHAR(10), Name NVARCHAR(50))";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO Regions (Code, Name) VALUES ($code, $name)";
                foreach (var region in new[] { "N:North", "S:South", "E:East", "W:West" })
                {
                    // Clearing the parameters on each pass keeps exactly one $code and one $name
                    // bound for every row.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("$code", region.Split(':')[0]);
                    command.Parameters.AddWithValue("$name", region.Split(':')[1]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Any entry that is not a range is cast to a discrete value; ranges print both dates with
        /// their bound types, e.g. "2026-01-01 (BoundInclusive) to 2026-03-31 (BoundInclusive)".
        /// </summary>
        private static string ToText(ParameterValues values)
        {
            if (values.IsNoValue)
                return "no value";

            var texts = new string[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                var range = values[i] as ParameterRangeValue;
                texts[i] = range == null
                    ? string.Format(CultureInfo.InvariantCulture, "{0}", ((ParameterDiscreteValue)values[i]).Value)
                    : string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd} ({1}) to {2:yyyy-MM-dd} ({3})", range.StartValue, range.LowerBoundType, range.EndValue, range.UpperBoundType);
            }

            return string.Join(", ", texts);
        }
    }
}
