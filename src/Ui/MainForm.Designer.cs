using System.ComponentModel;
using System.Windows.Forms;

namespace GarroRen.Ui;

partial class MainForm
{
    private IContainer components = null!;
    private TextBox txtFolder = null!;
    private Button btnBrowseFolder = null!;
    private ListBox listFiles = null!;
    private Button btnAddFile = null!;
    private Button btnRemoveFile = null!;
    private Button btnMoveUp = null!;
    private Button btnMoveDown = null!;
    private Button btnBuild = null!;
    private NumericUpDown numSpacing = null!;
    private CheckBox chkLayouts = null!;
    private CheckBox chkCurrentDwg = null!;
    private Label lblHelpSteps = null!;
    private Label lblSpacing = null!;
    private RadioButton radioXref = null!;
    private RadioButton radioMerge = null!;
    private GroupBox grpInsert = null!;
    private Button btnLayoutOptions = null!;
    private Button btnAnalyze = null!;
    private Button btnAbout = null!;
    private Label lblLang = null!;
    private ComboBox cmbLang = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        txtFolder = new TextBox { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(320, 22), ReadOnly = true, Visible = false };
        btnBrowseFolder = new Button { Text = "Browse...", Location = new System.Drawing.Point(338, 30), Size = new System.Drawing.Size(100, 26), Visible = false, Enabled = false };
        btnBrowseFolder.Click += BtnBrowseFolder_Click;

        lblHelpSteps = new Label
        {
            Text = "1) Add the DWG files you want to combine, then reorder them here (top = first).\r\n2) Click Analyze to choose which Model/Layout from each file to include.",
            AutoSize = true,
            Location = new System.Drawing.Point(12, 9),
            MaximumSize = new System.Drawing.Size(420, 0)
        };

        listFiles = new ListBox
        {
            Location = new System.Drawing.Point(12, 54),
            Size = new System.Drawing.Size(426, 200),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
        };

        btnAddFile = new Button { Text = "Add...", Location = new System.Drawing.Point(12, 262), Size = new System.Drawing.Size(80, 26) };
        btnAddFile.Click += BtnAddFile_Click;
        btnRemoveFile = new Button { Text = "Delete", Location = new System.Drawing.Point(98, 262), Size = new System.Drawing.Size(80, 26) };
        btnRemoveFile.Click += BtnRemoveFile_Click;
        btnMoveUp = new Button { Text = "Move up", Location = new System.Drawing.Point(184, 262), Size = new System.Drawing.Size(80, 26) };
        btnMoveUp.Click += BtnMoveUp_Click;
        btnMoveDown = new Button { Text = "Move down", Location = new System.Drawing.Point(270, 262), Size = new System.Drawing.Size(90, 26) };
        btnMoveDown.Click += BtnMoveDown_Click;

        lblSpacing = new Label { Text = "Gap between drawings (units):", AutoSize = true, Location = new System.Drawing.Point(12, 298) };
        numSpacing = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 100000,
            Value = 150,
            Increment = 50,
            Location = new System.Drawing.Point(12, 318),
            Width = 100
        };

        grpInsert = new GroupBox
        {
            Text = "Insert as",
            Location = new System.Drawing.Point(12, 348),
            Size = new System.Drawing.Size(250, 60)
        };
        radioXref = new RadioButton { Text = "Xref (reference – stays linked)", AutoSize = true, Location = new System.Drawing.Point(10, 22), Checked = true };
        radioMerge = new RadioButton { Text = "Merge (copy into drawing – final)", AutoSize = true, Location = new System.Drawing.Point(10, 42) };
        grpInsert.Controls.Add(radioXref);
        grpInsert.Controls.Add(radioMerge);

        chkLayouts = new CheckBox { Text = "Create one Layout per sheet", Checked = true, AutoSize = true, Location = new System.Drawing.Point(12, 418) };
        chkLayouts.CheckedChanged += ChkLayouts_CheckedChanged;
        btnLayoutOptions = new Button { Text = "Advanced options...", Location = new System.Drawing.Point(250, 414), Size = new System.Drawing.Size(150, 26) };
        btnLayoutOptions.Click += BtnLayoutOptions_Click;

        chkCurrentDwg = new CheckBox { Text = "Use current drawing (otherwise create new file)", Checked = true, AutoSize = true, Location = new System.Drawing.Point(12, 438) };

        btnAnalyze = new Button { Text = "Analyze", Location = new System.Drawing.Point(12, 468), Size = new System.Drawing.Size(100, 32) };
        btnAnalyze.Click += BtnAnalyze_Click;

        btnBuild = new Button { Text = "Build Multisheet file", Location = new System.Drawing.Point(118, 468), Size = new System.Drawing.Size(180, 32) };
        btnBuild.Click += BtnBuild_Click;

        btnAbout = new Button { Text = "About", Location = new System.Drawing.Point(304, 468), Size = new System.Drawing.Size(60, 32) };
        btnAbout.Click += BtnAbout_Click;

        lblLang = new Label { Text = "Language", AutoSize = true, Location = new System.Drawing.Point(12, 510) };
        cmbLang = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new System.Drawing.Point(90, 506),
            Size = new System.Drawing.Size(160, 24)
        };

        ClientSize = new System.Drawing.Size(450, 545);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = true;
        StartPosition = FormStartPosition.CenterScreen;
        Controls.Add(lblHelpSteps);
        Controls.Add(txtFolder);
        Controls.Add(btnBrowseFolder);
        Controls.Add(listFiles);
        Controls.Add(btnAddFile);
        Controls.Add(btnRemoveFile);
        Controls.Add(btnMoveUp);
        Controls.Add(btnMoveDown);
        Controls.Add(lblSpacing);
        Controls.Add(numSpacing);
        Controls.Add(grpInsert);
        Controls.Add(chkLayouts);
        Controls.Add(btnLayoutOptions);
        Controls.Add(chkCurrentDwg);
        Controls.Add(btnAnalyze);
        Controls.Add(btnBuild);
        Controls.Add(btnAbout);
        Controls.Add(lblLang);
        Controls.Add(cmbLang);
    }
}
