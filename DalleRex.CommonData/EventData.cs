using System;
using System.Collections.Generic;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// The kinds of event block; NONE holds the logger's own entries, such as read-backs, and ALL
    /// stands for every kind when filtering.
    /// </summary>
    public enum EventDataBlockTypes
    {
        NONE,
        ALL,
        RainGauge,
        FlowLogger,
        Pump,
        Overflow
    }

    /// <summary>
    /// One event: when it happened and its value.
    /// </summary>
    public class EventEntry
    {
        private DateTime m_dtEventTime;
        private double m_dblValue;

        public EventEntry(DateTime a_dtEventTime, double a_dblValue)
        {
            m_dtEventTime = a_dtEventTime;
            m_dblValue = a_dblValue;
        }

        public DateTime EventTime
        {
            get { return m_dtEventTime; }
        }

        public double Value
        {
            get { return m_dblValue; }
        }
    }

    /// <summary>
    /// An entry of the logger itself, such as a read-back, kept in the NONE block.
    /// </summary>
    public class SystemEventEntry : EventEntry
    {
        public SystemEventEntry(DateTime a_dtEventTime, double a_dblValue) : base(a_dtEventTime, a_dblValue)
        {
        }
    }

    /// <summary>
    /// The events of one kind on one channel, in time order.
    /// </summary>
    public class EventDataBlock
    {
        public const string CHANNEL_PARAMETER = "Channel";

        private EventDataBlockTypes m_eType;
        private Dictionary<string, string> m_dicExtraParameters = new Dictionary<string, string>();
        private List<EventEntry> m_lstEntries = new List<EventEntry>();

        public EventDataBlock(EventDataBlockTypes a_eType, string a_strChannel)
        {
            m_eType = a_eType;
            m_dicExtraParameters[CHANNEL_PARAMETER] = a_strChannel;
        }

        public EventDataBlockTypes Type
        {
            get { return m_eType; }
        }

        /// <summary>
        /// The block's parameters by name; "Channel" is always there.
        /// </summary>
        public Dictionary<string, string> ExtraParameters
        {
            get { return m_dicExtraParameters; }
        }

        public List<EventEntry> EventDataEntries
        {
            get { return m_lstEntries; }
        }

        /// <summary>
        /// The display name of the block's kind.
        /// </summary>
        public string TypeDescription
        {
            get { return Language.GetString((m_eType == EventDataBlockTypes.NONE) ? "srEvents" : "sr" + m_eType); }
        }

        /// <summary>
        /// Adds the parameters, overwriting those of the same name.
        /// </summary>
        public void AddParameters(Dictionary<string, string> a_dicParameters)
        {
            foreach (KeyValuePair<string, string> objParameter in a_dicParameters)
            {
                m_dicExtraParameters[objParameter.Key] = objParameter.Value;
            }
        }

        /// <summary>
        /// Inserts the entry in time order; an entry at a time already held is replaced.
        /// </summary>
        public void AddEvent(EventEntry a_objEntry)
        {
            int i = m_lstEntries.Count;
            while (i > 0 && m_lstEntries[i - 1].EventTime > a_objEntry.EventTime)
            {
                i--;
            }
            if (i > 0 && m_lstEntries[i - 1].EventTime == a_objEntry.EventTime)
            {
                m_lstEntries[i - 1] = a_objEntry;
            }
            else
            {
                m_lstEntries.Insert(i, a_objEntry);
            }
        }

        /// <summary>
        /// The latest read-back, or null.
        /// </summary>
        public SystemEventEntry GetLastReadBack()
        {
            for (int i = m_lstEntries.Count - 1; i >= 0; i--)
            {
                if (m_lstEntries[i] is SystemEventEntry)
                {
                    return (SystemEventEntry)m_lstEntries[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The events of a site, in blocks by kind and channel, as kept in its *.event.xml file.
    /// </summary>
    public class EventData
    {
        #region Member Variables
        private const string ROOT_ELEMENTNAME = "PWEVML";
        private const string SITE_ELEMENTNAME = "Site";
        private const string BLOCK_ELEMENTNAME = "Events";
        private const string ENTRY_ELEMENTNAME = "e";
        private const string TYPE_ATTRIBUTENAME = "Type";

        private string m_strSiteName = "";
        private List<EventDataBlock> m_lstBlocks = new List<EventDataBlock>();
        #endregion

        #region Properties
        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        public List<EventDataBlock> EventDataBlocks
        {
            get { return m_lstBlocks; }
        }

        public string FullDescription
        {
            get { return Language.GetString("srEvents"); }
        }

        /// <summary>
        /// True when no block holds an entry.
        /// </summary>
        public bool IsEmpty
        {
            get { return m_lstBlocks.TrueForAll(delegate(EventDataBlock objBlock) { return objBlock.EventDataEntries.Count == 0; }); }
        }

        /// <summary>
        /// The time of the earliest entry.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                DateTime dtStart = DateTime.MaxValue;
                foreach (EventDataBlock objBlock in m_lstBlocks)
                {
                    if (objBlock.EventDataEntries.Count > 0 && objBlock.EventDataEntries[0].EventTime < dtStart)
                    {
                        dtStart = objBlock.EventDataEntries[0].EventTime;
                    }
                }
                return dtStart;
            }
        }

        /// <summary>
        /// The time of the latest entry.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                DateTime dtEnd = DateTime.MinValue;
                foreach (EventDataBlock objBlock in m_lstBlocks)
                {
                    int iCount = objBlock.EventDataEntries.Count;
                    if (iCount > 0 && objBlock.EventDataEntries[iCount - 1].EventTime > dtEnd)
                    {
                        dtEnd = objBlock.EventDataEntries[iCount - 1].EventTime;
                    }
                }
                return dtEnd;
            }
        }
        #endregion

        #region Blocks
        /// <summary>
        /// The block of that kind and channel, or null.
        /// </summary>
        public EventDataBlock GetEventDataBlock(EventDataBlockTypes a_eType, string a_strChannel)
        {
            return m_lstBlocks.Find(delegate(EventDataBlock objBlock)
            {
                return objBlock.Type == a_eType && objBlock.ExtraParameters[EventDataBlock.CHANNEL_PARAMETER] == a_strChannel;
            });
        }

        /// <summary>
        /// Adds the block, replacing one of the same kind and channel.
        /// </summary>
        public void SetEventDataBlock(EventDataBlock a_objBlock)
        {
            RemoveEventDataBlock(a_objBlock.Type, a_objBlock.ExtraParameters[EventDataBlock.CHANNEL_PARAMETER]);
            m_lstBlocks.Add(a_objBlock);
        }

        /// <summary>
        /// Removes the block of that kind and channel; says whether there was one.
        /// </summary>
        public bool RemoveEventDataBlock(EventDataBlockTypes a_eType, string a_strChannel)
        {
            return m_lstBlocks.Remove(GetEventDataBlock(a_eType, a_strChannel));
        }

        /// <summary>
        /// The block's events as a logging function: one block a event, holding its value.
        /// Null when there is no such block.
        /// </summary>
        public LoggingFunction CreateNonDerivedLoggingFunction(EventDataBlockTypes a_eType, string a_strChannel)
        {
            EventDataBlock objBlock = GetEventDataBlock(a_eType, a_strChannel);
            if (objBlock == null)
            {
                return null;
            }
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicReadings = new SortedDictionary<DateTime, KeyValuePair<double, bool>>();
            foreach (EventEntry objEntry in objBlock.EventDataEntries)
            {
                dicReadings[objEntry.EventTime] = new KeyValuePair<double, bool>(objEntry.Value, false);
            }
            return LoggingFunction.CreateDerived(m_strSiteName, GetFunctionName(objBlock, a_strChannel), TimeSpan.Zero, dicReadings);
        }

        /// <summary>
        /// The sum of the block's event values per interval, from the interval of the first event
        /// to that of the last; intervals without events hold 0. Null when there is no such block.
        /// </summary>
        public LoggingFunction CreateDerivedLoggingFunction(TimeSpan a_tsInterval, EventDataBlockTypes a_eType, string a_strChannel)
        {
            EventDataBlock objBlock = GetEventDataBlock(a_eType, a_strChannel);
            if (objBlock == null)
            {
                return null;
            }
            SortedDictionary<DateTime, KeyValuePair<double, bool>> dicReadings = new SortedDictionary<DateTime, KeyValuePair<double, bool>>();
            if (objBlock.EventDataEntries.Count > 0)
            {
                DateTime dtLast = LoggingFunction.StartOfInterval(objBlock.EventDataEntries[objBlock.EventDataEntries.Count - 1].EventTime, a_tsInterval);
                for (DateTime dtTime = LoggingFunction.StartOfInterval(objBlock.EventDataEntries[0].EventTime, a_tsInterval); dtTime <= dtLast; dtTime += a_tsInterval)
                {
                    dicReadings[dtTime] = new KeyValuePair<double, bool>(0, false);
                }
                foreach (EventEntry objEntry in objBlock.EventDataEntries)
                {
                    DateTime dtInterval = LoggingFunction.StartOfInterval(objEntry.EventTime, a_tsInterval);
                    dicReadings[dtInterval] = new KeyValuePair<double, bool>(dicReadings[dtInterval].Key + objEntry.Value, false);
                }
            }
            return LoggingFunction.CreateDerived(m_strSiteName, GetFunctionName(objBlock, a_strChannel), a_tsInterval, dicReadings);
        }

        private static string GetFunctionName(EventDataBlock a_objBlock, string a_strChannel)
        {
            return (a_objBlock.TypeDescription + " " + a_strChannel).Trim();
        }
        #endregion

        #region XML
        /// <summary>
        /// The site's *.event.xml document as a string, without the blocks that hold no entry;
        /// "" when no block is left.
        /// </summary>
        public string GetXMLData()
        {
            if (IsEmpty)
            {
                return "";
            }
            LanguageConversion objConversion = new LanguageConversion();
            XmlDocument objDocument = new XmlDocument();
            XmlElement objSite = SiteDocument.Create(objDocument, ROOT_ELEMENTNAME, m_strSiteName);
            foreach (EventDataBlock objBlock in m_lstBlocks)
            {
                if (objBlock.EventDataEntries.Count == 0)
                {
                    continue;
                }
                XmlElement objBlockElement = objDocument.CreateElement(BLOCK_ELEMENTNAME);
                objBlockElement.SetAttribute(TYPE_ATTRIBUTENAME, objBlock.Type.ToString());
                foreach (KeyValuePair<string, string> objParameter in objBlock.ExtraParameters)
                {
                    objBlockElement.SetAttribute(objParameter.Key, objParameter.Value);
                }
                foreach (EventEntry objEntry in objBlock.EventDataEntries)
                {
                    XmlElement objEntryElement = objDocument.CreateElement(ENTRY_ELEMENTNAME);
                    objEntryElement.SetAttribute("t", objEntry.EventTime.ToString("s", objConversion.DateTimeFormat));
                    objEntryElement.InnerText = objEntry.Value.ToString("R", objConversion.NumberFormat);
                    objBlockElement.AppendChild(objEntryElement);
                }
                objSite.AppendChild(objBlockElement);
            }
            return objDocument.OuterXml;
        }

        /// <summary>
        /// Reads what GetXMLData wrote, keeping every block for ALL, else only the blocks of
        /// a_eFilter's kind.
        /// </summary>
        public void LoadXMLData(string a_strXml, EventDataBlockTypes a_eFilter)
        {
            LanguageConversion objConversion = new LanguageConversion();
            XmlDocument objDocument = new XmlDocument();
            objDocument.XmlResolver = null;
            objDocument.LoadXml(a_strXml);
            XmlElement objSite = objDocument.DocumentElement[SITE_ELEMENTNAME];
            m_strSiteName = objSite.GetAttribute("ID");
            m_lstBlocks.Clear();
            foreach (XmlElement objBlockElement in objSite.GetElementsByTagName(BLOCK_ELEMENTNAME))
            {
                EventDataBlockTypes eType = (EventDataBlockTypes)Enum.Parse(typeof(EventDataBlockTypes), objBlockElement.GetAttribute(TYPE_ATTRIBUTENAME), true);
                if (a_eFilter != EventDataBlockTypes.ALL && eType != a_eFilter)
                {
                    continue;
                }
                EventDataBlock objBlock = new EventDataBlock(eType, "");
                foreach (XmlAttribute objAttribute in objBlockElement.Attributes)
                {
                    if (objAttribute.Name != TYPE_ATTRIBUTENAME)
                    {
                        objBlock.ExtraParameters[objAttribute.Name] = objAttribute.Value;
                    }
                }
                foreach (XmlElement objEntryElement in objBlockElement.GetElementsByTagName(ENTRY_ELEMENTNAME))
                {
                    DateTime dtTime = DateTime.Parse(objEntryElement.GetAttribute("t"), objConversion.DateTimeFormat);
                    double dblValue = double.Parse(objEntryElement.InnerText, objConversion.NumberFormat);
                    objBlock.AddEvent((eType == EventDataBlockTypes.NONE) ? new SystemEventEntry(dtTime, dblValue) : new EventEntry(dtTime, dblValue));
                }
                m_lstBlocks.Add(objBlock);
            }
        }
        #endregion
    }
}
