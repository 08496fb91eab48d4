using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace GarroRen.Services;

/// <summary>
/// Quickly reads a DWG file and lists its available data sources: Model plus every Layout
/// (paper space layout). Uses OpenForRead (no modification) for speed and safety.
/// </summary>
public static class DwgAnalyzerService
{
    public static List<string> GetSourceNames(string dwgPath)
    {
        var names = new List<string>();
        if (string.IsNullOrWhiteSpace(dwgPath) || !File.Exists(dwgPath)) return names;

        try
        {
            using var db = new Database(false, true);
            db.ReadDwgFile(dwgPath, FileShare.Read, true, "");

            using var tr = db.TransactionManager.StartTransaction();
            var layoutDict = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
            if (layoutDict == null)
            {
                tr.Commit();
                names.Add("Model");
                return names;
            }

            names.Add("Model"); // The "Model" pseudo-layout is always present (Model tab).

            foreach (DBDictionaryEntry entry in layoutDict)
            {
                if (entry.Value.IsNull || entry.Value.IsErased) continue;
                var layout = tr.GetObject(entry.Value, OpenMode.ForRead, false) as Layout;
                if (layout == null || layout.IsErased) continue;

                string layoutName = layout.LayoutName;
                if (string.IsNullOrEmpty(layoutName) || layoutName.Equals("Model", StringComparison.OrdinalIgnoreCase)) continue;

                names.Add(layoutName);
            }

            tr.Commit();
        }
        catch
        {
            names.Clear();
            names.Add("Model");
        }

        return names;
    }
}
