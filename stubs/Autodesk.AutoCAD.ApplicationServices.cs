// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.ApplicationServices: just what Multisheet Builder
// calls (see README, "The AutoCAD stand-in").
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persistSizeAndPosition)
        {
            return formToShow.ShowDialog(owner);
        }
    }

    public sealed class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
    }

    /// <summary>An open drawing: its database, its command line, and the input queued for it.</summary>
    public sealed class Document
    {
        internal readonly Queue<string> QueuedInput = new();

        internal Document(Database database)
        {
            Database = database;
        }

        public Database Database { get; }

        public Editor Editor { get; } = new Editor();

        /// <summary>Queues input for the command line; the host runs it when the current command ends.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            QueuedInput.Enqueue(command);
        }

        /// <summary>The host runs one command at a time, so the lock has nothing to hold off.</summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
