using System;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
    /// <summary>
    /// Message boxes that do not hold up the caller: a message with only an OK button is shown on
    /// a background thread. A question is shown modally, as its answer is needed.
    /// </summary>
    public static class ModelessMessageBox
    {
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
            Thread objThread = new Thread(delegate()
            {
                MessageBox.Show(a_strText, a_strCaption, a_eButtons, a_eIcon, a_eDefaultButton);
            });
            objThread.IsBackground = true;
            objThread.SetApartmentState(ApartmentState.STA);
            objThread.Start();
            return DialogResult.OK;
        }
    }
}
