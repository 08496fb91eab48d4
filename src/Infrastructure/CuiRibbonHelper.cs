/*
 * Opens the main customization file named by the MENUNAME system variable and looks for the
 * Add-ins ribbon tab, first by known element IDs and then by its text or name. From that tab it
 * removes every panel reference whose PanelId equals the panel constant, then drops the matching
 * panel source, and saves the file only when a tab was found. Any exception is swallowed at both
 * levels, so callers never see a failure and the file may simply stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;

namespace GarroRen.Infrastructure
{
    public static class CuiRibbonHelper
    {
        private const string PanelElementId = "GARROREN_PANEL";

        //Removes the GarroRen panel that used to be added to the Add-ins tab of the main customization file.

        public static void EnsureGarroRenTab()
        {
            try
            {
                // The code appends ".cuix" to this value, so it is used as a path without
                // extension; a blank value means there is nothing to open.
                var mainFile = Application.GetSystemVariable("MENUNAME") as string;
                if (string.IsNullOrWhiteSpace(mainFile))
                    return;

                var section = new CustomizationSection(mainFile + ".cuix");
                var menuGroup = section.MenuGroup;
                if (menuGroup == null || menuGroup.RibbonRoot == null)
                    return;

                var ribbonRoot = menuGroup.RibbonRoot;
                // The first match wins. A tab with no known ID but the text "Add-ins" is still
                // found by the text test, and a tab named "AddinsTab" is found by the name test.
                var addinsTab = ribbonRoot.FindTab("ID_ADDINSTAB")
                                ?? ribbonRoot.FindTab("ID_TabAddins")
                                ?? ribbonRoot.FindTab("ID_TabAdd-ins")
                                ?? ribbonRoot.RibbonTabSources.OfType<RibbonTabSource>().FirstOrDefault(
                                    t => (t.Text != null && (t.Text.IndexOf("Add-in", StringComparison.OrdinalIgnoreCase) >= 0
                                                             || t.Text.IndexOf("Add-ins", StringComparison.OrdinalIgnoreCase) >= 0))
                                         || (t.Name != null && t.Name.IndexOf("Addin", StringComparison.OrdinalIgnoreCase) >= 0));

                if (addinsTab != null)
                {
                    RemoveGarroRenPanelFromTab(ribbonRoot, addinsTab);
                    // Save is reached only when a tab matched; otherwise the file is never
                    // rewritten.
                    section.Save();
                }
            }
            catch
            {
            }
        }

        private static void RemoveGarroRenPanelFromTab(RibbonRoot ribbonRoot, RibbonTabSource addinsTab)
        {
            try
            {
                var toRemove = new List<int>();
                var index = 0;
                foreach (var raw in addinsTab.Items)
                {
                    if (raw != null)
                    {
                        // Tab items are read as untyped objects, so PanelId is fetched by
                        // reflection; items without that property are skipped but still counted in
                        // the index.
                        var pi = raw.GetType().GetProperty("PanelId");
                        if (pi != null && string.Equals(pi.GetValue(raw) as string, PanelElementId, StringComparison.OrdinalIgnoreCase))
                            toRemove.Add(index);
                    }
                    index++;
                }

                // Removing from the highest index down keeps earlier indices valid, e.g. with
                // matches at 1 and 3, removing 3 first leaves item 1 where it was.
                for (var i = toRemove.Count - 1; i >= 0; i--)
                    addinsTab.Items.RemoveAt(toRemove[i]);

                RibbonPanelSource garroRenPanel = null;
                foreach (var p in ribbonRoot.RibbonPanelSources.OfType<RibbonPanelSource>())
                {
                    // A panel is matched by element ID or by name, and only the first match is
                    // removed.
                    if (string.Equals(p.ElementID, PanelElementId, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(p.Name, "GarroRenPanel", StringComparison.OrdinalIgnoreCase))
                    {
                        garroRenPanel = p;
                        break;
                    }
                }

                if (garroRenPanel != null)
                    ribbonRoot.RibbonPanelSources.Remove(garroRenPanel);
            }
            catch
            {
            }
        }
    }
}
