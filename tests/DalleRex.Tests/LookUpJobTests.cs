/*
 * Checks the database manager's lookups over the sample database: the lists of sites and event
 * sets, site search by phone number, serial number and logger family, finding the site above a
 * child, the rule for valid names, and which object types may be added under which.
 */
using System;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using Xunit;

namespace DalleRex.Tests
{
    public class LookUpJobTests
    {
        [Fact]
        public void Sites_are_looked_up_by_their_details()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DatabaseManager objManager = objTest.Open().Manager;
                PWObject objSite1 = objTest.DataBase.FindObject("Site 1", ObjectType.Site, null, false);

                Assert.Equal(new[] { "Site 1", "Site 1 V", "Site 2", "Site 3" }, objManager.Sites.ConvertAll(s => s.Name).ToArray());
                Assert.Equal(new[] { "Rain Gauge Events 1", "Events" }, objManager.EventData.ConvertAll(s => s.Name).ToArray());
                // A PhoneNumber with a dialling code and a bare local string with dashes both find
                // Site 1, whose number is stored with spaces.
                Assert.Equal(new object[] { objSite1 }, objManager.LookUpPhoneNumberSites(new PhoneNumber("+27 21 555 0101") { SelectedDialingCode = "27" }).ToArray());
                Assert.Equal(new object[] { objSite1 }, objManager.LookUpPhoneNumberSites("021-555-0101").ToArray());
                Assert.Same(objSite1, objManager.LookUpSerialNumberSite("123"));
                // An unknown serial number gives null.
                Assert.Null(objManager.LookUpSerialNumberSite("999"));
                Assert.Single(objManager.LookUpSerialNumberSites("456"));
                // The lower-case "family a" finds three sites, though Site 1's family is stored as
                // "Family A".
                Assert.Equal(3, objManager.LookUpFamilySites("family a").Count);
                Assert.Same(objSite1, objManager.FindSiteFromChild(objTest.DataBase.FindObject("Flow1", ObjectType.LoggingFunction, objSite1, false)));
                // A site has no site above it, so the result is null.
                Assert.Null(objManager.FindSiteFromChild(objSite1));
                Assert.True(DatabaseManager.IsValidName("Site-01 A_b"));
                // The dot makes this name invalid, and an empty name is invalid too.
                Assert.False(DatabaseManager.IsValidName("Site.01"));
                Assert.False(DatabaseManager.IsValidName(""));
                Assert.True(objManager.CanAddObject(objSite1, ObjectType.LoggingFunction));
                Assert.False(objManager.CanAddObject(objSite1, ObjectType.Group));
                Assert.False(objManager.CanAddObject(objTest.DataBase.FindObject("Flow1", ObjectType.LoggingFunction, objSite1, false), ObjectType.EventData));
            }
        }
    }
}
