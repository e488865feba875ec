/*
 * Provides a date, time or date-range picker as a Windows Forms user control that COM hosts can
 * embed as an ActiveX control. Its state is a PickerSettings object, the selected value and, in
 * range mode, an end date. Each settings property edits a copy that ApplySettings validates,
 * renormalises the value against, applies and then announces through events. Typed text is parsed
 * on Enter or on validation, and the drop button opens a popup whose Applied callback writes the
 * choice back. SettingsData round-trips the settings as XML with events suppressed, and the
 * IPickerOleObject members forward by reflection to the framework's own OLE implementation.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace EvteVex
{
    [ComVisible(true), Guid("778B7475-B927-4F99-9B73-FE235E72165F"), ProgId("DaldaNix.DatePicker"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IUniformAutomation)), ComSourceInterfaces(typeof(IDatePickerEvents))]
    public sealed partial class DatePickerControl : UserControl, IDatePicker, ISpecifyPropertyPages, IPickerOleObject, ICustomQueryInterface, IDatePickerAppearance, IDatePickerChoices, IUniformAutomation, IControlStyle
    {
        /// <summary>
        /// The framework's IOleObject is an internal interface, so it is found by name and its
        /// mapping is cached once for ForwardOle. Mono's Control has no such interface: then both
        /// stay empty and forwarding fails.
        /// </summary>
        private static readonly Type FrameworkOleInterface = typeof(Control).GetInterfaces().SingleOrDefault(t => t.Name == "IOleObject");
        /// <summary>
        /// InterfaceMethods and TargetMethods are parallel arrays. ForwardOle finds a method's
        /// index by name in the first array and takes the implementing Control method at the same
        /// index from the second.
        /// </summary>
        private static readonly InterfaceMapping FrameworkOleMap = FrameworkOleInterface == null ? default(InterfaceMapping) : typeof(Control).GetInterfaceMap(FrameworkOleInterface);

        /// <summary>
        /// Only ever replaced as a whole by ApplySettings. Change and ApplySettings both work on
        /// copies, so an edit that fails validation leaves this instance untouched.
        /// </summary>
        private PickerSettings settings = new PickerSettings();
        /// <summary>
        /// The selected value, already normalised for the current mode. Null means empty and is
        /// exposed as DBNull through Value. In range mode it is the range start.
        /// </summary>
        private DateTime? value;
        /// <summary>
        /// Inclusive end of the range. It is null outside DateRange mode, and equals value when a
        /// single date is assigned in range mode.
        /// </summary>
        private DateTime? rangeEnd;
        private readonly TextBox input = new TextBox();
        private readonly Button drop = new Button();
        /// <summary>
        /// Shows an icon beside the text box while typed text fails to parse. It is cleared
        /// whenever a value is committed or Escape restores the text.
        /// </summary>
        private readonly ErrorProvider error;
        /// <summary>
        /// True only while SettingsData is being applied. It suppresses change events,
        /// commit-on-validation and OLE dirty marking.
        /// </summary>
        private bool loading;
        /// <summary>
        /// The open popup window, or null. At most one exists at a time, because OpenPicker
        /// reactivates an existing popup instead of building another.
        /// </summary>
        private Form popup;

        /// <summary>
        /// Supplies an owner window for dialogs, and for the popup when FindForm finds no managed
        /// Form.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        public event ValueChangedHandler ValueChanged;
        public event RangeChangedHandler RangeChanged;
        public event WeekSelectedHandler WeekSelected;
        public event ValidationFailedHandler ValidationFailed;

        /// <summary>
        /// Builds the text box and drop button and wires the keyboard, validation and context-menu
        /// handlers. It then calls RefreshAppearance so that the font, colours and text match the
        /// default settings before the first paint.
        /// </summary>
        public DatePickerControl()
        {
            // Scaling is off and the font is sized in pixels, so the fixed 260 by 36 default size
            // and the arithmetic in OnLayout are not rescaled by the host.
            AutoScaleMode = AutoScaleMode.None;
            Font = new Font("Segoe UI", 13.33F, FontStyle.Regular, GraphicsUnit.Pixel);
            Size = new Size(260, 36);
            MinimumSize = new Size(100, 28);
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);

            input.BorderStyle = BorderStyle.None;
            input.AccessibleName = "Date and time";
            input.TabIndex = 0;
            drop.Text = "▾";
            drop.AccessibleName = "Open date picker";
            drop.FlatStyle = FlatStyle.Flat;
            drop.FlatAppearance.BorderSize = 0;
            drop.TabIndex = 1;
            Controls.Add(input);
            Controls.Add(drop);
            error = new ErrorProvider { ContainerControl = this, BlinkStyle = ErrorBlinkStyle.NeverBlink };
            // Negative padding draws the error icon 18 pixels inside the text box instead of
            // beyond its right edge.
            error.SetIconPadding(input, -18);
            input.KeyDown += (s, e) =>
            {
                // F4 or Alt+Down opens the popup and Enter commits the typed text. Escape discards
                // edits by restoring the formatted value and clearing the error. SuppressKeyPress
                // keeps each of these keys from also reaching the text box.
                if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down)) { e.SuppressKeyPress = true; OpenPicker(); }
                else if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; CommitText(); }
                else if (e.KeyCode == Keys.Escape)
                {
                    input.Text = FormattedValue;
                    error.SetError(input, "");
                    e.SuppressKeyPress = true;
                }
            };
            // Cancelling keeps focus in the text box until the text parses or is restored. While
            // settings are loading, the check is skipped so that stale text cannot block the
            // restore.
            input.Validating += (s, e) => { if (!loading && !CommitText()) e.Cancel = true; };
            // Clicking the drop button with bad text must not trip the text box's validation and
            // cancel the click. OpenPicker runs CommitText itself and stays closed if the commit
            // fails.
            drop.CausesValidation = false;
            drop.Click += (s, e) => OpenPicker();
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Settings…", null, (s, e) => ShowSettings());
            menu.Items.Add("About…", null, (s, e) => AboutBox());
            ContextMenuStrip = menu;
            RefreshAppearance();
        }

        /// <summary>
        /// The button is a square as tall as the control minus the border, at least 24 pixels,
        /// pinned to the right. The text box fills the rest and is centred vertically. Example: a
        /// modern 260 by 36 control gets a 34-pixel button at x 225 and a text box at x 10 that is
        /// 260 - 34 - 24 = 202 pixels wide.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (input == null) return;
            int buttonSize = Math.Max(24, Height - 2), left = IsClassic ? 5 : 10;
            drop.SetBounds(Math.Max(1, Width - buttonSize - 1), 1, buttonSize, buttonSize);
            input.SetBounds(left, Math.Max(4, (Height - input.PreferredHeight) / 2), Math.Max(10, Width - buttonSize - (IsClassic ? 14 : 24)), input.PreferredHeight);
        }

        /// <summary>
        /// Classic style draws a sunken 3D frame, and modern style draws a one-pixel rectangle in
        /// the palette's edge colour. Width and height minus one keep the right and bottom lines
        /// inside the client area, clamped at zero for an empty control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (IsClassic)
            {
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
                return;
            }

            using (Pen p = new Pen(Palette.Get(settings).Edge))
                e.Graphics.DrawRectangle(p, 0, 0, Math.Max(0, Width - 1), Math.Max(0, Height - 1));
        }

        private Font inputAppearanceFont;

        /// <summary>
        /// Pushes the current settings into the child controls. A fresh Font is read on every call.
        /// If it equals the font in use, the new one is disposed. Otherwise it replaces the old
        /// font, which is disposed only after both children have switched, so no child is left
        /// holding a disposed font.
        /// </summary>
        private void RefreshAppearance()
        {
            Font nextFont = settings.ReadFont(false);
            if (inputAppearanceFont != null && inputAppearanceFont.Equals(nextFont))
                nextFont.Dispose();
            else
            {
                Font previousFont = inputAppearanceFont;
                inputAppearanceFont = nextFont;
                input.Font = drop.Font = inputAppearanceFont;
                previousFont?.Dispose();
            }
            // Classic style uses standard button rendering and the filled arrow. Modern style
            // keeps flat rendering and draws the arrow in the accent colour.
            drop.FlatStyle = IsClassic ? FlatStyle.Standard : FlatStyle.Flat;
            drop.Text = IsClassic ? "▼" : "▾";
            Palette palette = Palette.Get(settings);
            BackColor = input.BackColor = palette.Background;
            ForeColor = input.ForeColor = palette.Ink;
            drop.BackColor = palette.Header;
            drop.ForeColor = IsClassic ? palette.Ink : palette.Accent;
            // Rewriting the text drops any uncommitted typing, so every settings change also
            // discards text not yet entered.
            input.Text = FormattedValue;
            input.AccessibleName = settings.Mode == PickerMode.Time ? "Time" : "Date";
            // Layout and repaint are forced because the style changes the margins in OnLayout and
            // the border drawn by OnPaint.
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Typed as object so that COM callers get a Date or Null. An empty value reads as DBNull,
        /// and writing null or DBNull clears it. Any other type is rejected rather than parsed.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Value
        {
            get { return value.HasValue ? value.Value : DBNull.Value; }
            set
            {
                DateTime? next;
                if (value == null || value == DBNull.Value) next = null;
                else if (value is DateTime) next = (DateTime)value;
                else throw new ArgumentException("Value requires a VBA Date or Null. Use SetText for formatted text.");
                SetValue(next, true);
            }
        }

        /// <summary>Sets the selected value. For ranges, a Date sets a one-day range.</summary>
        public void SetValue(object value) { Value = value; }

        /// <summary>
        /// Normalises the date for the mode and checks it against the limits before any state
        /// changes, so an exception leaves value, range and text as they were. In range mode a
        /// single date becomes a one-day range with start and end equal. RangeChanged fires when
        /// either end moves. For example, going from a seven-day range to its own start day changes
        /// only the end, yet still raises it.
        /// </summary>
        internal void SetValue(DateTime? next, bool notify)
        {
            if (!next.HasValue && !settings.AllowNull) throw new ArgumentException("An empty value is not allowed.");
            if (next.HasValue)
            {
                next = Dates.Normalize(next.Value, settings.Mode);
                if (!Dates.Allowed(next.Value, settings)) throw new ArgumentOutOfRangeException("Value", "Date is outside the permitted range.");
            }
            bool changed = value != next, rangeChanged = Mode == PickerMode.DateRange ? (changed || rangeEnd != next) : false;
            value = next;
            rangeEnd = Mode == PickerMode.DateRange ? next : null;
            input.Text = FormattedValue;
            error.SetError(input, "");
            // Events are raised only after all state is updated, so handlers reading Value,
            // RangeStart or RangeEnd see the new values.
            if (changed && notify && !loading) RaiseValueChanged();
            if (rangeChanged && notify && !loading) RaiseRangeChanged();
        }

        [Browsable(false)] public bool HasValue { get { return value.HasValue; } }
        /// <summary>
        /// Also serves as the reference text for CommitText: text equal to it counts as unchanged
        /// and is not parsed again.
        /// </summary>
        [Browsable(false)] public string FormattedValue { get { return Mode == PickerMode.DateRange ? Dates.FormatRange(value, rangeEnd, settings) : Dates.Format(value, settings); } }
        /// <summary>
        /// Zero stands for no week, which covers an empty value or time-only mode.
        /// </summary>
        [Browsable(false)] public int WeekNumber { get { return value.HasValue && Mode != PickerMode.Time ? Dates.IsoWeek(value.Value) : 0; } }
        [Browsable(false)] public string Version { get { return "1.1.5.0"; } }

        [DefaultValue(PickerTheme.Turquoise)]
        public PickerTheme Theme { get { return settings.Theme; } set { Change(s => s.Theme = value); } }
        [DefaultValue(PickerMode.Date)]
        public PickerMode Mode { get { return settings.Mode; } set { Change(s => s.Mode = value); } }
        [DefaultValue(false)]
        public bool ShowTime { get { return Mode == PickerMode.DateTime || Mode == PickerMode.Time; } set { Mode = value ? PickerMode.DateTime : PickerMode.Date; } }
        [DefaultValue("dd-MM-yyyy")]
        public string DateFormat { get { return settings.DateFormat; } set { Change(s => s.DateFormat = Dates.NormalizeFormat(value)); } }
        [DefaultValue("en-GB"), TypeConverter(typeof(CultureNameConverter))]
        public string CultureName { get { return settings.CultureName; } set { Change(s => s.CultureName = value); } }
        [DefaultValue(true)]
        public bool ShowWeekNumbers { get { return settings.ShowWeekNumbers; } set { Change(s => s.ShowWeekNumbers = value); } }
        [DefaultValue(true)]
        public bool ShowShortcuts { get { return settings.ShowShortcuts; } set { Change(s => s.ShowShortcuts = value); } }
        [DefaultValue(true)]
        public bool AllowNull { get { return settings.AllowNull; } set { Change(s => s.AllowNull = value); } }
        [DefaultValue(5)]
        public int MinuteStep { get { return settings.MinuteStep; } set { Change(s => s.MinuteStep = value); } }
        public DateTime MinDate { get { return settings.MinDate; } set { Change(s => s.MinDate = value.Date); } }
        public DateTime MaxDate { get { return settings.MaxDate; } set { Change(s => s.MaxDate = value.Date); } }
        public bool YearsDescending { get { return settings.YearsDescending; } set { Change(s => s.YearsDescending = value); } }
        /// <summary>
        /// Colours are exchanged as OLE colour integers and converted with ColorTranslator on every
        /// get and set. The settings themselves hold Color values.
        /// </summary>
        public int AccentColor { get { return ColorTranslator.ToOle(settings.AccentColor); } set { Change(s => s.AccentColor = ColorTranslator.FromOle(value)); } }
        public int SelectionColor { get { return ColorTranslator.ToOle(settings.SelectionColor); } set { Change(s => s.SelectionColor = ColorTranslator.FromOle(value)); } }
        public int HeaderColor { get { return ColorTranslator.ToOle(settings.HeaderColor); } set { Change(s => s.HeaderColor = ColorTranslator.FromOle(value)); } }
        public int TextColor { get { return ColorTranslator.ToOle(settings.TextColor); } set { Change(s => s.TextColor = ColorTranslator.FromOle(value)); } }
        public int BorderColor { get { return ColorTranslator.ToOle(settings.BorderColor); } set { Change(s => s.BorderColor = ColorTranslator.FromOle(value)); } }
        public int MutedColor { get { return ColorTranslator.ToOle(settings.MutedColor); } set { Change(s => s.MutedColor = ColorTranslator.FromOle(value)); } }
        public int SidebarColor { get { return ColorTranslator.ToOle(settings.SidebarColor); } set { Change(s => s.SidebarColor = ColorTranslator.FromOle(value)); } }
        public int BackgroundColor { get { return ColorTranslator.ToOle(settings.BackgroundColor); } set { Change(s => s.BackgroundColor = ColorTranslator.FromOle(value)); } }
        public int SelectedTextColor { get { return ColorTranslator.ToOle(settings.SelectedTextColor); } set { Change(s => s.SelectedTextColor = ColorTranslator.FromOle(value)); } }
        public void ResetThemeColors() { Change(s => s.ResetThemeColors()); }

        /// <summary>
        /// Edits a copy so that ApplySettings can validate it and compare old with new. If the edit
        /// or the validation throws, the live settings are never touched.
        /// </summary>
        private void Change(Action<PickerSettings> change)
        {
            PickerSettings copy = settings.Copy();
            change(copy);
            ApplySettings(copy);
        }
        /// <summary>
        /// Returns a copy, so callers cannot alter the live settings without going through
        /// ApplySettings.
        /// </summary>
        internal PickerSettings ExportSettings() { return settings.Copy(); }
        /// <summary>
        /// Checks proposed settings against the current value before committing. The value is
        /// renormalised for the new mode and must fit the new limits, or the whole change is
        /// refused with an exception. An empty value under settings that forbid empty is replaced
        /// with today clamped into MinDate..MaxDate. For example, with MinDate in the future the
        /// value becomes MinDate, normalised for the mode.
        /// </summary>
        internal void ApplySettings(PickerSettings copy)
        {
            copy.Validate();
            DateTime? normalized = value.HasValue ? Dates.Normalize(value.Value, copy.Mode) : null;
            // Entering range mode from another mode turns the single value into a one-day range.
            // Staying in range mode keeps the existing end, and any other mode drops it.
            DateTime? normalizedEnd = copy.Mode == PickerMode.DateRange ? (settings.Mode == PickerMode.DateRange ? rangeEnd : normalized) : null;
            if (normalized.HasValue && (!Dates.Allowed(normalized.Value, copy) || normalizedEnd.HasValue && !Dates.Allowed(normalizedEnd.Value, copy)))
                throw new ArgumentException("Current value is outside the proposed limits.");
            if (!normalized.HasValue && !copy.AllowNull)
            {
                DateTime today = DateTime.Today;
                if (today < copy.MinDate) today = copy.MinDate;
                if (today > copy.MaxDate) today = copy.MaxDate;
                normalized = Dates.Normalize(today, copy.Mode);
                if (copy.Mode == PickerMode.DateRange) normalizedEnd = normalized;
            }
            // RangeChanged also fires whenever range mode is entered or left, even with the same
            // dates. In that case RangeStart and RangeEnd switch between dates and DBNull.
            bool changed = value != normalized, rangeChanged = (settings.Mode == PickerMode.DateRange || copy.Mode == PickerMode.DateRange) && (value != normalized || rangeEnd != normalizedEnd || settings.Mode != copy.Mode);
            // The open popup was built from the old settings, so it is closed before they are
            // replaced.
            ClosePicker();
            // A further copy is stored so that the caller's object is not shared with the control.
            settings = copy.Copy(); value = normalized; rangeEnd = normalizedEnd;
            RefreshAppearance();
            // Skipped while loading, because SettingsData is restoring data the host already
            // holds.
            if (!loading) { MarkOleSettingsDirty(); if (changed) RaiseValueChanged(); if (rangeChanged) RaiseRangeChanged(); }
        }

        [Browsable(false)] public object RangeStart { get { return Mode == PickerMode.DateRange && value.HasValue ? value.Value : DBNull.Value; } }
        [Browsable(false)] public object RangeEnd { get { return Mode == PickerMode.DateRange && rangeEnd.HasValue ? rangeEnd.Value : DBNull.Value; } }
        /// <summary>
        /// Inclusive count: a range whose end is six days after its start gives 6 + 1 = 7. Zero
        /// means the control is not in range mode or no range is set.
        /// </summary>
        [Browsable(false)] public int RangeDays { get { return Mode == PickerMode.DateRange && value.HasValue && rangeEnd.HasValue ? ((rangeEnd.Value - value.Value).Days + 1) : 0; } }

        /// <summary>Sets an inclusive range. Both dates must be inside the configured limits.</summary>
        public void SetRange(DateTime startDate, DateTime endDate)
        {
            // Time parts are dropped before the checks, so an end on the same day as the start but
            // at an earlier time is still an ordered one-day range.
            if (Mode != PickerMode.DateRange) throw new ArgumentException("Set Mode to DateRange before setting a range.");
            startDate = startDate.Date; endDate = endDate.Date;
            if (startDate > endDate || !Dates.Allowed(startDate, settings) || !Dates.Allowed(endDate, settings)) throw new ArgumentException("The range must be ordered and within MinDate and MaxDate.");
            // Unlike SetValue, this path does not call Dates.Normalize; only the date part of each
            // end is kept.
            bool changed = value != startDate, rangeChanged = changed || rangeEnd != endDate;
            value = startDate; rangeEnd = endDate; input.Text = FormattedValue; error.SetError(input, "");
            if (!loading) { if (changed) RaiseValueChanged(); if (rangeChanged) RaiseRangeChanged(); }
        }

        /// <summary>
        /// Moves the current range by the given number of periods as computed by Dates.ShiftRange,
        /// then applies it through SetRange, which rechecks the limits and raises the events.
        /// Returns false without any change when no range is set or Dates.ShiftRange declines.
        /// </summary>
        public bool ShiftRange(int periods)
        {
            // RangeDays is nonzero only in range mode with both ends set, which guarantees values
            // for the two .Value reads below.
            if (RangeDays == 0) return false;
            DateTime s, e;
            if (!Dates.ShiftRange(value.Value, rangeEnd.Value, periods, settings, out s, out e)) return false;
            SetRange(s, e);
            return true;
        }
        public void Clear() { SetValue(null, true); }
        /// <summary>
        /// Parses the text with the current settings and applies it through the same paths as
        /// programmatic calls. A parse failure raises ValidationFailed with the text (empty for
        /// null) and returns false instead of throwing. A parsed date outside the limits still
        /// throws from SetValue or SetRange.
        /// </summary>
        public bool SetText(string text)
        {
            DateTime? parsed;
            if (Mode == PickerMode.DateRange)
            {
                DateTime? end;
                if (!Dates.ParseRange(text, settings, out parsed, out end)) { RaiseValidationFailed(text ?? ""); return false; }
                // Relies on ParseRange giving an end whenever it gives a start. A parse with no
                // start clears the value.
                if (parsed.HasValue) SetRange(parsed.Value, end.Value); else Clear();
                return true;
            }
            if (!Dates.Parse(text, settings, out parsed)) { RaiseValidationFailed(text ?? ""); return false; }
            SetValue(parsed, true);
            return true;
        }
        /// <summary>
        /// Returns true without parsing when the text still shows the formatted value, so leaving
        /// untouched text does nothing. On failure the icon shows the expected pattern. For
        /// example, with the default format in DateTime mode it shows "Enter a valid value:
        /// dd-MM-yyyy HH:mm".
        /// </summary>
        private bool CommitText()
        {
            if (input.Text == FormattedValue) return true;
            if (SetText(input.Text)) { error.SetError(input, ""); return true; }
            error.SetError(input, "Enter a valid value: " + (Mode == PickerMode.Time ? "HH:mm" : DateFormat) + (Mode == PickerMode.DateTime ? " HH:mm" : ""));
            return false;
        }

        /// <summary>
        /// A call while the popup is open only brings it forward. Pending typed text is committed
        /// first, and a disabled control or unparsable text keeps the popup closed. The wait cursor
        /// covers building the window and is restored in finally even if that throws.
        /// </summary>
        public void OpenPicker()
        {
            if (popup != null) { popup.Activate(); return; }
            if (!Enabled || !CommitText()) return;
            Cursor previousCursor = Cursor.Current;
            bool previousWaitCursor = UseWaitCursor;
            try { UseWaitCursor = true; Cursor.Current = Cursors.WaitCursor; OpenPickerWindow(); }
            finally { UseWaitCursor = previousWaitCursor; Cursor.Current = previousCursor; }
        }

        /// <summary>
        /// Builds the popup from the current settings, value and range end, places it next to the
        /// control, and shows it modelessly, owned by the host window. Losing activation closes it.
        /// Applied, Cancelled and Escape all go through ClosePicker and return focus to the text
        /// box.
        /// </summary>
        private void OpenPickerWindow()
        {
            PickerPanel content = new PickerPanel(settings, value, rangeEnd);
            Form window = new Form
            {
                Text = "TorteVik Tools · Date Picker", FormBorderStyle = FormBorderStyle.FixedSingle, ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual, MinimizeBox = false, MaximizeBox = false, AutoScaleMode = AutoScaleMode.None, KeyPreview = true,
                Icon = DaldaNix.Branding.WindowIcon
            };
            window.Controls.Add(content);
            window.ClientSize = content.Size;
            // Assigned before the window is shown, so that OpenPicker's reactivation check and
            // ClosePicker already see it.
            popup = window;
            content.Applied += (d, week) =>
            {
                // In range mode a chosen start is paired with the panel's RangeEnd. A null pick,
                // or any other mode, goes through SetValue, which may clear the value.
                if (Mode == PickerMode.DateRange && d.HasValue) SetRange(d.Value, content.RangeEnd.Value);
                else SetValue(d, true);
                ClosePicker();
                // WeekSelected fires after the popup closes. It reports the week's first day, the
                // day six days later (so a week starting on day 3 ends on day 9), and the ISO week
                // number of the first day.
                if (week.HasValue) RaiseWeekSelected(week.Value, week.Value.AddDays(6), Dates.IsoWeek(week.Value));
                input.Focus();
            };
            content.Cancelled += () => { ClosePicker(); input.Focus(); };
            window.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) { ClosePicker(); input.Focus(); } };
            // Clicking elsewhere closes the popup. The IsDisposed check covers deactivation
            // arriving after ClosePicker has already disposed the window.
            window.Deactivate += (s, e) => { if (!window.IsDisposed) window.Close(); };
            // Clears popup only if it still refers to this window, so a late close of an older
            // window cannot drop a newer popup.
            window.FormClosed += (s, e) => { if (popup == window) popup = null; window.Dispose(); };
            // Starts at the control's bottom-left in screen coordinates, is clamped horizontally
            // into the working area, and flips above the control if it would run past the bottom.
            // Example: with a working-area bottom of 1040, a control whose bottom is at y 900 and
            // a 300-pixel popup, 900 + 300 > 1040, so the popup goes to the control's top minus
            // 300.
            Point location = PointToScreen(new Point(0, Height));
            Rectangle bounds = Screen.FromPoint(location).WorkingArea;
            location.X = Math.Max(bounds.Left, Math.Min(location.X, bounds.Right - window.Width));
            if (location.Y + window.Height > bounds.Bottom) location.Y = Math.Max(bounds.Top, PointToScreen(Point.Empty).Y - window.Height);
            window.Location = location;
            // The owner is the containing Form's handle, or the active window when there is no
            // managed Form.
            window.Show(new NativeWindowOwner(FindForm()?.Handle ?? GetActiveWindow()));
        }
        /// <summary>
        /// Clears the field before closing, so the FormClosed handler and any reentrant call see no
        /// popup. With nothing open it does nothing.
        /// </summary>
        public void ClosePicker()
        {
            Form window = popup; popup = null;
            if (window != null && !window.IsDisposed) { window.Close(); window.Dispose(); }
        }

        public void ShowSettings() { EditSettings(true); }
        /// <summary>
        /// Closes the popup first because the dialog changes the settings the popup was built from.
        /// persist decides whether the host is asked to save the control after OK.
        /// </summary>
        internal void EditSettings(bool persist)
        {
            ClosePicker();
            using (SettingsDialog dialog = new SettingsDialog(this))
                if (dialog.ShowDialog(new NativeWindowOwner(GetActiveWindow())) == DialogResult.OK)
                {
                    // The dialog's OK has applied the settings already, refusals and all.
                    if (persist) SaveOleSettings();
                }
        }
        public void AboutBox()
        {
            DaldaNix.Branding.ShowAbout(new NativeWindowOwner(GetActiveWindow()), "Date Picker", "Date, time and ISO week selection. Ten colour themes. Built for Access developers.", GetType().Assembly.GetName().Version);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string SettingsData
        {
            // Serialises the settings with XmlSerializer. When either font differs from the
            // default text, both font strings are appended as extra child elements of the root,
            // and the setter reads them back separately. With both fonts at the default, the plain
            // serialised XML is returned unchanged.
            get
            {
                using (StringWriter text = new StringWriter())
                {
                    new System.Xml.Serialization.XmlSerializer(typeof(PickerSettings)).Serialize(text, settings);
                    if (settings.InputFontData == "Segoe UI, 10pt" && settings.PopupFontData == "Segoe UI, 10pt") return text.ToString();
                    var document = new XmlDocument { XmlResolver = null };
                    document.LoadXml(text.ToString());
                    foreach (string name in new[] { "InputFontData", "PopupFontData" })
                    {
                        XmlElement element = document.CreateElement(name);
                        element.InnerText = name == "InputFontData" ? settings.InputFontData : settings.PopupFontData;
                        document.DocumentElement.AppendChild(element);
                    }
                    using (StringWriter output = new StringWriter()) { document.Save(output); return output.ToString(); }
                }
            }
            set
            {
                // An empty string is ignored and keeps the current settings.
                if (string.IsNullOrEmpty(value)) return;
                var document = new XmlDocument { XmlResolver = null };
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are prohibited, there is no resolver, and input is capped at 16 × 1024 =
                // 16384 characters before deserialising.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit; readerSettings.XmlResolver = null; readerSettings.MaxCharactersInDocument = 16 * 1024;
                using (StringReader text = new StringReader(value)) using (XmlReader reader = XmlReader.Create(text, readerSettings)) document.Load(reader);
                PickerSettings restored;
                using (XmlNodeReader reader = new XmlNodeReader(document)) restored = (PickerSettings)new System.Xml.Serialization.XmlSerializer(typeof(PickerSettings)).Deserialize(reader);
                // Missing font elements fall back to the default font text, which also covers XML
                // written without them.
                restored.InputFontData = document.DocumentElement["InputFontData"]?.InnerText ?? "Segoe UI, 10pt";
                restored.PopupFontData = document.DocumentElement["PopupFontData"]?.InnerText ?? "Segoe UI, 10pt";
                // ApplySettings runs with loading set, so no change events or dirty marking occur.
                // finally clears the flag even when the restored settings are refused.
                loading = true;
                try { ApplySettings(restored); }
                finally { loading = false; }
            }
        }
        /// <summary>
        /// Always true, so hosts persist SettingsData even when it matches the defaults.
        /// </summary>
        public bool ShouldSerializeSettingsData() { return true; }
        /// <summary>
        /// Returns a default PageList, so a host asking for property pages gets none from here.
        /// </summary>
        void ISpecifyPropertyPages.GetPages(out PageList pages) { pages = default(PageList); }

        protected override void Dispose(bool disposing)
        {
            // The popup, error provider and context menu are released before the base class
            // disposes the children.
            if (disposing) { ClosePicker(); if (error != null) error.Dispose(); if (ContextMenuStrip != null) ContextMenuStrip.Dispose(); }
            base.Dispose(disposing);
            // The appearance font is disposed only after base.Dispose, once the child controls
            // using it are gone.
            if (disposing) inputAppearanceFont?.Dispose();
        }

        /// <summary>
        /// Acts only when Control reports itself as an ActiveX instance. It then reaches the
        /// framework's private ActiveX state by reflection, sets the bit whose index is held in the
        /// static isDirty field, and calls ViewChanged on the same object.
        /// </summary>
        internal void MarkOleSettingsDirty()
        {
            const BindingFlags hostFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // The pattern is false when the property is missing or not true, so outside ActiveX
            // hosting the method returns at once.
            if (!(typeof(Control).GetProperty("IsActiveX", hostFlags)?.GetValue(this, null) is true)) return;
            object activeXControl = typeof(Control).GetProperty("ActiveXInstance", hostFlags).GetValue(this, null);
            Type activeXType = activeXControl.GetType();
            FieldInfo stateField = activeXType.GetField("activeXState", hostFlags);
            object state = stateField.GetValue(activeXControl);
            int dirtyFlag = (int)activeXType.GetField("isDirty", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // BitVector32 is a struct, so the modified copy must be written back with SetValue for
            // the change to take effect.
            var bits = (BitVector32)state; bits[dirtyFlag] = true; stateField.SetValue(activeXControl, bits);
            activeXType.GetMethod("ViewChanged", hostFlags).Invoke(activeXControl, null);
        }
        /// <summary>
        /// Asks the container's client site to save the object, calling SaveObject through the
        /// field's declared type. Does nothing outside ActiveX hosting or when there is no client
        /// site.
        /// </summary>
        internal void SaveOleSettings()
        {
            const BindingFlags hostFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (!(typeof(Control).GetProperty("IsActiveX", hostFlags)?.GetValue(this, null) is true)) return;
            object activeXControl = typeof(Control).GetProperty("ActiveXInstance", hostFlags).GetValue(this, null);
            FieldInfo siteField = activeXControl.GetType().GetField("clientSite", hostFlags);
            object site = siteField.GetValue(activeXControl);
            if (site != null) siteField.FieldType.GetMethod("SaveObject").Invoke(site, null);
        }

        /// <summary>
        /// Answers queries for IPickerOleObject and ISpecifyPropertyPages with this object's own
        /// implementations. Ignore mode stops the runtime from calling back into this method while
        /// it builds the pointer. Every other interface falls through to default handling.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            if (iid == typeof(IPickerOleObject).GUID) { pointer = Marshal.GetComInterfaceForObject(this, typeof(IPickerOleObject), CustomQueryInterfaceMode.Ignore); return CustomQueryInterfaceResult.Handled; }
            if (iid == typeof(ISpecifyPropertyPages).GUID) { pointer = Marshal.GetComInterfaceForObject(this, typeof(ISpecifyPropertyPages), CustomQueryInterfaceMode.Ignore); return CustomQueryInterfaceResult.Handled; }
            return CustomQueryInterfaceResult.NotHandled;
        }
        /// <summary>
        /// Converts a raw pointer argument into the type the framework method expects. A null
        /// pointer gives null, IntPtr parameters pass through unchanged, interfaces and object
        /// become runtime-callable wrappers, and anything else is copied out as a structure.
        /// </summary>
        private static object ReadNative(IntPtr p, Type type) { if (p == IntPtr.Zero) return null; if (type == typeof(IntPtr)) return p; if (type.IsInterface || type == typeof(object)) return Marshal.GetObjectForIUnknown(p); return Marshal.PtrToStructure(p, type); }
        /// <summary>
        /// The reverse, for output slots. It writes an int, a CoTaskMem Unicode string pointer, or
        /// a COM interface pointer into the caller's memory, or copies a structure into it. A null
        /// string or object is written as a null pointer.
        /// </summary>
        private static void WriteNative(IntPtr p, object value, Type type)
        {
            if (type == typeof(int)) Marshal.WriteInt32(p, (int)value);
            else if (type == typeof(string)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni((string)value));
            else if (type.IsInterface || type == typeof(object)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : (type == typeof(object) ? Marshal.GetIUnknownForObject(value) : Marshal.GetComInterfaceForObject(value, type)));
            else Marshal.StructureToPtr(value, p, false);
        }
        /// <summary>
        /// Calls the framework's implementation of an OLE method by name. Pointer arguments are
        /// unmarshalled for non-pointer parameters. By-ref parameters start as null and are written
        /// back through the native pointers after the call, and GetExtent's size structure is
        /// copied back even though it is passed by value. Any exception, unwrapped from
        /// TargetInvocationException, becomes its HRESULT.
        /// </summary>
        private int ForwardOle(string name, params object[] native)
        {
            try
            {
                int idx = Array.FindIndex(FrameworkOleMap.InterfaceMethods, (MethodInfo m) => m.Name == name); MethodInfo target = FrameworkOleMap.TargetMethods[idx]; ParameterInfo[] parameters = target.GetParameters(); object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++) { Type t = parameters[i].ParameterType; if (t.IsByRef) args[i] = null; else args[i] = native[i] is IntPtr && t != typeof(IntPtr) ? ReadNative((IntPtr)native[i], t) : native[i]; }
                object result = target.Invoke(this, args);
                for (int i = 0; i < args.Length; i++) { Type t = parameters[i].ParameterType; if (t.IsByRef) WriteNative((IntPtr)native[i], args[i], t.GetElementType()); else if (name == "GetExtent" && i == 1) WriteNative((IntPtr)native[i], args[i], t); }
                // GetClientSite returns the site as its result, so the site is written to the
                // caller's pointer and S_OK (zero) is returned.
                if (name == "GetClientSite") { WriteNative((IntPtr)native[0], result, target.ReturnType); return 0; }
                return result is int ? (int)result : 0;
            }
            catch (Exception ex) { return Marshal.GetHRForException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
        }
        int IPickerOleObject.SetClientSite(IntPtr p) { return ForwardOle("SetClientSite", p); } int IPickerOleObject.GetClientSite(IntPtr p) { return ForwardOle("GetClientSite", p); } int IPickerOleObject.SetHostNames(string a, string b) { return ForwardOle("SetHostNames", a, b); } int IPickerOleObject.Close(int n) { return ForwardOle("Close", n); }
        int IPickerOleObject.SetMoniker(int n, IntPtr p) { return ForwardOle("SetMoniker", n, p); } int IPickerOleObject.GetMoniker(int a, int b, IntPtr p) { return ForwardOle("GetMoniker", a, b, p); } int IPickerOleObject.InitFromData(IntPtr p, int a, int b) { return ForwardOle("InitFromData", p, a, b); }
        int IPickerOleObject.GetClipboardData(int n, IntPtr p) { return ForwardOle("GetClipboardData", n, p); }
        /// <summary>
        /// Verb -7 is the standard OLE properties verb. It opens the settings dialog with saving,
        /// and its exceptions become HRESULTs as in ForwardOle. Every other verb is forwarded.
        /// </summary>
        int IPickerOleObject.DoVerb(int verb, IntPtr msg, IntPtr site, int index, IntPtr parent, IntPtr rect) { if (verb == -7) { try { EditSettings(true); return 0; } catch (Exception ex) { return Marshal.GetHRForException(ex); } } return ForwardOle("DoVerb", verb, msg, site, index, parent, rect); }
        int IPickerOleObject.EnumVerbs(IntPtr p) { return ForwardOle("EnumVerbs", p); } int IPickerOleObject.OleUpdate() { return ForwardOle("OleUpdate"); } int IPickerOleObject.IsUpToDate() { return ForwardOle("IsUpToDate"); }
        int IPickerOleObject.GetUserClassID(IntPtr p) { return ForwardOle("GetUserClassID", p); } int IPickerOleObject.GetUserType(int n, IntPtr p) { return ForwardOle("GetUserType", n, p); }
        /// <summary>
        /// Clears the host's in-place active and visible bits around the forwarded call and
        /// restores their earlier values in finally. The state is reread first so that other bits
        /// changed by the call are kept, and each change is written back because BitVector32 is a
        /// value type.
        /// </summary>
        int IPickerOleObject.SetExtent(int n, IntPtr p) { const BindingFlags hostFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic; object host = typeof(Control).GetProperty("ActiveXInstance", hostFlags).GetValue(this, null); Type hostType = host.GetType(); FieldInfo stateField = hostType.GetField("activeXState", hostFlags); int activeFlag = (int)hostType.GetField("inPlaceActive", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); int visibleFlag = (int)hostType.GetField("inPlaceVisible", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); var bits = (BitVector32)stateField.GetValue(host); bool wasActive = bits[activeFlag], wasVisible = bits[visibleFlag]; bits[activeFlag] = false; bits[visibleFlag] = false; stateField.SetValue(host, bits); try { return ForwardOle("SetExtent", n, p); } finally { bits = (BitVector32)stateField.GetValue(host); bits[activeFlag] = wasActive; bits[visibleFlag] = wasVisible; stateField.SetValue(host, bits); } }
        int IPickerOleObject.GetExtent(int n, IntPtr p) { return ForwardOle("GetExtent", n, p); } int IPickerOleObject.Advise(IntPtr p, IntPtr c) { return ForwardOle("Advise", p, c); } int IPickerOleObject.Unadvise(int n) { return ForwardOle("Unadvise", n); }
        int IPickerOleObject.EnumAdvise(IntPtr p) { return ForwardOle("EnumAdvise", p); } int IPickerOleObject.GetMiscStatus(int n, IntPtr p) { return ForwardOle("GetMiscStatus", n, p); } int IPickerOleObject.SetColorScheme(IntPtr p) { return ForwardOle("SetColorScheme", p); }
        [Browsable(false), DefaultValue("Modern"), Category("Appearance"), TypeConverter(typeof(PickerStyleConverter))]
        public string PickerStyle { get { return settings.PickerStyle; } set { Change(s => s.PickerStyle = NormalizePickerStyle(value)); } }
        /// <summary>
        /// Accepts either name in any letter case and returns its canonical spelling, so IsClassic
        /// can use exact equality. Anything else, including null, throws.
        /// </summary>
        internal static string NormalizePickerStyle(string value) { if (string.Equals(value, "Modern", StringComparison.OrdinalIgnoreCase)) return "Modern"; if (string.Equals(value, "Classic", StringComparison.OrdinalIgnoreCase)) return "Classic"; throw new ArgumentException("PickerStyle must be Modern or Classic."); }
        private bool IsClassic { get { return settings.PickerStyle == "Classic"; } }
        /// <summary>
        /// 0x8000FFFF is E_UNEXPECTED. It is treated as an unhandled host event only when the
        /// target is a COM object.
        /// </summary>
        internal static bool IsUnhandledHostEvent(COMException error, bool comTarget) { return comTarget && error.ErrorCode == unchecked((int)0x8000FFFF); }
        /// <summary>
        /// Calls one sink; only an unhandled host event from a COM sink is swallowed.
        /// </summary>
        private static void NotifyPickerSink(Delegate sink, Action call)
        {
            try { call(); }
            catch (COMException error) when (IsUnhandledHostEvent(error, sink.Target != null && Marshal.IsComObject(sink.Target))) { }
        }
        /// <summary>
        /// Each sink is called separately, so a swallowed failure in one still lets the rest run.
        /// Value is read inside the call, so every sink sees the value current at that moment.
        /// </summary>
        private void RaiseValueChanged() { ValueChangedHandler handler = ValueChanged; if (handler == null) return; foreach (ValueChangedHandler sink in handler.GetInvocationList()) NotifyPickerSink(sink, () => sink(Value)); }
        private void RaiseRangeChanged() { RangeChangedHandler handler = RangeChanged; if (handler == null) return; foreach (RangeChangedHandler sink in handler.GetInvocationList()) NotifyPickerSink(sink, () => sink(RangeStart, RangeEnd)); }
        private void RaiseWeekSelected(DateTime start, DateTime end, int week) { WeekSelectedHandler handler = WeekSelected; if (handler == null) return; foreach (WeekSelectedHandler sink in handler.GetInvocationList()) NotifyPickerSink(sink, () => sink(start, end, week)); }
        private void RaiseValidationFailed(string text) { ValidationFailedHandler handler = ValidationFailed; if (handler == null) return; foreach (ValidationFailedHandler sink in handler.GetInvocationList()) NotifyPickerSink(sink, () => sink(text)); }

        /// <summary>
        /// An exception that the captured notification recognises as a disconnected host is dropped
        /// after Forget; any other exception propagates.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            var viewNotification = DaldaNix.ActiveXViewNotifications.Capture(this);
            try { base.OnInvalidated(e); }
            catch (Exception error) when (viewNotification.IsDisconnected(error)) { viewNotification.Forget(); }
        }

        /// <summary>
        /// Typed enum view of PickerStyle for automation clients, converted by name in both
        /// directions, so setting it passes the same validation.
        /// </summary>
        DatePickerStyleChoice IDatePickerChoices.Style
        {
            get { return DaldaNix.AutomationChoices.Read<DatePickerStyleChoice>(PickerStyle); }
            set { PickerStyle = DaldaNix.AutomationChoices.Name(value); }
        }
        /// <summary>
        /// The slashes are quoted so they stay literal instead of becoming the culture's date
        /// separator. A value outside the defined presets throws.
        /// </summary>
        void IDatePickerChoices.ApplyDateFormatPreset(DateFormatPreset value)
        {
            switch (value)
            {
                case DateFormatPreset.DayMonthYearDash: DateFormat = "dd-MM-yyyy"; break;
                case DateFormatPreset.DayMonthYearSlash: DateFormat = "dd'/'MM'/'yyyy"; break;
                case DateFormatPreset.YearMonthDayDash: DateFormat = "yyyy-MM-dd"; break;
                case DateFormatPreset.MonthDayYearSlash: DateFormat = "MM'/'dd'/'yyyy"; break;
                case DateFormatPreset.DayMonthNameYear: DateFormat = "dd MMMM yyyy"; break;
                default: throw new ArgumentOutOfRangeException(nameof(value), value, "Choose a defined DateFormatPreset.");
            }
        }
        /// <summary>
        /// Each preset sets CultureName, which passes through Change and ApplySettings like any
        /// other setting.
        /// </summary>
        void IDatePickerChoices.ApplyCulturePreset(DateCulturePreset value)
        {
            switch (value)
            {
                case DateCulturePreset.EnglishUnitedKingdom: CultureName = "en-GB"; break;
                case DateCulturePreset.DutchNetherlands: CultureName = "nl-NL"; break;
                case DateCulturePreset.EnglishUnitedStates: CultureName = "en-US"; break;
                case DateCulturePreset.GermanGermany: CultureName = "de-DE"; break;
                case DateCulturePreset.FrenchFrance: CultureName = "fr-FR"; break;
                default: throw new ArgumentOutOfRangeException(nameof(value), value, "Choose a defined DateCulturePreset.");
            }
        }
        /// <summary>
        /// Alias of PickerStyle. It is hidden from designer serialisation so the value is stored
        /// only once.
        /// </summary>
        [DefaultValue("Modern"), Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Style { get { return PickerStyle; } set { PickerStyle = value; } }
    }
}
