/*
 * Copies an asset's ID, name and state, and stamps the asset store's row for that ID with the
 * current time in the installations-validation column, logging the statement before running it.
 */
using System;
using VNDBUtils;
using MqUtilsNET;
using MqCenCore;


namespace DradaTor
{
    class Computer
    {
        public static readonly string FLD_LAST_INSTALLATIONS_VALIDATION = "dLastInstallationsValidation";

        public enum StateEnum
        {
            Active = 1,
            Inactive = 2
        }

        public int ID;
        public string Name;
        public StateEnum State;

        public Computer(VNAsset asset)
        {
            ID = asset.ID;
            State = asset.State;
            Name = asset.Name;
        }

        public void TimestampInstallationsValidation(VNProject assetProject)
        {
            // The current local time is written in the sortable "s" format
            // (year-month-dayThour:minute:second) as a quoted string literal.
            string sSql = "UPDATE [tblDts] SET [" + Computer.FLD_LAST_INSTALLATIONS_VALIDATION + "]='" + System.DateTime.Now.ToString("s") + "' ";
            sSql += " WHERE [nID]=" + ID;

            MqEventLog.LogInformation("Computer.UpdateInstallationsValidation for :" + ID + ", with:" + sSql, MqEventLog.EventLogLevel.VNDetails2);
            assetProject.DataStore(VNProject.DataStoreType.Asset).ExecuteQuery(sSql);
        }

    }
}
