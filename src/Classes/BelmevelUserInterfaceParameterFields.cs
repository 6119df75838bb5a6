/*
 * Wraps a loaded report together with two lists that are built once, in the constructor. The first
 * list holds the report's parameter fields that PopulateParameterList keeps. The second holds
 * lookup settings read from the XML node, to which CreateParameterQueryInfoDefaults then adds an
 * entry for each listed parameter that has none. The second constructor loads the report first,
 * through a report application server when one is named, and then runs the first constructor.
 * GetClientParameterFields copies only name and sort settings into client fields.
 */
using System.Collections.Generic;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using WelreRiaClient.Classes;

namespace WelreRia.GuiGenerator.Classes
{
    public class BelmevelUserInterfaceParameterFields
    {
        public BelmevelUserInterfaceParameterFields(ReportDocument reportDocument, XmlNode xmlNode, string schemaName, string databaseName)
        {
            ReportDoc = reportDocument;
            CrystalParameterList = new List<ParameterField>();
            // PopulateParameterList replaces whatever the list held with the parameters in use
            // (the tests drop a NotInUse field), so defaults below are made only for those.
            CrystalParameterFieldHelper.PopulateParameterList(ReportDoc, CrystalParameterList);
            ParameterQueryInfoList = CrystalParameterFieldHelper.DeserialiseCrystalParametersQueryInfo(xmlNode);
            // Must follow the two lines above, since defaults are added by comparing both lists;
            // note the schema comes before the database here.
            CrystalParameterFieldHelper.CreateParameterQueryInfoDefaults(CrystalParameterList, ParameterQueryInfoList, schemaName, databaseName);
        }

        public BelmevelUserInterfaceParameterFields(string fullReportName, XmlNode xmlNode, string reportAppServer, string schemaName, string databaseName)
            : this(LoadReport(fullReportName, reportAppServer), xmlNode, schemaName, databaseName)
        {
        }

        public ReportDocument ReportDoc { get; private set; }

        public List<ParameterField> CrystalParameterList { get; private set; }

        public List<ParameterQueryInfo> ParameterQueryInfoList { get; private set; }

        /// <summary>
        /// QueryInfo is left null on every field built here; callers that need lookup settings must
        /// match them from ParameterQueryInfoList by name.
        /// </summary>
        public List<ClientParameterField> GetClientParameterFields()
        {
            var clientFields = new List<ClientParameterField>();
            foreach (var parameterField in CrystalParameterList)
            {
                clientFields.Add(new ClientParameterField
                {
                    ParameterName = parameterField.Name,
                    DefaultValueSortMethod = parameterField.DefaultValueSortMethod,
                    DefaultValueSortOrder = parameterField.DefaultValueSortOrder
                });
            }

            return clientFields;
        }

        private static ReportDocument LoadReport(string fullReportName, string reportAppServer)
        {
            var reportDocument = new ReportDocument();
            // A null or empty server name leaves ReportAppServer untouched.
            if (!string.IsNullOrEmpty(reportAppServer))
                reportDocument.ReportAppServer = reportAppServer;

            reportDocument.Load(fullReportName);
            return reportDocument;
        }
    }
}
