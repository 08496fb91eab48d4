/*
 * Options for combining sheets: spacing, xref insertion, one layout per sheet, and a fixed paper
 * named "A1 Landscape" whose defaults are 841 wide and 594 high.
 */
namespace GarroRen.Models
{
    public class BuildSettings
    {
        public double Spacing { get; set; } = 150;

        public bool InsertAsXref { get; set; } = true;

        public bool CreateLayoutPerSheet { get; set; } = true;

        public LayoutSizeMode LayoutSizeMode { get; set; }

        public string FixedPaperName { get; set; } = "A1 Landscape";

        public double FixedPaperWidth { get; set; } = 841;

        public double FixedPaperHeight { get; set; } = 594;
    }
}
