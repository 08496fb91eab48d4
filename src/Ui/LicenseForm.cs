/*
 * Asks for a license key, activates it through the license service and reports the outcome in a
 * status line. The constructor loads the UI language first so every caption comes from UiLang,
 * prefills the key from saved license state and shows the reason passed in. Activation calls the
 * service synchronously; on success it stores the result in Result and closes with OK, otherwise
 * it shows the rejection and stays open. Changing the language saves it and closes with Retry, and
 * the Close button returns Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GarroRen.Services;

namespace GarroRen.Ui;

/// <summary>
/// License activation dialog shown when no valid license is present.
/// </summary>
public sealed class LicenseForm : Form
{
    private static readonly Color Ink = Color.FromArgb(0x0F, 0x17, 0x2A);
    private static readonly Color Muted = Color.FromArgb(0x64, 0x74, 0x8B);
    private static readonly Color Blue = Color.FromArgb(0x25, 0x63, 0xEB);
    private static readonly Color Bad = Color.FromArgb(0xB9, 0x1C, 0x1C);
    private static readonly Color Good = Color.FromArgb(0x15, 0x80, 0x3D);

    private readonly TextBox _key;
    private readonly Label _status;
    private readonly Button _activate;

    /// <summary>The result of a successful activation (null until then).</summary>
    public LicenseResult Result { get; private set; }

    public LicenseForm(string reason)
    {
        // Loaded before any caption is read, so UiLang.T and UiLang.Code reflect the stored
        // language choice.
        UiLang.Load();
        Text = UiLang.T("lic.title");
        AppFormBranding.Apply(this);
        UiLang.ApplyRightToLeft(this);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = Color.White;
        Font = new Font("Segoe UI", 9.5f);
        ClientSize = new Size(460, 330);

        Label header = new Label
        {
            Text = UiLang.T("lic.heading"), Font = new Font("Segoe UI Semibold", 13f), ForeColor = Ink,
            AutoSize = true, Location = new Point(20, 18)
        };
        Label intro = new Label
        {
            Text = UiLang.T("lic.intro"), ForeColor = Muted,
            AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(20, 52)
        };
        // Prefill the key box with the saved serial, or leave it empty when no state was saved.
        LicenseState saved = LorlavexLicenseService.Load();
        // CharacterCasing.Upper makes typed letters appear in upper case.
        _key = new TextBox
        {
            Font = new Font("Consolas", 12f), CharacterCasing = CharacterCasing.Upper,
            Location = new Point(20, 98), Width = 420, Text = saved != null ? saved.Serial : ""
        };
        // A non-empty reason is shown in the failure color; a null or empty one gives a blank,
        // muted line.
        _status = new Label
        {
            Text = reason ?? "", ForeColor = string.IsNullOrEmpty(reason) ? Muted : Bad,
            AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(20, 136)
        };
        Label device = new Label
        {
            Text = UiLang.T("lic.device") + Environment.MachineName, ForeColor = Muted,
            AutoSize = true, Location = new Point(20, 196)
        };

        // Language selector: Auto, English, or Arabic.
        // Changing it stores the choice and closes this dialog with DialogResult.Retry.
        Label langLabel = new Label
        {
            Text = UiLang.T("lang.label"), ForeColor = Muted, AutoSize = true, Location = new Point(20, 222)
        };
        ComboBox lang = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 218), Width = 160
        };
        lang.Items.Add(UiLang.T("lang.auto"));
        lang.Items.Add(UiLang.T("lang.en"));
        lang.Items.Add(UiLang.T("lang.ar"));
        // Map the current code to an index: en to 1, ar to 2, anything else to 0. This is set
        // before the handler is attached, so it does not trigger the close below.
        lang.SelectedIndex = UiLang.Code == "en" ? 1 : (UiLang.Code == "ar" ? 2 : 0);
        // Index 0 stores auto, 1 stores en and 2 stores ar. The dialog then closes with Retry
        // instead of OK or Cancel, with Result still unset.
        lang.SelectedIndexChanged += (s, e) =>
        {
            string code = "auto";
            if (lang.SelectedIndex == 1)
            {
                code = "en";
            }
            else if (lang.SelectedIndex == 2)
            {
                code = "ar";
            }
            UiLang.Set(code);
            DialogResult = DialogResult.Retry;
            Close();
        };

        // Links to get a key and to open the account page.
        LinkLabel getKey = MakeLink(UiLang.T("lic.get"), "https://vendor.example/p/product/", new Point(20, 252));
        LinkLabel account = MakeLink(UiLang.T("lic.account"), "https://vendor.example/account/", new Point(140, 252));

        // Both buttons sit 48 pixels above the bottom edge. With a 460 x 330 client area, Activate
        // lands at (232, 282) and Close at (340, 282), leaving an 8-pixel gap between them.
        _activate = new Button
        {
            Text = UiLang.T("lic.activate"), BackColor = Blue, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(100, 32),
            Location = new Point(ClientSize.Width - 228, ClientSize.Height - 48)
        };
        _activate.FlatAppearance.BorderSize = 0;
        _activate.Click += OnActivate;
        Button close = new Button
        {
            Text = UiLang.T("lic.close"), DialogResult = DialogResult.Cancel, Size = new Size(100, 32),
            Location = new Point(ClientSize.Width - 120, ClientSize.Height - 48)
        };

        // Enter runs activation; Escape or Close returns Cancel without setting Result.
        AcceptButton = _activate;
        CancelButton = close;
        Controls.Add(header);
        Controls.Add(intro);
        Controls.Add(_key);
        Controls.Add(_status);
        Controls.Add(device);
        Controls.Add(langLabel);
        Controls.Add(lang);
        Controls.Add(getKey);
        Controls.Add(account);
        Controls.Add(_activate);
        Controls.Add(close);
    }

    /// <summary>
    /// Shows a waiting message and cursor and disables the button; Refresh repaints these before
    /// the blocking Activate call, which runs on the UI thread.
    /// </summary>
    private void OnActivate(object sender, EventArgs e)
    {
        _activate.Enabled = false;
        _status.ForeColor = Muted;
        _status.Text = UiLang.IsArabic ? "جاري التحقق من المفتاح على vendor.example..." : "Checking the key with vendor.example...";
        Cursor = Cursors.WaitCursor;
        Refresh();

        try
        {
            // Exceptions from the service are not caught here; the finally block still restores
            // the cursor and re-enables the button before the exception propagates.
            LicenseResult result = LorlavexLicenseService.Activate(_key.Text);

            // On success the result is kept, the status, including the expiry when ExpiresAt is
            // set, is shown in a message box, and the dialog closes with OK.
            if (result.IsAllowed)
            {
                Result = result;
                _status.ForeColor = Good;
                _status.Text = string.IsNullOrEmpty(result.ExpiresAt)
                    ? (UiLang.IsArabic ? "اتفعّل على هذا الجهاز." : "Activated on this computer.")
                    : ((UiLang.IsArabic ? "اتفعّل على هذا الجهاز. ساري حتى " : "Activated on this computer. Active until ") + result.ExpiresAt + ".");
                MessageBox.Show(this, _status.Text, "Multisheet Builder",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // A rejection keeps the dialog open so another key can be tried, showing the
                // service's message or a default text.
                _status.ForeColor = Bad;
                _status.Text = string.IsNullOrEmpty(result.Message)
                    ? (UiLang.IsArabic ? "المفتاح مش مقبول." : "The key was not accepted.")
                    : result.Message;
            }
        }
        finally
        {
            Cursor = Cursors.Default;
            _activate.Enabled = true;
        }
    }

    /// <summary>Builds a clickable link that opens the given URL in the default browser.</summary>
    private static LinkLabel MakeLink(string text, string url, Point at)
    {
        LinkLabel link = new LinkLabel
        {
            Text = text, AutoSize = true, Location = at,
            LinkColor = Blue, ActiveLinkColor = Color.RoyalBlue, VisitedLinkColor = Blue
        };
        // UseShellExecute lets the URL open through the default browser handler; if starting it
        // throws, the user is told to open the address by hand.
        link.LinkClicked += (s, e) =>
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch
            {
                MessageBox.Show("Open " + url + " in your browser.", "Multisheet Builder",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        };
        return link;
    }
}
