// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.ApplicationServices.Core: just what Multisheet
// Builder calls (see README, "The AutoCAD stand-in").
using System;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Raised once by the host after the plug-in is initialized.</summary>
        public static event EventHandler Idle;

        internal static void RaiseIdle()
        {
            Idle?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>MENUNAME: the main customization file, "acad" in the current folder (full path, no extension).</summary>
        public static object GetSystemVariable(string name)
        {
            if (string.Equals(name, "MENUNAME", StringComparison.OrdinalIgnoreCase))
                return Path.Combine(Environment.CurrentDirectory, "acad");
            throw new ArgumentException("Unknown system variable " + name + ".", nameof(name));
        }

        public static void ShowAlertDialog(string message)
        {
            MessageBox.Show(message, "AutoCAD");
        }
    }
}
