// Stand-in for ADODB (Microsoft ActiveX Data Objects): a recordset over a SELECT on a Census data store,
// whose AddNew inserts one row into the table that the SELECT reads.
using System.Linq;
using System.Text.RegularExpressions;
using VNDBUtils;

namespace ADODB
{
	public enum CursorTypeEnum
	{
		adOpenKeyset = 1
	}

	public enum LockTypeEnum
	{
		adLockOptimistic = 3
	}

	public enum CommandTypeEnum
	{
		adCmdText = 1
	}

	public class Connection
	{
		internal VNDataStore Store;

		internal Connection(VNDataStore store)
		{
			Store = store;
		}
	}

	public class Recordset
	{
		private VNDataStore m_oStore;
		private string m_sTable;

		public bool EOF { get; private set; }

		public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
		{
			m_oStore = ((Connection)ActiveConnection).Store;
			m_sTable = Regex.Match((string)Source, @"FROM\s+\[?(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
			EOF = m_oStore.ExecuteQuery((string)Source).Tables[0].Rows.Count == 0;
		}

		public void AddNew(object FieldList, object Values)
		{
			m_oStore.Insert(m_sTable, ((object[])FieldList).Select(f => f.ToString()), (object[])Values);
		}

		public void Close()
		{
		}
	}
}
