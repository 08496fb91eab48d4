/*
 * Lays out a small About dialog entirely in code. Three labels stacked at the left show the
 * product name in bold, the version read from this assembly and a help address, and a single OK
 * button closes the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarroRen.Ui;

/// <summary>
/// About box: product name, the plug-in's version and the help address.
/// </summary>
public sealed class AboutForm : Form
{
    private const string HelpUrl = "https://vendor.example/p/garroren/";

    public AboutForm()
    {
        Text = "About Multisheet Builder";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(340, 150);

        var lblName = new Label
        {
            Text = "Multisheet Builder",
            Font = new Font(Font, FontStyle.Bold),
            AutoSize = true,
            Left = 12,
            Top = 12
        };

        var lblVersion = new Label
        {
            Text = "Version " + typeof(AboutForm).Assembly.GetName().Version.ToString(3),
            AutoSize = true,
            Left = 12,
            Top = 40
        };

        var lblHelp = new Label
        {
            Text = "Help: " + HelpUrl,
            AutoSize = true,
            Left = 12,
            Top = 66
        };

        var btnOk = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            Left = 258,
            Top = 110,
            Width = 70
        };

        Controls.Add(lblName);
        Controls.Add(lblVersion);
        Controls.Add(lblHelp);
        Controls.Add(btnOk);

        // OK serves as both the accept button and the cancel button, so Enter and Esc both close
        // the box with DialogResult.OK.
        AcceptButton = btnOk;
        CancelButton = btnOk;
    }
}
