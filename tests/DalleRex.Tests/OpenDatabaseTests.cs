/*
 * Checks opening a database folder and the controls that edit its settings. The sample folder is
 * loaded through the plug-in host, and the resulting object tree is compared as one string built
 * by Tree, along with site details, virtual-site links, build events and the site ID mask. Further
 * tests cover paths and site names containing dots, files that must load without stalling, a
 * missing or broken structure file, and the property page and backup panel. The controls on those
 * are found by name and driven as a user would drive them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
    public class OpenDatabaseTests
    {
        /// <summary>
        /// Prints a node as its type and name, then its children in parentheses separated by
        /// commas, recursing down; a leaf has no parentheses, as in "Site Site 1 V".
        /// </summary>
        internal static string Tree(PWObject a_objPWObject)
        {
            List<string> lstChildren = new List<string>();
            foreach (PWObject objChild in a_objPWObject.Children)
            {
                lstChildren.Add(Tree(objChild));
            }
            return a_objPWObject.DataObjectType + " " + a_objPWObject.Name + (lstChildren.Count == 0 ? "" : "(" + string.Join(", ", lstChildren) + ")");
        }

        [Fact]
        public void Host_opens_a_database_folder()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                // The listener is registered before the database so it records the command sent
                // when the database finishes initialising.
                RecordingPlugIn objListener = new RecordingPlugIn("Listener");
                objTest.Host.Register(objListener);
                List<string> lstBuild = new List<string>();
                DataBase objDataBase = new DataBase(objTest.Folder);
                // Build events are recorded in order; FirstTime is expected true at start and
                // false at finish.
                objDataBase.OnBuildDatabaseStartEventHandler += (s, e) => lstBuild.Add("start " + e.FirstTime);
                objDataBase.OnBuildDatabaseFinishEventHandler += (s, e) => lstBuild.Add("finish " + e.FirstTime);
                objTest.Host.Register(objDataBase);
                objDataBase.PopulateData(true);

                Assert.Equal("Database Database(Group North(Sub_Group Zone 1(Site Site 1(SetupFile Setup, LoggingFunction Flow1, EventData Rain Gauge Events 1, EventData Events), Site Site 1 V), Site Site 2), Site Site 3)",
                    Tree(objDataBase.RootPWObject));
                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                Assert.Equal(new[] { "Family A", "021 555 0101", "123", "S-001" }, new[] { objSite1.LoggerFamily, objSite1.PhoneNumber, objSite1.SerialNumber, objSite1.SiteID });
                PWObject objVirtual = objDataBase.FindObject("Site 1 V", ObjectType.Site, null, false);
                // The virtual site refers back to the real site it comes from.
                Assert.Same(objSite1, objVirtual.ReferencedParent);
                PWObject objRain = objDataBase.FindObject("Rain Gauge Events 1", ObjectType.EventData, objSite1, false);
                Assert.Equal(EventDataBlockTypes.RainGauge, objRain.CustomValues["EventDataType"]);
                Assert.Equal("1", objRain.CustomValues["Channel"]);
                Assert.True(objDataBase.FindObject("Site 2", ObjectType.Site, null, false).IsDerivedSite);
                // The first view matches only Site 1 and Site 3 out of the four sites.
                Assert.Equal(new[] { "Site 1", "Site 3" }, objDataBase.Views[0].MatchingSites.ConvertAll(s => s.Name).ToArray());
                Assert.Equal("LL-000", objDataBase.SiteIDMask);
                Assert.True(objDataBase.IsSiteIDMaskEnabled);
                Assert.Equal(new[] { "start True", "finish False" }, lstBuild.ToArray());
                Assert.Single(objListener.ReceivedOf("initialisedatabasefinished"));
            }
        }

        [Fact]
        public void A_dot_in_the_folder_path_or_a_site_s_name_keeps_the_virtual_site_s_logs_under_it()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                // Volume1 belongs to the virtual site Site 1 V but is saved in Site 1's folder.
                LoggingFunctionTests.Function("Site 1 V", "Volume1", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().Save(objTest.PathOf(Path.Combine("Site 1", "Volume1.log.xml")));
                // Site 3 is renamed St.Ann so a site name holds a dot, and its setup file declares
                // a virtual site St.Ann V with a log of its own.
                objTest.Write(SampleDatabase.FileStructureName(), SampleDatabase.FILESTRUCTURE.Replace("Site 3", "St.Ann"));
                LoggerConfig objConfig = SetupJobTests.Config("St.Ann", "Family A", "", "");
                objConfig.HasVirtualSite = true;
                objConfig.VirtualSiteName = "St.Ann V";
                objTest.Write(Path.Combine("St.Ann", "St.Ann.setup.xml"), objConfig.GetXMLData());
                LoggingFunctionTests.Function("St.Ann V", "Zeta1", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().Save(objTest.PathOf(Path.Combine("St.Ann", "Zeta1.log.xml")));
                // These three moves put the whole database under a subfolder whose name contains a
                // dot, so the folder path has one too.
                Directory.Move(objTest.Folder, objTest.Folder + "_");
                Directory.CreateDirectory(objTest.Folder);
                Directory.Move(objTest.Folder + "_", objTest.PathOf("j.smith"));
                DataBase objDataBase = new DataBase(objTest.PathOf("j.smith"));
                objTest.Host.Register(objDataBase);
                objDataBase.PopulateData(true);

                // Despite the dots, each virtual site holds just its own log.
                Assert.Equal("Site Site 1 V(LoggingFunction Volume1)", Tree(objDataBase.FindObject("Site 1 V", ObjectType.Site, null, false)));
                Assert.Equal("Site St.Ann V(LoggingFunction Zeta1)", Tree(objDataBase.FindObject("St.Ann V", ObjectType.Site, null, false)));
            }
        }

        [Fact]
        public async Task A_log_without_a_site_element_and_a_second_event_file_load_without_hanging()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                // This log's root element is empty, so it has no Site element, and a second event
                // file sits beside the site's usual one; both must load.
                objTest.Write(Path.Combine("Site 1", "Empty.log.xml"), "<PWLDML />");
                objTest.Write(Path.Combine("Site 1", "Old.event.xml"), EventDataTests.Events("Site 1", EventDataTests.Block(EventDataBlockTypes.NONE, "", 700)).GetXMLData());

                // Opening runs on a worker so that a hang shows up as the 30-second delay
                // finishing first, rather than a stuck test run.
                Task objOpen = Task.Run(() => objTest.Open());
                Assert.Same(objOpen, await Task.WhenAny(objOpen, Task.Delay(30000)));
                PWObject objSite1 = objTest.DataBase.FindObject("Site 1", ObjectType.Site, null, false);
                // The empty log still appears, named after its file.
                Assert.NotNull(objTest.DataBase.FindObject("Empty", ObjectType.LoggingFunction, objSite1, false));
                Assert.NotNull(objTest.DataBase.FindObject("Events1", ObjectType.EventData, objSite1, false));
            }
        }

        [Fact]
        public void A_missing_structure_file_is_written_and_a_corrupt_one_backed_up()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                // Opening an empty folder writes a structure file.
                objTest.Open();
                Assert.True(File.Exists(objTest.PathOf("FileStructure.xml")));

                // Cutting the text off before Site 2 leaves elements unclosed.
                string strTruncated = SampleDatabase.FILESTRUCTURE.Substring(0, SampleDatabase.FILESTRUCTURE.IndexOf("<Site id=\"Site 2\""));
                objTest.Write("FileStructure.xml", strTruncated);
                // Opening moves the unreadable file to a .backup copy with the same text, so no
                // structure file is left.
                objTest.Open();
                Assert.Equal(strTruncated, File.ReadAllText(objTest.PathOf("FileStructure.xml.backup")));
                Assert.False(File.Exists(objTest.PathOf("FileStructure.xml")));

                // An unquoted attribute value makes malformed XML as well, and it is handled the
                // same way.
                string strUnquoted = SampleDatabase.FILESTRUCTURE.Replace("<Site id=\"Site 3\"", "<Site id=Site3");
                objTest.Write("FileStructure.xml", strUnquoted);
                objTest.Open();
                Assert.Equal(strUnquoted, File.ReadAllText(objTest.PathOf("FileStructure.xml.backup")));
                Assert.False(File.Exists(objTest.PathOf("FileStructure.xml")));
            }
        }

        [Fact]
        public void Property_page_tests_the_mask_and_saves_it_to_the_folder()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                DataBase objDataBase = objTest.Open();
                List<string> lstMasks = new List<string>();
                objDataBase.OnSiteIDMaskChanged += (s, e) => lstMasks.Add(e.OldMask + ">" + e.NewMask);
                // The first property page of the database plug-in holds its settings control.
                PWTabPage objPage = ((IPlugBI)objDataBase).PropertyPages[0];
                DatabasePropertiesControl objControl = (DatabasePropertiesControl)objPage.PropertyPageControl;
                Assert.Equal(objTest.Folder, objControl.DatabaseLocation);
                Assert.False(objControl.Controls.Find("grpDefaultUnits", true)[0].Visible);

                objControl.SiteIDMask = "LL-000";
                objControl.IsSiteIDMaskEnabled = true;
                Control objTestBox = objControl.Controls.Find("maskedTextBox_TestMask", true)[0];
                Control objResult = objControl.Controls.Find("panel_MaskTestResult", true)[0];
                // With mask LL-000 enabled, a test entry that is too short shows red and one that
                // fits shows green.
                objTestBox.Text = "AB-1";
                Assert.Equal(Color.Red, objResult.BackColor);
                objTestBox.Text = "AB-123";
                Assert.Equal(Color.Green, objResult.BackColor);
                DataUnitsEnum eFlowUnits = objControl.FlowUnits;
                // A pressure unit is not taken as the flow units; the previous flow units stay.
                objControl.FlowUnits = DataUnitsEnum.KiloPascals;
                Assert.Equal(eFlowUnits, objControl.FlowUnits);

                ((IPlugBI)objDataBase).ApplyProperties(null, new PlugInPropertiesEventArgs(objPage));
                // Applying the page raises the mask-changed event once, from an empty old mask to
                // LL-000, and writes the mask and its enabled flag into the folder's settings
                // file.
                Assert.Equal(new[] { ">LL-000" }, lstMasks.ToArray());
                Valmebex.Utilities.ConfigFile objSettings = new Valmebex.Utilities.ConfigFile(objTest.Folder);
                Assert.Equal("LL-000", objSettings.GetString("SiteID", "Mask", ""));
                Assert.True(objSettings.GetBoolean("SiteID", "MaskEnabled", false));
            }
        }

        [Fact]
        public void Backup_panel_edits_the_backup()
        {
            Backup objBackup = new Backup();
            objBackup.BackUpDirectory = "/backups";
            // The panel edits the Backup object it is given, so ticking the box and picking a time
            // show up on objBackup; the picker is enabled only while backup is.
            AutoBackUpControl objPanel = new AutoBackUpControl(objBackup, "/database");
            CheckBox chkEnabled = (CheckBox)objPanel.Controls.Find("m_chkEnabled", true)[0];
            DateTimePicker objPicker = (DateTimePicker)objPanel.Controls.Find("m_objDateTimePicker", true)[0];
            Assert.Equal("/backups", objPanel.Controls.Find("m_txtDirectory", true)[0].Text);
            Assert.False(objPicker.Enabled);

            chkEnabled.Checked = true;
            objPicker.Value = new DateTime(2024, 1, 1, 23, 30, 0);

            Assert.True(objBackup.Enabled);
            Assert.True(objPicker.Enabled);
            Assert.Equal(new DateTime(2024, 1, 1, 23, 30, 0), objBackup.TimeOfCopy);
            // The picker shows hours and minutes only.
            Assert.Equal("HH:mm", objPicker.CustomFormat);
        }
    }
}
