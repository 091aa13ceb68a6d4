/*
 * Manages license-block records. It can check for and create a block for a software asset type,
 * mark licenses inactive once all their linked purchase line items are inactive, and write a
 * license ID onto assets whose related purchase is linked to that license. The static methods work
 * on one asset type, while the instance methods walk license rows. LinkToAssets calls
 * LicenseHasPurchase to test each license and line-item pair against the tblLMPurch link table.
 * Each method catches exceptions, logs them and returns false or 0 instead of throwing.
 */
using System;
using DradaTor;
using MqCenCore;
using MqUtilsNET;
using MqCenX20;
using MqCensusWeb65;
using VNDBUtils;

namespace DradaTor
{
    internal class VNLicMgr
    {
        /// <summary>
        /// Returns true when at least one license-block row exists for the asset type. A failed
        /// query also returns false, so callers see the same result for an error as for no block.
        /// </summary>
        public static bool LicenseExists(int iSWAssetTypeID, VNProject oLicMgrProject)
        {
            System.Data.DataTable dtbl;
            try
            {
                bool bExists = true;
                string sQry = "SELECT [nID] FROM [tblDts] WHERE [Application_name_]=" + iSWAssetTypeID + " AND [Type]=" + Constants.LM_TYPE_LIC_BLOCK;
                System.Data.DataSet dsData = oLicMgrProject.DataStore(VNProject.DataStoreType.Asset).ExecuteQuery(sQry);
                using(dtbl= dsData.Tables[0])
                {
                    if (dtbl.Rows.Count == 0)
                        bExists = false;
                }
                return bExists;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }

        }
        /// <summary>
        /// Adds a license-block record with zero units and the active substate through the
        /// project's record manager. It returns whatever Add returns, or 0 after a logged
        /// exception.
        /// </summary>
        public static int CreateLicenseRec(int iSWAssetTypeID, VNProject oLicMgrProject)
        {
            try
            {
                MqCenX20._CMqRecordsMgr oRecordMgr = oLicMgrProject.MqProject.Record;

                string sData = "Application_name_=" + iSWAssetTypeID + 
                    ";Units=0" + 
                    ";nSubstateID=" + Constants.LM_STATUS_ACTIVE +
                    ";Type=" + Constants.LM_TYPE_LIC_BLOCK;

                bool bSendAlertToPrevUser = false;
                int iRecAdded = oRecordMgr.Add(ref sData, ref bSendAlertToPrevUser, false);
                return iRecAdded;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return 0;
            }
        }

        public bool SetStatus(VNProject oLicMgrProject)
        {
            try
            {
                // The LEFT JOIN keeps link rows whose nRelID matches no line item. Such a row adds
                // 1 to Total through COUNT(*) but 0 to Inactive_Count, so a license whose only
                // link is unmatched gets 1 against 0 and is left unchanged.
                string sFields = 
                    "SELECT A.[nID], COUNT(*) AS 'Total', " +
                    "SUM(CASE WHEN B.[" + Constants.FLD_LINE_ITEM_STATUS + "]=" + Constants.LINE_ITEM_STATUS_INACTIVE + " THEN 1 ELSE 0 END) AS 'Inactive_Count' " +
                    "FROM [tblLMPurch] AS A LEFT JOIN [Purchases&Agreements01_dat].[dbo].[tblDts] AS B ON A.[nRelID] = B.[nID] GROUP BY A.[nID]";
                System.Data.DataSet dS = oLicMgrProject.DataStore(VNProject.DataStoreType.Asset).ExecuteQuery(sFields);

                if (dS.Tables[0] != null)
                {
                    foreach (System.Data.DataRow dr in dS.Tables[0].Rows)
                    {
                        // For example, a license with 3 linked line items, all inactive, gives 3 =
                        // 3 and is set inactive. With 2 of the 3 inactive it is left as is. This
                        // method only ever moves licenses to inactive.
                        if (MqCenUtilsTemp.IfNullL(dr["Total"]) == MqCenUtilsTemp.IfNullL(dr["Inactive_Count"]))
                        {
                            string sData = "nSubstateID=" + Constants.LM_STATUS_INACTIVE;
                            int nID = MqCenUtilsTemp.IfNullL(dr["nID"]);
                            MqEventLog.LogInformation("Setting license " + nID + " to inactive", MqEventLog.EventLogLevel.VNDetails2);
                            _CMqRecordsMgr oRecordMgr = oLicMgrProject.MqProject.Record;
                            bool bSendAlert = false;
                            oRecordMgr.Update(ref sData, ref nID, ref bSendAlert, false);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// For each license with a positive asset type, loads that type's assets that have a
        /// positive invoice reference and match the tShowInSummary filter. It then sets
        /// Related_License on each asset whose related purchase is linked to the license. An asset
        /// that matches several licenses keeps the last one written.
        /// </summary>
        public bool LinkToAssets(IMqCenApp oCenApp, VNProject oAssetProject)
        {
            try
            {
                // The asset web API object is created through COM from a fixed class ID and must
                // be initialized with the app object before use.
                MqCensusWeb65.CMqAsset oAssetWebApi = (MqCensusWeb65.CMqAsset)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new Guid("65879ED4-40CF-482E-A3AA-5DB383CC7E6D")));
                oAssetWebApi.Initialize(oCenApp);

                string cWhere = "";

                using (System.Data.DataTable orawData = VNProjRec.GetProjRecs("[nID], [Application_name_]", oAssetProject.DataStore(VNProject.DataStoreType.PurchLic), cWhere))
                {
                    if (orawData != null)
                    {
                        foreach (System.Data.DataRow dr in orawData.Rows)
                        {
                            int nAssetType = MqCenUtilsTemp.IfNullL(dr["Application_name_"]);
                            int nLicenseID = MqCenUtilsTemp.IfNullL(dr["nID"]);

                            if (nAssetType > 0)
                            {
                                VNAssetCollection assets = new VNAssetCollection();

                                string sWhere = "Level_2=" + nAssetType + " AND Invoice_Reference>0 AND " + 
                                                "tShowInSummary='-1'";
                                assets.Load(oAssetProject.DataStore(VNProject.DataStoreType.Asset), sWhere);

                                foreach (VNAsset asset in assets)
                                {
                                    // Runs one link query per asset per license, passing the
                                    // asset's RelatedPurchase as the line-item ID.
                                    if (LicenseHasPurchase(nLicenseID, asset.RelatedPurchase, oAssetProject.DataStore(VNProject.DataStoreType.PurchLic)))
                                    {
                                        string sData = "Related_License=" + nLicenseID;
                                        int nAssetID = asset.ID;
                                        bool bSendAlertToPrevUser = false;

                                        _CMqRecordsMgr oRecordMgr = oAssetProject.MqProject.Record;
                                        oRecordMgr.Update(ref sData, ref nAssetID, ref bSendAlertToPrevUser, false);
                                    }
                                }
                            }
                        }
                    }
                }
               
                return true;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Returns true if tblLMPurch has a row linking the line item (nRelID) to the license
        /// (nID). A failed query is logged and counts as no link, so the asset is not updated.
        /// </summary>
        private bool LicenseHasPurchase(int iLicenseID, int iLineItemID, VNDataStore dsLicDat)
        {
            try
            {
                bool bHasPurchase = false;

                string sRawSql = "SELECT * FROM [tblLMPurch] " +
                                "WHERE [nRelID]=" + iLineItemID +
                                " AND [nID]=" + iLicenseID;

                System.Data.DataSet dsData = dsLicDat.ExecuteQuery(sRawSql);
                if (dsData.Tables[0] != null && dsData.Tables[0].Rows.Count > 0)
                    bHasPurchase = true;

                return bHasPurchase;

            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

    }
}
