/*
 * Builds the shared look of the forms: named colour palettes, a Modern/Classic style picker, the
 * branded header, logo, about dialog and early-alpha footer notice, and a reflection helper for
 * ActiveX view notifications. Theme names go through ControlThemes.Normalize before
 * ControlThemes.Get uses them to index the palette table. Branding colours switch to system
 * colours when Windows high contrast is on. ActiveXViewNotifications takes a snapshot of a
 * control's internal view sink with Capture, checks an exception against it with IsDisconnected,
 * and can then clear that sink with Forget.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DaldaNix {
 /// <summary>
 /// Each colour is parsed from an HTML colour string by ColorTranslator.FromHtml. Background and
 /// SelectedText default to white, so palettes built with seven arguments get white for both.
 /// </summary>
 internal sealed class ControlPalette { internal readonly Color Accent,Selection,Header,Text,Border,Muted,Surface,Background,SelectedText; internal ControlPalette(string a,string s,string h,string t,string b,string m,string r,string bg="#FFFFFF",string st="#FFFFFF"){Accent=C(a);Selection=C(s);Header=C(h);Text=C(t);Border=C(b);Muted=C(m);Surface=C(r);Background=C(bg);SelectedText=C(st);} static Color C(string v){return ColorTranslator.FromHtml(v);}}
 /// <summary>
 /// Get looks up palettes by their index in this array, so the order must match Palettes entry for
 /// entry (21 names, 21 palettes). A new theme needs its name and its palette inserted at the same
 /// position.
 /// </summary>
 internal static class ControlThemes { internal static readonly string[] LegacyNames={"Turquoise","Ocean","Cobalt","Emerald","Olive","Amethyst","Bordeaux","Terracotta","Amber","Graphite","Classic","Dark","Light","Warm","White","Jade","Mos","Slate","Lavender","Modern","Sand"};
  /// <summary>
  /// This is the public list: "Classic" is left out and the rest are sorted ordinally. Its order
  /// differs from Palettes, so it must never be used as an index into that table.
  /// </summary>
  internal static readonly string[] Names=LegacyNames.Where(n=>n!="Classic").OrderBy(n=>n,StringComparer.Ordinal).ToArray();
  static readonly ControlPalette[] Palettes={new ControlPalette("#087f83","#e6f4f3","#f2f9f8","#174d50","#d8e4e4","#607a7c","#fafcfb"),new ControlPalette("#09699a","#e4f2fa","#f0f8fc","#16435c","#d5e4ed","#5d7585","#f9fbfd"),new ControlPalette("#3456BA","#e9edfc","#f3f5fd","#263963","#dce1ef","#68738b","#fafbfe"),new ControlPalette("#26764E","#e6f3eb","#f1f8f3","#244b37","#d8e7dd","#637c6c","#f9fcfa"),new ControlPalette("#647126","#eff2df","#f7f8ef","#414a28","#e0e5cf","#737b5d","#fcfcf8"),new ControlPalette("#7851AD","#f0e9fa","#f8f4fc","#48345f","#e6ddef","#7b6d8b","#fcfafe"),new ControlPalette("#963D62","#f8e7ee","#fcf3f6","#5b3042","#ebd9e1","#8b6b79","#fdfafb"),new ControlPalette("#AD5035","#fbece4","#fdf5f0","#663c2f","#efddd3","#8b7166","#fdfbf9"),new ControlPalette("#956413","#fbf0d7","#fdf8ed","#5b471f","#ede2c9","#837559","#fdfcf8"),new ControlPalette("#4D5C6C","#e9eef2","#f3f5f7","#303c48","#dce2e8","#6e7a86","#fafbfc"),new ControlPalette("#0000FF","#CCE5FF","#99CCFF","#000080","#808080","#404080","#FFFFFF","#ffffff"),new ControlPalette("#60A5FA","#243d60","#263449","#e2e8f0","#475569","#94a3b8","#111827","#111827","#93c5fd"),new ControlPalette("#2563EB","#dbeafe","#e2e8f0","#1e293b","#cbd5e1","#475569","#f8fafc","#f8fafc","#1d4ed8"),new ControlPalette("#94552D","#e9d5bd","#ede1d2","#3f352d","#d8c9b8","#716255","#f7f1e8","#f7f1e8","#794421"),new ControlPalette("#2563EB","#dbeafe","#f1f5f9","#1e293b","#cbd5e1","#475569","#ffffff","#ffffff","#1d4ed8"),new ControlPalette("#008162","#d7ece3","#edf6f2","#253b34","#c8ded3","#52665e","#ffffff","#ffffff","#00634b"),new ControlPalette("#034f3c","#dacfb5","#eee9dd","#3a4c43","#d4ccba","#52695d","#f5f2eb","#f5f2eb","#034f3c"),new ControlPalette("#a8c7fa","#3b4c63","#303b49","#f1f5f9","#526174","#b5c0ce","#202630","#202630","#e2edff"),new ControlPalette("#7650A6","#e6daf4","#f0eaf8","#352c47","#ded2ed","#6b5b7d","#faf8ff","#faf8ff","#59387f"),new ControlPalette("#008B8F","#b8e2dc","#e1f2f1","#193042","#c7ddda","#607a7c","#edf7f5","#f4f9f8","#193042"),new ControlPalette("#906512","#eed49b","#f0e4c9","#193042","#d8c9a8","#837559","#fff5de","#faf8f2","#193042")};
  /// <summary>
  /// "Classic" is an alias for Turquoise. Any other name is matched case-insensitively and returned
  /// in its canonical spelling, so "ocean" gives "Ocean". A null or unknown name matches nothing
  /// and throws ArgumentException listing the valid names.
  /// </summary>
  internal static string Normalize(string name){if(string.Equals(name,"Classic",StringComparison.OrdinalIgnoreCase))return "Turquoise";foreach(string candidate in Names)if(string.Equals(candidate,name,StringComparison.OrdinalIgnoreCase))return candidate;throw new ArgumentException("Choose one of these themes: "+string.Join(", ",Names));}
  /// <summary>
  /// Normalize only returns members of LegacyNames, so IndexOf never yields -1 here. For example,
  /// "classic" becomes "Turquoise", which is index 0.
  /// </summary>
  internal static ControlPalette Get(string name){return Palettes[Array.IndexOf(LegacyNames,Normalize(name))];}
 }
 // Render argument values from their settable names rather than duplicating those names literally.
 internal static class AutomationChoices { internal static string Name<T>(T value) where T:struct,Enum { return Enum.GetName(typeof(T),value)??throw new ArgumentOutOfRangeException(nameof(value),value,"Choose a defined "+typeof(T).Name+".");} internal static T Read<T>(string value) where T:struct,Enum { return (T)Enum.Parse(typeof(T),value); } }
 /// <summary>
 /// The constructor sets Value before it subscribes the handlers, so the initial selection does not
 /// raise Changed. Each handler fires only for the button that became checked, so one switch raises
 /// Changed once rather than twice. The setter treats anything except an exact, case-sensitive
 /// "Classic" as Modern.
 /// </summary>
 internal sealed class StyleChoice:FlowLayoutPanel { internal event Action Changed; readonly RadioButton modern=new RadioButton{Text="Modern",AutoSize=true},classic=new RadioButton{Text="Classic",AutoSize=true}; internal StyleChoice(string value){Name="Style";AutoSize=true;WrapContents=false;Controls.AddRange(new Control[]{modern,classic});Value=value;modern.CheckedChanged+=(s,e)=>{if(modern.Checked)Changed?.Invoke();};classic.CheckedChanged+=(s,e)=>{if(classic.Checked)Changed?.Invoke();};} internal string Value{get{return classic.Checked?"Classic":"Modern";}set{classic.Checked=value=="Classic";modern.Checked=!classic.Checked;}} }
 /// <summary>
 /// The icon is loaded once, when the type is first used, from the manifest resource
 /// "DaldaNix.Icon". It is cloned so the returned icon stays valid after the stream and the
 /// temporary icon are disposed.
 /// </summary>
 internal static class Branding { internal const string Company="TorteVik Tools";const string EarlyAlphaText="Early Alpha version - Unregistered"; internal static readonly Icon WindowIcon=LoadWindowIcon();static Icon LoadWindowIcon(){using(Stream stream=typeof(Branding).Assembly.GetManifestResourceStream("DaldaNix.Icon"))using(Icon resource=new Icon(stream))return(Icon)resource.Clone();}
  internal static Color Ink=>SystemInformation.HighContrast?SystemColors.WindowText:Color.FromArgb(25,48,66);internal static Color Accent=>SystemInformation.HighContrast?SystemColors.Highlight:Color.FromArgb(0,139,139);
  /// <summary>
  /// A brightness below 0.5 counts as a dark background and gets the lighter red, so the notice
  /// stays readable on themes such as Dark or Slate.
  /// </summary>
  internal static Color EarlyAlphaInk(Color background)=>background.GetBrightness()<.5f?Color.LightCoral:Color.Firebrick;
  /// <summary>
  /// Draws the notice right-aligned and vertically centred in the footer. It returns the text's
  /// unconstrained width so the caller can keep other content clear of it. The return is 0 when the
  /// footer has no area. The drawn text may be cut off with an ellipsis while the returned width is
  /// still the full width.
  /// </summary>
  internal static int DrawEarlyAlphaNotice(Graphics graphics,Rectangle footer,Color background){
   if(footer.Width<1||footer.Height<1)return 0;
   using(Font font=new Font("Segoe UI",7.5f,FontStyle.Bold)){
    const TextFormatFlags flags=TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.Right|TextFormatFlags.SingleLine|TextFormatFlags.VerticalCenter|TextFormatFlags.PreserveGraphicsClipping|TextFormatFlags.NoPadding;
    const TextFormatFlags measureFlags=TextFormatFlags.NoPrefix|TextFormatFlags.SingleLine|TextFormatFlags.NoPadding;
    TextRenderer.DrawText(graphics,EarlyAlphaText,font,footer,EarlyAlphaInk(background),flags);
    return TextRenderer.MeasureText(graphics,EarlyAlphaText,font,Size.Empty,measureFlags).Width;
   }
  }
  /// <summary>
  /// The first column is a fixed 76 pixels, which holds the 56-pixel mark plus its 16-pixel right
  /// margin. The text column takes the rest. The About link is added only when a callback is given.
  /// </summary>
  internal static Control Header(string product,string subtitle,Action about=null){
   TableLayoutPanel table=new TableLayoutPanel{Dock=DockStyle.Top,AutoSize=true,ColumnCount=2,Padding=new Padding(24,18,24,18),BackColor=SystemColors.Window};
   table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,76));table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
   table.Controls.Add(new BrandMark{Size=new Size(56,56),Margin=new Padding(0,4,16,0)},0,0);
   FlowLayoutPanel text=new FlowLayoutPanel{AutoSize=true,Dock=DockStyle.Fill,FlowDirection=FlowDirection.TopDown,WrapContents=false,Margin=Padding.Empty};
   text.Controls.Add(new Label{Text=Company,AutoSize=true,Font=new Font("Segoe UI",11,FontStyle.Bold),ForeColor=Accent,Margin=new Padding(0,0,0,3)});
   text.Controls.Add(new Label{Text=product,AutoSize=true,Font=new Font("Segoe UI",19,FontStyle.Bold),ForeColor=Ink,Margin=new Padding(0,0,0,5)});
   text.Controls.Add(new Label{Text=subtitle,AutoSize=true,ForeColor=Ink,Margin=Padding.Empty});
   if(about!=null){LinkLabel link=new LinkLabel{Text="About…",AutoSize=true,LinkColor=Accent,ActiveLinkColor=Ink,Margin=new Padding(0,8,0,0)};link.LinkClicked+=(s,e)=>about();text.Controls.Add(link);}
   table.Controls.Add(text,1,0);return table;
  }
  internal static void ShowAbout(IWin32Window owner,string product,string description,Version version){
   // The dialog is disposed when ShowDialog returns, because it is created inside the using block.
   using(Form dialog=new Form{Text="About — "+product,ShowIcon=true,Icon=WindowIcon,ShowInTaskbar=false,StartPosition=FormStartPosition.CenterParent,FormBorderStyle=FormBorderStyle.FixedDialog,MinimizeBox=false,MaximizeBox=false,AutoScaleMode=AutoScaleMode.Font,Font=new Font("Segoe UI",10),ClientSize=new Size(570,420),BackColor=SystemColors.Window}){
    Control header=DaldaNix.Branding.Header(product,"Tools for Access developers.");
    FlowLayoutPanel content=new FlowLayoutPanel{Dock=DockStyle.Fill,AutoScroll=true,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(24,12,24,12)};
    content.Controls.Add(new Label{Text=description,AutoSize=true,MaximumSize=new Size(510,0),ForeColor=Ink,Margin=new Padding(0,0,0,14)});
    // IntPtr.Size is 4 or 8 bytes, so multiplying by 8 reports whether the process is 32-bit or
    // 64-bit.
    content.Controls.Add(new Label{Text="Version "+version+"  ·  "+(IntPtr.Size*8)+"-bits",AutoSize=true,ForeColor=Ink});
    FlowLayoutPanel footer=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=64,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(16,10,16,10),BackColor=SystemColors.Control};
    Button close=new Button{Text="Close",DialogResult=DialogResult.OK,Size=new Size(110,36),FlatStyle=FlatStyle.Flat,BackColor=Accent,ForeColor=SystemColors.HighlightText};close.FlatAppearance.BorderSize=0;footer.Controls.Add(close);
    // Content is added first, so in WinForms dock order the header and footer claim their edges
    // before the Fill panel takes what is left.
    dialog.Controls.Add(content);dialog.Controls.Add(header);dialog.Controls.Add(footer);
    // Sizing waits until Shown, because preferred sizes are only reliable after the first layout.
    dialog.Shown+=(sender,args)=>{
      dialog.PerformLayout();
      Rectangle work=Screen.FromControl(dialog).WorkingArea;
      // The needed height is header plus footer plus the content's preferred height at its current
      // width, plus 24 pixels of slack.
      int required=header.Height+footer.Height+content.GetPreferredSize(new Size(content.ClientSize.Width,0)).Height+24;
      int oldHeight=dialog.Height;
      // The client height only grows, and it is capped at the working area minus the window frame
      // and a 24-pixel margin, with a floor of 1. For example, with a 420 client height, 500
      // required, a 1040 working height and a 39 frame, the new client height is min(500, 977) =
      // 500.
      dialog.ClientSize=new Size(dialog.ClientSize.Width,Math.Min(Math.Max(dialog.ClientSize.Height,required),Math.Max(1,work.Height-(dialog.Height-dialog.ClientSize.Height)-24)));
      // The window moves up by half its growth so it stays centred, then is clamped inside the
      // working area. For example, growing from 459 to 559 moves Top up by 50.
      dialog.Top=Math.Max(work.Top,Math.Min(work.Bottom-dialog.Height,dialog.Top-(dialog.Height-oldHeight)/2));
    };
    // The Close button serves as both Accept and Cancel, so Enter and Esc both close the dialog.
    dialog.AcceptButton=close;dialog.CancelButton=close;dialog.ShowDialog(owner);
   }
  }
 }
 /// <summary>
 /// The mark is user-painted and double-buffered, and it repaints on resize. It is kept out of the
 /// tab order because it is decorative.
 /// </summary>
 internal sealed class BrandMark:Control{ internal BrandMark(){SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);AccessibleName="TorteVik Tools logo";TabStop=false;}
  /// <summary>
  /// Drawing uses a 64×64 grid scaled to the control's size. It draws two side brackets, then a
  /// cylinder made of a rectangle and two ellipses. Arcs in BackColor split the cylinder into
  /// bands, and a badge carries the letter. The graphics state is restored in finally so the scale
  /// and smoothing do not carry over to later drawing on the same Graphics.
  /// </summary>
  protected override void OnPaint(PaintEventArgs e){ base.OnPaint(e);Graphics g=e.Graphics;GraphicsState state=g.Save();try{g.SmoothingMode=SmoothingMode.AntiAlias;g.ScaleTransform(Width/64f,Height/64f);using(Pen line=new Pen(Branding.Ink,4f)){line.StartCap=line.EndCap=LineCap.Round;line.LineJoin=LineJoin.Round;g.DrawLines(line,new[]{new PointF(13,13),new PointF(5,13),new PointF(5,51),new PointF(13,51)});g.DrawLines(line,new[]{new PointF(51,13),new PointF(59,13),new PointF(59,51),new PointF(51,51)});}using(SolidBrush cylinder=new SolidBrush(Branding.Accent)){g.FillRectangle(cylinder,19,18,26,28);g.FillEllipse(cylinder,19,39,26,14);g.FillEllipse(cylinder,19,11,26,14);}using(Pen rim=new Pen(BackColor,2)){g.DrawArc(rim,19,11,26,14,0,180);g.DrawArc(rim,19,24,26,14,0,180);g.DrawArc(rim,19,37,26,14,0,180);}using(SolidBrush badge=new SolidBrush(SystemInformation.HighContrast?SystemColors.Highlight:Color.FromArgb(0,103,103)))using(Font font=new Font("Segoe UI",11.5f,FontStyle.Bold,GraphicsUnit.Pixel))using(StringFormat format=new StringFormat{Alignment=StringAlignment.Center,LineAlignment=StringAlignment.Center}){g.FillRectangle(badge,15,32,14,14);g.DrawString("C",font,Brushes.White,new RectangleF(15,31.5f,14,14),format);}}finally{g.Restore(state);}}
 }
 // Stops an ActiveX shutdown race from becoming a spurious modal error.
 internal static class ActiveXViewNotifications { const System.Reflection.BindingFlags Flags=System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic; static readonly System.Reflection.PropertyInfo ActiveX=typeof(Control).GetProperty("ActiveXInstance",Flags); static readonly System.Reflection.PropertyInfo IsActiveX=typeof(Control).GetProperty("IsActiveX",Flags); static readonly System.Reflection.FieldInfo ViewSink=typeof(Control).GetNestedType("ActiveXImpl",System.Reflection.BindingFlags.NonPublic)?.GetField("viewAdviseSink",Flags);
  /// <summary>
  /// Reads WinForms' non-public ActiveX members by reflection. If the property is missing, or the
  /// control is not an ActiveX host, both the instance and the sink are null. The sink value is a
  /// snapshot taken at capture time.
  /// </summary>
  internal static Notification Capture(Control control){object active=IsActiveX?.GetValue(control,null) is true?ActiveX.GetValue(control,null):null;return new Notification(active,active==null?null:ViewSink.GetValue(active));} internal struct Notification{readonly object active;internal readonly object Sink;internal Notification(object active,object sink){this.active=active;Sink=sink;}
   /// <summary>
   /// Returns false unless a sink was captured and the error is an InvalidComObjectException or a
   /// COMException with one of the two listed HRESULTs. It then walks the exception's stack frames,
   /// treating a null frame array as empty. It returns true only if a frame is ViewChanged or
   /// ViewChangedInternal on the type that declares the sink field.
   /// </summary>
   internal bool IsDisconnected(Exception error){ if(Sink==null||!(error is System.Runtime.InteropServices.InvalidComObjectException||error is System.Runtime.InteropServices.COMException&&(error.HResult==unchecked((int)0x80010108)||error.HResult==unchecked((int)0x800401FD))))return false; foreach(System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(error).GetFrames()??new System.Diagnostics.StackFrame[0]){System.Reflection.MethodBase method=frame.GetMethod();if(method!=null&&method.DeclaringType==ViewSink.DeclaringType&&(method.Name=="ViewChanged"||method.Name=="ViewChangedInternal"))return true;}return false; }
   /// <summary>
   /// The field is cleared only if it still holds the captured sink, so a sink attached after
   /// Capture is left in place. This needs a Notification whose Capture found an ActiveX instance.
   /// </summary>
   internal void Forget(){if(ViewSink.GetValue(active)==Sink)ViewSink.SetValue(active,null);}}}
}
