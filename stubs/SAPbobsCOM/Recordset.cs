// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    /// <summary>
    /// Runs one statement and holds its result rows in memory. The cursor starts on the first
    /// row; EoF and BoF are both true when there are no rows.
    /// </summary>
    public class Recordset
    {
        private static readonly Regex NoLockHint = new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex TopClause = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
        private static readonly Regex FromTable = new Regex(@"\bFROM\s+(\[[^\]]*\]|""[^""]*""|[^\s,;()]+)", RegexOptions.IgnoreCase);

        private readonly Company myCompany;
        private string mySql = "";
        private List<object[]> myRows = new List<object[]>();
        private int myIndex;
        private Fields myFields = new Fields(new List<Field>());

        internal Recordset(Company company)
        {
            myCompany = company;
        }

        public int RecordCount
        {
            get { return myRows.Count; }
        }

        public bool EoF
        {
            get { return myIndex >= myRows.Count; }
        }

        public bool BoF
        {
            get { return myIndex < 0 || myRows.Count == 0; }
        }

        public Fields Fields
        {
            get { return myFields; }
        }

        public void MoveFirst()
        {
            myIndex = 0;
        }

        public void MoveLast()
        {
            myIndex = myRows.Count - 1;
        }

        public void MoveNext()
        {
            if (myIndex < myRows.Count) myIndex++;
        }

        public void MovePrevious()
        {
            if (myIndex >= 0) myIndex--;
        }

        /// <summary>
        /// Runs T-SQL after rewriting what SQLite lacks: "SELECT TOP n ..." becomes
        /// "SELECT ... LIMIT n" and the hint WITH (NOLOCK) is dropped. A failing statement throws
        /// and sets the company's last error.
        /// </summary>
        public void DoQuery(string sql)
        {
            Run(ToSqlite(sql));
        }

        internal static string ToSqlite(string sql)
        {
            string q = NoLockHint.Replace(sql, " ");
            // The DI API's DoQuery hands the statement to the company's database server as
            // written, while this stub rewrites it for SQLite. Only a TOP at the very start is
            // moved, so "SELECT TOP 5 Code FROM T;" becomes "SELECT Code FROM T LIMIT 5".
            Match m = TopClause.Match(q);
            if (m.Success)
                q = m.Groups[1].Value + q.Substring(m.Length).TrimEnd().TrimEnd(';') + " LIMIT " + m.Groups[2].Value;
            return q;
        }

        /// <summary>
        /// Runs SQLite SQL with args bound as @p0, @p1, ... and reads all result rows.
        /// </summary>
        internal void Run(string sql, params object[] args)
        {
            mySql = sql;
            myRows = new List<object[]>();
            myIndex = 0;
            myFields = new Fields(new List<Field>());
            var names = new List<string>();
            BoFieldTypes[] types;
            BoFldSubTypes[] subTypes;
            bool[] declared;
            try
            {
                using (SqliteCommand cmd = myCompany.CreateCommand(sql, args))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    int n = reader.FieldCount;
                    types = new BoFieldTypes[n];
                    subTypes = new BoFldSubTypes[n];
                    declared = new bool[n];
                    for (int i = 0; i < n; i++)
                    {
                        names.Add(reader.GetName(i));
                        declared[i] = Field.MapDeclaredType(reader.GetDataTypeName(i), out types[i], out subTypes[i]);
                    }
                    while (reader.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                            row[i] = ReadValue(reader, i, declared[i], types[i], subTypes[i]);
                        myRows.Add(row);
                    }
                    while (reader.NextResult())
                    {
                    }
                }
            }
            catch (SqliteException e)
            {
                myCompany.SetLastError(Company.ErrDatabase, e.Message);
                // A failing query rethrows the SqliteException, whereas the DI API's DoQuery
                // raises a COMException.
                throw;
            }

            var fields = new List<Field>();
            for (int i = 0; i < names.Count; i++)
            {
                int column = i;
                if (!declared[i]) types[i] = TypeOfValues(i);
                fields.Add(new Field(names[i], types[i], subTypes[i],
                    () => CurrentRow()[column], v => CurrentRow()[column] = v));
            }
            myFields = new Fields(fields);
        }

        /// <summary>
        /// INTEGER comes back as int (long when too big), REAL as double, DATETIME as DateTime,
        /// TIME as its HHMM int, TEXT as string and NULL as null.
        /// </summary>
        private static object ReadValue(SqliteDataReader reader, int i, bool declared, BoFieldTypes type, BoFldSubTypes subType)
        {
            if (reader.IsDBNull(i)) return null;
            if (declared && type == BoFieldTypes.db_Float) return reader.GetDouble(i);
            if (declared && subType == BoFldSubTypes.st_Time)
            {
                try
                {
                    return ToInt(reader.GetInt64(i));
                }
                catch (InvalidCastException)
                {
                    return int.Parse(reader.GetString(i).Replace(":", ""), CultureInfo.InvariantCulture);
                }
            }
            object v = reader.GetValue(i);
            if (v is long) return ToInt((long)v);
            if (v is float || v is decimal) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return v;
        }

        private static object ToInt(long v)
        {
            if (v >= int.MinValue && v <= int.MaxValue) return (int)v;
            return v;
        }

        /// <summary>
        /// The type of a column without declared type, taken from its first non-null value.
        /// </summary>
        private BoFieldTypes TypeOfValues(int column)
        {
            foreach (object[] row in myRows)
            {
                object v = row[column];
                if (v == null) continue;
                if (v is int || v is long) return BoFieldTypes.db_Numeric;
                if (v is double) return BoFieldTypes.db_Float;
                if (v is DateTime) return BoFieldTypes.db_Date;
                return BoFieldTypes.db_Alpha;
            }
            return BoFieldTypes.db_Alpha;
        }

        private object[] CurrentRow()
        {
            if (BoF || EoF) throw new InvalidOperationException("The recordset has no current row");
            return myRows[myIndex];
        }

        /// <summary>
        /// &lt;BOM&gt;&lt;BO&gt;&lt;TABLE&gt;&lt;row&gt;&lt;Col&gt;value&lt;/Col&gt;...&lt;/row&gt;...&lt;/TABLE&gt;&lt;/BO&gt;&lt;/BOM&gt;,
        /// TABLE being the first table after FROM without brackets and leading @. Values are
        /// invariant text, dates as yyyy-MM-ddTHH:mm:ss, null as an empty element.
        /// </summary>
        public string GetAsXML()
        {
            var table = new XElement(XmlConvert.EncodeLocalName(TableName()));
            foreach (object[] row in myRows)
            {
                var rowElement = new XElement("row");
                for (int i = 0; i < row.Length; i++)
                    rowElement.Add(new XElement(XmlConvert.EncodeLocalName(myFields.Item(i).Name), XmlText(row[i])));
                table.Add(rowElement);
            }
            return new XElement("BOM", new XElement("BO", table)).ToString(SaveOptions.DisableFormatting);
        }

        private string TableName()
        {
            Match m = FromTable.Match(mySql);
            if (!m.Success) return "Table";
            return m.Groups[1].Value.Trim('[', ']', '"').TrimStart('@');
        }

        private static string XmlText(object v)
        {
            if (v == null) return "";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            var formattable = v as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
        }
    }

    public class Fields
    {
        private readonly List<Field> myFields;

        internal Fields(List<Field> fields)
        {
            myFields = fields;
        }

        /// <summary>
        /// Count is internal in this stub, while the DI API's Fields exposes Count to callers.
        /// </summary>
        internal int Count
        {
            get { return myFields.Count; }
        }

        /// <summary>
        /// index is a column name (case-insensitive) or a position.
        /// </summary>
        public Field Item(object index)
        {
            string name = index as string;
            if (name == null) return myFields[Convert.ToInt32(index, CultureInfo.InvariantCulture)];
            foreach (Field f in myFields)
            {
                if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return f;
            }
            throw new ArgumentException("No field named " + name);
        }
    }

    public class Field
    {
        private readonly Func<object> myGet;
        private readonly Action<object> mySet;

        internal Field(string name, BoFieldTypes type, BoFldSubTypes subType, Func<object> get, Action<object> set)
        {
            Name = name;
            Type = type;
            SubType = subType;
            myGet = get;
            mySet = set;
        }

        public string Name { get; private set; }
        public BoFieldTypes Type { get; private set; }
        public BoFldSubTypes SubType { get; private set; }

        public object Value
        {
            get { return myGet(); }
            set { mySet(value); }
        }

        /// <summary>
        /// Maps a declared SQLite column type; false when there is none (an expression).
        /// </summary>
        internal static bool MapDeclaredType(string declared, out BoFieldTypes type, out BoFldSubTypes subType)
        {
            string t = (declared ?? "").Trim().ToUpperInvariant();
            int paren = t.IndexOf('(');
            if (paren >= 0) t = t.Substring(0, paren).Trim();
            type = BoFieldTypes.db_Alpha;
            subType = BoFldSubTypes.st_None;
            if (t.Length == 0) return false;
            if (t == "TIME")
            {
                type = BoFieldTypes.db_Date;
                subType = BoFldSubTypes.st_Time;
            }
            else if (t.Contains("INT")) type = BoFieldTypes.db_Numeric;
            else if (t.Contains("DATE")) type = BoFieldTypes.db_Date;
            else if (t == "REAL" || t.Contains("FLOA") || t.Contains("DOUB") || t == "NUMERIC" || t == "DECIMAL") type = BoFieldTypes.db_Float;
            else if (t == "MEMO" || t == "NTEXT") type = BoFieldTypes.db_Memo;
            return true;
        }
    }
}
