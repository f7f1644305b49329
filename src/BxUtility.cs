/*
 * Static helpers that connect SAP Business One DI API and UI API objects with ADO.NET DataTable
 * columns and with this library's connection parameters. Column metadata goes from type strings
 * read off a DataColumn into DI field types and subtypes, and comes back through
 * GetDataColumnTypeForSBODIType and GetADODataValueFromSBOValue when DI values are read into
 * ADO.NET rows. Connection settings go from a connected Company into BxDBConnectionParams through
 * ConstructDbConnectionParams and SetDBServerType. They return to a new Company through
 * ConnectDICompany, where the language is stored as the enum member's name and parsed back by
 * GetSAPLangForString. Path helpers all build on Company.BitMapPath and the treeviewimg subfolder,
 * and the user-table helpers turn non-zero DI return codes into exceptions.
 */
using System;
using System.Data;
using System.Xml;
using BxDALforADONET;
using BxDALInterfaces;
using BxLibCore;

using SAPbobsCOM;
using TxDataSets;

namespace BxDALforSBODIAPI
{
    /// <summary>
    /// Provides utility methods working with the DALs. This class is broker-independent
    /// </summary>
    public class BxUtility : BxCoreUtility
    {
        /// <summary>
        /// GetCultureString returns one of these culture names for a DI language, and en-US is the
        /// fallback for every language that has no case there.
        /// </summary>
        public const string CultureStringCzech = "cs-CZ";
        public const string CultureStringDefault = "en-US";
        public const string CultureStringGerman = "de-DE";
        public const string CultureStringHungarian = "hu-HU";
        public const string CultureStringDutch = "nl-NL";
        public const string CultureStringFrench = "fr-FR";
        public const string CultureStringSpanishLa = "es-MX";
        public const string CultureStringItalian = "it-IT";
        public const string CultureStringPortugueseBr = "pt-BR";
        public const string CultureStringPortuguese = "pt-PT";
        public const string CultureStringRussian = "ru-RU";
        public const string CultureStringJapanese = "ja-JP";
        public const string CultureStringChinese = "zh-CHT";
        public const string CultureStringChineseSimplified = "zh-CHS";
        public const string CultureStringPolish = "pl-PL";
        public const string CultureStringHebrew = "he-IL";
        public const string CultureStringTurkish = "tr-TR";
        public const string CultureStringCroatian = "hr-HR";
        public const string CultureStringSlovenian = "sl-SI";
        // Update values if there are new versions of SBO
        private const Int32 BoDataServerTypes_dst_MSSQL2016 = 10;
        /// <summary>
        /// These integers are cast to BoDataServerTypes in both SetDBServerType and
        /// ConnectDICompany, so each must match the value the SDK reports for the server type in
        /// its name, or the two mappings stop agreeing.
        /// </summary>
        private const Int32 BoDataServerTypes_dst_MSSQL2017 = 11;
        private const Int32 BoDataServerTypes_dst_MSSQL2019 = 15;
        private const Int32 BoDataServerTypes_dst_MSSQL2022 = 17;

        /// <summary>
        /// The limit does two jobs: a text column whose MaxLength exceeds it becomes ft_Text
        /// instead of ft_AlphaNumeric, and valid-value keys read from UFD1 are cut to this many
        /// characters.
        /// </summary>
        public const int MAXLENGTH_ValidValue = 254;

        #region methods depending on the SDK

        /// <summary>
        /// concatenates the name in SAP notation: Lastname, Firstname Midddlename
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="middleName"></param>
        /// <param name="lastName"></param>
        /// <returns></returns>
        public static string ConcatenateFullName(
            string firstName,
            string middleName,
            string lastName,
            SBODIVVLanguageEnum language
        )
        {
            // The result is always "Last, First" plus " Middle" when the middle name is not the
            // empty string; for first "A", middle "B", last "C" it is "C, A B", and with middle ""
            // it is "C, A". The language argument does not affect the result.
            string res = "";
            res = lastName + ", " + firstName + ( middleName == "" ? "" : " " + middleName );
            return res;
        }

        public static string GetCultureString(SBODIVVLanguageEnum language)
        {
            // Only the languages listed here get their own culture; ln_English and any other value
            // fall through to en-US.
            switch ( language )
            {
                case SBODIVVLanguageEnum.ln_Czech:
                    return CultureStringCzech;
                case SBODIVVLanguageEnum.ln_German:
                    return CultureStringGerman;
                case SBODIVVLanguageEnum.ln_Hungarian:
                    return CultureStringHungarian;
                case SBODIVVLanguageEnum.ln_French:
                    return CultureStringFrench;
                case SBODIVVLanguageEnum.ln_Dutch:
                    return CultureStringDutch;
                case SBODIVVLanguageEnum.ln_Spanish_La:
                    return CultureStringSpanishLa;
                case SBODIVVLanguageEnum.ln_Italian:
                    return CultureStringItalian;
                case SBODIVVLanguageEnum.ln_Portuguese_Br:
                    return CultureStringPortugueseBr;
                case SBODIVVLanguageEnum.ln_Portuguese:
                    return CultureStringPortuguese;
                case SBODIVVLanguageEnum.ln_Russian:
                    return CultureStringRussian;
                case SBODIVVLanguageEnum.ln_Japanese:
                    return CultureStringJapanese;
                case SBODIVVLanguageEnum.ln_TrdtnlChinese_Hk:
                    return CultureStringChinese;
                case SBODIVVLanguageEnum.ln_Chinese:
                    return CultureStringChineseSimplified;
                case SBODIVVLanguageEnum.ln_Polish:
                    return CultureStringPolish;
                case SBODIVVLanguageEnum.ln_Hebrew:
                    return CultureStringHebrew;
                case SBODIVVLanguageEnum.ln_Turkish:
                    return CultureStringTurkish;
            }
            return CultureStringDefault;
        }
        
        public static SBODIVVLanguageEnum GetSAPLangForString(string language)
        {
            // Takes the enum member's name as produced by SBODIVVLanguageEnum.ToString(), as
            // stored by ConstructDbConnectionParams, and turns it back into the enum. The string
            // "ln_Czech_Cz" is matched here for Czech.
            switch (language)
            {
                case "ln_Czech_Cz":
                    return SBODIVVLanguageEnum.ln_Czech;
                case "ln_Hungarian":
                    return SBODIVVLanguageEnum.ln_Hungarian;
                case "ln_English":
                    return SBODIVVLanguageEnum.ln_English;
                case "ln_German":
                    return SBODIVVLanguageEnum.ln_German;
                case "ln_French":
                    return SBODIVVLanguageEnum.ln_French;
                case "ln_Dutch":
                    return SBODIVVLanguageEnum.ln_Dutch;
                case "ln_Spanish_La":
                    return SBODIVVLanguageEnum.ln_Spanish_La;
                case "ln_Italian":
                    return SBODIVVLanguageEnum.ln_Italian;
                case "ln_Portuguese":
                    return SBODIVVLanguageEnum.ln_Portuguese;
                case "ln_Portuguese_Br":
                    return SBODIVVLanguageEnum.ln_Portuguese_Br;
                case "ln_Russian":
                    return SBODIVVLanguageEnum.ln_Russian;
                case "ln_Japanese":
                    return SBODIVVLanguageEnum.ln_Japanese;
                case "ln_TrdtnlChinese_Hk":
                    return SBODIVVLanguageEnum.ln_TrdtnlChinese_Hk;
                case "ln_Chinese":
                    return SBODIVVLanguageEnum.ln_Chinese;
                case "ln_Polish":
                    return SBODIVVLanguageEnum.ln_Polish;
                case "ln_Hebrew":
                    return SBODIVVLanguageEnum.ln_Hebrew;
                case "ln_Turkish":
                    return SBODIVVLanguageEnum.ln_Turkish;
                // Croatian and Slovenian strings map to English, as do unrecognised strings and
                // null, which reach the final return.
                case "ln_Croatian":
                    return SBODIVVLanguageEnum.ln_English;
                case "ln_Slovenian":
                    return SBODIVVLanguageEnum.ln_English;
            }
            return SBODIVVLanguageEnum.ln_English;
        }

        public static BxDBConnectionParams ConstructDbConnectionParams(
            SAPbobsCOM.Company company,
            string saUser,
            string saPassword
        )
        {
            // Copies the live connection's server, database, credentials and language name into a
            // new parameter object, then copies the server type across, so ConnectDICompany can
            // later rebuild an equivalent connection.
            BxDBConnectionParams dbConnPars = new BxDBConnectionParams(
                                company.Server,
                                company.CompanyDB,
                                company.UserName,
                                company.Password,
                                company.language.ToString(),
                                saUser,
                                saPassword
                            );
            SetDBServerType(company, dbConnPars);
            return dbConnPars;
        }

        public static BxDBConnectionParams ConstructDbConnectionParams(
            SAPbobsCOM.Company company,
            string saUser,
            string saPassword,
            int timeout
        )
        {
            // Same as the overload above, except that the timeout is also passed to the
            // BxDBConnectionParams constructor.
            BxDBConnectionParams dbConnPars = new BxDBConnectionParams(
                                company.Server,
                                company.CompanyDB,
                                company.UserName,
                                company.Password,
                                company.language.ToString(),
                                saUser,
                                saPassword,
                                timeout
                            );
            SetDBServerType(company, dbConnPars);
            return dbConnPars;
        }

        public static void SetDBServerType( SAPbobsCOM.Company company, BxDBConnectionParams dbConnPars )
        {
            // MSSQL 2005 to 2022 and HANA are copied across. Any other DI server type leaves
            // dbConnPars.DbServerType unchanged.
            switch ( company.DbServerType )
            {
                case BoDataServerTypes.dst_MSSQL2008:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2008;
                    break;
                case BoDataServerTypes.dst_HANADB:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_HANA;
                    break;
                case BoDataServerTypes.dst_MSSQL2005:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2005;
                    break;
                case BoDataServerTypes.dst_MSSQL2012:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2012;
                    break;
                // The last four cases compare against integer constants cast to the enum instead
                // of named enum members.
                case (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2016:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2016;
                    break;
                case (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2017:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2017;
                    break;
                case (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2019:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2019;
                    break;
                case (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2022:
                    dbConnPars.DbServerType = BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2022;
                    break;
            }
        }

        public static SAPbouiCOM.BoFieldsType GetSBOUITypeForDataColumnType(DataColumn col)
        {
            // Starts as ft_NotDefined but every branch either overwrites it or throws, so that
            // value is never returned.
            SAPbouiCOM.BoFieldsType type = SAPbouiCOM.BoFieldsType.ft_NotDefined;
            Type dataType = col.DataType;
            // The branches are tested in order, so the first matching DATACOLUMNTYPE_* constant
            // decides the UI field type.
            if ( dataType == DATACOLUMNTYPE_TEXT )
            {
                // Maximum length of AlphaNumeric in formatted search is 254
                if ( col.MaxLength > MAXLENGTH_ValidValue )
                {
                    type = SAPbouiCOM.BoFieldsType.ft_Text;
                }
                else
                {
                    // A DataColumn whose MaxLength was never set reports -1, so it also lands here
                    // as ft_AlphaNumeric; a MaxLength of 300 would give ft_Text.
                    type = SAPbouiCOM.BoFieldsType.ft_AlphaNumeric;
                }
            }
            else if ( dataType == DATACOLUMNTYPE_INTEGER )
            {
                type = SAPbouiCOM.BoFieldsType.ft_Integer;
            }
            else if ( dataType == DATACOLUMNTYPE_TIME )
            {
                // Columns of the time data type are further split by IsTimeColumn: those it
                // accepts are shown as alphanumeric, the rest as integers.
                if ( IsTimeColumn( col ) )
                {
                    type = SAPbouiCOM.BoFieldsType.ft_AlphaNumeric;
                }
                else
                {
                    type = SAPbouiCOM.BoFieldsType.ft_Integer;
                }
            }
            else if ( dataType == DATACOLUMNTYPE_DECIMAL )
            {
                type = SAPbouiCOM.BoFieldsType.ft_Float;
            }
            else if ( dataType == DATACOLUMNTYPE_DATE )
            {
                type = SAPbouiCOM.BoFieldsType.ft_Date;
            } 
            else throw new Exception("Unknown column type: " + dataType.ToString());
            return type;
        }

        public static string GetDefaultValueForType(BoFieldTypes type)
        {
            // Float and numeric give "0", dates give the string form of NULL_Date, and alpha, memo
            // or any other type give "?".
            switch ( type )
            {
                case BoFieldTypes.db_Float:
                case BoFieldTypes.db_Numeric:
                    return "0";
                case BoFieldTypes.db_Date:
                    return DateToString(NULL_Date);
                default:
                    return "?";
            }
        }


        public static string GetDefaultValue( DataColumn field )
        {
            // DataColumn.DefaultValue is DBNull.Value when no default was set, and its ToString()
            // is the empty string, so val is empty in that case.
            string val = field.DefaultValue.ToString();
            // Nullable columns return their default as is, even when it is empty; only
            // non-nullable columns with an empty default get a substitute value.
            if ( ! field.AllowDBNull )
            {
                if ( IsEmpty(val) )
                {
                    BxValidValues validValues = ValidValues(field);
                    if ( validValues != null )
                    {
                        // A yes/no value list defaults to "N"; any other list defaults to its
                        // first key, so the order of the valid values matters.
                        if ( validValues is BxYesNo )
                        {
                            return "N";
                        }
                        else
                        {
							return validValues.GetKey( 0 ).ToString();
                        }
                    }
                    else
                    {
                        // With no valid values the default comes from the DI type; for example, a
                        // non-nullable float column with no default yields "0".
                        return GetDefaultValueForType(GetSBODITypeForDataColumnType(field));
                    }
                }
                else
                {
                    return val;
                }
            }
            else
            {
                return val;
            }
        }


        public static BoFieldTypes GetSBODITypeForDataColumnType( DataColumn col )
        {
            // The type string comes from GetDataColumnTypeString; image and link columns map to
            // db_Alpha, and GetSBODISubTypeForDataColumnType carries the distinction through the
            // subtype.
            string colType = GetDataColumnTypeString(col);

            switch (colType)
            {
                case "BXDBALPHA": return BoFieldTypes.db_Alpha;
                case "BXDBDATE": return BoFieldTypes.db_Date;                    
                case "BXDBFLOAT": return BoFieldTypes.db_Float;
                case "BXDBIMAGE": return BoFieldTypes.db_Alpha;
                case "BXDBLINK": return BoFieldTypes.db_Alpha;
                case "BXDBMEMO": return BoFieldTypes.db_Memo;
                case "BXDBNUM": return BoFieldTypes.db_Numeric;
                default: throw new Exception("Unknown field type " + 
                    colType + " for field " + col.ColumnName);
            }
        }


        /// <summary>
        /// Converts the SBODI field type of the data column to the SBODI defined type to be applied to the field metadata
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public static BoFldSubTypes GetSBODISubTypeForDataColumnType(DataColumn col)
        {
            // Paired with GetSBODITypeForDataColumnType when field metadata is built; date-from
            // and date-to subtypes both become st_None, so that difference is not kept in DI.
            String colSType = GetDataColumnSubTypeString(col);

            switch (colSType)
            {
                case "BXSTADDRESS": return BoFldSubTypes.st_Address;
                case "BXSTDATEFROM": return BoFldSubTypes.st_None;
                case "BXLINK": return BoFldSubTypes.st_Link;
                case "BXSTDATETO": return BoFldSubTypes.st_None;
                case "BXSTIMAGE": return BoFldSubTypes.st_Image;
                case "BXSTMEASUREMENT": return BoFldSubTypes.st_Measurement;
                case "BXSTNONE": return BoFldSubTypes.st_None;
                case "BXSTPERCENTAGE": return BoFldSubTypes.st_Percentage;
                case "BXSTPHONE": return BoFldSubTypes.st_Phone;
                case "BXSTPRICE": return BoFldSubTypes.st_Price;
                case "BXSTQUANTITY": return BoFldSubTypes.st_Quantity;
                case "BXSTRATE": return BoFldSubTypes.st_Rate;
                case "BXSTSUM": return BoFldSubTypes.st_Sum;
                case "BXSTTIME": return BoFldSubTypes.st_Time;
                // An unrecognised subtype string throws, naming both the string and the column.
                default: throw new Exception("Unknown type " + colSType + " for column " + col.ColumnName);
            }
        }



        /// <summary>
        /// Converts the SBODI field type and subtype to the data column type
        /// </summary>
        /// <param name="sboDIType"></param>
        /// <param name="sboDISubType"></param>
        /// <returns></returns>
        public static Type GetDataColumnTypeForSBODIType(BoFieldTypes sboDIType, BoFldSubTypes sboDISubType)
        {
            // The TEXT initial value is overwritten or the method throws in every case, so it acts
            // only as a definite assignment.
            Type type = DATACOLUMNTYPE_TEXT;
            switch (sboDIType)
            {
                // Alpha and memo both map to the text type, so memo columns read back through this
                // method cannot be told from alpha ones by data type alone.
                case BoFieldTypes.db_Alpha:
                    {
                        type = DATACOLUMNTYPE_TEXT;
                        break;
                    }
                case BoFieldTypes.db_Numeric:
                    {
                        type = DATACOLUMNTYPE_INTEGER;
                        break;
                    }
                case BoFieldTypes.db_Date:
                    {
                        // Only a date field with subtype st_Time becomes the time type; every
                        // other date subtype becomes a date, matching the split in
                        // GetADODataValueFromSBOValue.
                        if (sboDISubType == BoFldSubTypes.st_Time)
                            type = DATACOLUMNTYPE_TIME;
                        else
                            type = DATACOLUMNTYPE_DATE;
                        break;
                    }
                case BoFieldTypes.db_Float:
                    {
                        type = DATACOLUMNTYPE_DECIMAL;
                        break;
                    }
                case BoFieldTypes.db_Memo:
                    {
                        type = DATACOLUMNTYPE_TEXT;
                        break;
                    }
                default:
                    {
                        throw new Exception("Unknown SBO DI data type: " + sboDIType.ToString() + " " + sboDISubType.ToString());
                    }
            }
            return type;
        }

        /// <summary>
        /// Clones Datatable structure (for BxFormFactory needs)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destinationName"></param>
        /// <returns></returns>
        public static DataTable CloneDataTableStructure(DataTable source, string destinationName)
        {
            // The new table gets the column name, data type, expression, extended properties and
            // MaxLength of each source column, and no rows or constraints.
            DataTable dt = new DataTable(destinationName);
            foreach ( DataColumn col in source.Columns )
            {
                // we need this to preserve all properties
                DataColumn newCol = new DataColumn(col.ColumnName, col.DataType, col.Expression);
                // Extended properties hold the per-column metadata, so copying every key keeps the
                // cloned columns usable with the type-mapping helpers.
                foreach ( object key in col.ExtendedProperties.Keys)
                {
                    newCol.ExtendedProperties.Add( key, col.ExtendedProperties[key] );
                }
                newCol.MaxLength = col.MaxLength;
                dt.Columns.Add( newCol );
            }
            return dt;
        }

        /// <summary>
        /// Returns the value format to be used when applied to custom ADO.NET
        /// classes, which is not dependant on the SAP value-getting agent.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static object GetADODataValueFromSBOValue(Field f)
        {
            // Reads Field.Value once and converts it to the same CLR type that
            // GetDataColumnTypeForSBODIType assigns to the column for this field type and subtype.
            object rawValue = f.Value;
            object res;
            switch (f.Type)
            {
                case BoFieldTypes.db_Alpha:
                    {
                        res = rawValue;
                        break;
                    }
                case BoFieldTypes.db_Memo:
                    {
                        res = rawValue;
                        break;
                    }
                case BoFieldTypes.db_Float:
                    {
                        // Float fields become decimal and numeric fields Int32, so the values fit
                        // DATACOLUMNTYPE_DECIMAL and DATACOLUMNTYPE_INTEGER columns.
                        res = Convert.ToDecimal(rawValue);
                        break;
                    }
                case BoFieldTypes.db_Numeric:
                    {
                        res = Convert.ToInt32(rawValue);
                        break;
                    }
                case BoFieldTypes.db_Date:
                    {
                        switch (f.SubType)
                        {
                            case BoFldSubTypes.st_Time:
                                {
                                    // Time values are converted to Int16, so Convert.ToInt16
                                    // throws OverflowException for any value above 32767.
                                    res = Convert.ToInt16(rawValue);
                                    break;
                                }
                            default:
                                {
                                    // Other date values go through their string form and
                                    // DateParse, from the base class, instead of a direct cast.
                                    res = DateParse(rawValue.ToString());
                                    break;
                                }
                        }                        
                        break;
                    }
                default:
                    {
                        // Field types with no case here throw, naming both type and subtype.
                        throw new Exception("Unknown SBO field type: " + f.Type.ToString() + " " + f.SubType.ToString());
                    }
            }
            return res;
        }

        /// <summary>
        /// Returns the physical path of images for making buttons
        /// </summary>
        public static string PathGetFullSBOBitMapDir(Company company)
        {
            // Returns Company.BitMapPath as is; the other path helpers combine file or folder
            // names onto this value.
            return company.BitMapPath;
        }

        /// <summary>
        /// Returns the full path to images images
        /// </summary>
        /// <returns></returns>
        public static string PathGetFullBxImagesDir(Company company)
        {
            // For a BitMapPath of X this gives X\treeviewimg, the folder every PathGetFullBx*
            // helper builds on.
            return System.IO.Path.Combine(company.BitMapPath, BXIMAGESDIR);
        }

        /// <summary>
        /// Gets the full path for the image
        /// </summary>
        /// <returns></returns>
        public static string PathGetFullBxImagePath(Company company, string imageFileName)
        {
            // Path.Combine returns imageFileName unchanged when it is already a rooted path, so an
            // absolute name bypasses the images folder.
            return System.IO.Path.Combine(PathGetFullBxImagesDir(company), imageFileName);
        }

        /// <summary>
        /// Gets the relative path for images, corresponding to PathGetFullBxImagePath
        /// </summary>
        /// <returns></returns>
        public static string PathGetRelativeBxImagePath(string imageFileName)
        {
            // Gives treeviewimg\name, the same tail as PathGetFullBxImagePath without the
            // BitMapPath prefix.
            return System.IO.Path.Combine(BXIMAGESDIR, imageFileName);
        }

        /// <summary>
        /// Gets the relative path for images, corresponding to PathGetFullBxImagePath
        /// ** Doesn't need the Company parameter, provided just for compatibility
        /// </summary>
        /// <returns></returns>        
        public static string PathGetRelativeBxImagePath(Company company, string imageFileName)
        {
            // Identical result to the single-argument overload; the company argument is not read.
            return System.IO.Path.Combine(BXIMAGESDIR, imageFileName);
        }

        public static string PathGetFullSBOImagePath(Company company, string imageFileName)
        {
            // Unlike PathGetFullBxImagePath, this puts the file directly under BitMapPath, without
            // the treeviewimg subfolder.
            return System.IO.Path.Combine(company.BitMapPath, imageFileName);
        }

        /// <summary>
        /// Returns the path of the back report image
        /// </summary>
        /// <returns></returns>
        public static string PathGetFullBackReportPath(Company company)
        {
            // With a BitMapPath of X the result is X\treeviewimg\backreport.bmp.
            return PathGetFullBxImagePath(company, BxUtility.PICPATH_BackReport);
        }

        /// <summary>
        /// Returns the path to small delete image
        /// </summary>
        /// <returns></returns>
        public static string PathGetFullDeleteSmallPath(Company company)
        {
            return PathGetFullBxImagePath(company, BxUtility.PICPATH_DeleteSmall);
        }

        /// <summary>
        /// Returns the path to big delete image
        /// </summary>
        /// <returns></returns>
        public static string PathGetFullDeleteBigPath(Company company)
        {
            return PathGetFullBxImagePath(company, BxUtility.PICPATH_DeleteBig);
        }

        /// <summary>
        /// used in BxRepForm
        /// </summary>
        /// <param name="company"></param>
        /// <param name="tx"></param>
        /// <param name="empID"></param>
        /// <returns></returns>
        public static string GetEmployeePicturePath(
            SAPbobsCOM.Company company, BxIDALTransaction tx, string empID)
        {
            // Stays empty when no employee row matches, and in that case Path.Combine returns
            // BitMapPath alone.
            string fileName = "";
            // The employee id is embedded through ToSQLString, and the recordset is disposed when
            // the using block ends, before the path is built.
            using ( TxISQLRecordset rst =
                tx.GetRecordset(
                @"SELECT picture FROM OHEM WHERE empID=" +
                    ToSQLString(empID)) )
            {
                // Only the first row's picture column is read.
                rst.MoveFirst();
                if ( !rst.EoF )
                {
                    fileName = rst.GetFieldString("picture");
                }
            }
            return PathGetFullSBOImagePath(company, fileName);
        }

        public const string BXIMAGESDIR = @"treeviewimg";
        /// <summary>
        /// PICPATH_SBOCFL has no file extension, unlike the other PICPATH constants.
        /// </summary>
        public const string PICPATH_SBOCFL = "CHOOSE_ICON";
        public const string PICPATH_BigCFL = "bigcfl1.bmp";
        public const string PICPATH_BackReport = "backreport.bmp";
        public const string PICPATH_DeleteSmall = @"arrow_left_small.bmp";
        public const string PICPATH_DeleteBig = @"arrow_left_big.bmp";

        /// <summary>
        /// Returns SBO font
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Font GetSBOFont()
        {
            // Reads the font face and size from the current user's SAP Business One registry key,
            // falling back to SBO_DEFAULT_FONT and SBO_DEFAULT_SIZE for a missing key or either
            // missing value.
            Microsoft.Win32.RegistryKey registryKey;
            registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SAP\SAP Manage\SAP Business One");
            object fontFac = null;
            object fontSize = null;
            if ( registryKey != null )
            {
                fontFac = registryKey.GetValue("FontFace");
                fontSize = registryKey.GetValue("FontSize");
            }
            string fontFace;
            if ( fontFac == null )
                fontFace = SBO_DEFAULT_FONT;
            else
                fontFace = fontFac.ToString();
            int fontS;
            if ( fontSize == null )
                fontS = SBO_DEFAULT_SIZE;
            else
                fontS = IntParse( fontSize.ToString() );
            // The size is in points, because the Font(string, float) constructor uses
            // GraphicsUnit.Point. The caller owns the returned Font and must dispose it.
            System.Drawing.Font f = new System.Drawing.Font( fontFace, fontS );
            return f;
        }

        public const string SBO_DEFAULT_FONT = "Tahoma";
        public const int SBO_DEFAULT_SIZE = 10;

        /// <summary>
        /// Measures the width of the given text with SBO font
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int TextWidth(string text)
        {
            // Builds a fresh font for every call and disposes it once the text has been measured.
            using (System.Drawing.Font font = GetSBOFont())
                return TextWidth(text, font);
        }

        public static int TextWidth(string text, System.Drawing.Font font)
        {
            // TextRenderer.MeasureText returns a size in pixels, and only its width is used.
            int res = System.Windows.Forms.TextRenderer.MeasureText(text, font).Width;
            return res;
        }

        public static bool DoesUserTableExist( Company diCompany, string tableName )
        {
            // Creates a user-tables metadata object through COMObjRef, and the wrapper is disposed
            // when the using block ends.
            using ( COMObjRef<UserTablesMD> o = new COMObjRef<UserTablesMD>( diCompany, BoObjectTypes.oUserTables ) )
            {
                // GetByKey returns true only when a user table with this name already exists.
                return o.Obj.GetByKey( tableName );
            }
        }


        public static bool CreateUserTable( Company diCompany, string tableName, string description, BoUTBTableType type )
        {
            using ( COMObjRef<UserTablesMD> o = new COMObjRef<UserTablesMD>( diCompany, BoObjectTypes.oUserTables ) )
            {
                o.Obj.TableName = tableName;
                // The description is cut to its first 30 characters, so a 35-character description
                // keeps characters 0 to 29. A null description throws here.
                o.Obj.TableDescription = description.Length > 30 ? description.Substring(0, 30) : description;
                o.Obj.TableType = type;
                // Add() returns 0 on success; any other code makes ThrowExceptionOnDIAPIError
                // throw, so this method returns true or throws.
                return ThrowExceptionOnDIAPIError( diCompany,
                    o.Obj.Add(),
                    "Cannot create user table " + tableName );
            }
        }

        public static bool ThrowExceptionOnDIAPIError( Company diCompany, int error, string comments )
        {
            // A zero code returns true and any other code throws with the company's last error
            // description appended, so callers never see false.
            if ( error != 0 )
            {
                int num;
                string errmsg;
                num = diCompany.GetLastErrorCode();
                errmsg = diCompany.GetLastErrorDescription();
                throw new Exception( comments + ":" + errmsg );

            }
            return true;
        }

        public static BoUTBTableType GetUTType( DataTable dt )
        {
            // The checks run in this order and the first match wins; a table that matches none of
            // them is bott_NoObject.
            if ( IsUDOMasterTable( dt ) ) return BoUTBTableType.bott_MasterData;
            if ( IsUDOMasterDetailsTable( dt ) ) return BoUTBTableType.bott_MasterDataLines;
            if ( IsUDODocumentTable( dt ) ) return BoUTBTableType.bott_Document;
            if ( IsUDODocumentDetailsTable( dt ) ) return BoUTBTableType.bott_DocumentLines;
            return BoUTBTableType.bott_NoObject;
        }

        /// <summary>
        /// Converts validvalues colection to a string representation
        /// </summary>
        /// <param name="vv"></param>
        /// <returns></returns>
        public static string ToString( ValidValuesMD vv )
        {
            // Builds "Value=Description" pairs joined by commas, so two lines Y/Yes and N/No give
            // {Y=Yes,N=No}. A null or empty collection gives {}.
            string strings = "";
            if ( vv != null )
            {
                for ( int i = 0; i < vv.Count; i++ )
                {
                    // SetCurrentLine moves the collection's cursor, so Value and Description then
                    // read line i.
                    vv.SetCurrentLine( i );
                    strings = strings + ( strings.Length > 0 ? "," : "" ) +
                        vv.Value + "=" + vv.Description;
                }
            }
            return "{" + strings + "}";
        }

        /// <summary>
        /// Converts UserFieldsMD object to a string representation. Used for logging of UDOs implementation
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static string UserFieldsMDToString( UserFieldsMD f )
        {
            // Float fields print an empty ValidValues entry instead of reading their ValidValues
            // collection; every other type prints it through ToString(ValidValuesMD).
            return "{DefaultValue=" + f.DefaultValue +
                ", Description=" + f.Description +
                ", EditSize=" + f.EditSize.ToString() +
                ", LinkedTable=" + f.LinkedTable +
                ", Mandatory=" + f.Mandatory.ToString() +
                ", Name=" + f.Name +
                ", Size=" + f.Size.ToString() +
                ", SubType=" + f.SubType.ToString() +
                ", TableName=" + f.TableName +
                ", Type=" + f.Type.ToString() +
                ", ValidValues=" + ( f.Type == BoFieldTypes.db_Float ? "" :
                    BxUtility.ToString( f.ValidValues ) ) +
                    "}";
        }


        /// <summary>
        /// Retrieves the validvalues of a column and sets the maximim value of the column to maxVV
        /// </summary>
        /// <param name="dbTableName"></param>
        /// <param name="aliasID"></param>
        /// <param name="maxVV"></param>
        /// <returns></returns>
        public static BxValidValues GetValidValuesForColumn(
            string dbTableName, string aliasID, BxADONETTransaction transaction, out int maxVV, out int columnIndex)
        {
            // Both out values stay at -1 when no field metadata row is found, in which case the
            // method returns null instead of an empty list.
            maxVV = -1;
            columnIndex = -1;
            BxValidValues res = new BxValidValues();

            
            // The alias is passed as given here, without the U_ stripping done in
            // FieldIDGetByTableNameFieldalias.
            object columnIndexObj =
                new BxSqlCommand(
                    "SELECT FieldID FROM CUFD WHERE TableID = " + ToSQLString(dbTableName) +
                        " AND AliasID=" + ToSQLString(aliasID),
                    transaction).ExecuteScalar();

            if ( columnIndexObj != null )
            {
                columnIndex = Convert.ToInt32(columnIndexObj);

                // Valid values are looked up by table and by the numeric field id found above, so
                // the CUFD lookup must succeed first.
                string sqlRstVV = "SELECT FldValue, IndexID, Descr FROM UFD1 " +
                    "WHERE TableID = " + ToSQLString(dbTableName) +
                    " AND FieldID=" + ToSQLString(columnIndex);
                System.Data.Common.DbDataReader rstVV = (new BxSqlCommand(sqlRstVV, transaction)).ExecuteReader();
                while ( rstVV.Read() )
                {
                    string valColumn = rstVV["FldValue"].ToString();
                    // Keys longer than MAXLENGTH_ValidValue are cut to 254 characters before they
                    // are added.
                    if ( valColumn.Length > MAXLENGTH_ValidValue ) valColumn = valColumn.Substring(0, MAXLENGTH_ValidValue);
                    int ocIndex = Convert.ToInt32(rstVV["IndexID"]);
                    // maxVV tracks the largest IndexID seen; it stays -1 if the field exists but
                    // has no valid values, and the returned list is then empty.
                    if ( ocIndex > maxVV ) maxVV = ocIndex;
                    string titleColumn = rstVV["Descr"].ToString();
                    res.Add(valColumn, titleColumn);
                }
                // The reader is closed only after every row is read; the list is returned in the
                // order the query delivered the rows.
                rstVV.Close();
                return res;
            }
            else
                return null;
        }

        public static int FieldIDGetByTableNameFieldalias(BxADONETTransaction transaction, string dbTableName, string fieldAlias)
        {
            // A leading U_ is removed before the lookup, so "U_Color" and "Color" both query the
            // alias "Color".
            if (fieldAlias.StartsWith("U_")) fieldAlias = fieldAlias.Substring(2);
            object columnIndexObj =
                new BxSqlCommand(
                    "SELECT FieldID FROM CUFD WHERE TableID=" + ToSQLString(dbTableName) +
                        " AND AliasID=" + ToSQLString(fieldAlias),
                    transaction).ExecuteScalar();

            // Returns the field id from the first column of the query result, or -1 when the
            // scalar result is null.
            if ( columnIndexObj != null )
            {
                return Convert.ToInt32(columnIndexObj);
            }
            else
                return -1;
        }

        public static string GetBusinessObjectKeyTagValue( string boiObjectKey, string tagname )
        {
            // An empty or null key throws before parsing; malformed XML makes LoadXml throw
            // XmlException.
            if ( IsEmpty( boiObjectKey ) )
                throw new Exception( "String for ObjectKey should be a string, but it is empty!" );
            System.Xml.XmlDocument xDoc = new XmlDocument();
            // With XmlResolver set to null, the document does not fetch external resources such as
            // DTDs or entities while loading.
            xDoc.XmlResolver = null;
            xDoc.LoadXml( boiObjectKey );
            if ( xDoc != null )
            {
                // Returns the value of the first element named tagname below the root, through the
                // base-class GetFirstXmlTagValue.
                return GetFirstXmlTagValue( xDoc.DocumentElement, tagname );
            }
            return null;
        }


        public static decimal ToCurrencyPrecision( decimal value, Currencies currency )
        {            
            // Two steps run in order: first the currency's rounding rule, then its decimals
            // setting, applied to the already rounded value.
            decimal res = value;
            switch (currency.Rounding)
            {
                case RoundingSysEnum.rs_NoRounding:
                    break;
                case RoundingSysEnum.rs_RoundToDot05:
                    // The 0.05 and 5 steps go through RoundToValue; the .50 rule uses Round with
                    // no digit count, and the one-tenth rule uses Round with one digit.
                    res = RoundToValue(res, new decimal(0.05));
                    break;
                case RoundingSysEnum.rs_RoundToDot50:
                    res = Round(res);
                    break;
                case RoundingSysEnum.rs_RoundToFive:
                    res = RoundToValue(res, new decimal(5));
                    break;
                case RoundingSysEnum.rs_RoundToOneTenth:
                    res = Round(res, 1);
                    break;
            }
            // Rounding modes without a case leave the value untouched before this step.
            switch( currency.Decimals )
            {
                case CurrenciesDecimalsEnum.cd_AmountOneDec:
                    return TruncateToDigits(res, 1);
                case CurrenciesDecimalsEnum.cd_AmountTwoDec:
                    return TruncateToDigits(res, 2);
                case CurrenciesDecimalsEnum.cd_AmountThreeDec:
                    return TruncateToDigits(res, 3);
                case CurrenciesDecimalsEnum.cd_AmountFourDec:
                    return TruncateToDigits(res, 4);
                case CurrenciesDecimalsEnum.cd_AmountFiveDec:
                    return TruncateToDigits(res, 5);
                case CurrenciesDecimalsEnum.cd_AmountSixDec:
                    return TruncateToDigits(res, 6);
                case CurrenciesDecimalsEnum.cd_Amount:
                    // cd_Amount, and any decimals setting with no case below, return the rounded
                    // value without truncation.
                    return res;
                case CurrenciesDecimalsEnum.cd_AmountOnePoint:
                    // Math.Truncate drops the fraction toward zero, so 12.7 becomes 12 and -12.7
                    // becomes -12.
                    return Math.Truncate(res);
            }
            return res;
        }

        /// <summary>
        /// Returns a connection to DI Api, using the params of the passed BxDBConnectionParams
        /// </summary>
        /// <param name="dbConnectionParams"></param>
        /// <returns></returns>
        public static Company ConnectDICompany( BxDBConnectionParams dbConnectionParams )
        {
            // Builds a new DI company object from the parameters, chooses language and login mode,
            // maps the server type, then connects, throwing on any non-zero result.
            Company company = new CompanyClass();
            company.Server = dbConnectionParams.Server;
            company.CompanyDB = dbConnectionParams.CompanyDB;
            company.UserName = dbConnectionParams.UserName;
            company.Password = dbConnectionParams.Password;
            if ( IsEmpty( dbConnectionParams.SBOVersionCode ) )
            {
                // Without a version code, the language comes from the stored language name, or is
                // English when that name is empty.
                company.language = IsEmpty(dbConnectionParams.Language) ? SBODIVVLanguageEnum.ln_English :
                    BxUtility.GetSAPLangForString(dbConnectionParams.Language);
            }
            else
            {
                // Int32.Parse throws FormatException if the version code is not a whole number.
                int sboVersion = Int32.Parse( dbConnectionParams.SBOVersionCode );
                // language property is obsolete in SAP B1 version 9.00
                company.language = ( sboVersion == SBOVersionCode902000 ||
                    sboVersion == SBOVersionCode902001 ) ?
                    SBODIVVLanguageEnum.ln_English :
                    IsEmpty(dbConnectionParams.Language) ?
                    SBODIVVLanguageEnum.ln_English :
                    GetSAPLangForString(dbConnectionParams.Language);
                // For the two listed version codes and any code at or above SBOVersionCode1000000,
                // the untrusted flag is set on the caller's parameter object itself, so the change
                // stays after this call.
                if ( sboVersion == SBOVersionCode902000 ||
                    sboVersion == SBOVersionCode902001 ||
                    sboVersion >= SBOVersionCode1000000 )
                {
                    dbConnectionParams.ForceUnTrustedConnectionWithSBODI = true;
                }
            }
            if ( dbConnectionParams.ForceUnTrustedConnectionWithSBODI )
            {
                // The untrusted path logs in with the SA credentials held in the parameters; the
                // trusted path sets none of them.
                company.UseTrusted = false;
                company.DbUserName = dbConnectionParams.SAUser;
                company.DbPassword = dbConnectionParams.SAPassword;
            }
            else
            {
                company.UseTrusted = true;
            }
            // Each server type is mapped. Any other value leaves the company object's DbServerType
            // at its own default.
            switch (dbConnectionParams.DbServerType)
            {
                // This mapping is the reverse of SetDBServerType, so parameters built by
                // ConstructDbConnectionParams reconnect to the same server type.
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2008:
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2008;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_HANA:
                    company.DbServerType = BoDataServerTypes.dst_HANADB;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2005:
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2005;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2012:
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2012;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2016:
                    company.DbServerType = (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2016;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2017:
                    company.DbServerType = (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2017;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2019:
                    company.DbServerType = (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2019;
                    break;
                case BxDBConnectionParams.DbServerTypeEnum.ds_MSSQL2022:
                    company.DbServerType = (BoDataServerTypes)BoDataServerTypes_dst_MSSQL2022;
                    break;
            }

            // Connect returns 0 on success; on any other value the error number and text from
            // GetLastError go into the exception, and no company is returned.
            int res = company.Connect();
            if (res != 0)
            {
                int errornumber;
                string errormsg;
                company.GetLastError( out errornumber, out errormsg );
                throw new Exception( "Connection to company failed: " + errornumber.ToString() + " " + errormsg );
            }
            return company;
        }
        #endregion
    }

} // of namespace
