using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using WelreRia.GuiGenerator;
using WelreRia.GuiGenerator.Classes;
using WelreRiaClient.Classes;
using Xunit;

namespace Tests
{
    public class CrystalParameterFieldHelperTests
    {
        /// <summary>
        /// Each call writes a new temp file, so no two tests share a report.
        /// </summary>
        private static string WriteReport()
        {
            var fileName = Path.GetTempFileName();
            // Parameters are listed in file order Region, Period, Unused, Pm-Region. Missing
            // attributes take each enum's first value, so Unused is a NumberParameter, and fields
            // without a sort order get NoSort.
            File.WriteAllText(fileName, @"<Report>
  <ParameterField Name=""Region"" ParameterValueType=""StringParameter"" DefaultValueSortMethod=""BasedOnDescription"" DefaultValueSortOrder=""AlphabeticalDescending"" IsDCP=""true"" />
  <ParameterField Name=""Period"" ParameterValueType=""DateParameter"" />
  <ParameterField Name=""Unused"" ParameterFieldUsage2=""NotInUse"" />
  <ParameterField Name=""Pm-Region"" ParameterValueType=""StringParameter"" />
  <Subreport Name=""Orders""><SubreportLink LinkedParameterName=""{?Pm-Region}"" /></Subreport>
</Report>");
            return fileName;
        }

        private static ReportDocument LoadReport()
        {
            var report = new ReportDocument();
            report.Load(WriteReport());
            return report;
        }

        /// <summary>
        /// Settings go through the helper's own serialiser, so the node has exactly the shape the
        /// reading side expects.
        /// </summary>
        private static XmlNode SavedQueryInfo(params ParameterQueryInfo[] queryInfo)
        {
            var document = new XmlDocument();
            document.LoadXml(CrystalParameterFieldHelper.SerialiseCrystalParametersQueryInfo(queryInfo.ToList()));
            return document.DocumentElement;
        }

        private static ClientParameterValue ClientValue(string name, params ClientParameterIndividualValue[] values)
        {
            return new ClientParameterValue { ParameterName = name, ParameterValueList = values.ToList() };
        }

        [Fact]
        public void ClientParametersRoundTripThroughXmlBytes()
        {
            var values = new ClientParameterValueList();
            values.ClientParameters.Add(ClientValue("Period", new ClientParameterIndividualValue { ActualValue = "2026-01-01#:#2026-01-31", LowerBoundType = ClientRangeBoundType.BoundInclusive, UpperBoundType = ClientRangeBoundType.BoundExclusive }));

            var copy = CrystalParameterFieldHelper.DeserialiseClientParameters(CrystalParameterFieldHelper.SerialiseClientParameters(values));

            var value = Assert.Single(Assert.Single(copy.ClientParameters, p => p.ParameterName == "Period").ParameterValueList);
            Assert.Equal(("2026-01-01#:#2026-01-31", ClientRangeBoundType.BoundInclusive, ClientRangeBoundType.BoundExclusive), (value.ActualValue, value.LowerBoundType, value.UpperBoundType));
            Assert.Empty(CrystalParameterFieldHelper.SerialiseClientParameters(null));
            Assert.Empty(CrystalParameterFieldHelper.DeserialiseClientParameters(new byte[0]).ClientParameters);
        }

        [Fact]
        public void SetParameterValuesAppliesDiscreteRangeAndNoValue()
        {
            var report = LoadReport();
            var values = new ClientParameterValueList();
            values.ClientParameters.Add(ClientValue("Region", new ClientParameterIndividualValue { ActualValue = "North" }, new ClientParameterIndividualValue { ActualValue = "South" }));
            values.ClientParameters.Add(ClientValue("Period", new ClientParameterIndividualValue { ActualValue = "2026-01-01#:#2026-01-31", LowerBoundType = ClientRangeBoundType.BoundInclusive, UpperBoundType = ClientRangeBoundType.BoundExclusive }));
            values.ClientParameters.Add(ClientValue("Pm-Region"));

            Assert.Equal(string.Empty, CrystalParameterFieldHelper.SetParameterValues(report, null, values));

            var fields = report.ParameterFields;
            Assert.Equal(new object[] { "North", "South" }, fields.Find(f => f.Name == "Region").CurrentValues.Cast<ParameterDiscreteValue>().Select(v => v.Value));
            var range = (ParameterRangeValue)Assert.Single(fields.Find(f => f.Name == "Period").CurrentValues);
            Assert.Equal((new DateTime(2026, 1, 1), new DateTime(2026, 1, 31)), ((DateTime)range.StartValue, (DateTime)range.EndValue));
            Assert.Equal((RangeBoundType.BoundInclusive, RangeBoundType.BoundExclusive), (range.LowerBoundType, range.UpperBoundType));
            Assert.True(fields.Find(f => f.Name == "Pm-Region").CurrentValues.IsNoValue);
            Assert.False(fields.Find(f => f.Name == "Region").CurrentValues.IsNoValue);
        }

        [Fact]
        public void SetParameterValuesReturnsTheErrorOfAValueThatDoesNotParse()
        {
            var values = new ClientParameterValueList();
            values.ClientParameters.Add(ClientValue("Period", new ClientParameterIndividualValue { ActualValue = "not a date" }));

            var error = CrystalParameterFieldHelper.SetParameterValues(LoadReport(), null, values);

            Assert.Contains("not a date", error);
        }

        [Fact]
        public void GetUserInterfaceFieldsGivesTheFieldsInUse()
        {
            var fields = CrystalParameterFieldHelper.GetUserInterfaceFields(WriteReport(), null, "ras.local");

            Assert.Equal(new[] { "Region", "Period", "Pm-Region" }, fields.Select(f => f.ParameterName));
            Assert.Equal((DefaultValueSortMethod.BasedOnDescription, DefaultValueSortOrder.AlphabeticalDescending), (fields[0].DefaultValueSortMethod, fields[0].DefaultValueSortOrder));
            Assert.Null(CrystalParameterFieldHelper.GetUserInterfaceFields(string.Empty, null, null));
        }

        [Fact]
        public void GetReportClientContainerCarriesSavedAndDefaultLookupSettings()
        {
            var saved = SavedQueryInfo(new ParameterQueryInfo { ParameterName = "Region", TableName = "Regions", ColumnKeyName = "Code", RecordLimit = 5, HierarchicalLinkColumnNameList = new List<string> { "Country" } });

            var container = CrystalParameterFieldHelper.GetReportClientContainer(WriteReport(), saved, "Sales", "dbo", null);

            Assert.True(container.QueryInfoIsSet);
            var region = container.ClientParameterFields[0].QueryInfo;
            Assert.Equal(("Regions", "Code", 5, "Country", DefaultValueSortOrder.AlphabeticalDescending), (region.TableName, region.ColumnKeyName, region.RecordLimit, region.HierarchicalLinkColumnNameListString, region.DefaultValueSortOrder));
            var period = container.ClientParameterFields[1].QueryInfo;
            Assert.Equal(("Period", "Sales", "dbo", 1000, (string)null), (period.ParameterName, period.DatabaseName, period.SchemaName, period.RecordLimit, period.TableName));
            Assert.False(CrystalParameterFieldHelper.GetReportClientContainer(WriteReport(), null, "Sales", "dbo", null).QueryInfoIsSet);
        }

        [Fact]
        public void PopulateParameterListKeepsTheParametersInUse()
        {
            var list = new List<ParameterField> { new ParameterField() };

            CrystalParameterFieldHelper.PopulateParameterList(LoadReport(), list);

            Assert.Equal(new[] { "Region", "Period", "Pm-Region" }, list.Select(f => f.Name));
        }

        [Fact]
        public void GetSubReportLinkNamesGivesTheLinkedParameterNames()
        {
            Assert.Equal(new[] { "Pm-Region" }, CrystalParameterFieldHelper.GetSubReportLinkNames(LoadReport()));
            Assert.Empty(CrystalParameterFieldHelper.GetSubReportLinkNames(null));
        }

        [Fact]
        public void QueryInfoRoundTripsThroughPlainXml()
        {
            var queryInfo = new ParameterQueryInfo { ParameterName = "Region", TableName = "Regions", ColumnKeyName = "Code", DefaultValueSortMethod = DefaultValueSortMethod.BasedOnDescription, HierarchicalLinkColumnNameList = new List<string> { "Country", string.Empty, "State" } };

            var xml = CrystalParameterFieldHelper.SerialiseCrystalParametersQueryInfo(new List<ParameterQueryInfo> { queryInfo });
            var copy = Assert.Single(CrystalParameterFieldHelper.DeserialiseCrystalParametersQueryInfo(SavedQueryInfo(queryInfo)));

            Assert.StartsWith("<ArrayOfParameterQueryInfo>", xml);
            Assert.Equal(("Region", "Regions", "Code", DefaultValueSortMethod.BasedOnDescription), (copy.ParameterName, copy.TableName, copy.ColumnKeyName, copy.DefaultValueSortMethod));
            Assert.Equal(queryInfo.HierarchicalLinkColumnNameList, copy.HierarchicalLinkColumnNameList);
            Assert.Equal(string.Empty, CrystalParameterFieldHelper.SerialiseCrystalParametersQueryInfo(null));
        }

        [Fact]
        public void CreateParameterQueryInfoDefaultsAddsOnlyMissingSettings()
        {
            var existing = new ParameterQueryInfo { ParameterName = "Region", TableName = "Regions" };
            var list = new List<ParameterQueryInfo> { existing };

            CrystalParameterFieldHelper.CreateParameterQueryInfoDefaults(LoadReport().ParameterFields, list, "dbo", "Sales");

            Assert.Same(existing, list[0]);
            Assert.Equal(new[] { "Region", "Period", "Unused", "Pm-Region" }, list.Select(q => q.ParameterName));
            Assert.All(list.Skip(1), q => Assert.Equal(("dbo", "Sales", 1000), (q.SchemaName, q.DatabaseName, q.RecordLimit)));
        }

        [Fact]
        public void QueryInfoIsSetOnlyWhenEveryDynamicParameterHasKeyAndTable()
        {
            var withoutTable = new BelmevelUserInterfaceParameterFields(LoadReport(), SavedQueryInfo(new ParameterQueryInfo { ParameterName = "Region", ColumnKeyName = "Code" }), "dbo", "Sales");
            var withBoth = new BelmevelUserInterfaceParameterFields(LoadReport(), SavedQueryInfo(new ParameterQueryInfo { ParameterName = "Region", ColumnKeyName = "Code", TableName = "Regions" }), "dbo", "Sales");

            Assert.False(CrystalParameterFieldHelper.QueryInfoIsSetForDynamicParmeters(withoutTable));
            Assert.True(CrystalParameterFieldHelper.QueryInfoIsSetForDynamicParmeters(withBoth));
        }

        [Fact]
        public void CrystalParametersRoundTripThroughXmlBytes()
        {
            var copy = CrystalParameterFieldHelper.DeserialiseCrystalParameters(CrystalParameterFieldHelper.SerialiseCrystalParameters(LoadReport()));

            Assert.Equal(new[] { "Region", "Period", "Unused", "Pm-Region" }, copy.Select(f => f.Name));
            Assert.Equal(new[] { ParameterValueKind.StringParameter, ParameterValueKind.DateParameter, ParameterValueKind.NumberParameter, ParameterValueKind.StringParameter }, copy.Select(f => f.ParameterValueType));
            Assert.Equal(ParameterFieldUsage2.NotInUse, copy[2].ParameterFieldUsage2);
            Assert.Empty(CrystalParameterFieldHelper.DeserialiseCrystalParameters(CrystalParameterFieldHelper.SerialiseCrystalParameters(null)));
        }

        /// <summary>
        /// The cases are: key only with no limit or sort, a limit with an ascending description
        /// sort, a separate description table whose ']' is escaped with a descending sort, and a
        /// missing key giving an empty string. Every case asks to sort by description.
        /// </summary>
        [Theory]
        [InlineData("Regions", "Code", "", "", 0, DefaultValueSortOrder.NoSort, "SELECT k.[Code] FROM [Sales].[dbo].[Regions] k")]
        [InlineData("Regions", "Code", "Name", "", 10, DefaultValueSortOrder.AlphabeticalAscending, "SELECT TOP (10) k.[Code], k.[Name] FROM [Sales].[dbo].[Regions] k ORDER BY k.[Name] ASC")]
        [InlineData("Regions", "Code", "Name", "Region]Names", 0, DefaultValueSortOrder.NumericDescending, "SELECT k.[Code], d.[Name] FROM [Sales].[dbo].[Regions] k LEFT JOIN [Sales].[dbo].[Region]]Names] d ON k.[Code] = d.[Code] ORDER BY d.[Name] DESC")]
        [InlineData("Regions", "", "Name", "", 10, DefaultValueSortOrder.NoSort, "")]
        public void SetSqlTextShapesTheLookupQuery(string table, string key, string description, string descriptionTable, int limit, DefaultValueSortOrder order, string expected)
        {
            var queryInfo = new ParameterQueryInfo { DatabaseName = "Sales", SchemaName = "dbo", TableName = table, ColumnKeyName = key, ColumnDescriptionName = description, TableNameDescription = descriptionTable, RecordLimit = limit, DefaultValueSortMethod = DefaultValueSortMethod.BasedOnDescription, DefaultValueSortOrder = order };

            Assert.Equal(expected, queryInfo.SetSqlText());
        }

        [Fact]
        public void SetSqlTextOrdersByHierarchyFirstAndMarksBlankNames()
        {
            var queryInfo = new ParameterQueryInfo { TableName = "Regions", ColumnKeyName = "Code", HierarchicalLinkColumnNameListString = "Country;;State", DefaultValueSortOrder = DefaultValueSortOrder.NumericAscending };

            Assert.Equal("SELECT k.[Code] FROM [Regions] k ORDER BY k.[Country], ##hiarcs{AAB888D2-1CE6-4840-990A-4EFB8DA75029}##, k.[State], k.[Code] ASC", queryInfo.SetSqlText());
        }
    }
}
