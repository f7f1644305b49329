/*
 * Tests writing RoomTable rows into [@BXROOM] through the transaction, both by direct SQL (version
 * 1000000) and through the DI user table (800000). The tests also cover the refusal rules, the
 * rollback-only state after a DI user-table error, key-based updates of user fields, deletes, and
 * creating new user tables. Results are read straight from the company file with
 * TestCompany.Scalar. In the theory, codes carry a per-version prefix so that its two runs don't
 * collide in the shared file.
 */
using System;
using System.Data;

using BxDALforSBODIAPI;
using BxExample;
using BxLibCore;
using SAPbobsCOM;
using Xunit;

namespace BxDALforSBODIAPI.Tests
{
    public class UserTableTests
    {
        /// <summary>
        /// The column name is put into the SQL text as given; the result is null when there is no
        /// such row and DBNull when the value is NULL.
        /// </summary>
        private static object Room(string column, string code)
        {
            return TestCompany.Scalar("SELECT " + column + " FROM [@BXROOM] WHERE Code = @p0", code);
        }

        [Theory]
        [InlineData("1000000", "S")]  // direct SQL
        [InlineData("800000", "U")]   // the DI user table
        public void RowsAreInsertedUpdatedAndRemovedWithNullsWritten(string version, string prefix)
        {
            BxSBODITransaction tx = TestCompany.Start(version);
            var t = new RoomTable();
            // A NULL_Int floor is stored as NULL, which the first assertion checks.
            RoomRow r = t.AddRoom(prefix + "W1", "Write", BxCoreUtility.NULL_Int, 50.5m);
            // U_CheckIn holds a time as a short, here 1015.
            r["U_CheckIn"] = (short)1015;
            RoomRow gone = t.AddRoom(prefix + "W2", "Gone", 2, 60m);
            tx.UpdateUserTable(t);
            // AcceptChanges turns both added rows Unchanged, so after the edits below the second
            // UpdateUserTable sees r as modified and gone as unchanged.
            t.AcceptChanges();
            // An empty string is written as NULL, as the Name assertion shows.
            r["Name"] = "";
            r["U_Rate"] = 55m;
            r["U_CleanedOn"] = new DateTime(2026, 12, 2);
            tx.UpdateUserTable(t);
            tx.RemoveDataRow(gone);
            tx.Commit();

            Assert.Equal(DBNull.Value, Room("U_Floor", prefix + "W1"));
            Assert.Equal(DBNull.Value, Room("Name", prefix + "W1"));
            Assert.Equal(55.0, Convert.ToDouble(Room("U_Rate", prefix + "W1")));
            Assert.Equal(1015L, Room("U_CheckIn + 0", prefix + "W1"));
            Assert.Equal(new DateTime(2026, 12, 2), Room("U_CleanedOn", prefix + "W1"));
            // A null result means the W2 row no longer exists after RemoveDataRow.
            Assert.Null(Room("Code", prefix + "W2"));
        }

        [Fact]
        public void RowsWithATemporaryCodeOrWithoutTheRowMarkAreRefused()
        {
            BxSBODITransaction tx = TestCompany.Start();
            try
            {
                // A code that starts with TEMPORARY_CODE_MARK cannot be inserted, and the message
                // repeats the full code.
                var ex = Assert.Throws<Exception>(() => tx.InsertDataRow(new RoomTable().AddRoom(BxCoreUtility.TEMPORARY_CODE_MARK + "1", "New", 1, 1m)));
                Assert.Equal("Cannot insert a row with a temporary code:#TMP1", ex.Message);
                DataTable plain = new DataTable();
                plain.Columns.Add("Code");
                // A row of a plain DataTable, unlike a RoomRow, is refused for update.
                Assert.Throws<Exception>(() => tx.UpdateDataRow(plain.Rows.Add("X")));
                // On the direct-SQL path, these refusals do not stop the commit.
                tx.Commit();
            }
            finally { if (tx.InUse) tx.Rollback(); }
        }

        [Fact]
        public void ADIErrorOfTheUserTableMakesTheTransactionRollbackOnly()
        {
            BxSBODITransaction tx = TestCompany.Start("800000");
            try
            {
                var t = new RoomTable();
                var missing = t.AddRoom("DImissing", "Missing", 1, 1m);
                // On the DI path, updating a code that doesn't exist fails, and so does inserting
                // an existing code; after such an error Commit throws.
                var ex = Assert.Throws<Exception>(() => tx.UpdateDataRow(missing));
                Assert.StartsWith("Cannot find row for Code DImissing", ex.Message);
                tx.InsertDataRow(t.AddRoom("DI1", "First", 1, 1m));
                ex = Assert.Throws<Exception>(() => tx.InsertDataRow(new RoomTable().AddRoom("DI1", "Twice", 1, 1m)));
                Assert.StartsWith("Cannot Add to User Table BXROOM", ex.Message);
                Assert.Throws<Exception>(() => tx.Commit());
            }
            finally { tx.Rollback(); }
            // DI1 was inserted, but the Rollback removed it.
            Assert.Null(Room("Code", "DI1"));
        }

        [Fact]
        public void UserFieldsAreUpdatedByKeyAndTheTableDeleted()
        {
            TestCompany.SeedRoom("UF1", "One", 1, 10, null, 800);
            TestCompany.SeedRoom("UF2", "Two", 2, 20, null, 900);
            BxSBODITransaction tx = TestCompany.Start();
            // The first argument is a WHERE clause that selects the two seeded UF rooms.
            RoomTable t = tx.QueryDataTable<RoomTable>("Code LIKE " + BxCoreUtility.ToSQLString("UF%"), "Code");
            t.Rows[0]["U_Floor"] = 5;
            t.Rows[0]["Name"] = "Renamed";
            // Only the user fields are written, keyed by Code: the new floor is stored, while the
            // renamed Name is not.
            tx.UpdateUserFieldsInSBOTable(t, t.Columns["Code"]);
            tx.Commit();
            Assert.Equal(5L, Room("U_Floor", "UF1"));
            Assert.Equal("One", Room("Name", "UF1"));
            Assert.Equal(2L, Room("U_Floor", "UF2"));

            tx = TestCompany.Start();
            t.Rows[1].Delete();
            tx.DeleteUserTable(t);
            tx.Commit();
            Assert.Null(Room("Code", "UF1"));
            Assert.Equal("Two", Room("Name", "UF2"));
        }

        [Fact]
        public void UserTablesAreCreatedOnceAndFound()
        {
            // The Company object is taken before the Rollback and still used after it.
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            Company company = tx.Company;
            tx.Rollback();
            Assert.False(BxUtility.DoesUserTableExist(company, "BXNEW"));
            // A description longer than thirty characters is accepted, and the call returns true.
            Assert.True(BxUtility.CreateUserTable(company, "BXNEW", "A new table with a description over thirty", BoUTBTableType.bott_NoObject));
            Assert.True(BxUtility.DoesUserTableExist(company, "BXNEW"));
            // Creating an existing table again throws, and the message names the table.
            var ex = Assert.Throws<Exception>(() => BxUtility.CreateUserTable(company, "BXNEW", "Again", BoUTBTableType.bott_NoObject));
            Assert.StartsWith("Cannot create user table BXNEW:", ex.Message);
        }
    }
}
