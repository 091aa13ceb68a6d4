/*
 * Loads asset types, meaning rows of tblDts whose nUsageType is 2, into a list and then runs
 * per-type work against a project. GenerateLicenses creates a licence record for each loaded type
 * that has none. CalculateTotals asks a COM-created asset object to recalculate totals type by
 * type. Load must run first, because both methods only walk the loaded list and do nothing when it
 * is empty. Exceptions are logged and not rethrown.
 */
using System.Collections.Generic;
using VNDBUtils;
using MqCenCore;
using MqUtilsNET;
using MqCenX20;
using MqCensusWeb65;
using Predicate = System.Predicate<DradaTor.VNAssetType>;

namespace DradaTor
{
    class VNAssetTypeCollection
    {
        private List<VNAssetType> m_lstAssetTypes = new List<VNAssetType>();
        /// <summary>
        /// Set by Load to the store it last queried.
        /// </summary>
        private VNDataStore _assetsDatDS;

        public void Load(VNDataStore assetsDatDS, string sWhere = "")
        {
            try
            {
                _assetsDatDS = assetsDatDS;

                // The table name is written out here instead of using InstallationType.TBL_DTS, so
                // reassigning that field does not affect this query.
                string sFields = "SELECT [nID], [tBriefDescription] " +
                    "FROM [tblDts] "+
                    "WHERE ([nUsageType]=2)";

                // The caller's filter is parenthesised and ANDed, so an OR inside it cannot escape
                // the usage-type restriction; for example, "nID=3 OR nID=4" gives "WHERE
                // ([nUsageType]=2) AND (nID=3 OR nID=4)".
                if (sWhere != "")
                    sFields = sFields + " AND (" + sWhere + ")";

                System.Data.DataSet dS = assetsDatDS.ExecuteQuery(sFields);
                using (System.Data.DataTable dtData = dS.Tables[0])
                {
                    foreach (System.Data.DataRow dr in dtData.Rows)
                    {
                        VNAssetType assetType = new VNAssetType();
                        assetType.ID = MqCenUtilsTemp.IfNullL(dr["nID"]);
                        assetType.Name = MqCenUtilsTemp.IfNull(dr["tBriefDescription"]);

                        m_lstAssetTypes.Add(assetType);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        public bool GenerateLicenses(VNProject oLicMgrProject)
        {
            try
            {
                // Becomes true once any create call returns a positive value. Types that already
                // have a licence, or whose create call returns 0 or less, leave it unchanged.
                bool bCreated = false;
  
                foreach (VNAssetType assetType in m_lstAssetTypes)
                {
                      if ((!VNLicMgr.LicenseExists(assetType.ID, oLicMgrProject)))
                       {
                           if(VNLicMgr.CreateLicenseRec(assetType.ID, oLicMgrProject)>0)
                                bCreated = true;
                       }
                }

                return bCreated;

            }
            catch (System.Exception e)
            {
                // When an exception stops the loop part-way, licences created before it remain,
                // but the method reports false.
                MqEventLog.LogError(e);
                return false;
            }
        }


        public void CalculateTotals(VNProject assetProject)
        {
            try
            {
                MqEventLog.LogInformation("VNAssetTypeCollection CalculateTotals. Calculating the total assets for all asset types.", MqEventLog.EventLogLevel.VNDetailsRaw);

                // The asset object is created from a fixed COM class ID. If creation fails,
                // control jumps to the catch and no type is calculated.
                MqCensusWeb65.CMqAsset oAssetWebApi = (MqCensusWeb65.CMqAsset)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("65879ED4-40CF-482E-A3AA-5DB383CC7E6D")));
                foreach (VNAssetType assetType in m_lstAssetTypes)
                {
                    MqEventLog.LogInformation("VNAssetTypeCollection CalculateTotals. Calculating the total assets for asset type:" + assetType.ID, MqEventLog.EventLogLevel.VNDetails2);
                    // Each type is calculated separately, and an exception on one type skips all
                    // the types after it.
                    oAssetWebApi.Calculate(assetProject.MqProject, assetType.ID, true);
                }
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
            }

        }

        public bool Exists(int iID)
        {
            try
            {
                // Matches on the numeric ID only.
                return m_lstAssetTypes.Exists(x => x.ID == iID);
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        public VNAssetType Item(int iID)
        {
            try
            {
                // Returns the first type with that ID, or null when none was loaded.
                if (Exists(iID))
                    return m_lstAssetTypes.Find(x => x.ID == iID);
                else
                    return null;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return null;
            }

        }

    }
}
