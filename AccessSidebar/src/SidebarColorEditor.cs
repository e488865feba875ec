/*
 * A tab page for editing the seven sidebar theme colors. The edits go into a private draft
 * SidebarControl, and the real control is written only when Apply is called. The draft keeps the
 * colors as one semicolon-separated string of OLE color numbers. Each color button opens a
 * ColorDialog, rewrites its own field in that string and then calls RefreshColors, which repaints
 * all seven buttons from the draft.
 */
using System.Windows.Forms;
using System.Drawing;
namespace AccessSidebar
{
    internal sealed class SidebarColorEditor : UserControl
    {
        /// <summary>
        /// The editor owns this draft. It is never added to Controls, so Dispose has to release it.
        /// </summary>
        private readonly SidebarControl draft = new SidebarControl();
        private readonly Button[] buttons = new Button[7];
        internal SidebarColorEditor(SidebarControl target)
        {
            draft.ThemeColorsData = target.ThemeColorsData;
            Dock = DockStyle.Fill; AutoScroll = true;
            var table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true,
                Padding=new Padding(24) };
            Controls.Add(table);
            string[] labels = { "Background","Text","Muted text","Accent","Hover / headers","Selection","Selected text" };
            for (int i = 0; i < 7; i++)
            {
                // A per-iteration copy is needed because a for loop shares one variable across
                // iterations. Without it, every handler would see i == 7 and index past the
                // buttons array.
                int index = i;
                table.Controls.Add(new Label { Text=labels[i], AutoSize=true, Anchor=AnchorStyles.Left });
                Button b = new Button { Width=240, Height=38, Margin=new Padding(8) };
                buttons[i] = b; table.Controls.Add(b);
                b.Click += (s,e)=>{
                    using (ColorDialog dialog = new ColorDialog {
                        FullOpen=true, Color=ColorTranslator.FromOle(draft.ColorValue(index))})
                        if(dialog.ShowDialog(this)==DialogResult.OK)
                        {
                            // Color slot index is stored at field index+1, and field 0 is left as
                            // it is. The value is written as an invariant-culture integer so that
                            // later parsing does not depend on locale.
                            string[] parts = draft.ThemeColorsData.Split(';');
                            parts[index+1] = ColorTranslator.ToOle(dialog.Color).ToString(
                                System.Globalization.CultureInfo.InvariantCulture);
                            draft.ThemeColorsData = string.Join(";", parts);
                            RefreshColors();
                        }
                };
            }
            Button reset = DaldaNix.SettingsTheme.Button("Reset theme colors", false);
            table.Controls.Add(reset); table.SetColumnSpan(reset,2);
            reset.Click += (s,e)=>{ draft.ResetThemeColors(); RefreshColors(); };
            RefreshColors();
        }
        internal void SelectTheme(string theme)
        {
            // The draft is refreshed only when the theme really changes, so repeated calls with
            // the same name do nothing.
            if (draft.Theme != theme) { draft.Theme = theme; RefreshColors(); }
        }
        internal void Apply(SidebarControl target) { target.ThemeColorsData = draft.ThemeColorsData; }

        private void RefreshColors()
        {
            for (int i = 0; i < 7; i++)
            {
                // ColorValue returns an OLE (BGR) number. For example, OLE 255 becomes pure red,
                // ToArgb & 0xFFFFFF gives 0xFF0000, and the caption reads "#FF0000".
                Color color = ColorTranslator.FromOle(draft.ColorValue(i));
                buttons[i].BackColor = color;
                // Black text is used on colors whose HSL lightness is above one half. White (1.0)
                // gets black text, and a value of exactly 0.5, such as pure red, gets white text.
                buttons[i].ForeColor = color.GetBrightness() > .5 ? Color.Black : Color.White;
                buttons[i].Text = "#" + (color.ToArgb() & 0xFFFFFF).ToString("X6");
            }
        }
        protected override void Dispose(bool disposing)
        { if (disposing) draft.Dispose(); base.Dispose(disposing); }
    }
}
