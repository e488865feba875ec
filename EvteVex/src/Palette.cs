/*
 * Holds the nine colours that draw the picker and chooses which set applies. Built-in theme
 * palettes are created once in All and indexed by the PickerTheme value. When Windows high
 * contrast is on, system colours replace both the theme colours and any per-control overrides.
 * Otherwise Get(PickerSettings) uses the settings' effective colours, which fall back to Default
 * for any colour without an override.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace EvteVex {
 internal sealed class Palette {
  internal readonly Color Accent,Soft,Header,Ink,Edge,Muted,Rail;
  internal readonly Color Background,SelectedText;
  /// <summary>
  /// Takes HTML colour strings, Background and SelectedText last.
  /// </summary>
  internal Palette(string a,string s,string h,string i,string e,string m,string r,string b,string t){Accent=C(a);Soft=C(s);Header=C(h);Ink=C(i);Edge=C(e);Muted=C(m);Rail=C(r);Background=C(b);SelectedText=C(t);}
  static Color C(string s){return ColorTranslator.FromHtml(s);}
  private Palette(DaldaNix.ControlPalette p){Accent=p.Accent;Soft=p.Selection;Header=p.Header;Ink=p.Text;Edge=p.Border;Muted=p.Muted;Rail=p.Surface;Background=p.Background;SelectedText=p.SelectedText;}
  private Palette(PickerSettings s){Accent=s.AccentColor;Soft=s.SelectionColor;Header=s.HeaderColor;Ink=s.TextColor;Edge=s.BorderColor;Muted=s.MutedColor;Rail=s.SidebarColor;Background=s.BackgroundColor;SelectedText=s.SelectedTextColor;}
  /// <summary>
  /// A theme's numeric value is used as an index into this array, so the order of LegacyNames must
  /// match the order of the PickerTheme values.
  /// </summary>
  internal static readonly Palette[] All=Array.ConvertAll(DaldaNix.ControlThemes.LegacyNames,n=>new Palette(DaldaNix.ControlThemes.Get(n)));
  /// <summary>
  /// Ignores high contrast. PickerSettings' colour getters call it for their fallback, so it must
  /// not read those getters itself.
  /// </summary>
  internal static Palette Default(PickerSettings s){return All[(int)s.Theme];}
  internal static Palette Get(PickerSettings s){
   if(SystemInformation.HighContrast)return Get(s.Theme);
   return new Palette(s);
  }
  internal static Palette Get(PickerTheme theme){
   // Border and muted colours both use WindowText, so these lines stay visible against
   // Window-coloured backgrounds.
   if(SystemInformation.HighContrast)return new Palette(ColorTranslator.ToHtml(SystemColors.Highlight),ColorTranslator.ToHtml(SystemColors.Control),ColorTranslator.ToHtml(SystemColors.Window),ColorTranslator.ToHtml(SystemColors.WindowText),ColorTranslator.ToHtml(SystemColors.WindowText),ColorTranslator.ToHtml(SystemColors.WindowText),ColorTranslator.ToHtml(SystemColors.Window),ColorTranslator.ToHtml(SystemColors.Window),ColorTranslator.ToHtml(SystemColors.HighlightText));
   return All[(int)theme];
  }
 }
}
