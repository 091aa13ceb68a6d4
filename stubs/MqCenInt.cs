// Stand-in for MqCenInt (Census's record interfaces), implemented by MqCenX20._CMqRecordsMgr.
namespace MqCenInt
{
	public interface IMqERecordsMgr
	{
		/// <summary>Copies a record with the given "Field=Value;..." applied, and returns the copy's nID</summary>
		int Copy(int iID, string sParams);
	}

	public interface IMqRecordsMgr
	{
		bool DeleteRecord(int iID, ref bool bForNewRecord);
	}
}
