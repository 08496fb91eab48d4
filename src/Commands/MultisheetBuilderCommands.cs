using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using GarroRen.Infrastructure;
using GarroRen.Models;
using GarroRen.Services;
using GarroRen.Ui;

namespace GarroRen.Commands
{
    public static class BuildMasterCommand
    {
        [CommandMethod(MultisheetBuilderCommandNames.Main, CommandFlags.Modal)]
        public static void BuildMaster()
        {
            if (AcadContext.Document == null) return;
            if (!EnsureLicensed()) return;

            using var form = new MainForm();
            Application.ShowModalDialog(null, form, false);
        }

        [CommandMethod(MultisheetBuilderCommandNames.License, CommandFlags.Modal)]
        public static void License()
        {
            var status = GarroRen.Services.LorlavexLicenseService.CheckStored();
            string? message = null;
            if (status.IsAllowed)
            {
                message = string.IsNullOrEmpty(status.ExpiresAt)
                    ? "This computer is activated."
                    : "This computer is activated until " + status.ExpiresAt + ".";
            }
            else if (status.Code != "missing")
            {
                message = status.Message;
            }

            while (true)
            {
                using var form = new LicenseForm(message);
                var dr = Application.ShowModalDialog(null, form, false);
                if (dr != System.Windows.Forms.DialogResult.Retry)
                    break;
            }
        }

        private static bool EnsureLicensed()
        {
            var status = GarroRen.Services.LorlavexLicenseService.CheckStored();
            if (status.IsAllowed)
            {
                if (AcadContext.Editor != null)
                {
                    if (status.Code == "offline")
                    {
                        AcadContext.Editor.WriteMessage("\nMultisheet Builder: " + status.Message + "\n");
                    }
                    else if (status.DaysLeft > 0 && status.DaysLeft <= 5)
                    {
                        AcadContext.Editor.WriteMessage(
                            "\nMultisheet Builder: your key ends in " +
                            status.DaysLeft + " day(s). Renew at https://vendor.example/p/garroren/\n");
                    }
                }

                return true;
            }

            string? message = status.Code == "missing" ? null : status.Message;

            while (true)
            {
                using var form = new LicenseForm(message);
                var result = Application.ShowModalDialog(null, form, false);
                if (result == System.Windows.Forms.DialogResult.OK)
                    return true;
                if (result == System.Windows.Forms.DialogResult.Retry)
                {
                    continue;
                }

                return false;
            }
        }

        [CommandMethod(MultisheetBuilderCommandNames.Info, CommandFlags.Modal)]
        public static void GarroRenInfo()
        {
            if (AcadContext.Editor != null)
                AcadContext.Editor.WriteMessage(
                    "\nMultisheet Builder is loaded. Type MULTISHEETBUILDER to open the dialog, or MULTISHEETBUILDERLICENSE to manage the key.\n");
        }

        [CommandMethod(MultisheetBuilderCommandNames.Help, CommandFlags.Modal)]
        public static void GarroRenHelp()
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://vendor.example/p/garroren/",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(
                    "Multisheet Builder\n\nCould not open the help link. Visit https://vendor.example/p/garroren/");
            }
        }
    }
}
