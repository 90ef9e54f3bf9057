using System;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// The settings of the automatic backup of the database: whether it runs, when in the day it
	/// copies and into which folder, with the timer that starts it.
	/// </summary>
	public class Backup
	{
		private DateTime m_dtTimeOfCopy = DateTime.Today;
		private string m_strBackUpDirectory = "";
		private bool m_blnEnabled = false;
		private System.Timers.Timer m_objAutoBackUpTimer = new System.Timers.Timer();

		public DateTime TimeOfCopy
		{
			get { return m_dtTimeOfCopy; }
			set { m_dtTimeOfCopy = value; }
		}

		public string BackUpDirectory
		{
			get { return m_strBackUpDirectory; }
			set { m_strBackUpDirectory = value; }
		}

		public bool Enabled
		{
			get { return m_blnEnabled; }
			set { m_blnEnabled = value; }
		}

		public System.Timers.Timer AutoBackUpTimer
		{
			get { return m_objAutoBackUpTimer; }
		}
	}
}
