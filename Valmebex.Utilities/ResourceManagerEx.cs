using System;
using System.Reflection;
using System.Resources;

namespace Valmebex.Utilities
{
    /// <summary>
    /// A resource manager over the named resources of an assembly.
    /// </summary>
    public class ResourceManagerEx : ResourceManager
    {
        public ResourceManagerEx(string a_strBaseName, Assembly a_objAssembly) : base(a_strBaseName, a_objAssembly)
        {
        }
    }
}
