/*
 * Lists each source of every given drawing as a tickable row and, when OK is pressed, turns the
 * ticked rows into numbered sheet sources. The constructor fetches the source names from
 * DwgAnalyzerService file by file before the dialog shows. A parallel list records which file and
 * source each row stands for, so the OK handler can map checked row indices back to paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarroRen.Models;
using GarroRen.Services;

namespace GarroRen.Ui;

/// <summary>
/// Analyze step: one tickable row per file and source (Model plus every layout), files in list order.
/// Model is ticked by default; OK hands the ticked rows back as SelectedItems, numbered in that order.
/// </summary>
public sealed class AnalyzeForm : Form
{
    private readonly CheckedListBox _listSources;
    /// <summary>
    /// Parallel to _listSources.Items: row k of the list box is _rows[k] because both are filled in
    /// the same loop, so the two must always be added together.
    /// </summary>
    private readonly List<(string FilePath, string SourceName)> _rows = new();

    public List<SheetSourceItem>? SelectedItems { get; private set; }

    public AnalyzeForm(List<string> filePaths)
    {
        Text = "Analyze - choose the sources";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(460, 340);

        var lblHelp = new Label
        {
            Text = "Tick the Model/Layouts to include in the master drawing:",
            AutoSize = true,
            Left = 12,
            Top = 12
        };

        _listSources = new CheckedListBox
        {
            Left = 12,
            Top = 36,
            Width = 436,
            Height = 250,
            CheckOnClick = true
        };

        foreach (var path in filePaths)
        {
            foreach (var source in DwgAnalyzerService.GetSourceNames(path))
            {
                _rows.Add((path, source));
                // Only a source named exactly "Model" starts ticked; the item text is for display
                // only and is never parsed back.
                _listSources.Items.Add($"{Path.GetFileName(path)}  →  {source}", source == "Model");
            }
        }

        var btnOk = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            Left = 292,
            Top = 298,
            Width = 70
        };
        btnOk.Click += (_, _) =>
        {
            // CheckedIndices come in ascending row order, so Order follows the list and not the
            // order of ticking: ticking rows 5, 0 and 2 gives rows 0, 2, 5 with Order 1, 2, 3.
            // With nothing ticked the result is an empty list; Cancel does not run this handler,
            // so SelectedItems stays null.
            SelectedItems = _listSources.CheckedIndices.Cast<int>()
                .Select((row, i) => new SheetSourceItem
                {
                    FilePath = _rows[row].FilePath,
                    DisplayFileName = Path.GetFileName(_rows[row].FilePath),
                    SourceName = _rows[row].SourceName,
                    Order = i + 1
                })
                .ToList();
        };

        var btnCancel = new Button
        {
            Text = "Cancel",
            DialogResult = DialogResult.Cancel,
            Left = 378,
            Top = 298,
            Width = 70
        };

        Controls.Add(lblHelp);
        Controls.Add(_listSources);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);

        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }
}
