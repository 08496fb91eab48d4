using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroRen.Models;

namespace GarroRen.Services;

/// <summary>
/// Turns the DWG paths picked in the main dialog into list entries (file name, and the sheet name it would get).
/// </summary>
public sealed class DwgScanService
{
    public List<DwgSourceFile> FromFileList(IEnumerable<string> paths)
    {
        // Order is left at its default for the caller to set. LayoutName drops only the last
        // extension, so "A-101.dwg" gives "A-101".
        return paths.Select(path => new DwgSourceFile
        {
            FullPath = path,
            DisplayName = Path.GetFileName(path),
            LayoutName = Path.GetFileNameWithoutExtension(path)
        }).ToList();
    }
}
