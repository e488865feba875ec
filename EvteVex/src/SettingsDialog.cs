using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DaldaNix;

namespace EvteVex
{
    /// <summary>
    /// Edits a copy of the control's settings (ExportSettings): a PropertyGrid for the browsable
    /// members, and its own controls for the theme, the style and the two fonts. OK applies the
    /// copy to the control, so every rule of ApplySettings is checked, and shows a refusal instead
    /// of closing.
    /// </summary>
    internal sealed class SettingsDialog : Form
    {
        private readonly PickerSettings value;
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = true };
        private readonly ComboBox theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        private readonly StyleChoice style;
        private readonly Label inputFont = new Label { AutoSize = true, Margin = new Padding(0, 8, 8, 0) };
        private readonly Label popupFont = new Label { AutoSize = true, Margin = new Padding(0, 8, 8, 0) };

        internal PickerSettings Value { get { return value; } }

        internal SettingsDialog(DatePickerControl control)
        {
            value = control.ExportSettings();
            Text = "Date Picker — Settings"; ShowIcon = true; Icon = Branding.WindowIcon; StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false; MaximizeBox = false; ShowInTaskbar = false; Font = new Font("Segoe UI", 10); ForeColor = SettingsTheme.Ink; BackColor = SettingsTheme.Canvas;
            FormBorderStyle = FormBorderStyle.Sizable; ClientSize = new Size(640, 760); MinimumSize = new Size(520, 560);
            var header = Branding.Header("Date Picker", "Settings · Input, calendar, appearance and colors", control.AboutBox);

            // Theme, style and fonts are not browsable in the grid, so they get their own rows.
            var ownRows = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(20, 10, 20, 6), BackColor = SettingsTheme.Surface };
            theme.Items.AddRange(Enum.GetNames(typeof(PickerTheme)).Where(n => n != "Classic").ToArray());
            theme.SelectedItem = value.Theme.ToString();
            theme.SelectedIndexChanged += (s, e) => { value.Theme = (PickerTheme)Enum.Parse(typeof(PickerTheme), (string)theme.SelectedItem); grid.Refresh(); };
            style = new StyleChoice(value.PickerStyle);
            style.Changed += () => value.PickerStyle = style.Value;
            var reset = SettingsTheme.Button("Reset theme colors");
            reset.Click += (s, e) => { value.ResetThemeColors(); grid.Refresh(); };
            AddRow(ownRows, "Theme", Row(theme, reset));
            AddRow(ownRows, "Style", style);
            AddRow(ownRows, "Input font", Row(inputFont, FontButton(false)));
            AddRow(ownRows, "Calendar font", Row(popupFont, FontButton(true)));
            ShowFonts();
            grid.SelectedObject = value;

            var footer = new Panel { Dock = DockStyle.Bottom, Height = 76, Padding = new Padding(20, 10, 20, 10), BackColor = SettingsTheme.Canvas };
            var actions = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 255, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
            var cancel = SettingsTheme.Button("Cancel"); cancel.DialogResult = DialogResult.Cancel;
            var ok = SettingsTheme.Button("OK", true);
            ok.Click += (s, e) =>
            {
                try { control.ApplySettings(value); DialogResult = DialogResult.OK; }
                catch (ArgumentException error) { MessageBox.Show(this, error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };
            actions.Controls.Add(ok); actions.Controls.Add(cancel); footer.Controls.Add(actions);
            footer.Controls.Add(new Label { Text = "Remember to save the Access form afterwards.", AutoSize = true, ForeColor = SettingsTheme.Muted, Location = new Point(24, 27) });
            // Docking is laid out in reverse order of adding: footer, header and the own rows take
            // their edges first and the grid fills what is left.
            Controls.Add(grid); Controls.Add(ownRows); Controls.Add(header); Controls.Add(footer);
            AcceptButton = ok; CancelButton = cancel;
        }

        private static void AddRow(TableLayoutPanel table, string label, Control editor)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(0, 10, 16, 0) });
            table.Controls.Add(editor);
        }

        private static Control Row(params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
            row.Controls.AddRange(controls);
            return row;
        }

        private Button FontButton(bool popup)
        {
            var button = SettingsTheme.Button("Choose…");
            button.Click += (s, e) =>
            {
                using (Font current = value.ReadFont(popup))
                using (var dialog = new FontDialog { Font = current, MinSize = 7, MaxSize = popup ? 16 : 20, ShowEffects = false })
                    if (dialog.ShowDialog(this) == DialogResult.OK) { value.WriteFont(popup, dialog.Font); ShowFonts(); }
            };
            return button;
        }

        private void ShowFonts()
        {
            inputFont.Text = value.InputFontData;
            popupFont.Text = value.PopupFontData;
        }
    }
}
