/*
 * A layout to create from a source file; its paper defaults to "A1" at 594 wide by 841 high,
 * portrait unlike BuildSettings.
 */
namespace GarroRen.Models
{
    public class LayoutDefinition
    {
        public string Name { get; set; }

        public DwgSourceFile SourceFile { get; set; }

        public string PaperSizeName { get; set; } = "A1";

        public double PaperWidthMm { get; set; } = 594;

        public double PaperHeightMm { get; set; } = 841;

        public double ViewportScale { get; set; } = 100.0;
    }
}
