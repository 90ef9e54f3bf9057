// Stand-in for the handheld device link (RAPI): no device is attached here, so a folder of this
// machine stands for the handheld's storage. It is not the device library.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    /// <summary>
    /// Copies files from a handheld whose storage is the folder given to the constructor; device
    /// paths (backslash-separated, rooted) map below that folder.
    /// </summary>
    public class RAPI
    {
        private string m_strDeviceRoot;

        public RAPI(string a_strDeviceRoot)
        {
            m_strDeviceRoot = a_strDeviceRoot;
        }

        public bool CopyFileFromDevice(string a_strLocalFileName, string a_strRemoteFileName)
        {
            return CopyFileFromDevice(a_strLocalFileName, a_strRemoteFileName, false);
        }

        /// <summary>
        /// Copies the device file to the local path; without overwrite an existing local file
        /// makes the copy fail with an IOException.
        /// </summary>
        public bool CopyFileFromDevice(string a_strLocalFileName, string a_strRemoteFileName, bool a_blnOverwrite)
        {
            string strRelative = a_strRemoteFileName.TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar);
            File.Copy(Path.Combine(m_strDeviceRoot, strRelative), a_strLocalFileName, a_blnOverwrite);
            return true;
        }
    }
}
