using System;
using System.Globalization;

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
}
