/*
 * Exercises writing and reading site setups through DataBase. It covers SetConfigData creating or
 * updating a site from a LoggerConfig, the GetConfigData overloads, virtual-site links and the
 * refusal of a nameless setup. Each test builds its own folder with SampleDatabase. Any
 * RecordingPlugIn that answers family commands is registered before Open. Both the in-memory
 * PWObject and the setup XML on disk are then checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
    /// <summary>
    /// The setup of one logger family, as a family's plug-in answers "getloggerconfig".
    /// </summary>
    public class FamilyConfig : LoggerConfig
    {
    }

    public class SetupJobTests
    {
        /// <summary>
        /// Fills the four identifying fields and derives SiteID from the name, e.g. "Site 5"
        /// becomes "Site 5 ID"; callers overwrite SiteID where they need another value.
        /// </summary>
        internal static LoggerConfig Config(string a_strSite, string a_strFamily, string a_strPhone, string a_strSerial)
        {
            LoggerConfig objConfig = new LoggerConfig();
            objConfig.SiteName = a_strSite;
            objConfig.LoggerFamily = a_strFamily;
            objConfig.PhoneNumber = a_strPhone;
            objConfig.SerialNumber = a_strSerial;
            objConfig.SiteID = a_strSite + " ID";
            return objConfig;
        }

        /// <summary>
        /// Reads the setup file straight from disk, so assertions see what was written rather than
        /// the tree's copy; it expects a Site element holding a LoggerConfig element.
        /// </summary>
        private static XmlElement SetupOf(TestDatabase a_objTest, string a_strSite)
        {
            XmlDocument objDocument = new XmlDocument();
            objDocument.Load(a_objTest.PathOf(Path.Combine(a_strSite, a_strSite + ".setup.xml")));
            return objDocument.DocumentElement["Site"]["LoggerConfig"];
        }

        [Fact]
        public void A_setup_takes_its_site_details_from_another_site_holding_them()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                // Site 2 is given the same phone and serial as the setups sent below, making it
                // the other site that holds those details.
                objTest.Write(Path.Combine("Site 2", "Site 2.setup.xml"), Config("Site 2", "Family B", "021 555 0202", "456").GetXMLData());
                RecordingPlugIn objFamilies = new RecordingPlugIn("Family A plug-in");
                // Answers only checkserial, returning Family A as the family list; every other
                // command falls through to false.
                objFamilies.Answer = c => { if (c.Cmd != "checkserial") return false; c.ArgOut = new[] { "Family A" }; return true; };
                objTest.Host.Register(objFamilies);
                DataBase objDataBase = objTest.Open();
                List<string> lstUpdates = new List<string>();
                objDataBase.OnViewUpdateEventHandler += (s, e) => lstUpdates.Add(e.PWObject.Name);

                // The first call sends the phone in international form and the second in local
                // form; both succeed, and the assertions below show the second one's values are
                // kept.
                Assert.True(objDataBase.SetConfigData(Config("Site 5", "Family A", "+27 21 555 0202", "456")));
                Assert.True(objDataBase.SetConfigData(Config("Site 5", "Family A", "021 555 0202", "456")));

                PWObject objSite5 = objDataBase.FindObject("Site 5", ObjectType.Site, null, false);
                Assert.Equal(new[] { "Family A", "021 555 0202", "456", "Site 5 ID" }, new[] { objSite5.LoggerFamily, objSite5.PhoneNumber, objSite5.SerialNumber, objSite5.SiteID });
                // Two SetConfigData calls for the same site still leave exactly one setup-file
                // node under it.
                Assert.Single(objSite5.Select(o => o.DataObjectType == ObjectType.SetupFile, false));
                Assert.Equal("021 555 0202", SetupOf(objTest, "Site 5").GetAttribute("PhoneNumber"));
                PWObject objSite2 = objDataBase.FindObject("Site 2", ObjectType.Site, null, false);
                // Once Site 5 takes the phone and serial, Site 2 has them cleared both in the tree
                // and in its setup file.
                Assert.Equal("", objSite2.PhoneNumber);
                Assert.Equal("", objSite2.SerialNumber);
                Assert.Equal("", SetupOf(objTest, "Site 2").GetAttribute("PhoneNumber"));
                Assert.Equal("", SetupOf(objTest, "Site 2").GetAttribute("SerialNumber"));
                // Site 5 is Family A, so the Family A view matches it, and the view-update handler
                // was called for it.
                Assert.Contains(objSite5, objDataBase.Views[0].MatchingSites);
                Assert.Contains("Site 5", lstUpdates);
            }
        }

        [Fact]
        public void Setups_are_read_back_through_each_overload()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                RecordingPlugIn objFamily = new RecordingPlugIn("Family A plug-in");
                // Answers getloggerconfig only for Family A, returning an empty FamilyConfig, so
                // the type GetConfigData returns shows whether it asked the family plug-in.
                objFamily.Answer = c => { if (c.Cmd != "getloggerconfig" || (string)c.ArgIn != "Family A") return false; c.ArgOut = new FamilyConfig(); return true; };
                objTest.Host.Register(objFamily);
                DataBase objDataBase = objTest.Open();
                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                PWObject objLog = objDataBase.FindObject("Flow1", ObjectType.LoggingFunction, objSite1, false);

                // Asked from a log node with detection on, the result has the family plug-in's
                // FamilyConfig type while its serial still comes from Site 1's setup file.
                LoggerConfig objDetected = objDataBase.GetConfigData(objLog, true);
                Assert.IsType<FamilyConfig>(objDetected);
                Assert.Equal("123", objDetected.SerialNumber);
                Assert.Equal("Site 1 V", objDataBase.GetConfigData(objSite1, typeof(LoggerConfig)).VirtualSiteName);
                Assert.Equal("S-001", ((LoggerConfig)objDataBase.GetConfigData(objSite1, typeof(LoggerConfig), new object[0])).SiteID);
                LoggerConfig objFilled = new LoggerConfig();
                objDataBase.GetConfigData(objLog, objFilled);
                Assert.Equal("Family A", objFilled.LoggerFamily);
                // A setup path with no file behind it gives null rather than an exception.
                Assert.Null(objDataBase.GetConfigData(objTest.PathOf("missing.setup.xml"), new LoggerConfig()));
                Assert.Equal(objTest.PathOf(Path.Combine("Site 1", "Site 1.setup.xml")), objTest.Exec("getfilepath", objSite1).ArgOut);

                // Changing the node and calling SaveSite rewrites the setup file, as the XML read
                // back shows.
                objSite1.SiteID = "S-002";
                objDataBase.SaveSite(objSite1);
                Assert.Equal("S-002", SetupOf(objTest, "Site 1").GetAttribute("SiteID"));
            }
        }

        [Fact]
        public void Virtual_setups_link_the_virtual_site_both_ways()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                LoggerConfig objConfig = Config("Site 3", "Family A", "", "789");
                objConfig.HasVirtualSite = true;
                objConfig.VirtualSiteName = "Site 3 V";

                // Called with true, this writes a separate "<site>.virtual.setup.xml" file and
                // adds the virtual site to the tree, linked to Site 3 through ReferencedParent and
                // ReferencedChildren.
                Assert.True(objDataBase.SetConfigData(objConfig, true));
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site 3", "Site 3.virtual.setup.xml"))));
                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);
                PWObject objVirtual = objDataBase.FindObject("Site 3 V", ObjectType.Site, null, false);
                Assert.Same(objSite3, objVirtual.ReferencedParent);
                Assert.Contains(objVirtual, objSite3.ReferencedChildren);

                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                // The log names Site 1 W as its site while it sits in Site 1's folder; its node is
                // made directly with PWObject.Create under Site 1.
                LoggingFunctionTests.Function("Site 1 W", "Flow7", LoggingFunctionTests.Block(0, 1)).GetXMLData().Save(objTest.PathOf(Path.Combine("Site 1", "Flow7.log.xml")));
                PWObject objFlow7 = PWObject.Create(ObjectType.LoggingFunction, "Flow7", objSite1);
                File.Delete(objTest.PathOf(Path.Combine("Site 1", "Site 1.event.xml")));
                // Afterwards Site 1 W exists, the log has moved under it, and it carries the
                // VirtualSite and MainSite custom values.
                objDataBase.OriginalCheckForVirtualConfig(objSite1, "Site 1 W");
                PWObject objW = objDataBase.FindObject("Site 1 W", ObjectType.Site, null, false);
                Assert.Same(objW, objFlow7.Parent);
                Assert.Equal(true, objW.CustomValues["VirtualSite"]);
                Assert.Equal("Site 1", objW.CustomValues["MainSite"]);
            }
        }

        [Fact]
        public void A_setup_without_a_site_name_is_refused()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                DataBase objDataBase = objTest.Open();
                // Runs on an empty folder; the empty SiteName is enough for SetConfigData to throw
                // FatalDataBaseException.
                Assert.Throws<FatalDataBaseException>(() => objDataBase.SetConfigData(Config("", "Family A", "", "")));
            }
        }
    }
}
