/*
 * Exercises the main dialog's file list, Analyze, advanced layout options, language choice and
 * About box without a user. The tests read the dialog's private controls with Field and invoke its
 * private click handlers with Click. OpenWithFiles fills the source list the way the Add button
 * would. Each test then asserts on the list text, on the dialogs WithWindows answers, or on the
 * settings and selections the form keeps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GarroRen.Models;
using GarroRen.Services;
using GarroRen.Ui;
using Xunit;
using static MultisheetBuilder.Tests.TestSupport;

namespace MultisheetBuilder.Tests;

/// <summary>The main dialog as MULTISHEETBUILDER opens it once the licence check has passed.</summary>
public class MainFormTests
{
    /// <summary>
    /// Each scanned file gets an Order equal to its 1-based position. The private RefreshList is
    /// then invoked to rebuild the rows from _sources, because the Add button's file dialog is
    /// bypassed.
    /// </summary>
    private static MainForm OpenWithFiles(params string[] paths)
    {
        var form = new MainForm();
        form.Show();
        // The Add button's file dialog hands its file names to the scan service; the list takes them in order.
        var sources = Field<List<DwgSourceFile>>(form, "_sources");
        foreach (var file in new DwgScanService().FromFileList(paths))
        {
            file.Order = sources.Count + 1;
            sources.Add(file);
        }
        form.GetType().GetMethod("RefreshList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(form, null);
        return form;
    }

    private static string[] ListText(MainForm form)
    {
        return Field<ListBox>(form, "listFiles").Items.Cast<string>().ToArray();
    }

    [Fact]
    public void FileList_MoveUpAndDelete_RenumberTheList()
    {
        var (a, b) = SampleDrawings(NewFolder());
        using var form = OpenWithFiles(a, b);
        var list = Field<ListBox>(form, "listFiles");
        // Each row shows its 1-based number and the file name, then, after the arrow, the file
        // name without .dwg.
        Assert.Equal(new[] { "1. a.dwg  →  a", "2. b.dwg  →  b" }, ListText(form));

        // Moving row 2 up swaps the two rows and renumbers them. The selection follows the moved
        // file to index 0, so the next Move Down acts on that file and restores the order.
        list.SelectedIndex = 1;
        Click(form, "BtnMoveUp_Click");
        Assert.Equal(new[] { "1. b.dwg  →  b", "2. a.dwg  →  a" }, ListText(form));
        Assert.Equal(0, list.SelectedIndex);

        Click(form, "BtnMoveDown_Click");
        Assert.Equal(new[] { "1. a.dwg  →  a", "2. b.dwg  →  b" }, ListText(form));

        // Removing row 1 leaves only b.dwg, renumbered from 2 to 1.
        list.SelectedIndex = 0;
        Click(form, "BtnRemoveFile_Click");
        Assert.Equal(new[] { "1. b.dwg  →  b" }, ListText(form));
    }

    [Fact]
    public void Analyze_ListsModelAndLayouts_ModelTicked_AndOkEnablesBuild()
    {
        var (a, b) = SampleDrawings(NewFolder());
        using var form = OpenWithFiles(a, b);
        Assert.False(Field<Button>(form, "btnBuild").Enabled);
        string[]? rows = null;
        string[]? ticked = null;

        // The Analyze dialog lists one row per source, Model first and then each layout in file
        // order, with only the Model rows ticked. The handler ticks row 1 (a.dwg Sheet 1), unticks
        // row 3 (b.dwg Model) and confirms with the dialog's accept button.
        WithWindows(() => Click(form, "BtnAnalyze_Click"), window =>
        {
            var list = AllControls(window).OfType<CheckedListBox>().Single();
            rows = list.Items.Cast<string>().ToArray();
            ticked = list.CheckedItems.Cast<string>().ToArray();
            list.SetItemChecked(1, true);
            list.SetItemChecked(3, false);
            ((Form)window).AcceptButton.PerformClick();
        });

        Assert.Equal(new[] { "a.dwg  →  Model", "a.dwg  →  Sheet 1", "a.dwg  →  Sheet 2", "b.dwg  →  Model" }, rows);
        Assert.Equal(new[] { "a.dwg  →  Model", "b.dwg  →  Model" }, ticked);
        Assert.True(Field<Button>(form, "btnBuild").Enabled);
        // Only the two ticked rows become sheet items. They are numbered 1 and 2 in list order,
        // and each keeps the full path of its file.
        var selected = Field<List<SheetSourceItem>>(form, "_selectedSheetItems");
        Assert.Equal(new[] { "1 a.dwg Model", "2 a.dwg Sheet 1" }, selected.Select(s => $"{s.Order} {s.DisplayFileName} {s.SourceName}"));
        Assert.Equal(a, selected[1].FilePath);
    }

    [Fact]
    public void AdvancedOptions_StartAtA1Landscape_AndRefuseACustomSizeWithoutWidth()
    {
        using var form = OpenWithFiles();
        var shown = new List<string>();

        // The options dialog opens on A1 Landscape, 841 x 594. Choosing a fixed Custom paper with
        // an empty width and pressing OK raises a message box, which the handler closes, and the
        // options dialog stays visible.
        var windows = WithWindows(() => Click(form, "BtnLayoutOptions_Click"), window =>
        {
            if (window is not LayoutOptionsForm options)
            {
                window.Close(); // the message box about the width
                return;
            }
            var combo = Field<ComboBox>(options, "_comboPaper");
            var width = Field<TextBox>(options, "_txtWidth");
            shown.Add($"{combo.SelectedItem} {width.Text} x {Field<TextBox>(options, "_txtHeight").Text}");
            Field<RadioButton>(options, "_radioFixed").Checked = true;
            combo.SelectedItem = "Custom";
            width.Text = "";
            Field<Button>(options, "_btnOk").PerformClick();
            shown.Add(options.Visible ? "still open" : "closed");
            options.Close();
        });

        Assert.Equal(new[] { "A1 Landscape 841 x 594", "still open" }, shown);
        Assert.Equal(2, windows.Count); // the options, then the message box about the width
        // Because OK was refused, the form's last settings keep the default size mode taken from
        // each sheet.
        Assert.Equal(LayoutSizeMode.AutoFromSheet, Field<BuildSettings>(form, "_lastSettings").LayoutSizeMode);
    }

    [Fact]
    public void Language_RelabelsTheDialogRightToLeft_AndIsKeptForTheNextOpening()
    {
        try
        {
            using (var form = OpenWithFiles())
            {
                // Entry 2 of the language box switches the dialog to Arabic: the title and buttons
                // are relabelled and the layout is mirrored right to left.
                Field<ComboBox>(form, "cmbLang").SelectedIndex = 2;
                Assert.Equal("Multisheet Builder - تجميع مساقط DWG", form.Text);
                Assert.Equal("تحليل", Field<Button>(form, "btnAnalyze").Text);
                Assert.Equal(RightToLeft.Yes, form.RightToLeft);
                Assert.True(form.RightToLeftLayout);
            }

            // A new form shows the same entry, so the choice outlives the closed form. The finally
            // block resets it to auto for later tests.
            using var reopened = new MainForm();
            Assert.Equal(2, Field<ComboBox>(reopened, "cmbLang").SelectedIndex);
        }
        finally
        {
            UiLang.Set("auto");
        }
    }

    [Fact]
    public void About_ShowsTheNameAndVersion()
    {
        using var form = OpenWithFiles();
        string[]? labels = null;

        // The About window is closed once its label texts have been read.
        WithWindows(() => Click(form, "BtnAbout_Click"), window =>
        {
            labels = AllControls(window).OfType<Label>().Select(l => l.Text).ToArray();
            window.Close();
        });

        Assert.Contains("Multisheet Builder", labels);
        Assert.Contains("Version 1.0.0", labels);
    }
}
