// Stand-in for AutoCAD's ribbon API (AdWindows), namespace Autodesk.Windows: just the members Multisheet Builder
// calls without reflection. The ribbon itself is AutoCAD's WPF ribbon and is not rebuilt here (see README).
namespace Autodesk.Windows
{
    public class RibbonButton
    {
        public object ToolTip { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }

        public object Content { get; set; }

        public object ExpandedContent { get; set; }
    }
}
