/*
 * Creates one temporary SQLite company file per test process and gives the tests helpers to open
 * it, start DAL transactions against it, seed rows and read values outside the DAL. The static
 * constructor runs once, before the first member is used. It creates a uniquely named temp folder,
 * lets CompanyDatabase.Create build the company file there, and then adds the reservation,
 * reservation-line and bill tables with one bill row. The assembly attribute runs tests one at a
 * time, because they all share this file and a transaction pool that refuses a second open
 * transaction.
 */
using System;
using System.IO;

using BxDALforSBODIAPI;
using BxExample;
using BxLibCore;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BxDALforSBODIAPI.Tests
{
    /// <summary>
    /// The one stand-in company that the process-wide pool serves to all tests.
    /// </summary>
    public static class TestCompany
    {
        public const string DB = "SBOTEST";
        /// <summary>
        /// A fresh GUID in the folder name gives each run its own empty directory; the same path is
        /// passed to the DAL as the server in Params.
        /// </summary>
        public static readonly string Server = Path.Combine(Path.GetTempPath(), "bxtests-" + Guid.NewGuid().ToString("N"));
        public static readonly string File;

        static TestCompany()
        {
            Directory.CreateDirectory(Server);
            // The directory must already exist here; File is set before Open is first called
            // below.
            File = CompanyDatabase.Create(Server, DB);
            // [@BXROOM] is not created here, yet SeedRoom inserts into it, so the file Create
            // returns must already contain that table.
            using (var con = Open())
            using (var cmd = new SqliteCommand(
                "CREATE TABLE [@BXRES] (Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100), U_Guest NVARCHAR(100));" +
                "CREATE TABLE [@BXRESL] (Code NVARCHAR(50), LineId INTEGER, U_Item NVARCHAR(50), U_Qty INTEGER);" +
                "CREATE TABLE [@BXBILL] (DocEntry INTEGER PRIMARY KEY, U_Guest NVARCHAR(100));" +
                "INSERT INTO [@BXBILL] VALUES (3, 'Horak');", con))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each call opens a new connection, and the caller must dispose it.
        /// </summary>
        public static SqliteConnection Open()
        {
            var con = new SqliteConnection("Data Source=" + File);
            con.Open();
            return con;
        }

        /// <summary>
        /// The version code picks the write path: UserTableTests pass "1000000" for direct SQL and
        /// "800000" for the DI user table.
        /// </summary>
        public static BxDBConnectionParams Params(string sboVersionCode = "1000000")
        {
            return new BxDBConnectionParams(Server, DB, "manager", "", "ln_English", "sa", "") { SBOVersionCode = sboVersionCode };
        }

        public static BxSBODITransaction Start(string sboVersionCode = "1000000", bool readOnly = false)
        {
            // StartTransaction returns the module's interface type; the cast exposes
            // InTransaction, InUse and the other members the tests check.
            return (BxSBODITransaction)new BxSBODIDALModule(Params(sboVersionCode)).StartTransaction(readOnly);
        }

        /// <summary>
        /// Puts a room straight into the company file, outside the DAL.
        /// </summary>
        public static void SeedRoom(string code, string name, int floor, double rate, DateTime? cleanedOn, int checkIn)
        {
            // The INSERT names no columns, so values must follow the table's column order: code,
            // name, floor, rate, cleaned-on date, check-in.
            using (var con = Open())
            using (var cmd = new SqliteCommand("INSERT INTO [@BXROOM] VALUES (@c, @n, @f, @r, @d, @t)", con))
            {
                cmd.Parameters.AddWithValue("@c", code);
                cmd.Parameters.AddWithValue("@n", name);
                cmd.Parameters.AddWithValue("@f", floor);
                cmd.Parameters.AddWithValue("@r", rate);
                // The cast to object gives both branches of ?: one type, and a missing date is
                // written as SQL NULL.
                cmd.Parameters.AddWithValue("@d", cleanedOn.HasValue ? (object)cleanedOn.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("@t", checkIn);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The INSERT of a room, run through the DAL's recordset.
        /// </summary>
        public static string InsertRoomSql(string code, string name)
        {
            // Values are quoted with ToSQLString, and the resulting text is exactly what
            // TransactionTests compare against the Statement column of BXAUDIT.
            return "INSERT INTO [@BXROOM] (Code, Name) VALUES (" + BxCoreUtility.ToSQLString(code) + ", " + BxCoreUtility.ToSQLString(name) + ")";
        }

        /// <summary>
        /// A value read straight from the company file, outside the DAL; args bind to @p0, @p1, ...
        /// </summary>
        public static object Scalar(string sql, params object[] args)
        {
            using (var con = Open())
            using (var cmd = new SqliteCommand(sql, con))
            {
                // Parameter names follow argument positions, so Scalar("... WHERE Code = @p0",
                // "T1") binds "T1" to @p0.
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                // Returns the first column of the first row, or null when no row matches; SQLite
                // returns COUNT(*) as long, which is why callers cast or compare with 1L.
                return cmd.ExecuteScalar();
            }
        }
    }
}
