/*
 * Maintains purchase line items held as records in project data stores. SetStatus marks active
 * line items whose end date has passed as inactive. Copy duplicates one purchase's line items onto
 * another purchase with shifted dates. GenerateAssets creates, and optionally deletes, asset
 * records so each qualifying line item's asset count matches its quantity. Writes go through
 * MqProject.Record using semicolon-separated "field=value" strings, reads use SQL against stores
 * chosen by VNProject.DATSRC_* selectors, and SaveRelRecEntry writes the link rows that tie
 * records together.
 */
using System;
using System.Linq;
using MqUtilsNET;
using VNDBUtils;
using System.Data;
using ADODB;
using MqCenX20;
using MqCensusWeb65;
using MqCenCore;
using MqCenUtilsNET;
using MqCenInt;
using MqDBTools404;

namespace DradaTor
{
   class VNLineItem
   {
        public Boolean SetStatus(VNProject oPurchProj)
        {
            try
            {
                // First set record status
                string sWhere = "[" + Constants.FLD_INV_TYPE + "]=" + Constants.INVOICE_TYPE_LINE_ITEM + 
                    " AND [" + Constants.FLD_LINE_ITEM_STATUS + "]=" + Constants.LINE_ITEM_STATUS_ACTIVE + 
                    " AND [" + Constants.FLD_END_DATE + "]<'" + DateTime.Now.ToString("s") + "'";

                // The filter selects line-item records that are active and whose end date is
                // before now. ToString("s") gives the sortable yyyy-MM-ddTHH:mm:ss form of local
                // time, which is compared as a quoted literal.
                DataTable dtExpiredLI = VNProjRec.GetProjRecs("nID", oPurchProj.DataStore(VNProject.DATSRC_CURRENT), sWhere);

                // A null table means nothing is updated; the method still returns true, as it does
                // when no rows match.
                if (dtExpiredLI != null)
                {
                    foreach (DataRow drLineItem in dtExpiredLI.Rows)
                    {
                        string sStatus = Constants.FLD_LINE_ITEM_STATUS + "=" + Constants.LINE_ITEM_STATUS_INACTIVE;
                        int iPurchaseID = MqCenUtilsTemp.IfNullL(drLineItem["nID"]);
                        MqEventLog.LogInformation("Setting line item " + iPurchaseID + " to inactive", MqEventLog.EventLogLevel.Maximum);

                        bool vnRetVal = false;
                        // Each expired row is updated separately, changing only the status field;
                        // the ref flag's result is not read.
                        oPurchProj.MqProject.Record.Update(ref sStatus, ref iPurchaseID, ref vnRetVal, false);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Copies every line item linked to iBasePurchaseID, moving its dates forward by
        /// iIncreaseDatesInterval, and links each copy to iNewPurchaseID. A non-empty
        /// sUpdateCopiedRec is applied to each original line item, and bAddToLic links licence
        /// purchase rows to the copies. Returns false if any link to the new purchase fails, though
        /// the remaining line items are still processed.
        /// </summary>
        public Boolean Copy(int iBasePurchaseID, int iNewPurchaseID, 
            Boolean bAddToLic, String sUpdateCopiedRec, int iIncreaseDatesInterval, VNProject oPurchProj)
        {
            try
            {
                Boolean bSuccess = true;

                // Copy all line items
                string sSQL = "SELECT A.[nID], [" + Constants.FLD_START_DATE + "], [" + Constants.FLD_END_DATE + "] FROM [tblDts] AS A LEFT JOIN [tblLineItem] AS B ON A.[nID]=B.[nRelID] " +
                                "WHERE B.[nID]=" + iBasePurchaseID;
                // In [tblLineItem], B.nID holds the purchase and B.nRelID holds a line item's nID,
                // so this selects the line items that belong to the base purchase.
                DataSet dsRecords = oPurchProj.DataStore(VNProject.DATSRC_CURRENT).ExecuteQuery(sSQL);
                if (dsRecords.Tables[0] != null)
                {
                    foreach (DataRow drDts in dsRecords.Tables[0].Rows)
                    {
                        int iID = MqCenUtilsTemp.IfNullL(drDts["nID"]);
                        DateTime dDateStart = MqCenUtils.IfNullDate(drDts[Constants.FLD_START_DATE]);
                        DateTime dDateEnd = MqCenUtils.IfNullDate(drDts[Constants.FLD_END_DATE]);

                        //increase copied dates to add up to subscription duration
                        String sCopyFields = "";
                        // DateTime.MinValue counts as no date, and that field is left out. With
                        // both dates the string is "start=…;end=…"; with only an end date, the
                        // separator is skipped.
                        if (dDateStart != DateTime.MinValue)
                            sCopyFields += Constants.FLD_START_DATE + "=" + VNPurchase.GetNextDate(iIncreaseDatesInterval, dDateStart);
                        if (dDateEnd != DateTime.MinValue)
                        {
                            if (sCopyFields != "")
                                sCopyFields += ";";
                            sCopyFields += Constants.FLD_END_DATE + "=" + VNPurchase.GetNextDate(iIncreaseDatesInterval, dDateEnd);
                        }

                        IMqERecordsMgr oRecords = (IMqERecordsMgr)oPurchProj.MqProject.Record;
                        // Creates the new record from iID with the shifted dates applied and
                        // returns its ID, which becomes the link to the new purchase.
                        int iNewLineItemID = oRecords.Copy(iID, sCopyFields);
                        if (SaveRelRecEntry(iNewPurchaseID, iNewLineItemID, "tblLineItem", "nID", "nRelID", oPurchProj.DataStore(VNProject.DATSRC_CURRENT)))
                        {
                            if (sUpdateCopiedRec != "")
                            {
                                bool vnRetVal = false;
                                // This update targets the original record iID, not the copy.
                                oPurchProj.MqProject.Record.Update(ref sUpdateCopiedRec, ref iID, ref vnRetVal, false);
                            }

                            if (bAddToLic)
                            {
                                // Licence purchase rows in the DATSRC_SPECIFIC store that point at
                                // the original line item get an extra link row to the copy.
                                // Failures here do not change bSuccess.
                                String sSQLRec = "SELECT [nID] FROM [tblLMPurch] WHERE [nRelID]=" + iID;
                                DataSet dsRecs = oPurchProj.DataStore(VNProject.DATSRC_SPECIFIC).ExecuteQuery(sSQLRec);
                                if (dsRecs.Tables[0] != null)
                                {
                                    foreach (DataRow drLP in dsRecs.Tables[0].Rows)
                                    {
                                        int iLPID = MqCenUtilsTemp.IfNullL(drLP["nID"]);
                                        SaveRelRecEntry(iLPID, iNewLineItemID, "tblLMPurch", "nID", "nRelID", oPurchProj.DataStore(VNProject.DATSRC_SPECIFIC));
                                    }
                                }
                            }
                        }
                        else
                        {
                            bSuccess = false;
                        }
                    }
                }

                return bSuccess;

            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Adds the row (sIDField1=iID1, sIDField2=iID2) to sTableName unless that exact pair
        /// already exists. Repeated calls therefore never create duplicates and still return true.
        /// The recordset is opened with a keyset cursor and optimistic locking so that it can take
        /// AddNew.
        /// </summary>
        private Boolean SaveRelRecEntry(int iID1, int iID2, string sTableName, string sIDField1, string sIDField2, VNDataStore oDatastore)
        {
            try
            {
                string sSQL = "SELECT * FROM [" + sTableName +
                                "] WHERE [" + sIDField1 + "]=" + iID1 +
                                " AND [" + sIDField2 + "]=" + iID2;

                Recordset rstRelRec = new Recordset();
                cenDSConnectionReturnEnum iConnectionReturn = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
                rstRelRec.Open(sSQL, oDatastore.MQDataStore.GetConnection(ref iConnectionReturn), CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdText);

                if (rstRelRec.EOF)
                {
                    // Passing field-name and value arrays makes ADO post the row immediately, so
                    // no Update call is needed before Close.
                    rstRelRec.AddNew(new object[] { sIDField1, sIDField2 }, new object[] { iID1, iID2 });
                }

                rstRelRec.Close();

                return true;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        public Boolean GenerateAssets(IMqCenApp oCenApp, VNProject oAssetProject)
        {
            // -1 selects every qualifying line item, with surplus deletion and the pending-only
            // filter turned off.
            return GenerateAssets(oCenApp, oAssetProject, -1);
        }

        /// <summary>
        /// Handles each active auto-create line item whose sub-type is new licence, subscription or
        /// asset. It creates assets to cover any shortfall against the line item's quantity, and
        /// with bDeleteSurplusAssets it deletes excess status-2 assets. iLineItemID &gt; 0 limits
        /// the run to one line item, and bOnlyPendingProcessing limits it to rows flagged Pending.
        /// </summary>
        public Boolean GenerateAssets(IMqCenApp oCenApp, VNProject oAssetProject, 
            int iLineItemID = -1, Boolean bDeleteSurplusAssets = false, Boolean bOnlyPendingProcessing = false)
        {
            try
            {
                CMqAsset oMqAsset = new CMqAsset();
                oMqAsset.Initialize(oCenApp);

                // Filter on active new licenses, subscriptions and assets that auto-create assets
                String sWhere = "";
                String sLineItemTypes = Constants.LINE_ITEM_TYPE_NEW_LICENSE + "," + 
                                    Constants.LINE_ITEM_TYPE_SUBSCRIPTION + "," +
                                    Constants.LINE_ITEM_TYPE_ASSET;
                sWhere = "A.[" + Constants.FLD_LINE_ITEM_AUTO_CREATE_ASSETS + "]<>0";
                if (iLineItemID > 0)
                    sWhere += " AND A.[nID]=" + iLineItemID;
                if (bOnlyPendingProcessing)
                    sWhere += " AND A.[" + Constants.FLD_LINE_ITEM_PROCESS_PENDING + "]=" + (int)PurchaseLineItem.PendingStatus.Pending;
                // sLineItemTypes is built from three constants, so this branch always adds the
                // sub-type and active-status filters.
                if (sLineItemTypes != "")
                    sWhere += " AND A.[" + Constants.FLD_LINE_ITEM_SUB_TYPE + "] IN(" + sLineItemTypes + ") AND A.[" + Constants.FLD_LINE_ITEM_STATUS + "]=" + Constants.LINE_ITEM_STATUS_ACTIVE;

                // A is the line item, B links it to its purchase, and C is that purchase, which
                // supplies the supplier and the purchased and received dates. Because these are
                // LEFT JOINs, a line item with no purchase still appears, with those columns null.
                String sSQL = "SELECT A.[nID], A.[" + Constants.FLD_LINE_ITEM_ASSET_TYPE + "], A.[" +
                                Constants.FLD_LINE_ITEM_QUANTITY + "], A.[" +
                                Constants.FLD_LINE_ITEM_DEPARTMENT + "], A.[" + Constants.FLD_LINE_ITEM_LOCATION + "], A.[" +
                                Constants.FLD_LINE_ITEM_REFERENCE_ID + "], A.[" + Constants.FLD_LINE_ITEM_UNIT_PRICE + "],C.[" +
                                Constants.FLD_PURCHASE_SUPPLIER + "],C.[" + Constants.FLD_PURCHASE_PURCHASED_DATE + "],C.[" + Constants.FLD_PURCHASE_RECEIVED_DATE + 
                                "] FROM [tblDts] AS A LEFT JOIN [tblLineItem] AS B ON A.nID=B.nRelID LEFT JOIN [tblDts] AS C ON B.nID=C.nID " +
                                "WHERE " + sWhere;
                DataSet dsRecords = oAssetProject.DataStore(VNProject.DATSRC_ASSETS).ExecuteQuery(sSQL);
                DataTable dtLineItems = dsRecords.Tables[0];
                if (dtLineItems != null)
                {
                    foreach (DataRow drLineItem in dtLineItems.Rows)
                    {
                        int iQuantity = MqCenUtilsTemp.IfNullL(drLineItem[Constants.FLD_LINE_ITEM_QUANTITY]);
                        int iAssetType = MqCenUtilsTemp.IfNullL(drLineItem[Constants.FLD_LINE_ITEM_ASSET_TYPE]);
                        int iDepartment = MqCenUtilsTemp.IfNullL(drLineItem[Constants.FLD_LINE_ITEM_DEPARTMENT]);
                        int iLocation = MqCenUtilsTemp.IfNullL(drLineItem[Constants.FLD_LINE_ITEM_LOCATION]);
                        String sInvoice = MqCenUtilsTemp.IfNull(drLineItem[Constants.FLD_LINE_ITEM_REFERENCE_ID]);
                        Decimal dUnitPrice = MqCenUtilsTemp.IfNullCurrency(drLineItem[Constants.FLD_LINE_ITEM_UNIT_PRICE]);
                        int iSupplier = MqCenUtilsTemp.IfNullL(drLineItem[Constants.FLD_PURCHASE_SUPPLIER]);
                        string sPurchasedDate = MqCenUtilsTemp.IfNull(drLineItem[Constants.FLD_PURCHASE_PURCHASED_DATE]);
                        string sReceivedDate = MqCenUtilsTemp.IfNull(drLineItem[Constants.FLD_PURCHASE_RECEIVED_DATE]);
                        // iPurchaseID holds A.[nID], the line item's ID, which assets reference
                        // through Invoice_Reference.
                        int iPurchaseID = MqCenUtilsTemp.IfNullL(drLineItem["nID"]);

                        // Line items without an asset type create nothing, but their pending flag
                        // is still cleared below.
                        if (iAssetType > 0)
                        {
                            // First count all assets that are not retired or disposed
                            VNAssetCollection oAssetCol = new VNAssetCollection();
                            // Counts the assets already tied to this line item. Sub-status 6 and 7
                            // are excluded, a null sub-status is kept, and only rows with
                            // tShowInSummary '-1' count.
                            String sWhereAssets = "Invoice_Reference=" + iPurchaseID + 
                                " AND ((Asset_Sub_status<>6" + 
                                " AND Asset_Sub_status<>7" +
                                ") OR Asset_Sub_status IS NULL) AND tShowInSummary='-1'";
                            oAssetCol.Load(oAssetProject.DataStore(VNProject.DATSRC_CURRENT), sWhereAssets);
                            int iNumAssetsInStock = oAssetCol.Count();

                            // If number of assets in stock is less than purchased, create new assets
                            if (iNumAssetsInStock < iQuantity)
                            {
                                // Only the shortfall is created: a quantity of 5 with 3 counted
                                // assets prepares 2 new ones.
                                for (int i = 0; i < iQuantity - iNumAssetsInStock; i++)
                                {
                                    int iID = oMqAsset.Prepare(iAssetType);

                                    if (iID > 0)
                                    {
                                        // Set purchase fields for the new asset
                                        String sSetFields = "Invoice_Reference=" + iPurchaseID 
                                            + ";Asset_Sub_status=2"
                                            + ";tShowInSummary=-1"
                                            + ";Reference_ID=" + sInvoice
                                            + ";Purchased_Date=" + sPurchasedDate
                                            + ";Delivery_Date=" + sReceivedDate;

                                        // Optional fields are added only for positive IDs and
                                        // prices, so zero or null source values leave those asset
                                        // fields unset.
                                        if (iLocation > 0)
                                            sSetFields += ";Location=" + iLocation;
                                        if (iDepartment > 0)
                                            sSetFields += ";Allocated_to_Department=" + iDepartment;
                                        if (iSupplier > 0)
                                            sSetFields += ";Supplier_Seller=" + iSupplier;
                                        if (dUnitPrice > 0)
                                            sSetFields += ";Unit_Price=" + dUnitPrice;

                                        bool vnRetVal = false; // Suppresses return value
                                        oAssetProject.MqProject.Record.Update(ref sSetFields, ref iID, ref vnRetVal, false);
                                    }
                                }
                            }
                            else if (bDeleteSurplusAssets && iNumAssetsInStock > iQuantity)
                            {
                                // Delete excess assets
                                int iDeletedCount = 0;
                                // Deletes only assets whose Status is 2, stopping once the
                                // remainder equals the quantity. For example, 7 counted with a
                                // quantity of 5 deletes the first two such assets. A failed delete
                                // is not counted, so the next one is tried.
                                foreach (VNAsset oAsset in oAssetCol)
                                {
                                    if (oAsset.Status == 2)
                                    {
                                        IMqRecordsMgr oRecords = (IMqRecordsMgr)oAssetProject.MqProject.Record;
                                        Boolean bDeleteCommit = false;
                                        if (oRecords.DeleteRecord(oAsset.ID, ref bDeleteCommit))
                                        {
                                            iDeletedCount += 1;
                                        }

                                        if (iNumAssetsInStock - iDeletedCount == iQuantity)
                                            break;
                                    }
                                }

                                // When there are too few status-2 assets to delete, a warning
                                // names the asset type, falling back to its numeric ID if no type
                                // record is found.
                                if (iNumAssetsInStock - iDeletedCount > iQuantity)
                                {
                                    VNAssetTypeCollection oAssetTypesCol = new VNAssetTypeCollection();
                                    oAssetTypesCol.Load(oAssetProject.DataStore(VNProject.DATSRC_CURRENT), "nID=" + iAssetType);

                                    String sAssetType = iAssetType.ToString();
                                    if (oAssetTypesCol.Exists(iAssetType))
                                        sAssetType = oAssetTypesCol.Item(iAssetType).Name;

                                    MqEventLog.LogWarning("There are more assets of type '" + sAssetType + "' that are not in stock (" + (iNumAssetsInStock - iDeletedCount) +
                                                            ") than you have purchased (" + iQuantity + ")");
                                }
                            }
                        }

                        // Runs for each line item reached in the loop, including those with no
                        // asset type, so a later pending-only run does not pick them up again.
                        sSQL = "UPDATE [tblDts] SET [" + Constants.FLD_LINE_ITEM_PROCESS_PENDING + "] = NULL WHERE [nID]=" + iPurchaseID;
                        oAssetProject.DataStore(VNProject.DATSRC_ASSETS).ExecuteQuery(sSQL);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }
    }
}
