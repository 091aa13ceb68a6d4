// Stand-in for MqCenX20 (the Census application API): the app, whose databases are in the folder named by
// CENSUS_DATA (the current folder when unset), and each project's records manager, which applies
// "Field=Value;Field=Value" to the project's own tblDts (an empty value sets NULL).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MqCenInt;
using VNDBUtils;

namespace MqCenX20
{
	public interface IMqCenApp
	{
		string DataFolder { get; }
	}

	public class CMqCenApp : IMqCenApp
	{
		public string DataFolder { get; } = Environment.GetEnvironmentVariable("CENSUS_DATA") ?? ".";
	}

	public class _CMqProject
	{
		internal _CMqProject(VNDataStore store)
		{
			Record = new _CMqRecordsMgr(store);
		}

		public _CMqRecordsMgr Record { get; private set; }
	}

	public class _CMqRecordsMgr : IMqERecordsMgr, IMqRecordsMgr
	{
		private VNDataStore m_oStore;

		internal _CMqRecordsMgr(VNDataStore store)
		{
			m_oStore = store;
		}

		public bool Update(ref string sParams, ref int iID, ref bool bForNewRecord, bool bSendAlert = false)
		{
			Dictionary<string, object> fields = Parse(sParams);
			string sql = "UPDATE [tblDts] SET " + string.Join(", ", fields.Keys.Select((f, i) => "[" + f + "]=$p" + i)) + " WHERE [nID]=" + iID;
			return m_oStore.Run(sql, cmd => cmd.ExecuteNonQuery(), fields.Values.ToArray()) > 0;
		}

		public int Add(ref string sParams, ref bool bSendAlert, bool bForNewRecord)
		{
			Dictionary<string, object> fields = Parse(sParams);
			return m_oStore.Insert("tblDts", fields.Keys, fields.Values.ToArray());
		}

		public int Copy(int iID, string sParams)
		{
			DataTable dt = m_oStore.ExecuteQuery("SELECT * FROM [tblDts] WHERE [nID]=" + iID).Tables[0];
			Dictionary<string, object> fields = dt.Columns.Cast<DataColumn>().Where(c => c.ColumnName != "nID").ToDictionary(c => c.ColumnName, c => dt.Rows[0][c]);
			foreach (KeyValuePair<string, object> field in Parse(sParams))
				fields[field.Key] = field.Value;
			return m_oStore.Insert("tblDts", fields.Keys, fields.Values.ToArray());
		}

		public bool DeleteRecord(int iID, ref bool bForNewRecord)
		{
			return m_oStore.Run("DELETE FROM [tblDts] WHERE [nID]=" + iID, cmd => cmd.ExecuteNonQuery()) > 0;
		}

		private static Dictionary<string, object> Parse(string sParams)
		{
			Dictionary<string, object> fields = new Dictionary<string, object>();
			foreach (string sField in sParams.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = sField.Split('=', 2);
				fields[pair[0]] = pair[1] == "" ? null : pair[1];
			}
			return fields;
		}
	}
}
