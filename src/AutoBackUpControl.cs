/*
 * Provides a settings panel for a Backup object. PopulateControl copies the backup's directory,
 * enabled flag and time into the child controls, and the event handlers write user changes
 * straight back to that object. The constructor requires the Backup instance and calls
 * PopulateControl immediately, so the Backup must be fully set up before the control is built. The
 * m_blnInitialising flag keeps the time picker's change event from writing loaded values back
 * while the panel is being filled.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleRex.DataBaseLibrary
{
	public class AutoBackUpControl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.DateTimePicker m_objDateTimePicker;
		private System.Windows.Forms.FolderBrowserDialog m_objFolderBrowserDialog;

		private System.Windows.Forms.TextBox m_txtDirectory;
		private System.Windows.Forms.Button m_btnChangeDirectory;
		private System.Windows.Forms.CheckBox m_chkEnabled;
		private System.Windows.Forms.Label m_lblTimeOfCopy;
		private System.Windows.Forms.Label m_lblDirectory;

		private Backup m_objBackUp;
		private String m_strDatabaseLocation = "";
        /// <summary>
        /// True only while PopulateControl runs, so the time picker's ValueChanged handler can tell
        /// programmatic loads from user edits.
        /// </summary>
        private Boolean m_blnInitialising = false;

		public AutoBackUpControl(Backup a_objBackUp, String a_strDatabaseLocation)
		{
			// Required designer support
			InitializeComponent();
			m_objBackUp = a_objBackUp;
			m_strDatabaseLocation = a_strDatabaseLocation;
			PopulateControl();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoBackUpControl));
            this.m_objDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.m_objFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.m_txtDirectory = new System.Windows.Forms.TextBox();
            this.m_btnChangeDirectory = new System.Windows.Forms.Button();
            this.m_chkEnabled = new System.Windows.Forms.CheckBox();
            this.m_lblTimeOfCopy = new System.Windows.Forms.Label();
            this.m_lblDirectory = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_objDateTimePicker
            // 
            resources.ApplyResources(this.m_objDateTimePicker, "m_objDateTimePicker");
            this.m_objDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_objDateTimePicker.Name = "m_objDateTimePicker";
            this.m_objDateTimePicker.ShowUpDown = true;
            this.m_objDateTimePicker.ValueChanged += new System.EventHandler(this.m_objDateTimePicker_ValueChanged);
            // 
            // m_objFolderBrowserDialog
            // 
            resources.ApplyResources(this.m_objFolderBrowserDialog, "m_objFolderBrowserDialog");
            // 
            // m_txtDirectory
            // 
            resources.ApplyResources(this.m_txtDirectory, "m_txtDirectory");
            this.m_txtDirectory.Name = "m_txtDirectory";
            this.m_txtDirectory.ReadOnly = true;
            // 
            // m_btnChangeDirectory
            // 
            resources.ApplyResources(this.m_btnChangeDirectory, "m_btnChangeDirectory");
            this.m_btnChangeDirectory.Name = "m_btnChangeDirectory";
            this.m_btnChangeDirectory.Click += new System.EventHandler(this.m_btnChangeDirectory_Click);
            // 
            // m_chkEnabled
            // 
            resources.ApplyResources(this.m_chkEnabled, "m_chkEnabled");
            this.m_chkEnabled.Name = "m_chkEnabled";
            this.m_chkEnabled.CheckedChanged += new System.EventHandler(this.m_chkEnabled_CheckedChanged);
            // 
            // m_lblTimeOfCopy
            // 
            resources.ApplyResources(this.m_lblTimeOfCopy, "m_lblTimeOfCopy");
            this.m_lblTimeOfCopy.Name = "m_lblTimeOfCopy";
            // 
            // m_lblDirectory
            // 
            resources.ApplyResources(this.m_lblDirectory, "m_lblDirectory");
            this.m_lblDirectory.Name = "m_lblDirectory";
            // 
            // AutoBackUpControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_lblDirectory);
            this.Controls.Add(this.m_lblTimeOfCopy);
            this.Controls.Add(this.m_chkEnabled);
            this.Controls.Add(this.m_btnChangeDirectory);
            this.Controls.Add(this.m_txtDirectory);
            this.Controls.Add(this.m_objDateTimePicker);
            this.Name = "AutoBackUpControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void m_objDateTimePicker_ValueChanged(object sender, System.EventArgs e)
		{
            if (m_blnInitialising == false)
            {
                // Writes through immediately, with no OK or Cancel step; each tick of the up-down
                // spinner updates the backup time.
                m_objBackUp.TimeOfCopy = m_objDateTimePicker.Value;
            }
		}

		private void m_btnChangeDirectory_Click(object sender, System.EventArgs e)
		{
			// Opens the dialog at the current backup directory, replacing the fixed path assigned
			// in PopulateControl.
			m_objFolderBrowserDialog.SelectedPath = m_objBackUp.BackUpDirectory;
			if (m_objFolderBrowserDialog.ShowDialog() == DialogResult.OK) 
			{
				// This is an exact, case-sensitive string comparison, so the same folder typed
				// with different casing or a trailing separator passes. The check rejects using
				// the database folder itself as the backup target.
				if (m_objFolderBrowserDialog.SelectedPath != m_strDatabaseLocation) 
				{
					// The chained assignment updates the Backup object and the read-only text box
					// together.
					m_objBackUp.BackUpDirectory = m_txtDirectory.Text = m_objFolderBrowserDialog.SelectedPath;
				}
				else 
				{
					MessageBox.Show(Language.srUnableToUseDirectory, Language.srAutoBackUpError, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);				
				}
			}
		}

		private void m_chkEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			// This also runs when PopulateControl sets Checked to a different value, because it is
			// not guarded by m_blnInitialising. In that case it writes back the value that was
			// just loaded.
			m_objBackUp.Enabled = m_chkEnabled.Checked;
			SetBackupOptions();
		}

		private void SetBackupOptions()
		{
			if (m_chkEnabled.Checked == true) 
			{
				m_objDateTimePicker.Enabled = true;
				m_txtDirectory.Enabled = true;
				m_btnChangeDirectory.Enabled = true;
			}
			else 
			{
				m_objDateTimePicker.Enabled = false;
				m_txtDirectory.Enabled = false;
				m_btnChangeDirectory.Enabled = false;
			}
		}

		public void PopulateControl(String a_strDatabaseLocation)
		{
			m_strDatabaseLocation = a_strDatabaseLocation;
			PopulateControl();
		}

		public void PopulateControl()
		{
            m_blnInitialising = true;
            // The timer is stopped here and is not restarted anywhere in this control.
            m_objBackUp.AutoBackUpTimer.Stop();

			m_txtDirectory.Text = m_objBackUp.BackUpDirectory;
			m_chkEnabled.Checked = m_objBackUp.Enabled;
			m_objDateTimePicker.Value = m_objBackUp.TimeOfCopy;
			m_objFolderBrowserDialog.SelectedPath = "C:\\valmebex\\Database\\Backup";

			// This is needed even when Checked did not change, because CheckedChanged then never
			// fires and the enabled state of the other inputs would not be refreshed.
			SetBackupOptions();
            m_blnInitialising = false;
		}
	}
}
