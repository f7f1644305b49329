// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code.
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    public class UserTables
    {
        private readonly Company myCompany;

        internal UserTables(Company company)
        {
            myCompany = company;
        }

        /// <summary>
        /// The user table NAME is the SQLite table "@NAME"; throws when it does not exist.
        /// </summary>
        public UserTable Item(string name)
        {
            if (!myCompany.TableExists("@" + name))
                throw new ArgumentException("User table not found: @" + name);
            return new UserTable(myCompany, name);
        }
    }

    public class UserFields
    {
        internal UserFields(Fields fields)
        {
            Fields = fields;
        }

        public Fields Fields { get; private set; }
    }

    /// <summary>
    /// One row of a user table: Code (the key), Name and the U_ columns as UserFields. Add, Update
    /// and Remove return 0, or a non-zero code with the company's last error set.
    /// </summary>
    public class UserTable
    {
        private readonly Company myCompany;
        private readonly string myTable;
        private readonly List<string> myColumns = new List<string>();
        private readonly object[] myValues;

        internal UserTable(Company company, string name)
        {
            myCompany = company;
            myTable = "@" + name;
            var info = new Recordset(company);
            info.Run("PRAGMA table_info(" + Company.Quote(myTable) + ")");
            var fields = new List<Field>();
            for (info.MoveFirst(); !info.EoF; info.MoveNext())
            {
                string column = (string)info.Fields.Item("name").Value;
                if (!column.StartsWith("U_", StringComparison.OrdinalIgnoreCase)) continue;
                BoFieldTypes type;
                BoFldSubTypes subType;
                Field.MapDeclaredType(info.Fields.Item("type").Value as string, out type, out subType);
                int index = myColumns.Count;
                myColumns.Add(column);
                fields.Add(new Field(column, type, subType, () => myValues[index], v => myValues[index] = v));
            }
            myValues = new object[myColumns.Count];
            UserFields = new UserFields(new Fields(fields));
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public UserFields UserFields { get; private set; }

        /// <summary>
        /// Loads Code, Name and the U_ values of the row; false when there is none.
        /// </summary>
        public bool GetByKey(string code)
        {
            var rs = new Recordset(myCompany);
            rs.Run("SELECT * FROM " + Company.Quote(myTable) + " WHERE Code = @p0", code);
            if (rs.RecordCount == 0) return false;
            Code = rs.Fields.Item("Code").Value as string;
            Name = rs.Fields.Item("Name").Value as string;
            for (int i = 0; i < myColumns.Count; i++)
                myValues[i] = rs.Fields.Item(myColumns[i]).Value;
            return true;
        }

        public int Add()
        {
            if (string.IsNullOrEmpty(Code)) return myCompany.Fail(Company.ErrNotFound, "No Code set for " + myTable);
            if (Exists()) return myCompany.Fail(Company.ErrExists, "Code " + Code + " already exists in " + myTable);
            var sql = new StringBuilder("INSERT INTO " + Company.Quote(myTable) + " (Code, Name");
            foreach (string column in myColumns) sql.Append(", " + Company.Quote(column));
            sql.Append(") VALUES (@p0, @p1");
            for (int i = 0; i < myColumns.Count; i++) sql.Append(", @p" + (i + 2));
            sql.Append(")");
            return Write(sql.ToString(), Code, Name);
        }

        public int Update()
        {
            if (!Exists()) return myCompany.Fail(Company.ErrNotFound, "No row with Code " + Code + " in " + myTable);
            var sql = new StringBuilder("UPDATE " + Company.Quote(myTable) + " SET Name = @p1");
            for (int i = 0; i < myColumns.Count; i++) sql.Append(", " + Company.Quote(myColumns[i]) + " = @p" + (i + 2));
            sql.Append(" WHERE Code = @p0");
            return Write(sql.ToString(), Code, Name);
        }

        public int Remove()
        {
            if (!Exists()) return myCompany.Fail(Company.ErrNotFound, "No row with Code " + Code + " in " + myTable);
            try
            {
                myCompany.Execute("DELETE FROM " + Company.Quote(myTable) + " WHERE Code = @p0", Code);
            }
            catch (SqliteException e)
            {
                return myCompany.Fail(Company.ErrDatabase, e.Message);
            }
            return 0;
        }

        private bool Exists()
        {
            return Convert.ToInt64(myCompany.Scalar("SELECT COUNT(*) FROM " + Company.Quote(myTable) + " WHERE Code = @p0", Code)) > 0;
        }

        /// <summary>
        /// Runs sql with @p0 = code, @p1 = name and the U_ values from @p2 on.
        /// </summary>
        private int Write(string sql, string code, string name)
        {
            var args = new List<object> { code, name };
            args.AddRange(myValues);
            try
            {
                myCompany.Execute(sql, args.ToArray());
            }
            catch (SqliteException e)
            {
                return myCompany.Fail(Company.ErrDatabase, e.Message);
            }
            return 0;
        }
    }

    /// <summary>
    /// User table metadata: GetByKey tells whether "@NAME" exists, Add creates it with
    /// Code TEXT PRIMARY KEY and Name TEXT.
    /// </summary>
    public class UserTablesMD
    {
        private readonly Company myCompany;

        internal UserTablesMD(Company company)
        {
            myCompany = company;
        }

        public string TableName { get; set; }
        public string TableDescription { get; set; }
        public BoUTBTableType TableType { get; set; }

        /// <summary>
        /// Only TableName is set. SAP's UserTablesMD.GetByKey also loads the table's description
        /// and type, which stay untouched here.
        /// </summary>
        public bool GetByKey(string tableName)
        {
            if (!myCompany.TableExists("@" + tableName)) return false;
            TableName = tableName;
            return true;
        }

        /// <summary>
        /// TableDescription and TableType are ignored, so every table gets just Code and Name.
        /// SAP's DI API stores both and lets the type decide the table's system columns.
        /// </summary>
        public int Add()
        {
            if (string.IsNullOrEmpty(TableName)) return myCompany.Fail(Company.ErrNotFound, "No TableName set");
            if (myCompany.TableExists("@" + TableName))
                return myCompany.Fail(Company.ErrExists, "User table @" + TableName + " already exists");
            try
            {
                myCompany.Execute("CREATE TABLE " + Company.Quote("@" + TableName) + " (Code TEXT PRIMARY KEY, Name TEXT)");
            }
            catch (SqliteException e)
            {
                return myCompany.Fail(Company.ErrDatabase, e.Message);
            }
            return 0;
        }
    }
}
