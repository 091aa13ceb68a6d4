/*
 * Creates an asset record from a purchase line item in two steps: a CMqAsset adds a bare record of
 * the line item's asset type and yields its ID, then the asset project's records manager writes
 * the purchase fields onto that record as one "Field=Value;..." string. Every failure comes back
 * as false, and an exception is logged rather than thrown.
 */
using System;
using MqCenX20;
using MqCensusWeb65;
using MqUtilsNET;
using VNDBUtils;

namespace DradaTor
{
	class VNAsset
	{
		public int ID;
		public string Name;
		public Computer.StateEnum State;
		public int Status;
		public int RelatedPurchase;

		/// <summary>
		/// Creates one asset of the line item's asset type, in stock, with the purchase fields of the line item
		/// </summary>
		public bool CreateFromPurchase(PurchaseLineItem lineItem, IMqCenApp cenApp, VNProject assetProject)
		{
			try
			{
				CMqAsset oMqAsset = new CMqAsset();
				oMqAsset.Initialize(cenApp);
				ID = oMqAsset.Prepare(lineItem.AssetType);
				// A non-positive ID counts as failure. The field update is skipped, and ID keeps
				// that value.
				if(ID <= 0)
				{
					return false;
				}

				// Asset_Sub_status=2 and tShowInSummary=-1 are always written. The optional fields
				// below are appended only when set, so a DateTime.MinValue date or a zero ID or
				// price leaves that field untouched.
				string sSetFields = "Invoice_Reference=" + lineItem.ID + ";Asset_Sub_status=2;tShowInSummary=-1;Reference_ID=" + lineItem.ReferenceID;
				if(lineItem.PurchaseDate != DateTime.MinValue)
					sSetFields += ";Purchased_Date=" + lineItem.PurchaseDate;
				if(lineItem.DeliveryDate != DateTime.MinValue)
					sSetFields += ";Delivery_Date=" + lineItem.DeliveryDate;
				if(lineItem.LocationID > 0)
					sSetFields += ";Location=" + lineItem.LocationID;
				if(lineItem.DepartmentID > 0)
					sSetFields += ";Allocated_to_Department=" + lineItem.DepartmentID;
				if(lineItem.SupplierID > 0)
					sSetFields += ";Supplier_Seller=" + lineItem.SupplierID;
				if(lineItem.UnitPrice > 0)
					sSetFields += ";Unit_Price=" + lineItem.UnitPrice;

				bool bForNewRecord = false;
				return assetProject.MqProject.Record.Update(ref sSetFields, ref ID, ref bForNewRecord);
			}
			catch(Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}
	}
}
