/*
 * Builds a tabbed settings editor over one PlannerSettingsData object. Every control writes its
 * change straight into that object and then raises Edited. The helpers add a label and a control
 * to a two-column grid and set the initial value before attaching the handler, so building the
 * form writes nothing. The Colors tab keeps its day check boxes and color editors in arrays
 * indexed by day, so the reset buttons and a theme change can rewrite them later. The font tabs
 * hand the data's live style objects to FontEditor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DaldaNix;

namespace ResourceScheduler {
    sealed class SettingsEditor : UserControl {
        /// <summary>
        /// Value is edited in place by every control. Edited fires after each change has been
        /// written to it and carries no detail of what changed.
        /// </summary>
        internal readonly PlannerSettingsData Value; internal event Action Edited;
        public SettingsEditor(PlannerSettingsData value) { Value = value; Font = new Font("Segoe UI", 10f); ForeColor = SettingsTheme.Ink; BackColor = SettingsTheme.Canvas; Size = new Size(840, 550);
            var tabs = new SettingsTabs { Dock = DockStyle.Fill }; Controls.Add(tabs);
            var general = new TabPage("General") { AutoScroll = true }; tabs.TabPages.Add(general);
            var grid = new TableLayoutPanel { Dock = DockStyle.Top, Padding = new Padding(24), ColumnCount = 2, AutoSize = true };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            general.Controls.Add(grid);
            AddSection(grid, "APPEARANCE");
            grid.Controls.Add(new Label { Text = "Theme", AutoSize = true, Anchor = AnchorStyles.Left });
            var themeChoice = new ComboBox { Name = "Theme", DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            // SelectedItem is set before SelectedIndexChanged is subscribed further down, so
            // showing the current theme does not run resetTheme and wipe the stored colors.
            themeChoice.Items.AddRange(ControlThemes.Names); themeChoice.SelectedItem = value.Theme; grid.Controls.Add(themeChoice);
            grid.Controls.Add(new Label { Text = "Style", AutoSize = true, Anchor = AnchorStyles.Left });
            var styleChoice = new StyleChoice(value.SchedulerStyle); grid.Controls.Add(styleChoice);
            styleChoice.Changed += () => { value.SchedulerStyle = styleChoice.Value; Edited?.Invoke(); };
            AddCheck(grid, "Subtle 3D effect", value.Use3DBars, v => value.Use3DBars = v);
            AddCheck(grid, "Allow users to drag the divider", value.AllowSplitterDrag, v => value.AllowSplitterDrag = v);
            AddNumber(grid, "Default row height (pixels)", value.RowHeight, 24, 1000, v => value.RowHeight = v);
            AddNumber(grid, "Tree view width (pixels)", value.TreeWidth, 80, 20000, v => value.TreeWidth = v);
            AddNumber(grid, "Timeline width incl. scrollbar (pixels)", value.PlanWidth, 120, 20000, v => value.PlanWidth = v);
            AddSection(grid, "TEXT");
            AddText(grid, "Header text", value.HeaderText, v => value.HeaderText = v);
            AddText(grid, "Footer text", value.FooterText, v => value.FooterText = v);
            AddCheck(grid, "Use row colors in the tree view (off = white)", value.TreeViewUsesRowColors, v => value.TreeViewUsesRowColors = v);
            var colors = new TabPage("Colors") { AutoScroll = true }; tabs.TabPages.Add(colors);
            var cg = new TableLayoutPanel { Dock = DockStyle.Top, Padding = new Padding(24), ColumnCount = 2, AutoSize = true };
            colors.Controls.Add(cg);
            AddSection(cg, "HORIZONTAL · ROWS");
            var row1 = AddColor(cg, "Row color 1", value.RowColor, v => value.RowColor = v);
            var row2 = AddColor(cg, "Row color 2", value.AlternateRowColor, v => value.AlternateRowColor = v);
            var resetRows = SettingsTheme.Button("Reset row colors", false); cg.Controls.Add(resetRows); cg.SetColumnSpan(resetRows, 2);
            // ResetHorizontalColors changes the data, so the two editors are refreshed from it
            // afterwards. Assigning ColorEditor.Value only repaints and does not call back, so
            // nothing is written a second time.
            resetRows.Click += (s, e) => { value.ResetHorizontalColors(); row1.Value = value.RowColor; row2.Value = value.AlternateRowColor; Edited?.Invoke(); };
            AddSection(cg, "VERTICAL · DAYS");
            // Indexed by day number with Sunday at 0, matching the DayColors indexes and the two
            // arrays below.
            string[] names = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
            var dayChecks = new CheckBox[7]; var dayColors = new ColorEditor[7];
            // Rows are shown Monday first: display 0 maps to day 1 (Monday), display 5 to day 6
            // (Saturday), and display 6 to (6 + 1) % 7 = 0 (Sunday).
            for (int display = 0; display < 7; display++) {
                // day is declared inside the loop body, so each closure below captures its own
                // value rather than the shared counter.
                int day = (display + 1) % 7;
                var enabled = new CheckBox { Text = names[day], Checked = value.DayColors[day] != null, AutoSize = true, Anchor = AnchorStyles.Left };
                dayChecks[day] = enabled; cg.Controls.Add(enabled);
                // With no stored color the editor starts at 0xFFFFFF. A picked color is stored and
                // the box is checked so the data and the check box stay in step.
                var color = new ColorEditor(value.DayColors[day] ?? 0xFFFFFF, v => { value.DayColors[day] = v; enabled.Checked = true; Edited?.Invoke(); });
                dayColors[day] = color; color.Enabled = enabled.Checked; cg.Controls.Add(color);
                // Unchecking writes null, so the day loses its color, but the editor keeps its
                // last value. A day set to 0x00FFFF, then unchecked and checked again, gets
                // 0x00FFFF back.
                enabled.CheckedChanged += (s, e) => { color.Enabled = enabled.Checked; value.DayColors[day] = enabled.Checked ? color.Value : null; Edited?.Invoke(); };
            }
            AddSection(cg, "WEEKEND");
            var legacy = new CheckBox { Text = "Use weekend color when no day color is set", Checked = value.ShadeWeekends, AutoSize = true };
            cg.Controls.Add(legacy); cg.SetColumnSpan(legacy, 2);
            legacy.CheckedChanged += (s, e) => { value.ShadeWeekends = legacy.Checked; Edited?.Invoke(); };
            var weekendEditor = AddColor(cg, "Weekend color", value.WeekendColor, v => value.WeekendColor = v);
            var resetWeek = SettingsTheme.Button("Clear day colors", false); cg.Controls.Add(resetWeek); cg.SetColumnSpan(resetWeek, 2);
            // Unchecking a box fires its handler, which already nulls the day and raises Edited.
            // The explicit null covers boxes that were already unchecked, where CheckedChanged
            // does not fire. The editors are set to white so a later check starts from 0xFFFFFF.
            resetWeek.Click += (s, e) => {
                for (int day = 0; day < 7; day++) {
                    dayChecks[day].Checked = false; value.DayColors[day] = null; dayColors[day].Value = 0xFFFFFF;
                }
                // Setting legacy.Checked fires its handler when the box was checked; the direct
                // assignment also covers the case where it was not.
                legacy.Checked = false; value.ShadeWeekends = false; Edited?.Invoke();
            };
            // Shared by the theme combo box and the reset button. ResetThemeColors changes the
            // data first, then the row and weekend editors are refreshed from it. Unchecking each
            // day box nulls that day's color through the box's handler. The day editors take the
            // theme background converted to the OLE integer the editors use. Unchecking the
            // weekend box also turns ShadeWeekends off. Edited may fire several times in one
            // reset.
            Action resetTheme = () => {
                value.ResetThemeColors(); row1.Value = value.RowColor; row2.Value = value.AlternateRowColor;
                for (int day = 0; day < 7; day++) { dayChecks[day].Checked = false; dayColors[day].Value = ColorTranslator.ToOle(ControlThemes.Get(value.Theme).Background); }
                legacy.Checked = false; weekendEditor.Value = value.WeekendColor; Edited?.Invoke();
            };
            // The theme name must be stored before resetTheme runs, because resetTheme reads
            // value.Theme to pick the new background.
            themeChoice.SelectedIndexChanged += (s, e) => { value.Theme = (string)themeChoice.SelectedItem; resetTheme(); };
            var reset = SettingsTheme.Button("Reset theme colors", false); cg.Controls.Add(reset); cg.SetColumnSpan(reset, 2);
            reset.Click += (s, e) => resetTheme();
            var note = new Label { AutoSize = true, MaximumSize = new Size(640, 0), Text = "Check a day to choose its color. Unchecked = no day color. Day colors cover row colors only in the timeline. Holiday bands added through VBA remain separate. Remember to save the Access form afterwards." };
            cg.Controls.Add(note); cg.SetColumnSpan(note, 2);
            var interaction = new TabPage("Interaction") { AutoScroll = true }; tabs.TabPages.Add(interaction);
            var inc = new TableLayoutPanel { Dock = DockStyle.Top, Padding = new Padding(24), ColumnCount = 2, AutoSize = true };
            interaction.Controls.Add(inc);
            AddSection(inc, "MOVING AND RESIZING");
            AddCheck(inc, "Move bookings in time", value.AllowMoveInTime, v => value.AllowMoveInTime = v);
            AddCheck(inc, "Move bookings to another row", value.AllowMoveToOtherRow, v => value.AllowMoveToOtherRow = v);
            AddCheck(inc, "Resize bookings", value.AllowResize, v => value.AllowResize = v);
            AddCheck(inc, "Allow overlapping bookings", value.AllowOverlap, v => value.AllowOverlap = v);
            var p = new Label { AutoSize = true, MaximumSize = new Size(620, 0), Margin = new Padding(0, 20, 0, 0), Text = "These are the default mouse interaction settings. Rows and bookings can override permissions through VBA. A booking takes precedence over its row; a row takes precedence over its parent rows and the scheduler.\r\n\r\nOverlap: when disabled, a booking can only be moved or resized into an available time slot in the target row. Individual bookings can override this through VBA. Adjacent bookings are allowed.\r\n\r\nTime and row permissions are independent: if only moving between rows is allowed, dragging preserves the booking times. Changes through VBA remain possible." };
            inc.Controls.Add(p); inc.SetColumnSpan(p, 2);
            var fonts = new TabPage("Fonts");
            tabs.TabPages.Add(fonts);
            // Both editors get the data's own style objects, so font edits change the data
            // directly, and the FontEditor callback forwards Edited.
            fonts.Controls.Add(new FontEditor(new string[] { "Treeview", "Booking bars" }, new[] { value.ResourceFont, value.BookingFont }, () => Edited?.Invoke()) { Dock = DockStyle.Fill });
            var presets = new TabPage("Font1 – Font5");
            tabs.TabPages.Add(presets);
            presets.Controls.Add(new FontEditor(new string[] { "Font1", "Font2", "Font3", "Font4", "Font5" }, value.Presets, () => Edited?.Invoke()) { Dock = DockStyle.Fill });
            // Runs after all tabs are added, so every page, the font pages included, gets the
            // surface and ink colors.
            foreach (TabPage page in tabs.TabPages) { page.BackColor = SettingsTheme.Surface; page.ForeColor = SettingsTheme.Ink; }
        }
        /// <summary>
        /// A heading spans both columns, so the label that follows starts on a fresh row.
        /// </summary>
        void AddSection(TableLayoutPanel grid, string title) { var l = new Label { Text = title, AutoSize = true, ForeColor = SettingsTheme.Accent, Margin = new Padding(0, 14, 0, 12) }; grid.Controls.Add(l); grid.SetColumnSpan(l, 2); }
        /// <summary>
        /// Returns the editor so callers can refresh it later, as the row, weekend and theme resets
        /// do.
        /// </summary>
        ColorEditor AddColor(TableLayoutPanel grid, string label, int initial, Action<int> set) { grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }); var c = new ColorEditor(initial, v => { set(v); Edited?.Invoke(); }); grid.Controls.Add(c); return c; }
        /// <summary>
        /// TextChanged fires on every keystroke, so each typed character writes the whole text back
        /// and raises Edited.
        /// </summary>
        void AddText(TableLayoutPanel grid, string label, string initial, Action<string> set) { grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }); var b = new TextBox { Text = initial, Width = 330, Margin = new Padding(0, 7, 0, 7) }; grid.Controls.Add(b); b.TextChanged += (s, e) => { set(b.Text); Edited?.Invoke(); }; }
        void AddCheck(TableLayoutPanel grid, string label, bool initial, Action<bool> set) { var c = new CheckBox { Text = label, Checked = initial, AutoSize = true, Margin = new Padding(0, 10, 0, 10) }; grid.Controls.Add(c); grid.SetColumnSpan(c, 2); c.CheckedChanged += (s, e) => { set(c.Checked); Edited?.Invoke(); }; }
        /// <summary>
        /// In the initializer, Value is assigned after Minimum and Maximum. A stored value outside
        /// min..max makes NumericUpDown throw while the form is being built.
        /// </summary>
        void AddNumber(TableLayoutPanel grid, string label, int initial, int min, int max, Action<int> set) { grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 9, 0, 9) }); var n = new NumericUpDown { Minimum = min, Maximum = max, Value = initial, Width = 120, Margin = new Padding(0, 7, 0, 7), Anchor = AnchorStyles.Left }; grid.Controls.Add(n); n.ValueChanged += (s, e) => { set((int)n.Value); Edited?.Invoke(); }; }
    }
    /// <summary>
    /// Shows a swatch and a button that opens the standard color dialog. Values are OLE color
    /// integers as produced by ColorTranslator.ToOle.
    /// </summary>
    sealed class ColorEditor : FlowLayoutPanel {
        readonly Panel swatch = new Panel { Width = 210, Height = 30, BorderStyle = BorderStyle.FixedSingle, AccessibleName = "Selected color" };
        readonly Action<int> changed; int colorValue;
        /// <summary>
        /// Value is set last, after the swatch is added, through the property, so the constructor
        /// paints the swatch without calling changed.
        /// </summary>
        internal ColorEditor(int initial, Action<int> changed) { this.changed = changed; AutoSize = true; WrapContents = false; Margin = new Padding(0, 4, 0, 4); Controls.Add(swatch); var button = SettingsTheme.Button("Choose…", false); button.AccessibleName = "Choose color"; button.MinimumSize = new Size(86, 30); button.Margin = new Padding(8, 0, 0, 0); Controls.Add(button); button.Click += (s, e) => PickColor(); Value = initial; }
        /// <summary>
        /// changed runs only when the user confirms a color different from the current one;
        /// cancelling or picking the same color changes nothing. Value is updated first, so the
        /// callback and any handler it triggers can read the new color.
        /// </summary>
        void PickColor() { using (var dialog = new ColorDialog { Color = ColorTranslator.FromOle(Value), FullOpen = true }) if (dialog.ShowDialog(this) == DialogResult.OK) { int ole = ColorTranslator.ToOle(dialog.Color); if (ole != Value) { Value = ole; changed(Value); } } }
        /// <summary>
        /// Setting Value only stores and repaints and never calls changed. This is what lets the
        /// reset actions refresh editors without writing back to the data.
        /// </summary>
        internal int Value { get { return colorValue; } set { swatch.BackColor = ColorTranslator.FromOle(value); colorValue = value; } }
    }
}
