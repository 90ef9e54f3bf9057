using System;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A span of time.
    /// </summary>
    public class DateRange
    {
        private DateTime m_dtStart;
        private DateTime m_dtFinish;

        public DateRange(DateTime a_dtStart, DateTime a_dtFinish)
        {
            m_dtStart = a_dtStart;
            m_dtFinish = a_dtFinish;
        }
    }

    /// <summary>
    /// The span of the data of one kind below a node, filled in by the database.
    /// </summary>
    public class DateRangeInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public bool Valid;
        public ObjectType ObjectType;
    }
}
