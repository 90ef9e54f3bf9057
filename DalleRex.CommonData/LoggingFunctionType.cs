using System;

namespace DalleRex.CommonData
{
    /// <summary>
    /// What a logging function measures.
    /// </summary>
    public enum LoggingFunctionEnum
    {
        General,
        Flow,
        Pressure,
        Total,
        Volume,
        Flow_Instantaneous_Scaled
    }

    /// <summary>
    /// A logging function's type, with its display name.
    /// </summary>
    public class LoggingFunctionType
    {
        private LoggingFunctionEnum m_eType;

        private LoggingFunctionType(LoggingFunctionEnum a_eType)
        {
            m_eType = a_eType;
        }

        public static explicit operator LoggingFunctionType(LoggingFunctionEnum a_eType)
        {
            return new LoggingFunctionType(a_eType);
        }

        /// <summary>
        /// Reads what ToString(true) writes.
        /// </summary>
        public static LoggingFunctionType Parse(string a_strType)
        {
            return new LoggingFunctionType((LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), a_strType, true));
        }

        /// <summary>
        /// The display name.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The name as written to files when a_blnFileFormat is set, else the display name.
        /// </summary>
        public string ToString(bool a_blnFileFormat)
        {
            return a_blnFileFormat ? m_eType.ToString() : Language.GetString("sr" + m_eType);
        }
    }

    /// <summary>
    /// How a logged reading was taken over its interval, such as "Average".
    /// </summary>
    public class ReadingsType
    {
        private string m_strName;

        private ReadingsType(string a_strName)
        {
            m_strName = a_strName;
        }

        public static ReadingsType Parse(string a_strName)
        {
            return new ReadingsType(a_strName);
        }

        public override string ToString()
        {
            return m_strName;
        }
    }
}
