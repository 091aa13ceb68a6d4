/*
 * Loads asset records that match a WHERE clause from a Census data store into an in-memory list,
 * which can then be counted or iterated. Each Load call appends to the list and never clears it.
 * GetFirstComputer uses Load to look up assets by description and wraps the first list entry as a
 * Computer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MqUtilsNET;
using VNDBUtils;

namespace DradaTor
{
	class VNAssetCollection
	{
		private List<VNAsset> m_lstAssets = new List<VNAsset>();

		public void Load(VNDataStore assetsDatDS, string sWhere)
		{
			try
			{
				DataTable dt = VNProjRec.GetProjRecs("[nID], [tBriefDescription], [nStateID], [Asset_Sub_status], [Invoice_Reference]", assetsDatDS, sWhere);
				foreach(DataRow dr in dt.Rows)
				{
					VNAsset asset = new VNAsset();
					asset.ID = MqCenUtilsTemp.IfNullL(dr["nID"]);
					asset.Name = MqCenUtilsTemp.IfNull(dr["tBriefDescription"]);
					asset.State = (Computer.StateEnum)MqCenUtilsTemp.IfNullL(dr["nStateID"]);
					asset.Status = MqCenUtilsTemp.IfNullL(dr["Asset_Sub_status"]);
					asset.RelatedPurchase = MqCenUtilsTemp.IfNullL(dr["Invoice_Reference"]);
					m_lstAssets.Add(asset);
				}
			}
			catch(Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}

		/// <returns>The computer of the first asset named sName, or null</returns>
		public Computer GetFirstComputer(VNProject assetsProject, string sName)
		{
			// Single quotes are doubled so the name stays inside the SQL string literal; for
			// example, O'Neil becomes [tBriefDescription]='O''Neil'.
			Load(assetsProject.DataStore(VNProject.DATSRC_CURRENT), "[tBriefDescription]='" + sName.Replace("'", "''") + "'");
			return Count() > 0 ? new Computer(m_lstAssets[0]) : null;
		}

		/// <summary>
		/// Returning the list's enumerator lets callers iterate the collection with foreach.
		/// </summary>
		public List<VNAsset>.Enumerator GetEnumerator()
		{
			return m_lstAssets.GetEnumerator();
		}

		public int Count()
		{
			return m_lstAssets.Count;
		}
	}
}
