// Stand-in for MqDBTools404 (Census's database tools): a data store's ADO connection.
using MqCenCore;
using VNDBUtils;

namespace MqDBTools404
{
	public class MQDataStore
	{
		private VNDataStore m_oStore;

		internal MQDataStore(VNDataStore store)
		{
			m_oStore = store;
		}

		public ADODB.Connection GetConnection(ref cenDSConnectionReturnEnum connectionReturn)
		{
			return new ADODB.Connection(m_oStore);
		}
	}
}
