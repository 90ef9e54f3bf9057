/*
 * Keeps a tree of sites, logging functions, setup files and event nodes in step with a folder per
 * site under one database directory, where each site folder holds XML files told apart by compound
 * endings. The host reaches it directly or through Exec, which maps string commands onto the add,
 * query and tree-walk methods. Writes such as AddLoggingFunction, AddEventData and SetConfigData
 * lock on LockObject(), find or create the node through Manager, write the XML, save the file
 * structure and then raise events. PopulateData rebuilds the tree from the saved structure and the
 * site folders, and the dynamic views are matched again after site additions, removals, renames
 * and view updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Threading;

using Microsoft.Win32;

using OpenNETCF.Desktop.Communication;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;
using Valmebex.Utilities;
using DalleRex.DataBaseLibrary.DynamicGroups;
namespace DalleRex.DataBaseLibrary
{	
	/// <summary>
	/// Acts as the host's database plug-in. Its IPlugBI members are implemented explicitly, so they
	/// can only be reached through an IPlugBI reference, which is why LockObject casts this
	/// instance first.
	/// </summary>
	public class DataBase : PlugIn.IPlugBI
    {
        #region enumerations
        /// <summary>
        /// Chooses how DataFile orders a site folder's XML files before LoadSiteChildren turns them
        /// into nodes. m_eSortType only ever holds its initial Extension value.
        /// </summary>
        public enum NodeSortType : int
        { 
            FileName, CreatedDate, Extension
        }

		public enum enuXmlFileType : int 
		{
			enuLogFile,
			enuSetupFile
		}

		public enum m_enuFileSaveType : int 
		{
			enuAdd,
			enuMove,
			enuDelete
        }
        #endregion
        #region constants
        /// <summary>
        /// Element and attribute names under which SaveSiteIDProperties and LoadSiteIDProperties
        /// keep the site ID mask and its enabled flag in the database folder's config file.
        /// </summary>
        private const string SITEID_ELEMENTNAME = "SiteID";
        private const string SITEIDMASKENABLED_ATTRIBUTENAME = "MaskEnabled";
        private const string SITEIDMASK_ATTRIBUTENAME = "Mask";
		/// <summary>
		/// Characters IsLegalPWObjectName rejects. Node names become folder and file names, and
		/// most of these characters are not allowed in Windows paths anyway.
		/// </summary>
		public const string ILLEGAL_CHARS = @"\/:*?""<>|@,!";
		/// <summary>
		/// Registry value, under the RegDir key, that holds the database folder path.
		/// </summary>
		private const string LOCATION_VALUENAME = "Location";
		public const string EXPORT_CONFIG_SECTION = "Export";
		public const string XML_EXT = ".xml";
		/// <summary>
		/// Data, setup, event and virtual-setup files are told apart only by these endings. The
		/// virtual ending also ends with the setup ending, so a test or search pattern for the
		/// setup ending alone also matches virtual files.
		/// </summary>
		public const string DATA_FILE_EXT = ".log.xml";
		public const string SETUP_FILE_EXT = ".setup.xml";
		public const string EVENT_FILE_EXT = ".event.xml";
		public const string VIRTUAL_SITE_EXT = ".virtual.setup.xml";
		public const string SITE_EVENT_FILENAME = "SiteEvents";
		/// <summary>
		/// Ending of the marker file that holds a derived site's skeleton. Finding it in a site
		/// folder flags the site as derived, both when loading and in AddPWObjectEx.
		/// </summary>
		public const string DERIVEDSITE_EXT = ".DerivedSite.xml";
        #endregion
        #region Member Variables
        /// <summary>
        /// Key path under HKEY_CURRENT_USER. The setregistrypath command can replace it, and
        /// derived classes can override RegDir.
        /// </summary>
        private string m_RegDir = "SOFTWARE\\Valmebex\\DalleRex\\DataBase";
		/// <summary>
		/// Database folder on the mobile device. It starts as a localised default and CopyCEData
		/// replaces it with whatever the mobile-device plug-in reports.
		/// </summary>
		private string m_PDADataBaseDir;
		/// <summary>
		/// Default folder that RegGetDataBaseLocation writes to the registry the first time, when
		/// the key does not exist yet.
		/// </summary>
		private string m_DataBaseDir = @"C:\DalleRex\DataBase";
        private string m_SiteIDMask = string.Empty;
        private bool m_IsSiteIDMaskEnabled=false;
		/// <summary>
		/// Set only by the constructor. A temporary database uses its location exactly as given,
		/// and the setregistrypath command leaves it alone.
		/// </summary>
		private bool m_IsTempDb=false;
		/// <summary>
		/// Root folder of the database. Each site is a subfolder named after the site, and every
		/// path builder in this class starts from here.
		/// </summary>
		private string m_strDataBaseLoc;
        /// <summary>
        /// Base name for event nodes. The seteventsdesc command can change it; LoadSiteChildren
        /// adds a number to it when the name is already taken.
        /// </summary>
        private string m_strEventsDescription = DalleRex.DataBaseLibrary.Language.srEvents;
		/// <summary>
		/// Set through the IPlugBI.Host property. Plug-in commands go through it, and its main form
		/// becomes the lock object once it is set.
		/// </summary>
		private IHostBI m_objHost=null;
        /// <summary>
        /// Device connection. CopyCEData fetches it from the mobile-device plug-in on first use and
        /// reuses it afterwards.
        /// </summary>
        private RAPI m_objRapi=null;
		private DatabaseManager m_DatabaseManager;

        /// <summary>
        /// Period of the regular node check, in milliseconds. Any value of zero or less, such as
        /// the initial -1, leaves the timer stopped.
        /// </summary>
        private int m_iRegularNodeCheckTimer = -1;
        /// <summary>
        /// Handler, data and completion callback supplied by the setregularnodechecktimer command.
        /// OnRegularNodeCheck uses them on every timer tick.
        /// </summary>
        private DalleRex.CommonData.PWObject.RecurseObjectsHandler m_OnRegularNodeCheckObjectsHandler;
        private object m_objOnRegularNodeCheckObjectsData;
        private EventHandler m_OnRegularNodeCheckFinishedHandler;
        private System.Threading.Timer m_objRegularNodeCheckTimer;

        /// <summary>
        /// Dynamic views held by this database. PopulateData replaces the whole list with the one
        /// loaded from disk; UpdateViews edits it in place.
        /// </summary>
        private List<DynamicGroup> m_Views = new List<DynamicGroup>();
        /// <summary>
        /// Loads and saves the tree and the views as one structure. Most edits end with
        /// SaveFileStructure so that the saved structure matches the tree.
        /// </summary>
        private FileStructure m_fileStructure;
        #endregion

        /// <summary>
        /// Uses List.Contains, so the DynamicGroup's own Equals decides whether a view is already
        /// held.
        /// </summary>
        public bool ViewExists(DynamicGroup view)
        {
            return m_Views.Contains(view);
        }

        /// <summary>
        /// Adds a view only if it is not already held. Unlike UpdateViews, it neither saves the
        /// file structure nor matches views again, and it raises no event.
        /// </summary>
        public bool AddView(DynamicGroup view)
        {
            bool added = false;

            // The assignment inside the condition makes the return value true only when the view
            // was not already held and has just been added.
            if (added = !ViewExists(view))
            {
                m_Views.Add(view);
            }

            return added;
        }

        /// <summary>
        /// Returns false when the view is not held. Like AddView, it saves nothing and raises no
        /// event.
        /// </summary>
        public bool RemoveView(DynamicGroup view)
        {
            bool removed = false;

            if (ViewExists(view))
            {
                removed = m_Views.Remove(view);
            }

            return removed;
        }

        /// <summary>
        /// Brings the held views into line with newViews, matched by ID, in three steps: drop views
        /// whose ID is gone, update or add the rest, then save and match again. For example, held
        /// IDs {1,2} and new IDs {2,3} remove view 1, update view 2 in place and add a deep copy of
        /// view 3. That raises one removed event and one added event.
        /// </summary>
        public void UpdateViews(List<DynamicGroup> newViews)
        {
            // Removals are collected first and applied after the loop, because m_Views cannot
            // change while the foreach walks it.
            List<DynamicGroup> removedViews = new List<DynamicGroup>();

            foreach (DynamicGroup view in m_Views)
            {
                DynamicGroup newView = newViews.Find(group => group.ID == view.ID);               

                if (newView == null)
                {
                    removedViews.Add(view);
                }
            }

            if (removedViews.Count > 0)
            {
                //Remove all the views that are no longer in the new list
                removedViews.ForEach(group => m_Views.Remove(group));

                //Inform views are removed
                if (OnViewRemoved != null)
                {
                    OnViewRemoved(this, new ViewEventArgs(removedViews));
                }
            }

            // Matching views keep their existing instances and have their fields updated. New
            // views are stored as deep copies, so the caller's list and the held list never share
            // a DynamicGroup or its Statement.
            List<DynamicGroup> tobeAdded = new List<DynamicGroup>();

            newViews.ForEach(delegate(DynamicGroup newView)
            {
                DynamicGroup view = m_Views.Find(delegate(DynamicGroup v) { return v.ID == newView.ID; });

                if (view != null)
                {
                    if (view.Name != newView.Name)
                    {
                        string oldName = view.Name;
                        view.Name = newView.Name;

                        //inform view is renamed
                        if (OnViewNameChanged != null)
                        {
                            // System.IO.RenamedEventArgs is reused here to carry the view's new
                            // and old names, with "Views" in the directory slot.
                            OnViewNameChanged(this, new RenamedEventArgs(WatcherChangeTypes.Changed, "Views", view.Name, oldName));
                        }
                    }

                    view.IsExpanded = newView.IsExpanded;

                    // A new view without a statement clears the held one's Statement instead of
                    // keeping the old one.
                    view.Statement = newView.HasStatement ? newView.Statement.DeepCopy() : null;
                }
                else
                {
                    DynamicGroup theView = newView.DeepCopy();
                    m_Views.Add(theView);
                    tobeAdded.Add(theView);
                }
            });

            if (tobeAdded.Count > 0 && OnViewAdded != null)
            {
                OnViewAdded(this, new ViewEventArgs(tobeAdded));
            }

            // The save comes after both passes so that the file holds the final set. Matching then
            // runs against all sites.
            m_fileStructure.SaveFileStructure(DataBaseLocation, this);

            ViewMatches();
        }

        /// <summary>
        /// Matches every view against all sites. One update event, carrying no object, is raised
        /// only when RunViewMatch returns true.
        /// </summary>
        private void ViewMatches()
        {
            if (FileStructure.RunViewMatch(m_Views, this.Manager.Sites, false))
            {
                if (OnViewUpdateEventHandler != null)
                {
                    OnViewUpdateEventHandler(this, new PWObjectEventArgs(null));
                }
            }
        }

        #region Events
        /// <summary>
        /// Events are raised on the calling thread. The one exception is the post-rename call of
        /// OnRenamePWObjectEventHandler, which RenamePWObject queues to the thread pool.
        /// </summary>
        public event AddPWObjectEventHandler                OnAddPWObjectEventHandler;
		public event OnSetConfigEventHandler				OnSetConfigEventHandler;
		public event OnDataUpdatedEventHandler				OnDataUpdatedEventHandler;
		public event OnAddLoggingFunctionDelegate			OnAddLoggingFunction;
		public event ExportDataPostPWObjectCreationEventHandler OnExportDataPostPWObjectCreationEventHandler;
		public event OnPreUpdateLoggingFunctionDelegate		OnPreUpdateLoggingFunction;
        public event OnMoveDelegate OnMove;
        public event RemovePWObjectEventHandler				OnRemovePWObjectEventHandler;
		public event RenamePWObjectEventHandler				OnRenamePWObjectEventHandler;
		public event RemovingPWObjectEventHandler			OnRemovingPWObjectEventHandler;
		public event BuildDatabaseStartEventHandler			OnBuildDatabaseStartEventHandler;
		public event BuildDatabaseFinishEventHandler		OnBuildDatabaseFinishEventHandler;
		public event ViewMatchUpdateHandler                 OnViewUpdateEventHandler;
        public event ViewNameChangedHandler OnViewNameChanged;
        public event ViewAddedHandler OnViewAdded;
        public event ViewRemovedHandler OnViewRemoved;

        /// <summary>
        /// A read-only wrapper over the live list. It shows later changes but cannot be used to
        /// edit them. After PopulateData replaces m_Views, an old wrapper still points at the
        /// previous list.
        /// </summary>
        public IList<DalleRex.DataBaseLibrary.DynamicGroups.DynamicGroup> Views
        {
            get { return this.m_Views.AsReadOnly(); }
        }

        public event EventHandler<SiteIDMaskChangedEventArgs> OnSiteIDMaskChanged;
        public event EventHandler OnSiteIDEnabledChanged;
        #endregion

        #region Properties
        public bool IsTempFlag
		{
			get { return m_IsTempDb; }			
		}
		/// <summary>
		/// path where the data base is stored.
		/// </summary>
		public string DataBaseLocation
		{
			get { return m_strDataBaseLoc; }			
		}

        /// <summary>
        /// The private setter raises OnSiteIDMaskChanged, with the old and new masks, only when the
        /// value really changes. It is set from LoadSiteIDProperties and ApplyProperties.
        /// </summary>
        public string SiteIDMask
        {
            get { return m_SiteIDMask; }
            private set 
            {
                bool changed = value != m_SiteIDMask;
                string oldMask = m_SiteIDMask;

                m_SiteIDMask = value;

                if (changed && OnSiteIDMaskChanged != null)
                {
                    OnSiteIDMaskChanged(this, new SiteIDMaskChangedEventArgs(oldMask, value));
                }
            }
        }

        /// <summary>
        /// Raises OnSiteIDEnabledChanged only on a real change, so reloading the same value from
        /// disk is silent.
        /// </summary>
        public bool IsSiteIDMaskEnabled
        {
            get { return m_IsSiteIDMaskEnabled; }
            set 
            {
                bool changed = (value != m_IsSiteIDMaskEnabled);
                m_IsSiteIDMaskEnabled = value;
                if (changed && OnSiteIDEnabledChanged!=null)
                {
                    OnSiteIDEnabledChanged(this, EventArgs.Empty);
                }
            }
        }

		public PWObject RootPWObject
		{
			get {return Manager.Root;}			
		}
		public DatabaseManager Manager
		{
			get { return m_DatabaseManager; }			
		}

		/// <summary>
		/// Override this in a derived class to specify a different database directory
		/// </summary>
		protected virtual string DataBaseDirectory
		{
			get{ return m_DataBaseDir; }
			set{ m_DataBaseDir = value; }
		}
		
		/// <summary>
		/// Read whenever the registry location is looked up or written. Changing it alone does not
		/// move the database until RegGetDataBaseLocation runs again, as the setregistrypath
		/// command does.
		/// </summary>
		protected virtual string RegDir
		{
			get{ return m_RegDir; }
			set{ m_RegDir = value; }
		}

        #endregion
        
        #region Constructor

        /// <summary>
        /// An empty location means the path comes from the registry.
        /// </summary>
        public DataBase() : this("") 
		{

		}
		public DataBase(string a_strLocation) : this(a_strLocation,false)
		{
		}
		/// <summary>
		/// A temporary database takes a_strLocation as given, even when it is empty. Otherwise an
		/// empty location falls back to the registry, which is seeded with DataBaseDirectory the
		/// first time. Manager and the file structure are created only after the location is fixed.
		/// </summary>
		public DataBase(string a_strLocation, bool a_IsTempDb)
		{
			m_PDADataBaseDir = DalleRex.DataBaseLibrary.Language.srDataBaseLocation;
			m_IsTempDb = a_IsTempDb;
			if(m_IsTempDb) m_strDataBaseLoc = a_strLocation;
			else m_strDataBaseLoc = (a_strLocation.Length>0)?a_strLocation:RegGetDataBaseLocation(this.DataBaseDirectory);
			m_DatabaseManager = new DatabaseManager(this);
            m_fileStructure = new FileStructure();
		} 		

		/// <summary>
		/// Reads the Location value of the RegDir key under HKEY_CURRENT_USER. When the key is
		/// missing, it is created and holds strDatabaseDir. A temporary database just returns its
		/// current location.
		/// </summary>
		private string RegGetDataBaseLocation(string strDatabaseDir)
		{
			if(!m_IsTempDb)
			{
				string strDataBaseLoc;
				RegistryKey key = Registry.CurrentUser;
				RegistryKey subKey = key.OpenSubKey(RegDir,true);
				if(subKey == null)
				{
					strDataBaseLoc = RegSetDataBaseLocation(RegDir, strDatabaseDir);
				}
				else
				{
					strDataBaseLoc = (string)subKey.GetValue(LOCATION_VALUENAME);
				}
				return strDataBaseLoc;
			} 
			return m_strDataBaseLoc;
		} 
		#endregion

		#region Utilities
		/// <summary>
		/// Returns the host's main form when the host and form exist, otherwise this instance, and
		/// all writers lock on the result. The result changes once Host is set, so a lock taken
		/// before that point and one taken after are on different objects.
		/// </summary>
		private object LockObject()
		{
			// The cast always succeeds because this class implements IPlugBI. It is needed only
			// because Host is an explicit interface member.
			IPlugBI bi = this as IPlugBI;

			if(bi!=null && bi.Host!=null && bi.Host.MainForm!=null)
				return bi.Host.MainForm;

			return this;
		}
		/// <summary>
		/// Writes the location under HKCU\SOFTWARE and reads it back, so the caller gets exactly
		/// what the registry now holds.
		/// </summary>
		private string RegSetDataBaseLocation(string a_strRegDir, string a_strLocation)
		{
			RegistryKey key = Registry.CurrentUser;
			RegistryKey software = key.OpenSubKey("SOFTWARE", true);
			string regsubdir = a_strRegDir;
			// The subkey is created under HKCU\SOFTWARE, so a leading "SOFTWARE\" is cut. For
			// example, "SOFTWARE\Valmebex\DalleRex\DataBase" drops its first "SOFTWARE".Length +
			// 1 = 9 characters and becomes "Valmebex\DalleRex\DataBase".
			if(regsubdir.ToUpper().StartsWith("SOFTWARE\\"))
			{
				regsubdir = regsubdir.Substring("SOFTWARE".Length+1);
			}
			RegistryKey retKey = software.CreateSubKey(regsubdir);
			retKey.SetValue(LOCATION_VALUENAME, a_strLocation);
			return (string)retKey.GetValue(LOCATION_VALUENAME);
		}

        public void SaveCEFileStructure()
        {
            m_fileStructure.SaveFileStructure(DataBaseLocation, this);
        }
      
        /// <summary>
        /// Copies a device object's files into the database. A site gets its own folder and all its
        /// children copied; any other object is copied from its parent's device folder into the
        /// database root. If copying a site throws an IOException, the user may choose to append
        /// instead, and only that path sets a_blnDataAppended. The result is true on success and
        /// false on refusal or failure.
        /// </summary>
        public bool CopyCEData(DalleRex.CommonData.PDAPWObject a_objPDAPWObject, ref bool a_blnDataAppended)
		{
			bool blnRetVal = false;
			string strRelativePath = "";
            PlugCmd objPlugCmd;
            try
            {
                objPlugCmd = null;
                // The device connection is requested from the mobile-device plug-in only while it
                // is null. With several replies or items, the last one wins.
                if (m_objRapi == null)
                {
                    ArrayList alReturn = new ArrayList();
                    objPlugCmd = new PlugCmd(this, "Mobile Device", "getrapiobject", this.m_objRapi);
                    this.m_objHost.ExecuteReturn(objPlugCmd, out alReturn);
                    foreach (PlugCmd objReplyCmd in alReturn)
                    {
                        if (objReplyCmd.ArgOut != null)
                        {
                            foreach (RAPI objReturn in (ArrayList)objReplyCmd.ArgOut)
                            {
                                m_objRapi = objReturn;
                            }
                        }
                    }
                }

                if(a_objPDAPWObject.DataObjectType == ObjectType.Site)
				{
					string strPCOutputPath  = Path.Combine(m_strDataBaseLoc,a_objPDAPWObject.FileInfo.FileName);
				
					ArrayList alReturnValues = new ArrayList();
					// The device folder is asked for on every site copy. The last string returned
					// replaces m_PDADataBaseDir; with no reply, the previous value stays.
					objPlugCmd = new PlugCmd(this, "Mobile Device", "getpdadataBaseLocation", null);
					this.m_objHost.ExecuteReturn(objPlugCmd, out alReturnValues);
					foreach (PlugCmd objReplyCmd in alReturnValues)
					{
						if (objReplyCmd.ArgOut != null)
						{
							foreach (string objReturn in (ArrayList)objReplyCmd.ArgOut)
							{
								m_PDADataBaseDir = objReturn;
							}
						}
					}

					strRelativePath = Path.Combine(m_PDADataBaseDir,a_objPDAPWObject.FileInfo.FileName);

                    // Creates the PC folder for the site; CreateDirectory does nothing if the
                    // folder already exists.
                    Directory.CreateDirectory(strPCOutputPath);

					foreach (PDAPWObject objPDAChild in a_objPDAPWObject.Children)
					{
                        if (!CopyAndEditPDADataFile(strPCOutputPath, strRelativePath, objPDAChild))
						{
							// Throwing an IOException here, instead of returning false, sends
							// control to the append prompt in the catch below.
							throw new IOException(DalleRex.DataBaseLibrary.Language.srDataBaseCopyError);
						}
					}
				}
				else
				{
					// A non-site object is addressed on the device through its parent's folder and
					// copied into the database root. A failed copy is reported as false.
					strRelativePath = Path.Combine(m_PDADataBaseDir,a_objPDAPWObject.Parent.FileInfo.FileName);
                    if (!CopyAndEditPDADataFile(m_strDataBaseLoc, strRelativePath, a_objPDAPWObject))
                    {
                        return false;
                    }
				}
				blnRetVal = true;

			}
			catch (IOException) 
			{
				//copy the data to a temp directory
				string strAppendingDataBase = "";
				try
				{
					if(ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srAppendData,
						DalleRex.DataBaseLibrary.Language.srAppendDatabaseData,
						MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1)==DialogResult.Yes)
					{
						// The append path stages files in a temp folder named after the site. Only
						// log children are handled there; setup and media children are skipped.
						strAppendingDataBase = Path.Combine(Path.GetTempPath(),a_objPDAPWObject.FileInfo.FileName);
                        Directory.CreateDirectory(strAppendingDataBase);
						foreach (PDAPWObject objPDAChild in a_objPDAPWObject.Children)
						{
							if (objPDAChild.DataObjectType == ObjectType.Log)
							{
                                CopyAndEditPDADataFile(strAppendingDataBase, strRelativePath, objPDAChild);
                                LoggingFunction objLog = GetLoggedData(Path.Combine(strAppendingDataBase,objPDAChild.FileInfo.FileName)); 
							    // Each log is merged through AddLoggingFunction. When a file for
							    // the same function exists, its blocks are added to that file
							    // instead of replacing it.
							    AddLoggingFunction(objLog);

                                File.Delete(Path.Combine(strAppendingDataBase,objPDAChild.FileInfo.FileName));
								a_blnDataAppended = true;
							}
						}
						blnRetVal = true;
                        // The delete does not recurse, so it succeeds only when the folder is
                        // empty. Each staged log file is deleted above, so nothing is left.
                        Directory.Delete(strAppendingDataBase);

					}
					else
					{
						blnRetVal = false;
					}					
				}
				catch
				{
					blnRetVal = false;
                    // This runs when any step of the append fails, and the result is reported as
                    // false. The temp folder goes with whatever it still holds.
                    if (Directory.Exists(strAppendingDataBase))
                    {
                        Directory.Delete(strAppendingDataBase, true);
                    }
				}
			}
			catch (Exception ex)
			{
				ModelessMessageBox.Show(string.Format("{0} {1}",DalleRex.DataBaseLibrary.Language.srProblemsCopyingDataBase, ex.Message), DalleRex.DataBaseLibrary.Language.srDataBaseCopyError, MessageBoxButtons.OK, MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
				blnRetVal = false;
			}
			return blnRetVal;
		}
        /// <summary>
        /// Copies one setup, log or media file from the device into pcPath; other object types
        /// count as success without copying. After a log is copied it is rewritten so that every d
        /// element uses a point as decimal separator: "12,5" becomes "12.5". Any exception gives
        /// false.
        /// </summary>
        private bool CopyAndEditPDADataFile(string pcPath, string pdaPath, PDAPWObject pdaPWObject)
        {
            bool blnRetVal = false;
            bool blnSuccess = false;
            try
            {
                if (pdaPWObject.DataObjectType == ObjectType.SetupFile ||
                    pdaPWObject.DataObjectType == ObjectType.Log ||
                    pdaPWObject.DataObjectType == ObjectType.MediaFile)
                {
                    // CopyFileFromDevice takes the PC path first and the device path second.
                    string strPCPath = Path.Combine(pcPath, pdaPWObject.FileInfo.FileName);
                    string strDevicePath = Path.Combine(pdaPath, pdaPWObject.FileInfo.FileName);

                    if (pdaPWObject.DataObjectType == ObjectType.SetupFile)
                    {
                        // Only setup files pass the overwrite flag, so an existing local setup
                        // file is replaced.
                        blnSuccess = m_objRapi.CopyFileFromDevice(strPCPath, strDevicePath, true);
                    }
                    else
                    {
                        blnSuccess = m_objRapi.CopyFileFromDevice(strPCPath, strDevicePath);
                    }
                    if (blnSuccess)
                    {
                        if (pdaPWObject.DataObjectType == ObjectType.Log)
                        {
                            // Replace all commas with decimal points.
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no XmlResolver, loading resolves no external entities or DTDs.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(Path.Combine(pcPath, pdaPWObject.FileInfo.FileName));
                            XmlNodeList aleXmlNodes = xmlDoc.GetElementsByTagName("d");
                            foreach (XmlNode xmlNode in aleXmlNodes)
                            {
                                if (xmlNode.InnerText != null)
                                {
                                    xmlNode.InnerText = xmlNode.InnerText.Replace(",", ".");
                                }
                            }

                            xmlDoc.Save(Path.Combine(pcPath, pdaPWObject.FileInfo.FileName));
                            blnRetVal = true;
                        }
                        else if (pdaPWObject.DataObjectType == ObjectType.SetupFile)
                        {
                            // The setup file was copied to the PC; no additional processing needed.
                            blnRetVal = true;
                        }
                        else if (pdaPWObject.DataObjectType == ObjectType.MediaFile)
                        {
                            // The media file was copied to the PC; no additional processing needed.
                            blnRetVal = true;
                        }
                    }
                }
                else
                {
                    blnRetVal = true;
                }                

            }
            catch
            {
                // Do Nothing
            }
            return blnRetVal;
        }
		/// <summary>
		/// Lets the node write its own settings into the site's setup file and saves the file
		/// again. When the file does not exist nothing happens, so this method never creates a
		/// setup file.
		/// </summary>
		public void SaveSite(PWObject pwObject)
		{
			String configPath =this.Manager.Database.GetConfigDataFilePath(pwObject.Name,false);
			if (File.Exists(configPath))
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(configPath);
				pwObject.OnSave(xmlDoc);
				xmlDoc.Save(configPath);
			}
		}

		/// <summary>
		/// Relies on the ObjectType order. Any type above Site is taken to be a direct child of a
		/// site, so only its parent is returned and no further ancestors are searched. Site and
		/// lower types return the object itself, and null gives null.
		/// </summary>
		public static PWObject GetAssociatedSite(PWObject a_objPWObject)
		{
			if (a_objPWObject == null) return null;
            PWObject objSitePWObject = a_objPWObject;

            if (a_objPWObject.DataObjectType > ObjectType.Site)
            {
                objSitePWObject = a_objPWObject.Parent;
            }
			return objSitePWObject;
		}

		/// <summary>
		/// Builds the site folder, plus the node name, plus the ending. For example, site "North"
		/// in database folder D gives D\North\North.setup.xml, and its log "Flow 1" gives
		/// D\North\Flow 1.log.xml. Other types give an empty string.
		/// </summary>
		public string GetFilePath(PWObject pw)
		{
			switch (pw.DataObjectType)
			{
				case ObjectType.Site:
					return Path.Combine(GetSitePath(pw), pw.Name) + SETUP_FILE_EXT;
				case ObjectType.LoggingFunction:
					return Path.Combine(GetSitePath(pw), pw.Name) + DATA_FILE_EXT;
				case ObjectType.EventData:
					return Path.Combine(GetSitePath(pw), pw.Name) + EVENT_FILE_EXT;
				default:
					return "";
			}
		}

		/// <summary>
		/// Trims the associated site's name, unlike the string overload, which uses the name as
		/// given.
		/// </summary>
		public string GetSitePath(PWObject a_objPWObject)
		{
			return GetSitePath(GetAssociatedSite(a_objPWObject).Name.Trim());
		}

		public string GetSitePath(string strSiteName)
		{
			return Path.Combine(m_strDataBaseLoc,strSiteName);
		}
		
		/// <summary>
		/// Names the file after FullDescription rather than after any node name.
		/// </summary>
		private string GetLoggingObjectFilePath(ISaveableData objData)
		{
			return Path.Combine(GetSitePath(objData.SiteName),objData.FullDescription) + DATA_FILE_EXT;

		}

		private string GetLoggingFilePath(PWObject pw)
		{
			return Path.Combine(GetSitePath(pw),pw.Name) + DATA_FILE_EXT;
		}

		/// <summary>
		/// Deserialises a logging node's data file with XmlSerializer for the given type. A node of
		/// any other type shows an error and returns null. A result that does not implement
		/// ISaveableData also gives null.
		/// </summary>
		public ISaveableData GetLoggedObject(PWObject a_objPWObject, Type type)
		{
			ISaveableData objLog = null;

			if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
			{
				string strXMLPath = Path.Combine(GetSitePath(a_objPWObject),a_objPWObject.Name) + DATA_FILE_EXT;
				// The stream is closed even when deserialisation throws; the exception still
				// reaches the caller.
				FileStream stream = new FileStream(strXMLPath, FileMode.Open);
				try
				{
					System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(type);
					objLog = ser.Deserialize(stream) as ISaveableData;
				}
				finally
				{
					stream.Close();
				}

			}
			else
			{
				ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srDoesNotContainLoggingFunction,DalleRex.DataBaseLibrary.Language.srDataError,MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
			}
			return objLog;
		}

		/// <summary>
		/// Serialises any ISaveableData into its site folder. A blank site name creates a new
		/// numbered site: N counts the database subfolders whose path contains the localised
		/// new-site text. So with folders numbered 0 and 1 present, the data goes to a new one
		/// numbered 2.
		/// </summary>
		private bool AddLoggingObject(ISaveableData objObjectData)
		{
			int numberimports=0;
			if (objObjectData.SiteName=="")
			{
				string[] astrFiles = Directory.GetDirectories(m_strDataBaseLoc);
				foreach (string name in astrFiles)
				{
					if (name.IndexOf(DalleRex.DataBaseLibrary.Language.srNewSite) >=0)
						numberimports++;
				}
				string dirPath = string.Format(@"{0}\{1} {2}",m_strDataBaseLoc,DalleRex.DataBaseLibrary.Language.srNewSite,numberimports);
				Directory.CreateDirectory(dirPath);
				objObjectData.SiteName = string.Format("{0} {1}", DalleRex.DataBaseLibrary.Language.srNewSite, numberimports);
			}
			string locationPath = GetLoggingObjectFilePath(objObjectData);
			PWObject objNodePath = Manager.FindObject(objObjectData.SiteName, ObjectType.Site, this.Manager.Root,true);
			// A node is added only for a new file. When the file is rewritten, objNodePath stays
			// the site node, and that is what the update event carries.
			if (!File.Exists(locationPath))
			{
				objNodePath = AddPWObject(objObjectData.FullDescription, ObjectType.LoggingFunction, objNodePath);
			}
			// The structure is saved before the file is written, so a new node is already saved
			// even if the write below fails.
			m_fileStructure.SaveFileStructure(DataBaseLocation, this);
			TextWriter writer = null;
			try
			{
				writer = new StreamWriter(locationPath);
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(objObjectData.Type);
				serializer.Serialize(writer, objObjectData);
				writer.Close();
				if (OnDataUpdatedEventHandler !=null)
				{
					OnDataUpdatedEventHandler(this, new PWObjectEventArgs(objNodePath));  
				}
				return true;
			}
			catch (Exception ex)
			{
				if (writer != null)
				{
					writer.Close();
				}
				ModelessMessageBox.Show(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Reads a data file line by line instead of loading it as XML, so it depends on the
		/// layout. The Site element and the LoggingFunction element must each sit on their own
		/// line, with attributes in a fixed order: name, type, readings type, interval, units. With
		/// bGetValues false it stops after the LoggingFunction line and returns a header-only
		/// object. Otherwise it reads every LoggedData block until the closing PWLDML tag.
		/// </summary>
		public LoggingFunction GetLoggingFunction(PWObject pwObject, bool bGetValues)
		{
            LoggingFunction loggingFunction = null;

            if (pwObject.DataObjectType != ObjectType.LoggingFunction)
            {
                return null;
            }

            string strFileName = GetDirectoryPath(pwObject);
            strFileName = Path.Combine(strFileName, pwObject.Name) + DATA_FILE_EXT;

            if (!File.Exists(strFileName))
            {
                return null;
            }

			StreamReader srpReader = new StreamReader(strFileName);

			string line;
			bool finished = false;

			// ReadLine returns null at the end of the file, so a file that ends before the closing
			// tag makes Trim throw, and the exception reaches the caller.
			while (!finished)
			{
				line = srpReader.ReadLine().Trim();
				finished = line.StartsWith("</PWLDML");
				if (line.StartsWith("<Site ID"))
				{
					finished = line.EndsWith("/>");
					loggingFunction = new LoggingFunction();
					loggingFunction.FileDate = File.GetLastWriteTime(strFileName);
					// Splitting on '=' leaves each attribute's value at the start of the next
					// piece. For example, `<Site ID="North">` gives the pieces `<Site ID` and
					// `"North">`, and GetQuotedValue then returns North.
					string[] values = line.Split('=');
					int n = 1;
					loggingFunction.SiteName = GetQuotedValue(values[n]);
				}
				else if (line.StartsWith("<LoggingFunction"))
				{
					finished = line.EndsWith("/>");
					string[] values = line.Split('=');
					int n = 1;
					loggingFunction.Name = GetQuotedValue(values[n]);
					n++;
					try
					{
						// A type that cannot be parsed falls back to the general type instead of
						// failing the read.
						loggingFunction.Type = LoggingFunctionType.Parse(GetQuotedValue(values[n]));
					}
					catch (Exception ex)
					{
						ex.ToString();
						loggingFunction.Type = (LoggingFunctionType)LoggingFunctionEnum.General;
					}
					n++;
					loggingFunction.ReadingsType = ReadingsType.Parse(GetQuotedValue(values[n]));
					n++;
					// The interval is stored as a whole number of seconds: "900" gives a TimeSpan
					// of 15 minutes.
					int iInterval = int.Parse(GetQuotedValue(values[n]));
					loggingFunction.DataInterval = new TimeSpan(0, 0, 0, iInterval, 0);
					n++;
					loggingFunction.DataUnits = DataUnitsType.Parse(GetQuotedValue(values[n]));
					// A header-only read ends here; a full read goes on to the LoggedData lines.
					finished = !bGetValues;
				}
				else if (bGetValues && line.StartsWith("<LoggedData"))
				{
					LoggedDataBlock dataBlock = ReadData(loggingFunction, srpReader, line);
					loggingFunction.AddDataBlock(dataBlock);
				}
			}
			srpReader.Close();
			return loggingFunction;
		}

        /// <summary>
        /// Reads one LoggedData block. The start time comes from the element's first attribute, and
        /// there is one reading per d line until the closing tag. For `&lt;d
        /// f="True"&gt;12.5&lt;/d&gt;`, the text after '=' gives the filled flag True, and the text
        /// between the first '&gt;' and the next '&lt;' gives the reading 12.5. A d line without an
        /// attribute adds a reading but no flag, so m_bFilled can be shorter than DataReadings.
        /// </summary>
        private LoggedDataBlock ReadData(LoggingFunction loggingFunction, StreamReader streamReader, string line)
        {
            LoggedDataBlock dataBlock = new LoggedDataBlock(loggingFunction);

            string[] values = line.Split('=');
            // Parsed with LanguageConversion's date format, not the current culture's.
            dataBlock.DataStart = DateTime.Parse(GetQuotedValue(values[1]), new LanguageConversion().DateTimeFormat);

            ArrayList isFilledList = new ArrayList();
            int iTotalChildren = 0;
            bool blnFinished = line.EndsWith("/>");
            while (!blnFinished)
            {
                line = streamReader.ReadLine().Trim();
                if (line.StartsWith("<d"))
                {
                    values = line.Split('=');
                    if (values.Length > 1)
                    {
                        bool blnFilled = (GetQuotedValue(values[1]) == bool.TrueString);
                        isFilledList.Add(blnFilled);
                    }
                    iTotalChildren++;
                    values = line.Split('<');
                    values = values[1].Split('>');
                    // GetQuotedValue returns unquoted text unchanged, as its first non-empty
                    // piece. The number is parsed with LanguageConversion's number format.
                    double dblValue = double.Parse(GetQuotedValue(values[1]), (new LanguageConversion()).NumberFormat);
                    // A reading equal to NO_VALUE marks the block as having gaps; any other
                    // reading marks it as having values. A block can have both flags set.
                    dataBlock.m_bHasGaps = dataBlock.m_bHasGaps || dblValue == LoggingFunction.NO_VALUE;
                    dataBlock.m_bHasValues = dataBlock.m_bHasValues || dblValue != LoggingFunction.NO_VALUE;
                    dataBlock.DataReadings.Add(dblValue);
                }
                else if (line.StartsWith("</LoggedData"))
                {
                    blnFinished = true;
                }
            }
            // Correctly size the isFilled array.
            dataBlock.m_bFilled = new bool[isFilledList.Count];
            // Iterate each isFilled array entry and assign the value.
            for (iTotalChildren = 0; iTotalChildren < isFilledList.Count; iTotalChildren++)
            {
                dataBlock.m_bFilled[iTotalChildren] = (bool)isFilledList[iTotalChildren];
            }
            return dataBlock;
        }

        /// <summary>
        /// Extracts the value of the quoted string.
        /// </summary>
        /// <param name="source">string to be parsed. This function will return the text between the first set of double quote "</param>
        /// <returns>Text between the first set of double quotes. An empty string is returned in the double quotes could not be found.</returns>
        /// <example>Source: "Hello" Returns: Hello (Only the first pair of double quotes is used)</example>
        /// <example>Source: "" Returns: empty string</example>
        /// <example>Source: Hello"World" Returns: Hello</example>
        public static string GetQuotedValue(string source)
        {
            // The text is split on double quotes and the first non-empty piece is returned,
            // whether or not it was quoted. Callers pass the text after '=', which starts with the
            // quote. Only &amp; is unescaped.
            string[] split = source.Split('\"');
            foreach (string outputvalue in split)
            {
                if (outputvalue != "")
                {
                    return ReplaceXMLSpecialCharacters(outputvalue);
                }
            }
            return "";
        }


        private static string ReplaceXMLSpecialCharacters(string source)
        {
            return source.Replace("&amp;", "&");
        }

        /// <summary>
        /// Gives the folder where a node's files are kept. A leaf is judged by its parent, any
        /// other node by itself. When that node is referenced, the folder of the site it references
        /// is used instead of its own. Null input gives an empty string.
        /// </summary>
        public string GetDirectoryPath(PWObject pwObject)
        {
            string strFileName = "";
            if (pwObject == null)
            {
                return strFileName;
            }
            PWObject objSitePWObject = (pwObject.IsLeafNode() == true)?pwObject.Parent:pwObject;
            if (objSitePWObject != null)
            {
                if (objSitePWObject.IsReferenced)
                {
                    strFileName = GetSitePath(objSitePWObject.ReferencedParent);
                }
                // Falls back to the node's own site folder when there is no reference or when the
                // referenced path came out empty.
                if (strFileName == "")
                {
                    strFileName = GetSitePath(pwObject);
                }
            }
            return strFileName;
        }

        private string GetLoggingFunctionFilePath(LoggingFunction objLoggedData)
		{
			return Path.Combine(GetSitePath(objLoggedData.SiteName),objLoggedData.FullDescription) + DATA_FILE_EXT;
		}

		/// <summary>
		/// When the parent is referenced, the file is looked for in the referenced site's folder;
		/// otherwise in the node's own site folder. A node without a parent returns null without a
		/// message. A node of another type shows an error and returns null.
		/// </summary>
		public LoggingFunction GetLoggedData(PWObject a_objPWObject)
		{
            LoggingFunction objLoggedData = null;

			if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
			{
				string strXMLPath = "";
                PWObject parent = a_objPWObject.Parent;
                if (parent != null)
                {
                    if (parent.IsReferenced)
                    {
                        strXMLPath = Path.Combine(GetSitePath(parent.ReferencedParent), a_objPWObject.Name) + DATA_FILE_EXT;
                    }

                    if (strXMLPath =="")
                    {
                        strXMLPath = Path.Combine(GetSitePath(a_objPWObject), a_objPWObject.Name) + DATA_FILE_EXT;
                    }

                    objLoggedData = GetLoggedData(strXMLPath);
                }
			}
			else
			{
				ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srDoesNotContainLoggingFunction, DalleRex.DataBaseLibrary.Language.srDataError, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			return objLoggedData;
		}

		/// <summary>
		/// Returns logged data at path specified by strFileName.
		/// </summary>
		/// <param name="strFileName">The full path to the logged data</param>
		/// <returns></returns>
		public LoggingFunction GetLoggedData(string strFileName)
		{
			LoggingFunction loggedData = null; 
            try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(strFileName);
				loggedData = new LoggingFunction();
				// FileDate is the file's last write time, not a value stored in the file.
				loggedData.FileDate = File.GetLastWriteTime(strFileName);
				loggedData.LoadXMLData(xmlDoc);
				if(loggedData.IsDerived)
				{
					this.Manager.FindObject(loggedData.SiteName, ObjectType.Site,null, false);
				}
			} 
			catch 
			{
				loggedData = null;
			}
			return loggedData; 
		}

        public bool AddLoggingFunction(LoggingFunction objLoggedData)
        {
            return AddLoggingFunction(objLoggedData, objLoggedData.SiteName);
        }

		/// <summary>
		/// Merges a logging function into the database under a_strSiteName. Inside the lock it
		/// makes sure the site node exists under the root. It then merges into an existing file or
		/// creates a new node, and writes the file with the function's original site name put back.
		/// After the lock it stamps FileDate and raises OnAddLoggingFunction. It returns true
		/// whenever a node was found or created, even if the save itself failed.
		/// </summary>
		public bool AddLoggingFunction(LoggingFunction objLoggedData, string a_strSiteName)
		{
            #region AddLoggingFunction
            bool loggingfunctionSaved = false;

            PWObject loggingFunctionPWObject = null;
            LoggingFunction savedLoggingFunction = null;
            PWObject updatedLoggedData = null;

            lock (LockObject())
            {
                if (objLoggedData != null)
                {
                    // The incoming site name is kept so that it can be restored before saving. The
                    // node goes under a_strSiteName, while the file keeps the name the function
                    // arrived with, as the savevirtualloggeddata command relies on.
                    string savingSiteName = objLoggedData.SiteName;
                    objLoggedData.SiteName = a_strSiteName;
                    int numberimports = 0;

                    // A blank site name gets a new numbered site, counted as in AddLoggingObject.
                    if (objLoggedData.SiteName == "")
                    {
                        string[] astrFiles = Directory.GetDirectories(m_strDataBaseLoc);
                        foreach (string name in astrFiles)
                        {
                            if (name.IndexOf(DalleRex.DataBaseLibrary.Language.srNewSite) >= 0)
                                numberimports++;
                        }

                        string dirPath = string.Format(@"{0}\{1} {2}", m_strDataBaseLoc, DalleRex.DataBaseLibrary.Language.srNewSite, numberimports);
                        Directory.CreateDirectory(dirPath);
                        objLoggedData.SiteName = string.Format("{0} {1}", DalleRex.DataBaseLibrary.Language.srNewSite, numberimports);
                    }

                    // GetMatchingFilePath lets an existing file whose path differs only in spaces
                    // be reused instead of a second file being created.
                    string matchingFilePath = GetMatchingFilePath(objLoggedData);

                    loggingFunctionPWObject = Manager.FindObject(objLoggedData.SiteName, CommonData.ObjectType.Site, Manager.Root, true);

                    // When Manager does not report the site as existing, the site is attached
                    // under the root and announced with the add event.
                    if (!Manager.ObjectExists(loggingFunctionPWObject))
                    {
                        Manager.Root.Children.Add(loggingFunctionPWObject);
                        if (OnAddPWObjectEventHandler != null)
                        {
                            OnAddPWObjectEventHandler(this, new PWObjectEventArgs(loggingFunctionPWObject));
                        }
                    }

                    if (File.Exists(matchingFilePath))
                    {
                        savedLoggingFunction = GetLoggedData(matchingFilePath);

                        if (savedLoggingFunction != null)
                        {
                            // The update dates are set to the incoming data's range before any
                            // merge.
                            savedLoggingFunction.SetUpdateDates(new DateRange(objLoggedData.DataStart, objLoggedData.DataFinish));

                            // Blocks are merged only when the descriptions match after removing
                            // spaces and lower-casing, so "Flow 1" and "flow1" count as the same
                            // function. Otherwise the file is rewritten from the saved data
                            // without the new blocks.
                            if (objLoggedData.FullDescription.Replace(" ", "").ToLower() == savedLoggingFunction.FullDescription.Replace(" ", "").ToLower())
                            {
                                savedLoggingFunction.AddLoggedDataBlock(objLoggedData);
                                savedLoggingFunction.DataLabels = objLoggedData.DataLabels;
                            }
                        }
                        else
                        {
                            // An existing file that cannot be read is replaced by the incoming
                            // data.
                            savedLoggingFunction = objLoggedData;
                        }

                        bool isreferenced = false;
                        PWObject parentSite = null;

                        if(loggingFunctionPWObject.DataObjectType!=ObjectType.Site)
                        {
                            parentSite = loggingFunctionPWObject.GetAssociatedSite();
                        }
                        else parentSite = loggingFunctionPWObject;

                        isreferenced = parentSite.IsReferenced;
                        if (isreferenced)
                        {
                            foreach (PWObject siteChild in parentSite.ReferencedChildren)
                            {
                                if (objLoggedData.SiteName == siteChild.Name)
                                {
                                    break;
                                }
                            }
                        }                        

                        // Looks for the logging node under the site first; if none is found, a new
                        // one is added.
                        updatedLoggedData = Manager.FindObject(savedLoggingFunction.FullDescription,ObjectType.LoggingFunction, parentSite,true);

                        if (updatedLoggedData == null)
                        {
                            updatedLoggedData = AddPWObject(objLoggedData.FullDescription, ObjectType.LoggingFunction, parentSite);
                        }

                        loggingFunctionPWObject = updatedLoggedData;
                        // Marks the merge path. It decides whether the post-creation event gets
                        // the merged function or null.
                        loggingfunctionSaved = true;
                    }
                    else
                    {
                        // No file yet: a new logging node is added under the site, and the
                        // incoming data is what gets saved.
                        loggingFunctionPWObject = AddPWObject(objLoggedData.FullDescription, ObjectType.LoggingFunction, loggingFunctionPWObject);
                        savedLoggingFunction = objLoggedData;
                    }

                    // The structure is saved before the file is written, on both paths.
                    m_fileStructure.SaveFileStructure(DataBaseLocation, this);

                    savedLoggingFunction.SiteName = savingSiteName;

                    XmlDocument xmlDocument = savedLoggingFunction.GetXMLData();
                    try
                    {
                        xmlDocument.Save(matchingFilePath);

                        // The pre-update and post-creation events fire only when the file exists
                        // after Save.
                        if (File.Exists(matchingFilePath))
                        {
                            updatedLoggedData = loggingFunctionPWObject;
                            if (updatedLoggedData!=null && OnPreUpdateLoggingFunction != null)
                            {
                                OnPreUpdateLoggingFunction(this, updatedLoggedData);
                            }
                            if (loggingfunctionSaved)
                            {
                                if (OnExportDataPostPWObjectCreationEventHandler != null)
                                {
                                    OnExportDataPostPWObjectCreationEventHandler(this, new UpdatePWObjectEventArgs(updatedLoggedData, savedLoggingFunction, objLoggedData, loggingfunctionSaved));
                                }
                            }
                            else
                            {
                                if (OnExportDataPostPWObjectCreationEventHandler != null)
                                {
                                    OnExportDataPostPWObjectCreationEventHandler(this, new UpdatePWObjectEventArgs(updatedLoggedData, null, objLoggedData, loggingfunctionSaved));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ModelessMessageBox.Show(string.Format("{0} {1} {2}", DalleRex.DataBaseLibrary.Language.srLoggedDataError, matchingFilePath, ex), DalleRex.DataBaseLibrary.Language.srDataError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srLoggedDataError);
                }
            }
            // Runs after the lock is released. FileDate is taken from the file on disk, and
            // OnAddLoggingFunction gets the logging node, which is searched for first when the
            // node held is not a logging node.
            if (loggingFunctionPWObject != null)
            {
                objLoggedData.FileDate = File.GetLastWriteTime(this.GetLoggingFunctionFilePath(objLoggedData));
                if (loggingFunctionPWObject.DataObjectType != ObjectType.LoggingFunction)
                {
                    if (loggingFunctionPWObject.IsReferenced)
                    {
                        PWObject objSitePWObject = Manager.FindObject(objLoggedData.SiteName, ObjectType.Site, null, false);
                        updatedLoggedData = Manager.FindObject(objLoggedData.FullDescription, ObjectType.LoggingFunction, objSitePWObject, false);
                    }
                    else if (updatedLoggedData == null)
                    {
                        updatedLoggedData = Manager.FindObject(objLoggedData.FullDescription, ObjectType.LoggingFunction, loggingFunctionPWObject, true);
                    }

                    if (OnAddLoggingFunction != null)
                    {
                        OnAddLoggingFunction(this, updatedLoggedData, objLoggedData);
                    }
                }
                else
                {
                    if (OnAddLoggingFunction != null)
                    {
                        OnAddLoggingFunction(this, loggingFunctionPWObject, objLoggedData);
                    }
                }
            }
            return (loggingFunctionPWObject != null);
            #endregion AddLoggingFunction
        }

		/// <summary>
		/// Returns a data file from the site folder whose full path equals the expected one once
		/// spaces are removed. For example, an existing "Flow1.log.xml" is returned when "Flow
		/// 1.log.xml" is expected. The comparison is case-sensitive. Without a match, the expected
		/// path is returned.
		/// </summary>
		private string GetMatchingFilePath(LoggingFunction objLoggedData)
		{
	        string expectedPath = GetLoggingFunctionFilePath(objLoggedData);
			string strSitePath = GetSitePath(objLoggedData.SiteName);
			if (Directory.Exists(strSitePath))
			{
				string[] astrFiles = Directory.GetFiles(strSitePath, "*"+DATA_FILE_EXT);
                foreach (string a_strFile in astrFiles)
				{
					if(a_strFile.Replace(" ","").Equals(expectedPath.Replace(" ",""))) return a_strFile;
				}
			}
			return expectedPath;
		}

		/// <summary>
		/// Each site has a single event file named after the site, so every event block of a site
		/// lives in one file.
		/// </summary>
		private string GetEventDataFilePath(EventData objEventData)
		{
			return Path.Combine(GetSitePath(objEventData.SiteName),objEventData.SiteName) + EVENT_FILE_EXT;
		}

		private string GetEventDataFilePath(PWObject pw)
		{
			return Path.Combine(GetSitePath(pw),pw.Name) + EVENT_FILE_EXT;
		}

		public bool AddEventData(EventData objEventData)
		{
			return this.AddEventData(objEventData, false);
		}

		/// <summary>
		/// Merges event data into the site's single event file. With an existing file, extra
		/// parameters of blocks that match on type and channel are copied onto the stored blocks
		/// first. Unless a_blnExtraParamsOnly is set, entries are then appended to the matching
		/// stored block, and blocks with no match are added whole. Without a file, non-empty data
		/// is saved as it is; empty data writes nothing.
		/// </summary>
		public bool AddEventData(EventData objEventData, bool a_blnExtraParamsOnly)
		{
			PWObject pwObject = null;

            lock (LockObject())
			{
				int numberimports=0;
				if (objEventData.SiteName=="")
				{
					string[] astrFiles = Directory.GetDirectories(m_strDataBaseLoc);
					foreach (string name in astrFiles)
					{
						if (name.IndexOf(DalleRex.DataBaseLibrary.Language.srNewSite) >=0)
							numberimports++;
					}
					string dirPath = string.Format(@"{0}\{1} {2}",m_strDataBaseLoc,DalleRex.DataBaseLibrary.Language.srNewSite,numberimports);
					Directory.CreateDirectory(dirPath);
					objEventData.SiteName = string.Format("{0} {1}", DalleRex.DataBaseLibrary.Language.srNewSite, numberimports);
				}
				string strPath = GetEventDataFilePath(objEventData);
				// Finds the site node, or attaches it under the root and announces it, in the same
				// way as AddLoggingFunction.
				pwObject = this.Manager.FindObject(objEventData.SiteName, ObjectType.Site, this.Manager.Root,true);
				if (!this.Manager.ObjectExists(pwObject))
				{
					Manager.Root.Children.Add(pwObject);
					if (OnAddPWObjectEventHandler != null)
					{
						OnAddPWObjectEventHandler(this, new PWObjectEventArgs(pwObject));
					}
				}

					// The site folder is created here so that SetEventData can write the file even
					// for a site that was just made.
					string strFullSitePath = Path.Combine(m_strDataBaseLoc, pwObject==null?"":pwObject.Name);
					if (!Directory.Exists(strFullSitePath))
					{
						Directory.CreateDirectory(strFullSitePath);
					}

				if (File.Exists(strPath))
				{
					EventData masterData = GetEventData(strPath);
					// An event file that cannot be read is left as it is, and nothing is imported.
					if (masterData == null)
					{
						return false;
					}
					foreach (EventDataBlock newBlock in masterData.EventDataBlocks)
					{
						foreach (EventDataBlock loggerBlock in objEventData.EventDataBlocks)
						{
							//Add extra parameters to previously logged 
							if ((loggerBlock.Type == newBlock.Type)
								&& loggerBlock.ExtraParameters["Channel"] == newBlock.ExtraParameters["Channel"])
							{
								newBlock.AddParameters(loggerBlock.ExtraParameters);
							}
						}
					}

					if (!a_blnExtraParamsOnly)
					{
						foreach (EventDataBlock loggerBlock in objEventData.EventDataBlocks)
						{
							EventDataBlock master = masterData.GetEventDataBlock(loggerBlock.Type,loggerBlock.ExtraParameters["Channel"]);
							if (master != null)
							{
								foreach (EventEntry entry in loggerBlock.EventDataEntries)
								{
									master.AddEvent(entry);
								}
							}
							else
							{
                                masterData.SetEventDataBlock(loggerBlock);
							}
						}
					}
					// From here on the merged data stands for the call, so CallOnEvent after the
					// lock receives the merged set, not only the incoming blocks.
					objEventData = masterData;
					this.SetEventData(pwObject, objEventData);

				}
				else if (!objEventData.IsEmpty)
				{
					string description = objEventData.FullDescription;
					int i = 0;
					while (Manager.FindObject(description, ObjectType.EventData, pwObject, false) != null)
					{
						i++;
						description = objEventData.FullDescription + i.ToString();
					}
                    if (pwObject != null)
                    {
                        SetEventData(pwObject, objEventData);
                    }
                    Manager.FindObject(objEventData.FullDescription, ObjectType.EventData, pwObject, false);
				}
                m_fileStructure.SaveFileStructure(DataBaseLocation, this);
			}
            // Raised outside the lock with the final data.
            if (pwObject != null)
            {
                pwObject.CallOnEvent(objEventData);
            }
            return (pwObject != null);
		}

        /// <summary>
        /// Carries the event data into RemoveEmptyEventNodes during the tree walk and collects the
        /// nodes to delete, so that the removal happens after the walk instead of during it.
        /// </summary>
        private class TempData
        {
            public EventData EventData;
            public ArrayList NodesToRemove = new ArrayList();

            public TempData(EventData objEventData)
            {
                EventData = objEventData;
            }
        }

        /// <summary>
        /// Marks a node for removal when its name starts with the localised events, overflow, pump
        /// or rain-gauge text and some block in the data has no entries. The last three kinds also
        /// need the node's name to contain its own Channel value; a node without one uses "", which
        /// every name contains. Returning null keeps the walk going over every node.
        /// </summary>
        private PWObject RemoveEmptyEventNodes(PWObject a_objPWObject, object a_objData)
        {
            TempData tempData = a_objData as TempData;
            string channel = a_objPWObject.CustomValues.ContainsKey("Channel") ? a_objPWObject.CustomValues["Channel"].ToString() : "";

            foreach (EventDataBlock loggerBlock in tempData.EventData.EventDataBlocks)
            {

                if (a_objPWObject.Name.StartsWith(m_objCommonDataResourceManager.GetString("srEvents"))
                    && loggerBlock.EventDataEntries.Count == 0)
                {
                    tempData.NodesToRemove.Add(a_objPWObject);
                }

                else if (a_objPWObject.Name.StartsWith(m_objCommonDataResourceManager.GetString("srOverflow"))
                    && loggerBlock.EventDataEntries.Count == 0 && a_objPWObject.Name.IndexOf(channel) >= 0)
                {
                    tempData.NodesToRemove.Add(a_objPWObject);
                }

                else if (a_objPWObject.Name.StartsWith(m_objCommonDataResourceManager.GetString("srPump"))
                    && loggerBlock.EventDataEntries.Count == 0 && a_objPWObject.Name.IndexOf(channel) >= 0)
                {
                    tempData.NodesToRemove.Add(a_objPWObject);
                }

                else if (a_objPWObject.Name.StartsWith(m_objCommonDataResourceManager.GetString("srRainGauge"))
                    && loggerBlock.EventDataEntries.Count == 0 && a_objPWObject.Name.IndexOf(channel) >= 0)
                {
                    tempData.NodesToRemove.Add(a_objPWObject);
                }
            }

            return null;
        }

        #endregion
        #region SetEventData
        /// <summary>
        /// Guards against re-entry. SetEventData calls RemovePWObject, which for event nodes calls
        /// SetEventData again, and this flag makes those nested calls return at once.
        /// </summary>
        private bool m_bSetEventData = false;

		/// <summary>
		/// Writes the event file, adding the site node if it is missing, then removes event nodes
		/// whose blocks are empty and rebuilds the event nodes from the saved file. Empty XML
		/// deletes the file instead. The guard is cleared on both paths.
		/// </summary>
		public void SetEventData(PWObject objPWObject, EventData objEventData)
		{
			try
			{
                if (!m_bSetEventData)
                {
                    m_bSetEventData = true;
                    XmlDocument xmlDoc = new XmlDocument();
                    string strXmlData = objEventData.GetXMLData();
                    // The path comes from the data's own site name, not from objPWObject.
                    string strDestination = GetEventDataFilePath(objEventData);

                    if (strXmlData.Length > 0)
                    {
                        xmlDoc.LoadXml(strXmlData);

                        //Get The Site
                        PWObject pwSite = Manager.FindObject(objEventData.SiteName, ObjectType.Site, Manager.Root, false);
                        if (pwSite == null)
                        {
                            pwSite = AddPWObject(objEventData.SiteName, ObjectType.Site, Manager.Root, true);
                        }

                        xmlDoc.Save(strDestination);

                        PWObject siteParent = null;

                        if (objPWObject.DataObjectType != ObjectType.Site)
                        {
                            siteParent = GetAssociatedSite(objPWObject);
                        }
                        else siteParent = objPWObject;
                        
                        TempData tempData = new TempData(objEventData);

                        // The walk starts at the site, so only that site's event nodes are
                        // considered.
                        siteParent.RecurseObjects(RemoveEmptyEventNodes, tempData);

                        foreach (PWObject pwObjectToRemove in tempData.NodesToRemove)
                        {
                            RemovePWObject(pwObjectToRemove);
                        }

                        // LoadEventData adds a node for every block that lacks one and sets the
                        // type and channel again on nodes that already exist.
                        this.LoadEventData(strDestination, siteParent, this.m_strEventsDescription);
                    }
                    else
                    {
                        File.Delete(strDestination);
                    }
                    m_bSetEventData = false;
                }
            }
			catch
			{
                // A failure to save or rebuild is passed on to the caller.
                m_bSetEventData = false;
                throw;
            }
		}

		public EventData GetEventData(PWObject a_objPWObject)
		{
			return GetEventData(a_objPWObject, EventDataBlockTypes.ALL);
		}

		/// <summary>
		/// The file is found through the node's associated site, so a site and any of its direct
		/// children give the same event file.
		/// </summary>
		public EventData GetEventData(PWObject a_objPWObject, EventDataBlockTypes eType)
		{
			string strEventFilePath = Path.Combine(GetSitePath(a_objPWObject), GetAssociatedSite(a_objPWObject).Name) + EVENT_FILE_EXT;
			return GetEventData(strEventFilePath, eType);
		}

		public EventData GetEventData(string strFileName)
		{
			return GetEventData(strFileName, EventDataBlockTypes.ALL);
		}

		/// <summary>
		/// Returns null for a missing or unreadable file instead of throwing.
		/// </summary>
		public EventData GetEventData(string strFileName, EventDataBlockTypes eType)
		{
			EventData objEventData = null;

            try
			{
                if (File.Exists(strFileName))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(strFileName);
                    objEventData = new EventData();
                    objEventData.LoadXMLData(xmlDoc.InnerXml, eType);
                }
			} 
			catch 
			{
				objEventData = null;
			}
			return objEventData;
		}

		#endregion
		#region Set/GetConfigData

		private string GetConfigDataFilePath(LoggerConfig objLoggerConfig)
		{
			return GetConfigDataFilePath(objLoggerConfig, false);
		}

		private string GetConfigDataFilePath(LoggerConfig objLoggerConfig, bool a_blnVirtualSite)
		{
			return GetConfigDataFilePath(objLoggerConfig.SiteName, a_blnVirtualSite);
		}

		/// <summary>
		/// For site "North" this gives the North folder plus North.setup.xml, or
		/// North.virtual.setup.xml when a_blnVirtualSite is set.
		/// </summary>
		public string GetConfigDataFilePath(string siteName, bool a_blnVirtualSite)
		{
			string strExtOverRide = a_blnVirtualSite?VIRTUAL_SITE_EXT:SETUP_FILE_EXT;
			return Path.Combine(GetSitePath(siteName),siteName) + strExtOverRide;
		}
		public bool SetConfigData(LoggerConfig objLoggerConfig)
		{
			return SetConfigData(objLoggerConfig, false);
		}

		/// <summary>
		/// Saves a logger configuration as the site's setup file and brings the site node up to
		/// date. Inside the lock it finds or adds the site, copies four details onto it, writes the
		/// XML, saves the structure, adds a setup node if the site has none, and links a virtual
		/// site when asked. Config and view events fire only when a detail changed. A blank site
		/// name throws FatalDataBaseException.
		/// </summary>
		public bool SetConfigData(LoggerConfig objLoggerConfig,bool a_blnVirtualSite)
		{
			PWObject objPWObject = null;
			lock (LockObject())
			{
				if (objLoggerConfig.SiteName != "")
				{
					objPWObject = Manager.FindObject(objLoggerConfig.SiteName, ObjectType.Site, this.Manager.Root, false);
					if (objPWObject == null)
					{
						objPWObject = AddPWObject(objLoggerConfig, ObjectType.Site, this.Manager.Root, true);
					}
					if (objPWObject != null)
					{
						// Compared before the copy below, so the test sees the node's old phone
						// number, logger family, serial number and site ID.
						bool blnSiteDetailsChanged = 
							(objPWObject.PhoneNumber != objLoggerConfig.PhoneNumber ||
							objPWObject.LoggerFamily != objLoggerConfig.LoggerFamily ||
							objPWObject.SerialNumber != objLoggerConfig.SerialNumber ||
							objPWObject.SiteID != objLoggerConfig.SiteID);

						objPWObject.PhoneNumber = objLoggerConfig.PhoneNumber;
                        objPWObject.LoggerFamily = objLoggerConfig.LoggerFamily;
						objPWObject.SerialNumber = objLoggerConfig.SerialNumber;
						objPWObject.SiteID = objLoggerConfig.SiteID;
						string strPath = GetConfigDataFilePath(objLoggerConfig, a_blnVirtualSite);
						// A config without a file name takes the path it is being saved to.
						if (objLoggerConfig.FileName=="") objLoggerConfig.FileName = strPath;
						
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.LoadXml(objLoggerConfig.GetXMLData());
						xmlDocument.Save(strPath);

                        Manager.PhoneNumberSet(objPWObject);

                        // SerialNumberSet runs only when a checkserial reply from the host lists
                        // the site's logger family.
                        if (this.DeleteExistingSerial(objPWObject))
                        {
                            Manager.SerialNumberSet(objPWObject);
                        }

                        //Save the file structure (This gets called when a site is added)
                        m_fileStructure.SaveFileStructure(DataBaseLocation, this);

						bool blnSetupFound = false;
						// An existing setup node is left as it is. A site without one gets a node
						// with the localised config name.
						string setupName = DalleRex.DataBaseLibrary.Language.srConfig;
						foreach (PWObject child in objPWObject.Children)
						{
							if (child.DataObjectType == ObjectType.SetupFile)
							{
								setupName = child.Name;
								blnSetupFound = true;
								break;
							}
						}

						if (!blnSetupFound)
						{
							this.AddPWObject(setupName, ObjectType.SetupFile, objPWObject, false);
						}

						if (a_blnVirtualSite && objLoggerConfig.HasVirtualSite)
						{
							this.CheckForVirtualConfig(objPWObject, objLoggerConfig.VirtualSiteName);
						}

						if (blnSiteDetailsChanged)
						{
							if (OnSetConfigEventHandler != null)
							{
								OnSetConfigEventHandler(this,new PWObjectEventArgs(objPWObject));
							}

							if (FileStructure.RunViewMatch(m_Views, objPWObject, false))
                            {
                                if (OnViewUpdateEventHandler != null)
                                {
                                    OnViewUpdateEventHandler(this, new PWObjectEventArgs(objPWObject));
                                }
							}
						}
					}
				}
				else
				{
					throw new FatalDataBaseException(DalleRex.DataBaseLibrary.Language.srNoAssociatedSite);
				}
			}
			return (objPWObject!=null);
		}

		/// <summary>
		/// Sends checkserial through the host. Each reply's output may be one string or an array;
		/// the result is true as soon as one contains the site's logger family. Without a host the
		/// result is false.
		/// </summary>
		private bool DeleteExistingSerial(PWObject objSitePWObject)
		{
			bool foundexisting=false;
			if(m_objHost != null)
			{
                PlugCmd objPlugCmd = new PlugCmd(this, "", "checkserial", null);
                System.Collections.ArrayList alReturn = new System.Collections.ArrayList();
				m_objHost.ExecuteReturn(objPlugCmd,out alReturn);
				foreach (PlugCmd plgCmd in alReturn)
				{
					if (plgCmd.ArgOut!=null)
					{
						System.Collections.ArrayList checkList = new ArrayList();
						if(plgCmd.ArgOut is string)
						{
							checkList.Add(plgCmd.ArgOut);
						}
						else if(plgCmd.ArgOut is Array)
						{
							checkList.AddRange(plgCmd.ArgOut as Array);
						}
						foundexisting = checkList.Contains(objSitePWObject.LoggerFamily); 
						if(foundexisting) break;
					}
				}
			}
			return foundexisting;
		}

		/// <summary>
		/// Gets the filepath to the config file for the specified site object.
		/// </summary>
		/// <param name="a_objPWObject">Site Object or child of site</param>
		/// <returns></returns>
		private string GetPath(PWObject a_objPWObject)
		{
            // Uses the associated site's name, so a log node gives its site's setup file.
            return Path.Combine(GetSitePath(a_objPWObject), GetAssociatedSite(a_objPWObject).Name) + SETUP_FILE_EXT;
        }

        /// <summary>
        /// A referenced site uses the virtual file in the folder of the site it references: virtual
        /// site V referencing Main gives Main's folder plus Main.virtual.setup.xml. Otherwise the
        /// node's own name is used. Errors are shown and rethrown.
        /// </summary>
        private string GetVirtualPath(PWObject a_objPWObject)
		{
			string path="";
            try
            {
                if (a_objPWObject.IsReferenced)
                {
                    path = string.Format(@"{0}\{1}{2}", GetSitePath(a_objPWObject.ReferencedParent.Name), a_objPWObject.ReferencedParent.Name, VIRTUAL_SITE_EXT);
                }
                if (path.Length == 0)
                {
                    path = string.Format(@"{0}\{1}{2}", GetSitePath(a_objPWObject.Name), a_objPWObject.Name, VIRTUAL_SITE_EXT);
                }
            }
            catch (Exception ex)
            {
                ModelessMessageBox.Show("GetVirtualPath\r\n"+ex.Message);
                throw ex;
            }
			return path;
		}

		/// <summary>
		/// Fills the given config from the setup file, falling back to the virtual file. When
		/// neither exists, the config is left untouched.
		/// </summary>
		public void GetConfigData(PWObject a_objPWObject, LoggerConfig loggerConfig) {
			string configFilePath = GetPath(a_objPWObject);

			if (!File.Exists(configFilePath)) {
				configFilePath = GetVirtualPath(a_objPWObject);
				if (!File.Exists(configFilePath)) {
					return;
				}
			}
			GetConfigData(configFilePath, loggerConfig);
		}

        /// <summary>
        /// Looks in this order: a site with referenced children uses its own virtual file, a
        /// referenced site uses its referenced site's virtual file, then comes the plain setup
        /// file, then the node's own virtual file. Each step runs only when the one before gave
        /// null, which happens when its file is missing.
        /// </summary>
        public LoggerConfig GetConfigData(PWObject a_objPWObject, Type typLoggerConfig)
        {
            LoggerConfig loggerConfig = null;

            PWObject associatedSite = GetAssociatedSite(a_objPWObject);

            if (associatedSite.HasReferencedChildren)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(associatedSite), typLoggerConfig);
            }
            else if (associatedSite.IsReferenced)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(associatedSite.ReferencedParent), typLoggerConfig);
            }

            if (loggerConfig == null)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetPath(a_objPWObject), typLoggerConfig);
            }

            if (loggerConfig == null)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(a_objPWObject), typLoggerConfig);
            }

            return loggerConfig;
        }

        /// <summary>
        /// Same search order as the typed overload. With bAutoDetectConfigType, a found config is
        /// replaced by the family-specific instance the host supplies.
        /// </summary>
        public LoggerConfig GetConfigData(PWObject a_objPWObject, bool bAutoDetectConfigType)
		{
			LoggerConfig loggerConfig = null;

            PWObject associatedSite = GetAssociatedSite(a_objPWObject);
            
            if (associatedSite.HasReferencedChildren)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(associatedSite), bAutoDetectConfigType);
            }
            else if (associatedSite.IsReferenced)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(associatedSite.ReferencedParent), bAutoDetectConfigType);
			}
			
            if (loggerConfig == null)
			{
                loggerConfig = GetConfigData(a_objPWObject, GetPath(a_objPWObject), bAutoDetectConfigType);
            }

            if (loggerConfig == null)
            {
                loggerConfig = GetConfigData(a_objPWObject, GetVirtualPath(a_objPWObject), bAutoDetectConfigType);
			}

			return loggerConfig;
		}

		public object GetConfigData(PWObject a_objPWObject, Type type, object[] typeArgs)
		{
			return GetConfigData(GetPath(a_objPWObject), type, typeArgs);
		}

		/// <summary>
		/// Creates the type with typeArgs and fills it when it is a LoggerConfig. The object is
		/// returned even when the file is missing, unlike the overloads that return null.
		/// </summary>
		public object GetConfigData(string fileName, Type type, object[] typeArgs)
		{
			object configData = Activator.CreateInstance(type, typeArgs);
			LoggerConfig loggerConfig = configData as LoggerConfig;
			GetConfigData(fileName,loggerConfig);
			return configData;
		}

		private LoggerConfig GetConfigData(PWObject a_objPWObject,string strFileName, Type typLoggerConfig)
        {
			LoggerConfig loggerConfig = Activator.CreateInstance(typLoggerConfig) as LoggerConfig;
			return GetConfigData(strFileName, loggerConfig);
		}

		/// <summary>
		/// Returns null for a missing file. A load error is rethrown as LoggedConfigException, with
		/// the file name put before the message. Loading runs under the database lock.
		/// </summary>
		public LoggerConfig GetConfigData(string strFileName, LoggerConfig loggerConfig)
		{
			LoggerConfig loggerConfigRet = loggerConfig; 
            try
            {
                if (File.Exists(strFileName))
                {
                    if (loggerConfigRet != null)
                    {
                        lock (LockObject())
                        {
                            loggerConfigRet.LoadXMLData(strFileName);
                        }
                    }
                }
                else
                {
                    loggerConfigRet = null;
                }
            }
            catch (Exception ex)
            {
                loggerConfigRet = null;
                throw new DalleRex.CommonData.LoggedConfigException(strFileName + "\n" + ex.Message, ex.InnerException);
            }
			return loggerConfigRet;
		}

		/// <summary>
		/// Loads the file as a base LoggerConfig to read the logger family, then asks the host's
		/// getloggerconfig for an instance for that family. The first reply that carries a
		/// LoggerConfig is loaded from the same file and returned. Without one, the base config is
		/// loaded a second time.
		/// </summary>
		private LoggerConfig GetConfigData(PWObject a_objPWObject, string strFileName, bool bAutoDetectConfigType)
		{
			LoggerConfig loggerConfigTemp = null;       
            LoggerConfig loggerConfig = GetConfigData(a_objPWObject, strFileName, typeof(LoggerConfig));
            if (loggerConfig != null)
			{
				if (bAutoDetectConfigType && loggerConfig.LoggerFamily!=null && loggerConfig.LoggerFamily.Length>0)
				{
                    PlugCmd objPlugCmd = new PlugCmd(this, "", "getloggerconfig", loggerConfig.LoggerFamily);
                    ArrayList alReturn;
					m_objHost.ExecuteReturn(objPlugCmd,out alReturn);
					if (alReturn!=null)
					{
						foreach (object obj in alReturn)
						{
							PlugCmd objReturn = obj as PlugCmd;
							if (objReturn!=null && objReturn.ArgOut!=null)
							{
								loggerConfigTemp = objReturn.ArgOut as LoggerConfig;
								if (loggerConfigTemp != null) break;
							}
						}
					}
					if (loggerConfigTemp==null) loggerConfigTemp = loggerConfig;
					lock (LockObject())
					{
						loggerConfigTemp.LoadXMLData(strFileName);
					}
					loggerConfig = loggerConfigTemp;
				}
			}
			return loggerConfig;
		}
		#endregion
		#region Database Functions
		/// <summary>
		/// Replaces the manager's root with the given tree, without saving and without raising
		/// events.
		/// </summary>
		public void AddPWObjectTree(PWObject rootnode) 
		{
            Manager.Root = rootnode;
        }

        /// <summary>
        /// Adds the site without AddPWObjectEx's add event, flags it as derived, and writes the
        /// skeleton XML marker into its folder. The add event is raised only after that, so
        /// handlers already see IsDerivedSite set.
        /// </summary>
        public PWObject AddDerivedSite(DerivedSiteSkeleton derivedSiteSkeleton, PWObject objParentPWObject)
        {
            string siteName = derivedSiteSkeleton.Name;
            PWObject derivedSite = AddPWObjectEx(siteName, ObjectType.Site, objParentPWObject, false);
            if (derivedSite != null)
            {
                derivedSite.IsDerivedSite = true;
                // The marker file in the new site's folder holds the skeleton.
                TextWriter writer = new StreamWriter(Path.Combine(GetSitePath(derivedSite.Name), PWObject.GetDerivedSiteFileName(derivedSite.Name)));
                new System.Xml.Serialization.XmlSerializer(derivedSiteSkeleton.GetType()).Serialize(writer, derivedSiteSkeleton);
                writer.Close();
            }

            if (derivedSite != null && OnAddPWObjectEventHandler != null)
			{
                OnAddPWObjectEventHandler(this, new PWObjectEventArgs(derivedSite));
			}

            return derivedSite;
        }

        /// <summary>
		/// Adds a Site to the Database
		/// </summary>
		/// <param name="objCfg"></param>
		/// <param name="ePWObjectType"></param>
		/// <param name="objParent"></param>
		/// <param name="bUpdateFileList"></param>
		/// <returns></returns>
        private PWObject AddPWObject(LoggerConfig objCfg, ObjectType ePWObjectType, PWObject objParent, bool bUpdateFileList)
		{
			// Throws when the site cannot be created, so SetConfigData never goes on with a null
			// site.
			PWObject objPWObject = AddPWObject(objCfg.SiteName, ePWObjectType, objParent);
			if (objPWObject == null)
			{
				throw new Exception("Failed to save site " + objCfg.SiteName);
			}
			objPWObject.PhoneNumber = objCfg.PhoneNumber;
			objPWObject.LoggerFamily = objCfg.LoggerFamily;
			objPWObject.SerialNumber = objCfg.SerialNumber;
			objPWObject.SiteID = objCfg.SiteID;
            if (bUpdateFileList)
			{
				m_fileStructure.SaveFileStructure(DataBaseLocation,this);
			}
			return objPWObject;
		}
		
		/// <summary>
		/// Adds a PWobject into the database
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="ePWObjectType"></param>
		/// <param name="objParentPWObject"></param>
		/// <param name="bUpdateFileList"></param>
		/// <returns></returns>
        public PWObject AddPWObject(string strName, ObjectType ePWObjectType, PWObject objParentPWObject, bool bUpdateFileList)
		{	
            // Raises the add event; bUpdateFileList decides whether the structure is saved.
            PWObject objPWObject = AddPWObjectEx(strName, ePWObjectType, objParentPWObject, true);

            if (bUpdateFileList)
			{
				m_fileStructure.SaveFileStructure(DataBaseLocation,this);
			}
			return objPWObject;	
		}

        public PWObject AddPWObject(string strName, ObjectType ePWObjectType, PWObject objParentPWObject)
        {
            // Raises the add event but does not save the structure.
            return AddPWObjectEx(strName, ePWObjectType, objParentPWObject, true);	
        }
		
		/// <summary>
		/// Add a PWObject to the datatbase
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="ePWObjectType"></param>
		/// <param name="objParentPWObject"></param>
		/// <returns></returns>
        private PWObject AddPWObjectEx(string strName, ObjectType ePWObjectType, PWObject objParentPWObject, bool sendEventToInformClients)
        {
            bool exists;
            PWObject objPWObject = null;
            lock (LockObject())
            {
                if (strName.Trim().Length > 0)
                {
	                // IsLegalPWObjectName also trims strName through ref, so the stored name has
	                // no outer spaces.
	                if(DataBase.IsLegalPWObjectName(ref strName))
	                {
                        exists = Directory.Exists(m_strDataBaseLoc);
	                    if ( !exists && ModelessMessageBox.Show(string.Format("{0}\n{1}. {2}", m_strDataBaseLoc, 
		                    DalleRex.DataBaseLibrary.Language.srDataBaseLocationNotFound, 
		                    DalleRex.DataBaseLibrary.Language.srCreate), 
		                    DalleRex.DataBaseLibrary.Language.srConfirm, 
		                    MessageBoxButtons.YesNo, 
		                    MessageBoxIcon.Question, 
		                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
	                    {
                            exists = Directory.CreateDirectory(m_strDataBaseLoc) != null;
	                    }
	                    if (exists)
	                    {
		                    if (Manager.CanAddObject(objParentPWObject,ePWObjectType))
		                    {
			                    objPWObject = Manager.CreatePWObject(strName,ePWObjectType,objParentPWObject);
			                    if (objParentPWObject == null || objPWObject != null)
			                    {
				                    PWObject site = null;
				                    if (ePWObjectType >= ObjectType.Site) 
				                    {
					                    site = GetAssociatedSite(objPWObject);
                        
                                        if (FileStructure.RunViewMatch(m_Views, site, false))
                                        {
                                            if (OnViewUpdateEventHandler != null)
                                            {
                                                OnViewUpdateEventHandler(this, new PWObjectEventArgs(site));
                                            }
                                        }
				                    }
                                    string siteName = site != null ? site.Name : strName;
				                    string newPath = Path.Combine(m_strDataBaseLoc, siteName);
                                    // Enterprise groups and enterprises get no folder. A site's
                                    // folder, and the folder of any child, is named after the
                                    // site.
                                    if ((ePWObjectType > ObjectType.Enterprise) && !Directory.Exists(newPath))
				                    {
					                    Directory.CreateDirectory(newPath);
				                    }
				                    // A node created without a parent becomes the new root.
				                    if (objPWObject != null && objParentPWObject == null) 
				                    {
					                    Manager.Root = objPWObject;
				                    }
                    					
				                    // A hook for derived classes, called for each node created;
				                    // here it does nothing.
				                    AddDatabaseObject(objPWObject);
			                    }
			                    else if (objPWObject!=null)
                                {
                                    ModelessMessageBox.Show(string.Format("{0} {1}", objPWObject.DataObjectTypeDesc, DalleRex.DataBaseLibrary.Language.srAlreadyExists), DalleRex.DataBaseLibrary.Language.srDatabaseError, MessageBoxButtons.OK, MessageBoxIcon.Error);
			                    }
                            }
		                    else
                            {
                                ModelessMessageBox.Show(string.Format("{0} {1} {2} {3}", DalleRex.DataBaseLibrary.Language.srCannotAddA, ePWObjectType.ToString(), DalleRex.DataBaseLibrary.Language.srObjectToA, objParentPWObject.DataObjectType.ToString(), DalleRex.DataBaseLibrary.Language.srObject), DalleRex.DataBaseLibrary.Language.srDataError, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		                    }
	                    }
                        if (objPWObject != null)
                        {
                            // The derived flag follows whether the marker file exists in the
                            // node's folder.
                            string strDerivedSiteFile = GetDirectoryPath(objPWObject)+"\\"+PWObject.GetDerivedSiteFileName(objPWObject.Name);
                            objPWObject.IsDerivedSite = File.Exists(strDerivedSiteFile);
                        }			
	                }
	                else
	                {
		                throw new Exception(string.Format(DalleRex.DataBaseLibrary.Language.srNameContainsIllegalCharacters, ILLEGAL_CHARS));
	                }
                }
                else
                {
                    throw new Exception(DalleRex.DataBaseLibrary.Language.srCannotAddBlankSitename);
                }
	        }
            if (sendEventToInformClients && objPWObject != null)
            {
                if (exists && OnAddPWObjectEventHandler != null)
				{
					OnAddPWObjectEventHandler(this, new PWObjectEventArgs(objPWObject));
			    }
				
            }
	        return objPWObject;
        }

		/// <summary>
		/// Removes derived-site descendants first, each with its own remove event, then the object
		/// itself. Removing a site runs view matching with the removal flag set.
		/// </summary>
		public bool RemovePWObject(PWObject objPWObject)
		{
            //Removed all children which are derived sites
            List<PWObject> siteChildren = objPWObject.Select(pwObject => { return pwObject.IsDerivedSite; }, true);

            foreach (PWObject childSite in siteChildren)
            {
                RemovePWObject(childSite, true);
            }

            bool blnRemoved = RemovePWObject(objPWObject, true);
            if (objPWObject.DataObjectType == ObjectType.Site && 
                FileStructure.RunViewMatch(m_Views, objPWObject, true))
            {
                if (OnViewUpdateEventHandler!=null)
                {
                    OnViewUpdateEventHandler(this, new PWObjectEventArgs(objPWObject));
                }
            }

            return blnRemoved;
        }

        /// <summary>
		/// Removes a pwObeject from the database
		/// </summary>
		/// <param name="a_objPWObject"></param>
		/// <returns></returns>
        private bool RemovePWObject(PWObject a_objPWObject, bool bFireEvent)
		{
			bool blnRetVal = false;
			lock (LockObject())
			{
				if(a_objPWObject.DataObjectType > ObjectType.DataBase)
				{
                    Cursor current = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;

					if (OnRemovingPWObjectEventHandler != null)
					{
						OnRemovingPWObjectEventHandler(this, new PWObjectEventArgs(a_objPWObject));
					}

					blnRetVal = true;
					// Children are always taken from index 0 while removals succeed; a failed
					// child stops the loop.
					while(blnRetVal && a_objPWObject.Children.Count > 0)
					{
						blnRetVal = RemovePWObject((PWObject)a_objPWObject.Children[0], false);
					} 
					if (blnRetVal)
					{
						string strPath = "";
						switch (a_objPWObject.DataObjectType) 
						{
							case ObjectType.EnterpriseGroup:
								break;
							case ObjectType.Enterprise:
								break;
							case ObjectType.Site:
								strPath = Path.Combine(m_strDataBaseLoc,a_objPWObject.Name.Trim());
								break;
							case ObjectType.LoggingFunction:
								strPath = Path.Combine(GetSitePath(a_objPWObject), a_objPWObject.Name+DATA_FILE_EXT);

                                // A log that is not in its own site folder is looked for in the
                                // referenced site's folder.
                                if (!File.Exists(strPath))
                                {
                                    PWObject parentSite = GetAssociatedSite(a_objPWObject);
                                    if (parentSite.IsReferenced)
                                    {
                                        strPath = Path.Combine(GetSitePath(parentSite.ReferencedParent), a_objPWObject.Name + DATA_FILE_EXT);
                                    }
                                }
								break;
							case ObjectType.SetupFile:
								strPath = Path.Combine(GetSitePath(a_objPWObject), a_objPWObject.Parent.Name+SETUP_FILE_EXT);
                                // Falls back to the virtual setup file when the plain one is
                                // missing.
                                if (!File.Exists(strPath))
                                {
                                    strPath = Path.Combine(GetSitePath(a_objPWObject), a_objPWObject.Parent.Name + VIRTUAL_SITE_EXT);
                                }
								break;
							case ObjectType.EventData:
								//Remove Event Data From File
								EventDataBlockTypes eType = (a_objPWObject.CustomValues.ContainsKey("EventDataType")) ? (EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"] : EventDataBlockTypes.NONE;
								string strChannel = (a_objPWObject.CustomValues.ContainsKey("Channel")) ? a_objPWObject.CustomValues["Channel"].ToString() : "";
								EventData objEventData = this.GetEventData(a_objPWObject);
								if (objEventData != null)
								{
									// If the block cannot be removed, the whole removal counts as
									// failed and the node stays.
									if (objEventData.RemoveEventDataBlock(eType,strChannel))
									{
										this.SetEventData(a_objPWObject, objEventData);
									}
                                    else blnRetVal = false;
								}
								break;
						}
						if (blnRetVal && Manager.RemovePWObject(a_objPWObject,strPath))
						{
							// Only removals at site level or above save the structure; lower nodes
							// are rebuilt from the site folders by LoadSiteChildren.
							if(a_objPWObject.DataObjectType <= ObjectType.Site)
							{
								m_fileStructure.SaveFileStructure(DataBaseLocation,this);
							}
						}
                        if (OnRemovePWObjectEventHandler != null && bFireEvent && blnRetVal)
						{
							OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(a_objPWObject));
						}
					}
                    Cursor.Current = current;
				}
				else
				{
					ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srObjectCannotBeRemoved, DalleRex.DataBaseLibrary.Language.srDataError,MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
				}
			}
			return blnRetVal;
		}
		
		/// <summary>
		/// rename the PWObject in the database current
		/// </summary>
		/// <param name="objPWObject"></param>
		/// <param name="strNewName"></param>
		/// <returns></returns>
		public bool RenamePWObject(PWObject objPWObject, string strNewName)
		{
			return RenamePWObject(objPWObject,strNewName,false);
		}
        
        /// <summary>
		/// Rename a previously added pwObject
		/// </summary>
		/// <param name="objPWObject"></param>
		/// <param name="strNewName"></param>
		/// <param name="blnAllowLoggedData"></param>
		/// <returns></returns>
        private bool RenamePWObject(PWObject objPWObject, string strNewName, bool blnAllowLoggedData)
		{
			bool blnRetVal = false;
            LoggerConfig objLoggerConfig = null;
			lock (LockObject())
			{
				if(objPWObject.DataObjectType > ObjectType.DataBase && (blnAllowLoggedData||(objPWObject.DataObjectType <= ObjectType.Site)))
				{
					if(DataBase.IsLegalPWObjectName(ref strNewName))
					{
						string source = Path.Combine(m_strDataBaseLoc, objPWObject.Name);
						string destination = Path.Combine(m_strDataBaseLoc,strNewName);
						PWObject objParent = (objPWObject.DataObjectType != ObjectType.Site 
                                            && objPWObject.DataObjectType != ObjectType.EnterpriseGroup 
                                            && objPWObject.DataObjectType != ObjectType.Enterprise)?
							objPWObject.Parent:null;
						PWObject objExisting = Manager.FindObject(strNewName, objPWObject.DataObjectType, objParent, false);
						// A rename that only changes case is allowed even though the existing
						// object is found, because source and destination compare equal in upper
						// case, as with "north" to "North".
						if (objExisting == null || source.ToUpper() == destination.ToUpper())
						{
                            if (objPWObject.DataObjectType == ObjectType.Site)
							{
								// A change of case alone skips the folder move and all file
								// rewriting.
								if (source.ToUpper() != destination.ToUpper())
								{
									if (OnRenamePWObjectEventHandler != null)
									{
										OnRenamePWObjectEventHandler(this,new RenamePWObjectEventArgs(objPWObject,""));
									}
									if (Directory.Exists(source))
                                    {
                                        Directory.Move(source, destination);
                                    }
                                    string[] filesToRename = { "*" + DATA_FILE_EXT, "*" + EVENT_FILE_EXT, "*" + SETUP_FILE_EXT, "*" + VIRTUAL_SITE_EXT };
									foreach (string filesRename in filesToRename)
									{
                                        string[] dataFiles = Directory.GetFiles(destination, filesRename);
										foreach (string file in dataFiles)
										{                                            
											XmlDocument xDoc = new XmlDocument();
											xDoc.XmlResolver = null;
											xDoc.Load(file);
											if (RenameProductDocument(xDoc, strNewName, objPWObject.Name) > 0)
											{
                                                xDoc.Save(file);
											}
											string fileRenameDest = Path.Combine(destination, new FileInfo(file).Name);
                                            if (file.EndsWith(EVENT_FILE_EXT))
											{
                                                File.Move(fileRenameDest, Path.Combine(destination, strNewName) + EVENT_FILE_EXT);
                                            }
											if (file.EndsWith(VIRTUAL_SITE_EXT))
											{
                                                string tempFileName = Path.Combine(destination, strNewName) + VIRTUAL_SITE_EXT;
                                                File.Move(fileRenameDest, tempFileName);

                                                // The node briefly takes the new name so that
                                                // CheckForVirtualConfig works with it. It then gets
                                                // the old name back until the re-registration below.
                                                string currentName = objPWObject.Name;
                                                objPWObject.Name = strNewName;

                                                if (objPWObject.IsReferenced)
                                                {
                                                    CheckForVirtualConfig(objPWObject, objPWObject.ReferencedParent.Name);
                                                }
                                                objPWObject.Name = currentName;
                                            }
                                            else if (file.EndsWith(SETUP_FILE_EXT))
                                            {
                                                File.Move(fileRenameDest, Path.Combine(destination, strNewName) + SETUP_FILE_EXT);
                                            }
											
										}
									}
                                    if (objPWObject.IsReferenced)
                                    {
                                        // ReNaming a normal Virtual Logger
                                        string virtualPath = GetVirtualPath(objPWObject);
                                        // The virtual config is read now and saved only after
                                        // re-registration, inside the try that restores the old
                                        // name on failure.
                                        objLoggerConfig = GetConfigData(objPWObject, virtualPath, false);
                                        objLoggerConfig.VirtualSiteName = strNewName;

                                        // Now update any Logged Data and Events that refer to the old Virtual Name,
                                        // in the folder of the site it references
                                        string[] virtualFilesToRename = { "*" + DATA_FILE_EXT, "*" + EVENT_FILE_EXT };
                                        foreach (string filesRename in virtualFilesToRename)
                                        {
                                            string[] dataFiles = Directory.GetFiles(GetDirectoryPath(objPWObject), filesRename);
                                            foreach (string file in dataFiles)
                                            {
                                                XmlDocument xDoc = new XmlDocument();
                                                xDoc.XmlResolver = null;
                                                xDoc.Load(file);
                                                if (RenameProductDocument(xDoc, strNewName, objPWObject.Name) > 0)
                                                {
                                                    xDoc.Save(file);
                                                }
                                            }
                                        }
                                    }
									blnRetVal = true;
								}
								else
								{
									blnRetVal = true;
								}
							}
							else blnRetVal = true;
							string strOldName = objPWObject.Name;
							if (blnRetVal)
							{
								// The node leaves the manager before the name changes and rejoins
								// it afterwards, so its registration follows the new name.
								if(Manager.ObjectExists(objPWObject))
								{
									Manager.RemovePWObjectFromManager(objPWObject);
								}
								objPWObject.Name = strNewName;
                                try
                                {
                                    Manager.AddPWObjectToManager(objPWObject);
                                    if (objLoggerConfig != null)
                                    {
                                        this.SetConfigData(objLoggerConfig, true);
                                    }
                                    m_fileStructure.SaveFileStructure(DataBaseLocation, this);
                                }
                                catch
                                {
                                    if (Manager.ObjectExists(objPWObject))
                                    {
                                        Manager.RemovePWObjectFromManager(objPWObject);
                                    }
                                    objPWObject.Name = strOldName;
                                    Manager.AddPWObjectToManager(objPWObject);
                                    throw;
                                }
							}

                            // The derived-site marker is named after the site, so it is renamed as
                            // well.
                            if (blnRetVal && objPWObject.IsDerivedSite)
                            {
                                string sitePath = GetSitePath(objPWObject.Name);
                                string dstDerivedSiteFile = sitePath + @"\" + PWObject.GetDerivedSiteFileName(objPWObject.Name);

                                string sourceDerivedSiteFile = sitePath + @"\" + PWObject.GetDerivedSiteFileName(strOldName);
                                File.Move(sourceDerivedSiteFile, dstDerivedSiteFile);
                            }

							if (OnRenamePWObjectEventHandler != null)
							{
								if (blnRetVal)
								{
									// Runs on a thread-pool thread, so the handler may run after
									// this method returns and off the UI thread.
									ThreadPool.QueueUserWorkItem(delegate(object e)
					                {
                                        RenamePWObjectEventArgs eargs = new RenamePWObjectEventArgs(objPWObject, strOldName);
                                        OnRenamePWObjectEventHandler(this, eargs);
                                    });
								}
							}
                            if (objPWObject.DataObjectType == ObjectType.Site && FileStructure.RunViewMatch(m_Views, objPWObject, false))
                            {
                                if (OnViewUpdateEventHandler != null)
                                {
                                    OnViewUpdateEventHandler(this, new PWObjectEventArgs(objPWObject));
                                }
                            }
						}
						else
						{
							ModelessMessageBox.Show(string.Format("{0} {1}",objPWObject.DataObjectType.ToString(), DalleRex.DataBaseLibrary.Language.srAlreadyExists),
								DalleRex.DataBaseLibrary.Language.srDalleRex,
								MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
						}
					}
					else
					{
						throw new Exception(string.Format(DalleRex.DataBaseLibrary.Language.srNameContainsIllegalCharacters, ILLEGAL_CHARS));
					}
				}
				else
				{
					ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srCannotBeRenamed,
						DalleRex.DataBaseLibrary.Language.srDataError,
						MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
				}
			}
			return blnRetVal;
		}
		/// <summary>
		/// move an existing PWObject to a new parent in the database
		/// </summary>
		/// <param name="objPWObject"></param>
		/// <param name="objNewParent"></param>
		/// <returns></returns>
		public bool MovePWObject(PWObject objPWObject, PWObject objNewParent, bool bSendEvents)
		{
			return MovePWObject(objPWObject, objNewParent, bSendEvents, false);
		}
        
        /// <summary>
		/// move an existing PWObject to a new parent in the database
		/// </summary>
		/// <param name="objPWObject"></param>
		/// <param name="objNewParent"></param>
		/// <param name="bSendEvents"></param>
		/// <returns></returns>
		public bool MovePWObject(PWObject objPWObject, PWObject objNewParent, bool bSendEvents, bool blnVirtualMove)
		{
			bool blnMovePWObject = false;
			lock (LockObject())
			{
				if (CanMoveObject(objPWObject, objNewParent, blnVirtualMove))
				{
					objPWObject.Parent.Children.Remove(objPWObject);
					if (bSendEvents && OnRemovePWObjectEventHandler != null)
					{
						OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(objPWObject));
					}
					objPWObject.Parent = objNewParent;
					if (bSendEvents)
					{
						RecurseObjects(new RecurseObjectsHandler(SendAddPWObjectEvent),objPWObject);
					}
					m_fileStructure.SaveFileStructure(DataBaseLocation,this);
					blnMovePWObject = true;
				}
				else
				{
					ModelessMessageBox.Show(string.Format("{0} {1} {2} {3} {4}", DalleRex.DataBaseLibrary.Language.srCannotMoveA, objPWObject.ToString(), DalleRex.DataBaseLibrary.Language.srObjectToA, objNewParent.DataObjectType.ToString(), DalleRex.DataBaseLibrary.Language.srObject), DalleRex.DataBaseLibrary.Language.srDataError, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
            if (OnMove != null)
            {
                if (blnMovePWObject)
                {
                    OnMove(this, objPWObject, objNewParent);
                }
            }
			return blnMovePWObject;
		}

        #endregion
        #region Static Database Functions
        /// <summary>
        /// Asks the host to run the Database plug-in's recurseloggeddata command, which walks the
        /// tree from a_objPWObject and sends each logging function to the named plug-in.
        /// </summary>
        public static System.Collections.ArrayList RecurseLoggedData(IHostBI a_objHost, PWObject a_objPWObject, string strDestinationPlugInName)
		{
			return RecurseLoggedData(a_objHost, a_objPWObject, strDestinationPlugInName, "");
		}

		public static System.Collections.ArrayList RecurseLoggedData(IHostBI a_objHost, PWObject a_objPWObject, string strDestinationPlugInName, EventDataBlockTypes eType)
		{
			return RecurseLoggedData(a_objHost, a_objPWObject, strDestinationPlugInName, eType.ToString());
		}

		public static System.Collections.ArrayList RecurseLoggedData(IHostBI a_objHost, PWObject a_objPWObject, string strDestinationPlugInName, string strEventDataBlockType)
		{
			EventDataBlockTypes eType = EventDataBlockTypes.NONE;
			// An empty type string leaves NONE and skips the event pass; type names are parsed
			// ignoring case.
			if (strEventDataBlockType.Length > 0)
			{
				eType = (EventDataBlockTypes)System.Enum.Parse(typeof(EventDataBlockTypes), strEventDataBlockType, true);
			}
			ArrayList alArgs = new ArrayList();
			ArrayList alReturnedObjects = new ArrayList();
			alArgs.Add(a_objPWObject);
			alArgs.Add(strDestinationPlugInName);
			alArgs.Add(eType);
            bool blnReturn = a_objHost.ExecuteReturn(new PlugCmd(null, "Database", "recurseloggeddata", alArgs), out alReturnedObjects);
            if (strEventDataBlockType != "")
            {
                // The second call replaces the replies of the first. Null is returned when either
                // command fails.
                blnReturn = blnReturn && a_objHost.ExecuteReturn(new PlugCmd(null, "Database", "recurseeventsloggeddata", alArgs), out alReturnedObjects);
            }
			if (!blnReturn) return null;
			return alReturnedObjects;
		}

        /// <summary>
        /// Tree-walk handler. Each logging node with readable data is sent, with the node, to the
        /// plug-in named in the data argument through sentloggeddata. Returning null keeps the walk
        /// going over the whole subtree.
        /// </summary>
        private PWObject SendLoggedData(PWObject a_objPWObject, object a_strSourcePlugIn, bool bPWObjectStart)
        {
            string strSourcePlugIn = (string)a_strSourcePlugIn;
            //Is The Current Node A Logging Function
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
            {
                //Get The InputData
                LoggingFunction objLoggedData = GetLoggedData(a_objPWObject);
                if (objLoggedData != null)
                {
                    ArrayList args = new ArrayList();
                    args.Add(objLoggedData);
                    args.Add(a_objPWObject);
                    PlugCmd plgCmd = new PlugCmd(this, strSourcePlugIn, "sentloggeddata", args);
                    m_objHost.Execute(plgCmd);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the trailing channel of a node name. While the name ends in a digit, the first
        /// loop drops two characters and trims. While it ends in a digit followed by A or B, the
        /// second loop drops three. The remainder is then cut off the original: "Pump 12" gives
        /// "12" and "Rain 1A" gives "1A".
        /// </summary>
        public static string GetChannelNumberFromDescription(string strName)
        {
            string strReturn = strName;
            while (strName.Length > 0 && Char.IsDigit(strName[strName.Length - 1]))
            {
                strName = strName.Substring(0, strName.Length - 2).Trim();
            }

            while (strName.Length > 1 && Char.IsDigit(strName[strName.Length - 2]) && (strName[strName.Length - 1].ToString().ToUpper() == "A" || strName[strName.Length - 1].ToString().ToUpper() == "B"))
            {
                strName = strName.Substring(0, strName.Length - 3).Trim();
            }

            return strReturn.Substring(strName.Length).Trim();
        }

        /// <summary>
        /// Tree-walk handler for event nodes of the requested type. It turns the site's event data
        /// for the node's channel into a logging function and sends it. Rain-gauge and flow-logger
        /// types also send a derived 15-minute function, and rain gauges then add a cumulative
        /// total in millimetres built from that derived one.
        /// </summary>
        private PWObject SendEventsAsLoggedData(PWObject a_objPWObject, object a_alArguments, bool bPWObjectStart)
        {
            string strSourcePlugIn = (string)(a_alArguments as System.Collections.ArrayList)[0];
            EventDataBlockTypes eType = (EventDataBlockTypes)(a_alArguments as System.Collections.ArrayList)[1];
            string strChannel = "";
            if (eType != EventDataBlockTypes.NONE)
            {
                strChannel = DataBase.GetChannelNumberFromDescription(a_objPWObject.Name);
            }
            //Is The Current Node An Event Of The Asked Type
            if (a_objPWObject.DataObjectType == ObjectType.EventData && eType.Equals(a_objPWObject.CustomValues["EventDataType"]))
            {
                EventData objEventData = GetEventData(a_objPWObject);
                LoggingFunction objLoggedData = null;

                if (objEventData != null)
                {
                    objLoggedData = objEventData.CreateNonDerivedLoggingFunction(eType, strChannel);
                    if (objLoggedData != null)
                    {
                        ArrayList args = new ArrayList();
                        if (eType == EventDataBlockTypes.RainGauge)
                        {
                            objLoggedData.IsRainGauge = true;
                        }
                        args.Add(objLoggedData);
                        args.Add(a_objPWObject);
                        PlugCmd ntfy = new PlugCmd(this, strSourcePlugIn, "sentloggeddata", args);
                        m_objHost.Execute(ntfy);
                    }

                    if (eType == EventDataBlockTypes.RainGauge || eType == EventDataBlockTypes.FlowLogger)
                    {
                        objLoggedData = objEventData.CreateDerivedLoggingFunction(new TimeSpan(0, 15, 0), eType, strChannel);

                        if (objLoggedData != null)
                        {
                            ArrayList args = new ArrayList();
                            args.Add(objLoggedData);
                            args.Add(a_objPWObject);
                            PlugCmd ntfy = new PlugCmd(this, strSourcePlugIn, "sentloggeddata", args);
                            m_objHost.Execute(ntfy);
                        }

                        if (eType == EventDataBlockTypes.RainGauge && objLoggedData != null)
                        {
                            LoggingFunction objLoggedDataCumulative = objLoggedData.CreateDerivedCumulativeTotalLoggingFunction(objLoggedData.DataInterval, DataUnitsEnum.MilliMetres);
                            ArrayList args = new ArrayList();
                            args.Add(objLoggedDataCumulative);
                            args.Add(a_objPWObject);
                            PlugCmd ntfy = new PlugCmd(this, strSourcePlugIn, "sentloggeddata", args);
                            m_objHost.Execute(ntfy);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the ID of the first Site element only when it equals the old name exactly, and
        /// returns 1 if it changed, else 0. Callers save the document only on a non-zero result. A
        /// document without a Site element gives 0. Derived classes may override it.
        /// </summary>
        protected virtual int RenameProductDocument(XmlDocument objXMLDocument, string strNewName, string strOldName)
        {
            int rename = 0;
            XmlNodeList eltNodeList = objXMLDocument.GetElementsByTagName("Site");
            if (eltNodeList.Count > 0)
            {
                XmlNode node = eltNodeList[0];
                if (strOldName == node.Attributes["ID"].Value)
                {
                    node.Attributes["ID"].Value = strNewName;
                    rename = 1;
                }
            }
            return rename;
        }

        protected virtual void AddDatabaseObject(PWObject objPWObject)
        {

        }

        /// <summary>
        /// Trims the caller's string through ref even when false is returned, then rejects any
        /// character in ILLEGAL_CHARS. For example, " A/B " becomes "A/B" and fails, while " Site 1
        /// " becomes "Site 1" and passes.
        /// </summary>
        public static bool IsLegalPWObjectName(ref string strName)
		{
            strName = strName.Trim();
			bool blnRetVal = true;
			char[] achrInvalidChars = new char[ILLEGAL_CHARS.Length];
			for (int i = 0; i < achrInvalidChars.Length; i++)
			{
				achrInvalidChars[i] = ILLEGAL_CHARS[i];
			}
			if (strName.IndexOfAny(achrInvalidChars) >= 0)
			{
				blnRetVal = false;
			}
			return blnRetVal;
		}

        #endregion

        #region Data Structure

        /// <summary>
        /// Static, so every instance shares it. It is true until PopulateData completes and again
        /// while SetNewDatabaseLocation runs; an exception in PopulateData leaves it true.
        /// </summary>
        public static bool Initialising = true;

        /// <summary>
        /// Rebuilds the tree in this order: start event, load structure and views (clearing first
        /// when asked), load each site's children from its folder, finish event, tell the host,
        /// then load the site ID settings. Any exception is shown and rethrown.
        /// </summary>
        public void PopulateData(bool bClearDatabase)
        {
            try
            {
                if (OnBuildDatabaseStartEventHandler != null)
                {
                    // The flag tells handlers whether this is the first build since construction.
                    OnBuildDatabaseStartEventHandler(this, new DataBaseBuildEventArgs(m_bFirstTimeForPopulate));
                }

                FileStructure.StructureInfo structureInfo = m_fileStructure.LoadFileStructure(bClearDatabase, Manager.Root, DataBaseLocation, this);

                this.m_Views = structureInfo.Views;
                LoadSiteStructure(m_eSortType, structureInfo.Sites);

                m_bFirstTimeForPopulate = false;
                if (OnBuildDatabaseFinishEventHandler != null)
                {
                    OnBuildDatabaseFinishEventHandler(this, new DataBaseBuildEventArgs(m_bFirstTimeForPopulate));
                }

                PlugCmd plgCmd = new PlugCmd(this, "", "initialisedatabasefinished", null);
                m_objHost.Execute(plgCmd);
                LoadSiteIDProperties();
                Initialising = false;
            }
            catch (Exception ex)
            {
				ModelessMessageBox.Show(ex.ToString());
				throw ex;
            }
        }

        private bool m_bFirstTimeForPopulate = true;        

        #region Structure Functions

        /// <summary>
        /// Links a virtual site to its real site. It finds the virtual site by name, or adds it
        /// beside the real site with the same logger family. It then sets the virtual site's
        /// referenced parent and adds it to the real site's referenced children.
        /// </summary>
        public void CheckForVirtualConfig(PWObject objPWSiteObject, string a_strVirtualSiteName)
        {
            PWObject virtualSite = Manager.FindObject(a_strVirtualSiteName, ObjectType.Site, Manager.Root, false);

            if (virtualSite == null)
            {
                virtualSite = AddPWObject(a_strVirtualSiteName, ObjectType.Site, objPWSiteObject.Parent);
                virtualSite.LoggerFamily = objPWSiteObject.LoggerFamily;
            }

            virtualSite.ReferencedParent = objPWSiteObject;
            objPWSiteObject.ReferencedChildren.Add(virtualSite);
        }

        /// <summary>
        /// Links a virtual site through CustomValues instead of references. Both sites are marked
        /// with the main site's name, and the virtual site gets the phone number, a VirtualSite
        /// flag and the real folder path. Each logging or event child whose data names the virtual
        /// site moves under it.
        /// </summary>
        public void OriginalCheckForVirtualConfig(PWObject objPWSiteObject, string a_strVirtualSiteName)
        {
            if (objPWSiteObject.CustomValues.ContainsKey("MainSite"))
            {
                objPWSiteObject.CustomValues["MainSite"] = objPWSiteObject.Name;
            }
            else
            {
                objPWSiteObject.CustomValues.Add("MainSite", objPWSiteObject.Name);
            }

            PWObject objVirtualSite = Manager.FindObject(a_strVirtualSiteName, CommonData.ObjectType.Site, Manager.Root, false);

            if (objVirtualSite == null)
            {
                objVirtualSite = PWObject.Create(CommonData.ObjectType.Site,a_strVirtualSiteName,objPWSiteObject.Parent);
            }
            objVirtualSite.CustomValues["PhoneNumber"] = objPWSiteObject.PhoneNumber;
            objVirtualSite.CustomValues["VirtualSite"] = true;
            objVirtualSite.CustomValues["MainSite"] = objPWSiteObject.Name;
            objVirtualSite.CustomValues["RealPath"] = GetSitePath(objPWSiteObject);
            
            // Moves are collected during the loop and carried out afterwards, so the child list is
            // not changed while it is indexed. The moves are virtual and raise no events.
            List<MovePWObjectDetails> movePWObject = new List<MovePWObjectDetails>();

            for (int i = 0; i < objPWSiteObject.Children.Count; i++)
            {
                switch (((objPWSiteObject.Children[i])as PWObject).DataObjectType)
                {
                    case CommonData.ObjectType.LoggingFunction:
                        LoggingFunction logFunc = GetLoggedData(objPWSiteObject.Children[i] as PWObject); 
                        if (logFunc != null && logFunc.SiteName == objVirtualSite.Name)
                        {
                            movePWObject.Add(new MovePWObjectDetails(objVirtualSite, objPWSiteObject.Children[i] as PWObject));
                        }
                        break;
                    case ObjectType.EventData:
                        EventData objEventData = GetEventData(objPWSiteObject.Children[i] as PWObject);

                        if (objEventData != null && objEventData.SiteName == objVirtualSite.Name)
                        {
                            movePWObject.Add(new MovePWObjectDetails(objVirtualSite, objPWSiteObject.Children[i] as PWObject));
                        }
                        break;
                }
            }

            movePWObject.ForEach(delegate(MovePWObjectDetails details){
                this.MovePWObject(details.Child, details.Parent,false,true);
            });
        }

        /// <summary>
        /// Pairs a child with its new parent for those deferred moves.
        /// </summary>
        private class MovePWObjectDetails
        {
            private PWObject parent;
            private PWObject child;

            public MovePWObjectDetails(PWObject newParent, PWObject newchild)
            {
                parent = newParent;
                child = newchild;
            }

            public PWObject Parent
            {
                get {return parent;}
            }

            public PWObject Child
            {
                get { return child; }
            }
        }

        /// <summary>
        /// Returns the localised site word plus the first number, counting from 1, that has no
        /// folder yet, with no space between them. With folders for 1 and 2 present, the number is
        /// 3; with no database folder it is 1.
        /// </summary>
        public String GetNextAvailableSiteName()
        {
            int n = 1;
            if (Directory.Exists(m_strDataBaseLoc))
            {
                for (; Directory.Exists(Path.Combine(m_strDataBaseLoc, DalleRex.DataBaseLibrary.Language.srSite + n)); n++) ;
            }
            return DalleRex.DataBaseLibrary.Language.srSite + n;
		}

        /// <summary>
        /// Switches to another folder: it creates the folder if needed, stores it in the registry,
        /// tells the automatic backup plug-in, and rebuilds the tree with clearing. The same
        /// location only toggles Initialising. An IOException while creating the folder is shown,
        /// and the old location is kept.
        /// </summary>
        public void SetNewDatabaseLocation(string a_strLocation)
        {
            
            Initialising = true;
            if (a_strLocation != DataBaseLocation)
            {
                string strMessage = "";
                if (!Directory.Exists(a_strLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(a_strLocation);
                    }
                    catch (System.IO.IOException ex)
                    {
                        strMessage = string.Format("{0} {1}", DalleRex.DataBaseLibrary.Language.srUnableToCreateDirectory, ex.ToString());
                    }
                }
                else
                {
                    // An existing folder also becomes the process's current directory.
                    Directory.SetCurrentDirectory(a_strLocation);
                }

                if (strMessage == "")
                {
                    // The location kept is what the registry returns after the write.
                    this.m_strDataBaseLoc = RegSetDataBaseLocation(this.RegDir, a_strLocation);

                    PlugCmd objPlugCmd = new PlugCmd(null, "AutomaticBackup", "updatedatabaselocation", true);
                    this.m_objHost.Execute(objPlugCmd);

					this.PopulateData(true);
				}
                else
                {
                    ModelessMessageBox.Show(strMessage, DalleRex.DataBaseLibrary.Language.srDatabaseError, MessageBoxButtons.OK, MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
                }
			}
            Initialising = false;
        }

        /// <summary>
        /// Only this initializer sets it, so site children are always sorted by extension.
        /// </summary>
        private NodeSortType m_eSortType = NodeSortType.Extension;
		#endregion

		#region Recursion
        public PWObject RecurseObjects(RecurseObjectsHandler OnRecurseObjectsHandler)
        {
            return RecurseObjects(OnRecurseObjectsHandler,null,null,false);
        }
        public PWObject RecurseObjects(RecurseObjectsHandler OnRecurseObjectsHandler, PWObject a_objPWObject)
        {
            return RecurseObjects(OnRecurseObjectsHandler,a_objPWObject,null,false);
        }
        public PWObject RecurseObjects(RecurseObjectsHandler OnRecurseObjectsHandler, object a_objData)
        {
            return RecurseObjects(OnRecurseObjectsHandler, null, a_objData, false);
        }
        public PWObject RecurseObjects(RecurseObjectsHandler OnRecurseObjectsHandler, PWObject a_objPWObject, object a_objData)
        {
            return RecurseObjects(OnRecurseObjectsHandler, a_objPWObject, a_objData, false);
        }
        /// <summary>
        /// Walks the tree in pre-order from a_objPWObject, or from the root. The handler is called
        /// with true on entering each node, and a non-null return stops the whole walk and is
        /// returned. With bDelagateStartAndEnd, the handler is also called with false after a
        /// node's children, but only when nothing was found. Handlers that return null visit every
        /// node, while the FindFirst handlers use the stop to answer contains questions.
        /// </summary>
        public PWObject RecurseObjects(RecurseObjectsHandler OnRecurseObjectsHandler, PWObject a_objPWObject, object a_objData, bool bDelagateStartAndEnd)
		{
			PWObject retVal = null;
            if (a_objPWObject == null)
            {
                a_objPWObject = Manager.Root;
            }
			retVal = OnRecurseObjectsHandler(a_objPWObject, a_objData,true);
			if (retVal == null)
			{
				foreach (PWObject objPWObject in a_objPWObject.Children)
				{
					retVal = RecurseObjects(OnRecurseObjectsHandler, objPWObject, a_objData, bDelagateStartAndEnd);
					if (retVal != null) break;
				}
			}
            if (retVal == null)
            {
                if (bDelagateStartAndEnd)
                {
                    OnRecurseObjectsHandler(a_objPWObject, a_objData, false);
                }
            }
			return retVal;
		}             

        /// <summary>
        /// Restarts the regular node check with the stored period; a period of -1 stops it.
        /// </summary>
        private void StartRegularNodeCheckTimer()
        {
            if (m_objRegularNodeCheckTimer != null)
            {
                m_objRegularNodeCheckTimer.Dispose();
                m_objRegularNodeCheckTimer = null;
            }
            if (m_iRegularNodeCheckTimer > 0)
            {
                // Due time and period are both the stored value in milliseconds, so the first
                // check runs one full period after the start.
                m_objRegularNodeCheckTimer = new System.Threading.Timer(OnRegularNodeCheck, null, m_iRegularNodeCheckTimer, m_iRegularNodeCheckTimer);
            }
        }

        /// <summary>
        /// Walks the tree with the stored handler, then calls the finished handler.
        /// </summary>
        private void OnRegularNodeCheck(object a_objState)
        {
            // Runs on a timer thread. The walk holds the database lock so it never overlaps tree
            // edits; the finished handler runs outside the lock.
            lock (LockObject())
            {
                RootPWObject.RecurseObjects(m_OnRegularNodeCheckObjectsHandler, m_objOnRegularNodeCheckObjectsData);
            }
            if (m_OnRegularNodeCheckFinishedHandler != null)
            {
                m_OnRegularNodeCheckFinishedHandler(this, EventArgs.Empty);
            }
        }

        #endregion

        #endregion

        #region TEMP METHODS NEEDED
        /// <summary>
        /// Asks the host to run getdaterange. The ref dates start at a wide default range and are
        /// replaced only when the command succeeds. Valid is read from the same DateRangeInfo the
        /// handler filled in.
        /// </summary>
        public static bool GetDateRange(PWObject a_objPWObject, ObjectType eObjectType, ref DateTime dtStart, ref DateTime dtEnd, IHostBI a_objHost)
		{
			dtStart = new DateTime(1970,1,1);
			dtEnd = new DateTime(2099,1,1);
			DateRangeInfo dateTimeRange = new DateRangeInfo();
			dateTimeRange.ObjectType = eObjectType;
			ArrayList objPlugCmdArgs = new ArrayList();
			objPlugCmdArgs.Add(a_objPWObject);
			objPlugCmdArgs.Add(dateTimeRange);
			if (a_objHost.ExecuteReturn(new PlugCmd(null, "DataBase", "getdaterange", objPlugCmdArgs), out objPlugCmdArgs))
			{
				dtStart = dateTimeRange.StartTime;
				dtEnd = dateTimeRange.EndTime;
			}
			return dateTimeRange.Valid;
		}
		/// <summary>
		/// Starts with an inverted range, with the start at the later bound and the end at the
		/// earlier one, so the first value found sets both ends. CompareDate then widens it over
		/// every node in the subtree. When nothing is found, Valid stays false and the inverted
		/// dates are returned.
		/// </summary>
		public bool GetDateRange(PWObject a_objPWObject, ObjectType eObjectType, ref DateTime dtStart, ref DateTime dtEnd)
		{
			DateRangeInfo dateTimeRange = new DateRangeInfo();
			dateTimeRange.ObjectType = eObjectType;
			dateTimeRange.StartTime = new DateTime(2099, 1, 1);
			dateTimeRange.EndTime = new DateTime(1970, 1, 1);
			RecurseObjects(new RecurseObjectsHandler(CompareDate), a_objPWObject, dateTimeRange);
			dtStart = dateTimeRange.StartTime;
			dtEnd = dateTimeRange.EndTime;
			return dateTimeRange.Valid;
		}

		public bool CanMoveObject(PWObject objPWObject, PWObject objNewParentPWObject)
		{
			return CanMoveObject(objPWObject, objNewParentPWObject, false);
		}

		/// <summary>
		/// A virtual move only needs the manager to accept the child's type under the new parent.
		/// An ordinary move also needs an object above database level, at site level or higher, and
		/// a parent different from the current one.
		/// </summary>
		public bool CanMoveObject(PWObject objPWObject, PWObject objNewParentPWObject, bool blnVirtualMove)
		{
			bool blnCanMove = Manager.CanAddObject(objNewParentPWObject, objPWObject.DataObjectType);
			if (blnVirtualMove) return blnCanMove;

			return (objPWObject.DataObjectType > ObjectType.DataBase &&
				objPWObject.DataObjectType <= ObjectType.Site &&
				blnCanMove != false &&
				objPWObject.Parent != objNewParentPWObject);
		}

		public bool ContainsLoggingFunctions(PWObject objPWObject)
		{
			// True as soon as a logging node is found at or below objPWObject.
			return (RecurseObjects(new RecurseObjectsHandler(FindFirstLoggingFunction), objPWObject) != null);
		}

		public static bool ContainsLoggingFunctions(PWObject a_objPWObject, IHostBI a_objHost)
		{
			// Goes through the host and reads the first reply. The result is true only when the
			// call succeeded and that reply's ArgOut is true.
			PlugCmd objPlugCmd =new PlugCmd(null, "DataBase", "containsloggingfunctions", a_objPWObject); 
            ArrayList alReturn = new ArrayList();
            bool blnResponseSet = a_objHost.ExecuteReturn(objPlugCmd, out alReturn);
			PlugCmd objReply = (PlugCmd)alReturn[0];
			return (blnResponseSet && (bool)objReply.ArgOut);
		}

		public bool ContainsSites(PWObject objPWObject)
		{
			return (RecurseObjects(new RecurseObjectsHandler(FindFirstSite), objPWObject) != null); 
		}
		public static bool ContainsSites(PWObject a_objPWObject, IHostBI a_objHost)
		{
			PlugCmd objPlugCmd = new PlugCmd(null, "DataBase", "containssites", a_objPWObject); 
            ArrayList alReturn = new ArrayList();
            bool blnResponseSet = a_objHost.ExecuteReturn(objPlugCmd, out alReturn);
			PlugCmd objReply = (PlugCmd)alReturn[0];
			return (blnResponseSet && (bool)objReply.ArgOut);
		}
		public bool ContainsEvents(PWObject objPWObject)
		{
			return (RecurseObjects(new RecurseObjectsHandler(FindFirstEvent), objPWObject) != null); 
		}
		public static bool ContainsEvents(PWObject a_objPWObject, IHostBI a_objHost)
		{
			PlugCmd objPlugCmd =new PlugCmd(null, "DataBase", "containsevents", a_objPWObject); 
            ArrayList alReturn =new ArrayList();
            bool blnResponseSet = a_objHost.ExecuteReturn(objPlugCmd, out alReturn);
			PlugCmd objReply = (PlugCmd)alReturn[0];
			return (blnResponseSet && (bool)objReply.ArgOut);

		}
		public bool ContainsConfig(PWObject objPWObject)
		{
			// FindFirstConfig may load a config from disk for each node it visits, so this can
			// read many files.
			return (RecurseObjects(new RecurseObjectsHandler(FindFirstConfig), objPWObject) != null); 
		}
		public static bool ContainsConfig(PWObject a_objPWObject, IHostBI a_objHost)
		{
			PlugCmd objPlugCmd =new PlugCmd(null, "DataBase", "containsconfig", a_objPWObject); 
            ArrayList alReturn =new ArrayList();
            bool blnResponseSet = a_objHost.ExecuteReturn(objPlugCmd, out alReturn);
			PlugCmd objReply = (PlugCmd)alReturn[0];
			return (blnResponseSet && (bool)objReply.ArgOut);
        }

        #endregion

        #region SiteIDProperties
        /// <summary>
        /// Saved to the config file in the database folder. LoadSiteIDProperties reads it back at
        /// the end of PopulateData, defaulting to an empty mask that is switched off.
        /// </summary>
        private void SaveSiteIDProperties()
        {
            ConfigFile configfile = new ConfigFile(DataBaseLocation);
            configfile.SetString(SITEID_ELEMENTNAME, SITEIDMASK_ATTRIBUTENAME, SiteIDMask);
            configfile.SetBoolean(SITEID_ELEMENTNAME, SITEIDMASKENABLED_ATTRIBUTENAME, this.IsSiteIDMaskEnabled);
        }
        private void LoadSiteIDProperties()
        {
            ConfigFile configfile = new ConfigFile(DataBaseLocation);
            this.SiteIDMask = configfile.GetString(SITEID_ELEMENTNAME, SITEIDMASK_ATTRIBUTENAME, string.Empty);
            this.IsSiteIDMaskEnabled = configfile.GetBoolean(SITEID_ELEMENTNAME, SITEIDMASKENABLED_ATTRIBUTENAME,false);
        }
        #endregion
        #region Private Static Functions
        /// <summary>
        /// Tree-walk handler used after a move to raise the add event for each node of the moved
        /// subtree. Returning null means no node is skipped.
        /// </summary>
        internal PWObject SendAddPWObjectEvent(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
		{
			if (this.OnAddPWObjectEventHandler!=null)
			{
				this.OnAddPWObjectEventHandler(this,new PWObjectEventArgs(a_objPWObject));
			}
			return null;
        }
        #endregion

        #region Private Functions
        public PWObject FindObject(string strName, ObjectType eObjectType, PWObject a_objParentPWObject, bool bCreateIfDoesntExist)
        {
            return this.Manager.FindObject(strName, eObjectType, a_objParentPWObject, bCreateIfDoesntExist);
        }
        public PWObject FindObject(string strName, ObjectType eObjectType, PWObject a_objParentPWObject, bool bCreateIfDoesntExist, string strPath)
        {
            return this.Manager.FindObject(strName, eObjectType, a_objParentPWObject, bCreateIfDoesntExist, strPath);
        }
        /// <summary>
        /// Widens the DateRangeInfo over one node. Logging nodes use their data start and finish.
        /// Event nodes load the parent's whole event file. With a specific type, the matching
        /// block's first and last entry times are used, and the end is then replaced by the last
        /// read-back time of the untyped block. Without a type, or without the block, the file's
        /// overall start and end dates are used.
        /// </summary>
        private PWObject CompareDate(PWObject a_objPWObject, object a_objDateTimeRange, bool bPWObjectStart)
        {
            DateRangeInfo datetimerange = a_objDateTimeRange as DateRangeInfo;
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction && datetimerange.ObjectType == ObjectType.LoggingFunction)
            {
                LoggingFunction objLog = GetLoggedData(a_objPWObject);
                if (objLog != null)
                {
                    if (objLog.DataStart < datetimerange.StartTime)
                    {
                        datetimerange.Valid = true;
                        datetimerange.StartTime = objLog.DataStart;
                    }
                    if (objLog.DataFinish > datetimerange.EndTime)
                    {
                        datetimerange.Valid = true;
                        datetimerange.EndTime = objLog.DataFinish;
                    }
                }
            }
            else if (a_objPWObject.DataObjectType == ObjectType.EventData && datetimerange.ObjectType == ObjectType.EventData)
            {
                // A node without a type value counts as ALL.
                EventDataBlockTypes eType = (a_objPWObject.CustomValues.ContainsKey("EventDataType")) ? (EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"] : EventDataBlockTypes.ALL;
                string strChannel = (a_objPWObject.CustomValues.ContainsKey("Channel")) ? (string)a_objPWObject.CustomValues["Channel"] : "";
                EventData objMasterEv = GetEventData(a_objPWObject.Parent, EventDataBlockTypes.ALL);
                EventDataBlock objEventDataBlock = null;
                if (eType != EventDataBlockTypes.ALL && objMasterEv != null)
                {
                    objEventDataBlock = objMasterEv.GetEventDataBlock(eType, strChannel);
                }
                if (objMasterEv != null)
                {
                    if (objEventDataBlock != null)
                    {
                        if (objEventDataBlock.EventDataEntries[0].EventTime < datetimerange.StartTime)
                        {
                            datetimerange.Valid = true;
                            datetimerange.StartTime = objEventDataBlock.EventDataEntries[0].EventTime;
                        }
                        if (objEventDataBlock.EventDataEntries[objEventDataBlock.EventDataEntries.Count - 1].EventTime > datetimerange.EndTime)
                        {
                            datetimerange.Valid = true;
                            datetimerange.EndTime = objEventDataBlock.EventDataEntries[objEventDataBlock.EventDataEntries.Count - 1].EventTime;
                        }

                        EventDataBlock objReadBackData = objMasterEv.GetEventDataBlock(EventDataBlockTypes.NONE,"");
                        if (objReadBackData!=null)
                        {
                            SystemEventEntry objReadBackEntry = objReadBackData.GetLastReadBack();
                            if (objReadBackEntry!=null)
                            {
                                // This sets the end without the widening test or the Valid flag,
                                // so the end can move earlier.
                                datetimerange.EndTime = objReadBackEntry.EventTime;
                            }
                        }
                    }
                    else
                    {
                        if (objMasterEv.StartDate < datetimerange.StartTime)
                        {
                            datetimerange.Valid = true;
                            datetimerange.StartTime = objMasterEv.StartDate;
                        }
                        if (objMasterEv.EndDate > datetimerange.EndTime)
                        {
                            datetimerange.Valid = true;
                            datetimerange.EndTime = objMasterEv.EndDate;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tree-walk handler that copies a node from another database. It looks up the matching
        /// parent and node by name and path through Manager.FindObject. For a site, it passes the
        /// source site folder and this database's folder to DirectoryCopy.
        /// </summary>
        private PWObject MergeObject(PWObject a_objPWObject, object a_objDatabase, bool bPWObjectStart)
        {
            DataBase objSourceDatabase = (DataBase)a_objDatabase;
            PWObject objParent = a_objPWObject.Parent;
            if (objParent != null)
            {
                if (objParent.DataObjectType != ObjectType.DataBase)
                {
                    objParent = Manager.FindObject(a_objPWObject.Parent.Name, a_objPWObject.Parent.DataObjectType, null, false, a_objPWObject.Parent.Path);
                }
                PWObject objPWObject = Manager.FindObject(a_objPWObject.Name, a_objPWObject.DataObjectType, objParent, true, a_objPWObject.Path);
                if (objPWObject != null)
                {
                    ObjectType eType = a_objPWObject.DataObjectType;
                    if (eType == ObjectType.Site)
                    {
                        Valmebex.Utilities.FileUtilities.DirectoryCopy(Path.Combine(objSourceDatabase.DataBaseLocation,a_objPWObject.Name), DataBaseLocation);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads localised node-name prefixes from the common-data assembly's resources;
        /// RemoveEmptyEventNodes compares node names against them.
        /// </summary>
        private static ResourceManagerEx m_objCommonDataResourceManager = new ResourceManagerEx("DalleRex.CommonData.language", Assembly.GetAssembly(typeof(LoggingFunction)));

        private PWObject FindFirstLoggingFunction(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
        {
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
            {
                return a_objPWObject;
            }
            return null;
        }
        private PWObject FindFirstSite(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
        {
            if (a_objPWObject.DataObjectType == ObjectType.Site)
            {
                return a_objPWObject;
            }
            return null;
        }

        private PWObject FindFirstEvent(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
        {
            if (a_objPWObject.DataObjectType == ObjectType.EventData)
            {
                return a_objPWObject;
            }
            return null;
        }

        /// <summary>
        /// Matches a setup node directly. Otherwise it loads the node's config without
        /// auto-detection and matches when the node's name equals the config's site or virtual site
        /// name.
        /// </summary>
        private PWObject FindFirstConfig(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
        {
            if (a_objPWObject.DataObjectType == ObjectType.SetupFile)
            {
                return a_objPWObject;
            }
            LoggerConfig configxml = GetConfigData(a_objPWObject, false);
            if (configxml != null)
            {
                if (a_objPWObject.Name == configxml.SiteName)
                {
                    return a_objPWObject;
                }
                else if (a_objPWObject.Name == configxml.VirtualSiteName)
                {
                    return a_objPWObject;
                }
            }
            return null;
        }
        #endregion
        #region LoadStructure
        /// <summary>
        /// Wraps a file path so that Array.Sort can apply the chosen order. For CreatedDate the
        /// file's creation time is used, unless the name without .log.xml ends in a space-separated
        /// word made of three dash-separated parts; that word is then parsed as the date.
        /// </summary>
        private class DataFile : IComparable
        {
            public readonly string FileName = "";
            public readonly DateTime FileCreated = DateTime.MinValue;
            private readonly NodeSortType SortType = NodeSortType.Extension;
            public DataFile(string strFileName, NodeSortType eSortType)
            {
                FileName = strFileName;
                if (eSortType == NodeSortType.CreatedDate)
                {
                    FileInfo fileInfo = new FileInfo(strFileName);
                    FileCreated = fileInfo.CreationTime;

                    strFileName = fileInfo.Name.Substring(0, fileInfo.Name.Length - DataBase.DATA_FILE_EXT.Length);

                    string[] parts = strFileName.Split(' ');
                    if (parts.Length >= 2)
                    {
                        string lastPart = parts[parts.Length - 1];
                        string[] dateParts = lastPart.Split('-');
                        if (dateParts.Length == 3)
                        {
                            FileCreated = DateTime.Parse(lastPart);
                        }
                    }
                }
                SortType = eSortType;
            }
            public override string ToString()
            {
                return FileName;
            }
            public int CompareTo(object obj)
            {
                int retVal = 0;
                switch (SortType)
                {
                    case NodeSortType.CreatedDate:
                        retVal = DateTime.Compare(FileCreated, (obj as DataFile).FileCreated);
                        break;
                    case NodeSortType.Extension:
                        // Extension sorting compares the file's own two-part extension, whatever
                        // dots the name before it holds, with the operands swapped, so the order
                        // is descending.
                        string strThisExtension = Path.GetExtension(Path.GetFileNameWithoutExtension(FileName)) + Path.GetExtension(FileName);
                        string strOtherExtension = Path.GetExtension(Path.GetFileNameWithoutExtension((obj as DataFile).FileName)) + Path.GetExtension((obj as DataFile).FileName);
                        retVal = string.Compare(strOtherExtension, strThisExtension);
                        break;
                    default:

                        retVal = string.Compare(FileName, (obj as DataFile).FileName);
                        break;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Loads the children of each listed site from its folder, one site at a time.
        /// </summary>
        private void LoadSiteStructure(NodeSortType eSortType, List<PWObject> sites)
        {
            sites.ForEach(delegate(PWObject site)
            {
                this.LoadSiteChildren(site, eSortType);
            });
        }
        /// <summary>
        /// Builds a site's child nodes from the sorted XML files in its folder. Logs go through
        /// LoadLoggedData. Each setup file becomes a setup node named with the localised config
        /// word, numbered when the name is taken (config, config1, and so on). Event files get a
        /// unique base name the same way, and a derived-site marker sets the flag. A missing folder
        /// is reported as corruption.
        /// </summary>
        private PWObject LoadSiteChildren(PWObject a_objSitePWObject, object objSortType)
        {
            if (a_objSitePWObject.DataObjectType == ObjectType.Site)
            {
                NodeSortType eSortType = (NodeSortType)objSortType;
                if (!Directory.Exists(Path.Combine(m_strDataBaseLoc, a_objSitePWObject.Name)))
                    ModelessMessageBox.Show(string.Format("{0} ({1})", DalleRex.DataBaseLibrary.Language.srDataBaseCorrupt, a_objSitePWObject.Name),
                        DalleRex.DataBaseLibrary.Language.srError,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                if (Directory.Exists(Path.Combine(m_strDataBaseLoc, a_objSitePWObject.Name)))
                {
                    string[] filenames = Directory.GetFiles(Path.Combine(m_strDataBaseLoc, a_objSitePWObject.Name), "*.xml");
                    DataFile[] dataFiles = new DataFile[filenames.Length];
                    for (int n = 0; n < filenames.Length; n++)
                    {
                        dataFiles[n] = new DataFile(filenames[n], eSortType);
                    }
                    // In the extension order, setup files, virtual ones included, sort before
                    // logs, events and derived-site markers. So LoadSetup links virtual sites
                    // before LoadLoggedData looks for them. Files with the same ending keep no set
                    // order, since Array.Sort is not stable.
                    Array.Sort(dataFiles);
                    foreach (DataFile file in dataFiles)
                    {
                        string fullPath = file.FileName;
                        string filename = Path.GetFileName(fullPath);
                        if (fullPath.ToLower().EndsWith(DATA_FILE_EXT.ToLower()))
                        {
                            LoadLoggedData(fullPath, filename, a_objSitePWObject);
                        }
                        else if (fullPath.ToLower().EndsWith(SETUP_FILE_EXT.ToLower()))
                        {
                            string newName = DalleRex.DataBaseLibrary.Language.srConfig;
                            int i = 0;
                            while (Manager.FindObject(newName, ObjectType.SetupFile, a_objSitePWObject, false) != null)
                            {
                                i++;
                                newName = DalleRex.DataBaseLibrary.Language.srConfig + i.ToString();
                            }
                            PWObject objPW = PWObject.Create(ObjectType.SetupFile, newName, a_objSitePWObject, false);
                            objPW.Location = fullPath;

                            LoadSetup(fullPath, a_objSitePWObject);
                        }
                        else if (fullPath.ToLower().EndsWith(EVENT_FILE_EXT.ToLower()))
                        {
                            string eventsName = this.m_strEventsDescription;
                            int i = 0;
                            while (Manager.FindObject(eventsName, ObjectType.EventData, a_objSitePWObject, false) != null)
                            {
                                i++;
                                eventsName = this.m_strEventsDescription + i.ToString();
                            }
                            this.LoadEventData(fullPath, a_objSitePWObject, eventsName);
                        }
                        else if (fullPath.ToLower().EndsWith(DERIVEDSITE_EXT.ToLower()))
                        {
                            a_objSitePWObject.IsDerivedSite = true;
                        }
                    }
                }
            }
            return null;
        }

        private void LoadSetup(string filename, PWObject sitePW)
        {
            // Reads the setup file only up to the first VirtualSite element, with the name matched
            // ignoring case. It links the named virtual site when HasVirtualSite parses as true.
            // Character checking is off, so files with invalid XML characters can still be read.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.CheckCharacters = false;
			readerSettings.IgnoreComments = true;
			XmlReader reader = XmlReader.Create(stream, readerSettings);
            string name = "";
            bool hasVirtual = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.ToLower() == "virtualsite")
                    {
                        hasVirtual = bool.Parse(reader.GetAttribute("HasVirtualSite"));
                        name = reader.GetAttribute("Name");
                        break;
                    }
                }
            }
            reader.Close();
            stream.Close();
            if (hasVirtual)
            {
                CheckForVirtualConfig(sitePW, name);
            }
        }

        /// <summary>
        /// Creates a logging node named after the file, without .log.xml. When the site has
        /// referenced children, the ID of the file's first Site element picks the parent: the
        /// virtual site with that name if there is one, otherwise the site itself.
        /// </summary>
        private void LoadLoggedData(string fullPath, string filename, PWObject sitePW)
        {
            string strName = filename.Substring(0, filename.Length - DATA_FILE_EXT.Length);
            if (fullPath.ToLower().StartsWith(DalleRex.DataBaseLibrary.Language.sr24Hour.ToLower()))
            {
                strName = filename.Replace(DalleRex.DataBaseLibrary.Language.sr24Hour, DalleRex.DataBaseLibrary.Language.sr1Day);
                File.Copy(fullPath, Path.Combine(Path.GetDirectoryName(fullPath), filename), true);
                File.Delete(fullPath);
            }
            PWObject log;
            if (sitePW.HasReferencedChildren)
            {
                FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlReader reader = XmlReader.Create(stream);
                bool searching = true;
                string siteName ="";
                while (searching && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Site")
                    {
                        siteName = reader.GetAttribute("ID");
                        searching = false;
                    }
                }
                reader.Close();
                stream.Close();

                PWObject siteChild = sitePW.ReferencedChildren.Find(pw => { return pw.Name == siteName; });

                if (siteChild != null)
                {
                    log = PWObject.Create(ObjectType.LoggingFunction, strName, siteChild, false);
                }
                else
                {
                    log = PWObject.Create(ObjectType.LoggingFunction, strName, sitePW, false);
                }
            }
            else
            {
                log = PWObject.Create(ObjectType.LoggingFunction, strName, sitePW, false);
            }
            log.Location = fullPath;
        }

        /// <summary>
        /// Makes sure each block in the file has an event node. Untyped blocks share the plain
        /// description. Typed blocks are named from the block's type text, the description and the
        /// channel, for example "&lt;type&gt; Events 2" for channel 2. Each node gets its block's
        /// type and channel in CustomValues, which RemovePWObject and CompareDate read back.
        /// </summary>
        public void LoadEventData(string filename, PWObject objPWSiteObject, string strDescription)
        {
            string strChannel = "";

            EventData objEvents = GetEventData(filename);

            if (objEvents != null)
            {
                foreach (EventDataBlock objEventDataBlock in objEvents.EventDataBlocks)
                {
                    string strNodeName = "";
                    if (objEventDataBlock.Type == EventDataBlockTypes.NONE)
                    {
                        //This Section of code adds backwards compatibility to the way sites store nodeA and nodeB events.
                        strChannel = (objEventDataBlock.ExtraParameters.ContainsKey("Channel")) ? objEventDataBlock.ExtraParameters["Channel"] : "";
                        strNodeName = strDescription;
                    }
                    else
                    {
                        strChannel = (objEventDataBlock.ExtraParameters.ContainsKey("Channel")) ? objEventDataBlock.ExtraParameters["Channel"] : "";
                        strNodeName = string.Format("{0} {1} {2}", objEventDataBlock.TypeDescription, strDescription, strChannel);
                    }
                    PWObject objEventNode = FindObject(strNodeName, ObjectType.EventData, objPWSiteObject, false);
                    if (objEventNode == null)
                    {
                        objEventNode = AddPWObject(strNodeName, CommonData.ObjectType.EventData, objPWSiteObject, false);
                    }
                    if (objEventNode != null)
                    {
                        objEventNode.CustomValues["EventDataType"] = objEventDataBlock.Type;
                        objEventNode.CustomValues["Channel"] = strChannel;
                    }
                }
            }
        }

        #endregion

        #region Implementation of IPlugBI

        string PlugIn.IPlugBI.PlugID
        {
            get{return "DataBase";}
        }
        string PlugIn.IPlugBI.Name
        {
            get{return "DalleRex Database";}
        }
        string PlugIn.IPlugBI.Version
        {
            get{return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();}
        }
        IHostBI PlugIn.IPlugBI.Host
        {
            get{return m_objHost;}
            set{m_objHost = value;}
        }
        /// <summary>
        /// Carries out host commands by name. The return value means the command was handled, and
        /// for the save commands it also means success. Unknown commands, newdatabasepath,
        /// seteventsdesc, and getdaterange or the recursion commands with too few arguments return
        /// false.
        /// </summary>
        bool PlugIn.IPlugBI.Exec(PlugIn.PlugCmd a_objCmd)
        {
            bool blnRetVal = false;
            DalleRex.CommonData.PWObject objPWObject = null;

            switch (a_objCmd.Cmd)
            {
                case "setregistrypath":

                    // A temporary database ignores the new registry path and keeps its location,
                    // though the command still counts as handled.
                    if (!m_IsTempDb)
                    {
                        ArrayList alArgs = a_objCmd.ArgIn as System.Collections.ArrayList;
                        RegDir = (string)alArgs[0];
                        m_strDataBaseLoc = RegGetDataBaseLocation(this.DataBaseDirectory);
                    }
                    blnRetVal = true;
                    break;
                case "getfilepath":
                    // The config type is detected through the host before the path is built from
                    // the config's site name.
                    DalleRex.CommonData.LoggerConfig objLoggerConfig = GetConfigData((PWObject)a_objCmd.ArgIn, true);
                    if (objLoggerConfig != null)
                    {
                        a_objCmd.ArgOut = GetConfigDataFilePath(objLoggerConfig);
                    }
                    blnRetVal = true;
                    break;
                case "newdatabasepath":
                    break;
                case "formatloggingfunctiontype":
                    this.FormatLoggedDataType((LoggingFunction)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "seteventsdesc":
                    this.m_strEventsDescription = (string)a_objCmd.ArgIn;
                    break;
                case "setregularnodechecktimer":
                    {
                        ArrayList objPlugCmdArgs = (ArrayList)a_objCmd.ArgIn;
                        m_iRegularNodeCheckTimer = (int)objPlugCmdArgs[0];
                        m_OnRegularNodeCheckObjectsHandler = (PWObject.RecurseObjectsHandler)objPlugCmdArgs[1];
                        m_OnRegularNodeCheckFinishedHandler = (EventHandler)objPlugCmdArgs[2];
                        // The data argument is optional; with only three arguments the handler
                        // gets null. Sending the command again replaces the handlers and restarts
                        // the timer.
                        this.m_objOnRegularNodeCheckObjectsData = (objPlugCmdArgs.Count <= 3) ? null : objPlugCmdArgs[3];
                        StartRegularNodeCheckTimer();
                    }
                    break;
                case "saveloggeddata":
                    if (this.AddLoggingFunction((LoggingFunction)a_objCmd.ArgIn))
                    {
                        blnRetVal = true;
                    }
                    break;
                case "savevirtualloggeddata":
                    ArrayList alVirtualArguments = (ArrayList)a_objCmd.ArgIn;
                    LoggingFunction objVirtualLogFunc = (LoggingFunction)alVirtualArguments[0];
                    if (this.AddLoggingFunction(objVirtualLogFunc, alVirtualArguments[1].ToString()))
                    {
                        blnRetVal = true;
                    }
                    break;
                case "saveeventdata":
                    if (this.AddEventData((EventData)a_objCmd.ArgIn))
                    {
                        blnRetVal = true;
                    }
                    break;
                case "saveeventparameters":
                    this.AddEventData((EventData)a_objCmd.ArgIn, true);
                    blnRetVal = true;
                    break;
                case "saveobjectdata":
                    if (this.AddLoggingObject((ISaveableData)a_objCmd.ArgIn))
                    {
                        blnRetVal = true;
                    }
                    break;
                case "getdatabase":
                    a_objCmd.ArgOut = this;
                    blnRetVal = true;
                    break;
                case "savedatabase":
                    this.m_fileStructure.SaveFileStructure(this.DataBaseLocation, this);
                    blnRetVal = true;
                    break;
                case "containsloggingfunctions":
                    a_objCmd.ArgOut = this.ContainsLoggingFunctions((PWObject)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "containsevents":
                    a_objCmd.ArgOut = this.ContainsEvents((PWObject)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "containsconfig":
                    a_objCmd.ArgOut = this.ContainsConfig((PWObject)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "containssites":
                    a_objCmd.ArgOut = this.ContainsSites((PWObject)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "getdaterange":
                    ArrayList alArgsDate = (ArrayList)a_objCmd.ArgIn;
                    if (alArgsDate != null && alArgsDate.Count >= 2)
                    {
                        objPWObject = alArgsDate[0] as PWObject;
                        DateRangeInfo objDateTimeRange = alArgsDate[1] as DateRangeInfo;
                        // Start and end go by ref straight into the DateRangeInfo fields, and
                        // ArgOut is set only when a range was found.
                        objDateTimeRange.Valid = this.GetDateRange(objPWObject, objDateTimeRange.ObjectType, ref objDateTimeRange.StartTime, ref objDateTimeRange.EndTime);
                        if (objDateTimeRange.Valid) a_objCmd.ArgOut = objDateTimeRange;
                        blnRetVal = true;
                    }
                    break;
                case "getloggeddata":
                    LoggingFunction objLoggedData = GetLoggedData((PWObject)a_objCmd.ArgIn);
                    if (objLoggedData != null)
                    {
                        a_objCmd.ArgOut = objLoggedData;
                    }
                    blnRetVal = true;
                    break;
                case "geteventdata":
                    a_objCmd.ArgOut = GetEventData((PWObject)a_objCmd.ArgIn);
                    blnRetVal = true;
                    break;
                case "recurseloggeddata":
                    ArrayList alArguments = (ArrayList)a_objCmd.ArgIn;
                    if (alArguments != null && alArguments.Count >= 2)
                    {
                        // SendLoggedData never returns a node, so the walk covers the whole
                        // subtree and ArgOut ends up null.
                        objPWObject = RecurseObjects(new RecurseObjectsHandler(SendLoggedData), (PWObject)alArguments[0], (string)alArguments[1]);
                        a_objCmd.ArgOut = objPWObject;
                        blnRetVal = true;
                    }
                    break;
                case "recurseeventsloggeddata":
                    alArguments = (ArrayList)a_objCmd.ArgIn;
                    if (alArguments != null && alArguments.Count >= 3)
                    {
                        // Repacks the plug-in name and the event type as the data argument
                        // SendEventsAsLoggedData expects.
                        ArrayList alNewArguments = new System.Collections.ArrayList();
                        alNewArguments.Add(alArguments[1]);
                        alNewArguments.Add(alArguments[2]);
                        objPWObject = RecurseObjects(new RecurseObjectsHandler(SendEventsAsLoggedData), (PWObject)alArguments[0], alNewArguments);
                        a_objCmd.ArgOut = objPWObject;
                        blnRetVal = true;
                    }
                    break;
                case "getdatabaselocation":
                    a_objCmd.ArgOut = this.DataBaseLocation;
                    blnRetVal = true;
                    break;
            }
            return blnRetVal;
        }
        bool PlugIn.IPlugBI.Support(string a_strAction)
        {
            // Compares the action ignoring case.
            return a_strAction.ToLower() == "$database";
        }
        void PlugIn.IPlugBI.Init()
        {
        }
        void PlugIn.IPlugBI.Term()
        {
        }
        PlugIn.IPlugInForm PlugIn.IPlugBI.CreateForm(int iPlugInFormIndex, object objData)
        {
            return null;
        }
        PlugIn.PWStatusBarPanel[] PlugIn.IPlugBI.StatusBarPanels
        {
            get { return null; }
        }
        PlugIn.PWToolBar[] PlugIn.IPlugBI.ToolBars
        {
            get { return null; }
        }
        PlugIn.PWMenuItem[] PlugIn.IPlugBI.MenuItems
        {
            get { return null; }
        }
        PlugIn.PWContextMenuItem[] PlugIn.IPlugBI.ContextMenuItems(string a_strLoggerName,DalleRex.CommonData.PWObject objPWObject)
        {
            return null;
        }
        PlugIn.PWTabPage[] PlugIn.IPlugBI.PropertyPages
        {
            get
            {
                // A new control is built on every read, filled from the current location and the
                // mask settings.
                DatabasePropertiesControl controlDatabaseProperties = new DatabasePropertiesControl();
                controlDatabaseProperties.DatabaseLocation = this.DataBaseLocation;

                AssemblyName assName = Assembly.GetEntryAssembly().GetName();
                // Unit defaults are shown only when the entry assembly is named DalleRex.
                if (assName.Name == "DalleRex")
                {
                    //set the default flow,press and total units
                    controlDatabaseProperties.FlowUnits = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Flow, DataUnitsEnum.LitresPerSec);
                    controlDatabaseProperties.PressureUnits = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.KiloPascals);
                    controlDatabaseProperties.TotalUnits = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Total, DataUnitsEnum.KiloLitres);
                }
                else
                {
                    controlDatabaseProperties.HideUnits();
                }

                //set the sitemask and the isSiteIDMask
                controlDatabaseProperties.SiteIDMask = this.SiteIDMask;
                controlDatabaseProperties.IsSiteIDMaskEnabled = this.IsSiteIDMaskEnabled;

                return new PWTabPage[] { new PWTabPage(DalleRex.DataBaseLibrary.Language.srGeneral, this, controlDatabaseProperties) };
            }
        }
        /// <summary>
        /// Applies the location first, which may rebuild the whole tree, then the unit defaults,
        /// then the mask settings, which raise their change events. Because the location comes
        /// first, the mask is saved into the new folder's config file and replaces what
        /// PopulateData loaded from there.
        /// </summary>
        void PlugIn.IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
            DatabasePropertiesControl controlDatabaseProperties = (DatabasePropertiesControl)e.PWTabPageControl.PropertyPageControl;
            this.SetNewDatabaseLocation(controlDatabaseProperties.DatabaseLocation);

            AssemblyName assName = Assembly.GetEntryAssembly().GetName();
            if (assName.Name == "DalleRex")
            {
                DataUnitsType.SetDefaultUnits(CommonData.LoggingFunctionEnum.Flow, controlDatabaseProperties.FlowUnits);
                DataUnitsType.SetDefaultUnits(CommonData.LoggingFunctionEnum.Pressure, controlDatabaseProperties.PressureUnits);
                DataUnitsType.SetDefaultUnits(CommonData.LoggingFunctionEnum.Total, controlDatabaseProperties.TotalUnits);
            }
            else
            {
                controlDatabaseProperties.HideUnits();
            }

            //Set the sitemask and IsSiteIDMask properties
            this.SiteIDMask = controlDatabaseProperties.SiteIDMask;
            this.IsSiteIDMaskEnabled = controlDatabaseProperties.IsSiteIDMaskEnabled;

            this.SaveSiteIDProperties();
        }

        #endregion
        #region FormatLoggingFunctionType

        /// <summary>
        /// Renames a logging function after its type, keeping the trailing non-letters of its name:
        /// "Flow 12" becomes the type text followed by " 12". The node is renamed, and the file's
        /// LoggingFunction element gets the new name, type and units. The old file is deleted, the
        /// new one saved, and the site's children reloaded from disk. Errors reach the caller; the
        /// finally block only resets the cursor.
        /// </summary>
        private void FormatLoggedDataType(LoggingFunction objLoggedData)
        {
            try
            {
                string strSuffix = "";
                if (objLoggedData.Name.Length > 0)
                {
                    int n = objLoggedData.Name.Length - 1;
                    while (n >= 0 && !char.IsLetter(objLoggedData.Name[n]))
                    {
                        n--;
                    }
                    if (n >= 0)
                    {
                        strSuffix = objLoggedData.Name.Substring(n + 1, objLoggedData.Name.Length - n - 1);
                    }

                }

                PWObject pwSite = Manager.FindObject(objLoggedData.SiteName, ObjectType.Site, this.Manager.Root, false);
                PWObject objLogger = Manager.FindObject(objLoggedData.FullDescription, ObjectType.LoggingFunction, pwSite, false);
                if (objLogger != null)
                {
                    // The old file path is taken before the name changes, so the file can be
                    // loaded and then deleted. A virtual site's logs lie in its real site's folder.
                    string strSiteFolder = this.GetDirectoryPath(objLogger);
                    // The old path is built before the name changes; the rename below uses the
                    // description after the change.
                    string strRenamePath = Path.Combine(strSiteFolder, objLoggedData.FullDescription) + DATA_FILE_EXT;
                    objLoggedData.Name = objLoggedData.Type.ToString() + strSuffix;
                    // Passing true allows a log node to be renamed. For a node below site level
                    // RenamePWObject moves no files, so the file work is done here.
                    this.RenamePWObject(objLogger, objLoggedData.FullDescription, true);
                    PWObject objSitePWObject = this.Manager.FindSiteFromChild(objLogger);
                    if (objSitePWObject != null && objSitePWObject.IsReferenced)
                    {
                        objSitePWObject = objSitePWObject.ReferencedParent;
                    }
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(strRenamePath);
                    XmlNodeList eltNodeList = xDoc.GetElementsByTagName("LoggingFunction");
                    if (eltNodeList.Count > 0)
                    {
                        XmlElement node = (XmlElement)eltNodeList[0];
                        node.SetAttribute("Name", objLoggedData.Name);
                        node.SetAttribute("Type", objLoggedData.Type.ToString(true));
                        node.SetAttribute("Units", objLoggedData.DataUnits.ToString(true, true));
                        // The old file is deleted before the new one is saved; the edited XML is
                        // already held in memory.
                        File.Delete(strRenamePath);
                        xDoc.Save(Path.Combine(strSiteFolder, objLoggedData.FullDescription) + DATA_FILE_EXT);
                        if (objSitePWObject != null)
                        {
                            this.Manager.RemovePWObject(objLogger,"");
                            if (this.OnRemovePWObjectEventHandler != null)
                            {
                                this.OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(objLogger));
                            }
                            // The site's children, its virtual sites' logs and its references to
                            // them are cleared and reloaded from disk to rebuild the renamed node.
                            foreach (PWObject objVirtualSite in objSitePWObject.ReferencedChildren)
                            {
                                objVirtualSite.Select(pw => pw.DataObjectType == ObjectType.LoggingFunction, false).ForEach(pw => objVirtualSite.Children.Remove(pw));
                            }
                            objSitePWObject.ReferencedChildren.Clear();
                            objSitePWObject.Children.Clear();
                            this.LoadSiteChildren(objSitePWObject, this.m_eSortType);
                        }
                        ModelessMessageBox.Show(DalleRex.DataBaseLibrary.Language.srDataFormatedSuccessfully, DalleRex.DataBaseLibrary.Language.srFormatDataType, MessageBoxButtons.OK, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                    }

                    this.Manager.RemovePWObject(objLogger, "");
                }
                else
                {
                    throw new Exception(DalleRex.DataBaseLibrary.Language.srLoggingFunctionNotFound);
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

    }
}
