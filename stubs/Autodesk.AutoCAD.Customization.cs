// Stand-in for AutoCAD's customization API (AcCui), namespace Autodesk.AutoCAD.Customization: just what
// Multisheet Builder calls. A .cuix file is a zip; this stand-in keeps its ribbon in the entry RibbonRoot.cui as
// <RibbonRoot><RibbonPanelSource ElementID Name/><RibbonTabSource ElementID Name Text>
// <RibbonPanelSourceReference PanelId/></RibbonTabSource></RibbonRoot> (see README, "The AutoCAD stand-in").
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public sealed class CustomizationSection
    {
        private const string RibbonEntryName = "RibbonRoot.cui";
        private readonly string _fileName;

        public CustomizationSection(string fileName)
        {
            _fileName = fileName;
            // This stub reads only the RibbonRoot.cui entry of the zip, whereas AutoCAD's
            // CustomizationSection loads the whole customization file, including its menus,
            // toolbars and workspaces; Save likewise rewrites only that one entry.
            using var zip = ZipFile.OpenRead(fileName);
            var entry = zip.GetEntry(RibbonEntryName);
            if (entry == null)
                return;
            using var stream = entry.Open();
            MenuGroup.RibbonRoot = RibbonRoot.FromXml(XDocument.Load(stream).Root);
        }

        public MenuGroup MenuGroup { get; } = new MenuGroup();

        public void Save()
        {
            if (MenuGroup.RibbonRoot == null)
                return;
            using var zip = ZipFile.Open(_fileName, ZipArchiveMode.Update);
            zip.GetEntry(RibbonEntryName)?.Delete();
            using var stream = zip.CreateEntry(RibbonEntryName).Open();
            MenuGroup.RibbonRoot.ToXml().Save(stream);
        }
    }

    public sealed class MenuGroup
    {
        public RibbonRoot RibbonRoot { get; internal set; }
    }

    public sealed class RibbonRoot
    {
        public List<RibbonPanelSource> RibbonPanelSources { get; } = new();

        public List<RibbonTabSource> RibbonTabSources { get; } = new();

        public RibbonTabSource FindTab(string elementId)
        {
            return RibbonTabSources.FirstOrDefault(t => t.ElementID == elementId);
        }

        internal static RibbonRoot FromXml(XElement root)
        {
            var ribbon = new RibbonRoot();
            foreach (var panel in root.Elements("RibbonPanelSource"))
                ribbon.RibbonPanelSources.Add(new RibbonPanelSource { ElementID = (string)panel.Attribute("ElementID"), Name = (string)panel.Attribute("Name") });
            foreach (var tab in root.Elements("RibbonTabSource"))
            {
                var source = new RibbonTabSource { ElementID = (string)tab.Attribute("ElementID"), Name = (string)tab.Attribute("Name"), Text = (string)tab.Attribute("Text") };
                foreach (var reference in tab.Elements("RibbonPanelSourceReference"))
                    source.Items.Add(new RibbonPanelSourceReference { PanelId = (string)reference.Attribute("PanelId") });
                ribbon.RibbonTabSources.Add(source);
            }
            return ribbon;
        }

        internal XElement ToXml()
        {
            return new XElement("RibbonRoot",
                RibbonPanelSources.Select(p => new XElement("RibbonPanelSource", new XAttribute("ElementID", p.ElementID ?? ""), new XAttribute("Name", p.Name ?? ""))),
                RibbonTabSources.Select(t => new XElement("RibbonTabSource",
                    new XAttribute("ElementID", t.ElementID ?? ""), new XAttribute("Name", t.Name ?? ""), new XAttribute("Text", t.Text ?? ""),
                    t.Items.Select(r => new XElement("RibbonPanelSourceReference", new XAttribute("PanelId", r.PanelId ?? ""))))));
        }
    }

    public sealed class RibbonPanelSource
    {
        public string ElementID { get; set; }

        public string Name { get; set; }
    }

    public sealed class RibbonTabSource
    {
        public string ElementID { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public List<RibbonPanelSourceReference> Items { get; } = new();
    }

    public sealed class RibbonPanelSourceReference
    {
        public string PanelId { get; set; }
    }
}
