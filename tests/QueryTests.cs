/*
 * Tests reading @BXROOM through the data layer: typed getters and cursor moves on
 * BxDALSQLRecordset, BuildQueryString's text, the BxDALException for a bad statement, and
 * QueryDataTable filling a typed RoomTable. The static constructor seeds rooms Q1 to Q3, and
 * QRooms limits every query to them. The QueryDataTable theory runs both the XML path and
 * row-by-row reading by setting the static DoNotUseGetAsXML. It restores that flag and removes its
 * trace listener in finally, so later tests are unaffected.
 */
using System;
using System.Data;
using System.Linq;

using BxDALforSBODIAPI;
using BxExample;
using BxLibCore;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    public class QueryTests
    {
        private static readonly string QRooms = "Code LIKE " + BxCoreUtility.ToSQLString("Q%");

        /// <summary>
        /// Runs once, before the first test of the class. Q2 gets no cleaned-on date, which the
        /// DBNull check below relies on.
        /// </summary>
        static QueryTests()
        {
            TestCompany.SeedRoom("Q1", "Quiet", 1, 80.5, new DateTime(2026, 12, 1, 9, 30, 0), 1430);
            TestCompany.SeedRoom("Q2", "Quay", 2, 120.25, null, 900);
            TestCompany.SeedRoom("Q3", "Queen", 3, 99, new DateTime(2026, 11, 30), 1200);
        }

        [Fact]
        public void TheRecordsetReadsTypedFieldsAndMoves()
        {
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            try
            {
                // Flag is the constant 'Y', which GetFieldBool reads as true.
                using (var rs = (BxDALSQLRecordset)tx.GetRecordset("SELECT Code, U_Floor, U_Rate, U_CleanedOn, U_CheckIn, " + BxCoreUtility.ToSQLString("Y") + " AS Flag FROM [@BXROOM] WHERE " + QRooms + " ORDER BY Code"))
                {
                    Assert.Equal(3, rs.RecordCount());
                    Assert.Equal("Q1", rs.GetFieldString("Code"));
                    Assert.Equal(1, rs.GetFieldInt("U_Floor"));
                    Assert.Equal(1L, rs.GetFieldLong("U_Floor"));
                    Assert.Equal((short)1, rs.GetFieldShort("U_Floor"));
                    Assert.Equal(80.5, rs.GetFieldDouble("U_Rate"));
                    Assert.Equal(80.5m, rs.GetFieldDecimal("U_Rate"));
                    Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), rs.GetFieldDate("U_CleanedOn"));
                    // The check-in time seeded as 1430 comes back with the same SBODBFormat.
                    Assert.Equal(1430, rs.GetFieldTime("U_CheckIn").SBODBFormat);
                    Assert.True(rs.GetFieldBool("Flag"));
                    rs.MoveNext();
                    Assert.Equal("Q2", rs.GetFieldString("Code"));
                    rs.MoveLast();
                    Assert.Equal("Q3", rs.GetFieldString("Code"));
                    // Moving past the last row sets EoF; moving back before the first row sets
                    // BoF.
                    rs.MoveNext();
                    Assert.True(rs.EoF);
                    rs.MoveFirst();
                    rs.MovePrevious();
                    Assert.True(rs.BoF);
                }
            }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void BuildQueryStringBracketsNamesAndJoinsClauses()
        {
            // Names are bracketed and where clauses are joined with AND. A null array and an empty
            // array both leave their clause out, as the second case shows.
            Assert.Equal("SELECT [Code],[Name] FROM [T] WHERE a=1 AND b=2 GROUP BY Code HAVING COUNT(*)>1",
                BxDALSQLRecordset.BuildQueryString(new[] { "Code", "Name" }, new[] { "T" }, new[] { "a=1", "b=2" }, new[] { "Code" }, new[] { "COUNT(*)>1" }));
            Assert.Equal("SELECT [Code] FROM [T]", BxDALSQLRecordset.BuildQueryString(new[] { "Code" }, new[] { "T" }, null, new string[0], null));
        }

        [Fact]
        public void ABadStatementThrowsABxDALExceptionWithItsSQL()
        {
            BxSBODITransaction tx = TestCompany.Start();
            try
            {
                var ex = Assert.Throws<BxDALException>(() => tx.GetRecordset("SELECT Nothing\r\nFROM NoSuchTable"));
                // The line break in the statement is stored as a single space in SQLStatement.
                Assert.Equal("SELECT Nothing FROM NoSuchTable", ex.SQLStatement);
            }
            finally { tx.Rollback(); }
        }

        private static void AssertRooms(RoomTable t, params string[] codes)
        {
            // Checks both the order of the codes and that the filled rows carry no pending
            // changes.
            Assert.Equal(codes, t.Rows.Cast<DataRow>().Select(r => (string)r["Code"]).ToArray());
            Assert.All(t.Rows.Cast<DataRow>(), r => Assert.Equal(DataRowState.Unchanged, r.RowState));
        }

        /// <summary>
        /// Catches the warning that QueryDataTable writes when its XML path falls back.
        /// </summary>
        private class FallbackListener : System.Diagnostics.TraceListener
        {
            public int Fallbacks;
            public override void Write(string message) { }
            /// <summary>
            /// Only WriteLine is counted, and only for the fallback warning text.
            /// </summary>
            public override void WriteLine(string message) { if (message.Contains("GetAsXML() has failed")) Fallbacks++; }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void QueryDataTableFillsTheTypedTable(bool rowByRow)
        {
            // A static switch that every query in the process sees; it is reset to false in
            // finally.
            BxSBODIDALModule.DoNotUseGetAsXML = rowByRow;
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            var listener = new FallbackListener();
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                RoomTable t = tx.QueryDataTable<RoomTable>(QRooms, "Code DESC");
                AssertRooms(t, "Q3", "Q2", "Q1");
                DataRow q1 = t.Rows[2], q2 = t.Rows[1];
                Assert.Equal(80.5m, q1["U_Rate"]);
                Assert.Equal(1, q1["U_Floor"]);
                Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), q1["U_CleanedOn"]);
                // The check-in column is typed as short in RoomTable, so 1430 is compared as a
                // short.
                Assert.Equal((short)1430, q1["U_CheckIn"]);
                Assert.Equal(DBNull.Value, q2["U_CleanedOn"]);

                // Only Q1 and Q2 come back, so the third argument caps the number of rows taken in
                // that order.
                AssertRooms(tx.QueryDataTable<RoomTable>(QRooms, "Code", 2), "Q1", "Q2");
                AssertRooms(tx.QueryDataTable<RoomTable>(QRooms + " AND U_Floor > 1", "Code", true), "Q2", "Q3");
                // A full SELECT is accepted in place of a where clause.
                AssertRooms(tx.QueryDataTable<RoomTable>("SELECT Code, Name, U_Floor, U_Rate, U_CleanedOn, U_CheckIn FROM [@BXROOM] WHERE Code = " + BxCoreUtility.ToSQLString("Q2")), "Q2");
                // A null order and no matching row give an empty table.
                AssertRooms(tx.QueryDataTable<RoomTable>("Code = " + BxCoreUtility.ToSQLString("none"), null));
                Assert.Equal(0, listener.Fallbacks);
                // An answer whose table is not the typed table's falls back to reading row by row.
                Assert.Equal("Novak", tx.QueryDataTable<RoomTable>("SELECT lastName AS Code, firstName AS Name, empID AS U_Floor, NULL AS U_Rate, NULL AS U_CleanedOn, NULL AS U_CheckIn FROM OHEM").Rows[0]["Code"]);
                // The XML path writes the warning once here, while row-by-row reading never tries
                // it.
                Assert.Equal(rowByRow ? 0 : 1, listener.Fallbacks);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
                tx.Rollback();
                BxSBODIDALModule.DoNotUseGetAsXML = false;
            }
        }
    }
}
