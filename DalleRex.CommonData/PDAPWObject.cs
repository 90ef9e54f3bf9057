using System;
using System.Collections;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A node of a handheld's database: a site folder or a file in it.
    /// </summary>
    public class PDAPWObject
    {
        private ObjectType m_eDataObjectType;
        private PDAFileInfo m_objFileInfo;
        private PDAPWObject m_objParent;
        private ArrayList m_alChildren = new ArrayList();

        /// <summary>
        /// Makes a node for the named folder or file and joins it to a_objParent's children.
        /// </summary>
        public PDAPWObject(ObjectType a_eType, string a_strFileName, PDAPWObject a_objParent)
        {
            m_eDataObjectType = a_eType;
            m_objFileInfo = new PDAFileInfo(a_strFileName);
            m_objParent = a_objParent;
            if (a_objParent != null)
            {
                a_objParent.Children.Add(this);
            }
        }

        public ObjectType DataObjectType
        {
            get { return m_eDataObjectType; }
        }

        public PDAFileInfo FileInfo
        {
            get { return m_objFileInfo; }
        }

        public PDAPWObject Parent
        {
            get { return m_objParent; }
        }

        public ArrayList Children
        {
            get { return m_alChildren; }
        }
    }

    /// <summary>
    /// The name of a folder or file on the handheld.
    /// </summary>
    public class PDAFileInfo
    {
        private string m_strFileName;

        public PDAFileInfo(string a_strFileName)
        {
            m_strFileName = a_strFileName;
        }

        public string FileName
        {
            get { return m_strFileName; }
        }
    }
}
