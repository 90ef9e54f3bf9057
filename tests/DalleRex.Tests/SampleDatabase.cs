/*
 * Builds the folder most tests start from: the file-structure XML for the tree, plus per-site
 * files in folders named after each site. Write must run on a fresh TestDatabase before Open,
 * because the database reads these files when it populates. Site 1 receives a log, a setup and an
 * event file. Site 2 receives only a derived-site file, and Site 3 an empty folder.
 */
using System;
using System.IO;
using DalleRex.CommonData;

namespace DalleRex.Tests
{
    /// <summary>
    /// Writes a database folder as the program leaves one: a group with a sub-group, three sites,
    /// a log, a setup with a virtual site, events, a derived site, a view and the mask settings.
    /// </summary>
    internal static class SampleDatabase
    {
        /// <summary>
        /// Site 1 sits in Zone 1 under North, Site 2 directly under North, and Site 3 at the root;
        /// the single view selects sites whose LoggerType equals Family A.
        /// </summary>
        public const string FILESTRUCTURE = @"<?xml version=""1.0""?>
<PWFSML xmlns=""http://www.valmebex.example/dallerex/1.00"" version=""4"">
  <Views>
    <View id=""3f2504e0-4f89-11d3-9a0c-0305e82c3301"" Name=""Family A"" expanded=""True"">
      <Statement Field=""LoggerType"" Operation=""Equals"" Inverse=""False"" Criteria=""Family A"" />
    </View>
  </Views>
  <Tree expanded=""True"">
    <Group id=""North"" expanded=""True"">
      <Sub_Group id=""Zone 1"" expanded=""False"">
        <Site id=""Site 1"" expanded=""True"" loggerfamily=""Family A"" phonenumber=""021 555 0101"" serialnumber=""123"" siteid=""S-001"" />
      </Sub_Group>
      <Site id=""Site 2"" expanded=""False"" loggerfamily=""Family B"" phonenumber=""021 555 0202"" serialnumber=""456"" siteid="""" />
    </Group>
    <Site id=""Site 3"" expanded=""False"" loggerfamily=""Family A"" phonenumber="""" serialnumber="""" siteid="""" />
  </Tree>
</PWFSML>";

        public static void Write(TestDatabase a_objDatabase)
        {
            a_objDatabase.Write(FileStructureName(), FILESTRUCTURE);
            LoggingFunction objFlow = LoggingFunctionTests.Function("Site 1", "Flow1", LoggingFunctionTests.Block(0, 1.5, 2.5, 3.5));
            objFlow.GetXMLData().Save(Prepare(a_objDatabase, "Site 1", "Flow1.log.xml"));
            LoggerConfig objConfig = SetupJobTests.Config("Site 1", "Family A", "021 555 0101", "123");
            objConfig.SiteID = "S-001";
            // The virtual-site name stored here is what the setup tests later read back through
            // GetConfigData.
            objConfig.HasVirtualSite = true;
            objConfig.VirtualSiteName = "Site 1 V";
            a_objDatabase.Write(Path.Combine("Site 1", "Site 1.setup.xml"), objConfig.GetXMLData());
            EventData objEvents = EventDataTests.Events("Site 1", EventDataTests.Block(EventDataBlockTypes.RainGauge, "1", 5, 10, 50), EventDataTests.Block(EventDataBlockTypes.NONE, "", 600));
            a_objDatabase.Write(Path.Combine("Site 1", "Site 1.event.xml"), objEvents.GetXMLData());
            // Named through PWObject.GetDerivedSiteFileName so the file takes the name the
            // database uses for Site 2's derived-site file.
            a_objDatabase.Write(Path.Combine("Site 2", PWObject.GetDerivedSiteFileName("Site 2")), "<DerivedSiteSkeleton />");
            // Site 3 gets a folder but no files, so the queries on it report no logs, config or
            // range.
            Directory.CreateDirectory(a_objDatabase.PathOf("Site 3"));
            a_objDatabase.Write("Settings.xml", "<Settings><SiteID Mask=\"LL-000\" MaskEnabled=\"True\" /></Settings>");
        }

        public static string FileStructureName()
        {
            return "FileStructure.xml";
        }

        /// <summary>
        /// Creates the site folder first because XmlDocument.Save does not create missing
        /// directories, then returns the file's full path.
        /// </summary>
        private static string Prepare(TestDatabase a_objDatabase, string a_strSite, string a_strFile)
        {
            Directory.CreateDirectory(a_objDatabase.PathOf(a_strSite));
            return a_objDatabase.PathOf(Path.Combine(a_strSite, a_strFile));
        }
    }
}
