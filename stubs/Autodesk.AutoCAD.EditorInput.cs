// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.EditorInput: just what Multisheet Builder calls
// (see README, "The AutoCAD stand-in").
using System;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>The command line: the host's standard output.</summary>
    public sealed class Editor
    {
        public void WriteMessage(string message)
        {
            Console.Write(message);
        }
    }
}
