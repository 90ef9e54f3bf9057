/*
 * Acts as a second plug-in on the host. Every command sent to it is appended to Received, and the
 * reply comes from the Answer delegate, which by default refuses everything. Tests set Answer to a
 * lambda that fills ArgOut and returns true for the commands they want answered. ReceivedOf then
 * filters what was asked by command name.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Tests
{
    /// <summary>
    /// Another plug-in of the host: records the commands it gets and answers them with Answer.
    /// </summary>
    internal sealed class RecordingPlugIn : IPlugBI
    {
        /// <summary>
        /// Serves as both PlugID and Name, so the host sees one string for each.
        /// </summary>
        private readonly string m_strPlugID;
        public readonly List<PlugCmd> Received = new List<PlugCmd>();
        public Func<PlugCmd, bool> Answer = delegate(PlugCmd a_objCmd) { return false; };

        public RecordingPlugIn(string a_strPlugID)
        {
            m_strPlugID = a_strPlugID;
        }

        public List<PlugCmd> ReceivedOf(string a_strCmd)
        {
            return Received.FindAll(c => c.Cmd == a_strCmd);
        }

        public string PlugID { get { return m_strPlugID; } }
        public string Name { get { return m_strPlugID; } }
        public string Version { get { return "1.0"; } }
        public IHostBI Host { get; set; }

        public bool Exec(PlugCmd a_objCmd)
        {
            // Recorded before Answer runs, so a command is kept even when Answer refuses it or
            // throws.
            Received.Add(a_objCmd);
            return Answer(a_objCmd);
        }

        public bool Support(string a_strAction) { return false; }
        public void Init() { }
        public void Term() { }
        public IPlugInForm CreateForm(int iPlugInFormIndex, object objData) { return null; }
        public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
        public PWToolBar[] ToolBars { get { return null; } }
        public PWMenuItem[] MenuItems { get { return null; } }
        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject) { return null; }
        public PWTabPage[] PropertyPages { get { return null; } }
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
    }
}
