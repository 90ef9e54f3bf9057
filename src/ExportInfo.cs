/*
 * Public fields that hold the state of one export run, with no logic attached.
 */
using System;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
    public class ExportInfo
    {
        public DateTime StartTime = new DateTime();
        public DateTime FinishTime = new DateTime();
        public int SuccessfulExportCount;
        public DataBase Database;
        public PWObject currentPWObject;
        public bool UTC;
        /// <summary>
        /// The defaults span all dates, from MinValue to MaxValue.
        /// </summary>
        public DateTime StandByStart = DateTime.MinValue;
        public DateTime StandByEnd = DateTime.MaxValue;
    }
}
