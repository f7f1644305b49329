// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code. Only the members that the library names are declared.
namespace SAPbobsCOM
{
    public enum BoObjectTypes
    {
        BoRecordset,
        BoBridge,
        oUserTables
    }

    public enum BoYesNoEnum
    {
        tNO,
        tYES
    }

    public enum BoFieldTypes
    {
        db_Alpha,
        db_Memo,
        db_Numeric,
        db_Date,
        db_Float
    }

    public enum BoFldSubTypes
    {
        st_None,
        st_Address,
        st_Phone,
        st_Time,
        st_Rate,
        st_Sum,
        st_Price,
        st_Quantity,
        st_Percentage,
        st_Measurement,
        st_Link,
        st_Image
    }

    public enum BoDataServerTypes
    {
        dst_MSSQL2005,
        dst_MSSQL2008,
        dst_MSSQL2012,
        dst_HANADB
    }

    /// <summary>
    /// 0, the default of Company.XmlExportType, is the normal export and has no name here.
    /// </summary>
    public enum BoXmlExportTypes
    {
        xet_ExportImportMode = 1
    }

    public enum BoWfTransOpt
    {
        wf_RollBack,
        wf_Commit
    }

    public enum BoUTBTableType
    {
        bott_NoObject,
        bott_MasterData,
        bott_MasterDataLines,
        bott_Document,
        bott_DocumentLines
    }

    public enum BoUDOObjType
    {
        boud_MasterData,
        boud_Document
    }

    public enum GeneralServiceDataInterfaces
    {
        gsGeneralData,
        gsGeneralDataParams
    }

    public enum RoundingSysEnum
    {
        rs_NoRounding,
        rs_RoundToDot05,
        rs_RoundToDot50,
        rs_RoundToFive,
        rs_RoundToOneTenth
    }

    public enum CurrenciesDecimalsEnum
    {
        cd_Amount,
        cd_AmountOnePoint,
        cd_AmountOneDec,
        cd_AmountTwoDec,
        cd_AmountThreeDec,
        cd_AmountFourDec,
        cd_AmountFiveDec,
        cd_AmountSixDec
    }
}
