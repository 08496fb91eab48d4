/*
 * AutoCAD load hook. Initialize loads the tooltip resource assembly, patches the customization
 * header to reference it, and ensures the CUI ribbon tab, in that order. Adding the runtime ribbon
 * tab is deferred to the first Idle event. OnAppIdle unsubscribes itself first, so it runs only
 * once.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace GarroRen.Infrastructure
{
    public class PluginEntry : IExtensionApplication
    {
        public void Initialize()
        {
            try
            {
                TooltipResourceAssemblyLoader.EnsureLoaded();
                CuixHeaderContentSourcePatcher.TryEnsureContentSource();

                CuiRibbonHelper.EnsureGarroRenTab();
                Application.Idle += OnAppIdle;
            }
            catch
            {
            }
        }

        public void Terminate()
        {
        }

        private static void OnAppIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnAppIdle;
            try { RibbonHelper.AddRibbonTabIfAvailable(); } catch { }
        }
    }
}
