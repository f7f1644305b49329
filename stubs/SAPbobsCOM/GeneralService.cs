// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code.
//
// A UDO with code X keeps its records in the user table "@X", keyed by Code (a document UDO by
// DocEntry). A child collection
// named Y is the table "@Y"; its rows hang on the parent by the column Code and are numbered and
// ordered by LineId (INTEGER).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SAPbobsCOM
{
    public class CompanyService
    {
        private readonly Company myCompany;

        internal CompanyService(Company company)
        {
            myCompany = company;
        }

        /// <summary>
        /// DirectIndirectRate is tYES when OADM.DirectRate is 'Y'.
        /// </summary>
        public AdminInfo GetAdminInfo()
        {
            object direct = myCompany.Scalar("SELECT DirectRate FROM OADM LIMIT 1");
            return new AdminInfo { DirectIndirectRate = "Y".Equals(direct) ? BoYesNoEnum.tYES : BoYesNoEnum.tNO };
        }

        public GeneralService GetGeneralService(string udoCode)
        {
            return new GeneralService(myCompany, udoCode);
        }
    }

    public class AdminInfo
    {
        public BoYesNoEnum DirectIndirectRate { get; set; }
    }

    /// <summary>
    /// Reads and writes the records of one UDO. A failure throws a COMException and sets the
    /// company's last error to its message; a failed Add or Update leaves the tables unchanged.
    /// </summary>
    public class GeneralService
    {
        private readonly Company myCompany;
        private readonly string myTable;

        internal GeneralService(Company company, string udoCode)
        {
            myCompany = company;
            myTable = "@" + udoCode;
        }

        public object GetDataInterface(GeneralServiceDataInterfaces interfaceType)
        {
            if (interfaceType == GeneralServiceDataInterfaces.gsGeneralDataParams) return new GeneralDataParams();
            return new GeneralData(myCompany);
        }

        /// <summary>
        /// The record whose DocEntry, or else Code, is set in the params, or null when there is none.
        /// </summary>
        public GeneralData GetByParams(GeneralDataParams dataParams)
        {
            return Guard(false, () =>
            {
                string key = dataParams.GetValue("DocEntry") != null ? "DocEntry" : "Code";
                var rs = new Recordset(myCompany);
                rs.Run("SELECT * FROM " + Company.Quote(myTable) + " WHERE " + key + " = @p0", dataParams.GetValue(key));
                if (rs.RecordCount == 0) return null;
                var data = new GeneralData(myCompany);
                data.Load(rs);
                return data;
            });
        }

        /// <summary>
        /// Inserts the main row from the set properties and each child's lines with LineId 1, 2, ...
        /// </summary>
        public GeneralDataParams Add(GeneralData data)
        {
            return Guard(true, () =>
            {
                object code = CodeOf(data);
                Insert(myTable, data.ChangedValues());
                foreach (GeneralDataCollection child in data.Children)
                {
                    int lineId = 0;
                    foreach (GeneralData line in child.Lines)
                        InsertLine(child.TableName, code, ++lineId, line);
                }
                data.MarkStored();
                var result = new GeneralDataParams();
                result.SetProperty("Code", code);
                return result;
            });
        }

        /// <summary>
        /// Updates the changed properties of the main row. Each child collection that was opened
        /// with Child() then holds exactly its lines: kept lines keep their LineId and get their
        /// changed properties, removed lines are deleted and new lines get LineId max + 1, ...
        /// </summary>
        public void Update(GeneralData data)
        {
            Guard(true, () =>
            {
                object code = CodeOf(data);
                if (Convert.ToInt64(myCompany.Scalar("SELECT COUNT(*) FROM " + Company.Quote(myTable) + " WHERE Code = @p0", code)) == 0)
                    throw new InvalidOperationException("No record with Code " + code + " in " + myTable);
                UpdateRow(myTable, data.ChangedValues(), "Code", code);
                foreach (GeneralDataCollection child in data.Children)
                {
                    string table = Company.Quote(child.TableName);
                    List<GeneralData> kept = child.Lines.Where(l => l.Stored).ToList();
                    var args = new List<object> { code };
                    args.AddRange(kept.Select(l => (object)LineIdOf(l)));
                    string notKept = kept.Count == 0 ? "" :
                        " AND LineId NOT IN (" + string.Join(", ", Enumerable.Range(1, kept.Count).Select(i => "@p" + i)) + ")";
                    myCompany.Execute("DELETE FROM " + table + " WHERE Code = @p0" + notKept, args.ToArray());
                    foreach (GeneralData line in kept)
                        UpdateRow(child.TableName, line.ChangedValues(), "Code", code, "LineId", LineIdOf(line));
                    int lineId = Convert.ToInt32(myCompany.Scalar("SELECT IFNULL(MAX(LineId), 0) FROM " + table + " WHERE Code = @p0", code));
                    foreach (GeneralData line in child.Lines.Where(l => !l.Stored))
                        InsertLine(child.TableName, code, ++lineId, line);
                }
                data.MarkStored();
                return (object)null;
            });
        }

        /// <summary>
        /// Runs work, for writes inside a savepoint that is rolled back on failure. Any failure is
        /// rethrown as a COMException whose message becomes the company's last error.
        /// </summary>
        private T Guard<T>(bool write, Func<T> work)
        {
            if (write) myCompany.Execute("SAVEPOINT general_service");
            try
            {
                T result = work();
                if (write) myCompany.Execute("RELEASE general_service");
                return result;
            }
            catch (Exception e)
            {
                if (write) myCompany.Execute("ROLLBACK TO general_service; RELEASE general_service");
                string message = myTable + ": " + e.Message;
                myCompany.SetLastError(Company.ErrDatabase, message);
                throw new COMException(message, e);
            }
        }

        private static object CodeOf(GeneralData data)
        {
            object code = data.GetValue("Code");
            if (code == null) throw new InvalidOperationException("Code is not set");
            return code;
        }

        private static int LineIdOf(GeneralData line)
        {
            return Convert.ToInt32(line.GetValue("LineId"));
        }

        private void InsertLine(string table, object code, int lineId, GeneralData line)
        {
            var values = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Code", code),
                new KeyValuePair<string, object>("LineId", lineId)
            };
            values.AddRange(line.ChangedValues().Where(v => !IsKey(v.Key)));
            Insert(table, values);
            line.SetProperty("Code", code);
            line.SetProperty("LineId", lineId);
        }

        private static bool IsKey(string name)
        {
            return string.Equals(name, "Code", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "LineId", StringComparison.OrdinalIgnoreCase);
        }

        private void Insert(string table, List<KeyValuePair<string, object>> values)
        {
            string columns = string.Join(", ", values.Select(v => Company.Quote(v.Key)));
            string parameters = string.Join(", ", values.Select((v, i) => "@p" + i));
            myCompany.Execute("INSERT INTO " + Company.Quote(table) + " (" + columns + ") VALUES (" + parameters + ")",
                values.Select(v => v.Value).ToArray());
        }

        /// <summary>
        /// Sets the non-key values on the row found by the key name/value pairs.
        /// </summary>
        private void UpdateRow(string table, List<KeyValuePair<string, object>> values, params object[] key)
        {
            values = values.Where(v => !IsKey(v.Key)).ToList();
            if (values.Count == 0) return;
            var args = values.Select(v => v.Value).ToList();
            var sql = new StringBuilder("UPDATE " + Company.Quote(table) + " SET ");
            sql.Append(string.Join(", ", values.Select((v, i) => Company.Quote(v.Key) + " = @p" + i)));
            for (int k = 0; k < key.Length; k += 2)
            {
                sql.Append((k == 0 ? " WHERE " : " AND ") + Company.Quote((string)key[k]) + " = @p" + args.Count);
                args.Add(key[k + 1]);
            }
            myCompany.Execute(sql.ToString(), args.ToArray());
        }
    }

    /// <summary>
    /// The properties of a UDO record or of one child line, by column name (case-insensitive).
    /// </summary>
    public class GeneralData
    {
        private readonly Company myCompany;
        private readonly Dictionary<string, object> myValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> myChanged = new List<string>();
        private readonly Dictionary<string, GeneralDataCollection> myChildren = new Dictionary<string, GeneralDataCollection>(StringComparer.OrdinalIgnoreCase);

        internal GeneralData(Company company)
        {
            myCompany = company;
        }

        /// <summary>
        /// True once the record or line is in the database.
        /// </summary>
        internal bool Stored { get; private set; }

        internal IEnumerable<GeneralDataCollection> Children
        {
            get { return myChildren.Values; }
        }

        /// <summary>
        /// A NULL comes back as DBNull.Value; an unknown name throws.
        /// </summary>
        public object GetProperty(string name)
        {
            object value;
            if (!myValues.TryGetValue(name, out value)) throw new ArgumentException("No property " + name);
            return value ?? DBNull.Value;
        }

        public void SetProperty(string name, object value)
        {
            myValues[name] = value is DBNull ? null : value;
            if (!myChanged.Contains(name, StringComparer.OrdinalIgnoreCase)) myChanged.Add(name);
        }

        /// <summary>
        /// The lines of the child table "@name"; for a stored record they are read on first use.
        /// </summary>
        public GeneralDataCollection Child(string name)
        {
            GeneralDataCollection child;
            if (!myChildren.TryGetValue(name, out child))
            {
                child = new GeneralDataCollection(myCompany, "@" + name);
                if (Stored)
                {
                    var rs = new Recordset(myCompany);
                    rs.Run("SELECT * FROM " + Company.Quote(child.TableName) + " WHERE Code = @p0 ORDER BY LineId", GetValue("Code"));
                    for (; !rs.EoF; rs.MoveNext())
                    {
                        var line = new GeneralData(myCompany);
                        line.Load(rs);
                        child.Lines.Add(line);
                    }
                }
                myChildren.Add(name, child);
            }
            return child;
        }

        internal object GetValue(string name)
        {
            object value;
            myValues.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Takes every column of the recordset's current row as an unchanged property.
        /// </summary>
        internal void Load(Recordset rs)
        {
            for (int i = 0; i < rs.Fields.Count; i++)
            {
                Field f = rs.Fields.Item(i);
                myValues[f.Name] = f.Value;
            }
            Stored = true;
        }

        internal List<KeyValuePair<string, object>> ChangedValues()
        {
            return myChanged.Select(n => new KeyValuePair<string, object>(n, myValues[n])).ToList();
        }

        internal void MarkStored()
        {
            Stored = true;
            myChanged.Clear();
            foreach (GeneralDataCollection child in myChildren.Values)
            {
                foreach (GeneralData line in child.Lines) line.MarkStored();
            }
        }
    }

    public class GeneralDataCollection
    {
        private readonly Company myCompany;

        internal GeneralDataCollection(Company company, string tableName)
        {
            myCompany = company;
            TableName = tableName;
            Lines = new List<GeneralData>();
        }

        internal string TableName { get; private set; }
        internal List<GeneralData> Lines { get; private set; }

        public int Count
        {
            get { return Lines.Count; }
        }

        public GeneralData Item(int index)
        {
            return Lines[index];
        }

        /// <summary>
        /// Appends a new, empty line.
        /// </summary>
        public GeneralData Add()
        {
            var line = new GeneralData(myCompany);
            Lines.Add(line);
            return line;
        }

        public void Remove(int index)
        {
            Lines.RemoveAt(index);
        }
    }

    public class GeneralDataParams
    {
        private readonly Dictionary<string, object> myValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string name, object value)
        {
            myValues[name] = value is DBNull ? null : value;
        }

        internal object GetValue(string name)
        {
            object value;
            myValues.TryGetValue(name, out value);
            return value;
        }
    }
}
