/*
 * Provides a Windows Forms page for editing database settings: a folder path picked through a
 * browse dialog, default flow, pressure and total units chosen from three combo boxes, and a site
 * ID mask with a live test box. The constructor binds each combo box to a list of convertible
 * units, fills the mask legend and colours the test result panel. The public properties read and
 * write the controls themselves, so they always reflect what is on screen. DatabaseLocation is a
 * plain field that reaches the read-only path box only on Load or after a confirmed browse.
 * Editing the mask text replaces the test box's mask, and any change to either box recolours the
 * result panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
    /// <summary>
    /// This class represents the properties page of the the database.
    /// </summary>
    public class DatabasePropertiesControl : UserControl
    {
        private Button btnBrowse;
        private Container components;
        private TextBox txtPath;
        private Label lblDatabasePath;
        private Label lblFlowUnits;
        private Label lblPressureUnits;
        private ComboBox cmbDefaultPressureUnits;
        private ComboBox cmbDefaultFlowUnits;
        private Label lblFlowDesc;
        private Label lblDefaultPressureUnits;
        private GroupBox grpDefaultUnits;
        private TableLayoutPanel tableLayoutPanel1;
        private ComboBox cmbDefaultTotalUnits;
        private Label lblTotalUnits;
        private Label lblTotalDesc;
        private GroupBox groupBox_SiteID;
        private Label label_TestMask;
        private MaskedTextBox maskedTextBox_TestMask;
        private Label label_Mask;
        private TextBox textBox_Mask;
        private CheckBox checkBox_UseMasking;
        private ListView listLegend;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Label label1;
        private Panel panel_MaskTestResult;

        /// <summary>
        /// The Database absolute location.
        /// </summary>
        public string DatabaseLocation = "";

        /// <summary>
        /// Gets or sets the site identifier mask.
        /// </summary>
        /// <value>
        /// The site identifier mask.
        /// </value>
        public string SiteIDMask
        {
            get
            {
                // Reads the mask text box directly, so the value is whatever the user has typed so
                // far, including an incomplete mask.
                return textBox_Mask.Text;
            }
            set
            {
                // Setting the text raises the text box's TextChanged event, so the test box's mask
                // and the result colour update as well.
                textBox_Mask.Text = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the mask is enabled for the site id.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is site identifier mask enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSiteIDMaskEnabled
        {
            get
            {
                // The value lives only in the check box, and the mask test runs whether it is
                // checked or not.
                return checkBox_UseMasking.Checked;
            }
            set
            {
                checkBox_UseMasking.Checked = value;
            }
        }

        public DatabasePropertiesControl()
        {
            // Runs before InitializeComponent so the resource manager loads resources for the
            // formatting culture. It changes the UI culture of the whole calling thread, not just
            // this control.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;

            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
            // Data sources are bound after InitializeComponent has attached the
            // SelectedIndexChanged handlers. Each list holds DataUnitsType items, which the
            // property setters and change handlers cast back to.
            this.cmbDefaultFlowUnits.DataSource = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Flow_Instantaneous_Scaled, DataUnitsEnum.Flow_Instantaneous_ra_S);
            // The combo box shows each unit's ShortDescription, and the label beside it shows the
            // longer Description.
            this.cmbDefaultFlowUnits.DisplayMember = "ShortDescription";
            // Makes SelectedValue the item's DataUnitsEnum, which the FlowUnits getter unboxes.
            // The pressure and total combo boxes below follow the same pattern.
            this.cmbDefaultFlowUnits.ValueMember = "DataUnitsEnum";
            this.cmbDefaultPressureUnits.DataSource = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Pressure_pf_S);
            this.cmbDefaultPressureUnits.DisplayMember = "ShortDescription";
            this.cmbDefaultPressureUnits.ValueMember = "DataUnitsEnum";
            this.cmbDefaultTotalUnits.DataSource = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Volume, DataUnitsEnum.Volume_vt_S);
            this.cmbDefaultTotalUnits.DisplayMember = "ShortDescription";
            this.cmbDefaultTotalUnits.ValueMember = "DataUnitsEnum";

            // Each legend row pairs a mask character accepted by the test box with its localized
            // description, and the last row covers all other characters. Every row uses image
            // index 0.
            ListViewItem[] items = new ListViewItem[]{ 
                new ListViewItem(new string[]{"0", Language.sr0_Description}, 0),
                new ListViewItem(new string[]{"9", Language.sr9_Description}, 0),
                new ListViewItem(new string[]{"#", Language.srHash_Description}, 0),
                new ListViewItem(new string[]{"L", Language.srL_Description}, 0),
                new ListViewItem(new string[]{"?", Language.srQuestionMark_Description}, 0),
                new ListViewItem(new string[]{"&", Language.srAmpersand_Description}, 0),
                new ListViewItem(new string[]{"A", Language.srA_Description}, 0),
                new ListViewItem(new string[]{"a", Language.srSmallA_Description}, 0),
                new ListViewItem(new string[]{".", Language.srFullStop_Description}, 0),
                new ListViewItem(new string[]{",", Language.srComma_Description}, 0),
                new ListViewItem(new string[]{":", Language.srColon_Description}, 0),
                new ListViewItem(new string[]{"/", Language.srDateSeperator_Description}, 0),
                new ListViewItem(new string[]{"$", Language.srDollar_Description}, 0),
                new ListViewItem(new string[]{"<", Language.srLessThan_Description}, 0),
                new ListViewItem(new string[]{">", Language.srGreaterThan_Description}, 0),
                new ListViewItem(new string[]{"|", Language.srBar_Description}, 0),
                new ListViewItem(new string[]{"\\", Language.srEscape_Description}, 0),
                new ListViewItem(new string[]{Language.srOthers_Name, Language.srOthers_Description}, 0)
            };
            this.listLegend.Items.AddRange(items);

            // Sets the panel colour once before any typing, based on the mask and text the test
            // box received from resources.
            this.EvaluateMaskMatch();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only when called from Dispose(), not from
            // finalization. The base class is disposed last in both cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Visual Studio Generated Code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabasePropertiesControl));
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblDatabasePath = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblDefaultPressureUnits = new System.Windows.Forms.Label();
            this.lblFlowDesc = new System.Windows.Forms.Label();
            this.cmbDefaultFlowUnits = new System.Windows.Forms.ComboBox();
            this.lblPressureUnits = new System.Windows.Forms.Label();
            this.cmbDefaultPressureUnits = new System.Windows.Forms.ComboBox();
            this.lblFlowUnits = new System.Windows.Forms.Label();
            this.grpDefaultUnits = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cmbDefaultTotalUnits = new System.Windows.Forms.ComboBox();
            this.lblTotalUnits = new System.Windows.Forms.Label();
            this.lblTotalDesc = new System.Windows.Forms.Label();
            this.groupBox_SiteID = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listLegend = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.label_TestMask = new System.Windows.Forms.Label();
            this.maskedTextBox_TestMask = new System.Windows.Forms.MaskedTextBox();
            this.label_Mask = new System.Windows.Forms.Label();
            this.textBox_Mask = new System.Windows.Forms.TextBox();
            this.checkBox_UseMasking = new System.Windows.Forms.CheckBox();
            this.panel_MaskTestResult = new System.Windows.Forms.Panel();
            this.grpDefaultUnits.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox_SiteID.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtPath
            // 
            resources.ApplyResources(this.txtPath, "txtPath");
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            // 
            // lblDatabasePath
            // 
            resources.ApplyResources(this.lblDatabasePath, "lblDatabasePath");
            this.lblDatabasePath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDatabasePath.Name = "lblDatabasePath";
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblDefaultPressureUnits
            // 
            resources.ApplyResources(this.lblDefaultPressureUnits, "lblDefaultPressureUnits");
            this.lblDefaultPressureUnits.Name = "lblDefaultPressureUnits";
            // 
            // lblFlowDesc
            // 
            resources.ApplyResources(this.lblFlowDesc, "lblFlowDesc");
            this.lblFlowDesc.Name = "lblFlowDesc";
            // 
            // cmbDefaultFlowUnits
            // 
            resources.ApplyResources(this.cmbDefaultFlowUnits, "cmbDefaultFlowUnits");
            this.cmbDefaultFlowUnits.Name = "cmbDefaultFlowUnits";
            this.cmbDefaultFlowUnits.SelectedIndexChanged += new System.EventHandler(this.cmbDefaultFlowUnits_SelectedIndexChanged);
            // 
            // lblPressureUnits
            // 
            resources.ApplyResources(this.lblPressureUnits, "lblPressureUnits");
            this.lblPressureUnits.Name = "lblPressureUnits";
            // 
            // cmbDefaultPressureUnits
            // 
            resources.ApplyResources(this.cmbDefaultPressureUnits, "cmbDefaultPressureUnits");
            this.cmbDefaultPressureUnits.Name = "cmbDefaultPressureUnits";
            this.cmbDefaultPressureUnits.SelectedIndexChanged += new System.EventHandler(this.cmbDefaultPressureUnits_SelectedIndexChanged);
            // 
            // lblFlowUnits
            // 
            resources.ApplyResources(this.lblFlowUnits, "lblFlowUnits");
            this.lblFlowUnits.Name = "lblFlowUnits";
            // 
            // grpDefaultUnits
            // 
            resources.ApplyResources(this.grpDefaultUnits, "grpDefaultUnits");
            this.grpDefaultUnits.Controls.Add(this.tableLayoutPanel1);
            this.grpDefaultUnits.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpDefaultUnits.Name = "grpDefaultUnits";
            this.grpDefaultUnits.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblFlowDesc, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmbDefaultTotalUnits, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblTotalUnits, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblFlowUnits, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblPressureUnits, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cmbDefaultFlowUnits, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmbDefaultPressureUnits, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblDefaultPressureUnits, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblTotalDesc, 2, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // cmbDefaultTotalUnits
            // 
            resources.ApplyResources(this.cmbDefaultTotalUnits, "cmbDefaultTotalUnits");
            this.cmbDefaultTotalUnits.Name = "cmbDefaultTotalUnits";
            this.cmbDefaultTotalUnits.SelectedIndexChanged += new System.EventHandler(this.cmbDefaultTotalUnits_SelectedIndexChanged);
            // 
            // lblTotalUnits
            // 
            resources.ApplyResources(this.lblTotalUnits, "lblTotalUnits");
            this.lblTotalUnits.Name = "lblTotalUnits";
            // 
            // lblTotalDesc
            // 
            resources.ApplyResources(this.lblTotalDesc, "lblTotalDesc");
            this.lblTotalDesc.Name = "lblTotalDesc";
            // 
            // groupBox_SiteID
            // 
            resources.ApplyResources(this.groupBox_SiteID, "groupBox_SiteID");
            this.groupBox_SiteID.Controls.Add(this.label1);
            this.groupBox_SiteID.Controls.Add(this.listLegend);
            this.groupBox_SiteID.Controls.Add(this.label_TestMask);
            this.groupBox_SiteID.Controls.Add(this.maskedTextBox_TestMask);
            this.groupBox_SiteID.Controls.Add(this.label_Mask);
            this.groupBox_SiteID.Controls.Add(this.textBox_Mask);
            this.groupBox_SiteID.Controls.Add(this.checkBox_UseMasking);
            this.groupBox_SiteID.Controls.Add(this.panel_MaskTestResult);
            this.groupBox_SiteID.Name = "groupBox_SiteID";
            this.groupBox_SiteID.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listLegend
            // 
            resources.ApplyResources(this.listLegend, "listLegend");
            this.listLegend.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listLegend.Name = "listLegend";
            this.listLegend.UseCompatibleStateImageBehavior = false;
            this.listLegend.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // label_TestMask
            // 
            resources.ApplyResources(this.label_TestMask, "label_TestMask");
            this.label_TestMask.Name = "label_TestMask";
            // 
            // maskedTextBox_TestMask
            // 
            resources.ApplyResources(this.maskedTextBox_TestMask, "maskedTextBox_TestMask");
            this.maskedTextBox_TestMask.Name = "maskedTextBox_TestMask";
            this.maskedTextBox_TestMask.ResetOnSpace = false;
            this.maskedTextBox_TestMask.TextChanged += new System.EventHandler(this.maskedTextBox_TestMask_TextChanged);
            // 
            // label_Mask
            // 
            resources.ApplyResources(this.label_Mask, "label_Mask");
            this.label_Mask.Name = "label_Mask";
            // 
            // textBox_Mask
            // 
            resources.ApplyResources(this.textBox_Mask, "textBox_Mask");
            this.textBox_Mask.Name = "textBox_Mask";
            this.textBox_Mask.TextChanged += new System.EventHandler(this.textBox_Mask_TextChanged);
            // 
            // checkBox_UseMasking
            // 
            resources.ApplyResources(this.checkBox_UseMasking, "checkBox_UseMasking");
            this.checkBox_UseMasking.Name = "checkBox_UseMasking";
            this.checkBox_UseMasking.UseVisualStyleBackColor = true;
            // 
            // panel_MaskTestResult
            // 
            resources.ApplyResources(this.panel_MaskTestResult, "panel_MaskTestResult");
            this.panel_MaskTestResult.BackColor = System.Drawing.SystemColors.Control;
            this.panel_MaskTestResult.Name = "panel_MaskTestResult";
            // 
            // DatabasePropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox_SiteID);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.grpDefaultUnits);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblDatabasePath);
            this.Name = "DatabasePropertiesControl";
            this.Load += new System.EventHandler(this.DatabasePropertiesControl_Load);
            this.grpDefaultUnits.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBox_SiteID.ResumeLayout(false);
            this.groupBox_SiteID.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

		/// <summary>
		/// The flow units for the database as a data units enum.
		/// </summary>
		public DataUnitsEnum FlowUnits
		{
            get
            {
                // Unboxes SelectedValue, so a selection must exist. If nothing is selected,
                // SelectedValue is null and the unboxing throws.
                return (DalleRex.CommonData.DataUnitsEnum)this.cmbDefaultFlowUnits.SelectedValue;
            }
            set
            {
                // Casts the bound source back to List<DataUnitsType>, so the source must be that
                // exact type. A value missing from the list is ignored and the current selection
                // stays. For example, a pressure unit passed here leaves the flow selection
                // unchanged.
                if (((List<DataUnitsType>)this.cmbDefaultFlowUnits.DataSource).Exists(u => u.DataUnitsEnum == value))
                {
                    this.cmbDefaultFlowUnits.SelectedValue = value;
                }
            }
		}

        /// <summary>
        /// The pressure units for the database as a data units enum.
        /// </summary>
        public DataUnitsEnum PressureUnits
        {
            get
            {
                return (DalleRex.CommonData.DataUnitsEnum)this.cmbDefaultPressureUnits.SelectedValue;
            }
            set
            {
                // Same guard as FlowUnits: only units in the pressure list are applied, and any
                // other value is silently dropped.
                if (((List<DataUnitsType>)this.cmbDefaultPressureUnits.DataSource).Exists(u => u.DataUnitsEnum == value))
                {
                    this.cmbDefaultPressureUnits.SelectedValue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the total units.
        /// </summary>
        /// <value>The total units.</value>
        public DalleRex.CommonData.DataUnitsEnum TotalUnits
        {
            get
            {
                return (DalleRex.CommonData.DataUnitsEnum)this.cmbDefaultTotalUnits.SelectedValue;
            }
            set
            {
                // Same guard for the total list, so a unit missing from it keeps the previous
                // selection.
                if (((List<DataUnitsType>)this.cmbDefaultTotalUnits.DataSource).Exists(u => u.DataUnitsEnum == value))
                {
                    this.cmbDefaultTotalUnits.SelectedValue = value;
                }
            }
        }

        /// <summary>
        /// Colours the panel from the test box's MaskCompleted, which is true once every required
        /// mask position is filled. For example, with mask "000", typing "12" shows red and typing
        /// "123" shows green.
        /// </summary>
        private void EvaluateMaskMatch()
        {
            if (this.maskedTextBox_TestMask.MaskCompleted)
            {
                this.panel_MaskTestResult.BackColor = Color.Green;
            }
            else
            {
                this.panel_MaskTestResult.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Hides the unit selection controls if this is called. It will not let the user see the unit options.
        /// </summary>
        public void HideUnits()
        {
            // Only the group is hidden. The unit properties can still be read and set.
            this.grpDefaultUnits.Visible = false;
        }

        /// <summary>
        /// Handles the Click event of the btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The dialog opens at the current location. On cancel, both the field and the text box
            // keep their old values.
            dlg.SelectedPath = DatabaseLocation;
            if(dlg.ShowDialog() == DialogResult.OK)
            {
                // The field and the read-only text box are updated together, so the box shows the
                // chosen folder at once.
                DatabaseLocation = dlg.SelectedPath;
                txtPath.Text = DatabaseLocation;
            }
            // The dialog is disposed whether or not the user confirmed.
            dlg.Dispose();
        }

        /// <summary>
        /// Handles the Load event of the DatabasePropertiesControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DatabasePropertiesControl_Load(object sender, System.EventArgs e)
        {
            // The path box is filled once, when the control loads. Later direct writes to
            // DatabaseLocation do not appear unless Browse is used.
            txtPath.Text = DatabaseLocation;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cmbDefaultFlowUnits control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cmbDefaultFlowUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shows the long Description of the selected unit. The cast expects a DataUnitsType
            // item from the bound list.
            lblFlowDesc.Text = ((DataUnitsType)cmbDefaultFlowUnits.SelectedItem).Description;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cmbDefaultPressureUnits control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cmbDefaultPressureUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the pressure description label in step with the selected pressure unit.
            lblDefaultPressureUnits.Text = ((DataUnitsType)cmbDefaultPressureUnits.SelectedItem).Description;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cmbDefaultTotalUnits control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cmbDefaultTotalUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the total description label in step with the selected total unit.
            lblTotalDesc.Text = ((DataUnitsType)cmbDefaultTotalUnits.SelectedItem).Description;
        }

        /// <summary>
        /// Handles the TextChanged event of the textBox_Mask control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void textBox_Mask_TextChanged(object sender, EventArgs e)
        {
            // Typed text becomes the test box's mask straight away, so the user can check the mask
            // against sample input.
            this.maskedTextBox_TestMask.Mask = this.textBox_Mask.Text;
            // Re-evaluates explicitly, because a new mask can change MaskCompleted even when the
            // test text does not change.
            this.EvaluateMaskMatch();
        }

        /// <summary>
        /// Handles the TextChanged event of the maskedTextBox_TestMask control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void maskedTextBox_TestMask_TextChanged(object sender, EventArgs e)
        {
            // Recolours the result panel on every edit of the sample input.
            this.EvaluateMaskMatch();
        }
    }
}
