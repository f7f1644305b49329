using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

using BxDALforSBODIAPI;

namespace BxLibCore
{
    /// <summary>
    /// Core helpers of the data model: column types and marks, SQL text and value conversions.
    /// </summary>
    public class BxCoreUtility
    {
        #region column types and null marks
        public static readonly Type DATACOLUMNTYPE_TEXT = typeof(string);
        public static readonly Type DATACOLUMNTYPE_INTEGER = typeof(int);
        /// <summary>
        /// A time of day as its HHMM number.
        /// </summary>
        public static readonly Type DATACOLUMNTYPE_TIME = typeof(short);
        public static readonly Type DATACOLUMNTYPE_DECIMAL = typeof(decimal);
        public static readonly Type DATACOLUMNTYPE_DATE = typeof(DateTime);

        /// <summary>
        /// The "no value" marks that a non-nullable typed column holds.
        /// </summary>
        public static readonly DateTime NULL_Date = DateTime.MinValue;
        public const int NULL_Int = int.MinValue;
        public const double NULL_Double = double.MinValue;
        public const long NULL_Long = long.MinValue;

        public static bool IsNullInt(int v) { return v == NULL_Int; }
        public static bool IsNullDouble(double v) { return v == NULL_Double; }
        public static bool IsNullLong(long v) { return v == NULL_Long; }
        public static bool IsNullDate(DateTime v) { return v == NULL_Date; }

        public const int SBOVersionCode902000 = 902000;
        public const int SBOVersionCode902001 = 902001;
        public const int SBOVersionCode1000000 = 1000000;
        #endregion

        #region marks of the data model
        /// <summary>
        /// Keys of the marks in DataTable and DataColumn.ExtendedProperties.
        /// </summary>
        public const string EP_TRANSIENT = "BxTransient";
        public const string EP_DBCOLUMNNAME = "BxDBColumnName";
        public const string EP_COLUMNTYPE = "BxDBType";
        public const string EP_COLUMNSUBTYPE = "BxDBSubType";
        public const string EP_VALIDVALUES = "BxValidValues";
        public const string EP_UDOTABLETYPE = "BxUDOTableType";
        public const string UDOTABLETYPE_MasterData = "MasterData";
        public const string UDOTABLETYPE_MasterDataLines = "MasterDataLines";
        public const string UDOTABLETYPE_Document = "Document";
        public const string UDOTABLETYPE_DocumentLines = "DocumentLines";

        /// <summary>
        /// A new row carries a Code that starts with this mark until it gets its real code.
        /// </summary>
        public const string TEMPORARY_CODE_MARK = "#TMP";

        /// <summary>
        /// The name as the DI API knows it: a user table without its leading @.
        /// </summary>
        public static string TableName(DataTable dt)
        {
            return dt.TableName.TrimStart('@');
        }

        /// <summary>
        /// The name as SQL writes it: [@NAME] for a user table, [OCRD] for a system table.
        /// </summary>
        public static string QDBTableName(DataTable dt)
        {
            return "[" + (IsUserTable(dt) ? "@" : "") + TableName(dt) + "]";
        }

        public static bool IsUserTable(DataTable dt)
        {
            return dt is BxIUserTable;
        }

        public static bool IsUDOMasterTable(DataTable dt) { return UDOTableType(dt) == UDOTABLETYPE_MasterData; }
        public static bool IsUDOMasterDetailsTable(DataTable dt) { return UDOTableType(dt) == UDOTABLETYPE_MasterDataLines; }
        public static bool IsUDODocumentTable(DataTable dt) { return UDOTableType(dt) == UDOTABLETYPE_Document; }
        public static bool IsUDODocumentDetailsTable(DataTable dt) { return UDOTableType(dt) == UDOTABLETYPE_DocumentLines; }

        private static string UDOTableType(DataTable dt)
        {
            return dt.ExtendedProperties[EP_UDOTABLETYPE] as string;
        }

        /// <summary>
        /// The column's name in the database: the column's own name unless a mark says otherwise.
        /// </summary>
        public static string DBColumnName(DataColumn c)
        {
            return (c.ExtendedProperties[EP_DBCOLUMNNAME] as string) ?? c.ColumnName;
        }

        public static bool IsTransientColumn(DataColumn c)
        {
            return true.Equals(c.ExtendedProperties[EP_TRANSIENT]);
        }

        public static bool IsUserDefinedField(DataColumn c)
        {
            return DBColumnName(c).StartsWith("U_");
        }

        /// <summary>
        /// A system field such as Code, Name, LineId or DocEntry.
        /// </summary>
        public static bool IsSBOColumn(DataColumn c)
        {
            return !IsUserDefinedField(c);
        }

        public static bool IsTimeColumn(DataColumn c)
        {
            return GetDataColumnSubTypeString(c) == "BXSTTIME";
        }

        /// <summary>
        /// The BXDB... type of the column: its mark, else the one that its .NET type implies.
        /// </summary>
        public static string GetDataColumnTypeString(DataColumn c)
        {
            string type = c.ExtendedProperties[EP_COLUMNTYPE] as string;
            if (type != null) return type;
            if (c.DataType == DATACOLUMNTYPE_TEXT) return c.MaxLength > 254 ? "BXDBMEMO" : "BXDBALPHA";
            if (c.DataType == DATACOLUMNTYPE_INTEGER) return "BXDBNUM";
            if (c.DataType == DATACOLUMNTYPE_DECIMAL) return "BXDBFLOAT";
            if (c.DataType == DATACOLUMNTYPE_TIME || c.DataType == DATACOLUMNTYPE_DATE) return "BXDBDATE";
            return null;
        }

        /// <summary>
        /// The BXST... subtype of the column: its mark, else BXSTNONE.
        /// </summary>
        public static string GetDataColumnSubTypeString(DataColumn c)
        {
            return (c.ExtendedProperties[EP_COLUMNSUBTYPE] as string) ?? "BXSTNONE";
        }

        public static BxValidValues ValidValues(DataColumn c)
        {
            return c.ExtendedProperties[EP_VALIDVALUES] as BxValidValues;
        }
        #endregion

        #region SQL text
        /// <summary>
        /// A string literal with its quotes doubled: O'Neil gives 'O''Neil'.
        /// </summary>
        public static string ToSQLString(string s)
        {
            if (s == null) return "NULL";
            return "'" + s.Replace("'", "''") + "'";
        }

        public static string ToSQLString(int i)
        {
            return IntToString(i);
        }

        /// <summary>
        /// The literal of a row value; NULL where BxDataTableSBODIAdapter.MustWriteNullToDatabase says so.
        /// </summary>
        public static string ToSQLLiteral(object v)
        {
            if (v == null || BxDataTableSBODIAdapter.MustWriteNullToDatabase(v)) return "NULL";
            if (v is string) return ToSQLString((string)v);
            if (v is DateTime) return "'" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return ToSQLString(v.ToString());
        }

        /// <summary>
        /// The statement as it is run, logged and audited: trimmed, its line breaks folded into spaces.
        /// </summary>
        public static string PrepareSql(string sql)
        {
            return sql.Trim().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        public static string ClauseEQ(DataColumn c, object v)
        {
            string literal = ToSQLLiteral(v);
            return "[" + DBColumnName(c) + "]" + (literal == "NULL" ? " IS NULL" : " = " + literal);
        }

        public static string ClauseEQForUpdate(DataColumn c, object v)
        {
            return "[" + DBColumnName(c) + "] = " + ToSQLLiteral(v);
        }

        public static string GenerateInsertSQLStatementForDataRow(DataRow row)
        {
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            foreach (DataColumn c in row.Table.Columns)
            {
                if (IsTransientColumn(c)) continue;
                columns.Add("[" + DBColumnName(c) + "]");
                values.Add(ToSQLLiteral(row[c]));
            }
            return "INSERT INTO " + QDBTableName(row.Table) + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
        }

        public static string GenerateUpdateSQLStatementForDataRow(DataRow row)
        {
            DataColumn[] key = row.Table.PrimaryKey;
            if (key.Length == 0) throw new Exception("Couldn't build where clause because no PK defined in Data Model.");
            List<string> setClauses = new List<string>();
            foreach (DataColumn c in row.Table.Columns)
            {
                if (IsTransientColumn(c) || Array.IndexOf(key, c) >= 0) continue;
                setClauses.Add(ClauseEQForUpdate(c, row[c]));
            }
            List<string> whereClauses = new List<string>();
            foreach (DataColumn c in key)
                whereClauses.Add(ClauseEQ(c, row[c]));
            return "UPDATE " + QDBTableName(row.Table) + " SET " + string.Join(", ", setClauses) + " WHERE " + string.Join(" AND ", whereClauses);
        }
        #endregion

        #region rows
        public static bool HasTemporaryCode(DataRow row)
        {
            return row.Table.Columns.Contains("Code") && row["Code"] is string
                && ((string)row["Code"]).StartsWith(TEMPORARY_CODE_MARK);
        }

        /// <summary>
        /// Empty strings become DBNull in the row's string columns.
        /// </summary>
        public static void NullifyEmptyStrings(DataRow row)
        {
            foreach (DataColumn c in row.Table.Columns)
            {
                if (c.DataType == DATACOLUMNTYPE_TEXT && !c.ReadOnly && "".Equals(row[c]))
                    row[c] = DBNull.Value;
            }
        }

        /// <summary>
        /// A recordset value converted to the column's type; null and DBNull give DBNull.
        /// </summary>
        public static object GetDataSetTypedValueFromSBORecordset(object v, DataColumn c)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (c.DataType == DATACOLUMNTYPE_DATE && v is string) return DateParse((string)v);
            return Convert.ChangeType(v, c.DataType, CultureInfo.InvariantCulture);
        }
        #endregion

        #region values
        public static bool IsEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Empty text, or text that is not a number, gives 0.
        /// </summary>
        public static int IntParse(string s)
        {
            int i;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        public static string IntToString(int i)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Y, 1 and true are true.
        /// </summary>
        public static bool BoolParse(object v)
        {
            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
            return s == "Y" || s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static double DecimalToDouble(decimal d)
        {
            return decimal.ToDouble(d);
        }

        public static decimal DoubleToDecimal(double d)
        {
            return Convert.ToDecimal(d);
        }

        /// <summary>
        /// Reads ISO dates and dates in the current culture's form.
        /// </summary>
        public static DateTime DateParse(string s)
        {
            return DateTime.Parse(s, CultureInfo.CurrentCulture);
        }

        public static string DateToString(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The day of date at the hour and minute of time.
        /// </summary>
        public static DateTime JoinDateTimeComposite(DateTime date, BxTime time)
        {
            int hhmm = time.SBODBFormat;
            return date.Date.AddHours(hhmm / 100).AddMinutes(hhmm % 100);
        }

        public static decimal Round(decimal value)
        {
            return Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static decimal Round(decimal value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds to the nearest multiple of step: 12.3 to a step of 0.05 gives 12.30, 12.3 to 10 gives 10.
        /// </summary>
        public static decimal RoundToValue(decimal value, decimal step)
        {
            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }

        /// <summary>
        /// Cuts toward zero: 1.239 to two digits gives 1.23, -1.239 gives -1.23.
        /// </summary>
        public static decimal TruncateToDigits(decimal value, int digits)
        {
            decimal factor = (decimal)Math.Pow(10, digits);
            return Math.Truncate(value * factor) / factor;
        }
        #endregion

        #region diagnostics
        public static void DebugWriteLine(string s)
        {
            Trace.WriteLine(s);
        }

        public static void LogError(string s)
        {
            Trace.TraceError(s);
        }

        /// <summary>
        /// The calling methods from the stack, innermost first, leaving out depth frames above the caller.
        /// </summary>
        public static string GetCallChain(int depth)
        {
            List<string> chain = new List<string>();
            foreach (StackFrame f in new StackTrace(1 + depth).GetFrames() ?? new StackFrame[0])
            {
                var m = f.GetMethod();
                if (m != null) chain.Add((m.DeclaringType == null ? "" : m.DeclaringType.Name + ".") + m.Name);
            }
            return string.Join(" < ", chain);
        }
        #endregion

        /// <summary>
        /// The text of the first element named tag under element, or null.
        /// </summary>
        public static string GetFirstXmlTagValue(XmlElement element, string tag)
        {
            XmlNodeList nodes = element.GetElementsByTagName(tag);
            return nodes.Count > 0 ? nodes[0].InnerText : null;
        }
    }
}
