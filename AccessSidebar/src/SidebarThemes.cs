/*
 * Maps a named shared palette onto the seven WPF brush resources the sidebar view uses, plus a
 * separate brush for the early-alpha mark.
 */
using System.Windows;
using System.Windows.Media;
namespace AccessSidebar
{
    internal static class SidebarThemes
    {
        internal static readonly string[] Names = DaldaNix.ControlThemes.Names;
        internal static string Normalize(string name) { return DaldaNix.ControlThemes.Normalize(name); }
        internal static void Apply(FrameworkElement view, string name)
        {
            DaldaNix.ControlPalette p = DaldaNix.ControlThemes.Get(name);
            // The order matches the keys below and the editor's seven color slots. Selected text
            // reuses the plain text color.
            System.Drawing.Color[] c = { p.Surface,p.Text,p.Muted,p.Accent,p.Header,p.Selection,p.Text };
            string[] keys = { "PanelBrush","TextBrush","MutedBrush","AccentBrush","HoverBrush",
                "SelectedBrush","SelectedTextBrush" };
            for(int i=0;i<keys.Length;i++)
                view.Resources[keys[i]] = new SolidColorBrush(Color.FromArgb(c[i].A,c[i].R,c[i].G,c[i].B));
            SetEarlyAlphaBrush(view, p.Surface);
        }
        internal static void SetEarlyAlphaBrush(FrameworkElement view, System.Drawing.Color background)
        {
            System.Drawing.Color ink = DaldaNix.Branding.EarlyAlphaInk(background);
            // FromRgb makes this brush fully opaque whatever alpha the chosen ink has. It is also
            // called by itself, so the mark can follow a background other than a palette's.
            view.Resources["EarlyAlphaBrush"]=new SolidColorBrush(Color.FromRgb(ink.R,ink.G,ink.B));
        }
    }
}
