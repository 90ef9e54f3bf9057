/*
 * Holds the in-memory tree of PWObject nodes under a single Database root and answers queries
 * about it. Lookups walk the tree recursively, children before parent, so the first match returned
 * is the deepest one found first. Site names must be unique across the whole tree, while other
 * object types need only be unique among siblings. Several operations also touch disk: removal
 * deletes files or folders, and the serial and phone number de-duplication rewrites other sites'
 * XML config files through the owning DataBase.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DalleRex.CommonData;
using DalleRex.CommonLib;

namespace DalleRex.DataBaseLibrary
{
    public sealed class DatabaseManager
    {
        #region Member variables

        // Main database object
        DataBase m_DataBase;

        bool m_bRequiresUpgrade;

        internal DatabaseManager ( DataBase a_DB )
        {
            this.m_DataBase = a_DB;
            // m_RootPWObject already exists here because field initializers run before the
            // constructor body.
            this.m_RootPWObject.IsExpanded = true;
        }

        #endregion

        #region Database objects

        public DataBase Database { get { return m_DataBase; } }

        //Returns a list containing all site objects
        public List<PWObject> Sites
        {
            get
            {
                List<PWObject> objects = new List<PWObject>();
                // GetObjects walks the tree in post-order, so each site appears after any matching
                // descendants. The list is rebuilt on every property read.
                GetObjects ( this.Root , objects, ObjectType.Site );
                return objects;
            }
        }

        //Returns a list containing all eventdata objects
        public List<PWObject> EventData
        {
            get
            {
                List<PWObject> objects = new List<PWObject>();
                GetObjects ( this.Root , objects, ObjectType.EventData );
                return objects;
            }
        }

        /// <summary>
        /// This is a fresh root created per manager, with no parent. Assigning Root replaces the
        /// whole tree that every lookup walks.
        /// </summary>
        PWObject m_RootPWObject = PWObject.Create(ObjectType.Database, "Database", null);
        public PWObject Root {
            get { return m_RootPWObject; }
            set { m_RootPWObject = value; } }
        #endregion

        #region PWObject Creation

        // Create a PWObject and return the object
        public PWObject CreatePWObject ( string strName , ObjectType ePWObjectType , PWObject objParentPWObject )
        {
            // Create the BasePWObject
            PWObject objPWObject = null;

            // Returns null, rather than throwing, when a same-named object of that type already
            // exists. For sites the name is checked across the whole tree; for other types only
            // among the parent's children.
            if ( !ObjectExists ( strName , ePWObjectType , objParentPWObject ) )
                objPWObject = PWObject.Create(ePWObjectType, strName, objParentPWObject);

            return objPWObject;
        }

        // Add a PWObject, while creating the data object at the correct place in the database
        public void AddPWObjectToManager ( PWObject a_objPWObject )
        {
            // Don't attempt to add objects that already exist under the parent (sites: in the system)
            if ( !ObjectExists ( a_objPWObject.Name , a_objPWObject.DataObjectType , a_objPWObject.Parent ) )
                a_objPWObject.Parent.Children.Add ( a_objPWObject );
        }
        #endregion
        public PWObject FindSiteFromChild(PWObject childPW)
        {
            // The search starts at the parent, so passing a site itself returns the nearest site
            // above it, or null.
            PWObject parentPW = childPW.Parent;

            while (parentPW != null)
            {
                if (parentPW.DataObjectType == ObjectType.Site)
                    return parentPW;

                parentPW = parentPW.Parent;
            }

            return null;
        }

        #region General database functions
        // Infor on whether an object can be added using the add menu
        public bool CanAddObject ( PWObject objParentPWObject , ObjectType eChildObjectType )
        {

            // This relies on the ObjectType enum being declared in hierarchy order. The child must
            // be deeper than both Database and the parent, and the parent may be no deeper than
            // Site. So nothing can be added under objects below a site.
            if ( eChildObjectType > ObjectType.Database && 
                eChildObjectType > objParentPWObject.DataObjectType &&
                !( objParentPWObject.DataObjectType > ObjectType.Site ))
            {
                return true;
            }
            return false;
        }

        // Function to determine if an objects exists based upon the pwobject
        public Boolean ObjectExists(PWObject pwObject)
        {
            // Calls the private string-path overload with an empty path. That searches from Root
            // across the whole tree by name and type, ignoring the object's actual parent and
            // identity.
            if ( FindObject ( pwObject.Name , pwObject.DataObjectType , null, "") == null )
                return false;

            return true;
        }

        // Function to determine if an objects exists
        public Boolean ObjectExists ( String strName, ObjectType ePWObjectType, PWObject objParentPWObject )
        {
            Boolean blnExists = false;
            if ( ePWObjectType != ObjectType.Site )
            {

                // A null parent means the top level directly under Root. Only direct children are
                // checked, not deeper descendants.
                if ( objParentPWObject == null )
                    objParentPWObject = Root;

                foreach ( PWObject compareObject in objParentPWObject.Children )
                {
                    // ToUpper gives a case-insensitive match. For example, "North-1" and "NORTH-1"
                    // count as the same.
                    if ( compareObject.DataObjectType == ePWObjectType && compareObject.Name.ToUpper() == strName.ToUpper() )
                    {
                        blnExists = true;
                        break;
                    }
                }
            }
            else
            {
                // Sites are checked globally. The false argument means the lookup never creates an
                // object.
                blnExists = !(FindObject(strName, ePWObjectType, null, false) == null);
            }
            return blnExists;
        }

        // Find an object in the database manager
        public PWObject FindObject ( String strName , ObjectType eObjectType , PWObject a_objParentPWObject , Boolean bCreateIfDoesntExist )
        {
            return FindObject(strName, eObjectType, a_objParentPWObject, bCreateIfDoesntExist, "");
        }

        public PWObject FindObject(String strName, ObjectType eObjectType, PWObject a_objParentPWObject, Boolean bCreateIfDoesntExist, String strPath)
        {
            PWObject objPWObject = FindObject(strName, eObjectType, a_objParentPWObject, strPath);

            if (objPWObject == null)
            {
                if (bCreateIfDoesntExist)
                {
                    // Only types after Database, up to and including Site, are created on a miss.
                    // For other types, or when CreatePWObject finds a duplicate, null is returned.
                    if (eObjectType > ObjectType.Database && eObjectType <= ObjectType.Site)
                        objPWObject = CreatePWObject(strName, eObjectType, a_objParentPWObject);
                }
            }
            return objPWObject;
        }

        //Function to find 
        PWObject FindObject(String strName, ObjectType eObjectType, PWObject parent, String strPath)
        {
            PWObject ResultObject = null;

            // The Database type always maps to Root, whatever name is given.
            if (eObjectType == ObjectType.Database)
                return Root;

            if (parent == null)
                parent = Root;


            
            // Children are searched first, depth first, and the first non-null match returns at
            // once. Deeper matches therefore win over the current node.
            foreach (PWObject child in parent.Children.ToArray())
            {
                ResultObject = FindObject(strName, eObjectType, child, strPath);

                if (ResultObject != null)
                    return ResultObject;
            }

            // The current node is tested last. The name comparison is case-insensitive.
            ResultObject = CompareObject(parent, strName, eObjectType, false);

            if (ResultObject != null)
            {
                // An empty path disables the path check. Otherwise a name match whose Path
                // differs, ignoring case, is discarded and null is returned for this node.
                if (strPath != "")
                {
                    //Verify the path as well.
                    if (ResultObject.Path.ToUpper() != strPath.ToUpper())
                    {
                        ResultObject = null;
                    }
                    else
                    {
                        return ResultObject;
                    }
                }
            }


            return ResultObject;
        }

        // Functions to compare objects
        PWObject CompareObject ( PWObject pwObject , string strName , ObjectType eType , bool bPWObjectStart )
        {
            PWObject pwReturnObject = null;

            // Both type and name must match; string.Compare with true ignores case.
            if ( pwObject.DataObjectType == eType )
                if ( string.Compare ( pwObject.Name , strName , true ) == 0 )
                    pwReturnObject = pwObject;
            
            return pwReturnObject;		
        }

        // Remove object from a data object 
        public bool RemovePWObjectFromManager ( PWObject a_objPWObject )
        {
            bool bRemoved = false;

            // Don't remove objects that dont exist
            if ( ObjectExists ( a_objPWObject ) )
            {	
                // The existence check is by name and type anywhere in the tree. The object passed
                // in is removed from its own parent's list.
                a_objPWObject.Parent.Children.Remove ( a_objPWObject );
                bRemoved = true;
            }
            return bRemoved;
        }

        public bool RemovePWObject ( PWObject pwObject, String strPath )
        {
            // An empty path skips all disk work, and only the tree node is removed.
            if (strPath.Length > 0)
            {
                if (pwObject.DataObjectType == ObjectType.Site)
                {
                    if (System.IO.Directory.Exists(strPath))
                    {
                        // Only the files directly inside the folder are deleted before the
                        // non-recursive Directory.Delete. A site folder that still has subfolders
                        // makes Directory.Delete throw.
                        String[] files = System.IO.Directory.GetFiles(strPath);

                        foreach (String s in files)
                        {
                            System.IO.File.Delete(s);
                        }

                        System.IO.Directory.Delete(strPath);
                    }
                }
                else
                {
                    if (System.IO.File.Exists(strPath))
                    {
                        // Attributes such as read-only are reset to Normal first, because
                        // File.Delete fails on read-only files.
                        if (System.IO.File.GetAttributes(strPath) != System.IO.FileAttributes.Normal)
                            System.IO.File.SetAttributes(strPath, System.IO.FileAttributes.Normal);

                        System.IO.File.Delete(strPath);
                    }
                }
            }

            // The node's subtree is dropped and the node is detached from its parent. The method
            // returns true whether or not anything existed on disk.
            pwObject.Children.Clear();
            pwObject.Parent.Children.Remove ( pwObject );
            
            return true;
        }
        #endregion

        #region Look ups on sites

        // Collect all objects of the given type below a parent object
        void GetObjects ( PWObject parent , List<PWObject> objects , ObjectType type  )
        {
            // This is a post-order walk. Descendants are added before the parent, and a node of
            // the requested type is added even if it is the root.
            foreach ( PWObject child in parent.Children )
                GetObjects ( child , objects , type );

            if ( type == parent.DataObjectType )
                objects.Add ( parent );
        }

        // Look up sites under a certain logger family
        public ArrayList LookUpFamilySites ( string strFamilyName )
        {
            List<PWObject> sites = Sites;
            ArrayList arrSitesWithFamilyName = new ArrayList();
            foreach ( PWObject site in sites )
                if ( string.Compare ( site.LoggerFamily , strFamilyName , true ) == 0 )
                    arrSitesWithFamilyName.Add ( site );
            return arrSitesWithFamilyName;
        }

        // Look up a specific site based upon its serial number
        public PWObject LookUpSerialNumberSite(string a_strSerialNumber)
        {
            foreach (PWObject pwObject in Sites)
                if (pwObject.SerialNumber.ToLower() == a_strSerialNumber.ToLower())
                    return pwObject;

            return null;
        }

        public List<PWObject> LookUpSerialNumberSites(string a_strSerialNumber)
        {
            List<PWObject> sites = new List<PWObject>();
            foreach (PWObject pwObject in Sites)
                if (pwObject.SerialNumber.ToLower() == a_strSerialNumber.ToLower())
                    sites.Add(pwObject);

            return sites;
        }

        public ArrayList LookUpPhoneNumberSites ( string strPhoneNumber )
        {
            PhoneNumber phoneInput = new PhoneNumber ( strPhoneNumber );
            return LookUpPhoneNumberSites ( phoneInput );
        }

        public ArrayList LookUpPhoneNumberSites ( PhoneNumber phoneNumber )
        {
            // Contain all sites that have a phone number
            ArrayList arrSites =new ArrayList();

            foreach ( PWObject site in Sites )
            {

				// Each stored number is parsed with the caller's dialing code copied over, so both
				// sides are normalised the same way before their international forms are compared.
				if ( new PhoneNumber( site.PhoneNumber ) { SelectedDialingCode = phoneNumber.SelectedDialingCode }.InternationalNumber == phoneNumber.InternationalNumber)
					arrSites.Add ( site );
            }
            return arrSites;
        }
        #endregion 

        #region Validation of names

        public static bool IsValidName ( String strName )
        {
            // An empty name is rejected outright.
            if ( strName.Length == 0 )
                return false;

            String strUpName = strName.ToUpper();

            for ( int i = 0; i < strUpName.Length; i++ )
            {
                // After ToUpper, only ASCII A–Z and 0–9 pass here. Accented letters upper-case to
                // characters outside this range and fall through to the switch.
                if ( ( strUpName[i] >= 'A' && strUpName[i] <= 'Z' )  || //checking for alphabets
                    ( strUpName[i] >= '0' && strUpName[i] <= '9' ) ) //checking for digits
                {
                        continue;
                }
                else
                {
                    // Besides letters and digits, only space, hyphen and underscore are allowed.
                    // For example, "Site_1 A-2" is valid, but "Site.1" fails at the dot.
                    switch ( strUpName[i] )
                    {
                        case ' ' : continue;
                        case '-' : continue;
                        case '_' : continue;
                        default  : return false;
                    }

                }
            }
            return true;
        }
        #endregion

        #region Serial Number and Phone number handling

        /// <summary>
        /// Finds any sites with the same serial number and removes the reference to the serial
        /// number. Used on import to avoid conflicts.
        /// </summary>
        /// <param name="pwSiteWithSerialNumber"></param>
        public void SerialNumberSet(PWObject pwSiteWithSerialNumber)
        {
            if (pwSiteWithSerialNumber.SerialNumber.Length == 0)
                return;

            // The lookup ignores case, but the check below needs an exact match. So "ab12" and
            // "AB12" are found, but only the exact-case duplicate is cleared.
            List<PWObject> sites = LookUpSerialNumberSites(pwSiteWithSerialNumber.SerialNumber);

            foreach (PWObject singleSite in sites)
            {
                if ((singleSite != pwSiteWithSerialNumber) &&
                    (singleSite.SerialNumber == pwSiteWithSerialNumber.SerialNumber))
                {
                    // The config path is tried with false first and falls back to true. If neither
                    // file exists, the document stays empty, nothing is saved, and the site keeps
                    // its serial number.
                    string strFilePath = m_DataBase.GetConfigDataFilePath(singleSite.Name, false);
                    
                    if (!System.IO.File.Exists(strFilePath))
                        strFilePath = m_DataBase.GetConfigDataFilePath(singleSite.Name, true);

                    System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                    // A null resolver stops the loader from fetching external resources such as
                    // DTDs.
                    document.XmlResolver = null;
                    if (System.IO.File.Exists(strFilePath))
                        document.Load(strFilePath);

                    // Only second-level nodes are scanned, meaning children of the document's
                    // top-level nodes. The first Site element ends the inner loop whether or not
                    // it had the attribute.
                    foreach (System.Xml.XmlNode node in document.ChildNodes)
                    {
                        foreach (System.Xml.XmlNode childnode in node)
                        {
                            if (childnode.Name == "Site")
                            {
                                System.Xml.XmlNode loggerConfigNode = childnode["LoggerConfig"];
                                if (loggerConfigNode == null)
                                    break;

                                System.Xml.XmlAttribute attribute = loggerConfigNode.Attributes["SerialNumber"];

                                if (attribute == null)
                                    break;

                                attribute.InnerText = "";

                                // The file is saved before the in-memory serial number is cleared,
                                // so the two change together only when the attribute exists.
                                document.Save(strFilePath);
                                singleSite.SerialNumber = "";
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds any sites with the same phonenumber and removes the reference to the phone
        /// number. Used on import to avoid conflicts.
        /// </summary>
        /// <param name="pwSiteWithPhoneNumber"></param>
        public void PhoneNumberSet(PWObject pwSiteWithPhoneNumber)
        {
            if (String.IsNullOrEmpty(pwSiteWithPhoneNumber.PhoneNumber))
                return;

            // Candidates are matched on normalised international numbers. The exact OriginalNumber
            // check below then narrows them to identical stored strings.
            ArrayList arrSites = LookUpPhoneNumberSites(pwSiteWithPhoneNumber.PhoneNumber);

            foreach (PWObject singleSite in arrSites)
            {
                if (singleSite != pwSiteWithPhoneNumber)
                {
                    PhoneNumber newNumber = new PhoneNumber(singleSite.PhoneNumber);
                    PhoneNumber oldNumber = new PhoneNumber(pwSiteWithPhoneNumber.PhoneNumber);

                    if (newNumber.OriginalNumber == oldNumber.OriginalNumber)
                    {
                        // Sites with IsReferenced set keep their phone number even when it
                        // duplicates the imported one.
                        if (!singleSite.IsReferenced)
                        {
                            // As in SerialNumberSet, the first config path is tried and then the
                            // fallback, and a missing file leaves the number untouched.
                            string strFilePath = m_DataBase.GetConfigDataFilePath(singleSite.Name, false);

                            if (!System.IO.File.Exists(strFilePath))
                                strFilePath = m_DataBase.GetConfigDataFilePath(singleSite.Name, true);

                            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                            document.XmlResolver = null;
                            if (System.IO.File.Exists(strFilePath))
                                document.Load(strFilePath);

                            foreach (System.Xml.XmlNode node in document.ChildNodes)
                            {
                                foreach (System.Xml.XmlNode childnode in node)
                                {
                                    if (childnode.Name == "Site")
                                    {
                                        System.Xml.XmlNode loggerConfigNode = childnode["LoggerConfig"];
                                        if (loggerConfigNode == null)
                                            break;

                                        System.Xml.XmlAttribute attribute = loggerConfigNode.Attributes["PhoneNumber"];

                                        if (attribute == null)
                                            break;

                                        attribute.InnerText = "";

                                        // The file is saved and the in-memory phone number cleared
                                        // only when the PhoneNumber attribute is found.
                                        document.Save(strFilePath);
                                        singleSite.PhoneNumber = "";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

    }
}
