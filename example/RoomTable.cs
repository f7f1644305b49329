/*
 * Defines the typed user table BXROOM. Because it implements BxIUserTable, QDBTableName writes it
 * as [@BXROOM], and the two overrides make NewRow return the RoomRow objects that AddRoom fills.
 */
using System;
using System.Data;

using BxDALInterfaces;
using BxLibCore;

namespace BxExample
{
    /// <summary>
    /// The caller's typed user table @BXROOM.
    /// </summary>
    public class RoomTable : DataTable, BxIUserTable
    {
        public RoomTable() : base("BXROOM")
        {
            DataColumn code = Columns.Add("Code", typeof(string));
            Columns.Add("Name", typeof(string));
            Columns.Add("U_Floor", typeof(int));
            Columns.Add("U_Rate", typeof(decimal));
            Columns.Add("U_CleanedOn", typeof(DateTime));
            // The BXSTTIME subtype makes IsTimeColumn true for this short column, which holds a
            // time as its HHMM number.
            Columns.Add("U_CheckIn", typeof(short)).ExtendedProperties[BxCoreUtility.EP_COLUMNSUBTYPE] = "BXSTTIME";
            // GenerateUpdateSQLStatementForDataRow needs this key on Code and throws without one;
            // Rows.Add refuses a duplicate code.
            PrimaryKey = new[] { code };
        }

        public RoomRow AddRoom(string code, string name, int floor, decimal rate)
        {
            RoomRow row = (RoomRow)NewRow();
            row["Code"] = code;
            row["Name"] = name;
            row["U_Floor"] = floor;
            row["U_Rate"] = rate;
            Rows.Add(row);
            return row;
        }

        protected override Type GetRowType()
        {
            return typeof(RoomRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new RoomRow(builder);
        }
    }

    public class RoomRow : DataRow, BxIDataRow
    {
        internal RoomRow(DataRowBuilder builder) : base(builder)
        {
        }
    }
}
