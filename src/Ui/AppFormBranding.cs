using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GarroRen;

/// <summary>
/// Gives the plug-in's windows the ribbon button's image (multisheet_builder_64.png beside the DLL) as their icon,
/// when that file is there.
/// </summary>
internal static class AppFormBranding
{
    public static void Apply(Form form)
    {
        try
        {
            var dir = Path.GetDirectoryName(typeof(AppFormBranding).Assembly.Location) ?? string.Empty;
            var pngPath = Path.Combine(dir, "multisheet_builder_64.png");
            if (!File.Exists(pngPath)) return;

            using var bitmap = new Bitmap(pngPath);
            form.Icon = Icon.FromHandle(bitmap.GetHicon());
        }
        catch { }
    }
}
