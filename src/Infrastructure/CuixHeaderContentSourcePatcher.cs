/*
 * Adds a ContentSource entry to the Header.cui part inside the main customization package, which
 * is handled as a zip archive. TryEnsureContentSource finds the package from the MENUNAME system
 * variable. TryPatchCuix then copies the package to a temp file and extracts Header.cui to a
 * second temp file. It edits that XML through TryAddContentSource, swaps the entry, and copies the
 * work copy back over the original only when the header actually changed. Temp files are deleted
 * in finally blocks, and every exception is swallowed, so callers get no success or failure
 * signal.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace GarroRen.Infrastructure
{
    public static class CuixHeaderContentSourcePatcher
    {
        /// <summary>
        /// Existing entries are detected by the substring MultisheetBuilderTooltips rather than by
        /// this full value, so an entry with a different path but the same name also counts as
        /// present.
        /// </summary>
        public const string ContentSourceValue = "MultisheetBuilderTooltips;component/CommandToolTips.xaml";

        private const string HeaderEntryName = "Header.cui";

        /// <summary>
        /// Returns quietly when no package path resolves or the file is gone; any failure while
        /// patching leaves the original package as it was.
        /// </summary>
        public static void TryEnsureContentSource()
        {
            try
            {
                var cuix = ResolveMainCuixPath();
                if (string.IsNullOrEmpty(cuix) || !File.Exists(cuix))
                    return;

                TryPatchCuix(cuix);
            }
            catch
            {
            }
        }

        private static string ResolveMainCuixPath()
        {
            var menuName = Application.GetSystemVariable("MENUNAME") as string;
            if (string.IsNullOrWhiteSpace(menuName))
                return null;

            // MENUNAME is treated as a base name, so a value of " Main " becomes "Main.cuix"
            // before the host's search paths are searched.
            var fileName = menuName.Trim() + ".cuix";
            try
            {
                var found = HostApplicationServices.Current.FindFile(fileName, null, FindFileHint.Default);
                if (!string.IsNullOrWhiteSpace(found) && File.Exists(found))
                    return found;
            }
            catch
            {
            }

            return null;
        }

        private static void TryPatchCuix(string cuixPath)
        {
            // All edits go to a uniquely named copy, so the original package is only overwritten
            // by a complete, already closed archive.
            var workCopy = Path.Combine(Path.GetTempPath(), "msb_cuix_" + Guid.NewGuid().ToString("N") + ".cuix");
            var headerWritten = false;
            try
            {
                File.Copy(cuixPath, workCopy, overwrite: true);
                using (var zip = ZipFile.Open(workCopy, ZipArchiveMode.Update))
                {
                    var headerEntry = zip.GetEntry(HeaderEntryName);
                    if (headerEntry == null)
                        return;

                    var tempHeader = Path.Combine(Path.GetTempPath(), "msb_header_" + Guid.NewGuid().ToString("N") + ".cui");
                    try
                    {
                        using (var src = headerEntry.Open())
                        using (var dst = new FileStream(tempHeader, FileMode.Create, FileAccess.Write))
                            src.CopyTo(dst);

                        var doc = XDocument.Load(tempHeader);
                        if (!TryAddContentSource(doc))
                            return;

                        // The flag is set before saving; if the save or entry swap throws, the
                        // exception leaves the method before the copy-back, so the original stays
                        // untouched.
                        headerWritten = true;
                        doc.Save(tempHeader, SaveOptions.DisableFormatting);
                        // The old entry is deleted and a new one created under the same name,
                        // which replaces the part's content within the archive.
                        headerEntry.Delete();
                        zip.CreateEntryFromFile(tempHeader, HeaderEntryName, CompressionLevel.Optimal);
                    }
                    finally
                    {
                        if (File.Exists(tempHeader))
                            try { File.Delete(tempHeader); } catch { }
                    }
                }

                // Runs after the using block has disposed the archive, so the copied file holds
                // the finished zip; the early returns inside skip it entirely.
                if (headerWritten)
                    File.Copy(workCopy, cuixPath, overwrite: true);
            }
            finally
            {
                if (File.Exists(workCopy))
                    try { File.Delete(workCopy); } catch { }
            }
        }

        private static bool TryAddContentSource(XDocument doc)
        {
            if (doc?.Root == null)
                return false;

            // Takes the first element named ContentSources at any depth, comparing the local name
            // case-insensitively and ignoring its namespace.
            var contentSources = doc.Descendants().FirstOrDefault(e => string.Equals(e.Name.LocalName, "ContentSources", StringComparison.OrdinalIgnoreCase));
            if (contentSources == null)
                return false;

            foreach (var existing in contentSources.Elements())
            {
                if (!string.Equals(existing.Name.LocalName, "ContentSource", StringComparison.OrdinalIgnoreCase))
                    continue;
                if ((existing.Value ?? string.Empty).Trim().IndexOf("MultisheetBuilderTooltips", StringComparison.OrdinalIgnoreCase) >= 0)
                    return false;
            }

            var ns = contentSources.Name.Namespace;
            // The new element takes the parent's namespace, so it does not serialize with an empty
            // xmlns and fall outside the parent's namespace.
            var added = ns != XNamespace.None && !string.IsNullOrEmpty(ns.NamespaceName)
                ? new XElement(ns + "ContentSource", ContentSourceValue)
                : new XElement(XName.Get("ContentSource"), ContentSourceValue);

            contentSources.Add(added);
            return true;
        }
    }
}
