/*
 * Holds one installation record from the data store as plain get/set properties. Its static table
 * name and asset-type column name are the ones InstallationTypeCollection splices into its SELECT,
 * so the query and the row mapping stay in step.
 */
using System;

namespace DradaTor
{
    class InstallationType
    {
        /// <summary>
        /// Static rather than const, so it can be reassigned at run time, and a later Load then
        /// queries that table instead.
        /// </summary>
        public static string TBL_DTS = "tblDts";
        public const string FLD_ASSET_TYPE = "Asset_Type";
        public static int ProjectID = 1;

        private int _iID;
        private string _sUniqueID;
        private string _sKeyDiscAppName;
        private string _sApplication;
        private string _sVendor;
        private string _sVersion;
        /// <summary>
        /// Filled from the asset-type column through IfNullL, the same call used for the numeric
        /// ID.
        /// </summary>
        private int _iAssetType;

        public int ID
        {
            get { return _iID; }
            set { _iID = value; }
        }

        public string UniqueID
        {
            get { return _sUniqueID; }
            set { _sUniqueID = value; }
        }

        public string Application
        {
            get { return _sApplication; }
            set { _sApplication = value; }
        }

        public string Vendor
        {
            get { return _sVendor; }
            set { _sVendor = value; }
        }

        public string Version
        {
            get { return _sVersion; }
            set { _sVersion = value; }
        }

        public int AssetType
        {
            get { return _iAssetType; }
            set { _iAssetType = value; }
        }

        /// <summary>
        /// Maps the column Key_Discovery___Application_Name, whose name differs from this
        /// property's name.
        /// </summary>
        public string KeyDiscAppName
        {
            get { return _sKeyDiscAppName; }
            set { _sKeyDiscAppName = value; }
        }
    }
}
