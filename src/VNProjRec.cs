/*
 * Builds a SELECT query from caller-supplied fields, table and filter, runs it on the given data
 * store, and returns the first result table; on any exception it logs and returns null.
 */
using System;
using System.Data;
using VNDBUtils;
using MqUtilsNET;

namespace DradaTor
{
	
	internal class VNProjRec
	{
		
		public static DataTable GetProjRecs(string sFields, VNDataStore dsProjDat, string sWhere = "")
		{
			try
			{
				// Defaults the table to "tblDts".
				return VNProjRec.GetProjRecs(sFields, "tblDts", dsProjDat, sWhere);
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
				return null;
			}
		}

		public static DataTable GetProjRecs(string sFields, string sTableName, VNDataStore dsProjDat, string sWhere = "")
		{
			try
			{
				string sqlStatement = "SELECT " + sFields + " FROM [" + sTableName + "]";
				
				// An empty filter adds no WHERE, so with "*" and "Id = 3" the query is "SELECT *
				// FROM [tblDts] WHERE Id = 3".
				if(sWhere != "")
				{
					sqlStatement += " WHERE " + sWhere;
				}
				
				DataSet ds = dsProjDat.ExecuteQuery(sqlStatement);
				// Only the first table of the returned set is used.
				return ds.Tables[0];
			}
			catch 	(Exception ex)
			{
				MqEventLog.LogError(ex);
				return null;
			}
		}
	}
}
