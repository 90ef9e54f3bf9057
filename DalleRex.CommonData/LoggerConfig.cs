/*
 * Writes a logger's setup to an XML string and reads it back from a file. GetXMLData puts the site
 * element made by SiteDocument.Create under the root, then adds a LoggerConfig element with four
 * string attributes and a VirtualSite element with the flag and the name. LoadXMLData reads a file
 * of that shape back into the same fields. Both methods are virtual, so a derived setup can
 * override them. FileName is set only by LoadXMLData or through its property, never by GetXMLData.
 */
using System;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A logger's setup as kept in a site's setup file: the site, the logger's details and its
    /// virtual site. Logger families derive their own setups from it.
    /// </summary>
    public class LoggerConfig
    {
        #region Member Variables
        /// <summary>
        /// Writing and reading must use the same element names; the root name goes only to
        /// SiteDocument.Create, and LoadXMLData never checks it.
        /// </summary>
        private const string ROOT_ELEMENTNAME = "PWCFML";
        private const string SITE_ELEMENTNAME = "Site";
        private const string LOGGERCONFIG_ELEMENTNAME = "LoggerConfig";
        private const string VIRTUALSITE_ELEMENTNAME = "VirtualSite";

        /// <summary>
        /// Every string field starts empty, so a setup that was never loaded writes empty
        /// attributes.
        /// </summary>
        private string m_strSiteName = "";
        private string m_strLoggerFamily = "";
        private string m_strSerialNumber = "";
        private string m_strPhoneNumber = "";
        private string m_strSiteID = "";
        private bool m_blnHasVirtualSite;
        private string m_strVirtualSiteName = "";
        private string m_strFileName = "";
        #endregion

        #region Properties
        /// <summary>
        /// The Site ID of the setup file.
        /// </summary>
        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        public string LoggerFamily
        {
            get { return m_strLoggerFamily; }
            set { m_strLoggerFamily = value; }
        }

        public string SerialNumber
        {
            get { return m_strSerialNumber; }
            set { m_strSerialNumber = value; }
        }

        public string PhoneNumber
        {
            get { return m_strPhoneNumber; }
            set { m_strPhoneNumber = value; }
        }

        public string SiteID
        {
            get { return m_strSiteID; }
            set { m_strSiteID = value; }
        }

        public bool HasVirtualSite
        {
            get { return m_blnHasVirtualSite; }
            set { m_blnHasVirtualSite = value; }
        }

        public string VirtualSiteName
        {
            get { return m_strVirtualSiteName; }
            set { m_strVirtualSiteName = value; }
        }

        /// <summary>
        /// The file the setup was read from or saved to.
        /// </summary>
        public string FileName
        {
            get { return m_strFileName; }
            set { m_strFileName = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The setup file's document as a string.
        /// </summary>
        public virtual string GetXMLData()
        {
            XmlDocument objDocument = new XmlDocument();
            XmlElement objSite = SiteDocument.Create(objDocument, ROOT_ELEMENTNAME, m_strSiteName);
            XmlElement objConfig = objDocument.CreateElement(LOGGERCONFIG_ELEMENTNAME);
            objConfig.SetAttribute("LoggerFamily", m_strLoggerFamily);
            objConfig.SetAttribute("SerialNumber", m_strSerialNumber);
            objConfig.SetAttribute("PhoneNumber", m_strPhoneNumber);
            objConfig.SetAttribute("SiteID", m_strSiteID);
            objSite.AppendChild(objConfig);
            XmlElement objVirtual = objDocument.CreateElement(VIRTUALSITE_ELEMENTNAME);
            // bool.ToString writes "True" or "False", which bool.Parse in LoadXMLData reads back.
            objVirtual.SetAttribute("HasVirtualSite", m_blnHasVirtualSite.ToString());
            objVirtual.SetAttribute("Name", m_strVirtualSiteName);
            objSite.AppendChild(objVirtual);
            return objDocument.OuterXml;
        }

        /// <summary>
        /// Reads the setup file at a_strFileName.
        /// </summary>
        public virtual void LoadXMLData(string a_strFileName)
        {
            XmlDocument objDocument = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs that the
            // file refers to.
            objDocument.XmlResolver = null;
            objDocument.Load(a_strFileName);
            // The path is kept as soon as the file has loaded, before the Site check, so a file
            // without a Site element still records its path; a file that fails to load leaves
            // FileName unchanged.
            m_strFileName = a_strFileName;
            XmlElement objSite = objDocument.DocumentElement[SITE_ELEMENTNAME];
            // Without a Site element under the root, every field other than FileName keeps its
            // earlier value.
            if (objSite == null)
            {
                return;
            }
            m_strSiteName = objSite.GetAttribute("ID");
            // A missing LoggerConfig element keeps the earlier values, while a missing attribute
            // reads as "" because GetAttribute returns an empty string.
            XmlElement objConfig = objSite[LOGGERCONFIG_ELEMENTNAME];
            if (objConfig != null)
            {
                m_strLoggerFamily = objConfig.GetAttribute("LoggerFamily");
                m_strSerialNumber = objConfig.GetAttribute("SerialNumber");
                m_strPhoneNumber = objConfig.GetAttribute("PhoneNumber");
                m_strSiteID = objConfig.GetAttribute("SiteID");
            }
            XmlElement objVirtual = objSite[VIRTUALSITE_ELEMENTNAME];
            if (objVirtual != null)
            {
                // bool.Parse ignores case but throws FormatException when the attribute is missing
                // (GetAttribute gives "") or is not True or False.
                m_blnHasVirtualSite = bool.Parse(objVirtual.GetAttribute("HasVirtualSite"));
                m_strVirtualSiteName = objVirtual.GetAttribute("Name");
            }
        }
        #endregion
    }
}
