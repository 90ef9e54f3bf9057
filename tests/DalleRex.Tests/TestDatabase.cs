using System;
using System.Collections;
using System.IO;
using DalleRex.DataBaseLibrary;
using DalleRex.Example;
using DalleRex.PlugIn;
using Xunit;

// The database moves the process's current folder and the tests share the user's registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRex.Tests
{
    /// <summary>
    /// A database folder of a test's own under the temp path, opened through the example Host as
    /// the host program opens it.
    /// </summary>
    internal sealed class TestDatabase : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "DalleRexTests", Guid.NewGuid().ToString("N"));
        public readonly Host Host = new Host();
        public DataBase DataBase;

        public TestDatabase()
        {
            Directory.CreateDirectory(Folder);
        }

        public string PathOf(string a_strRelative)
        {
            return Path.Combine(Folder, a_strRelative);
        }

        public void Write(string a_strRelative, string a_strText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(a_strRelative)));
            File.WriteAllText(PathOf(a_strRelative), a_strText);
        }

        public DataBase Open()
        {
            DataBase = new DataBase(Folder);
            Host.Register(DataBase);
            ((IPlugBI)DataBase).Init();
            DataBase.PopulateData(true);
            return DataBase;
        }

        /// <summary>
        /// Sends a command to the Database through the host; the plug-in's reply, or null.
        /// </summary>
        public PlugCmd Exec(string a_strCmd, object a_objArgIn)
        {
            ArrayList alReplies;
            Host.ExecuteReturn(new PlugCmd(null, "DataBase", a_strCmd, a_objArgIn), out alReplies);
            return (alReplies.Count > 0) ? (PlugCmd)alReplies[0] : null;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
