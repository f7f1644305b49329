/*
 * Moves user-defined object records between SAP Business One DI API general services and ADO.NET
 * DataRows and DataTables. A record is a main DataRow plus one DataTable per child table.
 * ChildRows is indexed in the same order as the definition's ChildTables, and each child table is
 * matched to the service's child collection by table name. Reads copy every column from the
 * service into the rows, while Add and Update write back only non-system columns, plus Code on the
 * header. Each call works through the Company of the given transaction, and Add and Update rethrow
 * service failures with the company's last error description.
 */
namespace BxDALforSBODIAPI
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using BxLibCore;
    using SAPbobsCOM;

    /// <summary>
    /// Generic UDO adapter.
    /// </summary>
    public class BxUDODIAdapter
    {
        /// <summary>
        /// Retrieve UDO record with primary key Code.
        /// </summary>
        /// <typeparam name="T">Type of UDO</typeparam>
        /// <param name="tx">Active transaction</param>
        /// <param name="code">Primary key value</param>
        /// <returns>Filled UDO record</returns>
        public static T GetByParams<T>(BxSBODITransaction tx, string code)
            where T : TxUDORecord, new()
        {
            return GetByParamsIntern<T>(tx, code);
        }

        /// <summary>
        /// Retrieve UDO record with primary key DocEntry.
        /// </summary>
        /// <typeparam name="T">Type of UDO</typeparam>
        /// <param name="tx">Active transaction record</param>
        /// <param name="docEntry">Primary key value</param>
        /// <returns>Filled UDO record</returns>
        public static T GetByParams<T>(BxSBODITransaction tx, int docEntry)
            where T : TxUDORecord, new()
        {
            // A DocEntry such as 42 is sent as the text "42"; GetByParamsIntern chooses the key
            // property from the definition's object type, not from which overload was called.
            return GetByParamsIntern<T>(tx, docEntry.ToString());
        }

        protected static T GetByParamsIntern<T>(BxSBODITransaction tx, string codeOrDocEntry)
            where T : TxUDORecord, new()
        {
            // The T instance is only used to reach its UDODef; the returned record comes from the
            // definition's NewUDORecord and must be a T for the cast below to succeed.
            TxUDORecord tgtUDORec = new T();

            T udoRec = (T)tgtUDORec.UDODef.NewUDORecord();

            // Use SAP's object to retrieve the system record
            string udoCode = tgtUDORec.UDODef.UDOCode;
            GeneralService udoService = tx.Company.GetCompanyService().GetGeneralService(udoCode);
            GeneralDataParams udoParams = (GeneralDataParams)udoService.GetDataInterface(GeneralServiceDataInterfaces.gsGeneralDataParams);
            // A document UDO is keyed by DocEntry, any other by Code; either overload passes its
            // key as text.
            udoParams.SetProperty(tgtUDORec.UDODef.ObjectType == BoUDOObjType.boud_Document ? "DocEntry" : "Code", codeOrDocEntry);

            GeneralData udoData = udoService.GetByParams(udoParams);
            // When the service returns null, no columns are copied and no child rows are added, so
            // the record comes back as NewUDORecord created it.
            if (udoData != null)
            {
                SaveGeneralDataToDataRow(udoData, udoRec.MainRow, true);

                // The loop is bounded by the definition's ChildTables but reads the record's
                // ChildRows at the same index, so the two arrays must be aligned and ChildRows at
                // least as long.
                for (int i = 0; i < udoRec.UDODef.ChildTables.Length; i++)
                {
                    DataTable childTable = udoRec.ChildRows[i];

                    // Each child collection is looked up by the DataTable's table name, so every
                    // child DataTable must carry the name of the matching child table.
                    GeneralDataCollection childDataList = udoData.Child(BxCoreUtility.TableName(childTable));

                    // Lines are appended, so rows already present in the child table are kept
                    // alongside the fetched ones.
                    for (int j = 0; j < childDataList.Count; j++)
                    {
                        DataRow newChildRow = childTable.NewRow();
                        SaveGeneralDataToDataRow(childDataList.Item(j), newChildRow, false);
                        childTable.Rows.Add(newChildRow);
                    }
                }
            }

            return udoRec;
        }

        private static void SaveGeneralDataToDataRow(GeneralData gdata, DataRow row, bool isHead)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                // Every column is filled, system columns included, from the property with the
                // column's database name.
                row[col] = gdata.GetProperty(BxCoreUtility.DBColumnName(col));
            }
        }

        public static void Add(
            BxSBODITransaction tx,
            TxUDORecord udoRec
            )
        {
            string udoCode = udoRec.UDODef.UDOCode;
            GeneralService udoService = tx.Company.GetCompanyService().GetGeneralService(udoCode);
            GeneralData udoData = (GeneralData)udoService.GetDataInterface(GeneralServiceDataInterfaces.gsGeneralData);

            // Header values go in first; LoadGeneralDataFromDataRow skips system columns except
            // Code.
            LoadGeneralDataFromDataRow(udoRec.MainRow, udoData, true);

            for (int i = 0; i < udoRec.UDODef.ChildTables.Length; i++)
            {
                DataTable child = udoRec.ChildRows[i];
                GeneralDataCollection ch = udoData.Child(BxCoreUtility.TableName(child));

                // Each DataRow becomes a new line appended to the child collection, in the table's
                // row order.
                foreach (DataRow dr in child.Rows)
                {
                    GeneralData newItem = ch.Add();

                    LoadGeneralDataFromDataRow(dr, newItem, false);
                }
            }

            // Any exception from the service is replaced by one naming the UDO code and the
            // company's last error description; the original exception is not attached as the
            // inner exception.
            try
            {
                GeneralDataParams xxx = udoService.Add(udoData);
            }
            catch (Exception)
            {
                string error = tx.Company.GetLastErrorDescription();
                throw new Exception("Error adding UDO record to " + udoCode + ": " + error);
            }
        }

        private static void LoadGeneralDataFromDataRow(DataRow drow, GeneralData gdata, bool isHead)
        {
            foreach (DataColumn col in drow.Table.Columns)
            {
                // System columns are not written, so the service keeps control of their values; on
                // the header row, Code is still written.
                if (BxCoreUtility.IsSBOColumn(col))
                {
                    if (isHead)
                    {
                        if (BxCoreUtility.DBColumnName(col) == "Code")
                            gdata.SetProperty("Code", drow[col]);
                    }
                }
                else
                {
                    // Each other column is written under its database column name.
                    gdata.SetProperty(BxCoreUtility.DBColumnName(col), drow[col]);
                }
            }
        }
        public static void Update(
            BxSBODITransaction tx,
            TxUDORecord udoRec
            )
        {
            string udoCode = udoRec.UDODef.UDOCode;
            GeneralService udoService = tx.Company.GetCompanyService().GetGeneralService(udoCode);

            GeneralDataParams udoParams = (GeneralDataParams)udoService.GetDataInterface(GeneralServiceDataInterfaces.gsGeneralDataParams);
            // The existing record is fetched by the Code value of the main row.
            udoParams.SetProperty("Code", udoRec.MainRow["Code"]);

            GeneralData udoData = udoService.GetByParams(udoParams);
            if (udoData == null)
                throw new Exception("Cannot update UDO record, doesn't exist! " + udoRec.MainRow["Code"]);

            LoadGeneralDataFromDataRow(udoRec.MainRow, udoData, true);

            for (int i = 0; i < udoRec.UDODef.ChildTables.Length; i++)
            {
                DataTable child = udoRec.ChildRows[i];
                GeneralDataCollection ch = udoData.Child(BxCoreUtility.TableName(child));
                // Maps each existing line's LineId to its position in the collection; a repeated
                // LineId would make Dictionary.Add throw.
                Dictionary<int, int> itemsInLine = new Dictionary<int, int>();
                for (int ii = 0; ii < ch.Count; ii++)
                {
                    GeneralData childLine = ch.Item(ii);
                    int theline = BxCoreUtility.IntParse(childLine.GetProperty("LineId").ToString());
                    itemsInLine.Add(theline, ii);
                }

                List<DataRow> toAdd = new List<DataRow>();
                foreach (DataRow dr in child.Rows)
                {
                    int lineID = -1;
                    // Only a LineID stored as a boxed int counts. DBNull or any other type gives
                    // -1, which matches no existing line, so that row is queued as new. The row
                    // indexer throws if the table has no LineID column.
                    if (dr["LineID"] != null && dr["LineID"] is int)
                    {
                        lineID = (int)dr["LineID"];
                    }

                    // A matched line is overwritten in place and then dropped from the map. A
                    // second DataRow with the same LineID is therefore added as new, and whatever
                    // is left in the map had no DataRow at all.
                    if (itemsInLine.ContainsKey(lineID))
                    {
                        GeneralData childLine = ch.Item(itemsInLine[lineID]);
                        LoadGeneralDataFromDataRow(dr, childLine, false);
                        itemsInLine.Remove(lineID);
                    }
                    else
                    {
                        toAdd.Add(dr);
                    }
                }

                // Leftover lines are removed from the highest index down. With leftovers at 0 and
                // 2, removing 2 and then 0 keeps both indices valid, whereas removing 0 first
                // would shift the old index 2 to 1. The updates above run before any removal
                // because the stored indices refer to the original positions.
                List<int> deleteIndex = new List<int>();
                foreach (int key in itemsInLine.Keys)
                    deleteIndex.Add(itemsInLine[key]);
                deleteIndex.Sort();
                deleteIndex.Reverse();

                foreach (int rowIndex in deleteIndex)
                    ch.Remove(rowIndex);

                // New lines are appended only after the removals, so they never disturb the
                // indices used for deletion.
                foreach (DataRow dr in toAdd)
                {
                    GeneralData newItem = ch.Add();

                    LoadGeneralDataFromDataRow(dr, newItem, false);
                }
            }
            // As in Add, the service exception is replaced by one carrying the UDO code and the
            // company's last error description.
            try
            {
                udoService.Update(udoData);
            }
            catch (Exception)
            {
                string error = tx.Company.GetLastErrorDescription();
                throw new Exception("Error adding UDO record to " + udoCode + ": " + error);
            }
        }
        public static void Cancel()
        {
        }

        /// <summary>
        /// Describes an UDO for transactions.
        /// </summary>
        public abstract class TxUDODef
        {
            /// <summary>
            /// UDO unique name
            /// </summary>
            public abstract string UDOCode { get; }
            /// <summary>
            /// Type of UDO
            /// </summary>
            public abstract BoUDOObjType ObjectType { get; }
            /// <summary>
            /// Main table associated with the UDO
            /// </summary>
            public abstract DataTable MainTable { get; }
            /// <summary>
            /// Child tables (or [] if none)
            /// </summary>
            public abstract DataTable[] ChildTables { get; }
            /// <summary>
            /// Initialize a UDO record
            /// </summary>
            /// <returns></returns>
            public abstract TxUDORecord NewUDORecord();
        }

        /// <summary>
        /// Transaction UDO record
        /// </summary>
        public abstract class TxUDORecord
        {
            /// <summary>
            /// Reference to the UDO definition
            /// </summary>
            public abstract TxUDODef UDODef { get; }
            /// <summary>
            /// Row of the master table
            /// </summary>
            public abstract DataRow MainRow { get; }
            /// <summary>
            /// Rows of the child tables, in order of ChildTables!
            /// </summary>
            public abstract DataTable[] ChildRows { get; }
        }
    }
}
