/*
 * Loads discovery application rows from the [tblDts] table of a given VNDataStore into an
 * in-memory list of VNDiscApplication objects. It then answers lookups by the tSID value
 * (UniqueID), supports enumeration and reports a count over that list. Load must run first: until
 * then Exists returns false, Item returns null and Count returns 0. Every method except
 * GetEnumerator logs exceptions through MqEventLog and returns a default value instead of
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using VNDBUtils;
using MqUtilsNET;
using MqCenUtilsNET;

namespace DradaTor
{
    class VNDiscApplicationCollection
    {

        /// <summary>
        /// Only Load fills this list, and it appends without clearing, so a second Load call adds
        /// its rows after the first set.
        /// </summary>
        private List<VNDiscApplication> m_lstDiscApps = new List<VNDiscApplication>();

        public void Load(VNDataStore oDSDiscApp_Dat, string sWhere = "")
        {
            try
            {
                string sSQL = "SELECT [nID], [tSID], [Application_Name], [Vendor], [Version], [Asset_Type], [Key_Discovery___Application_Name] FROM [tblDts]";
                // sWhere is appended as raw SQL after WHERE; the empty default loads every row of
                // the table.
                if (sWhere != "")
                    sSQL += " WHERE " + sWhere;
                DataSet dsApplication = oDSDiscApp_Dat.ExecuteQuery(sSQL);
                using (DataTable dtApplication = dsApplication.Tables[0])
                {
                    foreach (DataRow drApplication in dtApplication.Rows)
                    {
                        VNDiscApplication oDiscApp = new VNDiscApplication();

                        // Integer columns go through IfNullL and text columns through IfNull. An
                        // exception on any row stops the loop, leaving the rows already added in
                        // the list.
                        oDiscApp.ID = MqCenUtilsTemp.IfNullL(drApplication["nID"]);
                        oDiscApp.UniqueID = MqCenUtilsTemp.IfNull(drApplication["tSID"]);
                        oDiscApp.Application = MqCenUtilsTemp.IfNull(drApplication["Application_Name"]);
                        oDiscApp.Vendor = MqCenUtilsTemp.IfNull(drApplication["Vendor"]);
                        oDiscApp.Version = MqCenUtilsTemp.IfNull(drApplication["Version"]);
                        oDiscApp.AssetType = MqCenUtilsTemp.IfNullL(drApplication["Asset_Type"]);
                        oDiscApp.KeyDiscAppName = MqCenUtilsTemp.IfNull(drApplication["Key_Discovery___Application_Name"]);

                        m_lstDiscApps.Add(oDiscApp);
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        public Boolean Exists(string sUniqueID)
        {
            try
            {
                // String == is an exact, case-sensitive comparison.
                return m_lstDiscApps.Exists(x => x.UniqueID == sUniqueID);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

        public VNDiscApplication Item(string sUniqueID)
        {
            try
            {
                // Find returns the first match, so with duplicate tSID values the later entries
                // are never returned.
                if (Exists(sUniqueID))
                    return m_lstDiscApps.Find(x => x.UniqueID == sUniqueID);
                else
                    return null;

            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return null;
            }
        }

        /// <summary>
        /// A public GetEnumerator is enough for foreach to work over this class without
        /// implementing IEnumerable.
        /// </summary>
        public List<VNDiscApplication>.Enumerator GetEnumerator()
        {
            return m_lstDiscApps.GetEnumerator();
        }

        public Int32 Count()
        {
            try
            {
                return m_lstDiscApps.Count();
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return 0;
            }
        }
    }
}
