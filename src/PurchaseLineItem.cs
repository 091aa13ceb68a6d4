/*
 * Holds one purchase line item read from a data row, and writes its pending-processing flag back
 * to the purchase-agreement data store. Load copies the row's columns into fields.
 * UpdateAutoCreateAssetsStatus builds its WHERE clause from the loaded ID, so Load (or setting ID)
 * must come first; otherwise the update targets nID 0, the field's default.
 */
using System;
using System.Data;
using MqUtilsNET;
using VNDBUtils;
using MqCenCore;


namespace DradaTor
{
    class PurchaseLineItem
    {
        public static readonly string FLD_PROCESS_PENDING = "Process_Pending";
        public static readonly string FLD_LAST_ASSETS_VALIDATION = "dLastAssetsValidation";
        public static readonly string FLD_LAST_UPDATE_DATE = "dLastUpdateDate";
        public int ID;

        public int AssetType;
        public string ReferenceID;
        public DateTime PurchaseDate;
        public DateTime DeliveryDate;
        public int LocationID;
        public int DepartmentID;
        public int SupplierID;
        public decimal UnitPrice;
        public DateTime LastAssetsValidation;
        
        public enum PendingStatus
        {
            NotPending = 0,
            Pending = 1
        }

        /// <summary>
        /// Each IfNull helper turns a database null in its column into a default value instead of
        /// failing. The supplier and the purchased and received dates are read from purchase-level
        /// columns, so the row must carry those as well as the line-item columns. ID comes from the
        /// literal nID column.
        /// </summary>
        public void Load(DataRow row)
        {
            AssetType = MqCenUtilsNET.MqCenUtils.IfNullL(row[Constants.FLD_LINE_ITEM_ASSET_TYPE]);
            DepartmentID = MqCenUtilsNET.MqCenUtils.IfNullL(row[Constants.FLD_LINE_ITEM_DEPARTMENT]);
            LocationID = MqCenUtilsNET.MqCenUtils.IfNullL(row[Constants.FLD_LINE_ITEM_LOCATION]);
            ReferenceID = MqCenUtilsNET.MqCenUtils.IfNull(row[Constants.FLD_LINE_ITEM_REFERENCE_ID]);
            UnitPrice = MqCenUtilsNET.MqCenUtils.IfNullCurrency(row[Constants.FLD_LINE_ITEM_UNIT_PRICE]);
            SupplierID = MqCenUtilsNET.MqCenUtils.IfNullL(row[Constants.FLD_PURCHASE_SUPPLIER]);
            PurchaseDate = MqCenUtilsNET.MqCenUtils.IfNullDate(row[Constants.FLD_PURCHASE_PURCHASED_DATE]);
            DeliveryDate = MqCenUtilsNET.MqCenUtils.IfNullDate(row[Constants.FLD_PURCHASE_RECEIVED_DATE]);
            ID = MqCenUtilsTemp.IfNullL(row["nID"]);
        }
        
        public void UpdateAutoCreateAssetsStatus(PendingStatus pendingStatus, VNProject assetProject)
        {
            // Format "D" gives the enum's number, so Pending is written as 1. NotPending is
            // replaced with NULL, which clears the column rather than writing 0, and only that
            // case also stamps the last assets validation time.
            string pendingStatusVal = pendingStatus.ToString("D");

            if (pendingStatus == PendingStatus.NotPending)
                pendingStatusVal = "NULL";

            string sSql = "UPDATE [tblDts] SET [" + PurchaseLineItem.FLD_PROCESS_PENDING + "] = " + pendingStatusVal;
            if (pendingStatus == PendingStatus.NotPending)
                sSql += " ,  [" + PurchaseLineItem.FLD_LAST_ASSETS_VALIDATION + "]='" + System.DateTime.Now.ToString("s") + "' ";

            sSql += " WHERE [nID]=" + ID;

            MqEventLog.LogInformation("LineItem.UpdateAutoCreateAssetsStatus for LineItem:" + ID + ", with:" + sSql, MqEventLog.EventLogLevel.VNDetails2);
            assetProject.DataStore(VNProject.DataStoreType.PurchAgree).ExecuteQuery(sSql);
        }
    }
}
