/*
 * Tests how views are built from statements, matched against sites, saved and read back. Each test
 * writes the sample data into a TestDatabase and opens it. It then changes views through
 * UpdateViews and calls Open again, comparing the views read from objTest.DataBase with those the
 * first DataBase held. Rule builds each condition, and Matches turns a view into sorted site
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.DataBaseLibrary.DynamicGroups;
using Xunit;

namespace DalleRex.Tests
{
    public class ViewJobTests
    {
        /// <summary>
        /// Builds one condition. The inverse flag goes to Operation.GetOperation, so the negation
        /// belongs to the operation, not the field or the criteria.
        /// </summary>
        private static Statement Rule(FieldType a_eField, OperationType a_eOperation, bool a_blnInverse, string a_strCriteria)
        {
            return new Statement(Field.GetField(a_eField), Operation.GetOperation(a_eOperation, a_blnInverse), a_strCriteria);
        }

        /// <summary>
        /// Sorting makes the assertions compare only which sites match, not the order MatchingSites
        /// returns them in.
        /// </summary>
        private static string[] Matches(DynamicGroup a_objView)
        {
            List<string> lstNames = a_objView.MatchingSites.ConvertAll(s => s.Name);
            lstNames.Sort();
            return lstNames.ToArray();
        }

        [Fact]
        public void Views_match_their_statements_and_are_saved()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                List<string> lstEvents = new List<string>();
                // Each event is logged as text, so a later assertion checks both the kind and the
                // order of the notifications.
                objDataBase.OnViewAdded += (s, e) => lstEvents.Add("added " + e.Views[0].Name);
                objDataBase.OnViewNameChanged += (s, e) => lstEvents.Add("renamed " + e.OldName + ">" + e.Name);
                objDataBase.OnViewRemoved += (s, e) => lstEvents.Add("removed " + e.Views[0].Name);

                // Family B, or a site ID that is empty and a name that doesn't end with "3".
                DynamicGroup objView = new DynamicGroup("Rule");
                objView.Statement = Rule(FieldType.LoggerType, OperationType.Equals, false, "Family B");
                Statement objGroup = Rule(FieldType.SiteID, OperationType.IsEmpty, false, "");
                objGroup.AndAlso(Rule(FieldType.SiteName, OperationType.EndsWith, true, "3"), true);
                objView.Statement.OrElse(objGroup);
                // UpdateViews takes the whole set of views, so the sample's existing views are
                // copied first to keep them alongside the new one.
                List<DynamicGroup> lstViews = new List<DynamicGroup>(objDataBase.Views);
                lstViews.Add(objView);
                objDataBase.UpdateViews(lstViews);
                DynamicGroup objStored = ((List<DynamicGroup>)new List<DynamicGroup>(objDataBase.Views)).Find(v => v.Name == "Rule");
                Assert.Equal(new[] { "Site 1 V", "Site 2" }, Matches(objStored));

                // Opening again reads the views back from storage. Equal Statement.ToString output
                // shows that the saved statement round-trips.
                objTest.Open();
                DynamicGroup objRead = new List<DynamicGroup>(objTest.DataBase.Views).Find(v => v.Name == "Rule");
                Assert.Equal(objStored.Statement.ToString(), objRead.Statement.ToString());
                Assert.Equal(new[] { "Site 1 V", "Site 2" }, Matches(objRead));

                DynamicGroup objRenamed = objStored.DeepCopy();
                objRenamed.Name = "Renamed";
                // The list holds only the renamed copy, so the sample's Family A view is dropped.
                // The copy is reported as a rename of Rule, not as a removal and an add.
                objDataBase.UpdateViews(new List<DynamicGroup> { objRenamed });
                Assert.Equal(new[] { "added Rule", "removed Family A", "renamed Rule>Renamed" }, lstEvents.ToArray());
                Assert.True(objDataBase.ViewExists(objRenamed));
                // RemoveView and AddView return true only when they change the set, so repeating
                // either call returns false.
                Assert.True(objDataBase.RemoveView(objRenamed));
                Assert.False(objDataBase.RemoveView(objRenamed));
                Assert.True(objDataBase.AddView(objRenamed));
                Assert.False(objDataBase.AddView(objRenamed));

                // Views without a statement match no site and are read back.
                objRenamed = objRenamed.ShallowCopy();
                // The statement is cleared on a shallow copy, so the view keeps the name Renamed
                // but has no condition.
                objRenamed.Statement = null;
                objDataBase.UpdateViews(new List<DynamicGroup> { objRenamed, new DynamicGroup("Empty") });
                // Views[0] is the Renamed view, and with a null statement it matches nothing.
                Assert.Empty(objDataBase.Views[0].MatchingSites);
                objTest.Open();
                // Neither view has a statement after the reopen, and they keep the order in which
                // they were passed to UpdateViews.
                Assert.Equal(new[] { "Renamed False", "Empty False" }, new List<DynamicGroup>(objTest.DataBase.Views).ConvertAll(v => v.Name + " " + v.HasStatement).ToArray());
            }
        }

        [Fact]
        public void A_child_statement_keeps_its_right_hand_statements_after_a_reopen()
        {
            using (TestDatabase objTest = new TestDatabase())
            {
                SampleDatabase.Write(objTest);
                DataBase objDataBase = objTest.Open();
                // Family A and (a site ID starting with "S-" or the name "Site 2").
                DynamicGroup objView = new DynamicGroup("Nested");
                objView.Statement = Rule(FieldType.LoggerType, OperationType.Equals, false, "Family A");
                Statement objGroup = Rule(FieldType.SiteID, OperationType.StartsWith, false, "S-");
                objGroup.OrElse(Rule(FieldType.SiteName, OperationType.Equals, false, "Site 2"));
                objView.Statement.AndAlso(objGroup, true);
                objDataBase.UpdateViews(new List<DynamicGroup> { objView });
                // The matches are taken from the live database so they can be compared after the
                // reopen, without fixing an expected list.
                string[] astrBefore = Matches(new List<DynamicGroup>(objDataBase.Views)[0]);

                objTest.Open();
                Assert.Equal(astrBefore, Matches(new List<DynamicGroup>(objTest.DataBase.Views)[0]));
            }
        }

        [Fact]
        public void Every_operation_has_a_plain_and_an_inverse_form()
        {
            foreach (OperationType eType in Enum.GetValues(typeof(OperationType)))
            {
                // A lowercase name still parses to its type, and parsing with false gives an
                // operation that is not inverted.
                Assert.Equal(eType, Operation.Parse(eType.ToString().ToLower(), true).OperationType);
                Assert.False(Operation.Parse(eType.ToString(), false).InverseOperation);
            }
            // There is only a SiteID value, and it is empty. SiteName is left out on purpose.
            List<FieldValue> lstValues = new List<FieldValue> { new FieldValue(Field.GetField(FieldType.SiteID), "") };
            bool blnMatch;
            // The inverse of IsEmpty on an empty ID is false.
            Rule(FieldType.SiteID, OperationType.IsEmpty, true, "").ExecuteStatement(lstValues, out blnMatch);
            Assert.False(blnMatch);
            // Contains on SiteName, which has no value here, still yields false when inverted. A
            // missing field does not become a match through negation.
            Rule(FieldType.SiteName, OperationType.Contains, true, "x").ExecuteStatement(lstValues, out blnMatch);
            Assert.False(blnMatch);
        }
    }
}
