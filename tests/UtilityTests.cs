/*
 * Tests BxUtility's static helpers and a few small DAL wrappers, mostly on fixed inputs. The tests
 * check column-type mapping between DataColumns and the UI and DI field types in both directions,
 * default values, conversion of recordset fields, structure cloning, language codes, paths, text
 * width, valid values and field metadata. Three tests use the shared company file: one reads a
 * seeded room through a read-only DI transaction, and one reads field metadata through a plain
 * ADO.NET transaction on a direct SQLite connection. The third reads employee picture paths from a
 * read-only transaction's Company.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using BxDALforADONET;
using BxDALforSBODIAPI;
using BxExample;
using BxLibCore;
using SAPbobsCOM;
using Xunit;
using UI = SAPbouiCOM.BoFieldsType;

namespace BxDALforSBODIAPI.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Builds a test column named U_X. MaxLength is set only for strings, because DataColumn
        /// accepts a non-negative MaxLength only on string columns. The optional subtype goes into
        /// the extended properties under EP_COLUMNSUBTYPE.
        /// </summary>
        private static DataColumn Column(Type type, string subType = null, int maxLength = -1)
        {
            var c = new DataColumn("U_X", type) { MaxLength = type == typeof(string) ? maxLength : -1 };
            if (subType != null) c.ExtendedProperties[BxCoreUtility.EP_COLUMNSUBTYPE] = subType;
            return c;
        }

        [Fact]
        public void ColumnTypesMapToUIAndDITypes()
        {
            var rooms = new RoomTable();
            // The expected arrays follow RoomTable's column order. The short time column U_CheckIn
            // shows as alphanumeric in the UI but maps to db_Date for DI.
            Assert.Equal(new[] { UI.ft_AlphaNumeric, UI.ft_AlphaNumeric, UI.ft_Integer, UI.ft_Float, UI.ft_Date, UI.ft_AlphaNumeric },
                rooms.Columns.Cast<DataColumn>().Select(BxUtility.GetSBOUITypeForDataColumnType).ToArray());
            // A string with MaxLength 300 maps to ft_Text in the UI and to db_Memo in DI.
            Assert.Equal(UI.ft_Text, BxUtility.GetSBOUITypeForDataColumnType(Column(typeof(string), null, 300)));
            Assert.Equal(UI.ft_Integer, BxUtility.GetSBOUITypeForDataColumnType(Column(typeof(short))));
            // A bool column has no mapping, so the call throws.
            Assert.Throws<Exception>(() => BxUtility.GetSBOUITypeForDataColumnType(Column(typeof(bool))));

            Assert.Equal(new[] { BoFieldTypes.db_Alpha, BoFieldTypes.db_Alpha, BoFieldTypes.db_Numeric, BoFieldTypes.db_Float, BoFieldTypes.db_Date, BoFieldTypes.db_Date },
                rooms.Columns.Cast<DataColumn>().Select(BxUtility.GetSBODITypeForDataColumnType).ToArray());
            Assert.Equal(BoFieldTypes.db_Memo, BxUtility.GetSBODITypeForDataColumnType(Column(typeof(string), null, 300)));
            Assert.Throws<Exception>(() => BxUtility.GetSBODITypeForDataColumnType(Column(typeof(bool))));

            // U_CheckIn carries the time subtype, which RoomTable sets on it.
            Assert.Equal(BoFldSubTypes.st_Time, BxUtility.GetSBODISubTypeForDataColumnType(rooms.Columns["U_CheckIn"]));
            Assert.Equal(BoFldSubTypes.st_None, BxUtility.GetSBODISubTypeForDataColumnType(rooms.Columns["Code"]));
            Assert.Equal(BoFldSubTypes.st_Price, BxUtility.GetSBODISubTypeForDataColumnType(Column(typeof(decimal), "BXSTPRICE")));
            Assert.Equal(BoFldSubTypes.st_None, BxUtility.GetSBODISubTypeForDataColumnType(Column(typeof(DateTime), "BXSTDATEFROM")));
            // An unknown subtype string throws, while BXSTDATEFROM on a DateTime column maps to
            // st_None.
            Assert.Throws<Exception>(() => BxUtility.GetSBODISubTypeForDataColumnType(Column(typeof(int), "BXSTODD")));

            // The reverse mapping gives short for db_Date with st_Time, the same type the cloned
            // U_CheckIn column has below.
            Assert.Equal(typeof(short), BxUtility.GetDataColumnTypeForSBODIType(BoFieldTypes.db_Date, BoFldSubTypes.st_Time));
            Assert.Equal(typeof(DateTime), BxUtility.GetDataColumnTypeForSBODIType(BoFieldTypes.db_Date, BoFldSubTypes.st_None));
            Assert.Equal(typeof(decimal), BxUtility.GetDataColumnTypeForSBODIType(BoFieldTypes.db_Float, BoFldSubTypes.st_Price));
            Assert.Equal(typeof(int), BxUtility.GetDataColumnTypeForSBODIType(BoFieldTypes.db_Numeric, BoFldSubTypes.st_None));
            Assert.Equal(typeof(string), BxUtility.GetDataColumnTypeForSBODIType(BoFieldTypes.db_Memo, BoFldSubTypes.st_None));
        }

        [Fact]
        public void DefaultValuesComeFromTheColumnItsValidValuesOrItsType()
        {
            // The type defaults are "0" for float, the text of NULL_Date for date, and "?" for
            // alpha.
            Assert.Equal("0", BxUtility.GetDefaultValueForType(BoFieldTypes.db_Float));
            Assert.Equal(BxCoreUtility.DateToString(BxCoreUtility.NULL_Date), BxUtility.GetDefaultValueForType(BoFieldTypes.db_Date));
            Assert.Equal("?", BxUtility.GetDefaultValueForType(BoFieldTypes.db_Alpha));

            DataColumn c = Column(typeof(string));
            // Order of precedence: an explicit DefaultValue wins, then the first valid value ("N"
            // for BxYesNo, "B" here); otherwise "?" when nulls are not allowed and "" when they
            // are.
            Assert.Equal("", BxUtility.GetDefaultValue(c));
            c.AllowDBNull = false;
            Assert.Equal("?", BxUtility.GetDefaultValue(c));
            c.ExtendedProperties[BxCoreUtility.EP_VALIDVALUES] = new BxYesNo();
            Assert.Equal("N", BxUtility.GetDefaultValue(c));
            c.ExtendedProperties[BxCoreUtility.EP_VALIDVALUES] = new BxValidValues { { "B", "Blue" }, { "R", "Red" } };
            Assert.Equal("B", BxUtility.GetDefaultValue(c));
            c.DefaultValue = "R";
            Assert.Equal("R", BxUtility.GetDefaultValue(c));
        }

        [Fact]
        public void RecordsetValuesBecomeADOValues()
        {
            // This room is seeded directly, so the read below sees raw database values.
            TestCompany.SeedRoom("M1", "Map", 4, 12.5, new DateTime(2026, 12, 3), 745);
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            try
            {
                // The cast to BxDALSQLRecordset exposes Fields for the conversion.
                using (var rs = (BxDALSQLRecordset)tx.GetRecordset("SELECT Name, U_Floor, U_Rate, U_CleanedOn, U_CheckIn FROM [@BXROOM] WHERE Code = " + BxCoreUtility.ToSQLString("M1")))
                {
                    // The conversion gives int for the floor, decimal for the rate and short for
                    // the check-in time.
                    Assert.Equal(new object[] { "Map", 4, 12.5m, new DateTime(2026, 12, 3), (short)745 },
                        Enumerable.Range(0, 5).Select(i => BxUtility.GetADODataValueFromSBOValue(rs.Fields.Item(i))).ToArray());
                }
            }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void TablesAreClonedAndTypedForUserTableCreation()
        {
            // The clone takes the new table name and keeps U_CheckIn as a short time column.
            DataTable copy = BxUtility.CloneDataTableStructure(new RoomTable(), "COPY");
            Assert.Equal("COPY", copy.TableName);
            Assert.Equal(typeof(short), copy.Columns["U_CheckIn"].DataType);
            Assert.True(BxCoreUtility.IsTimeColumn(copy.Columns["U_CheckIn"]));

            // With no EP_UDOTABLETYPE the table is bott_NoObject; each UDO table type maps to its
            // own user-table type.
            Assert.Equal(BoUTBTableType.bott_NoObject, BxUtility.GetUTType(copy));
            foreach (var kind in new[] { Tuple.Create(BxCoreUtility.UDOTABLETYPE_MasterData, BoUTBTableType.bott_MasterData),
                Tuple.Create(BxCoreUtility.UDOTABLETYPE_MasterDataLines, BoUTBTableType.bott_MasterDataLines),
                Tuple.Create(BxCoreUtility.UDOTABLETYPE_Document, BoUTBTableType.bott_Document),
                Tuple.Create(BxCoreUtility.UDOTABLETYPE_DocumentLines, BoUTBTableType.bott_DocumentLines) })
            {
                copy.ExtendedProperties[BxCoreUtility.EP_UDOTABLETYPE] = kind.Item1;
                Assert.Equal(kind.Item2, BxUtility.GetUTType(copy));
            }
        }

        [Fact]
        public void LanguagesMapToCulturesAndNamesAreJoined()
        {
            Assert.Equal("de-DE", BxUtility.GetCultureString(SBODIVVLanguageEnum.ln_German));
            // Slovenian maps to en-US. Only "ln_Czech_Cz" resolves to Czech, while "ln_Czech" and
            // null both fall back to ln_English.
            Assert.Equal("en-US", BxUtility.GetCultureString(SBODIVVLanguageEnum.ln_Slovenian));
            Assert.Equal(SBODIVVLanguageEnum.ln_Czech, BxUtility.GetSAPLangForString("ln_Czech_Cz"));
            Assert.Equal(SBODIVVLanguageEnum.ln_English, BxUtility.GetSAPLangForString("ln_Czech"));
            Assert.Equal(SBODIVVLanguageEnum.ln_English, BxUtility.GetSAPLangForString(null));
            // With an empty middle name the result is "Last, First", with no trailing space.
            Assert.Equal("Novak, Jan", BxUtility.ConcatenateFullName("Jan", "", "Novak", SBODIVVLanguageEnum.ln_Czech));
            Assert.Equal("Novak, Jan Maria", BxUtility.ConcatenateFullName("Jan", "Maria", "Novak", SBODIVVLanguageEnum.ln_Czech));
        }

        [Fact]
        public void ImagePathsHangOnTheBitMapPath()
        {
            BxSBODITransaction tx = TestCompany.Start(readOnly: true);
            try
            {
                Company c = tx.Company;
                // Setting BitMapPath on the Company is all that the path helpers below build on.
                c.BitMapPath = "/sbo/bmp";
                Assert.Equal("/sbo/bmp", BxUtility.PathGetFullSBOBitMapDir(c));
                Assert.Equal(Path.Combine("/sbo/bmp", "treeviewimg", "backreport.bmp"), BxUtility.PathGetFullBackReportPath(c));
                Assert.Equal(Path.Combine("treeviewimg", "a.bmp"), BxUtility.PathGetRelativeBxImagePath(c, "a.bmp"));
                // A known employee's picture file is joined to the bitmap folder; for an unknown
                // employee the folder alone is returned.
                Assert.Equal(Path.Combine("/sbo/bmp", "novak.jpg"), BxUtility.GetEmployeePicturePath(c, tx, "1"));
                Assert.Equal("/sbo/bmp", BxUtility.GetEmployeePicturePath(c, tx, "99"));
            }
            finally { tx.Rollback(); }
        }

        [Fact]
        public void TextIsMeasuredInTheSBOFont()
        {
            Assert.Equal(BxUtility.SBO_DEFAULT_SIZE, BxUtility.GetSBOFont().Size);
            // Empty text measures 0, and a longer text in the same font measures wider.
            Assert.Equal(0, BxUtility.TextWidth(""));
            Assert.True(BxUtility.TextWidth("Reception") > BxUtility.TextWidth("Rec"));
        }

        [Fact]
        public void ValidValuesAreCopiedAndWritten()
        {
            var vv = new ValidValues();
            vv.Add("1", "One");
            vv.Add("2", "Two");
            // Copying keeps the entries in their original order.
            Assert.Equal(new[] { "1=One", "2=Two" }, BxDALValidValues.NewBxValidValues(vv).Select(v => v.Key + "=" + v.Value));
            var md = new UserFieldsMD { Name = "Floor", TableName = "@BXROOM", Type = BoFieldTypes.db_Numeric, Size = 2, Mandatory = BoYesNoEnum.tYES };
            // Each valid value is filled in and then appended with Add.
            foreach (var v in vv) { md.ValidValues.Value = v.Value; md.ValidValues.Description = v.Description; md.ValidValues.Add(); }
            Assert.Equal(new[] { "1=One", "2=Two" }, BxDALValidValues.NewBxValidValues(md.ValidValues).Select(v => v.Key + "=" + v.Value));
            // A null source gives an empty collection, not null.
            Assert.Empty(BxDALValidValues.NewBxValidValues((ValidValuesMD)null));
            Assert.Equal("{1=One,2=Two}", BxUtility.ToString(md.ValidValues));
            Assert.Equal("{}", BxUtility.ToString((ValidValuesMD)null));
            // Properties are listed alphabetically, with the valid values in braces.
            Assert.Equal("{DefaultValue=, Description=, EditSize=0, LinkedTable=, Mandatory=tYES, Name=Floor, Size=2, SubType=st_None, TableName=@BXROOM, Type=db_Numeric, ValidValues={1=One,2=Two}}",
                BxUtility.UserFieldsMDToString(md));
            md.Type = BoFieldTypes.db_Float;
            // After the type becomes db_Float, ValidValues prints as empty.
            Assert.EndsWith("Type=db_Float, ValidValues=}", BxUtility.UserFieldsMDToString(md));
        }

        [Fact]
        public void ValidValuesAndFieldIDsAreReadFromTheUserFieldTables()
        {
            // A plain ADO.NET transaction on a direct SQLite connection is enough for these
            // metadata reads.
            using (var con = TestCompany.Open())
            using (var tr = new BxADONETTransaction(con))
            {
                int maxVV, columnIndex;
                BxValidValues floors = BxUtility.GetValidValuesForColumn("@BXROOM", "Floor", tr, out maxVV, out columnIndex);
                Assert.Equal(new[] { "1=Ground floor", "2=First floor" }, floors.Select(v => v.Key + "=" + v.Value));
                // For Floor, which has two values, the out values are maxVV 1 and columnIndex 0.
                Assert.Equal(new[] { 1, 0 }, new[] { maxVV, columnIndex });
                Assert.Empty(BxUtility.GetValidValuesForColumn("@BXROOM", "Rate", tr, out maxVV, out columnIndex));
                // Rate has no valid values, so the result is empty, with maxVV -1 and columnIndex
                // 1.
                Assert.Equal(new[] { -1, 1 }, new[] { maxVV, columnIndex });
                Assert.Null(BxUtility.GetValidValuesForColumn("@BXROOM", "None", tr, out maxVV, out columnIndex));
                // An unknown field returns null, and both out values are -1.
                Assert.Equal(new[] { -1, -1 }, new[] { maxVV, columnIndex });
                // U_Rate's field ID is 1, the same as the columnIndex reported for Rate; an
                // unknown alias gives -1.
                Assert.Equal(1, BxUtility.FieldIDGetByTableNameFieldalias(tr, "@BXROOM", "U_Rate"));
                Assert.Equal(-1, BxUtility.FieldIDGetByTableNameFieldalias(tr, "@BXROOM", "U_None"));
            }
        }

        [Fact]
        public void KeyTagsAndYesNoAreRead()
        {
            Assert.Equal("5", BxUtility.GetBusinessObjectKeyTagValue("<DocumentParams><DocEntry>5</DocEntry></DocumentParams>", "DocEntry"));
            Assert.Null(BxUtility.GetBusinessObjectKeyTagValue("<DocumentParams />", "DocEntry"));
            // A missing tag gives null, but an empty string is not valid XML and throws.
            Assert.Throws<Exception>(() => BxUtility.GetBusinessObjectKeyTagValue("", "DocEntry"));
            Assert.True(BxDALYesNo.FromSBOType(BoYesNoEnum.tYES));
            Assert.False(BxDALYesNo.FromSBOType(BoYesNoEnum.tNO));
            Assert.Equal(BoYesNoEnum.tNO, BxDALYesNo.ToSBOType(false));
        }
    }
}
