/*
 * Loads installation records from a data store into an in-memory list and looks them up by unique
 * ID. Load builds a SELECT from fixed column names, adds an optional filter, and appends one
 * InstallationType per returned row. Calling Load again adds to the list rather than replacing it.
 * Exists, Item and Count read only that list, and each logs any exception and returns false, null
 * or 0 instead of throwing.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data;
using MqUtilsNET;
using Predicate = System.Predicate<DradaTor.InstallationType>;
using VNDBUtils;

namespace DradaTor
{
    class InstallationTypeCollection
    {
        private List<InstallationType> m_lstDiscApps = new List<InstallationType>();

        /// <summary>
        /// sWhere is appended verbatim after " WHERE ", and an empty string reads every row; for
        /// example, "nID &gt; 5" gives "... FROM [tblDts] WHERE nID &gt; 5".
        /// </summary>
        public void Load(VNDataStore oDSDiscApp_Dat, string sWhere = "")
        {
            try
            {
                string sFields = "SELECT [nID], [tSID], " +
                                    "[Application_Name], [Vendor], [Version], [" +
                                    InstallationType.FLD_ASSET_TYPE + "], [Key_Discovery___Application_Name] FROM [" + InstallationType.TBL_DTS + "]";


                if (sWhere != "")
                    sFields = sFields + " WHERE " + sWhere;

                System.Data.DataSet dS = oDSDiscApp_Dat.ExecuteQuery(sFields);
                // Only the first table of the returned DataSet is read.
                using (System.Data.DataTable dtData = dS.Tables[0])
                {
                    foreach (System.Data.DataRow dr in dtData.Rows)
                    {
                        InstallationType orec = new InstallationType();
                        orec.ID = MqCenUtilsTemp.IfNullL(dr["nID"]);
                        orec.UniqueID = MqCenUtilsTemp.IfNull(dr["tSID"]);
                        orec.Application = MqCenUtilsTemp.IfNull(dr["Application_Name"]);
                        orec.Vendor = MqCenUtilsTemp.IfNull(dr["Vendor"]);
                        orec.Version = MqCenUtilsTemp.IfNull(dr["Version"]);
                        orec.AssetType = MqCenUtilsTemp.IfNullL(dr[InstallationType.FLD_ASSET_TYPE]);
                        orec.KeyDiscAppName = MqCenUtilsTemp.IfNull(dr["Key_Discovery___Application_Name"]);
                        m_lstDiscApps.Add(orec);
                    }
                }

            }
            catch (System.Exception e)
            {
                // A failure part-way through leaves the rows added so far in the list, and the
                // caller is not told that the load stopped.
                MqEventLog.LogError(e);
            }

        }


        public bool Exists(string sUniqueID)
        {
            try
            {
                // Uses exact string equality, so a difference in case counts as no match.
                return m_lstDiscApps.Exists(x => x.UniqueID == sUniqueID);
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        public InstallationType Item(string sUniqueID)
        {
            try
            {
                // Searches the list twice; when several records share an ID, Find returns the
                // first one added, and a missing ID gives null.
                if (Exists(sUniqueID))
                    return m_lstDiscApps.Find(x => x.UniqueID == sUniqueID);
                else
                    return null;
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return null;
            }

        }

        /// <summary>
        /// Exposing GetEnumerator is enough for foreach to walk the records, even though the class
        /// implements no interface.
        /// </summary>
        public List<InstallationType>.Enumerator GetEnumerator()
        {
            return m_lstDiscApps.GetEnumerator();
        }

        public int Count()
        {
            try
            {
                return m_lstDiscApps.Count();
            }
            catch (System.Exception e)
            {
                MqEventLog.LogError(e);
                return 0;
            }

        }
    }
}
