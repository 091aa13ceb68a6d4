/*
 * Holds the Census field names and the integer codes that the jobs read and write on purchases,
 * line items and license records. The string constants are column names used when reading or
 * updating records, and the integer constants are the values stored in those columns. The values
 * must match the columns and codes in the Census data stores, so renaming or renumbering one here
 * changes which records the jobs match or what they write.
 */
namespace DradaTor
{
	/// <summary>
	/// Census field names and codes of the purchases, line items and licenses
	/// </summary>
	internal class Constants
	{
		public const string FLD_INV_TYPE = "Invoice_Type";
		public const int INVOICE_TYPE_LINE_ITEM = 2;

		public const string FLD_LINE_ITEM_STATUS = "Line_Item_Status";
		public const int LINE_ITEM_STATUS_ACTIVE = 1;
		public const int LINE_ITEM_STATUS_INACTIVE = 2;

		public const string FLD_START_DATE = "Start_Date";
		public const string FLD_END_DATE = "End_Date";

		public const string FLD_LINE_ITEM_SUB_TYPE = "Line_Item_Type";
		public const int LINE_ITEM_TYPE_NEW_LICENSE = 1;
		public const int LINE_ITEM_TYPE_SUBSCRIPTION = 2;
		public const int LINE_ITEM_TYPE_ASSET = 3;

		public const string FLD_LINE_ITEM_AUTO_CREATE_ASSETS = "Auto_Create_Assets";
		public const string FLD_LINE_ITEM_ASSET_TYPE = "Asset_Type";
		public const string FLD_LINE_ITEM_QUANTITY = "Quantity";
		public const string FLD_LINE_ITEM_DEPARTMENT = "Department";
		public const string FLD_LINE_ITEM_LOCATION = "Location";
		public const string FLD_LINE_ITEM_REFERENCE_ID = "Reference_ID";
		public const string FLD_LINE_ITEM_UNIT_PRICE = "Unit_Price";
		/// <summary>
		/// Takes its value from PurchaseLineItem instead of repeating the text, so this name and
		/// the one PurchaseLineItem uses stay the same. It is static readonly because it is set
		/// from that field and not written as a literal.
		/// </summary>
		public static readonly string FLD_LINE_ITEM_PROCESS_PENDING = PurchaseLineItem.FLD_PROCESS_PENDING;

		public const string FLD_PURCHASE_SUPPLIER = "Supplier";
		public const string FLD_PURCHASE_PURCHASED_DATE = "Purchased_Date";
		public const string FLD_PURCHASE_RECEIVED_DATE = "Received_Date";

		public const int LM_TYPE_LIC_BLOCK = 1;
		public const int LM_STATUS_ACTIVE = 1;
		public const int LM_STATUS_INACTIVE = 2;
	}
}
