using System;
using System.Globalization;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// What a derived site is made from.
    /// </summary>
    public class DerivedSiteSkeleton
    {
        private string m_strName = "";

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
    }

    /// <summary>
    /// Data that other plug-ins store in a site folder through the database.
    /// </summary>
    public interface ISaveableData
    {
        string SiteName { get; set; }
        string FullDescription { get; }
        /// <summary>
        /// The type the data is serialised as.
        /// </summary>
        Type Type { get; }
    }

    /// <summary>
    /// The culture data files are written and read in, whatever the user's settings.
    /// </summary>
    public class LanguageConversion
    {
        public DateTimeFormatInfo DateTimeFormat
        {
            get { return CultureInfo.InvariantCulture.DateTimeFormat; }
        }

        public NumberFormatInfo NumberFormat
        {
            get { return CultureInfo.InvariantCulture.NumberFormat; }
        }
    }

    /// <summary>
    /// A logger setup file could not be read.
    /// </summary>
    public class LoggedConfigException : Exception
    {
        public LoggedConfigException(string a_strMessage, Exception a_objInner) : base(a_strMessage, a_objInner)
        {
        }
    }

    /// <summary>
    /// The frame the data files share: the declaration, the root element and its Site element.
    /// </summary>
    internal static class SiteDocument
    {
        /// <summary>
        /// Adds the frame to an empty document and returns its Site element.
        /// </summary>
        internal static XmlElement Create(XmlDocument a_objDocument, string a_strRootName, string a_strSiteName)
        {
            a_objDocument.AppendChild(a_objDocument.CreateXmlDeclaration("1.0", null, null));
            XmlElement objRoot = a_objDocument.CreateElement(a_strRootName);
            a_objDocument.AppendChild(objRoot);
            XmlElement objSite = a_objDocument.CreateElement("Site");
            objSite.SetAttribute("ID", a_strSiteName);
            objRoot.AppendChild(objSite);
            return objSite;
        }
    }
}
