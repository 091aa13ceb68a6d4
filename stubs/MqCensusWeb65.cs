// Stand-in for MqCensusWeb65 (the Census web API's asset object). Prepare adds an asset of a type to
// Resources01; Calculate stands in for Census's own recalculation of an asset type's totals and does nothing.
using MqCenX20;
using VNDBUtils;

namespace MqCensusWeb65
{
	public class CMqAsset
	{
		private VNProject m_oAssets;

		public void Initialize(IMqCenApp app)
		{
			m_oAssets = new VNProject(app, "Resources01");
		}

		public int Prepare(int iAssetType)
		{
			string sParams = "Level_2=" + iAssetType;
			bool bSendAlert = false;
			return m_oAssets.MqProject.Record.Add(ref sParams, ref bSendAlert, false);
		}

		public void Calculate(_CMqProject project, int iAssetType, bool bUpdate)
		{
		}
	}
}
