/*
 * One source drawing: its path, display name, sort order, target layout name, viewport scale
 * defaulting to 100, and whether it is included.
 */
namespace GarroRen.Models
{
    public class DwgSourceFile
    {
        public string FullPath { get; set; }

        public string DisplayName { get; set; }

        public int Order { get; set; }

        public string LayoutName { get; set; }

        public double ViewportScale { get; set; } = 100.0;

        public bool IncludeInMaster { get; set; } = true;
    }
}
