/*
 * Main window of the Multisheet builder: the user gathers DWG files into an ordered list, runs
 * Analyze to pick which Model/Layout sources from each file to use, and then builds one combined
 * drawing from those picks. File order lives in each DwgSourceFile's Order value, and the list box
 * always shows the files sorted by it. Any add, remove or move clears the Analyze result and
 * disables Build, so Build is only possible right after a successful Analyze. The Advanced options
 * dialog keeps its layout-size choices in _lastSettings between openings and builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GarroRen;
using GarroRen.Models;
using GarroRen.Services;

namespace GarroRen.Ui;

public partial class MainForm : Form
{
    // Chosen per-sheet Model/Layout sources from the Analyze step (null = not analyzed yet).
    private List<SheetSourceItem>? _selectedSheetItems;
    /// <summary>
    /// Each file's Order sets its place in the list. The list box is filled in Order order, so list
    /// box index i always refers to GetOrderedSources()[i].
    /// </summary>
    private readonly List<DwgSourceFile> _sources = new();
    private readonly DwgScanService _scanService = new();
    private readonly MasterDwgBuilder _builder = new();
    // Remembers the user's last used layout settings, so re-opening the Advanced options
    // dialog shows the values they had before (instead of resetting to their defaults).
    private BuildSettings _lastSettings = new();

    public MainForm()
    {
        // The language must be loaded before ApplyUiLanguage reads UiLang.Code and the translated
        // strings.
        UiLang.Load();
        InitializeComponent();
        AppFormBranding.Apply(this);
        ApplyUiLanguage();
        // Makes the Advanced options button match the checkbox's initial checked state.
        UpdateLayoutOptionsState();
        btnBuild.Enabled = false; // Enabled only after the user analyzes the added files.
    }

    // Switches every visible string to the chosen language (and the matching text direction).
    private void ApplyUiLanguage()
    {
        UiLang.ApplyRightToLeft(this);

        Text = UiLang.T("app.title");

        lblHelpSteps.Text = UiLang.T("help.steps");
        btnAddFile.Text = UiLang.T("btn.add");
        btnRemoveFile.Text = UiLang.T("btn.delete");
        btnMoveUp.Text = UiLang.T("btn.up");
        btnMoveDown.Text = UiLang.T("btn.down");
        lblSpacing.Text = UiLang.T("lbl.gap");
        grpInsert.Text = UiLang.T("grp.insert");
        radioXref.Text = UiLang.T("radio.xref");
        radioMerge.Text = UiLang.T("radio.merge");
        chkLayouts.Text = UiLang.T("chk.layouts");
        btnLayoutOptions.Text = UiLang.T("btn.advanced");
        chkCurrentDwg.Text = UiLang.T("chk.current");
        btnAnalyze.Text = UiLang.T("btn.analyze");
        btnBuild.Text = UiLang.T("btn.build");
        btnAbout.Text = UiLang.T("btn.about");
        lblLang.Text = UiLang.T("lang.label");

        // Changing the text of an existing ComboBox item doesn't refresh the list reliably,
        // so the items are rebuilt from scratch on every language switch.
        cmbLang.Items.Clear();
        cmbLang.Items.Add(UiLang.T("lang.auto"));
        cmbLang.Items.Add(UiLang.T("lang.en"));
        cmbLang.Items.Add(UiLang.T("lang.ar"));
        // The handler is detached while the selection is set in code. Otherwise
        // CmbLang_SelectedIndexChanged would run, call UiLang.Set and re-enter ApplyUiLanguage.
        cmbLang.SelectedIndexChanged -= CmbLang_SelectedIndexChanged;
        // Maps the language code to an item: "en" is 1 and "ar" is 2. Any other code, "auto"
        // included, selects 0.
        cmbLang.SelectedIndex = UiLang.Code == "en"
            ? 1
            : UiLang.Code == "ar"
                ? 2
                : 0;
        cmbLang.SelectedIndexChanged += CmbLang_SelectedIndexChanged;
    }

    private void CmbLang_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Reverse of the mapping in ApplyUiLanguage. Index 0, or no selection (-1), gives "auto".
        var newCode = cmbLang.SelectedIndex == 1
            ? "en"
            : cmbLang.SelectedIndex == 2
                ? "ar"
                : "auto";
        // Picking the language already active does nothing, so the form isn't relabelled for no
        // reason.
        if (newCode == UiLang.Code) return;

        UiLang.Set(newCode);
        ApplyUiLanguage();
    }

    private void BtnBrowseFolder_Click(object? sender, EventArgs e)
    {
    }

    private void ChkLayouts_CheckedChanged(object? sender, EventArgs e)
    {
        UpdateLayoutOptionsState();
    }

    private void BtnLayoutOptions_Click(object? sender, EventArgs e)
    {
        using var form = new LayoutOptionsForm(_lastSettings);
        // The four layout fields are copied back only on OK. Cancelling keeps the earlier values.
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            _lastSettings.LayoutSizeMode = form.LayoutSizeMode;
            _lastSettings.FixedPaperName = form.FixedPaperName;
            _lastSettings.FixedPaperWidth = form.FixedPaperWidth;
            _lastSettings.FixedPaperHeight = form.FixedPaperHeight;
        }
    }

    private void UpdateLayoutOptionsState()
    {
        btnLayoutOptions.Enabled = chkLayouts.Checked;
    }

    private void RefreshList()
    {
        listFiles.Items.Clear();
        foreach (var f in _sources.OrderBy(x => x.Order))
        {
            // Each row reads as "Order. name → layout", for example "2. Plan.dwg → Model".
            listFiles.Items.Add($"{f.Order}. {f.DisplayName}  →  {f.LayoutName}");
        }
    }

    // Adding/removing/reordering files invalidates any previous Analyze and disables Build
    // until the user analyzes again (so the sheet list never silently goes out of sync).
    private void InvalidateSelections()
    {
        _selectedSheetItems = null;
        btnBuild.Enabled = false;
    }

    // Files keep their stored .Order; this returns them sorted by it.
    private List<DwgSourceFile> GetOrderedSources()
    {
        return _sources.OrderBy(x => x.Order).ToList();
    }

    private void BtnAddFile_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog
        {
            Title = UiLang.T("dlg.add"),
            Filter = "DWG files (*.dwg)|*.dwg",
            Multiselect = true
        };

        if (dlg.ShowDialog() != DialogResult.OK) return;

        // Numbering continues from the highest existing Order. With files ordered 1, 2 and 3, the
        // next two new files get 4 and 5. An empty list starts at 0, so its first file gets 1.
        int nextOrder = _sources.Count == 0 ? 0 : _sources.Max(s => s.Order);
        foreach (var f in _scanService.FromFileList(dlg.FileNames))
        {
            // A path already in the list is skipped, compared without regard to case. The check
            // also catches the same file picked twice in one dialog, because _sources grows inside
            // this loop.
            if (_sources.Any(s => string.Equals(s.FullPath, f.FullPath, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            nextOrder++;
            f.Order = nextOrder;
            _sources.Add(f);
        }

        RefreshList();
        // Runs even when every picked file was a duplicate, so a cancelled-out add still asks for
        // a fresh Analyze.
        InvalidateSelections();
    }

    private void BtnRemoveFile_Click(object? sender, EventArgs e)
    {
        if (listFiles.SelectedIndex < 0) return;

        var ordered = GetOrderedSources();
        if (listFiles.SelectedIndex >= ordered.Count) return;

        var file = ordered[listFiles.SelectedIndex];
        _sources.Remove(file);

        // Renumbers the remaining files from 1 with no gaps. Orders 1, 2, 3 with file 2 removed
        // become 1, 2.
        int order = 0;
        foreach (var s in _sources.OrderBy(x => x.Order))
        {
            order++;
            s.Order = order;
        }

        RefreshList();
        InvalidateSelections();
    }

    private void BtnMoveUp_Click(object? sender, EventArgs e)
    {
        // A value of 0 or less covers both no selection (-1) and the top row, which can't move up.
        if (listFiles.SelectedIndex <= 0) return;

        var ordered = GetOrderedSources();
        int idx = listFiles.SelectedIndex;
        if (idx >= ordered.Count) return;

        var cur = ordered[idx];
        var prev = ordered[idx - 1];
        // The two neighbours swap Order values, and RefreshList then redraws the list in the new
        // order.
        int tmp = cur.Order;
        cur.Order = prev.Order;
        prev.Order = tmp;

        RefreshList();
        // RefreshList cleared the items, so the selection is set again on the moved file at its
        // new row.
        listFiles.SelectedIndex = idx - 1;
        InvalidateSelections();
    }

    private void BtnMoveDown_Click(object? sender, EventArgs e)
    {
        if (listFiles.SelectedIndex < 0) return;

        var ordered = GetOrderedSources();
        int idx = listFiles.SelectedIndex;
        // The last row can't move down. The check at 401 has already ruled out no selection.
        if (idx >= ordered.Count - 1) return;

        var cur = ordered[idx];
        var next = ordered[idx + 1];
        int tmp = cur.Order;
        cur.Order = next.Order;
        next.Order = tmp;

        RefreshList();
        listFiles.SelectedIndex = idx + 1;
        InvalidateSelections();
    }

    private void BtnAnalyze_Click(object? sender, EventArgs e)
    {
        if (_sources.Count == 0)
        {
            MessageBox.Show("Please add at least one DWG file first.", "Multisheet Builder", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Paths are passed in display order, so Analyze lists the sources in the same order as
        // this form.
        var orderedPaths = GetOrderedSources().Select(s => s.FullPath).ToList();
        using var analyzeForm = new AnalyzeForm(orderedPaths);
        if (analyzeForm.ShowDialog(this) != DialogResult.OK) return;
        // A null or empty choice leaves the earlier selection and the Build button as they were.
        if (analyzeForm.SelectedItems is not { Count: > 0 }) return;

        _selectedSheetItems = analyzeForm.SelectedItems;
        btnBuild.Enabled = true;
    }

    private void BtnBuild_Click(object? sender, EventArgs e)
    {
        if (_sources.Count == 0)
        {
            MessageBox.Show("Please add at least one DWG file.", "Multisheet Builder", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var sheetList = GetSheetListForBuild();
        if (sheetList.Count == 0)
        {
            MessageBox.Show(
                "No data sources selected. Click Analyze and choose at least one source to include.",
                "Multisheet Builder",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        // Gap, insert mode and layout choice come from the current controls; the four paper fields
        // come from the Advanced options dialog.
        var settings = new BuildSettings
        {
            Spacing = (double)numSpacing.Value,
            InsertAsXref = radioXref.Checked,
            CreateLayoutPerSheet = chkLayouts.Checked,
            LayoutSizeMode = _lastSettings.LayoutSizeMode,
            FixedPaperName = _lastSettings.FixedPaperName,
            FixedPaperWidth = _lastSettings.FixedPaperWidth,
            FixedPaperHeight = _lastSettings.FixedPaperHeight
        };

        try
        {
            using (var progressForm = new BuildProgressForm())
            {
                progressForm.Show(this);
                progressForm.UpdateProgress("Starting Multisheet build...", 0, 0);
                IBuildProgress progress = new ProgressAdapter(progressForm);

                // Build runs on the UI thread and blocks until it finishes. Only the progress
                // reports keep the window responsive.
                _builder.Build(sheetList, settings, chkCurrentDwg.Checked, progress);

                progressForm.UpdateProgress("Done.", 100, 100);
                // The using block disposes the progress form even when Build throws, so the error
                // box below never sits behind it.
                progressForm.Close();
            }

            var result = MessageBox.Show(
                "Multisheet build completed successfully." ,
                "Multisheet Builder",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            // Clicking OK on the success message closes the main form.
            if (result == DialogResult.OK)
            {
                Close();
            }

            // Reached only when the build didn't throw. After an error the earlier settings stay
            // in place.
            _lastSettings = settings;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error: {ex.Message}", "Multisheet Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private List<SheetSourceItem> GetSheetListForBuild()
    {
        // Returns the same list the Analyze dialog produced, not a copy.
        if (_selectedSheetItems is { Count: > 0 }) return _selectedSheetItems;
        return new List<SheetSourceItem>(); // User must Analyze and select at least one source.
    }

    /// <summary>
    /// Forwards the builder's progress calls to the progress form.
    /// </summary>
    private sealed class ProgressAdapter : IBuildProgress
    {
        private readonly BuildProgressForm _form;

        public ProgressAdapter(BuildProgressForm form)
        {
            _form = form;
        }

        public void Report(string message, int current, int total)
        {
            _form.UpdateProgress(message, current, total);
            // Handles pending window messages so the progress form can repaint during the blocking
            // build.
            Application.DoEvents();
        }
    }

    private void BtnAbout_Click(object? sender, EventArgs e)
    {
        using var aboutForm = new AboutForm();
        aboutForm.ShowDialog(this);
    }
}
