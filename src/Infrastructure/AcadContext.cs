using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace GarroRen.Infrastructure
{
    /// <summary>
    /// Provides quick access to AutoCAD's active Document, Editor, and Database objects 
    /// needed for executing plugin commands and interacting with the drawing.
    /// </summary>
    public static class AcadContext
    {
        public static Autodesk.AutoCAD.ApplicationServices.Document Document => Application.DocumentManager.MdiActiveDocument;

        public static Editor Editor => Document?.Editor;

        public static Database Database => Document?.Database;
    }
}
