/*
 * Lets the user choose automatic or fixed-paper layout sizing for multisheet builds and returns
 * the choice through four public properties. The constructor copies a BuildSettings into those
 * properties and mirrors them into the radios, the paper list and the size boxes, then wires the
 * change handlers. Picking a paper fills the size boxes from a lookup table and refreshes which
 * controls can be used, and toggling a radio refreshes them too. Pressing OK runs validation,
 * which writes the properties and keeps the dialog open when a fixed size does not parse.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using GarroRen.Models;

namespace GarroRen.Ui;

/// <summary>
/// Simple dialog for choosing how layouts should be sized when building multisheets:
/// - Automatic (based on sheet extents)
/// - Fixed paper (with a standard paper list and Custom mode)
/// </summary>
public sealed class LayoutOptionsForm : Form
{
    private readonly RadioButton _radioAuto;
    private readonly RadioButton _radioFixed;
    private readonly ComboBox _comboPaper;
    private readonly TextBox _txtWidth;
    private readonly TextBox _txtHeight;
    private readonly Button _btnOk;
    private readonly Button _btnCancel;

    /// <summary>
    /// These start as copies of the incoming BuildSettings, and after construction only
    /// ValidateAndStore, run by the OK button, changes them.
    /// </summary>
    public LayoutSizeMode LayoutSizeMode { get; private set; }
    public string? FixedPaperName { get; private set; }
    public double FixedPaperWidth { get; private set; }
    public double FixedPaperHeight { get; private set; }

    /// <summary>
    /// Maps each paper name in the combo box to a width and height, with landscape entries having
    /// the larger width, and lookups ignore case. Custom is stored as (0, 0) so ApplyPaperSelection
    /// skips it and keeps whatever the boxes hold. A combo item only fills the boxes if its name
    /// matches a key here.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, (double W, double H)> _standardSizes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            { "A0 Landscape", (1189, 841) },
            { "A0 Portrait", (841, 1189) },
            { "A1 Landscape", (841, 594) },
            { "A1 Portrait", (594, 841) },
            { "A2 Landscape", (594, 420) },
            { "A2 Portrait", (420, 594) },
            { "A3 Landscape", (420, 297) },
            { "A3 Portrait", (297, 420) },
            { "A4 Landscape", (297, 210) },
            { "A4 Portrait", (210, 297) },
            { "Custom",       (0, 0) }
        };

    public LayoutOptionsForm(BuildSettings initial)
    {
        Text = "Layout options";
        AppFormBranding.Apply(this);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(360, 200);

        var lblMode = new Label
        {
            Text = "Layout size:",
            AutoSize = true,
            Left = 12,
            Top = 12
        };

        _radioAuto = new RadioButton
        {
            Text = "Automatic (based on sheet extents)",
            AutoSize = true,
            Left = 24,
            Top = 36
        };

        _radioFixed = new RadioButton
        {
            Text = "Fixed paper size for all layouts",
            AutoSize = true,
            Left = 24,
            Top = 58
        };

        var lblPaper = new Label
        {
            Text = "Paper:",
            AutoSize = true,
            Left = 24,
            Top = 88
        };

        _comboPaper = new ComboBox
        {
            Left = 80,
            Top = 84,
            Width = 260,
            DropDownStyle = ComboBoxStyle.DropDownList
        };
        // Item order matters because the constructor falls back to index 0, the first entry, when
        // the stored paper name is missing or not found.
        _comboPaper.Items.AddRange(new object[]
        {
            "A0 Landscape",
            "A0 Portrait",
            "A1 Landscape",
            "A1 Portrait",
            "A2 Landscape",
            "A2 Portrait",
            "A3 Landscape",
            "A3 Portrait",
            "A4 Landscape",
            "A4 Portrait",
            "Custom"
        });
        // This fires for user picks and also when the constructor sets SelectedIndex.
        _comboPaper.SelectedIndexChanged += (_, _) => ApplyPaperSelection();

        var lblWidth = new Label
        {
            Text = "Width:",
            AutoSize = true,
            Left = 24,
            Top = 118
        };

        _txtWidth = new TextBox
        {
            Left = 80,
            Top = 114,
            Width = 80
        };

        var lblHeight = new Label
        {
            Text = "Height:",
            AutoSize = true,
            Left = 180,
            Top = 118
        };

        _txtHeight = new TextBox
        {
            Left = 236,
            Top = 114,
            Width = 80
        };

        _btnOk = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            Left = 184,
            Top = 154,
            Width = 70
        };
        // The button's DialogResult is applied before Click handlers run, so resetting it to None
        // on failed validation keeps the dialog open for the user to correct the entry.
        _btnOk.Click += (_, _) =>
        {
            if (!ValidateAndStore())
            {
                DialogResult = DialogResult.None;
            }
        };

        _btnCancel = new Button
        {
            Text = "Cancel",
            DialogResult = DialogResult.Cancel,
            Left = 270,
            Top = 154,
            Width = 70
        };

        Controls.Add(lblMode);
        Controls.Add(_radioAuto);
        Controls.Add(_radioFixed);
        Controls.Add(lblPaper);
        Controls.Add(_comboPaper);
        Controls.Add(lblWidth);
        Controls.Add(_txtWidth);
        Controls.Add(lblHeight);
        Controls.Add(_txtHeight);
        Controls.Add(_btnOk);
        Controls.Add(_btnCancel);

        // Enter triggers OK and its validation, and Escape triggers Cancel.
        AcceptButton = _btnOk;
        CancelButton = _btnCancel;

        // Initialize from incoming settings
        LayoutSizeMode = initial.LayoutSizeMode;
        FixedPaperName = initial.FixedPaperName;
        FixedPaperWidth = initial.FixedPaperWidth;
        FixedPaperHeight = initial.FixedPaperHeight;

        // If the incoming mode matches neither value, both radios stay unchecked and
        // ValidateAndStore later treats that as automatic.
        _radioAuto.Checked = LayoutSizeMode == LayoutSizeMode.AutoFromSheet;
        _radioFixed.Checked = LayoutSizeMode == LayoutSizeMode.FixedPaper;

        // Find the stored paper name among the combo items, ignoring case; a blank or unknown name
        // leaves idx at 0.
        int idx = 0;
        if (!string.IsNullOrWhiteSpace(FixedPaperName))
        {
            for (int i = 0; i < _comboPaper.Items.Count; i++)
            {
                if (string.Equals(_comboPaper.Items[i]!.ToString(), FixedPaperName, StringComparison.OrdinalIgnoreCase))
                {
                    idx = i;
                    break;
                }
            }
        }

        // SelectedIndex starts at -1, so this raises SelectedIndexChanged, which fills the size
        // boxes with the table values for the chosen paper.
        _comboPaper.SelectedIndex = idx;
        // Writing the stored numbers afterwards makes the boxes show the incoming width and height
        // rather than the table values; for example, a stored A3 Portrait with 300 x 400 shows 300
        // and 400.
        _txtWidth.Text = FixedPaperWidth.ToString(CultureInfo.InvariantCulture);
        _txtHeight.Text = FixedPaperHeight.ToString(CultureInfo.InvariantCulture);

        // This runs once explicitly because the CheckedChanged handlers are attached only below,
        // after the radios were already set.
        UpdateEnabledStates();

        _radioAuto.CheckedChanged += (_, _) => UpdateEnabledStates();
        _radioFixed.CheckedChanged += (_, _) => UpdateEnabledStates();
    }

    /// <summary>
    /// Enables the paper list and size boxes only in fixed mode, and makes the size boxes editable
    /// only when Custom is selected; in automatic mode all three are disabled.
    /// </summary>
    private void UpdateEnabledStates()
    {
        bool fixedMode = _radioFixed.Checked;
        _comboPaper.Enabled = fixedMode;

        bool isCustom = fixedMode && string.Equals(_comboPaper.SelectedItem as string, "Custom", StringComparison.OrdinalIgnoreCase);
        _txtWidth.Enabled = fixedMode;
        _txtHeight.Enabled = fixedMode;
        // Standard selections are fixed: width/height only become editable in "Custom" mode.
        // When not Custom, we keep the text boxes read-only to avoid accidental changes.
        if (!isCustom)
        {
            _txtWidth.ReadOnly = true;
            _txtHeight.ReadOnly = true;
        }
        else
        {
            _txtWidth.ReadOnly = false;
            _txtHeight.ReadOnly = false;
        }
    }

    private void ApplyPaperSelection()
    {
        // With no selection, the boxes are left untouched.
        if (_comboPaper.SelectedItem is not string name)
        {
            return;
        }

        // Only entries with positive sizes overwrite the boxes, so choosing Custom keeps the
        // previous numbers as a starting point for editing.
        if (_standardSizes.TryGetValue(name, out var dims) &&
            dims.W > 0 && dims.H > 0)
        {
            _txtWidth.Text = dims.W.ToString(CultureInfo.InvariantCulture);
            _txtHeight.Text = dims.H.ToString(CultureInfo.InvariantCulture);
        }

        // Refresh here so that switching to or from Custom toggles the read-only state.
        UpdateEnabledStates();
    }

    /// <summary>
    /// Copies the radio and paper choice into the properties, then in fixed mode parses both boxes
    /// with the invariant culture and requires values above zero. With NumberStyles.Float, "297.5"
    /// parses but "297,5" does not, and "0" is rejected. On failure it warns and returns false,
    /// with mode and name already updated; width and height change only when both pass. In
    /// automatic mode the boxes are not read.
    /// </summary>
    private bool ValidateAndStore()
    {
        LayoutSizeMode = _radioFixed.Checked ? LayoutSizeMode.FixedPaper : LayoutSizeMode.AutoFromSheet;
        // With no selection, the name falls back to Custom.
        FixedPaperName = _comboPaper.SelectedItem as string ?? "Custom";

        if (LayoutSizeMode == LayoutSizeMode.FixedPaper)
        {
            if (!double.TryParse(_txtWidth.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double w) || w <= 0.0)
            {
                MessageBox.Show("Please enter a valid paper width.",
                    "Multisheet Builder",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if (!double.TryParse(_txtHeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double h) || h <= 0.0)
            {
                MessageBox.Show("Please enter a valid paper height.",
                    "Multisheet Builder",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            FixedPaperWidth = w;
            FixedPaperHeight = h;
        }

        return true;
    }
}
