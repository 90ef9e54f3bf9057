/*
 * Runs the database plug-in through commands and direct calls for jobs beyond opening. These are
 * sending logged data and events to another plug-in, renaming a logging function after its type,
 * copying a site from a handheld device, moving the database with its location kept under a
 * test-only registry key, and the timed walk over the node tree. A RecordingPlugIn registered
 * under a name keeps the commands sent to it and may answer them through a delegate. Series prints
 * a sent function as its name, its units and each block's start time and readings, so the whole
 * sequence sent compares as strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Microsoft.Win32;
using OpenNETCF.Desktop.Communication;
using Xunit;

namespace DalleRex.Tests
{
    public class PlugInJobTests
    {
        private static string Series(PlugCmd a_objCmd)
        {
            // The command's first input argument is the LoggingFunction being sent; each block
            // prints as HH:mm=readings, such as "00:05=0.5".
            LoggingFunction objFunction = (LoggingFunction)((ArrayList)a_objCmd.ArgIn)[0];
            List<string> lstReadings = new List<string>();
            foreach (LoggedDataBlock objBlock in objFunction.LoggedDataBlocks)
            {
                lstReadings.Add(objBlock.DataStart.ToString("HH:mm") + "=" + string.Join(",", objBlock.DataReadings));
            }
            return objFunction.Name + " " + objFunction.DataUnits.ToString(true, true) + " " + string.Join(" ", lstReadings);
        }

        [Fact]
        public void Logged_data_and_events_are_handed_to_the_named_plug_in()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                RecordingPlugIn objCharts = new RecordingPlugIn("Charts");
                objTest.Host.Register(objCharts);
                DataBase objDataBase = objTest.Open();
                // A Pump event block is saved as well; since the walk below filters on RainGauge,
                // no series for it appears.
                objTest.Exec("saveeventdata", EventDataTests.Events("Site 1", EventDataTests.Block(EventDataBlockTypes.Pump, "1", 30)));

                // The walk from the root sends each series to the plug-in named Charts, with
                // events filtered to rain gauges.
                ArrayList alReplies = DataBase.RecurseLoggedData(objTest.Host, objDataBase.RootPWObject, "Charts", EventDataBlockTypes.RainGauge);

                Assert.NotNull(alReplies);
                List<string> lstSeries = objCharts.ReceivedOf("sentloggeddata").ConvertAll(Series);
                // There are four series in order: the Flow1 log, then for rain gauge channel 1 one
                // reading per event, the 15-minute sums, and the running total of those sums in
                // millimetres (1, 1+0, 1+0+0, 1+0+0+0.5).
                Assert.Equal(new[]
                {
                    "Flow1 LitresPerSec 00:00=1.5,2.5,3.5",
                    "Rain Gauge 1 LitresPerSec 00:05=0.5 00:10=0.5 00:50=0.5",
                    "Rain Gauge 1 LitresPerSec 00:00=1,0,0,0.5",
                    "Rain Gauge 1 Total MilliMetres 00:00=1,1,1,1.5"
                }, lstSeries.ToArray());
                // The second series, the one with a reading per event, is flagged as a rain gauge.
                Assert.True(((LoggingFunction)((ArrayList)objCharts.ReceivedOf("sentloggeddata")[1].ArgIn)[0]).IsRainGauge);

                // A rain gauge node whose block has left the file sends nothing.
                objTest.Write(Path.Combine("Site 1", "Site 1.event.xml"), EventDataTests.Events("Site 1", EventDataTests.Block(EventDataBlockTypes.NONE, "", 600)).GetXMLData());
                // Cleared so that only this walk's commands are counted; with the rain block gone
                // from the file, just one series is sent.
                objCharts.Received.Clear();
                DataBase.RecurseLoggedData(objTest.Host, objDataBase.RootPWObject, "Charts", EventDataBlockTypes.RainGauge);
                Assert.Single(objCharts.ReceivedOf("sentloggeddata"));
            }
        }

        [Fact]
        public void A_function_takes_the_name_of_its_type()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                // Volume2 gives Site 1 V a log kept in Site 1's folder; after the rename Site 1
                // still has a single referenced child.
                LoggingFunctionTests.Function("Site 1 V", "Volume2", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().Save(objTest.PathOf(Path.Combine("Site 1", "Volume2.log.xml")));
                DataBase objDataBase = objTest.Open();
                LoggingFunction objFunction = LoggingFunctionTests.Function("Site 1", "Logger12", LoggingFunctionTests.Block(0, 4));
                // The function is saved under the name Logger12 and is only retyped to Pressure in
                // memory before formatting.
                objTest.Exec("saveloggeddata", objFunction);
                objFunction.Type = (LoggingFunctionType)LoggingFunctionEnum.Pressure;
                objFunction.DataUnits = new DataUnitsType(DataUnitsEnum.KiloPascals);

                // Formatting renames the file and node after the new type and keeps the number, so
                // Logger12 becomes Pressure12; Type and Units are written as attributes of the
                // LoggingFunction element under Site.
                Assert.NotNull(objTest.Exec("formatloggingfunctiontype", objFunction));

                Assert.False(File.Exists(objTest.PathOf(Path.Combine("Site 1", "Logger12.log.xml"))));
                XmlDocument objDocument = new XmlDocument();
                objDocument.Load(objTest.PathOf(Path.Combine("Site 1", "Pressure12.log.xml")));
                XmlElement objElement = objDocument.DocumentElement["Site"]["LoggingFunction"];
                Assert.Equal(new[] { "Pressure12", "Pressure", "KiloPascals" }, new[] { objElement.GetAttribute("Name"), objElement.GetAttribute("Type"), objElement.GetAttribute("Units") });
                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                Assert.NotNull(objDataBase.FindObject("Pressure12", ObjectType.LoggingFunction, objSite1, false));
                Assert.Null(objDataBase.FindObject("Logger12", ObjectType.LoggingFunction, objSite1, false));
                Assert.Single(objSite1.ReferencedChildren);
                // A fresh open of the folder yields the same tree as the one updated in place.
                Assert.Equal(OpenDatabaseTests.Tree(objDataBase.RootPWObject), OpenDatabaseTests.Tree(objTest.Open().RootPWObject));
            }
        }

        [Fact]
        public void A_virtual_site_s_function_is_formatted_in_its_real_site_s_folder()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                LoggingFunctionTests.Function("Site 1 V", "Volume2", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().Save(objTest.PathOf(Path.Combine("Site 1", "Volume2.log.xml")));
                DataBase objDataBase = objTest.Open();
                PWObject objVirtual = objDataBase.FindObject("Site 1 V", ObjectType.Site, null, false);
                // Volume2 is read through the virtual site's node.
                LoggingFunction objFunction = objDataBase.GetLoggedData(objDataBase.FindObject("Volume2", ObjectType.LoggingFunction, objVirtual, false));
                objFunction.Type = (LoggingFunctionType)LoggingFunctionEnum.Pressure;
                objFunction.DataUnits = new DataUnitsType(DataUnitsEnum.KiloPascals);

                // The renamed file Pressure2 is written in Site 1's folder, where the old file
                // lived, while the node stays under the virtual site.
                Assert.NotNull(objTest.Exec("formatloggingfunctiontype", objFunction));

                Assert.False(File.Exists(objTest.PathOf(Path.Combine("Site 1", "Volume2.log.xml"))));
                Assert.Equal("Site Site 1 V(LoggingFunction Pressure2)", OpenDatabaseTests.Tree(objVirtual));
                // Reading the renamed node returns the new type and units together with the old
                // reading.
                LoggingFunction objFormatted = (LoggingFunction)objTest.Exec("getloggeddata", objVirtual.Children[0]).ArgOut;
                Assert.Equal("Site 1 V Pressure KiloPascals 1.5", string.Join(" ", objFormatted.SiteName, objFormatted.Type.ToString(true), objFormatted.DataUnits.ToString(true, true), objFormatted.LoggedDataBlocks[0].DataReadings[0]));
                Assert.Equal(OpenDatabaseTests.Tree(objDataBase.RootPWObject), OpenDatabaseTests.Tree(objTest.Open().RootPWObject));
            }
        }

        [Fact]
        public void A_handheld_site_is_copied_into_the_database()
        {
            using (TestDatabase objTest = new TestDatabase())
            using (TestDatabase objDevice = new TestDatabase())
            {
                // The device's files sit under Storage, which matches the "\Storage" root the
                // mobile plug-in reports.
                string strSite = Path.Combine("Storage", "Site 9");
                objDevice.Write(Path.Combine(strSite, "Site 9.setup.xml"), SetupJobTests.Config("Site 9", "Family A", "", "9").GetXMLData());
                // The reading is written with a decimal comma, and the copied log must still read
                // back as 1.5.
                objDevice.Write(Path.Combine(strSite, "Flow1.log.xml"), LoggingFunctionTests.Function("Site 9", "Flow1", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().OuterXml.Replace(">1.5<", ">1,5<"));
                objDevice.Write(Path.Combine(strSite, "photo.jpg"), "jpeg");
                RecordingPlugIn objMobile = new RecordingPlugIn("Mobile Device");
                // Answers getrapiobject with a RAPI over the device folder, and any other command
                // with the storage root.
                objMobile.Answer = delegate(PlugCmd c)
                {
                    c.ArgOut = (c.Cmd == "getrapiobject") ? new ArrayList { new RAPI(objDevice.Folder) } : new ArrayList { "\\Storage" };
                    return true;
                };
                objTest.Host.Register(objMobile);
                DataBase objDataBase = objTest.Open();
                // These are nodes for the device site and its setup, log and media files; each
                // child is attached by passing the site as its parent.
                PDAPWObject objSite = new PDAPWObject(ObjectType.Site, "Site 9", null);
                new PDAPWObject(ObjectType.SetupFile, "Site 9.setup.xml", objSite);
                new PDAPWObject(ObjectType.Log, "Flow1.log.xml", objSite);
                new PDAPWObject(ObjectType.MediaFile, "photo.jpg", objSite);

                bool blnAppended = false;
                // On the first copy there is nothing to append to, so blnAppended stays false and
                // each file lands in a new Site 9 folder.
                Assert.True(objDataBase.CopyCEData(objSite, ref blnAppended));

                Assert.False(blnAppended);
                Assert.Equal("jpeg", File.ReadAllText(objTest.PathOf(Path.Combine("Site 9", "photo.jpg"))));
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site 9", "Site 9.setup.xml"))));
                LoggingFunction objCopied = objDataBase.GetLoggedData(objTest.PathOf(Path.Combine("Site 9", "Flow1.log.xml")));
                Assert.Equal(1.5, objCopied.LoggedDataBlocks[0].DataReadings[0]);

                // Copied again, the site's logs are appended on Yes, and a temp folder left with a
                // file in it goes.
                string strTemp = Path.Combine(Path.GetTempPath(), "Site 9");
                Directory.CreateDirectory(strTemp);
                File.WriteAllText(Path.Combine(strTemp, "left.txt"), "");
                // A Windows Forms timer ticks through the message loop that the question dialog
                // runs, and it clicks the accept button of each open form, stopping once one is
                // found.
                System.Windows.Forms.Timer objYes = new System.Windows.Forms.Timer();
                objYes.Tick += delegate
                {
                    foreach (System.Windows.Forms.Form objQuestion in new ArrayList(System.Windows.Forms.Application.OpenForms))
                    {
                        objYes.Stop();
                        objQuestion.AcceptButton.PerformClick();
                    }
                };
                objYes.Start();
                // This second copy finds Site 9 already held and asks whether to append; on Yes it
                // appends and removes the temp folder along with its file.
                objDataBase.CopyCEData(objSite, ref blnAppended);
                Assert.True(blnAppended);
                Assert.False(Directory.Exists(strTemp));

                // A log node that the device doesn't have makes the copy return false.
                Assert.False(objDataBase.CopyCEData(new PDAPWObject(ObjectType.Log, "Flow9.log.xml", objSite), ref blnAppended));
            }
        }

        /// <summary>
        /// A database whose location is kept under a registry key of the test's own.
        /// </summary>
        private class RegistryTestDataBase : DataBase
        {
            /// <summary>
            /// This registry key is used only by these tests, so the database location stored
            /// elsewhere is left alone.
            /// </summary>
            public const string TEST_REGDIR = "SOFTWARE\\Valmebex\\DalleRexTests\\DataBase";

            protected override string RegDir
            {
                get { return TEST_REGDIR; }
            }
        }

        [Fact]
        public void The_database_moves_and_its_location_is_kept_in_the_registry()
        {
            using (TestDatabase objTest = new TestDatabase())
            using (TestDatabase objNewFolder = new TestDatabase())
            {
                // Makes sure SOFTWARE exists, then clears any test key left behind so the location
                // starts unset.
                Registry.CurrentUser.CreateSubKey("SOFTWARE").Close();
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Valmebex\\DalleRexTests", false);
                SampleDatabase.Write(objNewFolder);
                RecordingPlugIn objBackup = new RecordingPlugIn("AutomaticBackup");
                objTest.Host.Register(objBackup);
                DataBase objDataBase = objTest.Open();
                try
                {
                    // With nothing stored under the test key, the location reads as the built-in
                    // default path.
                    Assert.NotNull(objTest.Exec("setregistrypath", new ArrayList { RegistryTestDataBase.TEST_REGDIR }));
                    Assert.Equal(@"C:\DalleRex\DataBase", objDataBase.DataBaseLocation);
                    // Moving reloads the tree from the new folder and sends updatedatabaselocation
                    // with true to the AutomaticBackup plug-in. It also stores the path, so a new
                    // instance reads it back.
                    objDataBase.SetNewDatabaseLocation(objNewFolder.Folder);

                    Assert.Equal(objNewFolder.Folder, objDataBase.DataBaseLocation);
                    Assert.NotNull(objDataBase.FindObject("Site 1", ObjectType.Site, null, false));
                    Assert.Equal(true, objBackup.ReceivedOf("updatedatabaselocation")[0].ArgIn);
                    Assert.Equal(objNewFolder.Folder, new RegistryTestDataBase().DataBaseLocation);
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Valmebex\\DalleRexTests", false);
                }
            }
        }

        [Fact]
        public void The_regular_node_check_walks_the_tree_until_stopped()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                objTest.Open();
                List<string> lstVisited = new List<string>();
                // Auto-reset, so each WaitOne waits for a new finish of the walk.
                AutoResetEvent objFinished = new AutoResetEvent(false);
                // Records the data argument with each node's name; the list is locked because the
                // timed walk and the test both use it.
                PWObject.RecurseObjectsHandler objHandler = delegate(PWObject o, object data)
                {
                    lock (lstVisited) { lstVisited.Add(data + " " + o.Name); }
                    return null;
                };
                EventHandler objOnFinished = delegate { objFinished.Set(); };

                // The arguments are the period in milliseconds, the node handler, the finish
                // handler and the data passed to the handler; two finishes within five seconds
                // each show that the walk repeats.
                objTest.Exec("setregularnodechecktimer", new ArrayList { 50, objHandler, objOnFinished, "check" });
                Assert.True(objFinished.WaitOne(5000));
                Assert.True(objFinished.WaitOne(5000));
                // A period of -1 stops the timer; the sleep comes before the reset, so a finish
                // from a walk already under way cannot trip the 300 ms wait below.
                objTest.Exec("setregularnodechecktimer", new ArrayList { -1, objHandler, objOnFinished });
                Thread.Sleep(100);
                objFinished.Reset();

                Assert.False(objFinished.WaitOne(300));
                lock (lstVisited)
                {
                    Assert.Contains("check Site 3", lstVisited);
                    // The walk starts at the root node and reaches Site 3.
                    Assert.Equal("check Database", lstVisited[0]);
                }
            }
        }
    }
}
