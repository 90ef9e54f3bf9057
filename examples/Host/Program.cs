/*
 * Console entry point that wires one Database plug-in to the example Host, loads the folder named
 * on the command line and prints the node tree indented by depth, followed by each view's
 * statement and matching sites. The plug-in is registered, initialised and populated in that order
 * before anything is read from it. An optional flag opens the plug-in's first property page in a
 * modal window and applies it when OK is chosen.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.DataBaseLibrary.DynamicGroups;
using DalleRex.PlugIn;

namespace DalleRex.Example
{
    /// <summary>
    /// Opens a database folder through the Database plug-in as the host program does, prints its
    /// tree and views, and with --properties shows the plug-in's property page.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] a_astrArgs)
        {
            if (a_astrArgs.Length < 1)
            {
                Console.Error.WriteLine("usage: DalleRex.exe <database folder> [--properties]");
                return 1;
            }
            Host objHost = new Host();
            DataBase objDataBase = new DataBase(Path.GetFullPath(a_astrArgs[0]));
            // Register makes objHost the plug-in's host before Init runs.
            objHost.Register(objDataBase);
            ((IPlugBI)objDataBase).Init();
            objDataBase.PopulateData(true);

            PrintTree(objDataBase.RootPWObject, 0);
            foreach (DynamicGroup objView in objDataBase.Views)
            {
                Console.WriteLine("View {0}: {1}", objView.Name, objView.Statement);
                foreach (PWObject objSite in objView.MatchingSites)
                {
                    Console.WriteLine("  {0}", objSite.Name);
                }
            }
            // Index 0 is the folder, so the flag counts only from the second argument on; a lone
            // "--properties" would be taken as the folder.
            if (Array.IndexOf(a_astrArgs, "--properties") > 0)
            {
                ShowProperties(objDataBase);
            }
            return 0;
        }

        private static void PrintTree(PWObject a_objPWObject, int a_iDepth)
        {
            // Two spaces per level, so a logging function at depth 3 gets six spaces.
            Console.WriteLine("{0}{1} {2}", new string(' ', a_iDepth * 2), a_objPWObject.DataObjectType, a_objPWObject.Name);
            foreach (PWObject objChild in a_objPWObject.Children)
            {
                PrintTree(objChild, a_iDepth + 1);
            }
        }

        /// <summary>
        /// Shows the plug-in's first property page in a window; OK applies it.
        /// </summary>
        private static void ShowProperties(IPlugBI a_objPlugIn)
        {
            PWTabPage objPage = a_objPlugIn.PropertyPages[0];
            Form objForm = new Form();
            objForm.Text = objPage.Text;
            objForm.AutoSize = true;
            objForm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            // The OK button sits 8 pixels below the page and 8 pixels in from its right edge: for
            // a 300-wide page and the default 75-wide button, Left is 217.
            btnOK.Top = objPage.PropertyPageControl.Height + 8;
            btnOK.Left = objPage.PropertyPageControl.Width - btnOK.Width - 8;
            objForm.Controls.Add(objPage.PropertyPageControl);
            objForm.Controls.Add(btnOK);
            objForm.AcceptButton = btnOK;
            // Closing the window any other way applies nothing.
            if (objForm.ShowDialog() == DialogResult.OK)
            {
                a_objPlugIn.ApplyProperties(objForm, new PlugInPropertiesEventArgs(objPage));
            }
        }
    }
}
