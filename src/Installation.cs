/*
 * Loads software installation rows from the installations data store into Installation objects and
 * sets each one's status from how recently it was imported. VNInstallationCollection builds SQL
 * from a caller-supplied filter plus an optional exclusion of uninstalled rows. It runs the SQL
 * through the data store and turns each returned row into an Installation via Installation.Load,
 * appending to one list that every Load variant shares. Static helpers find computers whose
 * installations were imported at or after their last validation, and a per-computer Load fetches
 * those rows. Installation.UpdateStatus compares an installation's last import with a reference
 * timestamp and writes the resulting status back, but only once its Computer field has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VNDBUtils;
using MqCenX20;
using MqSQL10;
using MqDBTools404;
using ADODB;
using System.Data;
using MqUtilsNET;
using MqCenCore;
using MqCenUtilsNET;

namespace DradaTor
{
	/// <summary>
	/// Installation collection class
	/// </summary>
	class VNInstallationCollection
	{
		/// <summary>
		/// Installations Project Data store
		/// </summary>
		private VNDataStore _InstallationsDat;

		/// <summary>
		/// Backing Store for Items
		/// </summary>
		private List<Installation> _lstInstallations = new List<Installation>();

		/// <summary>
		/// Whether or not to include state=2 (uninstalled) records
		/// </summary>
		private bool mbIncludeUninstalled;

		/// <summary>
		/// Sql Where clause passed by caller to restrict results
		/// </summary>
		private string _sWhere = "";

		/// <summary>
		/// Cached number of unique installs
		/// </summary>
		private int miUniqueCount;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public VNInstallationCollection(VNDataStore installationsDat, bool bIncludeUninstalled, string sWhere = "")
		{
			// The filter is stored raw and later wrapped in parentheses and joined to other
			// conditions; an empty string means no caller filter. A unique count of 0 is what
			// UniqueCount reads as not yet computed.
			_InstallationsDat = installationsDat;
			mbIncludeUninstalled = bIncludeUninstalled;
			_sWhere = sWhere;
			miUniqueCount = 0;
		}
		
		public List<Installation> Items
		{
			get
			{
				// Returns the live backing list, so callers see rows added by later Load calls and
				// can change the list directly.
				return _lstInstallations;
			}
		}
		
		/// <summary>
		/// The WHERE clause is built from two optional parts. For example, a filter "Vendor='X'"
		/// with uninstalled rows excluded gives " (Vendor='X') AND  [nSubstateID]&lt;&gt;2". With
		/// neither part, the clause stays empty. Rows come back newest import first.
		/// </summary>
		public void Load()
		{
			CMqSQLStatement sql = new CMqSQLStatement();
			sql.SelectClause = " [nID], [tSID], [Application_Name], [Vendor], [Version], [Asset_Type], [Installed_Date], [Device_Name], [Application_Platform], [tAppSID], [Last_Imported_Timestamp], [nSubstateID] ";
			sql.FromClause = " [tblDts] ";
			string sWhere = "";
			
			if(_sWhere != "")
			{
				sWhere += " (" + _sWhere + ")";
			}
			
			if(!mbIncludeUninstalled)
			{
				if(!String.IsNullOrEmpty(sWhere))
				{
					sWhere += " AND ";
				}
				// The "D" format writes the enum as its plain decimal value, here 2.
				sWhere += " [nSubstateID]<>" + ((int)Installation.StatusEnum.Uninstalled).ToString("D");
			}
			
			sql.WhereClause = sWhere;
			sql.OrderByClause = " [Last_Imported_Timestamp] DESC";
			this.Load(sql);
			
		}
		
		/// <summary>
		/// Rows are appended without clearing the list, so a second Load adds rows again. Any
		/// exception from the query or from parsing a row is logged and swallowed, and rows added
		/// before the failure stay in the list. Only the first result table is read.
		/// </summary>
		public void Load(CMqSQLStatement sql)
		{
			try
			{
				MqEventLog.LogInformation("VNInstallationCollection.Load, Sql:" + sql.GetSQL(), MqEventLog.EventLogLevel.LogFile);
				DataSet ds = _InstallationsDat.ExecuteQuery(sql.GetSQL());
				
				// The table is disposed after the loop because each row's values have already been
				// read into Installation properties.
				using(DataTable dt = ds.Tables[0])
				{
					foreach(DataRow dr in dt.Rows)
					{
						Installation i = new Installation();
						i.Load(dr);
						_lstInstallations.Add(i);
					}
				}
			}
				catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}
		
		public static DateTime GetLastImportTimestamp(string ComputerName, VNProject installationsProj)
		{
			// Single quotes are doubled so the name stays inside the SQL string literal; "PC'1"
			// becomes 'PC''1'.
			string sql = "SELECT TOP 1 [Last_Imported_Timestamp] FROM [tblDts] WHERE [Device_Name]='" + ComputerName.Replace("'", "''") + "' ORDER BY [Last_Imported_Timestamp] DESC";
			// Reads the newest import time for the device from the project's current data source
			// and passes the scalar through IfNullDate to handle database nulls.
			return MqCenUtils.IfNullDate(installationsProj.DataStore(VNProject.DATSRC_CURRENT).ExecuteScalar(sql));
		}
		
		public void Load_NeedAssetType()
		{
			// Selects installations whose asset type is missing or differs from the asset type of
			// their application, matched by tAppSID against tSID in the other database's table.
			// The change to the stored filter persists, so later Load and UniqueCount calls use it
			// too.
			this._sWhere += " ( [Asset_Type] IS NULL OR [Asset_Type] <> (SELECT [Asset_Type] FROM InventoriedSoftware01_Dat.dbo.[" + InstallationType.TBL_DTS + "] AS B WHERE B.[tSID]=[tAppSID] ) ) ";
			
			Load();
			MqEventLog.LogInformation("VNInstallationCollection, Loaded Installations that need asset type to be set:" + Count(), MqEventLog.EventLogLevel.Production);
		}
		
		public void Load_Unauthorized()
		{
			// Relies wholly on the filter given at construction. The logged count covers the whole
			// list, including rows from earlier loads.
			this.Load();
			
			MqEventLog.LogInformation("VNInstallationCollection, Loaded unauthorized Installations:" + Count(), MqEventLog.EventLogLevel.Production);
		}
		
		/// <returns>The computers which need their status of Installations validated</returns>
		public static List<Computer> GetComputers_NeedStatusValidation(int topComputers, VNProject assetsProject, VNProject installationsProject)
		{
			// Reuses the shared join and filter but selects at most topComputers distinct device
			// names. Each name is looked up in the assets project, and names with no matching
			// Computer are dropped, so the result can be shorter than topComputers. Exceptions are
			// not caught here.
			List<Computer> result = new List<Computer>();
			
			CMqSQLStatement sql = GetSQL_NeedStatusValidation();
			sql.SelectClause = " DISTINCT TOP " + topComputers + " [Device_Name] ";
			// The shared ordering is replaced because SQL Server requires ORDER BY items to appear
			// in the select list of a DISTINCT query, and Last_Imported_Timestamp is not selected.
			sql.OrderByClause = " [Device_Name]";
			
			DataSet ds = installationsProject.ExecuteQuery(sql.GetSQL());
			
			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				VNAssetCollection assets = new VNAssetCollection();
				Computer comp = assets.GetFirstComputer(assetsProject, MqCenUtils.IfNull(dr["Device_Name"]));
				
				if(comp != null)
				{
					result.Add(comp);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// An empty computer name loads every installation that needs validation. Otherwise the
		/// base WHERE clause, which is never empty, is narrowed with AND.
		/// </summary>
		public void Load_NeedStatusValidation(string computerName)
		{
			CMqSQLStatement sql = GetSQL_NeedStatusValidation();
			// Columns are prefixed with A because both joined tables are named tblDts and share
			// column names.
			sql.SelectClause = " A.[nID], A.[tSID], A.[Application_Name], A.[Vendor], A.[Version], A.[Asset_Type], A.[Installed_Date], A.[Device_Name], A.[Application_Platform], A.[tAppSID], A.[Last_Imported_Timestamp], A.[nSubstateID] ";
			if(computerName != "")
			{
				sql.WhereClause += " AND ( [Device_Name]='" + computerName.Replace("'", "''") + "' ) ";
			}

			this.Load(sql);
			
			MqEventLog.LogInformation("VNInstallationCollection, Loaded Installations for computer" + computerName + " that need Status Validation: " + Count(), MqEventLog.EventLogLevel.LogFile);
		}
		
		/// <summary>
		/// Joins installation rows A to resource rows B where the device name equals B's brief
		/// description. It keeps rows imported at or after that computer's last installations
		/// validation, or rows whose computer was never validated. With validation at 10:00, an
		/// import at 10:05 is kept and one at 09:55 is not.
		/// </summary>
		private static CMqSQLStatement GetSQL_NeedStatusValidation()
		{
			CMqSQLStatement sql = new CMqSQLStatement();
			sql.FromClause = " [tblDts] as A " +
				" JOIN Resources01_Dat.dbo.[tblDts] as B " +
				" ON A.[Device_Name]= B.[tBriefDescription] ";
			
			sql.WhereClause = " (A.[Last_Imported_Timestamp] >= B.[" + Computer.FLD_LAST_INSTALLATIONS_VALIDATION + "] OR B.[" + Computer.FLD_LAST_INSTALLATIONS_VALIDATION + "] IS NULL ) ";
			
			sql.OrderByClause = " [Device_Name], [Last_Imported_Timestamp] DESC";
			
			return sql;
		}
		
		public bool Exists(string sUniqueID)
		{
			try
			{
				// A linear scan over loaded rows; with duplicate UniqueIDs it is true if any one
				// matches.
				return _lstInstallations.Exists(x => x.UniqueID == sUniqueID);
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return false;
			}
		}
		
		public Installation Item(string sUniqueID)
		{
			try
			{
				// Returns the first match or null; the list is scanned twice, once by Exists and
				// once by Find.
				if(Exists(sUniqueID))
				{
					return _lstInstallations.Find(x => x.UniqueID == sUniqueID);
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return null;
			}
		}

		
		/// <summary>
		/// Lets foreach run directly over the collection; adding rows while enumerating throws, as
		/// with any List.
		/// </summary>
		public List<Installation>.Enumerator GetEnumerator()
		{
			return _lstInstallations.GetEnumerator();
		}
		
		public int Count()
		{
			try
			{
				// Counts loaded rows, not database rows.
				return _lstInstallations.Count;
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return 0;
			}
		}
		
		/// <summary>
		/// Counts distinct device names using the same filter rules as Load and caches the answer.
		/// A true result of 0 is indistinguishable from not computed, so that query reruns on every
		/// call. Errors return 0.
		/// </summary>
		public int UniqueCount() {
			try {
				if (this.miUniqueCount == 0) {
					string sqlCount = "SELECT DISTINCT([Device_Name]) FROM [tblDts]";
					
					if (_sWhere != "") {
						sqlCount += " WHERE (" + _sWhere + ")";
					}
					
					if (mbIncludeUninstalled == false) {
						// Uses AND only when a WHERE was already added for the caller's filter.
						sqlCount += (_sWhere != "" ? " AND" : " WHERE") + " [nSubstateID]<>" + ((int)Installation.State.Uninstalled).ToString("D");
					}
					
					DataSet ds = this._InstallationsDat.ExecuteQuery(sqlCount);
					
					using (DataTable dt = ds.Tables[0]) {
						// Select() with no filter returns every row, one per distinct device name.
						this.miUniqueCount = dt.Select().Count();
					}
				}
				return this.miUniqueCount;
			} catch (Exception ex) {
				MqEventLog.LogError(ex);
				return 0;
			}
		}

	}
	/// <summary>
	/// Installation class
	/// </summary>
	class Installation
	{
		/// <summary>
		/// Column names shared by the load queries, the row parser and Save.
		/// </summary>
		public const string FLD_ID = "nID";
		public const string FLD_UNIQUE_ID = "tSID";
		public const string FLD_ASSET_TYPE = "Asset_Type";
		public const string FLD_APP_UNIQUE_ID = "tAppSID";
		public const string FLD_STATUS = "nSubstateID";
		public const string FLD_DEVICE_NAME = "Device_Name";
		public const string FLD_LAST_IMPORTED_TIMESTAMP = "Last_Imported_Timestamp";
		public const string FLD_SWAI = "SWAI";
		
		/// <summary>
		/// Minutes to wait before an installation record running on the same computer is to be set as Uninstalled
		/// </summary>
		const int MinutesDifferenceWithSameComputerInstallsBeforeSetAsUninstalled = 5;
		private int _ID;
		private DateTime _LastImported;
		private string _DeviceName;
		/// <summary>
		/// Computer must be assigned by the caller before UpdateStatus; otherwise nothing is saved.
		/// </summary>
		public StatusEnum Status;
		public Computer Computer;
		
		/// <summary>
		/// Its Uninstalled value, 2, matches StatusEnum.Uninstalled and is used by UniqueCount.
		/// </summary>
		public enum State
		{
			Installed = 1,
			Uninstalled = 2
		}
		
		/// <summary>
		/// Values stored in nSubstateID.
		/// </summary>
		public enum StatusEnum
		{
			NotDefined = 0,
			Installed = 1,
			Uninstalled = 2,
			Computer_Inactive = 3
		}
		
		
		public int ID
		{
			get
			{
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}
		
		private string m_sUniqueID;
		public string UniqueID
		{
			get {return m_sUniqueID;}
			set {m_sUniqueID = value;}
		}
		
		private string m_sAppUniqueID;
		public string AppUniqueID
		{
			get {return m_sAppUniqueID;}
			set {m_sAppUniqueID = value;}
		}

		private string m_sApplication;
		public string Application
		{
			get {return m_sApplication;}
			set {m_sApplication = value;}
		}
		
		private string m_sVendor;
		public string Vendor
		{
			get {return m_sVendor;}
			set {m_sVendor = value;}
		}

		private string m_sVersion;
		public string Version
		{
			get {return m_sVersion;}
			set {m_sVersion = value;}
		}
		
		private int m_iAssetType;
		public int AssetType
		{
			get {return m_iAssetType;}
			set {m_iAssetType = value;}
		}
		
		private DateTime m_dInstallatedDate;
		public DateTime InstallatedDate
		{
			get {return m_dInstallatedDate;}
			set {m_dInstallatedDate = value;}
		}
		
		private int m_iApplicationPlatform;
		public int ApplicationPlatform
		{
			get {return m_iApplicationPlatform;}
			set {m_iApplicationPlatform = value;}
		}
		
		public string DeviceName
		{
			get
			{
				return _DeviceName;
			}
			set
			{
				_DeviceName = value;
			}
		}
		
		public DateTime LastImported
		{
			get {return _LastImported;}
			set {_LastImported = value;}
		}
		
		
		/// <summary>
		/// Reads by column name, so the row must contain all twelve columns that both load queries
		/// select, or the DataRow indexer throws.
		/// </summary>
		public void Load(System.Data.DataRow installRow)
		{
			this.ID = MqCenUtils.IfNullL(installRow[FLD_ID]);
			this.UniqueID = MqCenUtils.IfNull(installRow[FLD_UNIQUE_ID]);
			this.Application = MqCenUtils.IfNull(installRow["Application_Name"]);
			this.Vendor = MqCenUtils.IfNull(installRow["Vendor"]);
			this.Version = MqCenUtils.IfNull(installRow["Version"]);
			this.AssetType = MqCenUtils.IfNullL(installRow[FLD_ASSET_TYPE]);
			this.ApplicationPlatform = MqCenUtils.IfNullL(installRow["Application_Platform"]);
			this.DeviceName = MqCenUtils.IfNull(installRow[FLD_DEVICE_NAME]);
			this.InstallatedDate = MqCenUtils.IfNullDate(installRow["Installed_Date"]);
			this.AppUniqueID = MqCenUtils.IfNull(installRow[FLD_APP_UNIQUE_ID]);
			this.LastImported = MqCenUtils.IfNullDate(installRow[FLD_LAST_IMPORTED_TIMESTAMP]);
			// Casting to an enum does not check the value, so an unknown number is kept as is.
			this.Status = (StatusEnum)MqCenUtils.IfNullL(installRow[FLD_STATUS]);
		}
		
		/// <param name="latestImportTS">latest import timestamp (as known by the current event).</param>
		public void UpdateStatus(DateTime latestImportTS, VNProject installationsProj)
		{
			// With a reference time of 12:00, a last import at 11:50 (10 minutes) gives
			// Uninstalled, while 11:57 or exactly 11:55 gives Installed. An inactive computer
			// gives Computer_Inactive regardless of times. The status is saved whenever Computer
			// is set, even if unchanged.
			if(this.Computer != null)
			{
				if(this.Computer.State != Computer.StateEnum.Inactive)
				{
					TimeSpan span = latestImportTS - this._LastImported;
					
					if(span.TotalMinutes > MinutesDifferenceWithSameComputerInstallsBeforeSetAsUninstalled)
					{
						this.Status = StatusEnum.Uninstalled;
						MqEventLog.LogInformation("Setting Installation " + this._ID + " to uninstalled on computer " + this._DeviceName + ". It was last imported on " + this._LastImported, MqEventLog.EventLogLevel.LogFile);
					}
					else
					{
						this.Status = StatusEnum.Installed;
					}
				}
				else
				{
					this.Status = StatusEnum.Computer_Inactive;
				}
				
				Save(installationsProj);
			}
			else
			{
				MqEventLog.LogWarning("Installation. Cannot Update Status because Computer is not set:" + this.DeviceName + ", ID:" + this.ID + ", App:" + this.Application);
			}
		}
		
		private void Save(VNProject installationsProj)
		{
			// Only nSubstateID is written, to the record with this ID; passing false for the
			// new-record flag asks for an update of an existing record.
			string sUpdateParams = FLD_STATUS + "=" + ((int)this.Status).ToString("D");
			
			if(sUpdateParams != "")
			{
				MqEventLog.LogInformation("Installation, Updating record ID:" + _ID + " with Info:" + sUpdateParams, MqEventLog.EventLogLevel.LogFile);
				
				bool bForNewRecord = false;
				installationsProj.MqProject.Record.Update(ref sUpdateParams, ref this._ID, ref bForNewRecord);
			}
		}
	}
}
