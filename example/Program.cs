/*
 * Opens a small window with two CustomProgressBar controls: a determinate one whose value follows
 * a 0 to 100 track bar, and an indeterminate one. A check box enables or disables both bars
 * together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DaltaDor.Bootstrapper.Controls;

namespace DaltaDor.Bootstrapper.Example;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();

        var form = new Form { Text = "CustomProgressBar example", ClientSize = new Size(240, 140) };
        var determinate = new CustomProgressBar { Location = new Point(20, 20), ProgressBarColor = Color.SeaGreen, TrackColor = Color.Honeydew };
        var trackBar = new TrackBar { Location = new Point(20, 44), Width = 200, Minimum = 0, Maximum = 100 };
        var indeterminate = new CustomProgressBar { Location = new Point(20, 92), ProgressBarColor = Color.RoyalBlue, TrackColor = Color.Lavender, Mode = CustomProgressBar.ProgressMode.Indeterminate };
        var enabled = new CheckBox { Location = new Point(20, 112), Text = "Enabled", Checked = true };

        trackBar.ValueChanged += (s, e) => determinate.Value = trackBar.Value;
        // The chained assignment gives indeterminate.Enabled the check box state, then copies that
        // same value to determinate.Enabled.
        enabled.CheckedChanged += (s, e) => determinate.Enabled = indeterminate.Enabled = enabled.Checked;

        form.Controls.AddRange(new Control[] { determinate, trackBar, indeterminate, enabled });
        Application.Run(form);
    }
}
