/*
 * Builds a fixed-size modal form that edits one KanbanSettings object in place. Each editor writes
 * its new value into that object as soon as it changes, and ShowColors repaints the colour
 * swatches from it. The rows sit in a scrolling two-column table, one label and one editor per
 * row. OK and Cancel close the form with their DialogResult, and the caller reads the edited
 * settings from Value.
 */
using System.Drawing;
using System.Windows.Forms;
using DaldaNix;

namespace TorteVikKanban
{
    /// <summary>
    /// The board's settings form in the family's look: theme, style, the colours, card height,
    /// AllowMove and AllowReorder, on a copy of the board's settings that the board applies after
    /// OK.
    /// </summary>
    internal sealed class KanbanSettingsDialog : Form
    {
        /// <summary>
        /// Taken once from board.CurrentSettings and shared by every handler below. Only the reset
        /// button replaces part of it, its Colors array; the object itself stays the same.
        /// </summary>
        private readonly KanbanSettings value;
        private readonly ComboBox theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        /// <summary>
        /// The bounds come from the same constants ValidateCardHeight checks, so the spinner cannot
        /// produce a height outside 40 to 400.
        /// </summary>
        private readonly NumericUpDown cardHeight = new NumericUpDown { Minimum = KanbanSettings.MinCardHeight, Maximum = KanbanSettings.MaxCardHeight, Width = 80 };
        private readonly CheckBox allowMove = new CheckBox { Text = "Cards can be dragged to another column", AutoSize = true };
        private readonly CheckBox allowReorder = new CheckBox { Text = "Cards can be reordered inside a column", AutoSize = true };
        private readonly Button[] swatches = new Button[KanbanSettings.ColorNames.Length];

        internal KanbanSettings Value { get { return value; } }

        internal KanbanSettingsDialog(KanbanControl board)
        {
            value = board.CurrentSettings;
            Text = "Kanban Board — Settings"; ShowIcon = true; Icon = Branding.WindowIcon; StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false; MaximizeBox = false; ShowInTaskbar = false; Font = new Font("Segoe UI", 10); ForeColor = SettingsTheme.Ink; BackColor = SettingsTheme.Canvas;
            FormBorderStyle = FormBorderStyle.FixedDialog; ClientSize = new Size(620, 680);
            var header = Branding.Header("Kanban Board", "Settings · Appearance, colors and moves", board.AboutBox);

            var rows = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(24, 12, 24, 12), BackColor = SettingsTheme.Surface, AutoScroll = true };
            theme.Items.AddRange(ControlThemes.Names);
            // The selection is set before the handler below is attached, so loading the current
            // theme neither writes back nor repaints.
            theme.SelectedItem = value.Theme;
            // Swatches without an override take their colour from the theme, so a theme change has
            // to repaint them.
            theme.SelectedIndexChanged += (s, e) => { value.Theme = (string)theme.SelectedItem; ShowColors(); };
            var style = new StyleChoice(value.Style);
            style.Changed += () => value.Style = style.Value;
            // As with the theme, the value is loaded before ValueChanged is subscribed, so loading
            // does not write it back.
            cardHeight.Value = value.CardHeight;
            cardHeight.ValueChanged += (s, e) => value.CardHeight = (int)cardHeight.Value;
            allowMove.Checked = value.AllowMove; allowMove.CheckedChanged += (s, e) => value.AllowMove = allowMove.Checked;
            allowReorder.Checked = value.AllowReorder; allowReorder.CheckedChanged += (s, e) => value.AllowReorder = allowReorder.Checked;
            AddRow(rows, "Theme", theme);
            AddRow(rows, "Style", style);
            AddRow(rows, "Card height", cardHeight);
            AddRow(rows, "Moves", allowMove);
            AddRow(rows, "", allowReorder);
            for (int i = 0; i < swatches.Length; i++)
            {
                // A fresh copy for each pass. The loop variable is shared by every lambda and is 8
                // when the loop ends, so without the copy every Click handler would use index 8.
                int index = i;
                swatches[i] = new Button { Width = 120, Height = 28, FlatStyle = FlatStyle.Flat, AccessibleName = KanbanSettings.ColorNames[i] + " color" };
                swatches[i].Click += (s, e) =>
                {
                    // The picker opens on the colour now in effect for the slot, whether that is
                    // the override or the theme colour. Only OK stores a value, as an OLE integer.
                    using (var dialog = new ColorDialog { Color = value.Color(index), FullOpen = true })
                        if (dialog.ShowDialog(this) == DialogResult.OK) { value.Colors[index] = ColorTranslator.ToOle(dialog.Color); ShowColors(); }
                };
                AddRow(rows, KanbanSettings.ColorNames[i] + " color", swatches[i]);
            }
            var reset = SettingsTheme.Button("Reset theme colors");
            // A new all-null array of the same length makes Color fall back to the theme for all
            // eight slots.
            reset.Click += (s, e) => { value.Colors = new int?[KanbanSettings.ColorNames.Length]; ShowColors(); };
            AddRow(rows, "", reset);
            ShowColors();

            var footer = new Panel { Dock = DockStyle.Bottom, Height = 76, Padding = new Padding(20, 10, 20, 10), BackColor = SettingsTheme.Canvas };
            var actions = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 255, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
            var cancel = SettingsTheme.Button("Cancel"); cancel.DialogResult = DialogResult.Cancel;
            var ok = SettingsTheme.Button("OK", true); ok.DialogResult = DialogResult.OK;
            // The panel flows right to left, so OK, added first, sits rightmost with Cancel to its
            // left.
            actions.Controls.Add(ok); actions.Controls.Add(cancel); footer.Controls.Add(actions);
            footer.Controls.Add(new Label { Text = "Remember to save the Access form afterwards.", AutoSize = true, ForeColor = SettingsTheme.Muted, Location = new Point(24, 27) });
            // WinForms docks the controls added last first, so the footer claims its strip before
            // the Fill table takes what space remains.
            Controls.Add(rows); Controls.Add(header); Controls.Add(footer);
            // Enter and Escape press these buttons, and their DialogResult closes the modal form.
            AcceptButton = ok; CancelButton = cancel;
        }

        /// <summary>
        /// Each call fills one row of the two-column table. An empty label lets an editor continue
        /// the group above it, as for AllowReorder and the reset button.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string label, Control editor)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(0, 8, 16, 0) });
            table.Controls.Add(editor);
        }

        /// <summary>Each swatch shows its colour, and says whether the theme supplies it.</summary>
        private void ShowColors()
        {
            for (int i = 0; i < swatches.Length; i++)
            {
                Color color = value.Color(i);
                swatches[i].BackColor = color;
                // Text contrast follows the swatch. A colour with brightness 0.3 gets white text,
                // one with 0.7 gets black.
                swatches[i].ForeColor = color.GetBrightness() < .5f ? Color.White : Color.Black;
                swatches[i].Text = value.Colors[i].HasValue ? "Custom" : "Theme";
            }
        }
    }
}
