/*
 * Maps theme names to colour palettes. Palettes lines up with LegacyNames by index, so a name's
 * palette is found by its position in that list. Names is the list shown to users: it leaves out
 * "Classic" and is sorted ordinally. Normalize turns any casing of a name into its canonical
 * spelling and maps "Classic" to "Turquoise", and Get combines that with the index lookup.
 */
using System;
using System.Linq;
using System.Drawing;

namespace DaldaNix
{
    /// <summary>
    /// Parses nine HTML colour strings into colours; Background and SelectedText default to white
    /// when omitted.
    /// </summary>
    internal sealed class ControlPalette
    {
        internal readonly Color Accent, Selection, Header, Text, Border, Muted, Surface, Background, SelectedText;
        internal ControlPalette(string a,string s,string h,string t,string b,string m,string r,string bg="#FFFFFF",string st="#FFFFFF") { Accent=C(a);Selection=C(s);Header=C(h);Text=C(t);Border=C(b);Muted=C(m);Surface=C(r);Background=C(bg);SelectedText=C(st); }
        static Color C(string v){return ColorTranslator.FromHtml(v);} }

    internal static class ControlThemes
    {
        /// <summary>
        /// The order must match Palettes row for row, since Get uses a position in this array as
        /// the palette index; both hold 21 entries.
        /// </summary>
        internal static readonly string[] LegacyNames = new[] { "Turquoise", "Ocean", "Cobalt", "Emerald", "Olive", "Amethyst", "Bordeaux", "Terracotta", "Amber", "Graphite", "Classic", "Dark", "Light", "Warm", "White", "Jade", "Mos", "Slate", "Lavender", "Modern", "Sand" };
        /// <summary>
        /// Every name starts with a capital letter, so the ordinal sort gives plain alphabetical
        /// order, which is also the order listed in Normalize's error message.
        /// </summary>
        internal static readonly string[] Names = LegacyNames.Where(n => n != "Classic").OrderBy(n => n, StringComparer.Ordinal).ToArray();
        static readonly ControlPalette[] Palettes = {
            new ControlPalette("#087F83","#E6F4F3","#F2F9F8","#174D50","#D8E4E4","#607A7C","#FAFCFB"),
            new ControlPalette("#09699A","#E4F2FA","#F0F8FC","#16435C","#D5E4ED","#5D7585","#F9FBFD"),
            new ControlPalette("#3456BA","#E9EDFC","#F3F5FD","#263963","#DCE1EF","#68738B","#FAFBFE"),
            new ControlPalette("#26764E","#E6F3EB","#F1F8F3","#244B37","#D8E7DD","#637C6C","#F9FCFA"),
            new ControlPalette("#647126","#EFF2DF","#F7F8EF","#414A28","#E0E5CF","#737B5D","#FCFCF8"),
            new ControlPalette("#7851AD","#F0E9FA","#F8F4FC","#48345F","#E6DDEF","#7B6D8B","#FCFAFE"),
            new ControlPalette("#963D62","#F8E7EE","#FCF3F6","#5B3042","#EBD9E1","#8B6B79","#FDFAFB"),
            new ControlPalette("#AD5035","#FBECE4","#FDF5F0","#663C2F","#EFDDD3","#8B7166","#FDFBF9"),
            new ControlPalette("#956413","#FBF0D7","#FDF8ED","#5B471F","#EDE2C9","#837559","#FDFCF8"),
            new ControlPalette("#4D5C6C","#E9EEF2","#F3F5F7","#303C48","#DCE2E8","#6E7A86","#FAFBFC"),
            new ControlPalette("#0000FF","#CCE5FF","#99CCFF","#000080","#808080","#404080","#FFFFFF","#FFFFFF"),
            new ControlPalette("#60A5FA","#243D60","#263449","#E2E8F0","#475569","#94A3B8","#111827","#111827","#93C5FD"),
            new ControlPalette("#2563EB","#DBEAFE","#E2E8F0","#1E293B","#CBD5E1","#475569","#F8FAFC","#F8FAFC","#1D4ED8"),
            new ControlPalette("#94552D","#E9D5BD","#EDE1D2","#3F352D","#D8C9B8","#716255","#F7F1E8","#F7F1E8","#794421"),
            new ControlPalette("#2563EB","#DBEAFE","#F1F5F9","#1E293B","#CBD5E1","#475569","#FFFFFF","#FFFFFF","#1D4ED8"),
            new ControlPalette("#008162","#D7ECE3","#EDF6F2","#253B34","#C8DED3","#52665E","#FFFFFF","#FFFFFF","#00634B"),
            new ControlPalette("#034F3C","#DACFB5","#EEE9DD","#3A4C43","#D4CCBA","#52695D","#F5F2EB","#F5F2EB","#034F3C"),
            new ControlPalette("#A8C7FA","#3B4C63","#303B49","#F1F5F9","#526174","#B5C0CE","#202630","#202630","#E2EDFF"),
            new ControlPalette("#7650A6","#E6DAF4","#F0EAF8","#352C47","#DED2ED","#6B5B7D","#FAF8FF","#FAF8FF","#59387F"),
            new ControlPalette("#008B8F","#B8E2DC","#E1F2F1","#193042","#C7DDDA","#607A7C","#EDF7F5","#F4F9F8","#193042"),
            new ControlPalette("#906512","#EED49B","#F0E4C9","#193042","#D8C9A8","#837559","#FFF5DE","#FAF8F2","#193042")
        };
        /// <summary>
        /// The match ignores case. Null or unknown text matches nothing and throws an
        /// ArgumentException that lists the valid names.
        /// </summary>
        internal static string Normalize(string name)
        {
            if (string.Equals(name, "Classic", StringComparison.OrdinalIgnoreCase)) return "Turquoise";
            foreach (string candidate in Names) if (string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase)) return candidate;
            throw new ArgumentException("Choose one of these themes: " + string.Join(", ", Names));
        }
        /// <summary>
        /// For example, "classic" becomes "Turquoise", which is index 0 and the first palette, and
        /// "dark" becomes "Dark", which is index 11.
        /// </summary>
        internal static ControlPalette Get(string name) { return Palettes[Array.IndexOf(LegacyNames, Normalize(name))]; }
    }
}
