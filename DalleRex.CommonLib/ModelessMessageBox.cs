using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
    /// <summary>
    /// Message boxes that do not hold up the caller: a message with only an OK button is shown on
    /// a background thread, one message after another. A question is shown modally, as its answer
    /// is needed.
    /// </summary>
    public static class ModelessMessageBox
    {
        private static readonly BlockingCollection<ThreadStart> m_objMessages = new BlockingCollection<ThreadStart>();
        private static Thread m_objMessageThread;

        public static DialogResult Show(string a_strText)
        {
            return Show(a_strText, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string a_strText, string a_strCaption, MessageBoxButtons a_eButtons, MessageBoxIcon a_eIcon)
        {
            return Show(a_strText, a_strCaption, a_eButtons, a_eIcon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string a_strText, string a_strCaption, MessageBoxButtons a_eButtons, MessageBoxIcon a_eIcon, MessageBoxDefaultButton a_eDefaultButton)
        {
            if (a_eButtons != MessageBoxButtons.OK)
            {
                return MessageBox.Show(a_strText, a_strCaption, a_eButtons, a_eIcon, a_eDefaultButton);
            }
            m_objMessages.Add(delegate()
            {
                MessageBox.Show(a_strText, a_strCaption, a_eButtons, a_eIcon, a_eDefaultButton);
            });
            lock (m_objMessages)
            {
                if (m_objMessageThread == null)
                {
                    m_objMessageThread = new Thread(ShowMessages);
                    m_objMessageThread.IsBackground = true;
                    m_objMessageThread.SetApartmentState(ApartmentState.STA);
                    m_objMessageThread.Start();
                }
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Shows the queued messages in turn, each until it is closed.
        /// </summary>
        private static void ShowMessages()
        {
            foreach (ThreadStart objShow in m_objMessages.GetConsumingEnumerable())
            {
                objShow();
            }
        }
    }
}
