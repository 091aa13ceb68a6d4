// Stand-in for VNDBUtils (Census projects and their data stores). Census project X keeps its records in
// the SQLite file X_Dat.db in the folder of the Census app; opening a project creates its tables from census.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using MqCenX20;
using MqDBTools404;

namespace VNDBUtils
{
	public class VNProject
	{
		public const int DATSRC_CURRENT = 32;
		public const int DATSRC_ASSETS = 8194;
		public const int DATSRC_SPECIFIC = 16385;

		public enum DataStoreType
		{
			Asset = DATSRC_CURRENT,
			PurchAgree = DATSRC_ASSETS,
			PurchLic = DATSRC_SPECIFIC
		}

		private IMqCenApp m_oApp;
		private string m_sName;

		public VNProject(IMqCenApp app, string projectName)
		{
			m_oApp = app;
			m_sName = projectName;
			MqProject = new _CMqProject(DataStore(DATSRC_CURRENT));
			using (StreamReader reader = new StreamReader(typeof(VNProject).Assembly.GetManifestResourceStream("census.sql")))
			{
				string[] sections = Regex.Split(reader.ReadToEnd(), @"^-- (\S+)\r?$", RegexOptions.Multiline);
				int iSection = Array.IndexOf(sections, projectName);
				if (iSection > 0)
					DataStore(DATSRC_CURRENT).Run(sections[iSection + 1], cmd => cmd.ExecuteNonQuery());
			}
		}

		public _CMqProject MqProject { get; private set; }

		public VNDataStore DataStore(DataStoreType type)
		{
			return DataStore((int)type);
		}

		public VNDataStore DataStore(int iDataStore)
		{
			string sProject = iDataStore == DATSRC_ASSETS ? "Purchases&Agreements01" : iDataStore == DATSRC_SPECIFIC ? "LicenseManager01" : m_sName;
			return new VNDataStore(m_oApp.DataFolder, sProject + "_Dat");
		}

		public DataSet ExecuteQuery(string sql)
		{
			return DataStore(DATSRC_CURRENT).ExecuteQuery(sql);
		}
	}

	public class VNDataStore
	{
		private string m_sFolder;
		private string m_sName;

		internal VNDataStore(string sFolder, string sName)
		{
			m_sFolder = sFolder;
			m_sName = sName;
		}

		public MQDataStore MQDataStore
		{
			get { return new MQDataStore(this); }
		}

		public DataSet ExecuteQuery(string sql)
		{
			return Run(sql, cmd =>
			{
				DataTable dt = new DataTable();
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						dt.Columns.Add(reader.GetName(i), typeof(object));
					while (reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						reader.GetValues(values);
						dt.Rows.Add(values);
					}
				}
				DataSet ds = new DataSet();
				ds.Tables.Add(dt);
				return ds;
			});
		}

		public object ExecuteScalar(string sql)
		{
			return Run(sql, cmd => cmd.ExecuteScalar());
		}

		/// <summary>Inserts one row and returns its rowid (the nID of a tblDts row)</summary>
		internal int Insert(string sTable, IEnumerable<string> fields, object[] values)
		{
			string sql = "INSERT INTO [" + sTable + "] ([" + string.Join("], [", fields) + "]) VALUES (" +
				string.Join(", ", values.Select((v, i) => "$p" + i)) + ") RETURNING rowid";
			return Convert.ToInt32(Run(sql, cmd => cmd.ExecuteScalar(), values));
		}

		/// <summary>
		/// Runs T-SQL on this store's database, with every other database of the folder attached under its name,
		/// the DATETIME collation for date columns, and values bound to $p0, $p1...
		/// </summary>
		internal T Run<T>(string sql, Func<SqliteCommand, T> run, params object[] values)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { DataSource = Path.Combine(m_sFolder, m_sName + ".db"), Pooling = false };
			using (SqliteConnection conn = new SqliteConnection(builder.ToString()))
			using (SqliteCommand cmd = conn.CreateCommand())
			{
				conn.Open();
				conn.CreateCollation("DATETIME", (x, y) => ToDate(x).CompareTo(ToDate(y)));
				foreach (string sFile in Directory.GetFiles(m_sFolder, "*_Dat.db"))
				{
					string sName = Path.GetFileNameWithoutExtension(sFile);
					if (sName == m_sName)
						continue;
					cmd.CommandText = "ATTACH DATABASE '" + sFile.Replace("'", "''") + "' AS [" + sName + "]";
					cmd.ExecuteNonQuery();
				}
				sql = Regex.Replace(sql, @"\.\[?dbo\]?\.", ".", RegexOptions.IgnoreCase);
				cmd.CommandText = Regex.Replace(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+(.*)$", "$1$3 LIMIT $2", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
				return run(cmd);
			}
		}

		/// <summary>Reads a date as SQL Server does under its language us_english, whatever the client's culture</summary>
		private static DateTime ToDate(string sValue)
		{
			DateTime dt;
			DateTime.TryParse(sValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
			return dt;
		}
	}
}
