/*
 * Unit tests for the shared data types: the PWObject node tree (parent links, paths, site lookup,
 * selection, recursion, and loading and saving site details in a setup document), the logger setup
 * file layout, phone number normalising, the per-folder settings file and the recursive folder
 * copy. The tree tests build the same small tree each time through one helper, and the file tests
 * work in test folders or a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using Valmebex.Utilities;
using Xunit;

namespace DalleRex.Tests
{
    public class CommonDataTests
    {
        /// <summary>
        /// Builds Database &gt; North &gt; Site 1 &gt; Flow1, plus Site 2 directly under the root,
        /// so the searches have one site nested under a group and one at the top level.
        /// </summary>
        private static PWObject BuildTree(out PWObject a_objGroup, out PWObject a_objSite, out PWObject a_objLog)
        {
            PWObject objRoot = PWObject.Create(ObjectType.Database, "Database", null);
            a_objGroup = PWObject.Create(ObjectType.Group, "North", objRoot);
            a_objSite = PWObject.Create(ObjectType.Site, "Site 1", a_objGroup, true);
            a_objLog = PWObject.Create(ObjectType.LoggingFunction, "Flow1", a_objSite);
            PWObject.Create(ObjectType.Site, "Site 2", objRoot);
            return objRoot;
        }

        [Fact]
        public void PWObject_joins_parents_and_finds_its_site()
        {
            PWObject objGroup, objSite, objLog;
            PWObject objRoot = BuildTree(out objGroup, out objSite, out objLog);

            Assert.Same(objSite, objGroup.Children[0]);
            // The path joins every name from the root down with backslashes.
            Assert.Equal("Database\\North\\Site 1\\Flow1", objLog.Path);
            Assert.Same(objSite, objLog.GetAssociatedSite());
            // A group that lies above the site has no associated site.
            Assert.Null(objGroup.GetAssociatedSite());
            Assert.True(objLog.IsLeafNode());
            Assert.False(objSite.IsLeafNode());

            // The node is detached from its old parent's children first; the test then sets Parent
            // and expects the node to appear under the root and leave the group empty.
            objSite.Parent.Children.Remove(objSite);
            objSite.Parent = objRoot;
            Assert.Contains(objSite, objRoot.Children.ToArray());
            Assert.Empty(objGroup.Children);
        }

        [Fact]
        public void PWObject_selects_and_recurses_to_the_first_result()
        {
            PWObject objGroup, objSite, objLog;
            PWObject objRoot = BuildTree(out objGroup, out objSite, out objLog);

            // Both sites match with the flag set; with it cleared, only one of them is returned.
            Assert.Equal(2, objRoot.Select(o => o.DataObjectType == ObjectType.Site, true).Count);
            Assert.Single(objRoot.Select(o => o.DataObjectType == ObjectType.Site, false));

            List<string> lstVisited = new List<string>();
            PWObject objFound = objRoot.RecurseObjects(delegate(PWObject o, object data)
            {
                lstVisited.Add(o.Name);
                return o.DataObjectType == ObjectType.Site ? o : null;
            }, null);
            Assert.Same(objSite, objFound);
            // The walk is depth first and stops at the first non-null result: Flow1 and Site 2 are
            // never visited because Site 1 is returned before them.
            Assert.Equal(new[] { "Database", "North", "Site 1" }, lstVisited);
        }

        [Fact]
        public void PWObject_copies_site_details_from_and_into_a_setup()
        {
            LoggerConfig objConfig = SetupJobTests.Config("Site 1", "Family A", "021 555 0101", "123");
            XmlDocument objDocument = new XmlDocument();
            objDocument.LoadXml(objConfig.GetXMLData());
            PWObject objSite = PWObject.Create(ObjectType.Site, "Site 1", null);

            objSite.OnLoad(objDocument);
            // The site ID comes out as "Site 1 ID" and is read from the document along with the
            // family, phone number and serial number.
            Assert.Equal(new[] { "Family A", "021 555 0101", "123", "Site 1 ID" }, new[] { objSite.LoggerFamily, objSite.PhoneNumber, objSite.SerialNumber, objSite.SiteID });

            objSite.SerialNumber = "456";
            objSite.OnSave(objDocument);
            // OnSave writes the changed serial number back into Site/LoggerConfig of the same
            // document.
            Assert.Equal("456", objDocument.DocumentElement["Site"]["LoggerConfig"].GetAttribute("SerialNumber"));

            XmlDocument objEmpty = new XmlDocument();
            objEmpty.LoadXml("<PWCFML><Site ID=\"Site 1\" /></PWCFML>");
            // A Site element with no LoggerConfig leaves the values already held, so the serial
            // number stays "456".
            objSite.OnLoad(objEmpty);
            Assert.Equal("456", objSite.SerialNumber);
        }

        [Fact]
        public void LoggerConfig_file_reads_back_in_the_layout_the_database_reads()
        {
            string strFile = Path.GetTempFileName();
            LoggerConfig objConfig = SetupJobTests.Config("Site 1", "Family A", "021 555 0101", "123");
            objConfig.HasVirtualSite = true;
            objConfig.VirtualSiteName = "Site 1 V";
            File.WriteAllText(strFile, objConfig.GetXMLData());

            LoggerConfig objRead = new LoggerConfig();
            objRead.LoadXMLData(strFile);
            // The expected and actual values line up in the same order; FileName is the path the
            // setup was loaded from.
            Assert.Equal(new object[] { "Site 1", "Family A", "123", "021 555 0101", "Site 1 ID", true, "Site 1 V", strFile },
                new object[] { objRead.SiteName, objRead.LoggerFamily, objRead.SerialNumber, objRead.PhoneNumber, objRead.SiteID, objRead.HasVirtualSite, objRead.VirtualSiteName, objRead.FileName });

            XmlDocument objDocument = new XmlDocument();
            objDocument.Load(strFile);
            XmlElement objSite = objDocument.DocumentElement["Site"];
            Assert.Equal("Site 1", objSite.GetAttribute("ID"));
            Assert.Equal("123", objSite["LoggerConfig"].GetAttribute("SerialNumber"));
            // A true flag is written as "True".
            Assert.Equal("True", objSite["VirtualSite"].GetAttribute("HasVirtualSite"));
            File.Delete(strFile);
        }

        [Fact]
        public void PhoneNumber_compares_national_and_international_forms()
        {
            PhoneNumber objNational = new PhoneNumber("(021) 555-0101") { SelectedDialingCode = "27" };
            // With dialling code 27, the leading 0 of 0215550101 is dropped and +27 is put in
            // front, giving +27215550101; the original text is kept as typed.
            Assert.Equal("+27215550101", objNational.InternationalNumber);
            Assert.Equal("(021) 555-0101", objNational.OriginalNumber);
            Assert.Equal("+27215550101", new PhoneNumber("+27 21 555 0101").InternationalNumber);
            // A leading 00 is read as the international prefix, just like +.
            Assert.Equal("+27215550101", new PhoneNumber("0027 21 555 0101").InternationalNumber);
            // With no dialling code chosen, only the leading 0 is dropped: +215550101.
            Assert.Equal("+215550101", new PhoneNumber("021 555 0101").InternationalNumber);
        }

        [Fact]
        public void ConfigFile_values_survive_a_new_instance_and_defaults_fill_the_rest()
        {
            using (TestDatabase objFolder = new TestDatabase())
            {
                ConfigFile objConfig = new ConfigFile(objFolder.Folder);
                objConfig.SetString("SiteID", "Mask", "LL-000");
                objConfig.SetBoolean("SiteID", "MaskEnabled", true);

                // A second instance reads back the file that the Set calls saved.
                ConfigFile objReread = new ConfigFile(objFolder.Folder);
                Assert.Equal("LL-000", objReread.GetString("SiteID", "Mask", ""));
                Assert.True(objReread.GetBoolean("SiteID", "MaskEnabled", false));
                Assert.Equal("none", objReread.GetString("Other", "Mask", "none"));
                // A missing attribute returns the default, even when that default is true.
                Assert.True(objReread.GetBoolean("SiteID", "Missing", true));
            }
        }

        [Fact]
        public void DirectoryCopy_puts_the_folder_and_its_subfolders_under_the_destination()
        {
            using (TestDatabase objSource = new TestDatabase())
            using (TestDatabase objTarget = new TestDatabase())
            {
                objSource.Write(Path.Combine("Site 1", "Sub", "a.xml"), "<a/>");
                FileUtilities.DirectoryCopy(objSource.PathOf("Site 1"), objTarget.Folder);
                // The copied folder keeps its name under the target, so the file lands at
                // target\Site 1\Sub\a.xml.
                Assert.Equal("<a/>", File.ReadAllText(objTarget.PathOf(Path.Combine("Site 1", "Sub", "a.xml"))));
            }
        }
    }
}
