/*
 * Edits a caller-supplied array of FontData entries in place and hosts a settings editor in a
 * dialog. FontEditor's dropdown picks the current entry. The name box, size box, style checkboxes
 * and color editor write straight into that entry, rebuild the preview label and call the edited
 * callback. While an entry's values are pushed into the controls, the loading flag makes their
 * change handlers do nothing. SettingsDialog wraps a SettingsEditor in a sizable form with OK and
 * Cancel, and on load it shrinks and centres itself to fit the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DaldaNix;

namespace ResourceScheduler
{
    sealed class FontEditor : UserControl
    {
        /// <summary>
        /// Held by reference, so edits change the caller's entries directly. Current indexes it by
        /// the dropdown position, so it needs at least as many entries as there are labels.
        /// </summary>
        readonly FontData[] values;
        readonly Action edited;
        readonly ColorEditor color;
        readonly ComboBox selected=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=230};
        readonly ComboBox name=new ComboBox{Width=260,DropDownStyle=ComboBoxStyle.DropDown};
        readonly NumericUpDown size=new NumericUpDown{Minimum=4,Maximum=144,DecimalPlaces=1,Increment=.5M,Width=70};
        readonly CheckBox bold=new CheckBox{Text="Bold",AutoSize=true};
        readonly CheckBox italic=new CheckBox{Text="Italic",AutoSize=true};
        readonly CheckBox underline=new CheckBox{Text="Underline",AutoSize=true};
        readonly Label preview=new Label{Text="Preview: Meeting room / Team meeting 123",AutoSize=false,Width=600,Height=130,BackColor=Color.White,BorderStyle=BorderStyle.FixedSingle,TextAlign=ContentAlignment.MiddleLeft};
        /// <summary>
        /// True only inside LoadCurrent, so that pushing stored values into the controls does not
        /// write them back or fire edited.
        /// </summary>
        bool loading;
        /// <summary>
        /// The one font this control created and gave to the preview. It is kept so it can be
        /// disposed when replaced or when the control is disposed.
        /// </summary>
        Font previewFont;
        /// <summary>
        /// Indexes values by SelectedIndex, so it throws while nothing is selected. The constructor
        /// selects index 0 before any handler can reach it.
        /// </summary>
        FontData Current{get{return values[selected.SelectedIndex];}}
        internal FontEditor(string[] labels,FontData[] values,Action edited){
            this.values=values;this.edited=edited;var p=new FlowLayoutPanel{Dock=DockStyle.Fill,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(24),AutoScroll=true,BackColor=SettingsTheme.Surface};Controls.Add(p);
            p.Controls.Add(new Label{Text="TEXT STYLE",AutoSize=true,ForeColor=SettingsTheme.Accent,Margin=new Padding(0,0,0,10)});selected.Items.AddRange(labels);selected.Margin=new Padding(0,0,0,20);p.Controls.Add(selected);p.Controls.Add(new Label{Text="Font and size (points)",AutoSize=true});
            name.Items.AddRange(new object[]{"Segoe UI","Arial","Calibri","Tahoma","Verdana","Times New Roman","Courier New"});
            var row=new FlowLayoutPanel{AutoSize=true,WrapContents=false};row.Controls.Add(name);row.Controls.Add(size);p.Controls.Add(row);
            var styles=new FlowLayoutPanel{AutoSize=true};styles.Controls.Add(bold);styles.Controls.Add(italic);styles.Controls.Add(underline);p.Controls.Add(styles);
            p.Controls.Add(new Label{Text="Text color",AutoSize=true});
            color=new ColorEditor(0,v=>{if(!loading){Current.Color=v;RefreshPreview();edited();}});p.Controls.Add(color);
            preview.Padding=new Padding(16);preview.Margin=new Padding(0,20,0,12);p.Controls.Add(preview);
            p.Controls.Add(new Label{AutoSize=true,MaximumSize=new Size(600,0),Text="Choose a font or enter the name of an installed font. Changes appear immediately in the preview."});
            // A blank name box is ignored, so clearing the text while typing never stores an empty
            // name. Names that are not in the list are stored as typed.
            selected.SelectedIndexChanged+=delegate{LoadCurrent();};name.TextChanged+=delegate{if(!loading&&!string.IsNullOrWhiteSpace(name.Text)){Current.Name=name.Text;RefreshPreview();edited();}};
            // All four controls share UpdateFlags, which copies size and all three styles together
            // rather than only the one that changed.
            size.ValueChanged+=delegate{UpdateFlags();};bold.CheckedChanged+=delegate{UpdateFlags();};italic.CheckedChanged+=delegate{UpdateFlags();};underline.CheckedChanged+=delegate{UpdateFlags();};
            // Selecting index 0 raises SelectedIndexChanged, which fills the controls and builds
            // the first preview. It must come after the handlers are attached and needs a
            // non-empty labels array.
            selected.SelectedIndex=0;
        }
        /// <summary>
        /// Stored sizes must lie between 4 and 144, the NumericUpDown limits, or the size
        /// assignment throws. The flag is cleared before RefreshPreview so later edits are
        /// recorded.
        /// </summary>
        void LoadCurrent(){loading=true;name.Text=Current.Name;size.Value=(decimal)Current.Size;bold.Checked=Current.Bold;italic.Checked=Current.Italic;underline.Checked=Current.Underline;color.Value=Current.Color;loading=false;RefreshPreview();}
        /// <summary>
        /// For example, checking Bold with the size box at 10.5 stores Size 10.5f and Bold true,
        /// rebuilds the preview and calls edited once.
        /// </summary>
        void UpdateFlags(){if(loading)return;Current.Size=(float)size.Value;Current.Bold=bold.Checked;Current.Italic=italic.Checked;Current.Underline=underline.Checked;RefreshPreview();edited();}
        void RefreshPreview(){
            var f=new Font(Current.Name,Current.Size,(Current.Bold?FontStyle.Bold:0)|(Current.Italic?FontStyle.Italic:0)|(Current.Underline?FontStyle.Underline:0));
            // An equal font is thrown away and the label keeps its own. Otherwise the new font is
            // assigned before the old one is disposed, so the label never holds a disposed font.
            // On the first call previewFont is null and the inherited font is left alone.
            if(f.Equals(preview.Font))f.Dispose();else{var old=previewFont;preview.Font=f;previewFont=f;old?.Dispose();}
            // Colors are stored as OLE color integers and converted here.
            preview.ForeColor=ColorTranslator.FromOle(Current.Color);
        }
        /// <summary>
        /// Runs after base disposal has disposed the child controls, the preview among them, so the
        /// font is no longer in use.
        /// </summary>
        protected override void Dispose(bool disposing){base.Dispose(disposing);if(disposing){previewFont?.Dispose();previewFont=null;}}
    }
    sealed class SettingsDialog:Form
    {
        internal PlannerSettingsData Value{get{return editor.Value;}}
        readonly SettingsEditor editor;
        /// <summary>
        /// Fits the form inside the working area less 24 pixels. MinimumSize is lowered first,
        /// because Size cannot go below it. Example: a 1366×728 area gives a limit of 1342×704, so
        /// a 1000-pixel height becomes 704, placed 12 pixels below the area's top. Math.Max keeps
        /// both limits at least 1.
        /// </summary>
        protected override void OnLoad(EventArgs e){base.OnLoad(e);var area=Screen.FromControl(Owner??this).WorkingArea;int width=Math.Max(1,area.Width-24),height=Math.Max(1,area.Height-24);MinimumSize=new Size(Math.Min(MinimumSize.Width,width),Math.Min(MinimumSize.Height,height));Size=new Size(Math.Min(Width,width),Math.Min(Height,height));Location=new Point(area.Left+(area.Width-Width)/2,area.Top+(area.Height-Height)/2);}
        internal SettingsDialog(PlannerSettingsData value){
            Text="Resource Scheduler — Settings";ShowIcon=true;Icon=DaldaNix.Branding.WindowIcon;StartPosition=FormStartPosition.CenterParent;MinimizeBox=false;MaximizeBox=false;Font=new Font("Segoe UI",10);ForeColor=SettingsTheme.Ink;BackColor=SettingsTheme.Canvas;
            FormBorderStyle=FormBorderStyle.Sizable;ClientSize=new Size(920,1000);MinimumSize=new Size(790,560);
            var header=DaldaNix.Branding.Header("Resource Scheduler","Settings · Appearance, colors and interaction",()=>DaldaNix.Branding.ShowAbout(this,"Resource Scheduler","A flexible resource and booking scheduler, fully controlled through VBA.",typeof(PlannerControl).Assembly.GetName().Version));
            // Docked controls are laid out from the last added, so this Fill editor, added first,
            // gets the space left over by the header and footer.
            editor=new SettingsEditor(value){Dock=DockStyle.Fill};
            Controls.Add(editor);
            Controls.Add(header);
            var footer=new Panel{Dock=DockStyle.Bottom,Height=76,Padding=new Padding(20,10,20,10),BackColor=SettingsTheme.Canvas};
            // Right-to-left flow puts OK, added first, at the far right with Cancel to its left.
            var actions=new FlowLayoutPanel{Dock=DockStyle.Right,Width=255,FlowDirection=FlowDirection.RightToLeft,WrapContents=false};
            var cancel=SettingsTheme.Button("Cancel",false);cancel.DialogResult=DialogResult.Cancel;
            var ok=SettingsTheme.Button("OK",true);ok.DialogResult=DialogResult.OK;
            actions.Controls.Add(ok);actions.Controls.Add(cancel);footer.Controls.Add(actions);
            var hint=new Label{Text="Remember to save the Access form afterwards.",AutoSize=true,ForeColor=SettingsTheme.Muted,Location=new Point(24,27)};footer.Controls.Add(hint);
            Controls.Add(footer);
            // Enter presses OK and Escape presses Cancel. The buttons' DialogResult values close
            // the form with that result.
            AcceptButton=ok;CancelButton=cancel;
        }
    }
}
