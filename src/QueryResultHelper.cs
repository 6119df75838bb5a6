/*
 * Runs the SQL built from a client parameter's query info and turns each returned row into a key
 * and description pair. It does not throw: every failure goes into the result list's
 * ExceptionErrorMessage, and the list is returned. The first phase builds and checks the SQL text.
 * The second opens the connection and reads rows, converting each column by its database type name
 * into text.
 */
using System;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using WelreRiaClient.Classes;

namespace WelreRia.GuiGenerator
{
    public static class QueryResultHelper
    {
        /// <summary>
        /// A null connection string or parameter gives an empty list with no message. A null
        /// QueryInfo throws inside the first try, so it becomes an error message.
        /// </summary>
        public static ParameterQueryResultList GetParameterQueryResults(string connectionString, ClientParameterField clientParameter)
        {
            var queryResultList = new ParameterQueryResultList();
            string sql;

            try
            {
                if (string.IsNullOrEmpty(connectionString) || clientParameter == null)
                    return queryResultList;

                sql = clientParameter.QueryInfo.SetSqlText();
                if (string.IsNullOrEmpty(sql))
                    return queryResultList;

                //ensure that we don't have any of the predefined sql strings remaining
                if (sql.Contains("##hiarcs{AAB888D2-1CE6-4840-990A-4EFB8DA75029}##"))
                {
                    queryResultList.ExceptionErrorMessage = string.Format("{1}{0}{2}", Environment.NewLine,
                        "All Hierarchical Link Column Names must be specified.",
                        "Note that the Hierarchical Link Column Names must be delimited by a ';' character.");
                    return queryResultList;
                }
            }
            catch (Exception ex)
            {
                queryResultList.ExceptionErrorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return queryResultList;
            }

            SqlConnection conn = null;
            SqlCommand command = null;
            SqlDataReader commandResult = null;

            try
            {
                conn = new SqlConnection(connectionString);
                conn.Open();

                command = new SqlCommand(sql) { Connection = conn };
                // The command is prepared before execution. Each row then goes through
                // GetSqlDataReaderLineValues, and rows without a usable key are skipped rather
                // than ending the read.
                command.Prepare();
                commandResult = command.ExecuteReader();

                while (commandResult.Read())
                {
                    string keyColumnValue;
                    string descriptionColumnValue;
                    if(GetSqlDataReaderLineValues(commandResult, out keyColumnValue, out descriptionColumnValue))
                    {
                        var parameterQueryResult = new ParameterQueryResult
                            {
                                KeyValue = keyColumnValue,
                                DescriptionValue = descriptionColumnValue
                            };
                        queryResultList.Add(parameterQueryResult);
                    }
                }

                return queryResultList;
            }
            catch (Exception ex)
            {
                queryResultList.ExceptionErrorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return queryResultList;
            }
            finally
            {
                // Cleanup runs on success and on error. Each object is released only if it was
                // created before any failure.
                if (conn != null)
                    conn.Close();

                if (command != null)
                    command.Dispose(); //dispose because command.IDisposable is implemented

                if (commandResult != null)
                    commandResult.Close();
            }
        }

        /// <summary>
        /// Column 0 is the key and column 1 the description. A row is rejected when it has no
        /// columns, when its key is DBNull, or when the key converts to an empty string. A
        /// one-column result gives rows with an empty description.
        /// </summary>
        private static bool GetSqlDataReaderLineValues(SqlDataReader commandResult, out string keyColumnValue, out string descriptionColumnValue)
        {
            keyColumnValue = string.Empty;
            descriptionColumnValue = string.Empty;

            if (commandResult == null || commandResult.FieldCount <= 0 || commandResult[0] is DBNull)
                return false;

            keyColumnValue = GetSqlReaderTypeValue(commandResult, 0);
            descriptionColumnValue = GetSqlReaderTypeValue(commandResult, 1);

            return !string.IsNullOrEmpty(keyColumnValue);
        }

        /// <summary>
        /// Returns an empty string whenever column 0 is DBNull, whatever columnIndex is asked for.
        /// It also returns empty for an index beyond the row's columns or a null cell.
        /// </summary>
        private static string GetSqlReaderTypeValue(SqlDataReader commandResult, int columnIndex)
        {
            if (commandResult == null || commandResult.FieldCount <= 0 || commandResult[0] is DBNull)
                return string.Empty;

            if (commandResult.FieldCount > columnIndex)
            {
                if (commandResult.IsDBNull(columnIndex))
                    return string.Empty;

                //examine data type of result column
                var columnTypeName = commandResult.GetDataTypeName(columnIndex).ToLower();
                switch (columnTypeName)
                {
                    case "time":
                        return commandResult.GetTimeSpan(columnIndex).ToString();

                    case "smalldatetime":
                    case "datetime":
                    case "datetime2":
                    case "date":
                        // Dates and numbers are formatted with the invariant culture, so the text
                        // does not depend on the server's regional settings.
                        return commandResult.GetDateTime(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "datetimeoffset":
                        return commandResult.GetDateTimeOffset(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "bit":
                    case "bool":
                    case "boolean":
                        return commandResult.GetBoolean(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "money":
                    case "smallmoney":
                    case "decimal":
                    case "numeric":
                        return commandResult.GetDecimal(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "double":
                    case "float":
                        return commandResult.GetDouble(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "real":
                        return commandResult.GetFloat(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "uniqueidentifier":
                    case "guid":
                        return commandResult.GetGuid(columnIndex).ToString();

                    case "smallint":
                    case "int16":
                        return commandResult.GetInt16(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "tinyint":
                        return commandResult.GetByte(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "int":
                    case "int32":
                        return commandResult.GetInt32(columnIndex).ToString(CultureInfo.InvariantCulture);

                    case "bigint":
                    case "int64":
                        return commandResult.GetInt64(columnIndex).ToString(CultureInfo.InvariantCulture);

                    default:
                        // Any type name not listed above is read with GetString. A type that
                        // cannot be read as a string throws here, and the caller's catch turns
                        // that into the error message.
                        return commandResult.GetString(columnIndex);
                }
            }

            return string.Empty;
        }
    }
}
