using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DalleRex.CommonData
{
    /// <summary>
    /// The units logged data can be in.
    /// </summary>
    public enum DataUnitsEnum
    {
        LitresPerSec,
        KiloPascals,
        KiloLitres,
        MilliMetres,
        Flow_Instantaneous_ra_S,
        Pressure_pf_S,
        Volume_vt_S
    }

    /// <summary>
    /// A unit with its display texts and the kind of quantity it measures; units of one kind
    /// convert into each other.
    /// </summary>
    public class DataUnitsType
    {
        private const string UNITS_REGISTRYKEY = "SOFTWARE\\Valmebex\\DalleRex\\Units";
        private enum UnitsKind { Flow, Pressure, Volume, Depth }

        private DataUnitsEnum m_eUnits;

        public DataUnitsType(DataUnitsEnum a_eUnits)
        {
            m_eUnits = a_eUnits;
        }

        #region Properties
        public DataUnitsEnum DataUnitsEnum
        {
            get { return m_eUnits; }
        }

        public string ShortDescription
        {
            get { return Language.GetString("sr" + m_eUnits + "_Short"); }
        }

        public string Description
        {
            get { return Language.GetString("sr" + m_eUnits); }
        }

        private UnitsKind Kind
        {
            get
            {
                switch (m_eUnits)
                {
                    case DataUnitsEnum.LitresPerSec:
                    case DataUnitsEnum.Flow_Instantaneous_ra_S:
                        return UnitsKind.Flow;
                    case DataUnitsEnum.KiloPascals:
                    case DataUnitsEnum.Pressure_pf_S:
                        return UnitsKind.Pressure;
                    case DataUnitsEnum.KiloLitres:
                    case DataUnitsEnum.Volume_vt_S:
                        return UnitsKind.Volume;
                    default:
                        return UnitsKind.Depth;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads what ToString(true, ...) writes.
        /// </summary>
        public static DataUnitsType Parse(string a_strUnits)
        {
            return new DataUnitsType((DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), a_strUnits, true));
        }

        /// <summary>
        /// The name as written to files when a_blnFileFormat is set, else the short or the full
        /// description.
        /// </summary>
        public string ToString(bool a_blnFileFormat, bool a_blnShort)
        {
            if (a_blnFileFormat)
            {
                return m_eUnits.ToString();
            }
            return a_blnShort ? ShortDescription : Description;
        }

        /// <summary>
        /// The units of the same kind as a_eBaseUnits.
        /// </summary>
        public static List<DataUnitsType> GetConvertableUnits(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eBaseUnits)
        {
            UnitsKind eKind = new DataUnitsType(a_eBaseUnits).Kind;
            List<DataUnitsType> lstUnits = new List<DataUnitsType>();
            foreach (DataUnitsEnum eUnits in Enum.GetValues(typeof(DataUnitsEnum)))
            {
                DataUnitsType objUnits = new DataUnitsType(eUnits);
                if (objUnits.Kind == eKind)
                {
                    lstUnits.Add(objUnits);
                }
            }
            return lstUnits;
        }

        /// <summary>
        /// The default units of a function type kept in the current user's registry, else
        /// a_eDefault.
        /// </summary>
        public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eDefault)
        {
            using (RegistryKey objKey = Registry.CurrentUser.OpenSubKey(UNITS_REGISTRYKEY))
            {
                string strUnits = (objKey == null) ? null : objKey.GetValue(a_eFunction.ToString()) as string;
                if (strUnits != null && Enum.IsDefined(typeof(DataUnitsEnum), strUnits))
                {
                    return (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), strUnits);
                }
            }
            return a_eDefault;
        }

        public static void SetDefaultUnits(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eUnits)
        {
            using (RegistryKey objKey = Registry.CurrentUser.CreateSubKey(UNITS_REGISTRYKEY))
            {
                objKey.SetValue(a_eFunction.ToString(), a_eUnits.ToString());
            }
        }
        #endregion
    }
}
