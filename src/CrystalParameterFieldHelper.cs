/*
 * Bridges between Crystal Reports parameter fields and the client-side parameter model. It
 * serialises client values, Crystal fields and per-parameter query info to and from XML. It
 * applies client values back onto a ReportDocument. It builds client parameter containers with
 * query info attached. Values and query info are matched to Crystal parameters only by exact
 * parameter name. Range values travel as one string split on "#:#", and each value string is
 * converted by the field's ParameterValueKind. Failures in SetParameterValues come back as a
 * message string, while most other methods let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using WelreRia.GuiGenerator.Classes;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;
using WelreRiaClient.Classes;

namespace WelreRia.GuiGenerator
{
    public static class CrystalParameterFieldHelper
    {
        /// <summary>
        /// Produces the XML bytes that DeserialiseClientParameters reads back. A null list gives an
        /// empty array rather than a serialised empty list.
        /// </summary>
        public static byte[] SerialiseClientParameters(ClientParameterValueList clientParameters)
        {
            if (clientParameters == null)
                return new byte[0];

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ClientParameterValueList));
            using (MemoryStream ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, clientParameters);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A null or empty array returns a new empty list, so callers get a usable object for the
        /// empty array that SerialiseClientParameters produces from null.
        /// </summary>
        public static ClientParameterValueList DeserialiseClientParameters(byte[] data)
        {
            if (data == null || data.Length < 1)
                return new ClientParameterValueList();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ClientParameterValueList));
            using (var stream = new MemoryStream())
            {
                // The bytes are copied into a fresh stream, which is then rewound so the
                // serializer reads from the first byte.
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                return xmlSerializer.Deserialize(stream) as ClientParameterValueList;
            }
        }

        /// <summary>
        /// An empty return string means success, or nothing was done because the report or list was
        /// null. Otherwise it holds the message of the first exception raised, preferring the inner
        /// exception's message. Values applied before a failure stay applied.
        /// </summary>
        public static string SetParameterValues(ReportDocument reportDocument, XmlNode xmlNode, ClientParameterValueList clientParameterList)
        {
            string errorMessage = string.Empty;
            if (reportDocument == null || clientParameterList == null)
                return errorMessage;

            try
            {
                // The report is taken from the wrapper's ReportDoc property and not from the
                // argument, so any set-up the wrapper does on the document applies before values
                // are set.
                var parameterClass = new BelmevelUserInterfaceParameterFields(reportDocument, xmlNode, string.Empty, string.Empty);
                var report = parameterClass.ReportDoc;

                foreach (ParameterField parameterField in report.ParameterFields)
                {
                    // A Crystal parameter with no client value of the same name gets a null here.
                    // SetParameterField then leaves it untouched.
                    var clientParameterValue = clientParameterList.ClientParameters.Find(f => f.ParameterName == parameterField.Name);
                    SetParameterField(report, parameterField, clientParameterValue);
                }

                return errorMessage;
            }
            catch (Exception ex)
            {
                errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return errorMessage;
            }
        }

        /// <summary>
        /// Returns null for a missing report name. Otherwise it returns the wrapper's client
        /// fields, without the query info that GetReportClientContainer attaches.
        /// </summary>
        public static List<ClientParameterField> GetUserInterfaceFields(string fullReportName, XmlNode xmlNode, string reportAppServer)
        {
            if (string.IsNullOrEmpty(fullReportName))
                return null;

            var parameterClass = new BelmevelUserInterfaceParameterFields(fullReportName, xmlNode, reportAppServer, string.Empty, string.Empty);

            return parameterClass.GetClientParameterFields();
        }

        /// <summary>
        /// The completeness flag is computed before the client fields are built. Every client field
        /// then gets its own ParameterQueryInfo copy: a stored entry matched by name, or a default
        /// entry built from databaseName and schemaName.
        /// </summary>
        public static ClientParameterContainer GetReportClientContainer(string fullReportName, XmlNode xmlNode, 
            string databaseName, string schemaName, string reportAppServer)
        {
            if (string.IsNullOrEmpty(fullReportName))
                return null;

            var parameterClass = new BelmevelUserInterfaceParameterFields(fullReportName, xmlNode, reportAppServer, schemaName, databaseName);
            bool queryInfoIsSet = QueryInfoIsSetForDynamicParmeters(parameterClass);
            var clientInterfaceFields = parameterClass.GetClientParameterFields();
            SetClientParameterQueryInfo(clientInterfaceFields, parameterClass.ParameterQueryInfoList, databaseName, schemaName);

            return new ClientParameterContainer(queryInfoIsSet, clientInterfaceFields);
        }

        /// <summary>
        /// Clears the given list and refills it with only the report's in-use parameter fields, in
        /// report order. A null report, or a report with null ParameterFields, leaves the list
        /// unchanged.
        /// </summary>
        public static void PopulateParameterList(ReportDocument reportDocument, List<ParameterField> parameterList)
        {
            if (reportDocument == null || reportDocument.ParameterFields == null)
                return;

            if (parameterList == null)
                parameterList = new List<ParameterField>();

            parameterList.Clear();

            // The loop indexes the collection directly. For a report whose first and third
            // parameters are in use, the list ends up holding those two fields in that order.
            for (int i = 0; i < reportDocument.ParameterFields.Count; i++)
            {
                if (CrystalParameterFieldIsInUse(reportDocument.ParameterFields[i]))
                    parameterList.Add(reportDocument.ParameterFields[i]);
            }
        }

        /// <summary>
        /// Collects, for every subreport link, the main-report parameter name the link refers to.
        /// It returns an empty list whenever the report, its client document, the subreport
        /// controller or the name list is missing. A parameter linked from several subreports
        /// appears once per link.
        /// </summary>
        public static List<string> GetSubReportLinkNames(ReportDocument reportDocument)
        {
            List<string> subLinkNames = new List<string>();
            if (reportDocument == null || reportDocument.ParameterFields == null || reportDocument.Subreports == null)
                return subLinkNames;

            if (reportDocument.ReportClientDocument == null)
                return subLinkNames;

            SubreportController subReportController = reportDocument.ReportClientDocument.SubreportController;
            if (subReportController == null)
                return subLinkNames;

            CrystalDecisions.ReportAppServer.DataDefModel.Strings subReportNames = subReportController.GetSubreportNames();
            if (subReportNames == null)
                return subLinkNames;

            //for each subreport, need to add name of all its link names
            foreach (object subReportName in subReportNames)
            {
                CrystalDecisions.ReportAppServer.ReportDefModel.SubreportLinks subReportLinks = subReportController.GetSubreportLinks(subReportName.ToString());
                if (subReportLinks != null)
                {
                    for (int j = 0; j < subReportLinks.Count; j++)
                    {
                        string subReportLinkName = subReportLinks[j].LinkedParameterName;
                        string mainReportParameterName;
                        // Links whose name is too short to strip are skipped.
                        if(GetMainReportParameterNameForSubReportLink(subReportLinkName, out mainReportParameterName))
                            subLinkNames.Add(mainReportParameterName);
                    }
                }
            }

            return subLinkNames;
        }

        /// <summary>
        /// The node's whole OuterXml, including its own element, is fed to the serializer, so the
        /// node itself must be the list's root element.
        /// </summary>
        public static List<ParameterQueryInfo> DeserialiseCrystalParametersQueryInfo(XmlNode xmlNode)
        {
            if (xmlNode == null)
                return new List<ParameterQueryInfo>();

            string xmlString = xmlNode.OuterXml;
            
            if (string.IsNullOrEmpty(xmlString))
                return new List<ParameterQueryInfo>();

            var serializer = new XmlSerializer(typeof(List<ParameterQueryInfo>));
            using (TextReader reader = new StringReader(xmlString))
            {
                //and deserialize it
                return serializer.Deserialize(reader) as List<ParameterQueryInfo>;
            }
        }

        /// <summary>
        /// A null list gives an empty string. Otherwise the XML is read back from the stream and
        /// passed through ToStandardXml to drop the root attributes.
        /// </summary>
        public static string SerialiseCrystalParametersQueryInfo(List<ParameterQueryInfo> queryInfoList)
        {
            if (queryInfoList == null)
                return string.Empty;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ParameterQueryInfo>));
            using (MemoryStream ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, queryInfoList);
                return ToStandardXml(FromMemoryStreamToString(ms));
            }
        }

        /// <summary>
        /// Adds a default entry for each Crystal parameter whose name has no entry in
        /// parameterQueryInfoList. Each new entry has the given schema and database and a
        /// RecordLimit of 1000. Existing entries are left as they are, and calling it twice adds
        /// nothing new.
        /// </summary>
        public static void CreateParameterQueryInfoDefaults(List<ParameterField> crystalParameterList, 
            List<ParameterQueryInfo> parameterQueryInfoList, string schemaName, string databaseName)
        {
            if (crystalParameterList == null)
                return;

            if (parameterQueryInfoList == null)
                parameterQueryInfoList = new List<ParameterQueryInfo>();

            //if there's no query info set, then set it up
            foreach (var parameterField in crystalParameterList)
            {
                var parameterQueryInfo = GetParameterQueryInfoByParameter(parameterField, parameterQueryInfoList);
                if (parameterQueryInfo == null)
                {
                    parameterQueryInfoList.Add(new ParameterQueryInfo
                    {
                        ParameterName = parameterField.Name,
                        SchemaName = schemaName,
                        DatabaseName = databaseName,
                        RecordLimit = 1000
                    });
                }
            }
        }

        /// <summary>
        /// Returns true when no dynamic parameter lacks usable query info, which includes the case
        /// of no dynamic parameters at all. It returns false for a missing wrapper or parameter
        /// list. It also returns false as soon as one dynamic parameter has no entry, or an entry
        /// without both ColumnKeyName and TableName.
        /// </summary>
        public static bool QueryInfoIsSetForDynamicParmeters(BelmevelUserInterfaceParameterFields parameterClass)
        {
            if (parameterClass == null || parameterClass.CrystalParameterList == null)
                return false;

            //iterate round all crystal parameter fields, to determine if any are dynamic
            foreach (ParameterField parameterField in parameterClass.CrystalParameterList)
            {
                if (IsDynamicParameter(parameterField))
                {
                    //check that the param query info is correctly set
                    if(parameterClass.ParameterQueryInfoList == null)
                        return false;

                    //check query info, to see if it needs to be edited
                    var parameterQueryInfo = GetParameterQueryInfoByParameter(parameterField, parameterClass.ParameterQueryInfoList);
                    if (!ParameterQueryInfoIsSet(parameterQueryInfo))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serialises every parameter field, including fields that are not in use, unlike
        /// PopulateParameterList.
        /// </summary>
        public static byte[] SerialiseCrystalParameters(ReportDocument report)
        {
            if (report == null || report.ParameterFields == null)
                return new byte[0];

            List<ParameterField> serialisedParameterList = new List<ParameterField>();
            for (int i = 0; i < report.ParameterFields.Count; i++)
            {
                serialisedParameterList.Add(report.ParameterFields[i]);
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ParameterField>));
            using (MemoryStream ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, serialisedParameterList);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A null or zero-length array gives a new empty list, which matches the empty array
        /// SerialiseCrystalParameters returns for a null report.
        /// </summary>
        public static List<ParameterField> DeserialiseCrystalParameters(byte[] data)
        {
            if (data == null || data.Length == 0)
                return new List<ParameterField>();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ParameterField>));	
            using (var stream = new MemoryStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                return xmlSerializer.Deserialize(stream) as List<ParameterField>;
            }
        }

        //private methods
        private static bool CrystalParameterFieldIsInUse(ParameterField parameterField)
        {
            // A null field counts as not in use, as does any field whose ParameterFieldUsage2
            // equals NotInUse.
            if (parameterField == null || parameterField.ParameterFieldUsage2 == ParameterFieldUsage2.NotInUse)
                return false;

            return true;
        }

        //return the main report parameter linked to by the subreport param link //remove the first two and last charaters {?} from the subreport parameter link name
        private static bool GetMainReportParameterNameForSubReportLink(string linkParameterName, out string mainReportParameterName)
        {
            mainReportParameterName = string.Empty;
            if (string.IsNullOrEmpty(linkParameterName))
                return false;

            if (linkParameterName.Length > 1)
            {
                mainReportParameterName = linkParameterName.Remove(0, 2);
                if (mainReportParameterName.Length > 0)
                {
                    mainReportParameterName = mainReportParameterName.Remove(mainReportParameterName.Length - 1, 1);
                    return true;
                }
            }

            return false;
        }

        //called by SerialiseCrystalParametersQueryInfo
        //changes things like this:
        //<ArrayOfParameterQueryInfo xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
        //to this:
        //<ArrayOfParameterQueryInfo>
	    private static string ToStandardXml(string xml)
        {
            // Null or empty input is returned unchanged. If parsing fails, the catch also returns
            // the input unchanged, so serialisation never fails because of this step.
            if (string.IsNullOrEmpty(xml))
                return xml;

            try
            {
                var xdoc = System.Xml.Linq.XDocument.Parse(xml);
                //remove all attributes of the root element
                var root = xdoc.Root;
                if (root != null)
                    root.RemoveAttributes();
                //and return the modified xml
                return xdoc.ToString();
            }
            catch { return xml; }
        }

        //called by SerialiseCrystalParametersQueryInfo
        private static string FromMemoryStreamToString(MemoryStream ms)
        {
            // The stream is rewound because XmlSerializer leaves the position at the end. Without
            // this, ReadToEnd would return an empty string.
            if (ms == null)
                return string.Empty;

            ms.Position = 0;
            using (var sr = new StreamReader(ms))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Matches each client field to a stored entry by ParameterName and replaces its QueryInfo.
        /// Fields with no match get defaults.
        /// </summary>
        private static void SetClientParameterQueryInfo(List<ClientParameterField> clientFields, List<ParameterQueryInfo> parameterQueryInfoList,
            string databaseName, string schemaName)
        {
            if (clientFields == null)
                return;

            foreach (var clientParameterField in clientFields)
            {
                var parameterQueryInfo = GetParameterQueryInfoByClientParameter(clientParameterField, parameterQueryInfoList);
                SetClientParameterFieldQueryInfo(clientParameterField, parameterQueryInfo, databaseName, schemaName);
            }
        }

        /// <summary>
        /// Always assigns a new ParameterQueryInfo, so the client field never holds the stored
        /// list's instance. The sort method and order always come from the client field, not from
        /// the stored entry.
        /// </summary>
        private static void SetClientParameterFieldQueryInfo(ClientParameterField clientParameterField, 
            ParameterQueryInfo parameterQueryInfo, string databaseName, string schemaName)
        {
            if (clientParameterField == null)
                return;

            //add query info, for this parameter, if there is none
            if (parameterQueryInfo == null)
            {
                // Defaults: null database or schema names become empty strings, all table and
                // column names are empty, and RecordLimit is 1000.
                clientParameterField.QueryInfo = new ParameterQueryInfo
                {
                    DatabaseName = string.IsNullOrEmpty(databaseName) ? string.Empty : databaseName,
                    SchemaName = string.IsNullOrEmpty(schemaName) ? string.Empty : schemaName,
                    ColumnDescriptionName = string.Empty,
                    ColumnKeyName = string.Empty,
                    DescriptionLinkColumnName = string.Empty,
                    TableNameDescription = string.Empty,
                    ParameterName = clientParameterField.ParameterName,
                    DefaultValueSortMethod = clientParameterField.DefaultValueSortMethod,
                    DefaultValueSortOrder = clientParameterField.DefaultValueSortOrder,
                    RecordLimit = 1000,
                    TableName = string.Empty
                };
            }
            else
            {
                clientParameterField.QueryInfo = new ParameterQueryInfo
                {
                    DatabaseName = parameterQueryInfo.DatabaseName,
                    SchemaName = parameterQueryInfo.SchemaName,
                    ColumnDescriptionName = parameterQueryInfo.ColumnDescriptionName,
                    ColumnKeyName = parameterQueryInfo.ColumnKeyName,
                    DescriptionLinkColumnName = parameterQueryInfo.DescriptionLinkColumnName,
                    TableNameDescription = parameterQueryInfo.TableNameDescription,
                    ParameterName = parameterQueryInfo.ParameterName,
                    DefaultValueSortMethod = clientParameterField.DefaultValueSortMethod,
                    DefaultValueSortOrder = clientParameterField.DefaultValueSortOrder,
                    RecordLimit = parameterQueryInfo.RecordLimit,
                    TableName = parameterQueryInfo.TableName,
                    HierarchicalLinkColumnNameList = parameterQueryInfo.HierarchicalLinkColumnNameList,
                    HierarchicalLinkColumnNameListString = parameterQueryInfo.HierarchicalLinkColumnNameListString
                };
            }
        }

        /// <summary>
        /// Returns the first entry whose ParameterName equals the Crystal field's Name, using
        /// exact, case-sensitive matching. It returns null when there is no match or an argument is
        /// null.
        /// </summary>
        private static ParameterQueryInfo GetParameterQueryInfoByParameter(ParameterField parameterField,
            List<ParameterQueryInfo> parameterQueryInfoList)
        {
            if (parameterField == null || parameterQueryInfoList == null)
                return null;

            return parameterQueryInfoList.Find(f => f.ParameterName == parameterField.Name);
        }

        /// <summary>
        /// Same lookup as GetParameterQueryInfoByParameter, but keyed by the client field's
        /// ParameterName.
        /// </summary>
        private static ParameterQueryInfo GetParameterQueryInfoByClientParameter(ClientParameterField clientParameterField, 
            List<ParameterQueryInfo> parameterQueryInfoList)
        {
            if (clientParameterField == null || parameterQueryInfoList == null)
                return null;

            return parameterQueryInfoList.Find(f => f.ParameterName == clientParameterField.ParameterName);
        }

        /// <summary>
        /// Query info counts as set only when both the key column and the table name are non-empty.
        /// The description columns are not required.
        /// </summary>
        private static bool ParameterQueryInfoIsSet(ParameterQueryInfo parameterQueryInfo)
        {
            return parameterQueryInfo != null && !string.IsNullOrEmpty(parameterQueryInfo.ColumnKeyName) &&
                   !string.IsNullOrEmpty(parameterQueryInfo.TableName);
        }

        /// <summary>
        /// A parameter is dynamic only if its Attributes contain an "IsDCP" entry that casts to
        /// true. A missing key, or a value that is not a bool, gives false.
        /// </summary>
        private static bool IsDynamicParameter(ParameterField parameterField)
        {
            if (parameterField == null || parameterField.Attributes == null) return false;
            bool isDcp;
            if (parameterField.Attributes.ContainsKey("IsDCP"))
            {
                try { isDcp = (bool)parameterField.Attributes["IsDCP"]; }
                catch { isDcp = false; }
            }
            else return false;
            return isDcp;
        }

        /// <summary>
        /// Builds a ParameterValues collection from the client's value strings and sets it on the
        /// report under the field's name. A value containing "#:#" becomes a range, and any other
        /// value becomes a discrete value. Parse errors are not caught here, so they surface
        /// through SetParameterValues' message.
        /// </summary>
        private static void SetParameterField(ReportDocument report, ParameterField parameterField, ClientParameterValue clientParameterValue)
        {
            if (parameterField == null || clientParameterValue == null)
                return;

            ParameterValues pvList = new ParameterValues();
            foreach (ClientParameterIndividualValue aValue in clientParameterValue.ParameterValueList)
            {
                //actualValue
                if (aValue.ActualValue.Contains("#:#"))
                {
                    string startValue;
                    string endValue;
                    GetRangeValuesFromString(aValue.ActualValue, out startValue, out endValue);

                    ParameterRangeValue rangeVal = GetActualRangeValue(parameterField, startValue, endValue);
                    // The bound types come from the client value, converted with ToRangeBoundType,
                    // and overwrite whatever GetActualRangeValue left on the range.
                    rangeVal.LowerBoundType = aValue.LowerBoundType.ToRangeBoundType();
                    rangeVal.UpperBoundType = aValue.UpperBoundType.ToRangeBoundType();

                    pvList.Add(rangeVal);
                }
                else
                {
                    ParameterDiscreteValue discreteVal = GetActualDiscreteValue(parameterField, aValue.ActualValue);
                    
                    pvList.Add(discreteVal);
                }
            }

            //if there are no values, then we set the parameter to not be prompted
            if (clientParameterValue.ParameterValueList.Count == 0)
                pvList.IsNoValue = true;

            // This also runs when the list is empty, so a parameter with no client values is
            // explicitly set to no value rather than left with its earlier value.
            report.SetParameterValue(parameterField.Name, pvList);
        }

        /// <summary>
        /// Splits on the first "#:#". Example: "1#:#10" gives pos 1, start "1", length 6 - 1 - 3 =
        /// 2, and end "10". "5#:#" gives start "5" and an empty end. Input with no delimiter leaves
        /// both empty.
        /// </summary>
        private static void GetRangeValuesFromString(string aValue, out string startValue, out string endValue)
        {
            startValue = string.Empty;
            endValue = string.Empty;

            if (string.IsNullOrEmpty(aValue))
                return;

            int pos = aValue.IndexOf("#:#", StringComparison.Ordinal);
            if (pos >= 0)
            {
                startValue = aValue.Substring(0, pos);
                int length = aValue.Length - pos - 3;
                
                if (length > 0)
                    endValue = aValue.Substring(pos + 3, length);
            }
        }

        /// <summary>
        /// Dates and date-times are parsed with DateTime.Parse under the current culture. Strings,
        /// numbers and currency are passed through as text. Times become "HH:mm:ss" text. Boolean
        /// and any other kind fall to the default case and throw, so a boolean range cannot be set.
        /// </summary>
        private static ParameterRangeValue GetActualRangeValue(ParameterField parameterField, string startValue, string endValue)
        {
            switch (parameterField.ParameterValueType)
            {
                case ParameterValueKind.DateParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = DateTime.Parse(startValue),
                        EndValue = DateTime.Parse(endValue)
                    };

                case ParameterValueKind.StringParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = startValue,
                        EndValue = endValue
                    };

                case ParameterValueKind.NumberParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = startValue,
                        EndValue = endValue
                    };

                case ParameterValueKind.CurrencyParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = startValue,
                        EndValue = endValue
                    };

                case ParameterValueKind.DateTimeParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = DateTime.Parse(startValue),
                        EndValue = DateTime.Parse(endValue)
                    };

                case ParameterValueKind.TimeParameter:
                    return new ParameterRangeValue
                    {
                        StartValue = GetTimeByFormat(DateTime.Parse(startValue).TimeOfDay),
                        EndValue = GetTimeByFormat(DateTime.Parse(endValue).TimeOfDay)
                    };

                default:
                    throw new Exception("GetActualRangeValue default case invoked unexpectedly - ParameterValueKind to be catered for?");
            }
        }

        /// <summary>
        /// Same conversions as GetActualRangeValue for a single value, with the addition of
        /// Boolean, which goes through bool.Parse and so accepts only "true" or "false" in any
        /// letter case.
        /// </summary>
        private static ParameterDiscreteValue GetActualDiscreteValue(ParameterField parameterField, string startValue)
        {
            switch (parameterField.ParameterValueType)
            {
                case ParameterValueKind.DateParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = DateTime.Parse(startValue)
                    };

                case ParameterValueKind.StringParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = startValue
                    };

                case ParameterValueKind.NumberParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = startValue
                    };

                case ParameterValueKind.CurrencyParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = startValue
                    };

                case ParameterValueKind.DateTimeParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = DateTime.Parse(startValue)
                    };

                case ParameterValueKind.TimeParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = GetTimeByFormat(DateTime.Parse(startValue).TimeOfDay)
                    };

                case ParameterValueKind.BooleanParameter:
                    return new ParameterDiscreteValue
                    {
                        Value = bool.Parse(startValue)
                    };

                default:
                    throw new Exception("GetActualDiscreteValue default case invoked unexpectedly - ParameterValueKind to be catered for?");
            }
        }

        /// <summary>
        /// Formats hours, minutes and seconds as two-digit fields. A TimeSpan of 7h 4m 9s becomes
        /// "07:04:09". Days are not included.
        /// </summary>
        private static string GetTimeByFormat(TimeSpan time)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        }
    }
}
