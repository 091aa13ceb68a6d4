/*
 * Maintains purchase line item records and the assets generated from them. SetStatus marks active
 * line items whose end date has passed as inactive. Copy duplicates one purchase's line items onto
 * another purchase, shifting their dates and optionally linking the copies to license purchase
 * records. GenerateAssets compares each qualifying line item's quantity with its count of active
 * assets, creates missing assets through CreateAssetsFromPurchase or optionally deletes surplus
 * ones, and clears the pending flag when the counts agree. The public methods log any exception
 * and report failure as false.
 */
using System;
using VNDBUtils;
using MqUtilsNET;
using MqCenUtilsNET;
using System.Data;
using ADODB;
using MqCenCore;
using MqCenX20;
using MqCenInt;

namespace DradaTor
{
	/// <summary>
	/// Holds no state; every call receives the projects it works on.
	/// </summary>
	internal class PurchaseLineItemManager
	{
		//set an additional field to a specified value for all the invoices that have passed their expiry date:
		public bool SetStatus(VNProject oPurchProj)
		{
			try
			{
				// Line items whose end date is strictly before now; the "s" format gives a
				// sortable local time, yyyy-MM-ddTHH:mm:ss, compared as a SQL string literal.
				string sWhere = "[" + Constants.FLD_INV_TYPE + "]=" + Constants.INVOICE_TYPE_LINE_ITEM +
					" AND [" + Constants.FLD_LINE_ITEM_STATUS + "]=" + Constants.LINE_ITEM_STATUS_ACTIVE +
					" AND [" + Constants.FLD_END_DATE +"]<'" + DateTime.Now.ToString("s") + "'";
				
				// Only nID is needed. A null table skips the loop and still returns true.
				DataTable rows = VNProjRec.GetProjRecs("nID", oPurchProj.DataStore(VNProject.DATSRC_CURRENT), sWhere);
				
				if(rows != null)
				{
					foreach(DataRow row in rows.Rows)
					{
						string sUpdateParams = Constants.FLD_LINE_ITEM_STATUS + "=" + Constants.LINE_ITEM_STATUS_INACTIVE;
						int iID = MqCenUtilsTemp.IfNullL(row["nID"]);
						MqEventLog.LogInformation("Setting line item " + iID + " to inactive", MqEventLog.EventLogLevel.LogFile);
						
						bool bMakeNewRecord = false;
						// Records are updated one by one, so an exception stops the rest and
						// returns false, leaving earlier rows already inactive.
						oPurchProj.MqProject.Record.Update(ref sUpdateParams, ref iID, ref bMakeNewRecord);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}
		
		/// <summary>
		/// Finds line item records linked to the base purchase through tblLineItem, where B.nID is
		/// the purchase and B.nRelID the line item. Each one is copied with its dates shifted by
		/// the interval through VNPurchase.GetNextDate. Dates equal to DateTime.MinValue are left
		/// out, so the update string is "start=...;end=...", one of these, or empty.
		/// </summary>
		public bool Copy(int iBasePurchaseID, int iNewPurchaseID, bool bAddToLic, string sUpdateCopiedRec, int iIncreaseDatesInterval, VNProject oPurchProj)
		{
			try
			{
				bool bAllSuccess = true;
				
				string sSQL = "SELECT A.[nID], [" + Constants.FLD_START_DATE + "], [" + Constants.FLD_END_DATE + "] FROM [tblDts] AS A LEFT JOIN [tblLineItem] AS B ON A.[nID]=B.[nRelID] WHERE B.[nID]=" + iBasePurchaseID;
				DataSet ds = oPurchProj.DataStore(VNProject.DATSRC_CURRENT).ExecuteQuery(sSQL);
				
				if(ds.Tables[0] != null)
				{
					foreach(DataRow dr in ds.Tables[0].Rows)
					{
						int iRelID = MqCenUtilsTemp.IfNullL(dr["nID"]);
						DateTime dtStart = MqCenUtils.IfNullDate(dr[Constants.FLD_START_DATE]);
						DateTime dtEnd = MqCenUtils.IfNullDate(dr[Constants.FLD_END_DATE]);
						string sParams = "";

						if(dtStart != DateTime.MinValue)
						{
							sParams += Constants.FLD_START_DATE + "=" + VNPurchase.GetNextDate(iIncreaseDatesInterval, dtStart);
						}
						if(dtEnd != DateTime.MinValue)
						{
							if(sParams != "")
								sParams += ";";
							sParams += Constants.FLD_END_DATE + "=" + VNPurchase.GetNextDate(iIncreaseDatesInterval, dtEnd);
						}
						
						IMqERecordsMgr eRecMgr = (IMqERecordsMgr)oPurchProj.MqProject.Record;
						
						// Returns the ID of the new copy, which is then linked to the new
						// purchase.
						int iInvoiceID = eRecMgr.Copy(iRelID, sParams);
						
						// If linking fails, the overall result becomes false, but the remaining
						// line items are still copied.
						if(SaveRelRecEntry(iNewPurchaseID, iInvoiceID, "tblLineItem", "nID", "nRelID", oPurchProj.DataStore(VNProject.DATSRC_CURRENT)))
						{
							// The update string is applied to the original line item, not the
							// copy, and only after the link succeeded.
							if(sUpdateCopiedRec != "")
							{
								bool bForNew = false;
								oPurchProj.MqProject.Record.Update(ref sUpdateCopiedRec, ref iRelID, ref bForNew);
							}
							
							if(bAddToLic)
							{
								// License purchase records in the specific data source that point
								// at the original line item are linked to the copy as well; their
								// link results are ignored.
								string sSql = "SELECT [nID] FROM [tblLMPurch] WHERE [nRelID]=" + iRelID;
								DataSet dsLic = oPurchProj.DataStore(VNProject.DATSRC_SPECIFIC).ExecuteQuery(sSql);
								
								if(dsLic.Tables[0] != null)
								{
									foreach(DataRow drLic in dsLic.Tables[0].Rows)
									{
										int iLicRecID = MqCenUtilsTemp.IfNullL(drLic["nID"]);
										SaveRelRecEntry(iLicRecID, iInvoiceID, "tblLMPurch", "nID", "nRelID", oPurchProj.DataStore(VNProject.DATSRC_SPECIFIC));
									}
								}
							}
						}
						else
						{
							bAllSuccess = false;
						}
					}
				}
				return bAllSuccess;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}
		
		/// <summary>
		/// Adds the pair (iID1, iID2) to the table only when no matching row exists, so repeated
		/// calls create no duplicates and still return true. AddNew with field and value arrays
		/// saves the row at once on an open keyset, optimistic recordset.
		/// </summary>
		private bool SaveRelRecEntry(int iID1, int iID2, string sTableName, string sIDField1, string sIDField2, VNDataStore oDatastore)
		{
			try
			{
				//execute new query:
				string sSQL = "SELECT * FROM [" + sTableName + "] WHERE [" + sIDField1 + "]=" + iID1 + " AND [" + sIDField2 + "]=" + iID2;
				Recordset oRec = new Recordset();
				cenDSConnectionReturnEnum connRes = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
				oRec.Open(sSQL, oDatastore.MQDataStore.GetConnection(ref connRes), CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdText);
				if(oRec.EOF == true)
				{
					oRec.AddNew(new object[]{sIDField1, sIDField2}, new object[]{iID1, iID2});
				}
				
				oRec.Close();
				
				return true;
			}
			catch(Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}
		
		
		/// <summary>
		/// Generates resources (assets) for line items that were created before asset was known to the utility
		/// </summary>
		public bool GenerateAssets(IMqCenApp oCenApp, VNProject oAssetProject)
		{
			// Uses defaults: all line items that need validation, no deletion of surplus assets,
			// and no restriction to pending items.
			return GenerateAssets(oCenApp, oAssetProject, -1);
		}

		public bool GenerateAssets(IMqCenApp oCenApp, VNProject assetProject, int iLineItemID = -1, bool bDeleteSurplusAssets = false, bool bOnlyPendingProcessing = false)
		{
			try
			{
				string sWhere = "";
				string sLineItemTypes = Constants.LINE_ITEM_TYPE_NEW_LICENSE + "," + Constants.LINE_ITEM_TYPE_SUBSCRIPTION + "," + Constants.LINE_ITEM_TYPE_ASSET;
				
				sWhere = "A.[" + Constants.FLD_LINE_ITEM_AUTO_CREATE_ASSETS + "]<>0";
				// A positive ID selects that one line item and skips the validation-date test, so
				// it is processed even if already validated. -1 or 0 selects every item updated
				// since its last assets validation or never validated.
				if(iLineItemID > 0)
				{
					sWhere += " AND A.[nID]=" + iLineItemID;
				}
				else
				{
					sWhere += " AND (A.[" + PurchaseLineItem.FLD_LAST_ASSETS_VALIDATION + "]< A.[" + PurchaseLineItem.FLD_LAST_UPDATE_DATE  + "] OR A.[" + PurchaseLineItem.FLD_LAST_ASSETS_VALIDATION + "] IS NULL) ";
				}
				if(bOnlyPendingProcessing)
				{
					sWhere += " AND A.[" + PurchaseLineItem.FLD_PROCESS_PENDING + "]=" + ((int)PurchaseLineItem.PendingStatus.Pending).ToString("D");
				}
				// The type list is built from constants with commas, so this condition is always
				// added.
				if(sLineItemTypes != "")
				{
					sWhere += " AND A.[" + Constants.FLD_LINE_ITEM_SUB_TYPE + "] IN(" + sLineItemTypes + ") AND A.[" + Constants.FLD_LINE_ITEM_STATUS + "]=" + Constants.LINE_ITEM_STATUS_ACTIVE;
				}
				
				// A is the line item, B the tblLineItem link and C the purchase supplying supplier
				// and dates. The LEFT JOINs keep line items with no purchase, whose purchase
				// columns come back null.
				string sql = "SELECT A.[nID], A.[" + Constants.FLD_LINE_ITEM_ASSET_TYPE + "], A.[" + Constants.FLD_LINE_ITEM_QUANTITY + "], A.[" + Constants.FLD_LINE_ITEM_DEPARTMENT + 
					"], A.[" + Constants.FLD_LINE_ITEM_LOCATION + "], A.[" + Constants.FLD_LINE_ITEM_REFERENCE_ID + "], A.[" + Constants.FLD_LINE_ITEM_UNIT_PRICE + 
					"],C.[" + Constants.FLD_PURCHASE_SUPPLIER + "],C.[" + Constants.FLD_PURCHASE_PURCHASED_DATE + "],C.[" + Constants.FLD_PURCHASE_RECEIVED_DATE + 
					"] FROM [tblDts] AS A LEFT JOIN [tblLineItem] AS B ON A.nID=B.nRelID LEFT JOIN [tblDts] AS C ON B.nID=C.nID WHERE " + sWhere;
				
				MqEventLog.LogInformation("SWDisc.VNLineItem.GenerateAssets, Getting Line Items:" + sql, MqEventLog.EventLogLevel.LogFile);
				
				DataSet ds = assetProject.DataStore(VNProject.DATSRC_ASSETS).ExecuteQuery(sql);
				
				DataTable dt = ds.Tables[0];
				
				if(dt != null)
				{
					MqEventLog.LogInformation("LineItemManager.GenerateAssets, Line Items to process:" + dt.Rows.Count + "\nPending line items only:" + bOnlyPendingProcessing + "\nSpecific line item only:" + iLineItemID);
					foreach(DataRow dr in dt.Rows)
					{
						//How many assets we are allocated in total for this line item:
						int iTotalAssetsForLine = MqCenUtilsTemp.IfNullL(dr[Constants.FLD_LINE_ITEM_QUANTITY]);
						
						PurchaseLineItem lineItem = new PurchaseLineItem();
						lineItem.Load(dr);

						// Items with no asset type are skipped and keep their pending status.
						if(lineItem.AssetType > 0)
						{
							VNAssetCollection assetsForLineItem = new VNAssetCollection();
							
							//Find how many assets we currently have as active for the same line item id:
							string sWhereAssets = "Invoice_Reference=" + lineItem.ID + " AND ((Asset_Sub_status<>6 AND Asset_Sub_status<>7) OR Asset_Sub_status IS NULL) AND tShowInSummary='-1'";
							
							assetsForLineItem.Load(assetProject.DataStore(VNProject.DATSRC_CURRENT), sWhereAssets);
							
							int iAssetsForLineItem = assetsForLineItem.Count();	//How many assets we currently have as active for the same line item id
							
							MqEventLog.LogInformation("SWDisc.VNLineItem.GenerateAssets, Loaded " + iAssetsForLineItem + " asset instances of line item " + lineItem.ID + ". The line item is for a total of:" + iTotalAssetsForLine, MqEventLog.EventLogLevel.Production);
							
							// With quantity 10 and 7 active assets, 3 are created, and the flag is
							// cleared only if all 3 succeed. With exactly 10, the flag is cleared.
							// With 12, only bDeleteSurplusAssets leads to deletions; otherwise
							// nothing changes.
							if(iAssetsForLineItem < iTotalAssetsForLine)
							{
								if(CreateAssetsFromPurchase(lineItem, oCenApp, assetProject, iTotalAssetsForLine - iAssetsForLineItem, iTotalAssetsForLine))
								{
									lineItem.UpdateAutoCreateAssetsStatus(PurchaseLineItem.PendingStatus.NotPending, assetProject);
								}
							}
							else if(iAssetsForLineItem == iTotalAssetsForLine)
							{
								lineItem.UpdateAutoCreateAssetsStatus(PurchaseLineItem.PendingStatus.NotPending, assetProject);
							}
							else if(bDeleteSurplusAssets && iAssetsForLineItem > iTotalAssetsForLine)
							{
								//We have more assets then the ones this purchase would account for.
								
								int iDeleted = 0;
								
								MqEventLog.LogInformation("SWDisc.VNLineItem.GenerateAssets, Too many Asset Instances. Will delete some", MqEventLog.EventLogLevel.LogFileError);
								foreach(VNAsset a in assetsForLineItem)
								{
									// Only assets with Status 2 are deleted. Deleting stops once
									// the remaining count reaches the quantity, and a failed
									// delete is not counted.
									if(a.Status == 2)
									{
										IMqRecordsMgr recMgr = (IMqRecordsMgr)assetProject.MqProject.Record;
										
										MqEventLog.LogWarning("SWDisc.LineItemManager.GenerateAssets, Deleting:" + a.ID);
										
										bool bForNewRecord = false;
										if(recMgr.DeleteRecord(a.ID, ref bForNewRecord))
										{
											iDeleted++;
										}
										
										if(iAssetsForLineItem - iDeleted == iTotalAssetsForLine)
										{
											break;
										}
									}
								}
								
								// With 12 active assets, quantity 10 and only one status-2 asset,
								// 11 remain, so a warning is logged and the flag stays pending.
								if(iAssetsForLineItem - iDeleted > iTotalAssetsForLine)
								{
									VNAssetTypeCollection types = new VNAssetTypeCollection();
									types.Load(assetProject.DataStore(VNProject.DATSRC_CURRENT), "nID=" + lineItem.AssetType);
									
									// Falls back to the numeric type ID when the type is not
									// found.
									string sAssetTypeName = lineItem.AssetType.ToString();
									if(types.Exists(lineItem.AssetType))
									{
										sAssetTypeName = types.Item(lineItem.AssetType).Name;
									}
									
									MqEventLog.LogWarning("There are more assets of type '" + sAssetTypeName + "' that are not in stock (" + (iAssetsForLineItem - iDeleted) + ") than you have purchased (" + iTotalAssetsForLine + ")");
								}
								else
								{
									lineItem.UpdateAutoCreateAssetsStatus(PurchaseLineItem.PendingStatus.NotPending, assetProject);
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}

		/// <summary>
		/// Attempts exactly assetsToCreate creations and keeps going after failures, returning
		/// false if any failed. Partial creation is therefore possible; a later run recounts the
		/// active assets. The logged number is the zero-based attempt index.
		/// </summary>
		private bool CreateAssetsFromPurchase(PurchaseLineItem lineItem, IMqCenApp cenApp, VNProject assetProject, int assetsToCreate, int totalAssetsToReach)
		{
			bool bSuccess = true;
			
			for(int iCreated = 0; iCreated < assetsToCreate; iCreated++)
			{
				VNAsset a = new VNAsset();
				if(a.CreateFromPurchase(lineItem, cenApp, assetProject))
				{
					MqEventLog.LogInformation("SWDisc.PurchaseLineItemManager.CreateAssetsFromPurchase, Created new asset:" + iCreated + " with Asset ID:" + a.ID + ".\nNeed to create " + assetsToCreate + " assets for a total of " + totalAssetsToReach, MqEventLog.EventLogLevel.Production);
				}
				else
				{
					bSuccess = false;
					MqEventLog.LogInformation("SWDisc.PurchaseLineItemManager.CreateAssetsFromPurchase, Failed creating new asset:" + iCreated + ".\nNeed to create " + assetsToCreate + " assets for a total of " + totalAssetsToReach, MqEventLog.EventLogLevel.Production);
				}
			}
			
			return bSuccess;
		}
	}
}
