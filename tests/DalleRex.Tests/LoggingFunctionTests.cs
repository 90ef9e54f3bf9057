/*
 * Checks logging functions, whose fixed-interval readings are split into dated blocks. It covers
 * their XML round trip, the merging of new blocks into a saved function, a derived running total,
 * and the parsing of type, readings and unit names. It also checks the default units kept in the
 * current user's registry. Function builds a 15-minute Flow function from blocks given as minute
 * offsets with readings. Readings prints each block as offset:readings, so a whole function
 * compares as one string. The registry test saves the value it finds, restores it in a finally
 * block, and reads the changed default in a second application domain, which shares no static
 * fields with the first.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using Microsoft.Win32;
using Xunit;

namespace DalleRex.Tests
{
    public class LoggingFunctionTests
    {
        private static readonly DateTime m_dtStart = new DateTime(2024, 1, 1);

        /// <summary>
        /// A 15-minute flow function whose blocks start at the given minutes after m_dtStart.
        /// </summary>
        internal static LoggingFunction Function(string a_strSite, string a_strName, params KeyValuePair<int, double[]>[] a_aobjBlocks)
        {
            LoggingFunction objFunction = new LoggingFunction();
            objFunction.SiteName = a_strSite;
            objFunction.Name = a_strName;
            // Casting the enum is how a LoggingFunctionType is made here; the round trip expects
            // it to print as "Flow".
            objFunction.Type = (LoggingFunctionType)LoggingFunctionEnum.Flow;
            objFunction.DataInterval = TimeSpan.FromMinutes(15);
            foreach (KeyValuePair<int, double[]> objBlock in a_aobjBlocks)
            {
                LoggedDataBlock objData = new LoggedDataBlock(objFunction);
                objData.DataStart = m_dtStart.AddMinutes(objBlock.Key);
                objData.DataReadings.AddRange(objBlock.Value);
                // Each block gets one fill flag per reading, all false; a test that needs a filled
                // reading sets its flag after building.
                objData.m_bFilled = new bool[objBlock.Value.Length];
                objFunction.AddDataBlock(objData);
            }
            return objFunction;
        }

        /// <summary>
        /// Pairs a start offset in minutes with that block's readings, ready to pass to Function.
        /// </summary>
        internal static KeyValuePair<int, double[]> Block(int a_iMinutes, params double[] a_adblReadings)
        {
            return new KeyValuePair<int, double[]>(a_iMinutes, a_adblReadings);
        }

        private static string Readings(LoggingFunction a_objFunction)
        {
            List<string> lstBlocks = new List<string>();
            foreach (LoggedDataBlock objBlock in a_objFunction.LoggedDataBlocks)
            {
                // Offset and readings are split by a colon and blocks by spaces; a block at 60
                // holding 5, 9 and 7 prints as "60:5,9,7".
                lstBlocks.Add((objBlock.DataStart - m_dtStart).TotalMinutes + ":" + string.Join(",", objBlock.DataReadings));
            }
            return string.Join(" ", lstBlocks);
        }

        [Fact]
        public void Function_written_as_xml_reads_back_whole()
        {
            // The NO_VALUE in the first block's second slot prints as -99999 and makes that block
            // report gaps after reading back; the second block has none.
            LoggingFunction objFunction = Function("Site 1", "Flow1", Block(0, 1.5, LoggingFunction.NO_VALUE), Block(60, 2.25));
            objFunction.LoggedDataBlocks[0].m_bFilled[1] = true;
            objFunction.ReadingsType = ReadingsType.Parse("Maximum");
            objFunction.DataUnits = new DataUnitsType(DataUnitsEnum.KiloLitres);

            LoggingFunction objRead = new LoggingFunction();
            objRead.LoadXMLData(objFunction.GetXMLData());

            Assert.Equal(new[] { "Site 1", "Flow1", "Flow", "Maximum", "KiloLitres" },
                new[] { objRead.SiteName, objRead.Name, objRead.Type.ToString(true), objRead.ReadingsType.ToString(), objRead.DataUnits.ToString(true, true) });
            Assert.Equal(TimeSpan.FromMinutes(15), objRead.DataInterval);
            Assert.Equal("0:1.5,-99999 60:2.25", Readings(objRead));
            Assert.Equal(new[] { false, true }, objRead.LoggedDataBlocks[0].m_bFilled);
            Assert.True(objRead.LoggedDataBlocks[0].m_bHasGaps);
            Assert.False(objRead.LoggedDataBlocks[1].m_bHasGaps);
            // DataFinish is the time of the last reading; the block at 60 holds one reading, so it
            // is 60 minutes after start.
            Assert.Equal(m_dtStart.AddMinutes(60), objRead.DataFinish);
        }

        [Fact]
        public void Merge_replaces_readings_at_held_times_and_keeps_blocks_in_order()
        {
            LoggingFunction objSaved = Function("Site 1", "Flow1", Block(60, 5, 6));
            // The incoming block at 75 falls inside the saved block at 60, whose readings cover 60
            // and 75. Its 9 replaces the 6 at 75, and its 7 at 90 extends that block. The incoming
            // block at 0 stays separate and is placed first.
            objSaved.AddLoggedDataBlock(Function("Site 1", "Flow1", Block(0, 1, 2), Block(75, 9, 7)));

            Assert.Equal("0:1,2 60:5,9,7", Readings(objSaved));
            Assert.Equal(m_dtStart, objSaved.DataStart);
            // The last reading is 60 + 2 × 15 = 90 minutes after start.
            Assert.Equal(m_dtStart.AddMinutes(90), objSaved.DataFinish);
        }

        [Fact]
        public void Cumulative_total_runs_over_the_intervals_and_skips_gaps()
        {
            // Five 15-minute readings: 1, a gap, 2, 0 and 3.
            LoggingFunction objRain = Function("Site 1", "Rain 1", Block(0, 1, LoggingFunction.NO_VALUE, 2, 0, 3));

            // Over 30-minute intervals the gap adds nothing and each interval adds to the running
            // total: minutes 0–30 give 1, minutes 30–60 add 2 for 3, and minutes 60–90 add 3 for
            // 6.
            LoggingFunction objTotal = objRain.CreateDerivedCumulativeTotalLoggingFunction(TimeSpan.FromMinutes(30), DataUnitsEnum.MilliMetres);

            Assert.True(objTotal.IsDerived);
            Assert.Equal("MilliMetres", objTotal.DataUnits.ToString(true, true));
            Assert.Equal("0:1,3,6", Readings(objTotal));
        }

        [Fact]
        public void Types_and_units_parse_what_they_write()
        {
            // Every type must survive printing with ToString(true) and parsing back, and must have
            // a non-empty plain ToString; the units loop below checks the same for units and their
            // descriptions.
            foreach (LoggingFunctionEnum eType in Enum.GetValues(typeof(LoggingFunctionEnum)))
            {
                LoggingFunctionType objType = (LoggingFunctionType)eType;
                Assert.Equal(eType.ToString(), LoggingFunctionType.Parse(objType.ToString(true)).ToString(true));
                Assert.False(string.IsNullOrEmpty(objType.ToString()));
            }
            foreach (DataUnitsEnum eUnits in Enum.GetValues(typeof(DataUnitsEnum)))
            {
                DataUnitsType objUnits = new DataUnitsType(eUnits);
                Assert.Equal(eUnits, DataUnitsType.Parse(objUnits.ToString(true, true)).DataUnitsEnum);
                Assert.False(string.IsNullOrEmpty(objUnits.ShortDescription));
                Assert.False(string.IsNullOrEmpty(objUnits.Description));
            }
            Assert.Equal("Average", ReadingsType.Parse("Average").ToString());
        }

        [Fact]
        public void Convertable_units_are_those_of_the_base_units_kind()
        {
            // Pressure units from a base of Pressure_pf_S list exactly KiloPascals and
            // Pressure_pf_S, in that order.
            List<DataUnitsType> lstUnits = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Pressure_pf_S);
            Assert.Equal(new[] { DataUnitsEnum.KiloPascals, DataUnitsEnum.Pressure_pf_S }, lstUnits.ConvertAll(u => u.DataUnitsEnum).ToArray());
        }

        /// <summary>
        /// Reads the default units in another application domain, as a new process would.
        /// </summary>
        public class DefaultUnitsReader : MarshalByRefObject
        {
            /// <summary>
            /// Called through a proxy from the test's domain, so the lookup runs in the other
            /// domain.
            /// </summary>
            public DataUnitsEnum Read()
            {
                return DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.KiloPascals);
            }
        }

        /// <summary>
        /// Writes the Pressure value under the units key, or deletes it on null; passing false to
        /// DeleteValue stops it throwing when the value is absent, so restoring a value that was
        /// missing works.
        /// </summary>
        private static void SetPressureValue(object a_objValue)
        {
            using (RegistryKey objKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Valmebex\\DalleRex\\Units"))
            {
                if (a_objValue == null)
                {
                    objKey.DeleteValue("Pressure", false);
                }
                else
                {
                    objKey.SetValue("Pressure", a_objValue);
                }
            }
        }

        [Fact]
        public void Default_units_are_kept_in_the_registry()
        {
            // The value held before the test, possibly null, is kept so the finally block can put
            // it back.
            object objFound;
            using (RegistryKey objKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Valmebex\\DalleRex\\Units"))
            {
                objFound = objKey.GetValue("Pressure");
            }
            try
            {
                SetPressureValue(null);
                // With the value removed, GetDefaultUnits returns the default it was given.
                Assert.Equal(DataUnitsEnum.KiloPascals, DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.KiloPascals));

                DataUnitsType.SetDefaultUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Pressure_pf_S);
                // A new domain with the same setup can load this test assembly, but it starts
                // without this domain's static state, so the value it reads must come from the
                // registry.
                AppDomain objDomain = AppDomain.CreateDomain("units", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    DefaultUnitsReader objReader = (DefaultUnitsReader)objDomain.CreateInstanceAndUnwrap(typeof(DefaultUnitsReader).Assembly.FullName, typeof(DefaultUnitsReader).FullName);
                    Assert.Equal(DataUnitsEnum.Pressure_pf_S, objReader.Read());
                }
                finally
                {
                    // Unloaded in finally so a failed assertion does not leave the domain loaded.
                    AppDomain.Unload(objDomain);
                }
            }
            finally
            {
                SetPressureValue(objFound);
            }
        }
    }
}
