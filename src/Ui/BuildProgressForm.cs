/*
 * Shows a message label above a progress bar in a small fixed window; callers push each step
 * through UpdateProgress, which sets both and repaints at once.
 */
using System.Windows.Forms;

namespace GarroRen.Ui;

/// <summary>
/// Shown while the master drawing is built: the current step and a bar for the sheets done.
/// </summary>
public sealed class BuildProgressForm : Form
{
    private readonly Label _lblMessage;
    private readonly ProgressBar _progressBar;

    public BuildProgressForm()
    {
        Text = "Multisheet Builder";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        // With no control box the user cannot close the window from the title bar; closing it is
        // left to the caller.
        ControlBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new System.Drawing.Size(400, 90);

        _lblMessage = new Label
        {
            Left = 12,
            Top = 12,
            Width = 376,
            Height = 32
        };

        _progressBar = new ProgressBar
        {
            Left = 12,
            Top = 52,
            Width = 376,
            Height = 22
        };

        Controls.Add(_lblMessage);
        Controls.Add(_progressBar);
    }

    public void UpdateProgress(string message, int current, int total)
    {
        _lblMessage.Text = message;
        // Maximum is set before Value, and Value is clamped into 0..Maximum because ProgressBar
        // throws on an out-of-range Value. For example, total 0 gives Maximum 1, and current 7 of
        // total 5 shows 5.
        _progressBar.Maximum = total > 0 ? total : 1;
        _progressBar.Value = current < 0 ? 0 : current > _progressBar.Maximum ? _progressBar.Maximum : current;
        Refresh();
    }
}
