// Stand-in for MqCenCore (Census core types): how a data store hands out its connection.
namespace MqCenCore
{
	public enum cenDSConnectionReturnEnum
	{
		cenDSEnsureOpenConnection = 1
	}
}
