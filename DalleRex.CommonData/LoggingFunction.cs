/*
 * Holds a logged series as blocks of evenly spaced readings and converts it to and from a site's
 * *.log.xml document. Merging and deriving go through a time-sorted dictionary: GetReadings
 * flattens the blocks using DataInterval, the caller edits the dictionary, and SetReadings cuts it
 * back into blocks wherever the spacing breaks. Each block's filled flags sit in m_bFilled,
 * parallel to its readings, and travel with the values through every step. Reading times are
 * computed from DataInterval, so it must be right before GetReadings or DataFinish is used.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A series of readings a logger took at a fixed interval, in blocks of consecutive readings.
    /// </summary>
    public class LoggingFunction
    {
        #region Constants and Member Variables
        /// <summary>
        /// A reading with this value marks a gap.
        /// </summary>
        public const double NO_VALUE = -99999;

        /// <summary>
        /// The reader looks up these same names, so a change here needs the same change to every
        /// file already written.
        /// </summary>
        private const string ROOT_ELEMENTNAME = "PWLDML";
        private const string SITE_ELEMENTNAME = "Site";
        private const string FUNCTION_ELEMENTNAME = "LoggingFunction";
        private const string BLOCK_ELEMENTNAME = "LoggedData";
        private const string READING_ELEMENTNAME = "d";

        private string m_strSiteName = "";
        private string m_strName = "";
        private DateTime m_dtFileDate;
        private LoggingFunctionType m_objType = (LoggingFunctionType)LoggingFunctionEnum.General;
        private ReadingsType m_objReadingsType = ReadingsType.Parse("Average");
        /// <summary>
        /// Starts at zero: AddLoggedDataBlock adopts the other function's interval while it is
        /// zero, and SetReadings puts each reading in its own block while it is zero.
        /// </summary>
        private TimeSpan m_tsDataInterval;
        private DataUnitsType m_objDataUnits = new DataUnitsType(DataUnitsEnum.LitresPerSec);
        private string[] m_astrDataLabels;
        private bool m_blnIsDerived;
        private bool m_blnIsRainGauge;
        private DateRange m_objUpdateDates;
        private List<LoggedDataBlock> m_lstBlocks = new List<LoggedDataBlock>();
        #endregion

        #region Properties
        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        /// <summary>
        /// The name the function's file and node take.
        /// </summary>
        public string FullDescription
        {
            get { return m_strName; }
        }

        /// <summary>
        /// The time the function's file was last written.
        /// </summary>
        public DateTime FileDate
        {
            get { return m_dtFileDate; }
            set { m_dtFileDate = value; }
        }

        public LoggingFunctionType Type
        {
            get { return m_objType; }
            set { m_objType = value; }
        }

        public ReadingsType ReadingsType
        {
            get { return m_objReadingsType; }
            set { m_objReadingsType = value; }
        }

        public TimeSpan DataInterval
        {
            get { return m_tsDataInterval; }
            set { m_tsDataInterval = value; }
        }

        public DataUnitsType DataUnits
        {
            get { return m_objDataUnits; }
            set { m_objDataUnits = value; }
        }

        public string[] DataLabels
        {
            get { return m_astrDataLabels; }
            set { m_astrDataLabels = value; }
        }

        /// <summary>
        /// True for a function computed from other data.
        /// </summary>
        public bool IsDerived
        {
            get { return m_blnIsDerived; }
        }

        public bool IsRainGauge
        {
            get { return m_blnIsRainGauge; }
            set { m_blnIsRainGauge = value; }
        }

        public List<LoggedDataBlock> LoggedDataBlocks
        {
            get { return m_lstBlocks; }
        }

        /// <summary>
        /// The start of the first block.
        /// </summary>
        public DateTime DataStart
        {
            // Returns the first block's start, which is the earliest time only while the blocks
            // are in time order, as SetReadings leaves them.
            get { return (m_lstBlocks.Count == 0) ? DateTime.MinValue : m_lstBlocks[0].DataStart; }
        }

        /// <summary>
        /// The time of the last reading.
        /// </summary>
        public DateTime DataFinish
        {
            get
            {
                if (m_lstBlocks.Count == 0)
                {
                    return DateTime.MinValue;
                }
                LoggedDataBlock objLast = m_lstBlocks[m_lstBlocks.Count - 1];
                // For example, a last block that starts at 10:00 with 4 readings at 15 minutes
                // ends at 10:45; Math.Max makes an empty last block end at its own start.
                return objLast.DataStart + TimeSpan.FromTicks(m_tsDataInterval.Ticks * Math.Max(0, objLast.DataReadings.Count - 1));
            }
        }
        #endregion

        #region Blocks
        public void AddDataBlock(LoggedDataBlock a_objBlock)
        {
            // Appends as given, with no sorting or merging; the caller keeps the blocks in time
            // order.
            m_lstBlocks.Add(a_objBlock);
        }

        /// <summary>
        /// Keeps the range of times being updated.
        /// </summary>
        public void SetUpdateDates(DateRange a_objRange)
        {
            m_objUpdateDates = a_objRange;
        }

        /// <summary>
        /// Merges the readings of a_objOther in: a reading at a time already held is replaced,
        /// and the blocks stay in time order.
        /// </summary>
        public void AddLoggedDataBlock(LoggingFunction a_objOther)
        {
            // A function with no interval yet takes the other's interval, so the merged readings
            // are spaced the way the other's were.
            if (m_tsDataInterval == TimeSpan.Zero)
            {
                m_tsDataInterval = a_objOther.DataInterval;
            }
            // Each side flattens with its own interval; at a time held by both, the other's value
            // and filled flag overwrite this function's.
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicReadings = GetReadings();
            foreach (KeyValuePair<DateTime, KeyValuePair<double, bool>> objReading in a_objOther.GetReadings())
            {
                dicReadings[objReading.Key] = objReading.Value;
            }
            // SetReadings rebuilds the blocks from scratch, so readings that now fall one interval
            // apart join into one block.
            SetReadings(dicReadings);
        }

        /// <summary>
        /// Every reading by its time, with its filled flag.
        /// </summary>
        private SortedDictionary<DateTime, KeyValuePair<double, bool>> GetReadings()
        {
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicReadings = new SortedDictionary<DateTime, KeyValuePair<double, bool>>();
            foreach (LoggedDataBlock objBlock in m_lstBlocks)
            {
                for (int i = 0; i < objBlock.DataReadings.Count; i++)
                {
                    // A missing or shorter flag array counts as not filled, so a block built only
                    // through AddReading reads as unfilled.
                    bool blnFilled = objBlock.m_bFilled != null && i < objBlock.m_bFilled.Length && objBlock.m_bFilled[i];
                    // For example, a block starting at 00:00 with a 5-minute interval puts reading
                    // 3 at 00:15; a later block holding the same time overwrites it.
                    DateTime dtTime = objBlock.DataStart + TimeSpan.FromTicks(m_tsDataInterval.Ticks * i);
                    dicReadings[dtTime] = new KeyValuePair<double, bool>(objBlock.DataReadings[i], blnFilled);
                }
            }
            return dicReadings;
        }

        /// <summary>
        /// Rebuilds the blocks from readings in time order: readings one interval apart share a
        /// block.
        /// </summary>
        private void SetReadings(SortedDictionary<DateTime, KeyValuePair<double, bool>> a_dicReadings)
        {
            m_lstBlocks.Clear();
            LoggedDataBlock objBlock = null;
            List<bool> lstFilled = new List<bool>();
            DateTime dtNext = DateTime.MinValue;
            foreach (KeyValuePair<DateTime, KeyValuePair<double, bool>> objReading in a_dicReadings)
            {
                // A new block starts on the first reading, on any reading while the interval is
                // zero, or when a time is not exactly one interval after the last one. For
                // example, with 5 minutes, readings at 00:00, 00:05 and 00:15 give the blocks
                // [00:00, 00:05] and [00:15].
                if (objBlock == null || m_tsDataInterval == TimeSpan.Zero || objReading.Key != dtNext)
                {
                    if (objBlock != null)
                    {
                        // ToArray copies the flags, so clearing the list for the next block leaves
                        // this block's flags intact.
                        objBlock.m_bFilled = lstFilled.ToArray();
                    }
                    objBlock = new LoggedDataBlock(this);
                    objBlock.DataStart = objReading.Key;
                    lstFilled.Clear();
                    m_lstBlocks.Add(objBlock);
                }
                objBlock.AddReading(objReading.Value.Key);
                lstFilled.Add(objReading.Value.Value);
                dtNext = objReading.Key + m_tsDataInterval;
            }
            // The last block only gets its flags here, after the loop.
            if (objBlock != null)
            {
                objBlock.m_bFilled = lstFilled.ToArray();
            }
        }

        /// <summary>
        /// A derived function of the running total of this function's readings summed per
        /// a_tsInterval, in a_eUnits; gaps add nothing.
        /// </summary>
        public LoggingFunction CreateDerivedCumulativeTotalLoggingFunction(TimeSpan a_tsInterval, DataUnitsEnum a_eUnits)
        {
            LoggingFunction objTotal = new LoggingFunction();
            objTotal.m_strSiteName = m_strSiteName;
            objTotal.m_objType = (LoggingFunctionType)LoggingFunctionEnum.Total;
            // The name is the source name plus the Total type's text, separated by a space.
            objTotal.m_strName = m_strName + " " + objTotal.m_objType.ToString();
            objTotal.m_tsDataInterval = a_tsInterval;
            objTotal.m_objDataUnits = new DataUnitsType(a_eUnits);
            objTotal.m_blnIsDerived = true;
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicReadings = GetReadings();
            // With no readings, or with an interval that is not positive, the total has no blocks;
            // StartOfInterval would divide by zero at a zero interval, and the loop below would
            // never end at a negative one.
            if (dicReadings.Count == 0 || a_tsInterval <= TimeSpan.Zero)
            {
                return objTotal;
            }
            // Every aligned interval from the first reading through the last gets a zero, so
            // intervals without readings still appear and carry the running total forward.
            DateTime dtStart = StartOfInterval(DataStart, a_tsInterval);
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicTotals = new SortedDictionary<DateTime, KeyValuePair<double, bool>>();
            for (DateTime dtTime = dtStart; dtTime <= DataFinish; dtTime += a_tsInterval)
            {
                dicTotals[dtTime] = new KeyValuePair<double, bool>(0, false);
            }
            foreach (KeyValuePair<DateTime, KeyValuePair<double, bool>> objReading in dicReadings)
            {
                // Gap readings add nothing; any other reading is added to the interval that holds
                // its time.
                if (objReading.Value.Key != NO_VALUE)
                {
                    DateTime dtInterval = StartOfInterval(objReading.Key, a_tsInterval);
                    dicTotals[dtInterval] = new KeyValuePair<double, bool>(dicTotals[dtInterval].Key + objReading.Value.Key, false);
                }
            }
            // Each interval's sum becomes the total up to and including it. For example, sums of
            // 2, 0 and 3 become 2, 2 and 5.
            double dblTotal = 0;
            // The keys are copied first, because writing into the dictionary while enumerating its
            // own Keys would invalidate the enumerator.
            foreach (DateTime dtTime in new List<DateTime>(dicTotals.Keys))
            {
                dblTotal += dicTotals[dtTime].Key;
                dicTotals[dtTime] = new KeyValuePair<double, bool>(dblTotal, false);
            }
            // The totals are one interval apart, so SetReadings puts them into a single block.
            objTotal.SetReadings(dicTotals);
            return objTotal;
        }

        /// <summary>
        /// The start of the interval that holds a_dtTime, counting intervals from midnight of
        /// 1 January of year 1.
        /// </summary>
        internal static DateTime StartOfInterval(DateTime a_dtTime, TimeSpan a_tsInterval)
        {
            // For example, 10:37 with a 15-minute interval gives 10:30, because midnight falls on
            // a whole number of 15-minute intervals. A zero interval throws DivideByZeroException,
            // and the result's DateTimeKind is Unspecified.
            return new DateTime(a_dtTime.Ticks - a_dtTime.Ticks % a_tsInterval.Ticks);
        }

        /// <summary>
        /// Makes a derived function from readings by their time.
        /// </summary>
        internal static LoggingFunction CreateDerived(string a_strSiteName, string a_strName, TimeSpan a_tsInterval, SortedDictionary<DateTime, KeyValuePair<double, bool>> a_dicReadings)
        {
            LoggingFunction objFunction = new LoggingFunction();
            objFunction.m_strSiteName = a_strSiteName;
            objFunction.m_strName = a_strName;
            objFunction.m_tsDataInterval = a_tsInterval;
            // A zero interval marks the function as not derived, and SetReadings then gives each
            // reading its own block.
            objFunction.m_blnIsDerived = a_tsInterval != TimeSpan.Zero;
            objFunction.SetReadings(a_dicReadings);
            return objFunction;
        }
        #endregion

        #region XML
        /// <summary>
        /// The function's *.log.xml document: one element a line when saved, the function's
        /// attributes in a fixed order, readings in d elements with their filled flag.
        /// </summary>
        public XmlDocument GetXMLData()
        {
            LanguageConversion objConversion = new LanguageConversion();
            XmlDocument objDocument = new XmlDocument();
            XmlElement objSite = SiteDocument.Create(objDocument, ROOT_ELEMENTNAME, m_strSiteName);
            XmlElement objFunction = objDocument.CreateElement(FUNCTION_ELEMENTNAME);
            objFunction.SetAttribute("Name", m_strName);
            objFunction.SetAttribute("Type", m_objType.ToString(true));
            objFunction.SetAttribute("ReadingsType", m_objReadingsType.ToString());
            // The interval is written in whole seconds, so any fraction of a second is lost;
            // LoadXMLData reads the value back with int.Parse.
            objFunction.SetAttribute("Interval", ((int)m_tsDataInterval.TotalSeconds).ToString(objConversion.NumberFormat));
            // The file format writes the enum name, which DataUnitsType.Parse reads back ignoring
            // case.
            objFunction.SetAttribute("Units", m_objDataUnits.ToString(true, true));
            objSite.AppendChild(objFunction);
            foreach (LoggedDataBlock objBlock in m_lstBlocks)
            {
                XmlElement objBlockElement = objDocument.CreateElement(BLOCK_ELEMENTNAME);
                // The "s" pattern writes yyyy-MM-ddTHH:mm:ss, dropping fractions of a second and
                // any time zone.
                objBlockElement.SetAttribute("Start", objBlock.DataStart.ToString("s", objConversion.DateTimeFormat));
                objFunction.AppendChild(objBlockElement);
                for (int i = 0; i < objBlock.DataReadings.Count; i++)
                {
                    XmlElement objReading = objDocument.CreateElement(READING_ELEMENTNAME);
                    bool blnFilled = objBlock.m_bFilled != null && i < objBlock.m_bFilled.Length && objBlock.m_bFilled[i];
                    // Writes "True" or "False"; LoadXMLData treats only an exact match with
                    // bool.TrueString as filled.
                    objReading.SetAttribute("f", blnFilled.ToString());
                    // "R" writes the double so that parsing it gives back the same value, and the
                    // -99999 gap value survives the round trip.
                    objReading.InnerText = objBlock.DataReadings[i].ToString("R", objConversion.NumberFormat);
                    objBlockElement.AppendChild(objReading);
                }
            }
            return objDocument;
        }

        /// <summary>
        /// Reads a document that GetXMLData wrote.
        /// </summary>
        public void LoadXMLData(XmlDocument a_objDocument)
        {
            LanguageConversion objConversion = new LanguageConversion();
            // The document must hold a Site element with a LoggingFunction child; if either is
            // missing, the next lookups throw NullReferenceException.
            XmlElement objSite = a_objDocument.DocumentElement[SITE_ELEMENTNAME];
            m_strSiteName = objSite.GetAttribute("ID");
            XmlElement objFunction = objSite[FUNCTION_ELEMENTNAME];
            m_strName = objFunction.GetAttribute("Name");
            m_objType = LoggingFunctionType.Parse(objFunction.GetAttribute("Type"));
            m_objReadingsType = ReadingsType.Parse(objFunction.GetAttribute("ReadingsType"));
            m_tsDataInterval = TimeSpan.FromSeconds(int.Parse(objFunction.GetAttribute("Interval"), objConversion.NumberFormat));
            m_objDataUnits = DataUnitsType.Parse(objFunction.GetAttribute("Units"));
            // Loading replaces every block, while IsDerived and IsRainGauge keep the values they
            // had.
            m_lstBlocks.Clear();
            foreach (XmlElement objBlockElement in objFunction.GetElementsByTagName(BLOCK_ELEMENTNAME))
            {
                LoggedDataBlock objBlock = new LoggedDataBlock(this);
                objBlock.DataStart = DateTime.Parse(objBlockElement.GetAttribute("Start"), objConversion.DateTimeFormat);
                List<bool> lstFilled = new List<bool>();
                // GetElementsByTagName searches all descendants, not only direct children.
                foreach (XmlElement objReading in objBlockElement.GetElementsByTagName(READING_ELEMENTNAME))
                {
                    objBlock.AddReading(double.Parse(objReading.InnerText, objConversion.NumberFormat));
                    // A missing f attribute reads as "", so that reading counts as not filled.
                    lstFilled.Add(objReading.GetAttribute("f") == bool.TrueString);
                }
                // The flag array matches the readings one for one, in the same order.
                objBlock.m_bFilled = lstFilled.ToArray();
                m_lstBlocks.Add(objBlock);
            }
        }
        #endregion
    }

    /// <summary>
    /// Consecutive readings of a logging function, one interval apart from DataStart on.
    /// </summary>
    public class LoggedDataBlock
    {
        /// <summary>
        /// Only AddReading sets these flags and nothing clears them; m_bFilled runs parallel to
        /// DataReadings once SetReadings or LoadXMLData has filled it.
        /// </summary>
        public bool m_bHasGaps;
        public bool m_bHasValues;
        public bool[] m_bFilled = new bool[0];

        private LoggingFunction m_objOwner;
        private DateTime m_dtDataStart;
        private List<double> m_lstReadings = new List<double>();

        public LoggedDataBlock(LoggingFunction a_objOwner)
        {
            m_objOwner = a_objOwner;
        }

        public DateTime DataStart
        {
            get { return m_dtDataStart; }
            set { m_dtDataStart = value; }
        }

        public List<double> DataReadings
        {
            get { return m_lstReadings; }
        }

        /// <summary>
        /// Adds a reading and notes whether the block has gaps or values.
        /// </summary>
        internal void AddReading(double a_dblValue)
        {
            // Both flags stay set once set, so a block holding gaps and real readings reports both
            // as true.
            m_bHasGaps = m_bHasGaps || a_dblValue == LoggingFunction.NO_VALUE;
            m_bHasValues = m_bHasValues || a_dblValue != LoggingFunction.NO_VALUE;
            m_lstReadings.Add(a_dblValue);
        }
    }
}
