/*
 * Holds one application record as plain read-write properties with no behaviour; each property
 * stores and returns its backing field unchanged, so null strings or negative numbers are kept
 * exactly as assigned.
 */
namespace DradaTor
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly; a new instance starts with 0
    /// for ID and AssetType and null for every string.
    /// </summary>
    class VNDiscApplication
    {
        private int m_iID;
        public int ID
        {
            get { return m_iID; }
            set { m_iID = value; }
        }

        private string m_sUniqueID;
        public string UniqueID
        {
            get { return m_sUniqueID; }
            set { m_sUniqueID = value; }
        }

        private string m_sApplication;
        public string Application
        {
            get { return m_sApplication; }
            set { m_sApplication = value; }
        }

        private string m_sVendor;
        public string Vendor
        {
            get { return m_sVendor; }
            set { m_sVendor = value; }
        }

        private string m_sVersion;
        public string Version
        {
            get { return m_sVersion; }
            set { m_sVersion = value; }
        }

        private int m_iAssetType;
        public int AssetType
        {
            get { return m_iAssetType; }
            set { m_iAssetType = value; }
        }

        private string m_sKeyDiscAppName;
        public string KeyDiscAppName
        {
            get { return m_sKeyDiscAppName; }
            set { m_sKeyDiscAppName = value; }
        }
    }
}
