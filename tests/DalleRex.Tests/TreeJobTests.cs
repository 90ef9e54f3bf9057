/*
 * Covers tree edits and how they show on disk: saving and reopening, adding, renaming, moving and
 * removing nodes, virtual and derived sites, and refused names and moves. Most tests write the
 * sample folder, edit through DataBase, then read files directly or call TestDatabase.Open again.
 * That call builds a new DataBase from the same folder, so the checks see only what reached the
 * folder. OpenDatabaseTests.Tree turns a subtree into one string so a whole shape is compared at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.DataBaseLibrary.DynamicGroups;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
    public class TreeJobTests
    {
        [Fact]
        public void Saved_tree_and_views_read_back_the_same()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // South is added before the tree string is taken, so the saved file must include a
                // node the sample lacked.
                objDataBase.AddPWObject("South", ObjectType.Group, objDataBase.RootPWObject);
                string strTree = OpenDatabaseTests.Tree(objDataBase.RootPWObject);
                // Only the presence of a reply to savedatabase is checked, not its contents.
                Assert.True(objTest.Exec("savedatabase", null) != null);

                // Open builds a second DataBase and replaces TestDatabase.DataBase; objDataBase
                // stays the first one for the view comparison.
                DataBase objReopened = objTest.Open();
                Assert.Equal(strTree, OpenDatabaseTests.Tree(objReopened.RootPWObject));
                Assert.Equal("Family A", objReopened.Views[0].Name);
                Assert.Equal(objDataBase.Views[0].Statement.ToString(), objReopened.Views[0].Statement.ToString());
                // Site 3 is Family A in the file structure, so the reloaded view still matches it.
                Assert.Contains("Site 3", objReopened.Views[0].MatchingSites.ConvertAll(s => s.Name));
            }
        }

        [Fact]
        public void Tree_edits_move_folders_and_files()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                PWObject objGroup = objDataBase.AddPWObject("South", ObjectType.Group, objDataBase.RootPWObject);
                PWObject objSubGroup = objDataBase.AddPWObject("Zone 9", ObjectType.Sub_Group, objGroup);
                // With the sample names taken, GetNextAvailableSiteName yields "Site1", as
                // asserted next.
                PWObject objSite = objDataBase.AddPWObject(objDataBase.GetNextAvailableSiteName(), ObjectType.Site, objSubGroup);
                Assert.Equal("Site1", objSite.Name);
                // The site's folder is made directly under the database folder even though it sits
                // under South and Zone 9, and the group gets no folder.
                Assert.True(Directory.Exists(objTest.PathOf("Site1")));
                Assert.False(Directory.Exists(objTest.PathOf("South")));

                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                // Renaming a site renames its folder and its setup and event files and rewrites
                // the site ID inside its log, leaving no Site 1 folder.
                Assert.True(objDataBase.RenamePWObject(objSite1, "Site A"));
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site A", "Site A.setup.xml"))));
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Site A", "Site A.event.xml"))));
                XmlDocument objLog = new XmlDocument();
                objLog.Load(objTest.PathOf(Path.Combine("Site A", "Flow1.log.xml")));
                Assert.Equal("Site A", objLog.DocumentElement["Site"].GetAttribute("ID"));
                Assert.False(Directory.Exists(objTest.PathOf("Site 1")));

                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);
                Assert.True(objDataBase.CanMoveObject(objSite3, objSubGroup));
                // The move is written to FileStructure.xml at once; the check reads the file from
                // the Zone 9 entry onward and expects Site 3 after it.
                Assert.True(objDataBase.MovePWObject(objSite3, objSubGroup, true));
                Assert.Same(objSubGroup, objSite3.Parent);
                Assert.Contains("<Site id=\"Site 3\"", File.ReadAllText(objTest.PathOf("FileStructure.xml")).Substring(File.ReadAllText(objTest.PathOf("FileStructure.xml")).IndexOf("Zone 9")));

                // objSite1 is the node that was renamed, so Flow1 is still found under it.
                PWObject objLogNode = objDataBase.FindObject("Flow1", ObjectType.LoggingFunction, objSite1, false);
                // Removing a log node deletes its file, and removing a site deletes its folder.
                Assert.True(objDataBase.RemovePWObject(objLogNode));
                Assert.False(File.Exists(objTest.PathOf(Path.Combine("Site A", "Flow1.log.xml"))));
                Assert.True(objDataBase.RemovePWObject(objSite));
                Assert.False(Directory.Exists(objTest.PathOf("Site1")));
            }
        }

        [Fact]
        public void A_renamed_virtual_site_keeps_its_logs_in_its_real_site_s_folder()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                LoggerConfig objConfig = SetupJobTests.Config("Site 3", "Family A", "", "");
                objConfig.HasVirtualSite = true;
                objConfig.VirtualSiteName = "Site 3 V";
                // The virtual setup and the Volume2 log, which names Site 3 V, both sit in Site
                // 3's folder.
                objTest.Write(Path.Combine("Site 3", "Site 3.virtual.setup.xml"), objConfig.GetXMLData());
                LoggingFunctionTests.Function("Site 3 V", "Volume2", LoggingFunctionTests.Block(0, 1.5)).GetXMLData().Save(objTest.PathOf(Path.Combine("Site 3", "Volume2.log.xml")));
                DataBase objDataBase = objTest.Open();

                // The reopened tree, not the edited one, is checked below, so the rename must have
                // reached the files in Site 3's folder.
                Assert.True(objDataBase.RenamePWObject(objDataBase.FindObject("Site 3 V", ObjectType.Site, null, false), "Site 3 W"));

                objTest.Open();
                Assert.Equal("Site Site 3 W(LoggingFunction Volume2)", OpenDatabaseTests.Tree(objTest.DataBase.FindObject("Site 3 W", ObjectType.Site, null, false)));
            }
        }

        [Fact]
        public void A_sub_group_may_take_the_name_of_a_sub_group_in_another_group()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // Area is made under a new South group first, so renaming Zone 1 under North to
                // Area reuses a sub-group name from another group.
                objDataBase.AddPWObject("Area", ObjectType.Sub_Group, objDataBase.AddPWObject("South", ObjectType.Group, objDataBase.RootPWObject));
                Assert.True(objDataBase.RenamePWObject(objDataBase.FindObject("Zone 1", ObjectType.Sub_Group, null, false), "Area"));

                objTest.Open();
                Assert.Contains("Sub_Group Area(Site Site 1(", OpenDatabaseTests.Tree(objTest.DataBase.FindObject("North", ObjectType.Group, null, false)));
            }
        }

        [Fact]
        public void Derived_site_keeps_its_flag_across_rename_and_reload()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                // Starts from an empty folder; AddDerivedSite writes "<name>.DerivedSite.xml" in
                // the site's folder and marks the node as derived.
                DataBase objDataBase = objTest.Open();
                DerivedSiteSkeleton objSkeleton = new DerivedSiteSkeleton();
                objSkeleton.Name = "Derived";
                PWObject objDerived = objDataBase.AddDerivedSite(objSkeleton, objDataBase.RootPWObject);
                Assert.True(objDerived.IsDerivedSite);
                Assert.True(File.Exists(objTest.PathOf(Path.Combine("Derived", "Derived.DerivedSite.xml"))));

                // The derived flag must survive a rename followed by a reload from disk.
                Assert.True(objDataBase.RenamePWObject(objDerived, "Derived 2"));
                objTest.Open();
                Assert.True(objTest.DataBase.FindObject("Derived 2", ObjectType.Site, null, false).IsDerivedSite);
            }
        }

        [Fact]
        public void Names_and_moves_the_tree_does_not_allow_are_refused()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // A name of only spaces counts as blank and throws a plain Exception with the
                // blank-name text; a slash throws one whose message includes ILLEGAL_CHARS.
                Exception objBlank = Assert.Throws<Exception>(() => objDataBase.AddPWObject("  ", ObjectType.Site, objDataBase.RootPWObject));
                Assert.Equal(Language_srCannotAddBlankSitename(), objBlank.Message);
                Exception objIllegal = Assert.Throws<Exception>(() => objDataBase.AddPWObject("A/B", ObjectType.Site, objDataBase.RootPWObject));
                Assert.Contains(DataBase.ILLEGAL_CHARS, objIllegal.Message);
                // A name differing from Site 3 only by case gives null rather than an exception.
                Assert.Null(objDataBase.AddPWObject("site 3", ObjectType.Site, objDataBase.RootPWObject));

                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);
                // A refused rename leaves the old folder in place.
                Assert.False(objDataBase.RenamePWObject(objSite1, "Site 3"));
                Assert.True(Directory.Exists(objTest.PathOf("Site 1")));
                // A site cannot take another site as its parent, and moving North to the root is
                // refused as well.
                Assert.False(objDataBase.CanMoveObject(objSite1, objSite3));
                Assert.False(objDataBase.MovePWObject(objSite1, objSite3, false));
                Assert.False(objDataBase.CanMoveObject(objDataBase.FindObject("North", ObjectType.Group, null, false), objDataBase.RootPWObject));
            }
        }

        /// <summary>
        /// The blank-name text the database is expected to throw, compared in full above.
        /// </summary>
        private static string Language_srCannotAddBlankSitename()
        {
            return "A blank name cannot be added.";
        }
    }
}
