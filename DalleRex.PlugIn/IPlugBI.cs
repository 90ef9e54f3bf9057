using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
    /// <summary>
    /// A plug-in that the host loads, hands commands to and asks for its user-interface parts.
    /// </summary>
    public interface IPlugBI
    {
        string PlugID { get; }
        string Name { get; }
        string Version { get; }
        IHostBI Host { get; set; }
        bool Exec(PlugCmd a_objCmd);
        bool Support(string a_strAction);
        void Init();
        void Term();
        IPlugInForm CreateForm(int iPlugInFormIndex, object objData);
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        PWMenuItem[] MenuItems { get; }
        PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject);
        PWTabPage[] PropertyPages { get; }
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
    }

    /// <summary>
    /// The host program as its plug-ins see it: it routes commands between them.
    /// </summary>
    public interface IHostBI
    {
        /// <summary>
        /// The host's main window, or null when it has none.
        /// </summary>
        Form MainForm { get; }

        /// <summary>
        /// Hands the command to the plug-ins it is addressed to and collects the commands they
        /// handled in a_alReplies. Returns true when any plug-in handled it.
        /// </summary>
        bool ExecuteReturn(PlugCmd a_objCmd, out ArrayList a_alReplies);

        /// <summary>
        /// Hands the command to the plug-ins it is addressed to.
        /// </summary>
        void Execute(PlugCmd a_objCmd);
    }

    /// <summary>
    /// A form a plug-in creates for the host.
    /// </summary>
    public interface IPlugInForm
    {
    }

    public class PWStatusBarPanel
    {
    }

    public class PWToolBar
    {
    }

    public class PWMenuItem
    {
    }

    public class PWContextMenuItem
    {
    }
}
