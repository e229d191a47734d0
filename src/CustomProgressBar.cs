/*
 * Draws a progress bar by hand: a track colour fills the whole control, and then either a fill for
 * the current value's share of Minimum..Maximum or three moving segments that keep going. A
 * WinForms timer moves a shared phase, animationProgress, through the range 0 to 1 and invalidates
 * the control on each tick. OnPaint reads the mode and that phase to pick what to draw.
 * UpdateTimerState runs the timer only while the handle exists, the mode is Indeterminate and the
 * control is visible and enabled. It is called again whenever one of those changes, and the
 * property setters repaint after each change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DaltaDor.Bootstrapper.Controls;

public class CustomProgressBar : UserControl
{
    /// <summary>
    /// The setters keep min &lt;= max and keep val between them. Minimum clamps itself to at least
    /// 0, but Maximum can pull min lower than that.
    /// </summary>
    private int min;
    private int max = 100;
    private int val;

    private Color barColor = Color.Azure;
    private Color trackColor = SystemColors.ControlDark;

    private ProgressMode mode = ProgressMode.Determinate;
    private readonly System.Windows.Forms.Timer animTimer;
    private int animationInterval = 16; // ~60 FPS
    /// <summary>
    /// The phase of the indeterminate animation, kept in [0, 1) by AnimTimer_Tick and offset for
    /// each of the three segments.
    /// </summary>
    private float animationProgress = 0f;
    private float animationSpeed = 0.02f;

    public CustomProgressBar()
    {
        // UserPaint and AllPaintingInWmPaint hand all drawing to OnPaint with no separate
        // background erase. OptimizedDoubleBuffer draws off-screen to avoid flicker, and
        // ResizeRedraw repaints on every size change.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

        DoubleBuffered = true;

        // The timer is only created here; UpdateTimerState decides when it runs.
        animTimer = new System.Windows.Forms.Timer { Interval = animationInterval };
        animTimer.Tick += AnimTimer_Tick;

        Size = new Size(200, 16);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Stopped before disposal so that no tick can call Invalidate on a control that is
            // being torn down.
            animTimer?.Stop();
            animTimer?.Dispose();
        }
        base.Dispose(disposing);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        Invalidate();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        UpdateTimerState();
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        UpdateTimerState();
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        base.OnEnabledChanged(e);
        UpdateTimerState();
        Invalidate();
    }

    private void UpdateTimerState()
    {
        // The timer is not started before the handle exists. OnHandleCreated calls this again once
        // the handle is created, and OnVisibleChanged once the control is shown.
        if (!IsHandleCreated)
            return;

        if (mode == ProgressMode.Indeterminate && Visible && Enabled)
        {
            // The interval is set again here so that a value changed while the timer was stopped
            // takes effect.
            animTimer.Interval = animationInterval;
            animTimer.Start();
        }
        else
        {
            animTimer.Stop();
        }
    }

    private void AnimTimer_Tick(object sender, EventArgs e)
    {
        // With the defaults (0.02 every 16 ms), a full cycle takes 50 ticks, about 0.8 s. Wrapping
        // subtracts 1 rather than resetting, so 0.99 + 0.02 becomes 0.01 and the motion stays
        // smooth.
        animationProgress += animationSpeed;
        if (animationProgress >= 1.0f)
        {
            animationProgress -= 1.0f;
        }
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // Draw background
        using (SolidBrush backgroundBrush = new SolidBrush(Enabled ? trackColor : ControlPaint.Light(trackColor)))
        {
            // A disabled control draws with lightened colours here and in both bar paths.
            g.FillRectangle(backgroundBrush, ClientRectangle);
        }

        if (mode == ProgressMode.Determinate)
        {
            DrawDeterminate(g);
        }
        else
        {
            DrawIndeterminate(g);
        }
    }

    private void DrawDeterminate(Graphics g)
    {
        int range = Math.Max(0, max - min);
        // For example, min 0, max 100, val 25 gives 0.25, and a 200 px bar fills 50 px. A zero
        // range draws no fill instead of dividing by zero.
        float percent = range == 0 ? 0 : (float)(val - min) / range;
        percent = Math.Max(0f, Math.Min(1f, percent));

        Rectangle barRect = ClientRectangle;
        // The cast truncates, so a fill of less than one pixel draws nothing.
        barRect.Width = (int)(barRect.Width * percent);
        using (SolidBrush barBrush = new SolidBrush(Enabled ? barColor : ControlPaint.Light(barColor)))
        {
            g.FillRectangle(barBrush, barRect);
        }
    }

    private void DrawIndeterminate(Graphics g)
    {
        int barWidth = Width;
        int barHeight = Height;

        if (barWidth <= 0 || barHeight <= 0)
            return;

        // Create multiple animated segments
        Color primaryColor = Enabled ? barColor : ControlPaint.Light(barColor);

        // Draw multiple segments that move independently
        for (int segment = 0; segment < 3; segment++)
        {
            // Offset each segment's animation phase for a "snake" effect
            float phaseOffset = segment * 0.33f;
            // The phases 0, 0.33 and 0.66 spread the segments about a third of a cycle apart. The
            // modulo keeps each one in [0, 1).
            float segmentProgress = (animationProgress + phaseOffset) % 1.0f;

            float segmentWidth = barWidth * 0.3f; // Each segment is 30% of bar width
            float totalTravel = barWidth + segmentWidth;
            // x runs from -segmentWidth to barWidth, so each segment slides in fully from the left
            // and leaves fully on the right. At 200 px wide, segmentWidth is 60 and travel is 260,
            // so progress 0.5 gives x = 70.
            float x = totalTravel * segmentProgress - segmentWidth;

            // Calculate segment opacity - fade in at start, fade out at end
            float segmentOpacity = 1.0f;
            // Opacity rises from 0 to 1 over the first 15% of the travel and falls back over the
            // last 15%. For example, progress 0.9 gives 0.1 / 0.15 ≈ 0.67.
            if (segmentProgress < 0.15f)
                segmentOpacity = segmentProgress / 0.15f;
            else if (segmentProgress > 0.85f)
                segmentOpacity = (1.0f - segmentProgress) / 0.15f;

            segmentOpacity = Math.Max(0f, Math.Min(1f, segmentOpacity));

            // Skips segments that lie wholly outside the bar.
            if (x + segmentWidth > 0 && x < barWidth)
            {
                float visibleStart = Math.Max(0, x);
                // This value is a width, not an end coordinate, because RectangleF takes a width.
                // It is the visible end less the visible start, so it trims the part of the segment
                // that lies past the left or the right edge.
                float visibleWidth = Math.Min(barWidth, x + segmentWidth) - visibleStart;

                if (visibleWidth > 0)
                {
                    RectangleF segmentRect = new RectangleF(visibleStart, 0, visibleWidth, barHeight);

                    // Faded edges and an opaque centre for the gradient
                    Color darkColor = Color.FromArgb((int)(segmentOpacity * 50), primaryColor.R, primaryColor.G, primaryColor.B);
                    // The alpha follows the fade, so the centre is fully opaque only in the middle
                    // part of the travel.
                    Color mainColor = Color.FromArgb((int)(segmentOpacity * 255), primaryColor.R, primaryColor.G, primaryColor.B);
                    Color lightColor = Color.FromArgb((int)(segmentOpacity * 50), primaryColor.R, primaryColor.G, primaryColor.B);

                    // Draw gradient effect across the visible segment
                    float gradientEnd = Math.Min(barWidth, x + segmentWidth);
                    // A gradient whose start and end points are nearly the same has no usable
                    // direction, so slivers one pixel wide or less are not filled.
                    if (gradientEnd > visibleStart + 1)
                    {
                        using (LinearGradientBrush gradientBrush = new LinearGradientBrush(
                            new PointF(visibleStart, 0),
                            new PointF(gradientEnd, 0),
                            darkColor, lightColor))
                        {
                            // The colour stops go from faint alpha (50) at both ends to the faded
                            // main alpha in the middle, so the edges blend into the track.
                            ColorBlend colorBlend = new ColorBlend(3);
                            colorBlend.Colors = new Color[] { darkColor, mainColor, lightColor };
                            colorBlend.Positions = new float[] { 0.0f, 0.5f, 1.0f };
                            gradientBrush.InterpolationColors = colorBlend;

                            g.FillRectangle(gradientBrush, segmentRect);
                        }
                    }

                    // Add subtle highlight on top for 3D effect
                    float highlightWidth = segmentWidth * 0.2f;
                    // The highlight is the middle 20% of the segment, clipped to the bar in the
                    // same way. It covers 10% to 40% of the height.
                    float highlightX = x + (segmentWidth - highlightWidth) / 2f;

                    if (highlightX + highlightWidth > 0 && highlightX < barWidth)
                    {
                        float hVisibleStart = Math.Max(0, highlightX);
                        float hVisibleWidth = Math.Min(barWidth, highlightX + highlightWidth) - hVisibleStart;

                        if (hVisibleWidth > 0)
                        {
                            RectangleF highlightRect = new RectangleF(hVisibleStart, barHeight * 0.1f, hVisibleWidth, barHeight * 0.3f);
                            // Each channel is lifted by 40 and capped at 255, so the highlight
                            // looks lighter than the segment.
                            using (SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(
                                (int)(segmentOpacity * 180),
                                Math.Min(255, primaryColor.R + 40),
                                Math.Min(255, primaryColor.G + 40),
                                Math.Min(255, primaryColor.B + 40))))
                            {
                                g.FillRectangle(highlightBrush, highlightRect);
                            }
                        }
                    }
                }
            }
        }
    }

    #region Public Properties

    [DefaultValue(typeof(Color), "Azure")]
    public Color ProgressBarColor
    {
        get => barColor;
        set
        {
            barColor = value;
            Invalidate();
        }
    }

    [DefaultValue(typeof(Color), "ControlDark")]
    public Color TrackColor
    {
        get => trackColor;
        set
        {
            trackColor = value;
            Invalidate();
        }
    }

    [DefaultValue(0)]
    public int Minimum
    {
        get => min;
        set
        {
            // A negative minimum becomes 0. A minimum above max raises max with it, and val is
            // pulled up into the new range.
            if (value < 0)
                value = 0;
            if (value > max)
                max = value;
            min = value;
            if (val < min)
                val = min;
            Invalidate();
        }
    }

    [DefaultValue(100)]
    public int Maximum
    {
        get => max;
        set
        {
            // Lowering Maximum below min drags min down with it; this setter does not clamp that
            // value at 0.
            if (value < min)
                min = value;
            max = value;
            if (val > max)
                val = max;
            Invalidate();
        }
    }

    [DefaultValue(0)]
    public int Value
    {
        get => val;
        set
        {
            // Invalidating only the strip between the old and new fill ends repaints the smallest
            // area. For example, at 200 px with range 100, going from 25 to 40 turns widths 50 and
            // 80 into a strip at X=50 that is 30 px wide. When both widths are equal, the whole
            // control is invalidated.
            int oldValue = val;
            if (value < min)
                val = min;
            else if (value > max)
                val = max;
            else
                val = value;

            if (mode == ProgressMode.Determinate)
            {
                // The range is floored at 1 here so the division stays defined; painting itself
                // treats a zero range as an empty bar.
                int range = Math.Max(1, max - min);
                Rectangle oldRect = ClientRectangle;
                Rectangle newRect = ClientRectangle;
                float newPercent = (float)(val - min) / range;
                float oldPercent = (float)(oldValue - min) / range;
                oldRect.Width = (int)(oldRect.Width * oldPercent);
                newRect.Width = (int)(newRect.Width * newPercent);

                Rectangle rect = new Rectangle
                {
                    X = Math.Min(oldRect.Width, newRect.Width),
                    Width = Math.Abs(oldRect.Width - newRect.Width),
                    Height = Height
                };

                if (rect.Width > 0)
                {
                    Invalidate(rect);
                }
                else
                {
                    Invalidate();
                }
            }
            else
            {
                Invalidate();
            }
        }
    }

    [DefaultValue(typeof(ProgressMode), "Determinate")]
    public ProgressMode Mode
    {
        get => mode;
        set
        {
            // Returns early when the mode is unchanged, so setting Indeterminate again does not
            // restart the animation.
            if (mode == value)
                return;
            mode = value;
            if (mode == ProgressMode.Indeterminate)
            {
                // Each switch to Indeterminate starts the segments from phase 0.
                animationProgress = 0f;
            }
            UpdateTimerState();
            Invalidate();
        }
    }

    [DefaultValue(0.02f)]
    public float AnimationSpeed
    {
        get => animationSpeed;
        // Clamped to 0.001–0.1 per tick, so one cycle takes between 10 and 1000 ticks.
        set => animationSpeed = Math.Max(0.001f, Math.Min(0.1f, value));
    }

    [DefaultValue(16)]
    public int AnimationInterval
    {
        get => animationInterval;
        set
        {
            // The interval is floored at 10 ms and applied to the timer at once, even while it is
            // running.
            animationInterval = Math.Max(10, value);
            animTimer.Interval = animationInterval;
        }
    }

    #endregion

    /// <summary>
    /// Selects between the value fill and the moving segments in OnPaint, and whether the timer
    /// runs.
    /// </summary>
    public enum ProgressMode
    {
        Determinate,    //Shows actual percentage
        Indeterminate    //Shows moving block
    }
}
