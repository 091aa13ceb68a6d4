/*
 * Holds an asset type's numeric ID and name as plain public fields.
 */
namespace DradaTor
{
	class VNAssetType
	{
		public int ID;
		public string Name;
	}
}
