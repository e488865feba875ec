/*
 * Supplies the sidebar's icon catalogue and its drawing. Built-in icons come from glyphs and
 * embedded path data, each with a number from an embedded table. User images are imported, reduced
 * to at most 128 pixels per side and stored as PNG bytes. Saved keys or numbers are resolved back
 * to icons, with fallbacks. IconArt draws any icon centred, tinting monochrome art with its
 * Foreground, and IconPickerRow holds the text for one picker entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace AccessSidebar
{
    /// <summary>
    /// One icon: a key, a label, search text, a catalogue number and lazily built art. Static
    /// initialisers run in textual order, so All is built before lookup reads it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class SidebarIcon
    {
        /// <summary>
        /// Art is built on first access and frozen, so one image is shared by every reader.
        /// </summary>
        readonly Lazy<ImageSource> art;
        /// <summary>
        /// Holds PNG bytes only for stored images; glyph and path icons leave it null.
        /// </summary>
        readonly byte[] png;
        public static IReadOnlyList<SidebarIcon> All { get; } = Build();
        /// <summary>
        /// Keys are compared case-insensitively, and a duplicate key in the catalogue makes
        /// ToDictionary throw during type initialisation.
        /// </summary>
        static readonly Dictionary<string, SidebarIcon> lookup = All.ToDictionary(i => i.Key, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// None is not part of All or lookup; its key "0" and default Number 0 are what Find,
        /// Resolve and IconArt test for.
        /// </summary>
        public static SidebarIcon None { get; } = new SidebarIcon("0", "No icon", "");
        public string Key { get; }
        /// <summary>
        /// Set by Build from the number table and by Missing; stored images keep the default 0.
        /// </summary>
        public int Number { get; internal set; }
        public bool IsMissing { get; private set; }
        public string DisplayLabel { get { return Label + "  (#" + Number.ToString() + ")"; } }
        /// <summary>
        /// Stands in for a positive number that matches no icon, so the number survives in the
        /// label, for example "Missing icon  (#57)".
        /// </summary>
        internal static SidebarIcon Missing(int number)
        { return new SidebarIcon(number.ToString(CultureInfo.InvariantCulture), "Missing icon", "\uE7BA") { Number = number, IsMissing = true }; }
        public string Label { get; }
        public string Glyph { get; }
        /// <summary>
        /// Stored only creates "u:" keys, while Resolve also accepts "m:" and maps it to the same
        /// "u:" asset.
        /// </summary>
        public bool IsCustom { get { return Key.StartsWith("u:") || Key.StartsWith("m:"); } }
        public bool Monochrome { get; }
        public string SearchText { get; }
        public ImageSource Art { get { return art.Value; } }
        /// <summary>
        /// Returns a fresh copy, so callers cannot change the bytes behind the cached art.
        /// </summary>
        public byte[] PngBytes { get { return png == null ? null : (byte[])png.Clone(); } }
        /// <summary>
        /// Glyph icons render one character from the Segoe MDL2 Assets font at size 24 as white
        /// geometry; only the alpha is used when IconArt masks it.
        /// </summary>
        private SidebarIcon(string key, string label, string glyph)
        {
            Key = key; Label = label; Glyph = glyph; Monochrome = true;
            SearchText = label + " " + key;
            art = new Lazy<ImageSource>(() =>
            {
                var formatted = new FormattedText(glyph, CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                    new Typeface("Segoe MDL2 Assets"), 24, System.Windows.Media.Brushes.White, 1.0);
                var image = new DrawingImage(new GeometryDrawing(System.Windows.Media.Brushes.White, null, formatted.BuildGeometry(new Point(0, 0))));
                image.Freeze(); return image;
            });
        }
        /// <summary>
        /// Path icons come from an "icon" element with key and label attributes and child "path"
        /// elements holding SVG-style path data.
        /// </summary>
        private SidebarIcon(XElement node)
        {
            Key = (string)node.Attribute("key"); Label = (string)node.Attribute("label"); Glyph = ""; Monochrome = true;
            SearchText = Label + " " + DutchKeywords(Label);
            art = new Lazy<ImageSource>(delegate()
            {
                DrawingGroup group = new DrawingGroup();
                // The transparent 24 by 24 rectangle fixes the drawing bounds to the full icon
                // box, so paths keep their place instead of being cropped to their own extent.
                group.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.Transparent, null,
                    new RectangleGeometry(new Rect(0, 0, 24, 24))));
                foreach (XElement path in node.Elements("path"))
                {
                    group.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.White, null,
                        Geometry.Parse(((string)path.Attribute("rule") == "evenodd" ? "F0 " : "F1 ") + (string)path.Attribute("d"))));
                }
                DrawingImage image = new DrawingImage(group); image.Freeze(); return image;
            });
        }

        /// <summary>
        /// Clones the input so later changes by the caller do not affect the stored bytes.
        /// </summary>
        private SidebarIcon(string key, string label, byte[] data, bool monochrome)
        {
            Key = key; Label = label; Glyph = ""; Monochrome = monochrome; SearchText = label;
            png = (byte[])data.Clone();
            art = new Lazy<ImageSource>(() => DecodePng(png));
        }

        /// <summary>
        /// Accepts only "u:" plus 24 lowercase hex digits. It decodes the PNG once up front so bad
        /// data throws here and not later on first render.
        /// </summary>
        public static SidebarIcon Stored(string key, string label, byte[] data)
        {
            if (!Regex.IsMatch(key ?? "", @"\Au:[a-f0-9]{24}\z")) throw new ArgumentException("Invalid image key.");
            DecodePng(data);
            return new SidebarIcon(key, label, data, false);
        }

        private static BitmapSource DecodePng(byte[] data)
        {
            // Checks the size range, 24 bytes to 2 MiB, and the first four bytes of the PNG
            // signature before handing the data to the decoder.
            if (data == null || data.Length < 24 || data.Length > 2097152 || data[0] != 137 ||
                data[1] != 80 || data[2] != 78 || data[3] != 71)
                throw new ArgumentException("Invalid stored PNG.");
            CheckPngDimensions(data, 0, 256);
            using (MemoryStream ms = new MemoryStream(data))
            {
                // OnLoad decodes all pixels immediately, which lets the MemoryStream be disposed
                // before the frame is used.
                BitmapFrame frame = BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (frame.PixelWidth > 256 || frame.PixelHeight > 256) throw new ArgumentException("The stored image is too large.");
                frame.Freeze();
                return frame;
            }
        }

        /// <summary>
        /// Reads a PNG or ICO file of at most 5 MB and takes its largest frame. It scales that
        /// frame down so the longer side is at most 128 pixels, re-encodes it as PNG and wraps it
        /// through Stored with a fresh key. The file name without its extension becomes the label.
        /// </summary>
        public static SidebarIcon Import(string path)
        {
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (extension != ".png" && extension != ".ico") throw new ArgumentException("Choose a PNG or ICO file.");
            FileInfo info = new FileInfo(path); if (info.Length > 5242880) throw new ArgumentException("Choose a file no larger than 5 MB.");
            byte[] source = File.ReadAllBytes(path);
            // Header checks bound the dimensions before the full decoder runs.
            if (extension == ".png") CheckPngDimensions(source, 0, 4096); else CheckIco(source);
            BitmapSource original;
            using (MemoryStream ms = new MemoryStream(source))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // Guards against content that does not match the extension, for example PNG data
                // saved under a .png name that the decoder reads as something else.
                if ((extension == ".png" && !(decoder is PngBitmapDecoder)) || (extension == ".ico" && !(decoder is IconBitmapDecoder)))
                    throw new ArgumentException("The contents do not match the file type.");
                // Picks the frame with the most pixels; the long cast keeps 4096 × 4096 products
                // from overflowing int.
                original = decoder.Frames.OrderByDescending(f => (long)f.PixelWidth * f.PixelHeight).First();
                if (original.PixelWidth > 4096 || original.PixelHeight > 4096) throw new ArgumentException("Maximum dimensions: 4096 × 4096 pixels.");
                original.Freeze();
            }
            // A 512 × 256 frame gives min(1, 128/512) = 0.25, producing 128 × 64; a 100 × 50 frame
            // keeps scale 1, so images are never enlarged.
            double scale = Math.Min(1, 128.0 / Math.Max(original.PixelWidth, original.PixelHeight));
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext c = visual.RenderOpen())
                c.DrawImage(original, new Rect(0, 0, original.PixelWidth * scale, original.PixelHeight * scale));
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(original.PixelWidth * scale)),
                Math.Max(1, (int)Math.Ceiling(original.PixelHeight * scale)), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream output = new MemoryStream())
            {
                encoder.Save(output);
                // Guid "N" format is 32 lowercase hex digits, so the first 24 satisfy the key
                // pattern in Stored.
                return Stored("u:" + Guid.NewGuid().ToString("N").Substring(0, 24), System.IO.Path.GetFileNameWithoutExtension(path), output.ToArray());
            }
        }

        /// <summary>
        /// Reads width and height from the IHDR chunk, which per the PNG layout sits at offsets 16
        /// and 20 as big-endian 32-bit values.
        /// </summary>
        private static void CheckPngDimensions(byte[] bytes, int offset, int maximum)
        {
            if (offset < 0 || bytes.Length - offset < 24 || bytes[offset] != 137 || bytes[offset + 1] != 80 ||
                bytes[offset + 2] != 78 || bytes[offset + 3] != 71) throw new ArgumentException("Invalid PNG.");
            long width = 0, height = 0;
            // Big-endian accumulation: bytes 0, 0, 1, 0 give width 256.
            for (int i = 0; i < 4; i++) { width = width * 256 + bytes[offset + 16 + i]; height = height * 256 + bytes[offset + 20 + i]; }
            if (width < 1 || height < 1 || width > maximum || height > maximum)
                throw new ArgumentException("The image is larger than " + maximum + " × " + maximum + " pixels.");
        }

        /// <summary>
        /// Walks the ICO header (reserved 0, type 1, image count) and its 16-byte directory
        /// entries. Each entry's data size and offset must lie inside the file.
        /// </summary>
        private static void CheckIco(byte[] bytes)
        {
            if (bytes.Length < 6 || BitConverter.ToUInt16(bytes, 0) != 0 || BitConverter.ToUInt16(bytes, 2) != 1)
                throw new ArgumentException("Invalid ICO.");
            int count = BitConverter.ToUInt16(bytes, 4);
            if (count < 1 || count > 64 || bytes.Length < 6 + count * 16) throw new ArgumentException("Invalid ICO format.");
            for (int i = 0; i < count; i++)
            {
                uint size = BitConverter.ToUInt32(bytes, 6 + i * 16 + 8), offset = BitConverter.ToUInt32(bytes, 6 + i * 16 + 12);
                if (offset > int.MaxValue || size < 4 || (long)offset + size > bytes.Length) throw new ArgumentException("Invalid ICO frame.");
                // A frame starting with byte 137 is embedded PNG and is checked like one, capped
                // at 256.
                if (bytes[(int)offset] == 137) CheckPngDimensions(bytes, (int)offset, 256);
                else if (size >= 40)
                {
                    // Bitmap frames begin with a header holding width at +4 and height at +8;
                    // height may reach 512 because ICO bitmaps store image and mask rows together.
                    int width = BitConverter.ToInt32(bytes, (int)offset + 4), height = BitConverter.ToInt32(bytes, (int)offset + 8);
                    if (width < 1 || width > 256 || height < 1 || height > 512) throw new ArgumentException("Invalid ICO dimensions.");
                }
                else throw new ArgumentException("Unsupported ICO frame.");
            }
        }
        /// <summary>
        /// "0" gives None; any other unknown or null key falls back to the "document" icon, so Find
        /// never returns null.
        /// </summary>
        public static SidebarIcon Find(string key)
        { return key == "0" ? None : (key != null && lookup.TryGetValue(key.Trim(), out SidebarIcon icon)) ? icon : lookup["document"]; }

        public static bool IsBuiltIn(string key)
        { return key != null && lookup.ContainsKey(key); }

        /// <summary>
        /// Accepts a number, a "u:" or "m:" asset key, or a built-in key, after trimming and
        /// lowercasing.
        /// </summary>
        public static SidebarIcon Resolve(string key, IEnumerable<SidebarIcon> assets)
        {
            int number;
            string normal = (key ?? "").Trim().ToLowerInvariant();
            if (int.TryParse(normal, out number))
            {
                if (number == 0) return None;
                // Built-ins are searched before assets, so a number shared by both resolves to the
                // built-in.
                SidebarIcon icon = All.Concat(assets).FirstOrDefault(i => i.Number == number);
                if (icon != null) return icon;
                // A negative number with no match falls through to Find and ends as the "document"
                // icon.
                if (number > 0) return Missing(number);
            }
            if (normal.StartsWith("u:") || normal.StartsWith("m:"))
            {
                // Compares against the lowercased key, which matches because Stored keys are
                // lowercase hex.
                SidebarIcon asset = assets.FirstOrDefault(a => a.Key == "u:" + normal.Substring(2));
                if (asset != null) return asset;
            }
            return Find(normal);
        }

        /// <summary>
        /// Builds the eight glyph icons, then the embedded path icons, then assigns each icon its
        /// number from lines of the form "number|key".
        /// </summary>
        private static IReadOnlyList<SidebarIcon> Build()
        {
            List<SidebarIcon> icons = new List<SidebarIcon>();
            icons.Add(new SidebarIcon("home", "Home", "\uE80F")); icons.Add(new SidebarIcon("people", "People", "\uE716"));
            icons.Add(new SidebarIcon("report", "Chart", "\uE9D9")); icons.Add(new SidebarIcon("settings", "Settings", "\uE713"));
            icons.Add(new SidebarIcon("folder", "Folder", "\uE8B7")); icons.Add(new SidebarIcon("calendar", "Calendar", "\uE787"));
            icons.Add(new SidebarIcon("search", "Search", "\uE721")); icons.Add(new SidebarIcon("document", "Document", "\uE8A5"));
            using (System.IO.Stream s = typeof(SidebarIcon).Assembly.GetManifestResourceStream("AccessSidebar.Assets.Fluent.xml"))
                icons.AddRange(XDocument.Load(s).Root.Elements("icon").Select(n => new SidebarIcon(n)));
            using (System.IO.Stream s = typeof(SidebarIcon).Assembly.GetManifestResourceStream("AccessSidebar.Assets.IconNumbers.txt"))
            using (System.IO.StreamReader reader = new System.IO.StreamReader(s))
            {
                Dictionary<string, int> numbers = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split('|')).ToDictionary(p => p[1], p => int.Parse(p[0], CultureInfo.InvariantCulture));
                // Every built-in key must appear in the number table, or the indexer throws and
                // the type fails to initialise.
                foreach (SidebarIcon icon in icons) icon.Number = numbers[icon.Key];
            }
            return icons.AsReadOnly();
        }

        /// <summary>
        /// Adds Dutch search words by substring match on the lowercased label; "Bedroom" matches
        /// both "bed" and "room" and gains " bed hotel kamer kamer hotel".
        /// </summary>
        private static string DutchKeywords(string label)
        {
            string normal = label.ToLowerInvariant(); string keywords = "";
            string[] rules = { "building|gebouw hotel kantoor", "bed|bed hotel kamer", "room|kamer hotel", "person|persoon klant medewerker",
                "people|mensen klanten groep", "calendar|kalender planning afspraak", "document|document bestand rapport", "chart|grafiek rapport omzet",
                "money|geld betaling factuur", "payment|betaling factuur", "food|eten restaurant", "drink|drinken restaurant", "mail|post email",
                "folder|map bestanden", "home|huis start", "settings|instellingen", "search|zoeken", "print|afdrukken printer", "vehicle|vervoer auto",
                "lock|slot beveiliging", "phone|telefoon", "clock|klok tijd", "check|goedkeuren controle", "alert|melding waarschuwing",
                "database|database gegevens", "delete|verwijderen prullenbak" };
            foreach (string rule in rules) { string[] parts = rule.Split('|'); if (normal.Contains(parts[0])) keywords += " " + parts[1]; }
            return keywords;
        }
    }

    /// <summary>
    /// Draws an icon's art scaled uniformly and centred within the element's actual size. Both
    /// properties use AffectsRender, so changing either one redraws the element.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class IconArt : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(SidebarIcon), typeof(IconArt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(System.Windows.Media.Brush), typeof(IconArt), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public SidebarIcon Icon { get { return (SidebarIcon)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public System.Windows.Media.Brush Foreground { get { return (System.Windows.Media.Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Skips None and zero-sized layouts.
            if (Icon == null || (Icon.Number == 0 && Icon.Key == "0") || ActualWidth <= 0 || ActualHeight <= 0) return;
            ImageSource source = Icon.Art;
            // A 48 × 32 element with 24 × 24 art gives min(2, 1.333) = 1.333, drawing 32 × 32 at x
            // = 8, y = 0.
            double scale = Math.Min(ActualWidth / source.Width, ActualHeight / source.Height);
            Rect target = new Rect((ActualWidth - source.Width * scale) / 2, (ActualHeight - source.Height * scale) / 2, source.Width * scale, source.Height * scale);
            if (Icon.Monochrome)
            {
                // Monochrome art acts only as an alpha mask over a rectangle filled with
                // Foreground, so white glyphs and paths take the current colour; imported images
                // are drawn in their own colours.
                dc.PushOpacityMask(new ImageBrush(source) { Stretch = Stretch.Fill });
                dc.DrawRectangle(Foreground, null, target); dc.Pop();
            }
            else dc.DrawImage(source, target);
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class IconPickerRow
    {
        public string Key { get; }
        public string Label { get; }
        public string Caption { get; }
        public string IconKey { get; }
        public string PanelKey { get; }
        public IconPickerRow(string key, string caption, string icon) : this(key, caption, icon, null)
        { }
        /// <summary>
        /// Label appends the row key in the same "  (#...)" form that DisplayLabel uses; the
        /// shorter constructor leaves PanelKey null.
        /// </summary>
        public IconPickerRow(string key, string caption, string icon, string panelKey)
        { Key = key; Caption = caption; Label = caption + "  (#" + key + ")"; IconKey = icon; PanelKey = panelKey; }
    }
}
