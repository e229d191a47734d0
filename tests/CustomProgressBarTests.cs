/*
 * Tests CustomProgressBar by drawing it into a bitmap and reading row 12, one ARGB value per
 * column. Render and Row supply those pixels, Near compares colors with a tolerance, and Changes
 * pumps messages to tell whether the animation moves the picture. Two tests reach private members
 * by reflection: the tick handler and the timer field.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DaltaDor.Bootstrapper.Controls.Tests;

// One class only: xunit runs classes in parallel, and Windows Forms wants one UI thread.
public class CustomProgressBarTests
{
    private static Bitmap Render(CustomProgressBar bar)
    {
        var bitmap = new Bitmap(bar.Width, bar.Height);
        // DrawToBitmap paints the control without showing it on a form, so most tests never create
        // a window.
        bar.DrawToBitmap(bitmap, new Rectangle(0, 0, bar.Width, bar.Height));
        return bitmap;
    }

    private static int[] Row(CustomProgressBar bar)
    {
        using var bitmap = Render(bar);
        return Enumerable.Range(0, bar.Width).Select(x => bitmap.GetPixel(x, 12).ToArgb()).ToArray();
    }

    private static bool Near(Color expected, int argb)
    {
        Color actual = Color.FromArgb(argb);
        // Each color channel must differ by less than 24, so shades close to the expected color
        // still match; alpha is ignored.
        return Math.Abs(expected.R - actual.R) < 24 && Math.Abs(expected.G - actual.G) < 24 && Math.Abs(expected.B - actual.B) < 24;
    }

    // Pumps the message loop, so that the timer ticks, until the bar's picture changes or the time is up.
    private static bool Changes(CustomProgressBar bar, int milliseconds)
    {
        int[] before = Row(bar);
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            if (!Row(bar).SequenceEqual(before))
                return true;
            Thread.Sleep(10);
        }
        return false;
    }

    [Fact]
    public void DeterminateFillFollowsValueWithinTheRange()
    {
        using var bar = new CustomProgressBar { ProgressBarColor = Color.Blue, Value = 25 };
        // With Value 25, the fill must reach column 49 and stop before column 50.
        Assert.Equal(Color.Blue.ToArgb(), Row(bar)[49]);
        Assert.NotEqual(Color.Blue.ToArgb(), Row(bar)[50]);

        bar.Value = 150;
        Assert.Equal(100, bar.Value);
        // Setting Minimum above Maximum drags Maximum and Value up to it; the next step checks the
        // same thing in the downward direction.
        bar.Minimum = 120;
        Assert.Equal((120, 120), (bar.Maximum, bar.Value));
        bar.Maximum = 50;
        Assert.Equal((50, 50), (bar.Minimum, bar.Value));
        bar.Minimum = -5;
        Assert.Equal(0, bar.Minimum);
        // With Minimum and Maximum both 50 the range is empty, and no fill may be drawn even
        // though Value equals Maximum.
        bar.Minimum = 50;
        Assert.NotEqual(Color.Blue.ToArgb(), Row(bar)[1]);
    }

    [Fact]
    public void IndeterminateDrawsTwoSegmentsAtPhaseZero()
    {
        using var bar = new CustomProgressBar { ProgressBarColor = Color.Blue, Mode = CustomProgressBar.ProgressMode.Indeterminate };
        int[] row = Row(bar);
        Assert.True(Near(Color.Blue, row[56]) && Near(Color.Blue, row[142]));
        // Columns 5, 95 and 195 must share one color, the track beside and between the two
        // segments.
        Assert.Equal(row[195], row[5]);
        Assert.Equal(row[195], row[95]);
    }

    [Fact]
    public void SegmentEnteringFromTheLeftStopsAtItsEnd()
    {
        using var bar = new CustomProgressBar { TrackColor = Color.Red, Mode = CustomProgressBar.ProgressMode.Indeterminate, AnimationSpeed = 0.1f };
        // Calls the private tick handler once, so the phase advances by AnimationSpeed without a
        // running message loop.
        typeof(CustomProgressBar).GetMethod("AnimTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { null, EventArgs.Empty });
        // At phase 0.1 the first segment covers x 0..26 and the next starts at about 52.
        Assert.Equal(Color.Red.ToArgb(), Row(bar)[40]);
    }

    [Fact]
    public void IndeterminateAnimatesOnlyWhileShownEnabledAndVisible()
    {
        using var form = new Form();
        var bar = new CustomProgressBar { Mode = CustomProgressBar.ProgressMode.Indeterminate };
        form.Controls.Add(bar);
        form.Show();
        // Ten seconds are allowed for the first change; proving that nothing changes needs only
        // half a second.
        Assert.True(Changes(bar, 10000));

        bar.Enabled = false;
        Assert.False(Changes(bar, 500));
        bar.Enabled = true;
        bar.Visible = false;
        Assert.False(Changes(bar, 500));
        bar.Visible = true;
        // A determinate picture stays the same whether the timer runs or not, so the timer itself is read.
        bar.Mode = CustomProgressBar.ProgressMode.Determinate;
        var timer = (System.Windows.Forms.Timer)typeof(CustomProgressBar).GetField("animTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
        Assert.False(timer.Enabled);

        // A bar added to a form that is already shown must start animating by itself.
        var added = new CustomProgressBar { Mode = CustomProgressBar.ProgressMode.Indeterminate };
        form.Controls.Add(added);
        Assert.True(Changes(added, 10000));

        bar.AnimationSpeed = 1f;
        // AnimationSpeed is held between 0.001 and 0.1, and AnimationInterval has a floor of 10.
        Assert.Equal(0.1f, bar.AnimationSpeed);
        bar.AnimationSpeed = 0f;
        Assert.Equal(0.001f, bar.AnimationSpeed);
        bar.AnimationInterval = 1;
        Assert.Equal(10, bar.AnimationInterval);
    }

    [Fact]
    public void DisabledBarPaintsItsFillAndTrackLighter()
    {
        using var bar = new CustomProgressBar { ProgressBarColor = Color.Blue, TrackColor = Color.Red, BackColor = Color.Lime, Value = 50 };
        Assert.Equal(Color.Red.ToArgb(), Row(bar)[150]);
        bar.Enabled = false;
        int[] row = Row(bar);
        // When disabled, the fill and the track must use exactly ControlPaint.Light of their
        // colors.
        Assert.Equal(ControlPaint.Light(Color.Blue).ToArgb(), row[10]);
        Assert.Equal(ControlPaint.Light(Color.Red).ToArgb(), row[150]);
    }
}
