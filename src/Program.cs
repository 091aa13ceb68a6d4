/*
 * Starts the command-line tool: it creates the Census app and opens the projects, then runs the
 * one job that the first argument names. Every path returns a process exit code. A job that
 * returns a bool gives 0 on success and 1 on failure, the other jobs give 0, and an unknown
 * command or bad arguments print the usage text and give 2. Only IndexOutOfRangeException and
 * FormatException from reading the arguments are turned into usage; any other exception leaves
 * Main.
 */
using System;
using MqCenX20;
using VNDBUtils;

namespace DradaTor
{
	/// <summary>
	/// The start: creates the Census app and its projects, and runs the job that the first argument names
	/// </summary>
	internal class Program
	{
		const string USAGE = "usage: DradaTor expire-line-items | copy-line-items BASE NEW MONTHS ADDTOLIC [UPDATE] | generate-assets [LINEITEM] [DELETESURPLUS] [PENDINGONLY] | generate-licenses | license-status | link-licenses | calculate-totals | validate-installations [TOP] | need-asset-type | unauthorized WHERE";

		public static int Main(string[] args)
		{
			IMqCenApp oCenApp = new CMqCenApp();
			VNProject oAssetProject = new VNProject(oCenApp, "Resources01");
			VNProject oPurchProject = new VNProject(oCenApp, "Purchases&Agreements01");
			VNProject oLicMgrProject = new VNProject(oCenApp, "LicenseManager01");
			VNProject oInstallationsProject = new VNProject(oCenApp, "Installations01");
			// This project is opened but not stored in a variable.
			new VNProject(oCenApp, "InventoriedSoftware01");	// read by the installations' queries

			VNDataStore installationsDat = oInstallationsProject.DataStore(VNProject.DATSRC_CURRENT);
			VNAssetTypeCollection assetTypes = new VNAssetTypeCollection();
			try
			{
				// With no arguments the switch tests "", which matches no case, so control falls
				// through to the usage text.
				switch(args.Length > 0 ? args[0] : "")
				{
					case "expire-line-items":
						return Result(new PurchaseLineItemManager().SetStatus(oPurchProject));
					case "copy-line-items":
						// The arguments reach Copy in a different order from the command line. For
						// example, "copy-line-items 10 20 12 true" calls Copy(10, 20, true, "",
						// 12, ...), because MONTHS (args[3]) is passed last and ADDTOLIC (args[4])
						// third.
						return Result(new PurchaseLineItemManager().Copy(int.Parse(args[1]), int.Parse(args[2]), bool.Parse(args[4]), args.Length > 5 ? args[5] : "", int.Parse(args[3]), oPurchProject));
					case "generate-assets":
						// Any optional argument that is left out gets a default: -1 for the line
						// item and false for both flags. bool.Parse accepts only "true" or "false"
						// in any letter case, and any other text ends in usage.
						return Result(new PurchaseLineItemManager().GenerateAssets(oCenApp, oAssetProject, args.Length > 1 ? int.Parse(args[1]) : -1, args.Length > 2 && bool.Parse(args[2]), args.Length > 3 && bool.Parse(args[3])));
					case "generate-licenses":
						// The asset types must be loaded before GenerateLicenses runs, and the
						// same holds for CalculateTotals below.
						assetTypes.Load(oAssetProject.DataStore(VNProject.DATSRC_CURRENT));
						return Result(assetTypes.GenerateLicenses(oLicMgrProject));
					case "license-status":
						return Result(new VNLicMgr().SetStatus(oLicMgrProject));
					case "link-licenses":
						return Result(new VNLicMgr().LinkToAssets(oCenApp, oAssetProject));
					case "calculate-totals":
						assetTypes.Load(oAssetProject.DataStore(VNProject.DATSRC_CURRENT));
						assetTypes.CalculateTotals(oAssetProject);
						return 0;
					case "validate-installations":
						// TOP defaults to 100. For each computer, the last import time is read
						// before its installations are checked. Each installation is given its
						// Computer before UpdateStatus runs, and the computer is time-stamped only
						// after all its installations are done.
						foreach(Computer computer in VNInstallationCollection.GetComputers_NeedStatusValidation(args.Length > 1 ? int.Parse(args[1]) : 100, oAssetProject, oInstallationsProject))
						{
							DateTime dtLastImport = VNInstallationCollection.GetLastImportTimestamp(computer.Name, oInstallationsProject);
							// A new collection is built for each computer, so installations from
							// one computer do not carry over to the next.
							VNInstallationCollection computerInstallations = new VNInstallationCollection(installationsDat, false);
							computerInstallations.Load_NeedStatusValidation(computer.Name);
							foreach(Installation installation in computerInstallations)
							{
								installation.Computer = computer;
								installation.UpdateStatus(dtLastImport, oInstallationsProject);
							}
							computer.TimestampInstallationsValidation(oAssetProject);
						}
						return 0;
					case "need-asset-type":
						new VNInstallationCollection(installationsDat, false).Load_NeedAssetType();
						return 0;
					case "unauthorized":
						// WHERE is required: if args[1] is missing, an IndexOutOfRangeException is
						// thrown and the usage text is printed.
						VNInstallationCollection installations = new VNInstallationCollection(installationsDat, false, args[1]);
						installations.Load_Unauthorized();
						Console.WriteLine(installations.Count() + " installations on " + installations.UniqueCount() + " computers");
						return 0;
				}
			}
			catch(Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
			{
			}
			// Reached when no case returned a value or when argument parsing was caught above.
			Console.WriteLine(USAGE);
			return 2;
		}

		private static int Result(bool bSuccess)
		{
			return bSuccess ? 0 : 1;
		}
	}
}
