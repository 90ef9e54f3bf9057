/*
 * Checks the database's yes/no and date-range queries against the sample folder. Each question is
 * asked both as a host command through TestDatabase.Exec and as a direct DataBase call. The sample
 * is written, opened and looked up by name. Later steps delete a file on disk, so the assertions
 * that expect no range after that depend on running after the earlier ones.
 */
using System;
using System.Collections;
using System.IO;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
    public class QueryJobTests
    {
        [Fact]
        public void Answers_match_the_tree_and_the_files()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                PWObject objNorth = objDataBase.FindObject("North", ObjectType.Group, null, false);
                PWObject objSite1 = objDataBase.FindObject("Site 1", ObjectType.Site, null, false);
                PWObject objSite3 = objDataBase.FindObject("Site 3", ObjectType.Site, null, false);

                // ArgOut is an object, so the boolean answer is compared with Assert.Equal rather
                // than Assert.True.
                Assert.Equal(true, objTest.Exec("containsloggingfunctions", objNorth).ArgOut);
                Assert.Equal(false, objTest.Exec("containsevents", objSite3).ArgOut);
                Assert.Equal(true, objTest.Exec("containsconfig", objSite1).ArgOut);
                Assert.Equal(true, objTest.Exec("containssites", objNorth).ArgOut);
                Assert.True(DataBase.ContainsEvents(objSite1, objTest.Host));
                Assert.False(DataBase.ContainsLoggingFunctions(objSite3, objTest.Host));
                Assert.False(DataBase.ContainsConfig(objSite3, objTest.Host));
                Assert.True(DataBase.ContainsSites(objDataBase.RootPWObject, objTest.Host));

                // Both ends start at MinValue; the ref arguments receive the earliest and latest
                // times found under North.
                DateTime dtStart = DateTime.MinValue, dtEnd = DateTime.MinValue;
                Assert.True(DataBase.GetDateRange(objNorth, ObjectType.LoggingFunction, ref dtStart, ref dtEnd, objTest.Host));
                Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0), dtStart);
                Assert.Equal(new DateTime(2024, 1, 1, 0, 30, 0), dtEnd);
                DateRangeInfo objEvents = new DateRangeInfo();
                objEvents.ObjectType = ObjectType.EventData;
                // The getdaterange command takes an ArrayList of node and DateRangeInfo and fills
                // the DateRangeInfo in place, so the result is read from objEvents, not from the
                // reply.
                objTest.Exec("getdaterange", new ArrayList { objSite1, objEvents });
                Assert.True(objEvents.Valid);
                Assert.Equal(new DateTime(2024, 1, 1, 0, 5, 0), objEvents.StartTime);
                Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), objEvents.EndTime);
                Assert.False(objDataBase.GetDateRange(objSite3, ObjectType.LoggingFunction, ref dtStart, ref dtEnd));
                // Deleting the event file while the tree is still open makes the next event-range
                // query for Site 1 fail, so the range depends on the file.
                File.Delete(objTest.PathOf(Path.Combine("Site 1", "Site 1.event.xml")));
                Assert.False(objDataBase.GetDateRange(objSite1, ObjectType.EventData, ref dtStart, ref dtEnd));

                Assert.Equal(objTest.Folder, objTest.Exec("getdatabaselocation", null).ArgOut);
                Assert.Same(objDataBase, objTest.Exec("getdatabase", null).ArgOut);
                // A getdaterange list without its DateRangeInfo gets no reply, so Exec returns
                // null.
                Assert.Null(objTest.Exec("getdaterange", new ArrayList { objSite1 }));
            }
        }
    }
}
