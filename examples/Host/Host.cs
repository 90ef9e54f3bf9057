using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleRex.PlugIn;

namespace DalleRex.Example
{
    /// <summary>
    /// The host's part: holds the plug-ins and routes their commands to each other.
    /// </summary>
    public class Host : IHostBI
    {
        private List<IPlugBI> m_lstPlugIns = new List<IPlugBI>();

        /// <summary>
        /// Adds a plug-in and makes this its host.
        /// </summary>
        public void Register(IPlugBI a_objPlugIn)
        {
            a_objPlugIn.Host = this;
            m_lstPlugIns.Add(a_objPlugIn);
        }

        public Form MainForm
        {
            get { return null; }
        }

        public void Execute(PlugCmd a_objCmd)
        {
            ArrayList alReplies;
            ExecuteReturn(a_objCmd, out alReplies);
        }

        /// <summary>
        /// Hands the command to each plug-in whose PlugID is its destination, ignoring case, or to
        /// every plug-in when the destination is empty. Each plug-in gets its own copy of the
        /// command; the copies it handled are the replies.
        /// </summary>
        public bool ExecuteReturn(PlugCmd a_objCmd, out ArrayList a_alReplies)
        {
            a_alReplies = new ArrayList();
            foreach (IPlugBI objPlugIn in m_lstPlugIns.ToArray())
            {
                if (string.IsNullOrEmpty(a_objCmd.Destination) || string.Equals(objPlugIn.PlugID, a_objCmd.Destination, StringComparison.OrdinalIgnoreCase))
                {
                    PlugCmd objCopy = new PlugCmd(a_objCmd.Source, a_objCmd.Destination, a_objCmd.Cmd, a_objCmd.ArgIn);
                    if (objPlugIn.Exec(objCopy))
                    {
                        a_alReplies.Add(objCopy);
                    }
                }
            }
            return a_alReplies.Count > 0;
        }
    }
}
