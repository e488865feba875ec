using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace TorteVikKanban
{
    /// <summary>
    /// Every setting of the board, and the one string that ExportSettings gives and ApplySettings
    /// and SettingsData take back: version "1", theme, style, card height, AllowMove,
    /// AllowReorder, then the eight colour overrides as invariant OLE integers (empty where the
    /// theme colour is used), joined by '|'.
    /// </summary>
    internal sealed class KanbanSettings
    {
        internal const int MinCardHeight = 40, MaxCardHeight = 400;
        /// <summary>The colours in the order they are stored; the theme supplies any left empty.</summary>
        internal static readonly string[] ColorNames = { "Card", "Hover", "Selection", "Board", "Header", "Text", "Border", "Accent" };

        internal string Theme = "Turquoise";
        internal string Style = "Modern";
        internal int CardHeight = 72;
        internal bool AllowMove = true, AllowReorder = true;
        internal int?[] Colors = new int?[8];

        internal KanbanSettings Copy()
        {
            var copy = (KanbanSettings)MemberwiseClone();
            copy.Colors = (int?[])Colors.Clone();
            return copy;
        }

        /// <summary>The override where one is set, otherwise the theme's colour for that slot.</summary>
        internal Color Color(int index)
        {
            if (Colors[index].HasValue) return ColorTranslator.FromOle(Colors[index].Value);
            DaldaNix.ControlPalette p = DaldaNix.ControlThemes.Get(Theme);
            switch (index)
            {
                case 0: return p.Background;
                case 1: return p.Header;
                case 2: return p.Selection;
                case 3: return p.Surface;
                case 4: return p.Header;
                case 5: return p.Text;
                case 6: return p.Border;
                default: return p.Accent;
            }
        }

        internal static int ValidateCardHeight(int value)
        {
            if (value < MinCardHeight || value > MaxCardHeight) throw new ArgumentOutOfRangeException("CardHeight", "CardHeight must be between " + MinCardHeight + " and " + MaxCardHeight + " pixels.");
            return value;
        }

        internal static string NormalizeStyle(string value)
        {
            if (string.Equals(value, "Modern", StringComparison.OrdinalIgnoreCase)) return "Modern";
            if (string.Equals(value, "Classic", StringComparison.OrdinalIgnoreCase)) return "Classic";
            throw new ArgumentException("Style must be Modern or Classic.");
        }

        public override string ToString()
        {
            return string.Join("|", new[] { "1", Theme, Style, CardHeight.ToString(CultureInfo.InvariantCulture), AllowMove.ToString(), AllowReorder.ToString() }
                .Concat(Colors.Select(c => c.HasValue ? c.Value.ToString(CultureInfo.InvariantCulture) : "")));
        }

        /// <summary>Reads and checks every field before anything is returned, so bad data changes nothing.</summary>
        internal static KanbanSettings Parse(string value)
        {
            string[] parts = (value ?? "").Split('|');
            if (parts.Length != 14 || parts[0] != "1") throw new ArgumentException("Invalid settings version.");
            try
            {
                return new KanbanSettings
                {
                    Theme = DaldaNix.ControlThemes.Normalize(parts[1]),
                    Style = NormalizeStyle(parts[2]),
                    CardHeight = ValidateCardHeight(int.Parse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture)),
                    AllowMove = bool.Parse(parts[4]),
                    AllowReorder = bool.Parse(parts[5]),
                    Colors = parts.Skip(6).Select(p => p == "" ? (int?)null : ColorTranslator.ToOle(ColorTranslator.FromOle(int.Parse(p, NumberStyles.Integer, CultureInfo.InvariantCulture)))).ToArray()
                };
            }
            catch (FormatException error) { throw new ArgumentException("Invalid settings: " + error.Message, error); }
        }
    }
}
