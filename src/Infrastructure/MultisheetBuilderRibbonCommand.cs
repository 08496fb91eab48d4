/*
 * Ribbon button command that types the MULTISHEETBUILDER command into the active drawing's command
 * line. CanExecute reports whether a document is open, and Execute sends the command string to it.
 * Both swallow exceptions, with CanExecute reporting false on failure.
 */
using System.Windows;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace GarroRen.Infrastructure
{
    /// <summary>
    /// Ribbon button command: sends the MULTISHEETBUILDER command to the active document.
    /// </summary>
    public sealed class MultisheetBuilderRibbonCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// The trailing space acts as Enter, so the command runs instead of waiting at the prompt.
        /// </summary>
        public const string CommandString = "MULTISHEETBUILDER ";
        private const string RibbonDisplayName = "Multisheet Builder — Combine";

        public event System.EventHandler CanExecuteChanged;

        public override string ToString()
        {
            return RibbonDisplayName;
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager?.MdiActiveDocument != null;
            }
            catch
            {
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager?.MdiActiveDocument;
                if (doc != null)
                    doc.SendStringToExecute(CommandString, activate: true, wrapUpInactiveDoc: false, echoCommand: false);
            }
            catch
            {
            }
        }
    }
}
