using System;
using System.IO;

using Mono.Data.Sqlite;

namespace BxExample
{
    /// <summary>
    /// Makes a fresh stand-in company database: the SQLite file Server/CompanyDB.db, holding the
    /// audit table and the seed.
    /// </summary>
    public static class CompanyDatabase
    {
        public static string Create(string server, string companyDB)
        {
            string file = Path.Combine(server, companyDB + ".db");
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            using (var con = new SqliteConnection("Data Source=" + file))
            {
                con.Open();
                foreach (string script in new[] { "TxAudit.sql", "seed.sql" })
                    using (var cmd = new SqliteCommand(File.ReadAllText(Path.Combine(dir, script)), con))
                        cmd.ExecuteNonQuery();
            }
            return file;
        }
    }
}
