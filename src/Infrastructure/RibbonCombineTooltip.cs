/*
 * Builds the ribbon tooltip for combining DWG files into one master drawing: a title, a one-line
 * summary, and expanded text that walks through the three steps.
 */
namespace GarroRen.Infrastructure
{
    internal static partial class RibbonCombineTooltip
    {
        private static Autodesk.Windows.RibbonToolTip BuildToolTip()
        {
            // The \n breaks put each numbered step on its own line in the expanded part of the
            // tooltip.
            return new Autodesk.Windows.RibbonToolTip
            {
                Title = "Multisheet Builder — Combine",
                Content = "Combine multiple DWG files into one clean master drawing.",
                ExpandedContent =
                    "1) Add the DWG files and put them in order.\n" +
                    "2) Analyze: choose the Model or the layouts of each file.\n" +
                    "3) Build: create the master drawing, as xrefs or merged copies, with one layout per sheet."
            };
        }
    }
}
