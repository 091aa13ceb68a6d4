/*
 * Holds one installation record as plain read-write properties, with the same ID, UniqueID,
 * Application, Vendor, Version and AssetType fields as VNDiscApplication plus AppUniqueID, two
 * dates, a platform number and a device name. No property validates or converts its value, so
 * callers must check the data themselves.
 */
using System;

namespace DradaTor
{
    class VNInstallation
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

        private string m_sAppUniqueID;
        public string AppUniqueID
        {
            get { return m_sAppUniqueID; }
            set { m_sAppUniqueID = value; }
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
        
        /// <summary>
        /// An unset DateTime holds default(DateTime), which is DateTime.MinValue, so a missing date
        /// can only be told apart from a real one by comparing with that value.
        /// </summary>
        private DateTime m_dInstallatedDate;
        public DateTime InstallatedDate
        {
            get { return m_dInstallatedDate; }
            set { m_dInstallatedDate = value; }
        }

        /// <summary>
        /// Kept as a raw int with no mapping here; a new instance starts at 0.
        /// </summary>
        private int m_iApplicationPlatform;
        public int ApplicationPlatform
        {
            get { return m_iApplicationPlatform; }
            set { m_iApplicationPlatform = value; }
        }

        private string m_sDeviceName;
        public string DeviceName
        {
            get { return m_sDeviceName; }
            set { m_sDeviceName = value; }
        }

        /// <summary>
        /// The setter does no conversion, so this keeps whatever DateTimeKind the assigned value
        /// carries.
        /// </summary>
        private DateTime m_dLastImported;
        public DateTime LastImported
        {
            get { return m_dLastImported; }
            set { m_dLastImported = value; }
        }
    }
}
