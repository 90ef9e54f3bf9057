using System;
using System.Text;

namespace DalleRex.CommonLib
{
    /// <summary>
    /// A phone number as entered, and its international form for comparison.
    /// </summary>
    public class PhoneNumber
    {
        private string m_strOriginalNumber;
        private string m_strSelectedDialingCode = "";

        public PhoneNumber(string a_strNumber)
        {
            m_strOriginalNumber = (a_strNumber == null) ? "" : a_strNumber;
        }

        /// <summary>
        /// The number as it was given.
        /// </summary>
        public string OriginalNumber
        {
            get { return m_strOriginalNumber; }
        }

        /// <summary>
        /// The country code put in front of national numbers, without "+".
        /// </summary>
        public string SelectedDialingCode
        {
            get { return m_strSelectedDialingCode; }
            set { m_strSelectedDialingCode = (value == null) ? "" : value; }
        }

        /// <summary>
        /// "+" and the digits: a number starting with "+" or "00" keeps its own country code, a
        /// national number drops its leading 0 and takes SelectedDialingCode.
        /// </summary>
        public string InternationalNumber
        {
            get
            {
                string strTrimmed = m_strOriginalNumber.Trim();
                StringBuilder sbDigits = new StringBuilder();
                foreach (char c in strTrimmed)
                {
                    if (char.IsDigit(c))
                    {
                        sbDigits.Append(c);
                    }
                }
                string strDigits = sbDigits.ToString();
                if (strTrimmed.StartsWith("+"))
                {
                    return "+" + strDigits;
                }
                if (strDigits.StartsWith("00"))
                {
                    return "+" + strDigits.Substring(2);
                }
                if (strDigits.StartsWith("0"))
                {
                    strDigits = strDigits.Substring(1);
                }
                return "+" + m_strSelectedDialingCode + strDigits;
            }
        }
    }
}
