/*
 * Keeps one settings document per folder in memory, loaded from that folder's settings file when
 * it exists or started as a bare root element otherwise. Each value is an attribute on a child
 * element of the root. Setters create that element on first use and write the whole document to
 * disk at once, while getters fall back to a default the caller supplies.
 */
using System;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
    /// <summary>
    /// A folder's settings file: values are attributes of elements below the root, and every
    /// change is saved at once.
    /// </summary>
    public class ConfigFile
    {
        public const string CONFIG_FILENAME = "Settings.xml";
        private const string ROOT_ELEMENTNAME = "Settings";

        private string m_strFileName;
        private XmlDocument m_objDocument = new XmlDocument();

        public ConfigFile(string a_strDirectory)
        {
            m_strFileName = Path.Combine(a_strDirectory, CONFIG_FILENAME);
            // With no resolver, loading does not fetch external resources such as a DTD named in
            // the file.
            m_objDocument.XmlResolver = null;
            if (File.Exists(m_strFileName))
            {
                m_objDocument.Load(m_strFileName);
            }
            else
            {
                // A new document exists only in memory until the first Set call saves it.
                m_objDocument.AppendChild(m_objDocument.CreateElement(ROOT_ELEMENTNAME));
            }
        }

        public void SetString(string a_strElement, string a_strAttribute, string a_strValue)
        {
            // The indexer gives the first child element of that name, or null.
            XmlElement objElement = m_objDocument.DocumentElement[a_strElement];
            if (objElement == null)
            {
                objElement = m_objDocument.CreateElement(a_strElement);
                m_objDocument.DocumentElement.AppendChild(objElement);
            }
            objElement.SetAttribute(a_strAttribute, a_strValue);
            m_objDocument.Save(m_strFileName);
        }

        public void SetBoolean(string a_strElement, string a_strAttribute, bool a_blnValue)
        {
            SetString(a_strElement, a_strAttribute, a_blnValue.ToString());
        }

        public string GetString(string a_strElement, string a_strAttribute, string a_strDefault)
        {
            XmlElement objElement = m_objDocument.DocumentElement[a_strElement];
            if (objElement == null || !objElement.HasAttribute(a_strAttribute))
            {
                return a_strDefault;
            }
            return objElement.GetAttribute(a_strAttribute);
        }

        public bool GetBoolean(string a_strElement, string a_strAttribute, bool a_blnDefault)
        {
            bool blnValue;
            // An absent attribute gives the empty default, which TryParse rejects, so the caller's
            // default wins; text such as "yes" also falls back. SetBoolean writes "True" or
            // "False", and both parse back.
            return bool.TryParse(GetString(a_strElement, a_strAttribute, ""), out blnValue) ? blnValue : a_blnDefault;
        }
    }
}
