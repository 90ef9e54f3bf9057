/*
 * Declares the callback shapes and event-argument types for database notices about nodes,
 * logging-function saves, database builds, site ID masks and views, plus the exception for a
 * database that cannot continue. Several node events share PWObjectEventArgs, and the richer
 * argument classes derive from it, so a handler can read the node from any of them. Every argument
 * class here is read-only after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary.DynamicGroups;

namespace DalleRex.DataBaseLibrary
{
	#region Delegates
	/// <summary>
	/// Called for each node by DataBase.RecurseObjects, with bPWObjectStart true before the
	/// node's children and false after them; a non-null result ends the walk.
	/// </summary>
	public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objData, bool bPWObjectStart);

	public delegate void AddPWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void OnSetConfigEventHandler(object sender, PWObjectEventArgs e);
	public delegate void OnDataUpdatedEventHandler(object sender, PWObjectEventArgs e);
	/// <summary>
	/// Unlike most delegates here, this one and the two below pass the nodes themselves rather than
	/// an argument object.
	/// </summary>
	public delegate void OnAddLoggingFunctionDelegate(object sender, PWObject a_objPWObject, LoggingFunction a_objLoggingFunction);
	/// <summary>
	/// Gets UpdatePWObjectEventArgs, which carries the saved and incoming functions and the merge
	/// flag.
	/// </summary>
	public delegate void ExportDataPostPWObjectCreationEventHandler(object sender, UpdatePWObjectEventArgs e);
	public delegate void OnPreUpdateLoggingFunctionDelegate(object sender, PWObject a_objPWObject);
	public delegate void OnMoveDelegate(object sender, PWObject a_objMoved, PWObject a_objNewParent);
	public delegate void RemovePWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void RenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e);
	public delegate void RemovingPWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void BuildDatabaseStartEventHandler(object sender, DataBaseBuildEventArgs e);
	public delegate void BuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e);
	public delegate void ViewMatchUpdateHandler(object sender, PWObjectEventArgs e);
	/// <summary>
	/// Uses System.IO's RenamedEventArgs, which carries both the old and the new name.
	/// </summary>
	public delegate void ViewNameChangedHandler(object sender, RenamedEventArgs e);
	public delegate void ViewAddedHandler(object sender, ViewEventArgs e);
	public delegate void ViewRemovedHandler(object sender, ViewEventArgs e);
	#endregion

	#region Event arguments
	public class PWObjectEventArgs : EventArgs
	{
		private PWObject m_objPWObject;

		public PWObjectEventArgs(PWObject a_objPWObject)
		{
			m_objPWObject = a_objPWObject;
		}

		public PWObject PWObject
		{
			get { return m_objPWObject; }
		}
	}

	/// <summary>
	/// Adds only the previous name; the current name is read from the node itself.
	/// </summary>
	public class RenamePWObjectEventArgs : PWObjectEventArgs
	{
		private string m_strOldName;

		public RenamePWObjectEventArgs(PWObject a_objPWObject, string a_strOldName) : base(a_objPWObject)
		{
			m_strOldName = a_strOldName;
		}

		public string OldName
		{
			get { return m_strOldName; }
		}
	}

	/// <summary>
	/// A logging function was saved: the node, the function as stored (null when it was new), the
	/// function that came in and whether it was merged into a stored one.
	/// </summary>
	public class UpdatePWObjectEventArgs : PWObjectEventArgs
	{
		private LoggingFunction m_objSaved;
		private LoggingFunction m_objIncoming;
		/// <summary>
		/// False when the incoming function started a new stored one and true when it was merged; a
		/// second save to the same function reports true.
		/// </summary>
		private bool m_blnMerged;

		public UpdatePWObjectEventArgs(PWObject a_objPWObject, LoggingFunction a_objSaved, LoggingFunction a_objIncoming, bool a_blnMerged) : base(a_objPWObject)
		{
			m_objSaved = a_objSaved;
			m_objIncoming = a_objIncoming;
			m_blnMerged = a_blnMerged;
		}

		public LoggingFunction Saved
		{
			get { return m_objSaved; }
		}

		public LoggingFunction Incoming
		{
			get { return m_objIncoming; }
		}

		public bool Merged
		{
			get { return m_blnMerged; }
		}
	}

	public class DataBaseBuildEventArgs : EventArgs
	{
		private bool m_blnFirstTime;

		/// <summary>
		/// FirstTime is whatever the raiser passes; these arguments do not work it out.
		/// </summary>
		public DataBaseBuildEventArgs(bool a_blnFirstTime)
		{
			m_blnFirstTime = a_blnFirstTime;
		}

		public bool FirstTime
		{
			get { return m_blnFirstTime; }
		}
	}

	/// <summary>
	/// Carries both masks so a handler can compare the old pattern with the new one.
	/// </summary>
	public class SiteIDMaskChangedEventArgs : EventArgs
	{
		private string m_strOldMask;
		private string m_strNewMask;

		public SiteIDMaskChangedEventArgs(string a_strOldMask, string a_strNewMask)
		{
			m_strOldMask = a_strOldMask;
			m_strNewMask = a_strNewMask;
		}

		public string OldMask
		{
			get { return m_strOldMask; }
		}

		public string NewMask
		{
			get { return m_strNewMask; }
		}
	}

	public class ViewEventArgs : EventArgs
	{
		private List<DynamicGroup> m_lstViews;

		/// <summary>
		/// Keeps the caller's list itself, not a copy, so handlers see later changes to it and can
		/// change it.
		/// </summary>
		public ViewEventArgs(List<DynamicGroup> a_lstViews)
		{
			m_lstViews = a_lstViews;
		}

		public List<DynamicGroup> Views
		{
			get { return m_lstViews; }
		}
	}
	#endregion

	/// <summary>
	/// The database cannot go on.
	/// </summary>
	public class FatalDataBaseException : Exception
	{
		public FatalDataBaseException(string a_strMessage) : base(a_strMessage)
		{
		}
	}
}
