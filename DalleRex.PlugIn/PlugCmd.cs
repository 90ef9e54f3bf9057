using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
    /// <summary>
    /// A command sent from one plug-in to another through the host. The receiver reads ArgIn and
    /// answers in ArgOut.
    /// </summary>
    public class PlugCmd
    {
        private IPlugBI m_objSource;
        private string m_strDestination;
        private string m_strCmd;
        private object m_objArgIn;
        private object m_objArgOut;

        public PlugCmd(IPlugBI a_objSource, string a_strDestination, string a_strCmd, object a_objArgIn)
        {
            m_objSource = a_objSource;
            m_strDestination = a_strDestination;
            m_strCmd = a_strCmd;
            m_objArgIn = a_objArgIn;
        }

        /// <summary>
        /// The sending plug-in, or null.
        /// </summary>
        public IPlugBI Source
        {
            get { return m_objSource; }
        }

        /// <summary>
        /// The PlugID of the receiver; empty sends the command to every plug-in.
        /// </summary>
        public string Destination
        {
            get { return m_strDestination; }
        }

        public string Cmd
        {
            get { return m_strCmd; }
        }

        public object ArgIn
        {
            get { return m_objArgIn; }
        }

        public object ArgOut
        {
            get { return m_objArgOut; }
            set { m_objArgOut = value; }
        }
    }

    /// <summary>
    /// A page a plug-in adds to the host's properties dialog.
    /// </summary>
    public class PWTabPage
    {
        private string m_strText;
        private IPlugBI m_objPlugIn;
        private Control m_objPropertyPageControl;

        public PWTabPage(string a_strText, IPlugBI a_objPlugIn, Control a_objPropertyPageControl)
        {
            m_strText = a_strText;
            m_objPlugIn = a_objPlugIn;
            m_objPropertyPageControl = a_objPropertyPageControl;
        }

        public string Text
        {
            get { return m_strText; }
        }

        public Control PropertyPageControl
        {
            get { return m_objPropertyPageControl; }
        }
    }

    /// <summary>
    /// Passed to IPlugBI.ApplyProperties with the page whose values are to be applied.
    /// </summary>
    public class PlugInPropertiesEventArgs : EventArgs
    {
        private PWTabPage m_objPage;

        public PlugInPropertiesEventArgs(PWTabPage a_objPage)
        {
            m_objPage = a_objPage;
        }

        public PWTabPage PWTabPageControl
        {
            get { return m_objPage; }
        }
    }
}
