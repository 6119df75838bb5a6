// Stand-in for the Crystal Reports engine, which no package registry serves: only the members that the
// library calls. ReportDocument.Load reads the stand-in's own report-definition file (plain XML):
// <Report>
//   <ParameterField Name="Region" ParameterValueType="StringParameter" ParameterFieldUsage2="InUse"
//     DefaultValueSortMethod="BasedOnDescription" DefaultValueSortOrder="AlphabeticalAscending" IsDCP="true" />
//   <Subreport Name="Orders"><SubreportLink LinkedParameterName="{?Pm-Region}" /></Subreport>
// </Report>
// A missing attribute takes the enum's first value. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        /// <summary>
        /// This stub stores ReportAppServer but Load never reads it and always opens the local
        /// file, whereas the real engine opens the report through that server when it is set.
        /// </summary>
        public string ReportAppServer { get; set; }

        public ParameterFields ParameterFields { get; private set; }

        public List<string> Subreports { get; private set; }

        /// <summary>
        /// Here it holds only a subreport controller built from the definition file, while the real
        /// client document exposes far more of the report.
        /// </summary>
        public ISCDReportClientDocument ReportClientDocument { get; private set; }

        public void Load(string fileName)
        {
            var report = XDocument.Load(fileName).Root;
            ParameterFields = new ParameterFields();
            foreach (var element in report.Elements("ParameterField"))
            {
                var parameterField = new ParameterField
                {
                    Name = (string)element.Attribute("Name"),
                    ParameterValueType = ReadEnum<ParameterValueKind>(element, "ParameterValueType"),
                    ParameterFieldUsage2 = ReadEnum<ParameterFieldUsage2>(element, "ParameterFieldUsage2"),
                    DefaultValueSortMethod = ReadEnum<DefaultValueSortMethod>(element, "DefaultValueSortMethod"),
                    DefaultValueSortOrder = ReadEnum<DefaultValueSortOrder>(element, "DefaultValueSortOrder")
                };
                if (element.Attribute("IsDCP") != null)
                    parameterField.Attributes["IsDCP"] = (bool)element.Attribute("IsDCP");
                ParameterFields.Add(parameterField);
            }

            var controller = new SubreportController();
            foreach (var subreport in report.Elements("Subreport"))
            {
                var links = new SubreportLinks();
                links.AddRange(subreport.Elements("SubreportLink").Select(l => new SubreportLink { LinkedParameterName = (string)l.Attribute("LinkedParameterName") }));
                controller.Links[(string)subreport.Attribute("Name")] = links;
            }
            Subreports = controller.Links.Keys.ToList();
            ReportClientDocument = new ClientDocument { SubreportController = controller };
        }

        public void SetParameterValue(string name, ParameterValues values)
        {
            ParameterFields.Find(f => f.Name == name).CurrentValues = values;
        }

        private static T ReadEnum<T>(XElement element, string name) where T : struct
        {
            var attribute = element.Attribute(name);
            return attribute == null ? default(T) : Enum.Parse<T>(attribute.Value);
        }

        private class ClientDocument : ISCDReportClientDocument
        {
            public SubreportController SubreportController { get; set; }
        }
    }
}

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    public interface ISCDReportClientDocument
    {
        SubreportController SubreportController { get; }
    }
}

namespace CrystalDecisions.ReportAppServer.Controllers
{
    public class SubreportController
    {
        internal Dictionary<string, SubreportLinks> Links { get; } = new Dictionary<string, SubreportLinks>();

        public Strings GetSubreportNames()
        {
            var names = new Strings();
            names.AddRange(Links.Keys);
            return names;
        }

        public SubreportLinks GetSubreportLinks(string subreportName)
        {
            SubreportLinks links;
            return Links.TryGetValue(subreportName, out links) ? links : null;
        }
    }
}

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
    public class Strings : List<string>
    {
    }
}

namespace CrystalDecisions.ReportAppServer.ReportDefModel
{
    public class SubreportLinks : List<SubreportLink>
    {
    }

    public class SubreportLink
    {
        public string LinkedParameterName { get; set; }
    }
}

namespace CrystalDecisions.Shared
{
    public enum RangeBoundType { NoBound, BoundExclusive, BoundInclusive }

    public enum ParameterValueKind { NumberParameter, CurrencyParameter, BooleanParameter, DateParameter, StringParameter, DateTimeParameter, TimeParameter }

    public enum ParameterFieldUsage2 { InUse, NotInUse }

    public enum DefaultValueSortMethod { BasedOnValue, BasedOnDescription }

    public enum DefaultValueSortOrder { NoSort, AlphabeticalAscending, AlphabeticalDescending, NumericAscending, NumericDescending }

    public class ParameterField
    {
        public string Name { get; set; }

        public ParameterValueKind ParameterValueType { get; set; }

        public ParameterFieldUsage2 ParameterFieldUsage2 { get; set; }

        public DefaultValueSortMethod DefaultValueSortMethod { get; set; }

        public DefaultValueSortOrder DefaultValueSortOrder { get; set; }

        [XmlIgnore]
        public Hashtable Attributes { get; } = new Hashtable();

        [XmlIgnore]
        public ParameterValues CurrentValues { get; set; } = new ParameterValues();
    }

    public class ParameterFields : List<ParameterField>
    {
    }

    public abstract class ParameterValue
    {
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }

    public class ParameterRangeValue : ParameterValue
    {
        public object StartValue { get; set; }

        public object EndValue { get; set; }

        public RangeBoundType LowerBoundType { get; set; }

        public RangeBoundType UpperBoundType { get; set; }
    }

    public class ParameterValues : List<ParameterValue>
    {
        public bool IsNoValue { get; set; }
    }
}
