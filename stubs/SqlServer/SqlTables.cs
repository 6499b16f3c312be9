// Stand-in for SQL Server's databases: the table file's logins, databases and tables, and the
// statements the calendar runs on them: the databases (master.dbo.sysdatabases), a database's
// tables (INFORMATION_SCHEMA.TABLES) and a table's columns (INFORMATION_SCHEMA.COLUMNS, by
// @tableName), and a table's rows whose dates overlap a range (SELECT * FROM [t] WHERE [a] <= '...'
// AND [b] > '...'). Other statements, unknown tables and columns are refused with SQL Server's errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CysaRix.SqlServer
{
    internal sealed class SqlColumn
    {
        internal string Name;
        internal string Type;
    }

    internal sealed class SqlResult
    {
        internal readonly List<SqlColumn> Columns = new List<SqlColumn>();
        internal readonly List<object[]> Rows = new List<object[]>();
    }

    internal sealed class SqlTables
    {
        private XElement _root;

        internal sealed class SqlError : Exception
        {
            internal SqlError(int number, string message) : base(message)
            {
                Number = number;
            }

            internal int Number { get; private set; }
        }

        internal static SqlTables Load(string file)
        {
            return new SqlTables { _root = XDocument.Load(file).Root };
        }

        internal bool CheckLogin(string name, string password)
        {
            return _root.Elements("Login").Any(l => string.Equals((string)l.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase) && (string)l.Attribute("Password") == password);
        }

        private IEnumerable<string> Databases()
        {
            // Always master plus the file's databases, whereas SQL Server's sysdatabases also
            // lists tempdb, model and msdb.
            return new[] { "master" }.Concat(_root.Elements("Database").Select(d => (string)d.Attribute("Name")));
        }

        internal bool HasDatabase(string name)
        {
            return Databases().Any(d => string.Equals(d, name, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<XElement> Tables(string database)
        {
            XElement db = _root.Elements("Database").FirstOrDefault(d => string.Equals((string)d.Attribute("Name"), database, StringComparison.OrdinalIgnoreCase));
            return db == null ? Enumerable.Empty<XElement>() : db.Elements("Table");
        }

        private const string Name = @"\[((?:[^\]]|\]\])+)\]";

        internal SqlResult Execute(string database, string sql, Dictionary<string, string> parameters)
        {
            // Collapsing whitespace also changes runs of spaces inside quoted literals, which SQL
            // Server keeps as written. Only the four statement shapes below are answered, whereas
            // SQL Server runs any valid statement.
            string statement = Regex.Replace(sql.Trim().TrimEnd(';'), @"\s+", " ");
            SqlResult result = new SqlResult();
            if (Regex.IsMatch(statement, @"^SELECT name FROM master\.dbo\.sysdatabases ORDER BY name$", RegexOptions.IgnoreCase))
            {
                result.Columns.Add(new SqlColumn { Name = "name", Type = "nvarchar" });
                result.Rows.AddRange(Databases().OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new object[] { d }));
                return result;
            }
            if (Regex.IsMatch(statement, @"^SELECT \[TABLE_NAME\] FROM \[INFORMATION_SCHEMA\]\.\[TABLES\] ORDER BY \[TABLE_NAME\]$", RegexOptions.IgnoreCase))
            {
                result.Columns.Add(new SqlColumn { Name = "TABLE_NAME", Type = "nvarchar" });
                result.Rows.AddRange(Tables(database).Select(t => (string)t.Attribute("Name")).OrderBy(t => t, StringComparer.OrdinalIgnoreCase).Select(t => new object[] { t }));
                return result;
            }
            Match columns = Regex.Match(statement, @"^SELECT \[COLUMN_NAME\], \[DATA_TYPE\] FROM \[INFORMATION_SCHEMA\]\.\[COLUMNS\] WHERE \[TABLE_NAME\] = (@\w+) ORDER BY \[COLUMN_NAME\]$", RegexOptions.IgnoreCase);
            if (columns.Success)
            {
                string table;
                if (!parameters.TryGetValue(columns.Groups[1].Value, out table))
                {
                    throw new SqlError(137, "Must declare the scalar variable \"" + columns.Groups[1].Value + "\".");
                }
                result.Columns.Add(new SqlColumn { Name = "COLUMN_NAME", Type = "nvarchar" });
                result.Columns.Add(new SqlColumn { Name = "DATA_TYPE", Type = "nvarchar" });
                XElement found = Tables(database).FirstOrDefault(t => string.Equals((string)t.Attribute("Name"), table, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    result.Rows.AddRange(found.Elements("Column").OrderBy(c => (string)c.Attribute("Name"), StringComparer.OrdinalIgnoreCase)
                        .Select(c => new object[] { (string)c.Attribute("Name"), (string)c.Attribute("Type") }));
                }
                return result;
            }
            Match range = Regex.Match(statement, "^SELECT \\* FROM " + Name + " WHERE " + Name + " <= '([^']*)' AND " + Name + " > '([^']*)'$", RegexOptions.IgnoreCase);
            if (range.Success)
            {
                string tableName = Unescape(range.Groups[1].Value);
                XElement table = Tables(database).FirstOrDefault(t => string.Equals((string)t.Attribute("Name"), tableName, StringComparison.OrdinalIgnoreCase));
                if (table == null)
                {
                    throw new SqlError(208, "Invalid object name '" + tableName + "'.");
                }
                foreach (XElement column in table.Elements("Column"))
                {
                    result.Columns.Add(new SqlColumn { Name = (string)column.Attribute("Name"), Type = (string)column.Attribute("Type") });
                }
                int start = Index(result, Unescape(range.Groups[2].Value)), end = Index(result, Unescape(range.Groups[4].Value));
                DateTime to = Date(range.Groups[3].Value), from = Date(range.Groups[5].Value);
                foreach (XElement row in table.Elements("Row"))
                {
                    object[] values = result.Columns.Select(c => Value(c, (string)row.Attribute(c.Name))).ToArray();
                    if (values[start] != null && values[end] != null && Compare(values[start], to) <= 0 && Compare(values[end], from) > 0)
                    {
                        result.Rows.Add(values);
                    }
                }
                return result;
            }
            throw new SqlError(102, "The SQL Server stand-in does not answer this statement: " + statement);
        }

        private static string Unescape(string name)
        {
            return name.Replace("]]", "]");
        }

        private static int Index(SqlResult result, string column)
        {
            int index = result.Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new SqlError(207, "Invalid column name '" + column + "'.");
            }
            return index;
        }

        private static DateTime Date(string text)
        {
            DateTime date;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            }
            return date;
        }

        /// <summary>Compares a column's value with a date (a text column as its text).</summary>
        private static int Compare(object value, DateTime date)
        {
            // SQL Server would convert a text column to datetime for this comparison, since
            // datetime ranks higher, and would fail on text that is not a date. Here the text is
            // compared ordinally with the date in the sortable format, so a text value holding
            // only a day is a prefix of that day's midnight and counts as earlier.
            return value is DateTime ? ((DateTime)value).CompareTo(date) : string.CompareOrdinal(value.ToString(), date.ToString("s", CultureInfo.InvariantCulture));
        }

        private static object Value(SqlColumn column, string text)
        {
            if (text == null)
            {
                return null;
            }
            switch (column.Type)
            {
                case "datetime": return text.Length == 0 ? null : (object)Date(text);
                case "int": return text.Length == 0 ? null : (object)int.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }
    }
}
