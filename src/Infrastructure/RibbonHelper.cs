using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GarroRen.Infrastructure
{
    public static class RibbonHelper
    {
        public static void AddRibbonTabIfAvailable()
        {
            try
            {
                // Some AutoCAD builds don't auto-load the Ribbon assembly, so `FindType` returns null
                // and the tab/button never appear. Force-load AcCui and AdWindows first.
                EnsureRibbonAssemblyLoaded();

                var compManagerType = FindType("Autodesk.Windows.ComponentManager");
                if (compManagerType == null) return;

                var ribbonProp = compManagerType.GetProperty("Ribbon", BindingFlags.Public | BindingFlags.Static);
                if (ribbonProp == null) return;

                var ribbon = ribbonProp.GetValue(null);
                if (ribbon == null) return;

                var tabsProp = ribbon.GetType().GetProperty("Tabs");
                if (tabsProp == null) return;
                var tabs = tabsProp.GetValue(ribbon);
                if (tabs == null) return;

                var tabType = FindType("Autodesk.Windows.RibbonTab");
                var panelType = FindType("Autodesk.Windows.RibbonPanel");
                var panelSourceType = FindType("Autodesk.Windows.RibbonPanelSource");
                var buttonType = FindType("Autodesk.Windows.RibbonButton");
                if (tabType == null || panelType == null || buttonType == null) return;

                var addInsTab = FindAddinsTab(tabs, tabType);
                bool createdNewTab = false;

                if (addInsTab == null)
                {
                    addInsTab = Activator.CreateInstance(tabType);
                    SetProp(addInsTab, "Title", "Multisheet");
                    SetProp(addInsTab, "Id", "MULTISHEETBUILDER_TAB");
                    SetProp(addInsTab, "Name", "Multisheet");
                    SetProp(addInsTab, "IsVisible", true);
                    createdNewTab = true;
                }

                RemoveExistingGarroRenPanels(addInsTab!);

                var rb = Activator.CreateInstance(buttonType)!;
                SetProp(rb, "Text", "Combine");
                SetProp(rb, "Id", "MULTISHEETBUILDER_COMBINE_BTN");
                SetProp(rb, "Name", "Multisheet Builder — Combine");
                SetProp(rb, "ShowText", true);
                SetProp(rb, "ShowImage", true);
                SetProp(rb, "CommandHandler", new MultisheetBuilderRibbonCommand());
                RibbonCombineTooltip.Apply(rb);

                try
                {
                    var itemSizeType = FindType("Autodesk.Windows.RibbonItemSize");
                    if (itemSizeType != null)
                    {
                        var largeVal = Enum.Parse(itemSizeType, "Large");
                        SetProp(rb, "Size", largeVal);
                    }
                    var orientationType = FindType("System.Windows.Controls.Orientation");
                    if (orientationType != null)
                    {
                        var verticalVal = Enum.Parse(orientationType, "Vertical");
                        SetProp(rb, "Orientation", verticalVal);
                    }
                }
                catch { }

                try
                {
                    var asmPath = Assembly.GetExecutingAssembly().Location;
                    if (!string.IsNullOrEmpty(asmPath))
                    {
                        var dir = Path.GetDirectoryName(asmPath) ?? string.Empty;
                        var pngPath = Path.Combine(dir, "multisheet_builder_64.png");
                        if (File.Exists(pngPath))
                        {
                            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.UriSource = new Uri(pngPath, UriKind.Absolute);
                            bitmapImage.DecodePixelWidth = 32;
                            bitmapImage.DecodePixelHeight = 32;
                            bitmapImage.EndInit();

                            SetProp(rb, "LargeImage", bitmapImage);
                            SetProp(rb, "Image", bitmapImage);
                        }
                    }
                }
                catch { }

                object? panelObj;
                if (panelSourceType != null)
                {
                    var panelSource = Activator.CreateInstance(panelSourceType);
                    SetProp(panelSource, "Title", "Multisheet Builder");
                    var sourceItems = GetProp(panelSource, "Items");
                    if (sourceItems != null)
                    {
                        var addMethod = sourceItems.GetType().GetMethod("Add");
                        addMethod?.Invoke(sourceItems, new object[] { rb });
                    }

                    panelObj = Activator.CreateInstance(panelType);
                    SetProp(panelObj, "Source", panelSource);
                }
                else
                {
                    panelObj = Activator.CreateInstance(panelType);
                    SetProp(panelObj, "Title", "Multisheet Builder");
                    var panelItems = GetProp(panelObj, "Items");
                    if (panelItems != null)
                    {
                        var addMethod = panelItems.GetType().GetMethod("Add");
                        addMethod?.Invoke(panelItems, new object[] { rb });
                    }
                }

                var panels = GetProp(addInsTab, "Panels");
                if (panels != null)
                {
                    var addPanelMethod = panels.GetType().GetMethod("Add");
                    addPanelMethod?.Invoke(panels, new object?[] { panelObj });
                }

                if (createdNewTab)
                {
                    var addTabMethod = tabs.GetType().GetMethod("Add");
                    addTabMethod?.Invoke(tabs, new object?[] { addInsTab });
                }
            }
            catch { }
        }

        private static void EnsureRibbonAssemblyLoaded()
        {
            try
            {
                var acadAsm = typeof(Autodesk.AutoCAD.ApplicationServices.Application).Assembly;
                if (acadAsm == null || acadAsm.Location == null) return;
                var acDir = Path.GetDirectoryName(acadAsm.Location);
                if (string.IsNullOrEmpty(acDir)) return;

                var acCui = Path.Combine(acDir, "AcCui.dll");
                if (File.Exists(acCui))
                {
                    try { Assembly.LoadFrom(acCui); } catch { }
                }
                var adWindows = Path.Combine(acDir, "AdWindows.dll");
                if (File.Exists(adWindows))
                {
                    try { Assembly.LoadFrom(adWindows); } catch { }
                }
            }
            catch { }
        }

        private static Type? FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    var t = asm.GetType(name);
                    if (t != null)
                        return t;
                }
                catch
                {
                }
            }
            return null;
        }

        private static void SetProp(object? obj, string name, object? value)
        {
            if (obj == null) return;
            obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.SetValue(obj, value);
        }

        private static object? GetProp(object? obj, string name)
        {
            if (obj == null) return null;
            return obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);
        }

        private static object? FindAddinsTab(object tabs, Type tabType)
        {
            try
            {
                var tabsType = tabs.GetType();
                var countProp = tabsType.GetProperty("Count");
                var itemProp = tabsType.GetProperty("Item", new[] { typeof(int) });
                if (countProp == null || itemProp == null) return null;

                var count = (int)(countProp.GetValue(tabs) ?? 0);
                for (int i = 0; i < count; i++)
                {
                    var tab = itemProp.GetValue(tabs, new object[] { i });
                    if (tab == null || !tabType.IsInstanceOfType(tab)) continue;
                    var title = (GetProp(tab, "Title") ?? GetProp(tab, "Name")) as string;
                    if (string.IsNullOrWhiteSpace(title)) continue;
                    if (title.IndexOf("Add-ins", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        title.IndexOf("Addin", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return tab;
                    }
                }
            }
            catch { }
            return null;
        }

        private static void RemoveExistingGarroRenPanels(object tab)
        {
            try
            {
                var panels = GetProp(tab, "Panels");
                if (panels == null) return;
                var panelsType = panels.GetType();
                var countProp = panelsType.GetProperty("Count");
                var itemProp = panelsType.GetProperty("Item", new[] { typeof(int) });
                var removeMethod = panelsType.GetMethod("Remove");
                if (countProp == null || itemProp == null || removeMethod == null) return;

                var count = (int)(countProp.GetValue(panels) ?? 0);
                var indices = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    var panel = itemProp.GetValue(panels, new object[] { i });
                    if (panel == null) continue;
                    var title = (GetProp(panel, "Title") ?? GetProp(panel, "Name")) as string;
                    if (string.IsNullOrWhiteSpace(title)) continue;
                    if (title.IndexOf("GarroRen", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        title.IndexOf("Multisheet", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        indices.Add(i);
                    }
                }

                for (int i = indices.Count - 1; i >= 0; i--)
                {
                    var idx = indices[i];
                    var panel = itemProp.GetValue(panels, new object[] { idx });
                    removeMethod.Invoke(panels, new object?[] { panel });
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Detailed ScreenTip text for Multisheet Builder — Combine (RibbonButton).
    /// For end users: what it does, when to use it, main steps (short, professional, easy to scan).
    /// Also mirrors the same copy into properties the ribbon UI may read, via reflection (API version-safe).
    /// </summary>
    internal static partial class RibbonCombineTooltip
    {
        private const string HelpUrl = "https://vendor.example/";

        public static void Apply(object? button)
        {
            if (button == null) return;
            try
            {
                if (button is Autodesk.Windows.RibbonButton rb)
                {
                    rb.ToolTip = BuildToolTip();
                    TrySetScreenTipStrings(rb);
                    TrySetRibbonAuxiliaryLabels(rb);
                    // Optional: if the ribbon control supports help on the button, use the same site as the Help button
                    // (many versions only show F1, not link rows; safe no-op when those properties do not exist).
                    TrySetHelpProperties(rb);
                }
            }
            catch { }
        }

        /// <summary>
        /// Some AutoCAD ribbon behaviors prefer ToolTipTitle / ToolTipDescription (RibbonItem).
        /// This does not remove AutoCAD's help prompt / link row when ScreenTip / ToolTip also is set.
        /// </summary>
        private static void TrySetScreenTipStrings(Autodesk.Windows.RibbonButton rb)
        {
            const string title = "Multisheet Builder — Combine";
            const string desc = "Combine multiple DWG files into one clean master drawing. Add files, Analyze, then Build.";
            TrySetStringProp(rb, "ToolTipTitle", title);
            TrySetStringProp(rb, "ToolTipDescription", desc);
            TrySetStringProp(rb, "ScreenTip", title);
        }

        private static void TrySetStringProp(object target, string propName, string value)
        {
            var p = target.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
            if (p == null || !p.CanWrite || p.PropertyType != typeof(string)) return;
            p.SetValue(target, value);
        }

        /// <summary>
        /// Some AutoCAD versions show help copy also from other string properties.
        /// </summary>
        private static void TrySetRibbonAuxiliaryLabels(Autodesk.Windows.RibbonButton rb)
        {
            const string title = "Multisheet Builder — Combine";
            var names = new[] { "Description", "LongDescription", "ExtendedDescription", "AutomationName" };
            foreach (var name in names)
                TrySetStringProp(rb, name, title);
        }

        private static void TrySetBoolProp(object target, string propName, bool value)
        {
            var p = target.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
            if (p == null || !p.CanWrite || p.PropertyType != typeof(bool)) return;
            p.SetValue(target, value);
        }

        /// <summary>
        /// Best-effort: only on runtimes that expose HelpSource / HelpUri, etc. Does not remove the default F1 prompt
        /// in AutoCAD if the host always appends it. Not sufficient alone for a full context-menu, but harmless for builds that support it.
        /// </summary>
        private static void TrySetHelpProperties(Autodesk.Windows.RibbonButton rb)
        {
            var t = rb.GetType();
            var candidateNames = new[] { "HelpSource", "HelpUri", "HelpFile", "HelpKeyword" };
            foreach (var candidateName in candidateNames)
            {
                var p = t.GetProperty(candidateName, BindingFlags.Public | BindingFlags.Instance);
                if (p == null || !p.CanWrite) continue;
                var ptype = p.PropertyType;
                try
                {
                    if (ptype == typeof(Uri))
                    {
                        p.SetValue(rb, new Uri(HelpUrl, UriKind.Absolute));
                        break;
                    }
                    if (ptype == typeof(string))
                    {
                        p.SetValue(rb, HelpUrl);
                        break;
                    }
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Loads the optional MultisheetBuilderTooltips.dll from the add-in folder.
    /// Safe to omit; no effect if the file is missing.
    /// </summary>
    public static class TooltipResourceAssemblyLoader
    {
        public static void EnsureLoaded()
        {
            try
            {
                string? dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(dir)) return;
                string path = Path.Combine(dir, "MultisheetBuilderTooltips.dll");
                if (!File.Exists(path)) return;
                _ = Assembly.LoadFrom(path);
            }
            catch { }
        }
    }
}
