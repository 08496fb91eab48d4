/*
 * Drives the plug-in through its host the way AutoCAD would: it loads the plug-in, presses its
 * ribbon button and types its commands. Each test then checks the menu file the plug-in patched,
 * the tooltip, the command-line output or which dialogs opened. Every test calls Host.Start with
 * the plug-in assembly first. Modal dialogs are answered through WithWindows, and command-line
 * text is captured with CommandLine.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AcadStandIn;
using Autodesk.Windows;
using GarroRen.Infrastructure;
using GarroRen.Services;
using GarroRen.Ui;
using Xunit;
using static MultisheetBuilder.Tests.TestSupport;

namespace MultisheetBuilder.Tests;

public class HostAndCommandTests
{
    [Fact]
    public void Load_AddsTheTooltipSourceOnce_AndRemovesTheOldPanel()
    {
        // The customization file is built as a zip holding one foreign content source and two
        // ribbon panels, so the test can tell what loading adds apart from what it must keep.
        var folder = NewFolder();
        var cuix = Path.Combine(folder, "acad.cuix");
        using (var zip = ZipFile.Open(cuix, ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("Header.cui").Open()))
                w.Write("<Header><ContentSources><ContentSource>Other;component/a.xaml</ContentSource></ContentSources></Header>");
            using (var w = new StreamWriter(zip.CreateEntry("RibbonRoot.cui").Open()))
                w.Write("<RibbonRoot><RibbonPanelSource ElementID=\"GARROREN_PANEL\" Name=\"GarroRenPanel\"/><RibbonPanelSource ElementID=\"KEEP\" Name=\"Keep\"/>" +
                        "<RibbonTabSource ElementID=\"ID_TabAddins\" Name=\"Add-ins\" Text=\"Add-ins\"><RibbonPanelSourceReference PanelId=\"GARROREN_PANEL\"/>" +
                        "<RibbonPanelSourceReference PanelId=\"KEEP\"/></RibbonTabSource></RibbonRoot>");
        }

        // Host.Start runs from the folder holding acad.cuix. The previous directory is restored in
        // finally, so a failing load doesn't leave later tests running from the temporary folder.
        var previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            // Loading twice checks that the patch can be repeated: the content source must still
            // appear only once.
            Host.Start(Plugin, null);
            Host.Start(Plugin, null);
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }

        using var result = ZipFile.OpenRead(cuix);
        var header = XDocument.Load(result.GetEntry("Header.cui")!.Open());
        // The foreign source stays first and the plug-in's own value is appended after it. The
        // GARROREN_PANEL panel and its tab reference are both removed, while KEEP survives in both
        // places.
        Assert.Equal(new[] { "Other;component/a.xaml", CuixHeaderContentSourcePatcher.ContentSourceValue },
            header.Descendants("ContentSource").Select(e => e.Value));
        var ribbon = XDocument.Load(result.GetEntry("RibbonRoot.cui")!.Open());
        Assert.Equal(new[] { "KEEP" }, ribbon.Descendants("RibbonPanelSource").Select(e => (string)e.Attribute("ElementID")));
        Assert.Equal(new[] { "KEEP" }, ribbon.Descendants("RibbonPanelSourceReference").Select(e => (string)e.Attribute("PanelId")));
    }

    [Fact]
    public void RibbonButton_ShowsItsTooltip_AndRunsTheMainCommand_WhichStopsAtTheLicenceDialog()
    {
        var button = new RibbonButton();
        RibbonCombineTooltip.Apply(button);
        var tip = Assert.IsType<RibbonToolTip>(button.ToolTip);
        Assert.Equal("Multisheet Builder — Combine", tip.Title);
        Assert.Contains("Analyze", (string)tip.ExpandedContent);

        // No valid licence is stored in the tests' data folder, so the single window seen while
        // the button's command runs must be the licence form, not the main dialog.
        Host.Start(Plugin, null);
        var command = new MultisheetBuilderRibbonCommand();
        Assert.True(command.CanExecute(null));

        var windows = WithWindows(() =>
        {
            command.Execute(null);
            CommandLine(() => Host.Run(new StringReader("")));
        }, window => window.Close());

        Assert.IsType<LicenseForm>(Assert.Single(windows));
    }

    [Fact]
    public void InfoCommand_PrintsTheLoadedLine()
    {
        Host.Start(Plugin, null);

        var output = CommandLine(() => Host.RunCommand("multisheetbuilderinfo"));

        Assert.Contains("Multisheet Builder is loaded.", output);
    }

    [Fact]
    public void LicenceCommand_ActivateSaysTheServiceIsOutOfReach_AndArabicReopensRightToLeft()
    {
        Host.Start(Plugin, null);
        UiLang.Set("en");
        string? status = null;
        try
        {
            // The handler runs for each window. The first, left to right, gets a key, presses
            // Activate, reads the status and then picks entry 2 of the language box, which reopens
            // the dialog right to left. That second window is only closed.
            var windows = WithWindows(() => Host.RunCommand("MULTISHEETBUILDERLICENSE"), window =>
            {
                if (window.RightToLeft == RightToLeft.Yes)
                {
                    window.Close();
                    return;
                }
                Field<TextBox>(window, "_key").Text = "AX-12345678-12345678";
                Field<Button>(window, "_activate").PerformClick();
                status = Field<Label>(window, "_status").Text;
                AllControls(window).OfType<ComboBox>().Single().SelectedIndex = 2;
            });

            // Two windows show that the language change reopened the dialog. The status holds the
            // text shown after Activate failed to reach the service.
            Assert.Equal(2, windows.Count);
            Assert.Contains("Could not reach", status);
            Assert.Equal("Multisheet Builder - الترخيص", windows[1].Text);
        }
        finally
        {
            // The language is kept in a file, so it is reset to auto to leave later tests in the
            // default language.
            UiLang.Set("auto");
        }
    }
}
