/*
 * End-to-end xUnit tests that run the program's command-line verbs against fresh SQLite Census
 * databases and check the rows left behind. Each test seeds tables through Sql, calls Run with a
 * verb and its arguments, then reads results back with Column, which joins one column's values by
 * spaces so a whole outcome compares as one string. InThai wraps runs whose date handling must not
 * depend on the client culture. Successful jobs return 0, and the last class checks exit code 2
 * for bad input.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MqCenX20;
using VNDBUtils;
using Xunit;

namespace DradaTor.Tests
{
	public class PurchaseJobTests : CensusTest
	{
		[Fact]
		public void ExpireLineItems_SetsOnlyActiveExpiredLineItemsInactive()
		{
			// Row 1 is active, of Invoice_Type 2 and past its End_Date. Row 2 ends in the future,
			// row 3 has another invoice type and row 4 has no end date, so only row 1 should
			// become status 2.
			Sql(Purchases, "INSERT INTO tblDts (nID, Invoice_Type, Line_Item_Status, End_Date) VALUES " +
				"(1, 2, 1, '2020-01-31'), (2, 2, 1, '06/30/2099'), (3, 1, 1, '2020-01-31'), (4, 2, 1, NULL)");

			// Runs under th-TH to show the expiry check still reads '2020-01-31' and '06/30/2099'
			// as US dates.
			Assert.Equal(0, InThai(() => Run("expire-line-items")));
			Assert.Equal("2 1 1 1", Column(Purchases, "SELECT Line_Item_Status FROM tblDts ORDER BY nID"));

			// Resets every status so that SetStatus, called directly rather than through the verb,
			// must reach the same result.
			Sql(Purchases, "UPDATE tblDts SET Line_Item_Status = 1");
			Assert.True(InThai(() => new VNLineItem().SetStatus(new VNProject(new CMqCenApp(), Purchases))));
			Assert.Equal("2 1 1 1", Column(Purchases, "SELECT Line_Item_Status FROM tblDts ORDER BY nID"));
		}

		[Fact]
		public void CopyLineItems_MovesDatesLinksCopiesAndAddsThemToLicensesOnlyWhenAsked()
		{
			// Line item 1 has both dates, line item 2 only an End_Date. Both are linked to
			// purchase 100, and license 50 is linked to line item 1 only.
			Sql(Purchases, "INSERT INTO tblDts (nID, tBriefDescription, Line_Item_Status, Start_Date, End_Date) VALUES " +
				"(1, 'a', 1, '2026-01-15', '2027-01-14'), (2, 'b', 1, NULL, '2026-06-30'); INSERT INTO tblLineItem VALUES (100, 1), (100, 2)");
			Sql(Licenses, "INSERT INTO tblLMPurch VALUES (50, 1)");
			// {0} is the target purchase. Ordering by description makes row 0 the copy of 'a' and
			// row 1 the copy of 'b'.
			string sCopies = "SELECT A.nID, Start_Date, End_Date FROM tblDts AS A JOIN tblLineItem AS B ON A.nID = B.nRelID WHERE B.nID = {0} ORDER BY tBriefDescription";

			// Copies purchase 100's line items to purchase 200, moving dates by 12 months, with
			// license linking off.
			Assert.Equal(0, Run("copy-line-items", "100", "200", "12", "false"));
			DataRowCollection copies = Sql(Purchases, string.Format(sCopies, 200));
			Assert.Equal(2, copies.Count);
			// 2026-01-15 plus 12 months gives 2027-01-15, and 2027-01-14 gives 2028-01-14.
			Assert.Equal(new DateTime(2027, 1, 15), DateTime.Parse((string)copies[0]["Start_Date"]));
			Assert.Equal(new DateTime(2028, 1, 14), DateTime.Parse((string)copies[0]["End_Date"]));
			// A NULL Start_Date stays NULL rather than becoming a moved default date.
			Assert.IsType<DBNull>(copies[1]["Start_Date"]);
			Assert.Equal(new DateTime(2027, 6, 30), DateTime.Parse((string)copies[1]["End_Date"]));
			Assert.Equal("50:1", Column(Licenses, "SELECT nID || ':' || nRelID FROM tblLMPurch"));
			// Without extra fields, the originals keep status 1.
			Assert.Equal("1 1", Column(Purchases, "SELECT Line_Item_Status FROM tblDts WHERE nID IN (1, 2)"));

			// One month, license linking on, and Line_Item_Status=2 as an extra field, which ends
			// up on the original line items.
			Assert.Equal(0, Run("copy-line-items", "100", "300", "1", "true", "Line_Item_Status=2"));
			copies = Sql(Purchases, string.Format(sCopies, 300));
			// 2026-01-15 plus one month gives 2026-02-15.
			Assert.Equal(new DateTime(2026, 2, 15), DateTime.Parse((string)copies[0]["Start_Date"]));
			// License 50 also gains the new copy of line item 1. The copy of line item 2 gets no
			// link, since its original had none.
			Assert.Equal("50:1 50:" + copies[0]["nID"], Column(Licenses, "SELECT nID || ':' || nRelID FROM tblLMPurch"));
			Assert.Equal("2 2", Column(Purchases, "SELECT Line_Item_Status FROM tblDts WHERE nID IN (1, 2)"));
		}
	}

	public class AssetJobTests : CensusTest
	{
		/// <summary>
		/// Shared column prefix for seeding line items; each test appends its own extra columns and
		/// VALUES.
		/// </summary>
		const string LINE_ITEM = "INSERT INTO tblDts (nID, Line_Item_Status, Line_Item_Type, Auto_Create_Assets, Asset_Type, Quantity, ";

		[Fact]
		public void GenerateAssets_CreatesAssetsWithPurchaseFieldsAndSkipsLineItemWithoutAssetType()
		{
			// Purchase 300 supplies the supplier and both dates. Line item 11 wants two assets of
			// type 7, line item 13 has no asset type, and both are pending.
			Sql(Purchases, "INSERT INTO tblDts (nID, Supplier, Purchased_Date, Received_Date) VALUES (300, 8, '2026-03-01', '2026-03-05');" +
				LINE_ITEM + "Department, Location, Reference_ID, Unit_Price, Process_Pending) VALUES " +
				"(11, 1, 1, 1, 7, 2, 4, 5, 'INV-9', 12.5, 1), (13, 1, 3, 1, NULL, 2, NULL, NULL, NULL, NULL, 1);" +
				"INSERT INTO tblLineItem VALUES (300, 11), (300, 13)");

			Assert.Equal(0, Run("generate-assets"));
			DataRowCollection assets = Sql(Assets, "SELECT Level_2, Invoice_Reference, Asset_Sub_status, tShowInSummary, Reference_ID, " +
				"Location, Allocated_to_Department, Supplier_Seller, Unit_Price, Purchased_Date, Delivery_Date FROM tblDts");
			Assert.Equal(2, assets.Count);
			foreach(DataRow asset in assets)
			{
				// Asset type 7 and line item 11, followed by sub-status 2, tShowInSummary -1, the
				// reference, location 5, department 4, supplier 8 taken from the purchase, and
				// unit price 12.5.
				Assert.Equal("7 11 2 -1 INV-9 5 4 8 12.5", string.Join(" ", asset.ItemArray.Take(9)));
				Assert.Equal(new DateTime(2026, 3, 1), DateTime.Parse((string)asset["Purchased_Date"]));
				Assert.Equal(new DateTime(2026, 3, 5), DateTime.Parse((string)asset["Delivery_Date"]));
			}
			// Line item 11 has Process_Pending cleared and a validation date set. Line item 13,
			// skipped, keeps both as seeded.
			DataRowCollection lineItems = Sql(Purchases, "SELECT Process_Pending, dLastAssetsValidation FROM tblDts WHERE nID IN (11, 13) ORDER BY nID");
			Assert.IsType<DBNull>(lineItems[0][0]);
			Assert.IsType<string>(lineItems[0][1]);
			// SQLite returns integers as long, hence 1L.
			Assert.Equal(1L, lineItems[1][0]);
			Assert.IsType<DBNull>(lineItems[1][1]);
		}

		[Fact]
		public void GenerateAssets_DeletesSurplusInStockAssetsOnlyWhenAskedAndValidatesOnlyWhenQuantityIsReached()
		{
			// Line items 12 and 14 each want one asset of type 8.
			Sql(Purchases, LINE_ITEM + "Process_Pending) VALUES (12, 1, 3, 1, 8, 1, 1), (14, 1, 3, 1, 8, 1, 1)");
			// Line item 12 has two in-stock assets (sub-status 2) plus one each of statuses 1 and
			// 6. Line item 14 has one in stock and two of status 1.
			Sql(Assets, "INSERT INTO tblDts (Invoice_Reference, Asset_Sub_status, tShowInSummary) VALUES " +
				"(12, 2, '-1'), (12, 1, '-1'), (12, 2, '-1'), (14, 1, '-1'), (14, 2, '-1'), (14, 1, '-1'), (12, 6, '-1')");

			// With deletion off, all seven assets remain.
			Assert.Equal(0, Run("generate-assets", "-1", "false"));
			Assert.Equal("7", Column(Assets, "SELECT COUNT(*) FROM tblDts"));

			// With deletion on, every sub-status 2 asset goes, two of 12's and one of 14's,
			// leaving 12:1 14:1 14:1 12:6.
			Assert.Equal(0, InThai(() => Run("generate-assets", "-1", "true")));
			Assert.Equal("12:1 14:1 14:1 12:6", Column(Assets, "SELECT Invoice_Reference || ':' || Asset_Sub_status FROM tblDts ORDER BY nID"));
			// The wide BETWEEN range only checks that a date was written, and only line item 12
			// gets one.
			Assert.Equal("12", Column(Purchases, "SELECT nID FROM tblDts WHERE dLastAssetsValidation BETWEEN '2020-01-01' AND '2099-01-01'"));
		}

		[Fact]
		public void GenerateAssets_HonoursLineItemPendingOnlyAndLastValidation()
		{
			// Line item 21 is pending and never validated, and 22 and 24 are not pending. Line
			// item 23 was validated after its last update, while 25 was updated after its last
			// validation.
			Sql(Purchases, LINE_ITEM + "Process_Pending, dLastAssetsValidation, dLastUpdateDate) VALUES (21, 1, 1, 1, 7, 1, 1, NULL, NULL), " +
				"(22, 1, 1, 1, 7, 1, NULL, NULL, NULL), (23, 1, 1, 1, 7, 1, 1, '01/05/2027', '12/01/2026'), " +
				"(24, 1, 1, 1, 7, 1, NULL, NULL, NULL), (25, 1, 1, 1, 7, 1, 1, '12/01/2025', '05/01/2026')");

			// Naming line item 22 processes just that one, although it is not pending.
			Assert.Equal(0, Run("generate-assets", "22"));
			Assert.Equal("22", Column(Assets, "SELECT Invoice_Reference FROM tblDts ORDER BY nID"));

			// A run over pending line items adds assets for 21 and 25 only, skipping 23 and the
			// non-pending 24.
			Assert.Equal(0, Run("generate-assets", "-1", "false", "true"));
			Assert.Equal("22 21 25", Column(Assets, "SELECT Invoice_Reference FROM tblDts ORDER BY nID"));
		}
	}

	public class LicenseJobTests : CensusTest
	{
		[Fact]
		public void GenerateLicenses_CreatesOneLicensePerAssetTypeOnce()
		{
			// Asset types 7 and 8 have usage type 2, asset 9 has none, and a license for 8 already
			// exists.
			Sql(Assets, "INSERT INTO tblDts (nID, tBriefDescription, nUsageType) VALUES (7, 'Office', 2), (8, 'Laptop', 2), (9, 'PC1', NULL)");
			Sql(Licenses, "INSERT INTO tblDts (Application_name_, Type, nSubstateID) VALUES (8, 1, 1)");
			string sLicenses = "SELECT Application_name_ || ':' || Type || ':' || nSubstateID || ':' || IFNULL(Units, '') FROM tblDts ORDER BY nID";

			// Only type 7 gets a new license, with Type 1, sub-state 1 and Units 0.
			Assert.Equal(0, Run("generate-licenses"));
			Assert.Equal("8:1:1: 7:1:1:0", Column(Licenses, sLicenses));

			// A second run has nothing to create: it exits with 1 and changes nothing.
			Assert.Equal(1, Run("generate-licenses"));
			Assert.Equal("8:1:1: 7:1:1:0", Column(Licenses, sLicenses));
		}

		[Fact]
		public void LicenseStatus_SetsInactiveOnlyWhenAllItsLineItemsAreInactive()
		{
			// License 1 links only inactive line items 1 and 2. License 2 also links active line
			// item 3.
			Sql(Purchases, "INSERT INTO tblDts (nID, Line_Item_Status) VALUES (1, 2), (2, 2), (3, 1)");
			Sql(Licenses, "INSERT INTO tblDts (nID, nSubstateID) VALUES (1, 1), (2, 1); INSERT INTO tblLMPurch VALUES (1, 1), (1, 2), (2, 2), (2, 3)");

			Assert.Equal(0, Run("license-status"));
			Assert.Equal("2 1", Column(Licenses, "SELECT nSubstateID FROM tblDts ORDER BY nID"));
		}
	}

	public class InstallationJobTests : CensusTest
	{
		[Fact]
		public void ValidateInstallations_SetsStatusByLatestImportAndPicksComputerAgainOnlyAfterNewerImport()
		{
			Sql(Assets, "INSERT INTO tblDts (nID, tBriefDescription, nStateID) VALUES (101, 'PC1', 1), (102, 'PC2', 2)");
			// PC1 has imports at 10:00, 09:54 and 09:56. PC2 has one, and PC9 has no matching
			// asset.
			Sql(Installations, "INSERT INTO tblDts (nID, Device_Name, Last_Imported_Timestamp, nSubstateID) VALUES " +
				"(1, 'PC1', '2020-12-10 10:00:00', 1), (2, 'PC1', '2020-12-10 09:54:00', 1), (3, 'PC1', '2020-12-10 09:56:00', 2), " +
				"(4, 'PC2', '2020-12-10 10:00:00', 1), (5, 'PC9', '2020-12-10 10:00:00', 2)");
			string sStatus = "SELECT IFNULL(nSubstateID, '-') FROM tblDts ORDER BY nID";

			Assert.Equal(0, InThai(() => Run("validate-installations")));
			// PC1's 10:00 and 09:56 rows end as 1 and its 09:54 row as 2. PC2's row, whose asset
			// has nStateID 2, becomes 3, and PC9's row keeps 2.
			Assert.Equal("1 2 1 3 2", Column(Installations, sStatus));
			Assert.Equal("2", Column(Assets, "SELECT COUNT(*) FROM tblDts WHERE dLastInstallationsValidation BETWEEN '2020-01-01' AND '2099-01-01'"));

			// Clearing row 1 and running again leaves it NULL, as no newer import has arrived.
			Sql(Installations, "UPDATE tblDts SET nSubstateID = NULL WHERE nID = 1");
			Assert.Equal(0, Run("validate-installations"));
			Assert.Equal("- 2 1 3 2", Column(Installations, sStatus));

			// A newer import for PC1 gets status 1, while row 1 stays NULL.
			Sql(Installations, "INSERT INTO tblDts (nID, Device_Name, Last_Imported_Timestamp) VALUES (6, 'PC1', '01/01/2999')");
			Assert.Equal(0, Run("validate-installations"));
			Assert.Equal("- 2 1 3 2 1", Column(Installations, sStatus));
		}

		[Fact]
		public void NeedAssetType_LoadsInstallationsWithNoOrAnotherAssetTypeThanTheirInstallationType()
		{
			// Software appA carries asset type 7.
			Sql(Software, "INSERT INTO tblDts (tSID, Asset_Type) VALUES ('appA', 7)");
			Sql(Installations, "INSERT INTO tblDts (nID, tAppSID, Asset_Type, nSubstateID) VALUES " +
				"(1, 'appA', 7, 1), (2, 'appA', NULL, 1), (3, 'appA', 9, 1), (4, 'appA', 9, 2), (5, 'appX', 9, 1)");

			VNInstallationCollection installations = new VNInstallationCollection(new VNProject(new CMqCenApp(), Installations).DataStore(VNProject.DATSRC_CURRENT), false);
			installations.Load_NeedAssetType();
			// Row 1 already matches, row 4 has sub-state 2 and row 5's appX has no software row.
			// That leaves 2 (no type) and 3 (type 9).
			Assert.Equal("2 3", string.Join(" ", installations.Items.Select(i => i.ID).OrderBy(i => i)));
		}

		[Fact]
		public void Unauthorized_CountsInstalledMatchesAndTheirComputers()
		{
			// Asset type 8 has three sub-state 1 installations, on PC1 twice and PC2. PC3's is
			// sub-state 2 and PC4's is type 7.
			Sql(Installations, "INSERT INTO tblDts (Device_Name, Asset_Type, nSubstateID) VALUES " +
				"('PC1', 8, 1), ('PC1', 8, 1), ('PC2', 8, 1), ('PC3', 8, 2), ('PC4', 7, 1)");
			// Output is captured to read the summary, and restored in finally so a failing run
			// does not leave later tests writing into the StringWriter.
			TextWriter stdout = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assert.Equal(0, Run("unauthorized", "[Asset_Type]=8"));
			}
			finally
			{
				Console.SetOut(stdout);
			}
			Assert.EndsWith("3 installations on 2 computers" + Environment.NewLine, output.ToString());
		}
	}

	public class StartTests : CensusTest
	{
		[Theory]
		[InlineData("bogus")]
		[InlineData("copy-line-items", "100")]
		[InlineData("generate-assets", "many")]
		public void UnknownVerbOrBadArguments_ExitWithUsage(params string[] args)
		{
			// An unknown verb, too few copy-line-items arguments and a non-numeric line item ID
			// each return 2.
			Assert.Equal(2, Run(args));
		}
	}
}
