/*
 * Persists a site tree and a set of views to one XML file in the database folder, and rebuilds
 * both from that file. SaveFileStructure writes a Views section, where each view's statement tree
 * becomes nested Statement elements, and then a Tree section. In the Tree section, groups,
 * sub-groups and sites become elements through SaveFileStructurePWObject, which db.RecurseObjects
 * calls with a start or end flag. LoadFileStructure reads the file with one forward reader, and
 * its helpers read nested parts through subtree readers on that same reader. Once the whole file
 * is read, the sites are tested against the views by RunViewMatch, and each object in the database
 * tree then loads its own configuration file.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using DalleRex.CommonData;
using System.Collections.Generic;
using DalleRex.DataBaseLibrary.DynamicGroups;
using DalleRex.CommonLib;

namespace DalleRex.DataBaseLibrary
{
    public class FileStructure
    {
        /// <summary>
        /// Name of the structure file inside the database folder. Saving writes a temporary file
        /// first and renames it to this name.
        /// </summary>
        public const string XML_FILE_STRUCTURE = "FileStructure.xml";

        /// <summary>
        /// Element and attribute names shared by saving and loading. Changing one means files
        /// written earlier no longer match on load.
        /// </summary>
        internal const string FS_VERSION = "version";
        internal const string FS_ROOT = "PWFSML";
        internal const string FS_TREE = "Tree";
        internal const string FS_GROUP = "Group";
        internal const string FS_SUBGROUP = "Sub_Group";
        internal const string FS_SITE = "Site";
        internal const string FS_FAMILY = "loggerfamily";
        internal const string FS_ID = "id";
        internal const string FS_PHONENUMBER = "phonenumber";
        internal const string FS_SERIALNUMBER = "serialnumber";
        internal const string FS_SITEID = "siteid";
        internal const string FS_EXPANDED = "expanded";

        /// <summary>
        /// Names for views and statements. Statement elements nest to mirror the statement tree.
        /// </summary>
        internal const string FS_Views = "Views";
        internal const string FS_View = "View";
        internal const string FS_Statement = "Statement";
        internal const string FS_NAME = "Name";
        internal const string FS_Field = "Field";
        internal const string FS_Operation = "Operation";
        internal const string FS_Criteria = "Criteria";
        internal const string FS_BasicOperation = "BasicOperation";
        internal const string FS_Inverse = "Inverse";

        /// <summary>
        /// Fixed format version written on the root element. The value 4.0 formats as "4", which
        /// the loader's Int32.TryParse reads back as 4.
        /// </summary>
        public double Version { get { return 4.0; } }
        /// <summary>
        /// Written as the default namespace attribute of the root element.
        /// </summary>
        private string m_strXmlNs = "http://www.valmebex.example/dallerex/1.00";

        public FileStructure()
        {
        }

        /// <summary>
        /// Handler for db.RecurseObjects. With bPWObjectStart true it opens an element named after
        /// the object type (Group, Sub_Group or Site) and writes the object's name and expanded
        /// state; with false it closes that element, so start and end calls must pair up for the
        /// XML to stay balanced. Other object types write nothing, and the return value is always
        /// null.
        /// </summary>
        private PWObject SaveFileStructurePWObject(PWObject a_objPWObject, object a_objXMLTextWriter, bool bPWObjectStart)
        {
            switch (a_objPWObject.DataObjectType)
            {
                case ObjectType.Group:
                case ObjectType.Sub_Group:
                    {
                        // The cast throws InvalidCastException if anything other than an
                        // XmlTextWriter was handed to RecurseObjects.
                        XmlTextWriter xmlTextWriter = (XmlTextWriter)a_objXMLTextWriter;

                        if (bPWObjectStart == true)
                        {
                            xmlTextWriter.WriteStartElement(a_objPWObject.DataObjectType.ToString());

                            xmlTextWriter.WriteAttributeString(FS_ID, a_objPWObject.Name);
                            // bool.ToString gives "True" or "False", which Boolean.Parse accepts
                            // on load.
                            xmlTextWriter.WriteAttributeString(FS_EXPANDED, a_objPWObject.IsExpanded.ToString());
                        }
                        else
                        {
                            xmlTextWriter.WriteEndElement();
                        }
                    }
                    break;
                case ObjectType.Site:
                    {
                        XmlTextWriter xmlTextWriter = (XmlTextWriter)a_objXMLTextWriter;

                        if (bPWObjectStart == true)
                        {
                            xmlTextWriter.WriteStartElement(a_objPWObject.DataObjectType.ToString());
                            xmlTextWriter.WriteAttributeString(FS_ID, a_objPWObject.Name);
                            xmlTextWriter.WriteAttributeString(FS_EXPANDED, a_objPWObject.IsExpanded.ToString());

                            // Sites also store the four fields RunViewMatch compares, and AddSite
                            // turns a missing one back into "".
                            xmlTextWriter.WriteAttributeString(FS_FAMILY, a_objPWObject.LoggerFamily);
                            xmlTextWriter.WriteAttributeString(FS_PHONENUMBER, a_objPWObject.PhoneNumber);
                            xmlTextWriter.WriteAttributeString(FS_SERIALNUMBER, a_objPWObject.SerialNumber);
                            xmlTextWriter.WriteAttributeString(FS_SITEID, a_objPWObject.SiteID);
                        }
                        else
                        {
                            xmlTextWriter.WriteEndElement();
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when db has no root object. Otherwise it creates the folder if needed,
        /// writes the whole structure to TempFileStructure.xml, and only then replaces
        /// FileStructure.xml, so an exception while writing leaves the previous file in place.
        /// </summary>
        internal void SaveFileStructure(string databaseLocation, DataBase db)
        {
            if (db.RootPWObject != null)
            {
                if (!Directory.Exists(databaseLocation))
                {
                    Directory.CreateDirectory(databaseLocation);
                }
                string tempfile = Path.Combine(databaseLocation, "TempFileStructure.xml");
                XmlTextWriter writer = new XmlTextWriter(tempfile, null);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement(FS_ROOT);
                // Writing "xmlns" as an attribute sets the default namespace on the root element.
                writer.WriteAttributeString("xmlns", m_strXmlNs);
                writer.WriteAttributeString(FS_VERSION, Version.ToString());

                // Views come first in the file. The loader links sites to views only after the
                // whole file is read, so this order does not affect matching.
                writer.WriteStartElement(FS_Views);
                foreach (var view in db.Views)
                {
                    writer.WriteStartElement(FS_View);
                    writer.WriteAttributeString(FS_ID, view.ID.ToString());
                    writer.WriteAttributeString(FS_NAME, view.Name);
                    writer.WriteAttributeString(FS_EXPANDED, view.IsExpanded.ToString());
                
                    // A view with no statement is written as an empty View element and later loads
                    // with a null Statement.
                    if (view.Statement != null)
                    {
                        // This top statement has no BasicOperation attribute, so AddStatements
                        // takes it as the root without joining it to anything.
                        writer.WriteStartElement(FS_Statement);
                        writer.WriteAttributeString(FS_Field, view.Statement.SelectedField.FieldType.ToString());
                        writer.WriteAttributeString(FS_Operation, view.Statement.SelectedOperation.OperationType.ToString());
                        writer.WriteAttributeString(FS_Inverse, view.Statement.SelectedOperation.InverseOperation.ToString());
                        writer.WriteAttributeString(FS_Criteria, view.Statement.Criteria);
                        SaveChildStatements(writer, view.Statement.ChildStatements);
                        writer.WriteEndElement();
                        // Right-hand statements go after the top Statement closes, as its siblings
                        // inside View, each carrying a BasicOperation. On load, AddStatements
                        // joins them to the root with AndAlso or OrElse.
                        SaveChildStatements(writer, view.Statement.RightHandStatements);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement(FS_TREE);
                writer.WriteAttributeString(FS_EXPANDED, db.RootPWObject.IsExpanded.ToString());
                // Writes the group, sub-group and site elements under Tree, starting from the root
                // object.
                db.RecurseObjects(new RecurseObjectsHandler(SaveFileStructurePWObject), db.RootPWObject, writer, true);
                writer.WriteEndElement();
                
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
                
                // The old file is deleted before the move, because File.Move throws when the
                // destination already exists.
                string newfile = Path.Combine(databaseLocation, XML_FILE_STRUCTURE);
                if (File.Exists(newfile))
                {
                    File.Delete(newfile);
                }
                File.Move(tempfile, newfile);
            }
        }

        /// <summary>
        /// Each child Statement element carries its BasicOperation and nests its own children,
        /// then its right-hand statements, inside it.
        /// </summary>
        private static void SaveChildStatements(XmlTextWriter tw, IEnumerable<StatementOperation> children)
        {
            foreach (var operation in children)
            {
                tw.WriteStartElement(FS_Statement);
                tw.WriteAttributeString(FS_Field, operation.Statement.SelectedField.FieldType.ToString());
                tw.WriteAttributeString(FS_Operation, operation.Statement.SelectedOperation.OperationType.ToString());
                tw.WriteAttributeString(FS_Inverse, operation.Statement.SelectedOperation.InverseOperation.ToString());
                tw.WriteAttributeString(FS_Criteria, operation.Statement.Criteria);
                // Tells AddChildStatements whether to attach this statement to its parent with
                // AndAlso or OrElse.
                tw.WriteAttributeString(FS_BasicOperation, operation.BasicOperation.ToString());
                SaveChildStatements(tw, operation.Statement.ChildStatements);
                SaveRightHandStatements(tw, operation);
                tw.WriteEndElement();
            }
        }

        /// <summary>
        /// Each right-hand statement becomes an element with its children nested. From here
        /// recursion follows only ChildStatements.
        /// </summary>
        private static void SaveRightHandStatements(XmlTextWriter tw, StatementOperation operation)
        {
            foreach (var rhs in operation.Statement.RightHandStatements)
            {
                tw.WriteStartElement(FS_Statement);
                tw.WriteAttributeString(FS_Field, rhs.Statement.SelectedField.FieldType.ToString());
                tw.WriteAttributeString(FS_Operation, rhs.Statement.SelectedOperation.OperationType.ToString());
                tw.WriteAttributeString(FS_Inverse, rhs.Statement.SelectedOperation.InverseOperation.ToString());
                tw.WriteAttributeString(FS_Criteria, rhs.Statement.Criteria);
                tw.WriteAttributeString(FS_BasicOperation, rhs.BasicOperation.ToString());
                SaveChildStatements(tw, rhs.Statement.ChildStatements);
                tw.WriteEndElement();
            }
        }

        /// <summary>
        /// Optionally empties pwRoot first and sends the add event for it. If the file exists, it
        /// reads the Site, Group, Views, root and Tree elements, matches the loaded sites to the
        /// loaded views, and hands the tree to db.AddPWObjectTree; if not, it writes a new file
        /// from db. The views and sites lists start empty, so with no file both come back empty.
        /// </summary>
        internal StructureInfo LoadFileStructure(bool a_bClearDatabase, PWObject pwRoot, string databaseLocation, DataBase db)
        {
            List<DynamicGroup> views = new List<DynamicGroup>();
            List<PWObject> matchingSites = new List<PWObject>();
            string filePath = Path.Combine(databaseLocation, XML_FILE_STRUCTURE);            
            int nVersion = 0;
            FileStream fs = null;
            XmlReader xmlReader = null;

            try
            {
                // Clearing happens before the file check, so a clear with no file present leaves
                // pwRoot empty.
                if (a_bClearDatabase == true)
                {
                    pwRoot.Children.Clear();
                    db.SendAddPWObjectEvent(pwRoot, null, true);
                }

                //now load from the file
                if (File.Exists(filePath))
                {
                    // FileShare.Read lets others read the file while it is open here, but not
                    // write to it.
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    xmlReader = XmlReader.Create(fs);
                    bool bRead = true;
                    while (bRead == true)
                    {
                        try
                        {
                            bRead = xmlReader.Read();
                        }
                        catch
                        {
                            // ReadOuterXml moves past the node that failed, so the loop can go on
                            // with the next one.
                            xmlReader.ReadOuterXml();
                            // A reader left in the error state reads no further, so the error
                            // goes to the handler below.
                            if (xmlReader.ReadState == ReadState.Error)
                            {
                                throw;
                            }
                            bRead = true;
                            continue;
                        }

                        // Only element starts are dispatched; end elements, text and other nodes
                        // are passed over.
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            switch (xmlReader.Name)
                            {
                                case FS_SITE:
                                    {
                                        // Only a Site met directly by this loop lands here. Sites
                                        // inside a Group are read by AddGroup through the same
                                        // reader, which leaves the loop past the group's end.
                                        matchingSites.Add(AddSite(xmlReader, pwRoot));
                                        break;
                                    }
                                case FS_GROUP:
                                    matchingSites.AddRange(AddGroup(xmlReader, pwRoot));
                                    break;
                                case FS_Views:
                                    // A second Views element would replace the views read from the
                                    // first.
                                    views = AddViews(xmlReader);
                                    break;
                                case FS_ROOT:
                                    {
                                        string strValue;

                                        strValue = xmlReader.GetAttribute(FS_EXPANDED);
                                        if (strValue != null)
                                        {
                                            // Boolean.Parse accepts true or false in any case.
                                            // Other text throws FormatException, which ends the
                                            // load through the general handler below.
                                            pwRoot.IsExpanded = System.Boolean.Parse(strValue);
                                        }

                                        strValue = xmlReader.GetAttribute(FS_VERSION);
                                        // On a missing or non-integer value, TryParse leaves
                                        // nVersion at 0.
                                        System.Int32.TryParse(strValue, out nVersion);

                                        break;
                                    }
                                case FS_TREE:
                                    {
                                        // A missing expanded attribute makes Boolean.Parse throw
                                        // ArgumentNullException, which the general handler turns
                                        // into a FatalDataBaseException.
                                        pwRoot.IsExpanded = Boolean.Parse(xmlReader.GetAttribute(FS_EXPANDED));
                                        break;
                                    }
                            }

                        }
                    }

                    xmlReader.Close();
                    fs.Close();

                    // With remove false, matching only adds sites to views and takes out sites
                    // that no longer match; the returned flag is not used here.
                    RunViewMatch(views, matchingSites, false);

                    db.AddPWObjectTree(pwRoot);
                }
                else
                {
                    //Reconstruct the user file
                    SaveFileStructure(databaseLocation, db);
                }
            }
            catch (XmlException xmle)
            {
                // The file is closed, then copied to .backup, overwriting any older copy, before
                // it is deleted.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    fs.Close();
                }
                File.Copy(filePath, filePath + ".backup", true);
                File.Delete(filePath);

                // The log entry carries the path, the root object and the full exception, while
                // the user sees only the path. The method then goes on to LoadSites and returns
                // whatever was read before the error.
                ApplicationLog.Instance.Error(new Exception(String.Format("{0}: {1},{2},{3}", Language.srFailedToLoad, filePath,
                                                                          pwRoot, xmle)));
                ModelessMessageBox.Show(String.Format("{0}: {1}", Language.srFailedToLoad, filePath));
            }
            catch (Exception ex)
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    fs.Close();
                }
                ModelessMessageBox.Show("LoadFileStructure\r\n"+ex.Message);
                // Any other failure, including a malformed Guid, boolean or enum name in the file,
                // is shown and rethrown as FatalDataBaseException, so LoadSites does not run.
                throw new FatalDataBaseException(String.Format("{0} {1}", Language.srGeneralError, ex.ToString()));
            }

            // Runs after a loaded, missing or discarded file alike, and walks db.RootPWObject
            // rather than pwRoot.
            LoadSites(db);
            return new StructureInfo(views, matchingSites);
        }

        /// <summary>
        /// Single-site form that wraps the site in a one-element list.
        /// </summary>
        internal static bool RunViewMatch(List<DynamicGroup> dynamicGroups, PWObject site, bool remove)
        {
            return RunViewMatch(dynamicGroups, new List<PWObject>(){site}, remove);
        }

        /// <summary>
        /// Tests each site against every view using logger family, phone number, serial number,
        /// site ID and name. A match adds the site to a view that lacks it, and a non-match removes
        /// it from a view that has it; either change makes the result true. A view without a
        /// statement matches no site. With remove set, a matching member is also taken out, but
        /// that alone leaves the result false.
        /// </summary>
        internal static bool RunViewMatch(List<DynamicGroup> dynamicGroups, List<PWObject> sites, bool remove)
        {
            bool matchfound = false;
            sites.ForEach(pwsite =>
                              {
                                  // The site's values for the five fields a view statement can
                                  // test. The same list is passed to every view's
                                  // ExecuteStatement.
                                  var fieldValues = new List<FieldValue>
                                                        {
                                                            new FieldValue(Field.GetField(FieldType.LoggerType),
                                                                           pwsite.LoggerFamily),
                                                            new FieldValue(Field.GetField(FieldType.PhoneNumber),
                                                                           pwsite.PhoneNumber),
                                                            new FieldValue(Field.GetField(FieldType.SerialNumber),
                                                                           pwsite.SerialNumber),
                                                            new FieldValue(Field.GetField(FieldType.SiteID),
                                                                           pwsite.SiteID),
                                                            new FieldValue(Field.GetField(FieldType.SiteName),
                                                                           pwsite.Name)
                                                        };

                                  dynamicGroups.ForEach(view =>
                                    {
                                        bool match = false;
                                        if (view.HasStatement)
                                        {
                                            // For a view without a statement, match stays false,
                                            // so such a view drops any site it holds.
                                            view.Statement.ExecuteStatement(fieldValues, out match);
                                        }
                                        // Example: a site that matches view V and is not yet in
                                        // V.MatchingSites is added, and the result becomes true.
                                        // On a second run the site matches again, is already
                                        // present, and leaves the result false.
                                        if (match && !view.MatchingSites.Contains(pwsite))
                                        {
                                            matchfound = true;
                                            view.MatchingSites.Add(pwsite);
                                        }
                                        else if (!match && view.MatchingSites.Contains(pwsite))
                                        {
                                            matchfound = true;
                                            view.MatchingSites.Remove(pwsite);
                                        }
                                        else if (remove)
                                        {
                                            // Reached only when match equals membership; this test
                                            // keeps the case where both are true.
                                            if (match && view.MatchingSites.Contains(pwsite))
                                            {
                                                view.MatchingSites.Remove(pwsite);
                                            }
                                        }
                                    });
                              });

            return matchfound;
        }

        /// <summary>
        /// Reads the Views element's subtree and builds one DynamicGroup per View element, with its
        /// stored ID, name and expanded state. Each view's statements come from AddStatements,
        /// which consumes the rest of that View element.
        /// </summary>
        private static List<DynamicGroup> AddViews(XmlReader xmlReader)
        {
            var result = new List<DynamicGroup>();
            var subtree = xmlReader.ReadSubtree();
            
            while (subtree.Read())
            {
                // Reading the subtree moves the shared xmlReader, so xmlReader.NodeType is the
                // type of the node that subtree has just read.
                if (xmlReader.NodeType == XmlNodeType.Element && subtree.Name == FS_View)
                {
                    // new Guid throws FormatException on a malformed id, which ends the load as a
                    // fatal error.
                    var dynamicView = new DynamicGroup(new Guid(subtree.GetAttribute(FS_ID)), subtree.GetAttribute(FS_NAME));
                    dynamicView.IsExpanded = Boolean.Parse(subtree.GetAttribute(FS_EXPANDED));
                    dynamicView.Statement = AddStatements(xmlReader);
                    result.Add(dynamicView);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the subtree of the element xmlReader is on (a View here) and returns the root
        /// statement, or null when no Statement element is inside. Example: a View holding
        /// Statement A, then Statement B with BasicOperation And, returns A after A.AndAlso(B).
        /// </summary>
        private static Statement AddStatements(XmlReader xmlReader)
        {
            Statement result = null;
            var subtree = xmlReader.ReadSubtree();
            while (subtree.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && subtree.Name == FS_Statement)
                {
                    var statement = new Statement(Field.Parse(subtree.GetAttribute(FS_Field)),
                                                  Operation.Parse(subtree.GetAttribute(FS_Operation), Boolean.Parse(subtree.GetAttribute(FS_Inverse))),
                                                  subtree.GetAttribute(FS_Criteria));
                    // The first Statement found becomes the root; later ones at this level are
                    // joined to it.
                    if (result == null)
                    {
                        result = statement;
                    }
                    var bo = subtree.GetAttribute(FS_BasicOperation);
                    if (bo != null)
                    {
                        // The parse ignores case, and an unknown name throws. A known value other
                        // than And or Or joins nothing, but the statement's children are still
                        // read below.
                        var op = (BasicOperationType) Enum.Parse(typeof (BasicOperationType), bo, true);
                        if (op == BasicOperationType.And)
                        {
                            result.AndAlso(statement);
                        }
                        else if (op == BasicOperationType.Or)
                        {
                            result.OrElse(statement);
                        }
                    }
                    // Reads this statement's nested children and leaves the reader at its end, so
                    // this loop does not meet them again.
                    AddChildStatements(subtree, statement);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the subtree of the Statement element xmlReader is on and attaches each nested
        /// Statement to parent according to its BasicOperation, passing true as the second
        /// argument. Each attached child is then read the same way for its own children.
        /// </summary>
        private static void AddChildStatements(XmlReader xmlReader, Statement parent)
        {
            Statement result = null;
            var subtree = xmlReader.ReadSubtree();
            // The first Read lands on the parent element itself, so the loop sees only what is
            // nested inside it.
            subtree.Read();
            while (subtree.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && subtree.Name == FS_Statement)
                {
                    result = new Statement(Field.Parse(subtree.GetAttribute(FS_Field)),
                                                  Operation.Parse(subtree.GetAttribute(FS_Operation), Boolean.Parse(subtree.GetAttribute(FS_Inverse))),
                                                  subtree.GetAttribute(FS_Criteria));
                    var bo = subtree.GetAttribute(FS_BasicOperation);
                    if (bo != null)
                    {
                        var op = (BasicOperationType) Enum.Parse(typeof (BasicOperationType), bo, true);
                        if (op == BasicOperationType.And)
                        {
                            parent.AndAlso(result, true);
                        }
                        else if (op == BasicOperationType.Or)
                        {
                            parent.OrElse(result, true);
                        }
                        // Recursion consumes the child's subtree, so the child's own statements
                        // attach to it and not to parent.
                        AddChildStatements(subtree, result);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Sub_Group node under parent from the id and expanded attributes, then adds
        /// every Site element inside it. Returns only the sites, not the sub-group node.
        /// </summary>
        private static List<PWObject> AddSubGroup(XmlReader xmlReader, PWObject parent)
        {
            List<PWObject> pwObjects = new List<PWObject>();
            PWObject node = PWObject.Create(ObjectType.Sub_Group, xmlReader.GetAttribute(FS_ID), parent, Boolean.Parse(xmlReader.GetAttribute(FS_EXPANDED)));

            XmlReader subtree = xmlReader.ReadSubtree();
            while (subtree.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && subtree.Name == FS_SITE)
                {
                    pwObjects.Add(AddSite(subtree, node));
                }
            }

            return pwObjects;
        }

        /// <summary>
        /// Works like AddSubGroup one level up. Site elements get this group as parent, and
        /// Sub_Group elements go to AddSubGroup, which reads their whole subtree so their sites are
        /// not met again here.
        /// </summary>
        private static List<PWObject> AddGroup(XmlReader xmlReader, PWObject parent)
        {
            List<PWObject> pwObjects = new List<PWObject>();
            PWObject node = PWObject.Create(ObjectType.Group, xmlReader.GetAttribute(FS_ID), parent, Boolean.Parse(xmlReader.GetAttribute(FS_EXPANDED)));

            XmlReader subtree = xmlReader.ReadSubtree();
            while (subtree.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (subtree.Name == FS_SITE)
                    {
                        pwObjects.Add(AddSite(subtree, node));
                    }
                    if (subtree.Name == FS_SUBGROUP)
                    {
                        pwObjects.AddRange(AddSubGroup(subtree, node));
                    }
                }
            }

            return pwObjects;
        }

        /// <summary>
        /// Creates a site node under parent. Missing text attributes become "", but expanded must
        /// be present and read true or false in any case; otherwise Boolean.Parse throws and the
        /// whole load ends as a fatal error.
        /// </summary>
        private static PWObject AddSite(XmlReader xmlReader, PWObject parent)
        {
            PWObject node = PWObject.Create(ObjectType.Site, xmlReader.GetAttribute(FS_ID), parent);

            string str = xmlReader.GetAttribute(FS_FAMILY);
            node.LoggerFamily = (str == null) ? "" : str;

            str = xmlReader.GetAttribute(FS_PHONENUMBER);
            node.PhoneNumber = (str == null) ? "" : str;

            str = xmlReader.GetAttribute(FS_SERIALNUMBER);
            node.SerialNumber = (str == null) ? "" : str;

            str = xmlReader.GetAttribute(FS_SITEID);
            node.SiteID = (str == null) ? "" : str;

            node.IsExpanded = Boolean.Parse(xmlReader.GetAttribute(FS_EXPANDED));

            return node;
        }

        /// <summary>
        /// Result of LoadFileStructure: the views read and the sites read from the file, already
        /// matched against each other.
        /// </summary>
        public class StructureInfo
        {
            public List<DynamicGroup> Views { get; private set; }
            public List<PWObject> Sites { get; private set; }

            public StructureInfo(List<DynamicGroup> views, List<PWObject> sites)
            {
                Views = views;
                Sites = sites;
            }
        }

        /// <summary>
        /// Walks the whole tree under db.RootPWObject depth first, parent before children, and lets
        /// each object read its own configuration file if it has one.
        /// </summary>
        private void LoadSites(DataBase db)
        {
            LoadSites(db.RootPWObject.Children, db);
        }

        private void LoadSites(ArrayList children, DataBase db)
        {
            foreach (PWObject pwObject in children)
            {
                LoadSite(pwObject, db);
                LoadSites(pwObject.Children, db);
            }
        }

        private void LoadSite(PWObject pwObject, DataBase db)
        {
            // The path is derived from the object's name; an object with no file on disk is
            // skipped.
            string file = db.GetConfigDataFilePath(pwObject.Name, false);
            if (File.Exists(file))
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities the document
                    // refers to.
                    document.XmlResolver = null;
                    document.Load(file);
                    pwObject.OnLoad(document);
                }
                catch (XmlException xmle)
                {
                    // Same recovery as for the structure file: keep a .backup copy, delete the bad
                    // file, log the error and tell the user, then go on with the next object.
                    // Exceptions other than XmlException are not caught here.
                    File.Copy(file, file + ".backup", true);
                    File.Delete(file);

                    ApplicationLog.Instance.Error(new Exception(String.Format("{0}: {1},{2},{3}", Language.srFailedToLoad, file,
                                                                              pwObject.PhoneNumber, xmle)));
                    ModelessMessageBox.Show(String.Format("{0}: {1}", Language.srFailedToLoad, file));
                }
            }
        }
    }
}
