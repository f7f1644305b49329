/*
 * Declares two UDOs over DataTables and tests BxUDODIAdapter's Add, GetByParams and Update on
 * them: reservation master data with a lines table, and a bill document keyed by DocEntry. Each
 * Def class supplies the UDO code, the object type, fresh empty table shapes and a factory for its
 * record class. Each record class holds one main DataRow and child tables built from the same
 * static builders, so the record's columns always match the Def's tables. The tables behind both
 * UDOs, and bill 3 that the document test reads, are created in TestCompany's static constructor.
 */
using System.Data;
using System.Linq;

using BxDALforSBODIAPI;
using BxLibCore;
using SAPbobsCOM;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    /// <summary>
    /// The UDO BXRES: a reservation (@BXRES) with its lines (@BXRESL).
    /// </summary>
    public class ReservationDef : BxUDODIAdapter.TxUDODef
    {
        /// <summary>
        /// Builds a new table on every call; ReservationDef.MainTable and Reservation's row both
        /// use it, so they share the same column layout.
        /// </summary>
        public static DataTable NewMain()
        {
            var t = new DataTable("BXRES");
            t.Columns.Add("Code");
            t.Columns.Add("Name");
            t.Columns.Add("U_Guest");
            return t;
        }

        public static DataTable NewLines()
        {
            var t = new DataTable("BXRESL");
            t.Columns.Add("Code");
            // LineId and U_Qty are typed int, and the other columns default to string.
            t.Columns.Add("LineId", typeof(int));
            t.Columns.Add("U_Item");
            t.Columns.Add("U_Qty", typeof(int));
            return t;
        }

        public override string UDOCode { get { return "BXRES"; } }
        public override BoUDOObjType ObjectType { get { return BoUDOObjType.boud_MasterData; } }
        /// <summary>
        /// A new table is returned on each access, so no two callers share one instance.
        /// </summary>
        public override DataTable MainTable { get { return NewMain(); } }
        public override DataTable[] ChildTables { get { return new[] { NewLines() }; } }
        public override BxUDODIAdapter.TxUDORecord NewUDORecord() { return new Reservation(); }
    }

    public class Reservation : BxUDODIAdapter.TxUDORecord
    {
        /// <summary>
        /// NewRow makes a row with the table's columns but does not add it to the table, so the
        /// record owns a detached row.
        /// </summary>
        private readonly DataRow myMain = ReservationDef.NewMain().NewRow();
        private readonly DataTable[] myLines = { ReservationDef.NewLines() };

        public override BxUDODIAdapter.TxUDODef UDODef { get { return new ReservationDef(); } }
        public override DataRow MainRow { get { return myMain; } }
        public override DataTable[] ChildRows { get { return myLines; } }
    }

    /// <summary>
    /// The document UDO BXBILL (@BXBILL), keyed by DocEntry.
    /// </summary>
    public class BillDef : BxUDODIAdapter.TxUDODef
    {
        public override string UDOCode { get { return "BXBILL"; } }
        public override BoUDOObjType ObjectType { get { return BoUDOObjType.boud_Document; } }
        public override DataTable MainTable { get { return Bill.NewMain(); } }
        /// <summary>
        /// An empty array, since bills have no line table.
        /// </summary>
        public override DataTable[] ChildTables { get { return new DataTable[0]; } }
        public override BxUDODIAdapter.TxUDORecord NewUDORecord() { return new Bill(); }
    }

    public class Bill : BxUDODIAdapter.TxUDORecord
    {
        public static DataTable NewMain()
        {
            var t = new DataTable("BXBILL");
            t.Columns.Add("DocEntry", typeof(int));
            t.Columns.Add("U_Guest");
            return t;
        }

        private readonly DataRow myMain = NewMain().NewRow();

        public override BxUDODIAdapter.TxUDODef UDODef { get { return new BillDef(); } }
        public override DataRow MainRow { get { return myMain; } }
        public override DataTable[] ChildRows { get { return new DataTable[0]; } }
    }

    public class UDOTests
    {
        private static string Lines(Reservation r)
        {
            // Formats each line as "LineId:ItemxQty", joined with spaces; for example, a line with
            // 1, Breakfast and 2 gives "1:Breakfastx2".
            return string.Join(" ", r.ChildRows[0].Rows.Cast<DataRow>().Select(l => l["LineId"] + ":" + l["U_Item"] + "x" + l["U_Qty"]));
        }

        [Fact]
        public void ARecordIsAddedReadAndItsLinesKeptChangedRemovedAndAdded()
        {
            BxSBODITransaction tx = TestCompany.Start();
            try
            {
                var r = new Reservation();
                r.MainRow["Code"] = "7";
                r.MainRow["U_Guest"] = "Novak";
                r.ChildRows[0].Rows.Add(null, null, "Breakfast", 2);
                r.ChildRows[0].Rows.Add(null, null, "Parking", 1);
                r.ChildRows[0].Rows.Add(null, null, "Spa", 3);
                BxUDODIAdapter.Add(tx, r);

                // Master data is read by its Code string; the document test passes the int
                // DocEntry instead.
                Reservation read = BxUDODIAdapter.GetByParams<Reservation>(tx, "7");
                Assert.Equal("Novak", read.MainRow["U_Guest"]);
                Assert.Equal("1:Breakfastx2 2:Parkingx1 3:Spax3", Lines(read));

                DataTable lines = read.ChildRows[0];
                lines.Rows[0]["U_Qty"] = 4;
                lines.Rows.RemoveAt(1);
                lines.Rows.Add("7", null, "Late checkout", 1);
                read.MainRow["U_Guest"] = "Novakova";
                BxUDODIAdapter.Update(tx, read);

                Reservation again = BxUDODIAdapter.GetByParams<Reservation>(tx, "7");
                Assert.Equal("Novakova", again.MainRow["U_Guest"]);
                Assert.Equal("1:Breakfastx4 3:Spax3 4:Late checkoutx1", Lines(again));
                tx.Commit();
            }
            finally { if (tx.InUse) tx.Rollback(); }
        }

        [Fact]
        public void ADocumentIsReadByItsDocEntry()
        {
            // A read-only transaction is ended with Rollback, which returns it to the pool.
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            try { Assert.Equal("Horak", BxUDODIAdapter.GetByParams<Bill>(tx, 3).MainRow["U_Guest"]); }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void AMissingRecordReadsEmptyAndCannotBeUpdated()
        {
            BxSBODITransaction tx = TestCompany.Start();
            try
            {
                // A code that doesn't exist reads back as an empty record with no lines, not as
                // null; only Update then refuses it, naming the code.
                Reservation none = BxUDODIAdapter.GetByParams<Reservation>(tx, "none");
                Assert.Equal(0, none.ChildRows[0].Rows.Count);
                none.MainRow["Code"] = "none";
                var ex = Assert.Throws<System.Exception>(() => BxUDODIAdapter.Update(tx, none));
                Assert.Equal("Cannot update UDO record, doesn't exist! none", ex.Message);
            }
            finally { tx.Rollback(); }
        }
    }
}
