/*
 * Holds one parameter's lookup settings and builds from them the T-SQL query that lists that
 * parameter's selectable values. The settings are XML-serialised, and the hierarchy column list
 * travels only through its ';'-joined string form. SetSqlText reads the other properties to
 * assemble, in order, the select list, a FROM with an optional description join, and an ORDER BY.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CrystalDecisions.Shared;

namespace WelreRiaClient.Classes
{
    public class ParameterQueryInfo
    {
        public string ParameterName { get; set; }

        public string DatabaseName { get; set; }

        public string SchemaName { get; set; }

        public string TableName { get; set; }

        public string ColumnKeyName { get; set; }

        public string ColumnDescriptionName { get; set; }

        public string TableNameDescription { get; set; }

        public string DescriptionLinkColumnName { get; set; }

        /// <summary>
        /// Zero or less writes no TOP clause; the helper gives 1000 to parameters that have no
        /// saved settings.
        /// </summary>
        public int RecordLimit { get; set; }

        public DefaultValueSortMethod DefaultValueSortMethod { get; set; }

        public DefaultValueSortOrder DefaultValueSortOrder { get; set; }

        [XmlIgnore]
        public List<string> HierarchicalLinkColumnNameList { get; set; } = new List<string>();

        //the ';' delimited form of HierarchicalLinkColumnNameList, the one that is serialised
        public string HierarchicalLinkColumnNameListString
        {
            get { return HierarchicalLinkColumnNameList == null ? string.Empty : string.Join(";", HierarchicalLinkColumnNameList); }
            // Empty entries survive the split: "Country;;State" gives three names with an empty
            // middle one, which SetSqlText turns into a marker; null or empty text gives an empty
            // list.
            set { HierarchicalLinkColumnNameList = string.IsNullOrEmpty(value) ? new List<string>() : new List<string>(value.Split(';')); }
        }

        //the lookup query: key (and description) of TableName, ordered by the hierarchical link columns, then the sort column
        public string SetSqlText()
        {
            // Without a table or a key column there is no query, so an empty string is returned (a
            // limit or description alone is ignored).
            if (string.IsNullOrEmpty(TableName) || string.IsNullOrEmpty(ColumnKeyName))
                return string.Empty;

            var keyColumn = "k." + ToIdentifier(ColumnKeyName);
            // The limit is written in parentheses, e.g. 10 gives "SELECT TOP (10) k.[Code]".
            var sql = "SELECT " + (RecordLimit > 0 ? "TOP (" + RecordLimit + ") " : string.Empty) + keyColumn;
            var from = " FROM " + ToTableName(TableName) + " k";
            var descriptionColumn = string.Empty;
            if (!string.IsNullOrEmpty(ColumnDescriptionName))
            {
                // The description is read from the key table (alias k) unless a separate
                // description table is named, in which case it comes from alias d.
                descriptionColumn = (string.IsNullOrEmpty(TableNameDescription) ? "k." : "d.") + ToIdentifier(ColumnDescriptionName);
                if (!string.IsNullOrEmpty(TableNameDescription))
                {
                    // The same column name is used on both sides of the join, defaulting to the
                    // key column: ON k.[Code] = d.[Code]; the LEFT JOIN keeps keys that have no
                    // description row.
                    var linkColumn = ToIdentifier(string.IsNullOrEmpty(DescriptionLinkColumnName) ? ColumnKeyName : DescriptionLinkColumnName);
                    from += " LEFT JOIN " + ToTableName(TableNameDescription) + " d ON k." + linkColumn + " = d." + linkColumn;
                }
                sql += ", " + descriptionColumn;
            }

            var orderBy = new List<string>();
            if (HierarchicalLinkColumnNameList != null)
            {
                // Hierarchy columns come first in the ORDER BY, in list order; a blank name is
                // written as a fixed marker token instead of a column, and the tests check its
                // exact text.
                foreach (var linkColumnName in HierarchicalLinkColumnNameList)
                    orderBy.Add(string.IsNullOrWhiteSpace(linkColumnName) ? "##hiarcs{AAB888D2-1CE6-4840-990A-4EFB8DA75029}##" : "k." + ToIdentifier(linkColumnName));
            }

            if (DefaultValueSortOrder != DefaultValueSortOrder.NoSort)
            {
                // The description is used only when the sort method asks for it and a description
                // column exists; otherwise the key is used. Numeric and alphabetical orders give
                // the same SQL, since only the direction differs.
                var sortColumn = DefaultValueSortMethod == DefaultValueSortMethod.BasedOnDescription && descriptionColumn.Length > 0 ? descriptionColumn : keyColumn;
                var descending = DefaultValueSortOrder == DefaultValueSortOrder.AlphabeticalDescending || DefaultValueSortOrder == DefaultValueSortOrder.NumericDescending;
                orderBy.Add(sortColumn + (descending ? " DESC" : " ASC"));
            }

            sql += from;
            if (orderBy.Count > 0)
                sql += " ORDER BY " + string.Join(", ", orderBy);

            return sql;
        }

        private string ToTableName(string tableName)
        {
            // Empty database or schema names are left out, so a table with neither becomes just
            // "[Regions]".
            var parts = new List<string>();
            foreach (var part in new[] { DatabaseName, SchemaName, tableName })
            {
                if (!string.IsNullOrEmpty(part))
                    parts.Add(ToIdentifier(part));
            }

            return string.Join(".", parts);
        }

        private static string ToIdentifier(string name)
        {
            // A ']' inside a name is doubled, e.g. "Region]Names" becomes "[Region]]Names]".
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
