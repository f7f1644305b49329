/*
 * Builds a throwaway company database in a fresh temp folder, then does table writes, a query and
 * a currency conversion inside one transaction of a BxSBODIDALModule. It commits, prints the
 * results and deletes the folder.
 */
using System;
using System.IO;

using BxDALforSBODIAPI;
using BxDALInterfaces;
using BxLibCore;

namespace BxExample
{
    /// <summary>
    /// A library caller: writes and reads rooms of a fresh stand-in company in one transaction,
    /// converts an amount, commits, and prints what came back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // A new GUID for each run keeps each run's folder and database apart.
            string server = Path.Combine(Path.GetTempPath(), "bxexample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(server);
            CompanyDatabase.Create(server, "SBODEMO");
            var dbParams = new BxDBConnectionParams(server, "SBODEMO", "manager", "", "ln_English", "sa", "");
            dbParams.SBOVersionCode = "1000000";

            var module = new BxSBODIDALModule(dbParams);
            var tx = (BxSBODITransaction)module.StartTransaction();

            var rooms = new RoomTable();
            rooms.AddRoom("101", "Garden room", 1, 80.5m);
            rooms.AddRoom("201", "Sea view", 2, 120m);
            tx.UpdateUserTable(rooms);
            // AcceptChanges marks both rows Unchanged, so after the rate change below only room
            // 201 is Modified when it goes to UpdateDataRow.
            rooms.AcceptChanges();
            rooms.Rows[1]["U_Rate"] = 135m;
            tx.UpdateDataRow(rooms.Rows[1]);

            try
            {
                // The code starts with TEMPORARY_CODE_MARK, so HasTemporaryCode is true for this
                // row; any exception from the insert is printed and the run goes on.
                tx.InsertDataRow(new RoomTable().AddRoom(BxCoreUtility.TEMPORARY_CODE_MARK + "1", "Not yet numbered", 3, 0m));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Refused: " + ex.Message);
            }

            // Filter and order are SQL fragments with bracketed column names, and the read happens
            // before Commit, inside the same transaction.
            RoomTable read = tx.QueryDataTable<RoomTable>("[U_Floor] >= 1", "[Code]");
            var converter = new BxSBOCurrencyConverter(tx.Company);
            decimal inLocal;
            converter.ConvertToLocalCurrency(100m, "USD", new DateTime(2026, 12, 1), out inLocal);
            tx.Commit();

            foreach (RoomRow r in read.Rows)
                Console.WriteLine("Room " + r["Code"] + " '" + r["Name"] + "' floor " + r["U_Floor"] + " rate " + r["U_Rate"]);
            Console.WriteLine("100 USD = " + inLocal + " " + converter.LocalCurrency);
            Directory.Delete(server, true);
        }
    }
}
