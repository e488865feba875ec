/*
 * Builds the shared WinForms branding pieces: colours that follow high contrast, a painted logo
 * control, a header panel that the About dialog reuses, and a footer notice. It also holds a
 * reflection helper that records a control's ActiveX view-change sink, so a caller can recognise
 * COM disconnection errors raised along that path and detach the sink. A settings palette, a
 * button factory and an owner-drawn tab control complete it. Colours are computed on every
 * property read, so a switch into or out of high contrast shows on the next paint. ShowAbout
 * builds a modal dialog, then resizes and recentres it once it is on screen.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DaldaNix
{
    internal static class Branding
    {
        internal const string Company = "Northwind Software";
        const string EarlyAlphaText = "Early Alpha version - Unregistered";

        /// <summary>
        /// Returns a clone, so the icon stays usable after the resource stream and the temporary
        /// Icon built from it are disposed by the using blocks.
        /// </summary>
        static Icon LoadWindowIcon()
        {
            using (Stream stream = typeof(Branding).Assembly.GetManifestResourceStream("DaldaNix.Icon"))
            using (Icon embedded = new Icon(stream)) return (Icon)embedded.Clone();
        }

        /// <summary>
        /// Loaded once during static initialisation, and the About dialog assigns this same
        /// instance, so disposing it would break every later use.
        /// </summary>
        internal static readonly Icon WindowIcon = LoadWindowIcon();

        /// <summary>
        /// High contrast is checked on each read, so the palette falls back to system colours
        /// whenever it is on.
        /// </summary>
        internal static Color Ink { get { return SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(25, 48, 66); } }
        internal static Color Accent { get { return SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(0, 139, 139); } }
        /// <summary>
        /// Chooses a light red on dark backgrounds (brightness below 0.5) and a dark red otherwise,
        /// so the notice stays readable; for example, a black footer with brightness 0 gets
        /// LightCoral.
        /// </summary>
        internal static Color EarlyAlphaInk(Color background)
        {
            return background.GetBrightness() < .5f ? Color.LightCoral : Color.Firebrick;
        }

        /// <summary>
        /// Draws the notice right-aligned and vertically centred in the footer, cut with an
        /// ellipsis when too narrow, and returns the text's full width so a caller can reserve that
        /// much space.
        /// </summary>
        internal static int DrawEarlyAlphaNotice(Graphics graphics, Rectangle footer, Color background)
        {
            // An empty or negative rectangle draws nothing and reports a width of 0.
            if (footer.Width <= 0 || footer.Height <= 0) return 0;
            // A new font is made on each call and released in the finally block, even when drawing
            // throws.
            Font font = new Font("Segoe UI", 7.5f, FontStyle.Bold);
            try
            {
                TextRenderer.DrawText(graphics, EarlyAlphaText, font, footer, EarlyAlphaInk(background),
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
                    TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis |
                    TextFormatFlags.PreserveGraphicsClipping);
                // Measuring against Size.Empty sets no limit, so the width returned is that of the
                // whole text, even when the drawn copy was cut short.
                return TextRenderer.MeasureText(graphics, EarlyAlphaText, font, Size.Empty,
                    TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding).Width;
            }
            finally { font.Dispose(); }
        }

        /// <summary>
        /// Lays out a two-column table: a fixed 76-pixel column holds the 56-pixel mark plus its
        /// 16-pixel right margin, and the second column takes the rest for the stacked labels.
        /// </summary>
        internal static Control Header(string product, string subtitle, Action about = null)
        {
            TableLayoutPanel header = new TableLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(24, 18, 24, 18),
                BackColor = SystemColors.Window
            };
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 76));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            BrandMark mark = new BrandMark { Size = new Size(56, 56), Margin = new Padding(0, 4, 16, 0) };
            header.Controls.Add(mark, 0, 0);

            FlowLayoutPanel textPanel = new FlowLayoutPanel
            {
                AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown,
                WrapContents = false, Margin = Padding.Empty
            };
            textPanel.Controls.Add(new Label { Text = Company, AutoSize = true, Font = new Font("Segoe UI", 11, FontStyle.Bold), ForeColor = Accent, Margin = new Padding(0, 0, 0, 3) });
            textPanel.Controls.Add(new Label { Text = product, AutoSize = true, Font = new Font("Segoe UI", 19, FontStyle.Bold), ForeColor = Ink, Margin = new Padding(0, 0, 0, 5) });
            textPanel.Controls.Add(new Label { Text = subtitle, AutoSize = true, ForeColor = Ink, Margin = Padding.Empty });
            // The About link appears only when a callback is passed, and clicking it calls that
            // callback.
            if (about != null)
            {
                LinkLabel aboutLink = new LinkLabel { Text = "About…", AutoSize = true, LinkColor = Accent, ActiveLinkColor = Ink, Margin = new Padding(0, 8, 0, 0) };
                aboutLink.LinkClicked += delegate { about(); };
                textPanel.Controls.Add(aboutLink);
            }
            header.Controls.Add(textPanel, 1, 0);
            return header;
        }

        /// <summary>
        /// Shows a modal dialog that is disposed, together with its child controls, once ShowDialog
        /// returns.
        /// </summary>
        internal static void ShowAbout(IWin32Window owner, string product, string description, Version version)
        {
            using (Form dialog = new Form
            {
                Text = "About — " + product, AutoScaleMode = AutoScaleMode.Font, Font = new Font("Segoe UI", 10),
                ShowIcon = true, Icon = WindowIcon,
                ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                ClientSize = new Size(570, 420), BackColor = SystemColors.Window
            })
            {
                FlowLayoutPanel content = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown,
                    WrapContents = false, Padding = new Padding(24, 12, 24, 12)
                };
                content.Controls.Add(new Label
                {
                    Text = description, AutoSize = true, MaximumSize = new Size(510, 0),
                    ForeColor = Ink, Margin = new Padding(0, 0, 0, 14)
                });
                // Reports the process bitness: an 8-byte IntPtr gives "64-bits" and a 4-byte one
                // gives "32-bits".
                content.Controls.Add(new Label { Text = "Version " + version + "  ·  " + IntPtr.Size * 8 + "-bits", AutoSize = true, ForeColor = Ink });

                FlowLayoutPanel footer = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom, Height = 64, FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(16, 10, 16, 10), BackColor = SystemColors.Control
                };
                Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Size = new Size(110, 36), FlatStyle = FlatStyle.Flat, BackColor = Accent, ForeColor = SystemColors.HighlightText };
                close.FlatAppearance.BorderSize = 0;
                footer.Controls.Add(close);

                Control header = Header(product, "Tools for Access developers.", null);
                // The order of adding matters for docking: WinForms docks from the last-added
                // control backwards, so the footer takes the bottom and the header the top before
                // the Fill content gets what is left.
                dialog.Controls.Add(content);
                dialog.Controls.Add(header);
                dialog.Controls.Add(footer);
                // The Close button serves as both accept and cancel, so Enter and Escape both
                // dismiss the dialog.
                dialog.AcceptButton = close;
                dialog.CancelButton = close;
                dialog.Shown += delegate
                {
                    // Re-measure before centering so the content fits between
                    // header and footer without running past the screen bottom.
                    dialog.PerformLayout();
                    Rectangle screen = Screen.FromControl(dialog).WorkingArea;
                    int chrome = header.Height + footer.Height;
                    // The wanted height is the header plus the footer, plus the content's
                    // preferred height at its current width, plus 24; with a 120-pixel header, a
                    // 64-pixel footer and 300 pixels of content, that is 508.
                    int wanted = chrome + content.GetPreferredSize(new Size(content.ClientSize.Width, 0)).Height + 24;
                    int previousHeight = dialog.Height;
                    // Only ever grows the client area, and caps it at the working-area height less
                    // the window frame and 24. For example, with 420 current, 508 wanted, a 1040
                    // screen and a 39-pixel frame, the cap is 977 and the result is 508. Max(1, …)
                    // keeps the height positive on very small screens.
                    dialog.ClientSize = new Size(dialog.ClientSize.Width,
                        Math.Min(Math.Max(dialog.ClientSize.Height, wanted), Math.Max(1, screen.Height - (dialog.Height - dialog.ClientSize.Height) - 24)));
                    // Moves the window up by half of its growth so it stays centred, then clamps
                    // it so the bottom stays inside the working area; if both limits cannot be
                    // met, the screen-top limit wins.
                    dialog.Top = Math.Max(screen.Top, Math.Min(screen.Bottom - dialog.Height,
                        dialog.Top - (dialog.Height - previousHeight) / 2));
                };
                dialog.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// Paints the logo on a 64-unit design grid scaled to the control's size; ResizeRedraw repaints
    /// it on every resize, and double buffering keeps it from flickering.
    /// </summary>
    internal sealed class BrandMark : Control
    {
        internal BrandMark()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw, true);
            AccessibleName = "Northwind Software logo";
            TabStop = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // Saving and restoring the state keeps the scale transform and the smoothing mode from
            // affecting later painting on the same Graphics, even if drawing throws.
            GraphicsState state = g.Save();
            try
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // For example, a 56-pixel control gives a scale of 0.875, so the design point 64
                // lands at 56.
                g.ScaleTransform(Width / 64f, Height / 64f);
                using (Pen bracket = new Pen(Branding.Ink, 4))
                {
                    bracket.StartCap = bracket.EndCap = LineCap.Round;
                    bracket.LineJoin = LineJoin.Round;
                    // The two brackets mirror each other about x = 32, with round caps and joins.
                    g.DrawLines(bracket, new[] { new PointF(13, 13), new PointF(5, 13), new PointF(5, 51), new PointF(13, 51) });
                    g.DrawLines(bracket, new[] { new PointF(51, 13), new PointF(59, 13), new PointF(59, 51), new PointF(51, 51) });
                }

                using (SolidBrush fill = new SolidBrush(Branding.Accent))
                {
                    // A rectangle with an ellipse at the top and bottom forms one body with
                    // rounded ends, spanning 11 to 53 on the design grid.
                    g.FillRectangle(fill, 19, 18, 26, 28);
                    g.FillEllipse(fill, 19, 39, 26, 14);
                    g.FillEllipse(fill, 19, 11, 26, 14);
                }
                // The seams are drawn in the control's own BackColor, so they read as gaps; arcs
                // from 0 to 180 degrees trace the lower half of each ellipse because y grows
                // downward.
                using (Pen seam = new Pen(BackColor, 2))
                {
                    g.DrawArc(seam, 19, 11, 26, 14, 0, 180);
                    g.DrawArc(seam, 19, 24, 26, 14, 0, 180);
                    g.DrawArc(seam, 19, 37, 26, 14, 0, 180);
                }
                // The badge square overlaps the body's lower left; its pixel-unit font is scaled
                // by the same transform, and the text box sits half a unit higher to centre the
                // letter visually.
                using (SolidBrush badge = new SolidBrush(SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(0, 103, 103)))
                using (Font letter = new Font("Segoe UI", 11.5f, FontStyle.Bold, GraphicsUnit.Pixel))
                using (StringFormat centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.FillRectangle(badge, 15, 32, 14, 14);
                    g.DrawString("C", letter, Brushes.White, new RectangleF(15, 31.5f, 14, 14), centered);
                }
            }
            finally { g.Restore(state); }
        }
    }

    internal static class ActiveXViewNotifications
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// These reflect on non-public WinForms members; where they are missing, as under Mono, they
        /// stay null and no control counts as ActiveX hosted.
        /// </summary>
        static readonly PropertyInfo ActiveX = typeof(Control).GetProperty("ActiveXInstance", Flags);
        static readonly PropertyInfo IsActiveX = typeof(Control).GetProperty("IsActiveX", Flags);
        static readonly FieldInfo ViewSink = typeof(Control).GetNestedType("ActiveXImpl", BindingFlags.NonPublic)?.GetField("viewAdviseSink", Flags);

        /// <summary>
        /// Holds the control's ActiveX instance and the sink that instance had when it was
        /// captured.
        /// </summary>
        internal struct Notification
        {
            readonly object active;
            internal readonly object Sink;

            internal Notification(object active, object sink) { this.active = active; Sink = sink; }

            /// <summary>
            /// Returns false when no sink was captured. Otherwise the error must be an
            /// InvalidComObjectException, or a COMException carrying one of two HRESULTs, and its
            /// stack must include ViewChanged or ViewChangedInternal declared on the type that owns
            /// the sink field.
            /// </summary>
            internal bool IsDisconnected(Exception error)
            {
                if (Sink == null) return false;
                if (!(error is InvalidComObjectException || (error is COMException &&
                    (error.HResult == unchecked((int)0x80010108) || error.HResult == unchecked((int)0x800401FD))))) return false;
                // Only react when the failure came through the view-change
                // notification path; other COM failures stay visible.
                foreach (StackFrame frame in new StackTrace(error).GetFrames() ?? new StackFrame[0])
                {
                    MethodBase method = frame.GetMethod();
                    if (method != null && method.DeclaringType == ViewSink.DeclaringType &&
                        (method.Name == "ViewChanged" || method.Name == "ViewChangedInternal")) return true;
                }
                return false;
            }

            /// <summary>
            /// Clears the field only while it still holds the captured sink, so a sink attached
            /// after the capture is left in place.
            /// </summary>
            internal void Forget()
            {
                if (ViewSink.GetValue(active) == Sink) ViewSink.SetValue(active, null);
            }
        }

        internal static Notification Capture(Control control)
        {
            // The pattern "is true" treats both a missing property and a non-bool value as not
            // ActiveX; in that case both fields stay null and IsDisconnected always returns false.
            object active = IsActiveX?.GetValue(control, null) is true ? ActiveX.GetValue(control, null) : null;
            return new Notification(active, active == null ? null : ViewSink.GetValue(active));
        }
    }

    internal static class SettingsTheme
    {
        internal static Color Ink { get { return SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(32, 48, 65); } }
        internal static Color Muted { get { return SystemInformation.HighContrast ? SystemColors.WindowText : Color.FromArgb(96, 111, 126); } }
        internal static Color Accent { get { return SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(0, 139, 139); } }
        internal static Color Surface { get { return SystemColors.Window; } }
        internal static Color Canvas { get { return SystemInformation.HighContrast ? SystemColors.Control : Color.FromArgb(244, 247, 250); } }

        /// <summary>
        /// A primary button is filled with the accent and has no border; any other button uses the
        /// surface colour with a 1-pixel border. AutoSize grows either one past its 100×34 minimum.
        /// </summary>
        internal static Button Button(string text, bool primary = false)
        {
            Button button = new Button
            {
                Text = text, AutoSize = true, MinimumSize = new Size(100, 34), Padding = new Padding(12, 4, 12, 4),
                FlatStyle = FlatStyle.Flat,
                BackColor = primary ? Accent : Surface, ForeColor = primary ? SystemColors.HighlightText : Ink,
                Cursor = Cursors.Hand, UseVisualStyleBackColor = false, Margin = new Padding(4, 6, 4, 6)
            };
            button.FlatAppearance.BorderSize = primary ? 0 : 1;
            button.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 222);
            return button;
        }
    }

    internal sealed class SettingsTabs : TabControl
    {
        internal SettingsTabs()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            SizeMode = TabSizeMode.Fixed;
            ItemSize = new Size(146, 40);
            Padding = new Point(12, 8);
        }

        /// <summary>
        /// Owner drawing with fixed 146×40 tabs means this method paints every tab by itself.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            bool selected = e.Index == SelectedIndex;
            using (SolidBrush fill = new SolidBrush(selected ? SettingsTheme.Surface : SettingsTheme.Canvas))
                e.Graphics.FillRectangle(fill, e.Bounds);
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, e.Bounds,
                selected ? SettingsTheme.Accent : SettingsTheme.Muted, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            // The selected tab gets a 3-pixel accent bar inset 12 pixels on each side; a 146-pixel
            // tab gives a 122-pixel bar.
            if (selected)
            {
                using (SolidBrush mark = new SolidBrush(SettingsTheme.Accent))
                    e.Graphics.FillRectangle(mark, e.Bounds.Left + 12, e.Bounds.Bottom - 3, e.Bounds.Width - 24, 3);
            }
            // The focus rectangle is drawn only on the selected tab while the control has focus,
            // inset 5 pixels horizontally and 6 vertically.
            if (Focused && selected) ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(e.Bounds, -5, -6));
        }
    }
}
