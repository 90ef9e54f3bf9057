using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A node of the database tree: the root, a group, a site or data held by a site.
    /// </summary>
    public class PWObject
    {
        #region Delegates and events
        /// <summary>
        /// Called for each node by RecurseObjects; a non-null result ends the walk.
        /// </summary>
        public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objData);

        public delegate void EventDataHandler(PWObject a_objPWObject, EventData a_objEventData);

        /// <summary>
        /// Raised by CallOnEvent when events were stored for this node.
        /// </summary>
        public event EventDataHandler OnEvent;
        #endregion

        #region Member Variables
        private const string SITE_ELEMENTNAME = "Site";
        private const string LOGGERCONFIG_ELEMENTNAME = "LoggerConfig";
        private const string DERIVEDSITE_EXT = ".DerivedSite.xml";

        private ObjectType m_eDataObjectType;
        private string m_strName = "";
        private PWObject m_objParent;
        private ArrayList m_alChildren = new ArrayList();
        private bool m_blnIsExpanded;
        private string m_strLoggerFamily = "";
        private string m_strPhoneNumber = "";
        private string m_strSerialNumber = "";
        private string m_strSiteID = "";
        private string m_strLocation = "";
        private bool m_blnIsDerivedSite;
        private PWObject m_objReferencedParent;
        private List<PWObject> m_lstReferencedChildren = new List<PWObject>();
        private Dictionary<string, object> m_dicCustomValues = new Dictionary<string, object>();
        #endregion

        #region Constructor
        private PWObject(ObjectType a_eType, string a_strName)
        {
            m_eDataObjectType = a_eType;
            m_strName = a_strName;
        }

        public static PWObject Create(ObjectType a_eType, string a_strName, PWObject a_objParent)
        {
            return Create(a_eType, a_strName, a_objParent, false);
        }

        /// <summary>
        /// Makes a node and joins it to the children of a_objParent, when one is given.
        /// </summary>
        public static PWObject Create(ObjectType a_eType, string a_strName, PWObject a_objParent, bool a_blnExpanded)
        {
            PWObject objPWObject = new PWObject(a_eType, a_strName);
            objPWObject.IsExpanded = a_blnExpanded;
            objPWObject.Parent = a_objParent;
            return objPWObject;
        }

        /// <summary>
        /// The name of the marker file that makes a site a derived site.
        /// </summary>
        public static string GetDerivedSiteFileName(string a_strSiteName)
        {
            return a_strSiteName + DERIVEDSITE_EXT;
        }
        #endregion

        #region Properties
        public ObjectType DataObjectType
        {
            get { return m_eDataObjectType; }
        }

        public string DataObjectTypeDesc
        {
            get { return m_eDataObjectType.ToString(); }
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        /// <summary>
        /// Setting a parent joins this node to the parent's children.
        /// </summary>
        public PWObject Parent
        {
            get { return m_objParent; }
            set
            {
                m_objParent = value;
                if (value != null && !value.Children.Contains(this))
                {
                    value.Children.Add(this);
                }
            }
        }

        public ArrayList Children
        {
            get { return m_alChildren; }
        }

        public bool IsExpanded
        {
            get { return m_blnIsExpanded; }
            set { m_blnIsExpanded = value; }
        }

        public string LoggerFamily
        {
            get { return m_strLoggerFamily; }
            set { m_strLoggerFamily = value; }
        }

        public string PhoneNumber
        {
            get { return m_strPhoneNumber; }
            set { m_strPhoneNumber = value; }
        }

        public string SerialNumber
        {
            get { return m_strSerialNumber; }
            set { m_strSerialNumber = value; }
        }

        public string SiteID
        {
            get { return m_strSiteID; }
            set { m_strSiteID = value; }
        }

        /// <summary>
        /// The file the node was loaded from.
        /// </summary>
        public string Location
        {
            get { return m_strLocation; }
            set { m_strLocation = value; }
        }

        public bool IsDerivedSite
        {
            get { return m_blnIsDerivedSite; }
            set { m_blnIsDerivedSite = value; }
        }

        /// <summary>
        /// The real site this virtual site refers to.
        /// </summary>
        public PWObject ReferencedParent
        {
            get { return m_objReferencedParent; }
            set { m_objReferencedParent = value; }
        }

        /// <summary>
        /// The virtual sites that refer to this site.
        /// </summary>
        public List<PWObject> ReferencedChildren
        {
            get { return m_lstReferencedChildren; }
        }

        public bool IsReferenced
        {
            get { return m_objReferencedParent != null; }
        }

        public bool HasReferencedChildren
        {
            get { return m_lstReferencedChildren.Count > 0; }
        }

        public Dictionary<string, object> CustomValues
        {
            get { return m_dicCustomValues; }
        }

        /// <summary>
        /// The names from the root down to this node, joined with '\'.
        /// </summary>
        public string Path
        {
            get { return (m_objParent == null) ? m_strName : m_objParent.Path + "\\" + m_strName; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// True for data held by a site.
        /// </summary>
        public bool IsLeafNode()
        {
            return m_eDataObjectType > ObjectType.Site;
        }

        /// <summary>
        /// The nearest site at or above this node, or null.
        /// </summary>
        public PWObject GetAssociatedSite()
        {
            PWObject objPWObject = this;
            while (objPWObject != null && objPWObject.DataObjectType != ObjectType.Site)
            {
                objPWObject = objPWObject.Parent;
            }
            return objPWObject;
        }

        /// <summary>
        /// The children, or with a_blnRecursive all descendants, that match.
        /// </summary>
        public List<PWObject> Select(Predicate<PWObject> a_objMatch, bool a_blnRecursive)
        {
            List<PWObject> lstResult = new List<PWObject>();
            foreach (PWObject objChild in m_alChildren)
            {
                if (a_objMatch(objChild))
                {
                    lstResult.Add(objChild);
                }
                if (a_blnRecursive)
                {
                    lstResult.AddRange(objChild.Select(a_objMatch, true));
                }
            }
            return lstResult;
        }

        /// <summary>
        /// Calls the handler for this node and its descendants, parents first, and stops at the
        /// first non-null result, which it returns.
        /// </summary>
        public PWObject RecurseObjects(RecurseObjectsHandler a_objHandler, object a_objData)
        {
            PWObject objResult = a_objHandler(this, a_objData);
            foreach (PWObject objChild in m_alChildren.ToArray())
            {
                if (objResult != null)
                {
                    break;
                }
                objResult = objChild.RecurseObjects(a_objHandler, a_objData);
            }
            return objResult;
        }

        /// <summary>
        /// Takes the site details from the Site/LoggerConfig element of a setup document.
        /// </summary>
        public void OnLoad(XmlDocument a_objSetupDocument)
        {
            XmlElement objConfig = GetLoggerConfigElement(a_objSetupDocument);
            if (objConfig != null)
            {
                m_strLoggerFamily = objConfig.GetAttribute("LoggerFamily");
                m_strPhoneNumber = objConfig.GetAttribute("PhoneNumber");
                m_strSerialNumber = objConfig.GetAttribute("SerialNumber");
                m_strSiteID = objConfig.GetAttribute("SiteID");
            }
        }

        /// <summary>
        /// Writes the site details into the Site/LoggerConfig element of a setup document.
        /// </summary>
        public void OnSave(XmlDocument a_objSetupDocument)
        {
            XmlElement objConfig = GetLoggerConfigElement(a_objSetupDocument);
            if (objConfig != null)
            {
                objConfig.SetAttribute("LoggerFamily", m_strLoggerFamily);
                objConfig.SetAttribute("PhoneNumber", m_strPhoneNumber);
                objConfig.SetAttribute("SerialNumber", m_strSerialNumber);
                objConfig.SetAttribute("SiteID", m_strSiteID);
            }
        }

        private static XmlElement GetLoggerConfigElement(XmlDocument a_objDocument)
        {
            XmlElement objSite = (a_objDocument.DocumentElement == null) ? null : a_objDocument.DocumentElement[SITE_ELEMENTNAME];
            return (objSite == null) ? null : objSite[LOGGERCONFIG_ELEMENTNAME];
        }

        /// <summary>
        /// Tells the listeners of this node that events were stored for it.
        /// </summary>
        public void CallOnEvent(EventData a_objEventData)
        {
            if (OnEvent != null)
            {
                OnEvent(this, a_objEventData);
            }
        }
        #endregion
    }
}
