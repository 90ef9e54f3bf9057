using System;
using System.Resources;

namespace DalleRex.CommonData
{
    /// <summary>
    /// The display texts of this library, from its language resources.
    /// </summary>
    internal static class Language
    {
        private static readonly ResourceManager m_objResourceManager = new ResourceManager("DalleRex.CommonData.language", typeof(Language).Assembly);

        internal static string GetString(string a_strName)
        {
            return m_objResourceManager.GetString(a_strName);
        }
    }
}
