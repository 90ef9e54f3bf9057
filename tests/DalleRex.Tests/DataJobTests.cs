/*
 * Integration tests that drive a database in a TestDatabase folder through plug-in commands and
 * check both the node tree and the files written. They cover logged data saved, merged and read
 * back, blank and virtual site names, event data merged per block, and arbitrary object data
 * stored as a data node. Commands go through the helper's Exec, whose reply carries the result in
 * ArgOut, and the tree is checked with FindObject and the direct read methods. SavedNotes is the
 * sample object data another plug-in would store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
    /// <summary>
    /// Object data another plug-in stores through the database.
    /// </summary>
    public class SavedNotes : ISaveableData
    {
        /// <summary>
        /// Names the site the notes are saved under; saving for "Site 9" creates a new site of that
        /// name.
        /// </summary>
        public string SiteName { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// This text becomes the data node's name, so the tests find the stored notes as a node
        /// called "Notes".
        /// </summary>
        public string FullDescription
        {
            get { return "Notes"; }
        }

        /// <summary>
        /// Left out when the object is serialised with XmlSerializer, which cannot write a
        /// System.Type.
        /// </summary>
        [XmlIgnore]
        public Type Type
        {
            get { return typeof(SavedNotes); }
        }
    }

    public class DataJobTests
    {
        /// <summary>
        /// Formats each block as its start time and readings, for example "00:00=1,7,8", with
        /// blocks separated by spaces, so one string compares the whole content.
        /// </summary>
        private static string Readings(LoggingFunction a_objFunction)
        {
            List<string> lstBlocks = new List<string>();
            foreach (LoggedDataBlock objBlock in a_objFunction.LoggedDataBlocks)
            {
                lstBlocks.Add(objBlock.DataStart.ToString("HH:mm") + "=" + string.Join(",", objBlock.DataReadings));
            }
            return string.Join(" ", lstBlocks);
        }

        [Fact]
        public void Imported_logged_data_is_stored_merged_and_read_back()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                DataBase objDataBase = objTest.Open();
                List<string> lstEvents = new List<string>();
                objDataBase.OnAddLoggingFunction += (s, o, f) => lstEvents.Add("added " + o.Name);
                // Records both events in the order they fire.
                objDataBase.OnExportDataPostPWObjectCreationEventHandler += (s, e) => lstEvents.Add("export " + e.Merged);

                // Two saves to the same site and function: the first creates Site 9 and Flow1, and
                // the second lands on the stored function and is merged.
                Assert.NotNull(objTest.Exec("saveloggeddata", LoggingFunctionTests.Function("Site 9", "Flow1", LoggingFunctionTests.Block(0, 1, 2))));
                Assert.NotNull(objTest.Exec("saveloggeddata", LoggingFunctionTests.Function("Site 9", "Flow1", LoggingFunctionTests.Block(15, 7, 8))));

                PWObject objNode = objDataBase.FindObject("Flow1", ObjectType.LoggingFunction, objDataBase.FindObject("Site 9", ObjectType.Site, null, false), false);
                Assert.NotNull(objNode);
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site 9", "Flow1.log.xml"))));
                // Each save raises the export event before the added event, and Merged is false
                // for the first save and true for the second.
                Assert.Equal(new[] { "export False", "added Flow1", "export True", "added Flow1" }, lstEvents.ToArray());

                LoggingFunction objRead = (LoggingFunction)objTest.Exec("getloggeddata", objNode).ArgOut;
                // After the merge one block remains, starting at 00:00 with readings 1, 7 and 8.
                Assert.Equal("00:00=1,7,8", Readings(objRead));
                // Passing false reads only the header (site, name, type and units) and leaves the
                // blocks empty; passing true loads the readings too.
                LoggingFunction objHeader = objDataBase.GetLoggingFunction(objNode, false);
                Assert.Equal(new[] { "Site 9", "Flow1", "Flow", "LitresPerSec" }, new[] { objHeader.SiteName, objHeader.Name, objHeader.Type.ToString(true), objHeader.DataUnits.ToString(true, true) });
                Assert.Empty(objHeader.LoggedDataBlocks);
                Assert.Equal("00:00=1,7,8", Readings(objDataBase.GetLoggingFunction(objNode, true)));
                // The 15-minute interval is kept with the loaded data.
                Assert.Equal(TimeSpan.FromMinutes(15), objDataBase.GetLoggingFunction(objNode, true).DataInterval);
            }
        }

        [Fact]
        public void Blank_site_names_make_new_sites_and_virtual_data_goes_to_the_named_site()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // A blank site name gets a generated site, here New Site 0, with the function file
                // in its folder.
                objTest.Exec("saveloggeddata", LoggingFunctionTests.Function("", "Flow1", LoggingFunctionTests.Block(0, 1)));
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("New Site 0", "Flow1.log.xml"))));

                // The argument is the function followed by the name of the site to store it under;
                // the node lands under Site 3, but the stored data keeps its own site name, Site 1
                // V.
                objTest.Exec("savevirtualloggeddata", new ArrayList { LoggingFunctionTests.Function("Site 1 V", "Flow2", LoggingFunctionTests.Block(0, 4)), "Site 3" });
                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);
                PWObject objNode = objDataBase.FindObject("Flow2", ObjectType.LoggingFunction, objSite3, false);
                Assert.Equal("Site 1 V", objDataBase.GetLoggedData(objNode).SiteName);
            }
        }

        [Fact]
        public void A_virtual_site_reads_the_data_of_the_site_it_refers_to()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                LoggingFunction objVirtual = LoggingFunctionTests.Function("Site 1 V", "Flow9", LoggingFunctionTests.Block(0, 9));
                // The file is put in Site 1's folder but names Site 1 V; after opening, its node
                // hangs under the virtual site rather than under Site 1.
                objVirtual.GetXMLData().Save(objTest.PathOf(Path.Combine("Site 1", "Flow9.log.xml")));
                DataBase objDataBase = objTest.Open();

                PWObject objVirtualSite = objDataBase.FindObject("Site 1 V", ObjectType.Site, null, false);
                PWObject objNode = objDataBase.FindObject("Flow9", ObjectType.LoggingFunction, objVirtualSite, false);
                Assert.Same(objVirtualSite, objNode.Parent);
                Assert.Equal("00:00=9", Readings(objDataBase.GetLoggedData(objNode)));
                // A path with no file gives null rather than throwing.
                Assert.Null(objDataBase.GetLoggedData(objTest.PathOf("missing.log.xml")));
            }
        }

        [Fact]
        public void Events_are_stored_merged_by_block_and_read_back()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);
                // This command gets no reply here.
                Assert.Null(objTest.Exec("seteventsdesc", "Log"));

                EventDataBlock objPump = EventDataTests.Block(EventDataBlockTypes.Pump, "2", 5);
                Assert.NotNull(objTest.Exec("saveeventdata", EventDataTests.Events("Site 3", objPump, EventDataTests.Block(EventDataBlockTypes.Overflow, "1", 7))));
                // The second save adds a Pump 2 block, which merges into the stored one, and an
                // empty Pump 7 block, which leaves no node and nothing in the file.
                Assert.NotNull(objTest.Exec("saveeventdata", EventDataTests.Events("Site 3", EventDataTests.Block(EventDataBlockTypes.Pump, "2", 20), new EventDataBlock(EventDataBlockTypes.Pump, "7"))));
                EventDataBlock objParameters = EventDataTests.Block(EventDataBlockTypes.Pump, "2", 60);
                objParameters.AddParameters(new Dictionary<string, string> { { "Rating", "5" } });
                // The parameters are merged into the stored Pump 2 block as ExtraParameters.
                Assert.NotNull(objTest.Exec("saveeventparameters", EventDataTests.Events("Site 3", objParameters)));

                Assert.NotNull(objTest.Exec("saveeventdata", EventDataTests.Events("Site 7", EventDataTests.Block(EventDataBlockTypes.Pump, "1", 5))));
                // A site with no folder yet gets one, holding an event file named after the site.
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site 7", "Site 7.event.xml"))));

                PWObject objPumpNode = objDataBase.FindObject("Pump Log 2", ObjectType.EventData, objSite3, false);
                // The event node records block type and channel in CustomValues, and its name is
                // built from both, as Pump Log 2.
                Assert.Equal(EventDataBlockTypes.Pump, objPumpNode.CustomValues["EventDataType"]);
                Assert.Equal("2", objPumpNode.CustomValues["Channel"]);
                Assert.Null(objDataBase.FindObject("Pump Log 7", ObjectType.EventData, objSite3, false));
                Assert.DoesNotContain("\"7\"", File.ReadAllText(objTest.PathOf(Path.Combine("Site 3", "Site 3.event.xml"))));
                EventData objRead = (EventData)objTest.Exec("geteventdata", objPumpNode).ArgOut;
                EventDataBlock objReadPump = objRead.GetEventDataBlock(EventDataBlockTypes.Pump, "2");
                Assert.Equal(2, objReadPump.EventDataEntries.Count);
                Assert.Equal("5", objReadPump.ExtraParameters["Rating"]);
                // Asking for one block type returns only blocks of that type: the single Overflow
                // 1 block.
                Assert.Single(objDataBase.GetEventData(objPumpNode, EventDataBlockTypes.Overflow).EventDataBlocks);

                PWObject objOverflowNode = objDataBase.FindObject("Overflow Log 1", ObjectType.EventData, objSite3, false);
                // Removing an event node also drops its block from the site's event file.
                Assert.True(objDataBase.RemovePWObject(objOverflowNode));
                Assert.Null(objDataBase.FindObject("Overflow Log 1", ObjectType.EventData, objSite3, false));
                Assert.Null(objDataBase.GetEventData(objPumpNode).GetEventDataBlock(EventDataBlockTypes.Overflow, "1"));

                // An event file that cannot be read is kept, and one that cannot be written is
                // reported.
                objTest.Write(Path.Combine("Site 3", "Site 3.event.xml"), "<PWEVML>");
                // The save returns null, and the broken text is left exactly as written.
                Assert.Null(objTest.Exec("saveeventdata", EventDataTests.Events("Site 3", EventDataTests.Block(EventDataBlockTypes.Pump, "2", 90))));
                Assert.Equal("<PWEVML>", File.ReadAllText(objTest.PathOf(Path.Combine("Site 3", "Site 3.event.xml"))));
                // A folder with the event file's name makes the write fail, and that failure comes
                // back as an exception.
                Directory.CreateDirectory(objTest.PathOf(Path.Combine("Site 2", "Site 2.event.xml")));
                Assert.ThrowsAny<Exception>(() => objTest.Exec("saveeventdata", EventDataTests.Events("Site 2", EventDataTests.Block(EventDataBlockTypes.Pump, "2", 90))));
            }
        }

        [Fact]
        public void Object_data_is_stored_as_a_data_node_and_reads_back()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // saveobjectdata stores the object under the site named by its SiteName.
                Assert.NotNull(objTest.Exec("saveobjectdata", new SavedNotes { SiteName = "Site 3", Text = "Valve replaced" }));

                // The object is stored as a LoggingFunction-type node named by its
                // FullDescription.
                PWObject objNode = objDataBase.FindObject("Notes", ObjectType.LoggingFunction, objDataBase.FindObject("Site 3", ObjectType.Site, null, false), false);
                // Reading back needs the type to deserialise into.
                SavedNotes objRead = (SavedNotes)objDataBase.GetLoggedObject(objNode, typeof(SavedNotes));
                Assert.Equal("Site 3", objRead.SiteName);
                Assert.Equal("Valve replaced", objRead.Text);
            }
        }

        [Fact]
        public void Object_data_for_a_new_site_is_in_the_tree_after_a_reopen()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                // The first open only creates the database, so the save has somewhere to go.
                objTest.Open();
                Assert.NotNull(objTest.Exec("saveobjectdata", new SavedNotes { SiteName = "Site 9", Text = "New valve" }));

                // Reopening rebuilds the tree from the folder, so the new site and its data node
                // must have been written to disk.
                DataBase objDataBase = objTest.Open();
                PWObject objNode = objDataBase.FindObject("Notes", ObjectType.LoggingFunction, objDataBase.FindObject("Site 9", ObjectType.Site, null, false), false);
                Assert.Equal("New valve", ((SavedNotes)objDataBase.GetLoggedObject(objNode, typeof(SavedNotes))).Text);
            }
        }
    }
}
