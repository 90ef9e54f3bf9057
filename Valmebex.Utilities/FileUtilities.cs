using System;
using System.IO;

namespace Valmebex.Utilities
{
    /// <summary>
    /// File and folder helpers.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Copies the folder a_strSourceDir, with its files and sub-folders, to
        /// a_strDestinationDir\&lt;name of the source folder&gt;; existing files are overwritten.
        /// </summary>
        public static void DirectoryCopy(string a_strSourceDir, string a_strDestinationDir)
        {
            DirectoryInfo objSource = new DirectoryInfo(a_strSourceDir);
            string strTarget = Path.Combine(a_strDestinationDir, objSource.Name);
            Directory.CreateDirectory(strTarget);
            foreach (FileInfo objFile in objSource.GetFiles())
            {
                objFile.CopyTo(Path.Combine(strTarget, objFile.Name), true);
            }
            foreach (DirectoryInfo objDir in objSource.GetDirectories())
            {
                DirectoryCopy(objDir.FullName, strTarget);
            }
        }
    }
}
