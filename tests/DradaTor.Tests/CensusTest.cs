using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using MqCenX20;
using VNDBUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DradaTor.Tests
{
	/// <summary>
	/// A fresh CENSUS_DATA folder for each test, whose five databases the program itself created
	/// </summary>
	public abstract class CensusTest : IDisposable
	{
		protected const string Assets = "Resources01";
		protected const string Purchases = "Purchases&Agreements01";
		protected const string Licenses = "LicenseManager01";
		protected const string Installations = "Installations01";
		protected const string Software = "InventoriedSoftware01";

		private readonly string m_sFolder = Directory.CreateTempSubdirectory().FullName;

		protected CensusTest()
		{
			// The variable is process-wide, so tests must run one at a time. It is set before Run
			// so that every app the program makes uses this folder.
			Environment.SetEnvironmentVariable("CENSUS_DATA", m_sFolder);
			// The exit code is not checked, because this run only prepares the databases.
			Run();
		}

		public void Dispose()
		{
			Directory.Delete(m_sFolder, true);
		}

		protected static int Run(params string[] args)
		{
			return Program.Main(args);
		}

		/// <summary>Runs the job under a Thai regional setting (day first, Buddhist years), while the database reads dates as US English</summary>
		protected static T InThai<T>(Func<T> job)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("th-TH");
			try
			{
				return job();
			}
			finally
			{
				// The previous culture is restored in finally, so a failing job does not leave
				// later tests in Thai.
				CultureInfo.CurrentCulture = culture;
			}
		}

		protected static DataRowCollection Sql(string sProject, string sql)
		{
			return new VNProject(new CMqCenApp(), sProject).ExecuteQuery(sql).Tables[0].Rows;
		}

		/// <returns>The first column of the rows, joined by spaces</returns>
		protected static string Column(string sProject, string sql)
		{
			// A NULL value joins as an empty string, so the values 1, NULL and 3 give "1  3".
			return string.Join(" ", Sql(sProject, sql).Cast<DataRow>().Select(row => row[0]));
		}
	}
}
