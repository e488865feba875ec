/*
 * A WinForms user control hosts a WPF SidebarView through an ElementHost and exposes that sidebar
 * to VBA and to an ActiveX container. The menu lives in the items and panels lists. It is built by
 * the Add calls, either directly or staged between a Begin call and EndMenuUpdate, or it is read
 * from Access tables by LoadMenu; every menu change ends in RefreshMenu, which hands both lists to
 * the view. The look settings, the seven OLE colours and the custom icons are kept in fields, and
 * their setters redraw the view and mark the host dirty. SettingsData packs all of these into one
 * XML string, while the OLE and persistence interfaces are answered through ICustomQueryInterface
 * and forwarded by name to the framework's own implementation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml.Linq;

namespace AccessSidebar
{
    /// <summary>
    /// The navigation sidebar for Access forms: a WinForms control hosting the WPF SidebarView. Its
    /// menu comes from VBA or from the navigation tables in the database (LoadMenu); a click on an
    /// item raises NavigationClick with the item's key.
    /// </summary>
    [ComVisible(true), Guid("9FAC18B7-C941-4019-92DB-8E04FAA914B5"), ProgId("DaldaNix.AccessSidebar"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IStandardSidebarAutomation)), ComSourceInterfaces(typeof(ISidebarEvents)), DefaultEvent("NavigationClick")]
    public sealed class SidebarControl : UserControl, ISidebarControl, ISidebarIconPicker, ISidebarDiagnostics, ISidebarPresentation, ISidebarLayout, ISidebarMenu, ISidebarMenuEditing, ISidebarPanels, ISidebarSettings, ISidebarText, ISidebarColors, ISidebarIconLibrary, IUniformAutomation, IStandardSidebarAutomation,
        ISidebarOleObject, ISidebarPersistStorage, ISidebarPersistPropertyBag, ISidebarPersistStream, ISidebarPropertyPages, ICustomQueryInterface
    {
        /// <summary>The view's brushes, in the order of the seven colours (SidebarColorEditor's order).</summary>
        static readonly string[] BrushKeys = { "PanelBrush", "TextBrush", "MutedBrush", "AccentBrush", "HoverBrush", "SelectedBrush", "SelectedTextBrush" };
        /// <summary>
        /// The view fills the whole control, and the constructor makes it the host's only child.
        /// </summary>
        readonly ElementHost host = new ElementHost { Dock = DockStyle.Fill };
        readonly SidebarView view = new SidebarView();
        /// <summary>
        /// Until LoadMenu or an EndMenuUpdate replaces it, the menu shows SidebarItem.Examples()
        /// and has no panels.
        /// </summary>
        List<SidebarItem> items = SidebarItem.Examples();
        /// <summary>
        /// Panels that items refer to through their PanelKey; the list stays empty until panels are
        /// added or loaded.
        /// </summary>
        List<SidebarPanel> panels = new List<SidebarPanel>();
        /// <summary>Menu entries and panels staged by BeginMenuUpdate or BeginPanelUpdate; null when no update runs.</summary>
        List<SidebarItem> stagedItems; List<SidebarPanel> stagedPanels;
        /// <summary>
        /// The custom icons this control carries. Those added by ImportCustomIcon or from a library
        /// are numbered 10000 and up, and SettingsData saves all of them.
        /// </summary>
        readonly List<SidebarIcon> assets = new List<SidebarIcon>();
        /// <summary>
        /// Rows for the standalone picker; AddIconPickerItem fills the list and only
        /// ClearIconPickerItems empties it.
        /// </summary>
        readonly List<IconPickerRow> pickerRows = new List<IconPickerRow>();
        /// <summary>
        /// These defaults match the DefaultValue attributes on the corresponding properties.
        /// </summary>
        string theme = "Turquoise", style = "Modern", header1 = "WORKSPACE", header2 = "Navigation", footer = "Access Workspace";
        string menuTable = "tblSidebarMenu", panelTable = "tblSidebarPanels", selectedIconItemKey = "", selectedIconKey = "";
        /// <summary>
        /// Holds one OLE colour per BrushKeys entry, in the same index order; ResetColors fills
        /// them from the theme.
        /// </summary>
        readonly int[] colors = new int[7];
        bool captionsBelow;

        /// <summary>
        /// Raised with the item's key when an item in the view is clicked; COM clients receive it
        /// through ISidebarEvents.
        /// </summary>
        public event NavigationClickEventHandler NavigationClick;

        public SidebarControl()
        {
            // The default size is 260 by 520 pixels.
            Size = new Size(260, 520);
            host.Child = view;
            Controls.Add(host);
            // A click in the view raises NavigationClick with the clicked item's key, routed
            // through ActiveXHost.Notify instead of being invoked directly.
            view.NavigationRequested += key => DaldaNix.ActiveXHost.Notify(NavigationClick, h => ((NavigationClickEventHandler)h)(key));
            // The colours have to be filled before RefreshView runs, because RefreshView turns
            // each colour into a view brush.
            ResetColors();
            // This first refresh draws the example menu in the default theme.
            RefreshView();
        }

        /// <summary>The Access application of the last LoadMenu, which the settings pages read the tables through.</summary>
        internal object Application { get; private set; }

        /// <summary>
        /// The assembly's version as text; the About window also shows it.
        /// </summary>
        [Browsable(false)] public string ComponentVersion { get { return GetType().Assembly.GetName().Version.ToString(); } }

        // ---- Menu ----

        public void BeginMenuUpdate() { stagedItems = new List<SidebarItem>(); stagedPanels = stagedPanels ?? new List<SidebarPanel>(); }
        /// <summary>Also starts a menu update, so panels and their items are applied together at EndMenuUpdate.</summary>
        public void BeginPanelUpdate() { stagedPanels = new List<SidebarPanel>(); stagedItems = stagedItems ?? new List<SidebarItem>(); }

        /// <summary>
        /// Adds an entry that belongs to no panel; AddItem decides whether it goes to the staged
        /// list or straight into the live menu.
        /// </summary>
        public void AddMenuItem(string key, string caption, string iconKey, string actionType, string objectName) { AddItem(new SidebarItem(key, caption, iconKey, actionType, objectName)); }
        /// <summary>
        /// While an update is staged, the panel goes to the staged list; otherwise it goes live and
        /// the menu is redrawn at once. A null or empty key, or a key already in that list, throws,
        /// and a null caption is stored as empty.
        /// </summary>
        public void AddPanel(string key, string caption)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("A panel needs a key.");
            List<SidebarPanel> target = stagedPanels ?? panels;
            if (target.Any(p => p.Key == key)) throw new ArgumentException("A panel with key '" + key + "' already exists.");
            target.Add(new SidebarPanel(key, caption ?? ""));
            if (stagedPanels == null) RefreshMenu();
        }
        public void AddPanelItem(string panelKey, string itemKey, string caption, string iconKey, string actionType, string objectName)
        {
            // During an update only the staged panels are searched. After a plain BeginMenuUpdate,
            // a live panel is therefore not found here until AddPanel stages it again.
            if (!(stagedPanels ?? panels).Any(p => p.Key == panelKey)) throw new ArgumentException("No panel with key '" + panelKey + "'.");
            AddItem(new SidebarItem(itemKey, caption, iconKey, actionType, objectName) { PanelKey = panelKey });
        }

        /// <summary>
        /// Both Add calls go through here. The key must be non-empty and must not already be in the
        /// target list, and the icon art is resolved at this moment against the embedded assets as
        /// they currently stand.
        /// </summary>
        void AddItem(SidebarItem item)
        {
            if (string.IsNullOrEmpty(item.Key)) throw new ArgumentException("A menu item needs a key.");
            List<SidebarItem> target = stagedItems ?? items;
            if (target.Any(i => i.Key == item.Key)) throw new ArgumentException("A menu item with key '" + item.Key + "' already exists.");
            item.IconArt = SidebarIcon.Resolve(item.IconKey, assets);
            target.Add(item);
            if (stagedItems == null) RefreshMenu();
        }

        /// <summary>The staged entries replace the menu; staged panels, if any, replace the panels.</summary>
        public void EndMenuUpdate()
        {
            // Calling this without a Begin call throws and leaves the menu unchanged.
            if (stagedItems == null) throw new InvalidOperationException("Call BeginMenuUpdate first.");
            items = stagedItems;
            // The staged panels replace the live ones when at least one panel was staged, or when
            // no staged item belongs to a panel. For example, BeginMenuUpdate followed by three
            // items with no panel clears the panels, while staged items that carry panel keys with
            // an empty staged panel list keep the current panels.
            if (stagedPanels.Count > 0 || items.All(i => string.IsNullOrEmpty(i.PanelKey))) panels = stagedPanels;
            // Clearing both lists ends the update, so later Add calls go live again.
            stagedItems = null; stagedPanels = null;
            RefreshMenu();
        }
        /// <summary>
        /// Throws away everything staged; the live menu is left as it is and is not redrawn.
        /// </summary>
        public void CancelMenuUpdate() { stagedItems = null; stagedPanels = null; }

        /// <summary>
        /// Both lookups search only the live menu, never staged entries, and an unknown key throws
        /// ArgumentException.
        /// </summary>
        public string GetActionType(string key) { return Item(key).ActionType; }
        public string GetObjectName(string key) { return Item(key).ObjectName; }
        /// <summary>
        /// Matches keys exactly and case-sensitively, and throws instead of returning null, so
        /// callers can use the result directly.
        /// </summary>
        SidebarItem Item(string key) { SidebarItem item = items.FirstOrDefault(i => i.Key == key); if (item == null) throw new ArgumentException("No menu item with key '" + key + "'."); return item; }
        SidebarPanel Panel(string key) { SidebarPanel panel = panels.FirstOrDefault(p => p.Key == key); if (panel == null) throw new ArgumentException("No panel with key '" + key + "'."); return panel; }

        /// <summary>
        /// Removing a panel also removes every item filed under it. These edit calls change the
        /// live lists even while an update is staged.
        /// </summary>
        public void RemovePanel(string panelKey) { SidebarPanel panel = Panel(panelKey); panels.Remove(panel); items.RemoveAll(i => i.PanelKey == panelKey); RefreshMenu(); }
        /// <summary>
        /// Removes the item with this key, whether or not it belongs to a panel.
        /// </summary>
        public void RemovePanelItem(string itemKey) { items.Remove(Item(itemKey)); RefreshMenu(); }
        /// <summary>
        /// Entries are replaced with new objects rather than changed in place; a rename keeps the
        /// key, the icon key and the resolved art.
        /// </summary>
        public void RenamePanel(string panelKey, string caption) { SidebarPanel old = Panel(panelKey); Replace(old, new SidebarPanel(old.Key, caption ?? "", old.IconKey) { IconArt = old.IconArt }); }
        public void RenamePanelItem(string itemKey, string caption) { SidebarItem old = Item(itemKey); Replace(old, new SidebarItem(old.Key, caption ?? "", old.IconKey, old.ActionType, old.ObjectName) { PanelKey = old.PanelKey, IconArt = old.IconArt }); }
        /// <summary>The icon editing calls take icon numbers, as IconNumber gives them.</summary>
        public void SetPanelIcon(string panelKey, int iconNumber) { SidebarPanel old = Panel(panelKey); string key = IconKey(iconNumber); Replace(old, new SidebarPanel(old.Key, old.Caption, key) { IconArt = SidebarIcon.Resolve(key, assets) }); }
        /// <summary>
        /// IconKey throws for an unknown number before anything is replaced, and the new art is
        /// resolved from the embedded assets.
        /// </summary>
        public void SetPanelItemIcon(string itemKey, int iconNumber) { SidebarItem old = Item(itemKey); string key = IconKey(iconNumber); Replace(old, new SidebarItem(old.Key, old.Caption, key, old.ActionType, old.ObjectName) { PanelKey = old.PanelKey, IconArt = SidebarIcon.Resolve(key, assets) }); }
        /// <summary>
        /// The new entry is written at the old entry's IndexOf position, so the menu order is
        /// preserved.
        /// </summary>
        void Replace(SidebarPanel old, SidebarPanel next) { panels[panels.IndexOf(old)] = next; RefreshMenu(); }
        void Replace(SidebarItem old, SidebarItem next) { items[items.IndexOf(old)] = next; RefreshMenu(); }

        /// <summary>
        /// Each name is validated before it is stored; an invalid name throws and the old name
        /// stays.
        /// </summary>
        [DefaultValue("tblSidebarMenu")] public string MenuTableName { get { return menuTable; } set { ValidateTableName(value); menuTable = value; MarkOleSettingsDirty(); } }
        [DefaultValue("tblSidebarPanels")] public string PanelTableName { get { return panelTable; } set { ValidateTableName(value); panelTable = value; MarkOleSettingsDirty(); } }

        /// <summary>An Access table name: not empty, at most 64 characters, none of the characters Access refuses.</summary>
        internal static void ValidateTableName(string name)
        {
            // For example, " tblMenu" fails because it differs from its trimmed form, and
            // "tbl.Menu" fails on the dot. A 64-character name passes and a 65-character name
            // fails.
            if (string.IsNullOrWhiteSpace(name) || name.Length > 64 || name != name.Trim() || name.IndexOfAny(new[] { '.', '!', '`', '[', ']', '"' }) >= 0 || name.Any(char.IsControl))
                throw new ArgumentException("Enter a valid Access table name (at most 64 characters, without . ! ` [ ] or quotes).");
        }

        /// <summary>Reads the menu from the navigation tables named by MenuTableName and PanelTableName.</summary>
        public void LoadMenu(object application)
        {
            // The store uses the table names as they are at this moment, so MenuTableName and
            // PanelTableName must be set before calling.
            var store = new AccessIconStore(application, menuTable, panelTable, this);
            List<IconPickerRow> rows = store.Read();
            List<SidebarPanel> read = store.ReadPanels();
            List<SidebarIcon> known = store.ReadAssets();
            // The navigation items are built from the rows that Read returned, so Read has to run
            // first.
            List<SidebarItem> loaded = store.ReadNavigationItems(rows);
            // When each item's art is resolved, the icons stored in the database are listed ahead
            // of the embedded ones.
            foreach (SidebarItem item in loaded) item.IconArt = SidebarIcon.Resolve(item.IconKey, known.Concat(assets));
            // The fields change only after every read has succeeded, so a failing read leaves the
            // menu, the panels and Application as they were. Any staged update is discarded.
            Application = application;
            items = loaded; panels = read; stagedItems = null; stagedPanels = null;
            RefreshMenu();
        }

        /// <summary>Stores one item's icon in the navigation table and shows it.</summary>
        public void SetElementIcon(object application, string elementKey, int iconNumber)
        {
            var store = new AccessIconStore(application, menuTable, panelTable, this);
            // Read runs before SaveIcons, but the rows it returns are not used here.
            store.Read();
            string key = IconKey(iconNumber);
            // Only an embedded asset with the chosen key is passed along to be saved with the
            // choice; a built-in key matches no asset and passes an empty sequence.
            store.SaveIcons(new Dictionary<string, string> { { elementKey, key } }, assets.Where(a => a.Key == key));
            SidebarItem item = items.FirstOrDefault(i => i.Key == elementKey);
            // The view changes only when the item is in the current menu; otherwise only the table
            // is updated.
            if (item != null) SetPanelItemIcon(elementKey, iconNumber);
        }

        // ---- Icons ----

        /// <summary>The custom icons this control carries; they are saved with the form.</summary>
        internal IEnumerable<SidebarIcon> EmbeddedAssets { get { return assets; } }
        /// <summary>Carries the icons imported on the Icons page, so numbered menus can show them.</summary>
        internal void AddEmbeddedAssets(IEnumerable<SidebarIcon> icons) { foreach (SidebarIcon icon in icons) if (!assets.Any(a => a.Key == icon.Key)) assets.Add(icon); MarkOleSettingsDirty(); }

        /// <summary>Adds a PNG or ICO file as a custom icon, numbered from 10000 up, and returns its number.</summary>
        public int ImportCustomIcon(string path)
        {
            // Import supplies the icon's key, caption and art; only its number is assigned here.
            SidebarIcon icon = SidebarIcon.Import(path);
            // With no assets the number is 10000; with assets numbered 10000 and 10003 the next
            // one is 10004. The checked addition throws OverflowException instead of wrapping past
            // int.MaxValue.
            icon.Number = assets.Count == 0 ? 10000 : Math.Max(10000, checked(assets.Max(a => a.Number) + 1));
            assets.Add(icon);
            MarkOleSettingsDirty();
            return icon.Number;
        }

        /// <summary>A built-in key's number, or a custom icon's ("u:" or "m:" key); "0" is no icon.</summary>
        public int IconNumber(string key)
        {
            // For example, " U:Logo " becomes "u:logo".
            string normal = (key ?? "").Trim().ToLowerInvariant();
            if (normal == "0") return 0;
            if (SidebarIcon.IsBuiltIn(normal)) return SidebarIcon.Find(normal).Number;
            // Both prefixes look up the "u:" form, so "m:logo" and "u:logo" return the same
            // number. Asset keys are compared exactly against that lowercased form.
            SidebarIcon asset = normal.StartsWith("u:") || normal.StartsWith("m:") ? assets.FirstOrDefault(a => a.Key == "u:" + normal.Substring(2)) : null;
            if (asset == null) throw new ArgumentException("Unknown icon key: " + key);
            return asset.Number;
        }

        public string IconKey(int number)
        {
            // The number is passed to Resolve as invariant text, so 10004 becomes "10004".
            SidebarIcon icon = SidebarIcon.Resolve(number.ToString(CultureInfo.InvariantCulture), assets);
            // A missing icon and a negative number both throw, so any key that is returned belongs
            // to a resolved icon.
            if (icon.IsMissing || number < 0) throw new ArgumentException("Unknown icon number: " + number);
            return icon.Key;
        }

        /// <summary>
        /// The custom icons as one string: for each icon its number, key, caption (Base64 of UTF-8)
        /// and PNG (Base64), joined by '|'; icons are joined by ';'.
        /// </summary>
        public string ExportCustomIcons()
        {
            // Captions and PNG bytes are written as Base64, whose alphabet contains neither '|'
            // nor ';', so those fields cannot break the separators. With no assets the result is
            // an empty string.
            return string.Join(";", assets.Select(a => string.Join("|", a.Number.ToString(CultureInfo.InvariantCulture), a.Key, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(a.Label)), Convert.ToBase64String(a.PngBytes))));
        }

        /// <summary>Adds the icons of an exported library; all are checked before any is added, and icons already here are kept.</summary>
        public void ImportCustomIcons(string library)
        {
            // ReadIconLibrary and NewIcons both throw before AddRange runs, so a bad library adds
            // nothing.
            assets.AddRange(NewIcons(ReadIconLibrary(library), assets));
            MarkOleSettingsDirty();
            RefreshMenu();
        }

        /// <summary>Reads an exported library, decoding and checking every icon.</summary>
        static List<SidebarIcon> ReadIconLibrary(string library)
        {
            var read = new List<SidebarIcon>();
            // Empty entries are dropped, so null, "" or ";;" all read as no icons.
            foreach (string entry in (library ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                int number;
                // Each entry must have exactly four fields and a number of at least 10000, the
                // same range ImportCustomIcon uses.
                if (parts.Length != 4 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number < 10000) throw new ArgumentException("Invalid icon library.");
                SidebarIcon icon;
                // Base64 errors are rethrown as ArgumentException so they match the other format
                // errors.
                try { icon = SidebarIcon.Stored(parts[1], System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[2])), Convert.FromBase64String(parts[3])); }
                catch (FormatException error) { throw new ArgumentException("Invalid icon library.", error); }
                icon.Number = number;
                read.Add(icon);
            }
            return read;
        }

        /// <summary>The icons not yet among existing, refused when their numbers are taken or repeated.</summary>
        static List<SidebarIcon> NewIcons(List<SidebarIcon> read, IEnumerable<SidebarIcon> existing)
        {
            // Icons whose key is already present are skipped without comparison; only the
            // remaining icons have their numbers checked.
            List<SidebarIcon> added = read.Where(i => !existing.Any(a => a.Key == i.Key)).ToList();
            // For example, if u:a numbered 10000 is present, a library holding u:a 10000 and u:b
            // 10000 skips u:a and then refuses u:b because its number is taken. Two new icons that
            // share a number are refused as well.
            if (added.Any(i => existing.Any(a => a.Number == i.Number)) || added.Select(i => i.Number).Distinct().Count() != added.Count)
                throw new ArgumentException("The library uses icon numbers that are already taken.");
            return added;
        }

        public void ClearIconPickerItems() { pickerRows.Clear(); }
        /// <summary>
        /// Keys are not checked for duplicates, and rows are kept in call order.
        /// </summary>
        public void AddIconPickerItem(string itemKey, string caption, string currentIconKey) { pickerRows.Add(new IconPickerRow(itemKey, caption, currentIconKey)); }
        /// <summary>
        /// Both selections keep the values from the last accepted ShowIconPicker.
        /// </summary>
        [Browsable(false)] public string SelectedIconItemKey { get { return selectedIconItemKey; } }
        [Browsable(false)] public string SelectedIconKey { get { return selectedIconKey; } }

        /// <summary>Shows the icon picker on its own over the rows added; returns whether OK was pressed.</summary>
        public bool ShowIconPicker()
        {
            // The picker cannot open without rows.
            if (pickerRows.Count == 0) throw new InvalidOperationException("Add icon picker items first.");
            // The picker receives the rows, the assets, the panels and the current look, so it
            // previews the sidebar as it is configured.
            var picker = new IconPicker(pickerRows, false, assets, true, panels, theme, captionsBelow, header1, header2, footer);
            var window = new System.Windows.Window { Title = "Choose an icon", Content = picker, Width = 760, Height = 620, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen, ShowInTaskbar = false };
            bool ok = false;
            // Finished records whether OK was chosen and then closes the window; closing the
            // window any other way leaves ok false.
            picker.Finished += accepted => { ok = accepted; window.Close(); };
            IntPtr owner = FindForm()?.Handle ?? IntPtr.Zero;
            // When a form is found, it owns the dialog, which keeps the dialog above that window.
            if (owner != IntPtr.Zero) new System.Windows.Interop.WindowInteropHelper(window).Owner = owner;
            // ShowDialog blocks until the window closes.
            window.ShowDialog();
            if (!ok) return false;
            // The selection and any imported icons are taken only on OK, so a cancel changes
            // nothing.
            selectedIconItemKey = picker.SelectedItemKey; selectedIconKey = picker.SelectedIconKey;
            // An imported icon is added unless that same object is already in the list.
            foreach (SidebarIcon icon in picker.ImportedIcons) if (!assets.Contains(icon)) assets.Add(icon);
            MarkOleSettingsDirty();
            return true;
        }

        // ---- Look ----

        [DefaultValue("Turquoise")] public string Theme { get { return theme; } set { theme = SidebarThemes.Normalize(value); ResetColors(); RefreshView(); MarkOleSettingsDirty(); } }
        /// <summary>
        /// Any value other than the two styles throws; the input's case does not matter.
        /// </summary>
        [DefaultValue("Modern")] public string Style { get { return style; } set { style = NormalizeStyle(value); RefreshView(); MarkOleSettingsDirty(); } }
        /// <summary>
        /// Returns the canonical spelling, which is what RefreshView compares against exactly.
        /// </summary>
        static string NormalizeStyle(string value)
        {
            if (string.Equals(value, "Modern", StringComparison.OrdinalIgnoreCase)) return "Modern";
            if (string.Equals(value, "Classic", StringComparison.OrdinalIgnoreCase)) return "Classic";
            throw new ArgumentException("Style must be Modern or Classic.");
        }
        [DefaultValue(false)] public bool CaptionsBelow { get { return captionsBelow; } set { captionsBelow = value; RefreshView(); MarkOleSettingsDirty(); } }
        /// <summary>
        /// A null text is stored as an empty string, as in the two setters below.
        /// </summary>
        [DefaultValue("WORKSPACE")] public string Header1 { get { return header1; } set { header1 = value ?? ""; RefreshView(); MarkOleSettingsDirty(); } }
        [DefaultValue("Navigation")] public string Header2 { get { return header2; } set { header2 = value ?? ""; RefreshView(); MarkOleSettingsDirty(); } }
        [DefaultValue("Access Workspace")] public string Footer { get { return footer; } set { footer = value ?? ""; RefreshView(); MarkOleSettingsDirty(); } }

        /// <summary>Colours cross COM as OLE colour integers, in the order of SidebarColorEditor.</summary>
        [Browsable(false)] public int BackgroundColor { get { return colors[0]; } set { SetColor(0, value); } }
        [Browsable(false)] public int TextColor { get { return colors[1]; } set { SetColor(1, value); } }
        [Browsable(false)] public int MutedColor { get { return colors[2]; } set { SetColor(2, value); } }
        [Browsable(false)] public int AccentColor { get { return colors[3]; } set { SetColor(3, value); } }
        [Browsable(false)] public int HoverColor { get { return colors[4]; } set { SetColor(4, value); } }
        [Browsable(false)] public int SelectionColor { get { return colors[5]; } set { SetColor(5, value); } }
        [Browsable(false)] public int SelectedTextColor { get { return colors[6]; } set { SetColor(6, value); } }
        /// <summary>
        /// Raw access by BrushKeys index, from 0 to 6; any other index throws.
        /// </summary>
        internal int ColorValue(int index) { return colors[index]; }
        /// <summary>
        /// The round trip through ColorTranslator stores the integer that FromOle's colour converts
        /// back to. Every change redraws the view and marks the host dirty.
        /// </summary>
        void SetColor(int index, int value) { colors[index] = ColorTranslator.ToOle(ColorTranslator.FromOle(value)); RefreshView(); MarkOleSettingsDirty(); }
        /// <summary>
        /// Replaces any custom colours with the theme's palette.
        /// </summary>
        public void ResetThemeColors() { ResetColors(); RefreshView(); MarkOleSettingsDirty(); }

        /// <summary>The theme's colours, as SidebarThemes.Apply gives them to the view.</summary>
        void ResetColors()
        {
            // Palette mapping: Header supplies the hover colour, and the theme's Text colour fills
            // both the text slot and the selected-text slot.
            DaldaNix.ControlPalette p = DaldaNix.ControlThemes.Get(theme);
            Color[] palette = { p.Surface, p.Text, p.Muted, p.Accent, p.Header, p.Selection, p.Text };
            // The palette has seven entries, matching colors and BrushKeys index for index.
            for (int i = 0; i < colors.Length; i++) colors[i] = ColorTranslator.ToOle(palette[i]);
        }

        /// <summary>The theme name in slot 0, then the seven colours as invariant OLE integers, joined by ';'.</summary>
        internal string ThemeColorsData
        {
            // The result takes the form "Turquoise;c0;c1;c2;c3;c4;c5;c6", where each c is an
            // integer written in the invariant culture.
            get { return theme + ";" + string.Join(";", colors.Select(c => c.ToString(CultureInfo.InvariantCulture))); }
            // Unlike the Theme setter, this keeps the given colours instead of resetting them from
            // the theme.
            set { theme = ReadThemeColors(value, colors); RefreshView(); MarkOleSettingsDirty(); }
        }

        /// <summary>Reads ThemeColorsData, filling colors only once all of it is valid, and gives the theme's name.</summary>
        static string ReadThemeColors(string value, int[] colors)
        {
            string[] parts = (value ?? "").Split(';');
            // Only one name followed by seven colours is accepted.
            if (parts.Length != 8) throw new ArgumentException("Invalid theme colors.");
            string name = SidebarThemes.Normalize(parts[0]);
            // ToArray parses every colour before CopyTo runs, so a bad number throws while colors
            // is still unchanged.
            int[] read = parts.Skip(1).Select(p => ColorTranslator.ToOle(ColorTranslator.FromOle(int.Parse(p, NumberStyles.Integer, CultureInfo.InvariantCulture)))).ToArray();
            read.CopyTo(colors, 0);
            return name;
        }

        public void ResizeToTwips(int widthTwips, int heightTwips)
        {
            // Either dimension under 120 twips throws before anything changes.
            if (widthTwips < 120 || heightTwips < 120) throw new ArgumentOutOfRangeException("Control dimensions must be at least 120 twips.");
            // A twip is 1/1440 inch, so at 96 DPI, 2880 by 7200 twips gives a client size of 192
            // by 480 pixels.
            using (Graphics g = CreateGraphics()) ClientSize = new Size((int)Math.Round(widthTwips * g.DpiX / 1440.0), (int)Math.Round(heightTwips * g.DpiY / 1440.0));
            MarkOleSettingsDirty();
        }

        public string GetLayoutInfo()
        {
            // Formatted with the invariant culture; the view size is in WPF units rounded to whole
            // numbers.
            return string.Format(CultureInfo.InvariantCulture, "Control {0}x{1} px; view {2:0}x{3:0} px; captions {4}; {5} items in {6} panels; style {7}; theme {8}",
                Width, Height, view.ActualWidth, view.ActualHeight, captionsBelow ? "below" : "beside", items.Count, panels.Count, style, theme);
        }

        /// <summary>
        /// The single path by which menu contents reach the view.
        /// </summary>
        void RefreshMenu() { view.SetMenu(items, panels); }

        void RefreshView()
        {
            // Builds one brush per colour, using only the R, G and B components.
            for (int i = 0; i < BrushKeys.Length; i++)
            {
                Color c = ColorTranslator.FromOle(colors[i]);
                view.Resources[BrushKeys[i]] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B));
            }
            SidebarThemes.SetEarlyAlphaBrush(view, ColorTranslator.FromOle(colors[0]));
            view.CaptionsBelow = captionsBelow;
            view.SetTexts(header1, header2, footer);
            // Classic uses Tahoma with a 3D border, and Modern uses Segoe UI with no border.
            view.FontFamily = new System.Windows.Media.FontFamily(style == "Classic" ? "Tahoma" : "Segoe UI");
            BorderStyle = style == "Classic" ? BorderStyle.Fixed3D : BorderStyle.None;
            // Ends with a menu refresh, so every look change also redraws the menu.
            RefreshMenu();
        }

        // ---- Settings ----

        public void ShowSettings()
        {
            // The dialog is modal over the Access form and is disposed when it closes.
            using (var dialog = new SidebarSettingsDialog(this)) dialog.ShowDialog(FindForm());
        }

        /// <summary>
        /// Without a form the handle is zero, and the window then has no owner.
        /// </summary>
        public void AboutBox() { ShowAbout(FindForm()?.Handle ?? IntPtr.Zero); }

        /// <summary>The WPF About window, owned by the given window.</summary>
        internal void ShowAbout(IntPtr owner)
        {
            var window = new AboutWindow(theme, ComponentVersion) { Title = "About — Access Sidebar" };
            if (owner != IntPtr.Zero) new System.Windows.Interop.WindowInteropHelper(window).Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// Every setting and the custom icons as one XML string, saved with the form. A restore is
        /// read and checked whole before anything changes, and marks nothing dirty.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string SettingsData
        {
            get
            {
                // Version 1 is the only format the setter accepts. The icons travel as the
                // ExportCustomIcons string inside the icons element.
                return new XElement("sidebar", new XAttribute("version", 1), new XAttribute("style", style), new XAttribute("captionsBelow", captionsBelow),
                    new XAttribute("header1", header1), new XAttribute("header2", header2), new XAttribute("footer", footer),
                    new XAttribute("menuTable", menuTable), new XAttribute("panelTable", panelTable), new XAttribute("colors", ThemeColorsData),
                    new XElement("icons", ExportCustomIcons())).ToString(SaveOptions.DisableFormatting);
            }
            set
            {
                // Null or empty input leaves every setting as it is.
                if (string.IsNullOrEmpty(value)) return;
                XElement data = XElement.Parse(value);
                // A missing or different version throws before anything else is read.
                if ((int?)data.Attribute("version") != 1) throw new ArgumentException("Unknown settings version.");
                int[] readColors = new int[colors.Length];
                // The colours are read into a local array, so the live colours stay untouched if a
                // later check fails.
                string readTheme = ReadThemeColors((string)data.Attribute("colors"), readColors), readStyle = NormalizeStyle((string)data.Attribute("style"));
                string readMenu = (string)data.Attribute("menuTable"), readPanel = (string)data.Attribute("panelTable");
                // A missing table attribute reads as null and fails validation.
                ValidateTableName(readMenu); ValidateTableName(readPanel);
                // The icons are checked against no existing icons, so only repeated numbers within
                // the saved list are refused.
                List<SidebarIcon> icons = NewIcons(ReadIconLibrary((string)data.Element("icons")), new SidebarIcon[0]);
                // Everything is read and checked above; the fields are set directly, so nothing is marked dirty.
                theme = readTheme; readColors.CopyTo(colors, 0); style = readStyle;
                // Missing optional attributes fall back to false or to empty text.
                captionsBelow = (bool?)data.Attribute("captionsBelow") ?? false;
                header1 = (string)data.Attribute("header1") ?? ""; header2 = (string)data.Attribute("header2") ?? ""; footer = (string)data.Attribute("footer") ?? "";
                menuTable = readMenu; panelTable = readPanel;
                // The saved icons replace all the embedded ones.
                assets.Clear(); assets.AddRange(icons);
                RefreshView();
            }
        }
        /// <summary>
        /// Following the ShouldSerialize naming pattern, this tells the designer to always
        /// serialize SettingsData even though the property browser hides it.
        /// </summary>
        public bool ShouldSerializeSettingsData() { return true; }


        // ---- ActiveX host ----

        /// <summary>
        /// The framework's OLE interfaces are internal, so they are found by name and their
        /// mappings cached; where one is missing (Mono) its map stays empty and forwarding fails.
        /// </summary>
        static readonly InterfaceMapping OleMap = DaldaNix.ActiveXHost.FrameworkMap("IOleObject"), StorageMap = DaldaNix.ActiveXHost.FrameworkMap("IPersistStorage"), BagMap = DaldaNix.ActiveXHost.FrameworkMap("IPersistPropertyBag"), StreamMap = DaldaNix.ActiveXHost.FrameworkMap("IPersistStreamInit");

        /// <summary>
        /// Only these five interfaces are answered here. Each wrapper is made in Ignore mode so the
        /// request does not come back into this method, and every other IID gets the default
        /// handling.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            foreach (Type type in new[] { typeof(ISidebarOleObject), typeof(ISidebarPersistStorage), typeof(ISidebarPersistPropertyBag), typeof(ISidebarPersistStream), typeof(ISidebarPropertyPages) })
                if (iid == type.GUID) { pointer = Marshal.GetComInterfaceForObject(this, type, CustomQueryInterfaceMode.Ignore); return CustomQueryInterfaceResult.Handled; }
            return CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>The four property pages' CLSIDs; the caller frees the array.</summary>
        int ISidebarPropertyPages.GetPages(out PageIds pages)
        {
            // The CLSIDs are written in this order.
            Type[] types = { typeof(AppearancePropertyPage), typeof(NavigationPropertyPage), typeof(IconsPropertyPage), typeof(LayoutPropertyPage) };
            int size = Marshal.SizeOf(typeof(Guid));
            // Allocates one task-memory block holding four 16-byte GUIDs; ownership passes to the
            // caller, who frees it with CoTaskMemFree.
            IntPtr clsids = Marshal.AllocCoTaskMem(size * types.Length);
            // Each GUID goes at its own offset, so the third page's GUID starts at byte 32.
            for (int i = 0; i < types.Length; i++) Marshal.StructureToPtr(types[i].GUID, clsids + i * size, false);
            pages = new PageIds { Count = (uint)types.Length, Elements = clsids };
            // Returns 0, which is S_OK.
            return 0;
        }

        /// <summary>
        /// Every forwarded call returns the HRESULT of the framework's method of the same name,
        /// found through the mapping.
        /// </summary>
        int Forward(InterfaceMapping map, string name, params object[] native) { return DaldaNix.ActiveXHost.Forward(this, map, name, native); }
        int Ole(string name, params object[] native) { return Forward(OleMap, name, native); }

        int ISidebarOleObject.SetClientSite(IntPtr p) { return Ole("SetClientSite", p); } int ISidebarOleObject.GetClientSite(IntPtr p) { return Ole("GetClientSite", p); }
        /// <summary>
        /// The host names arrive as UTF-16 string pointers and are passed on as strings. Unsigned
        /// arguments are cast to int throughout these forwarders.
        /// </summary>
        int ISidebarOleObject.SetHostNames(IntPtr a, IntPtr b) { return Ole("SetHostNames", Marshal.PtrToStringUni(a), Marshal.PtrToStringUni(b)); } int ISidebarOleObject.Close(uint n) { return Ole("Close", (int)n); }
        int ISidebarOleObject.SetMoniker(uint n, IntPtr p) { return Ole("SetMoniker", (int)n, p); } int ISidebarOleObject.GetMoniker(uint a, uint b, IntPtr p) { return Ole("GetMoniker", (int)a, (int)b, p); }
        int ISidebarOleObject.InitFromData(IntPtr p, int a, uint b) { return Ole("InitFromData", p, a, (int)b); } int ISidebarOleObject.GetClipboardData(uint n, IntPtr p) { return Ole("GetClipboardData", (int)n, p); }
        /// <summary>Verb -7 (OLEIVERB_PROPERTIES) opens the settings and saves them to the host; every other verb goes to the framework.</summary>
        int ISidebarOleObject.DoVerb(int verb, IntPtr msg, IntPtr site, int index, IntPtr parent, IntPtr rect) { if (verb == -7) { try { ShowSettings(); SaveOleSettings(); return 0; } catch (Exception ex) { return Marshal.GetHRForException(ex); } } return Ole("DoVerb", verb, msg, site, index, parent, rect); }
        /// <summary>
        /// Update is forwarded under the name OleUpdate.
        /// </summary>
        int ISidebarOleObject.EnumVerbs(IntPtr p) { return Ole("EnumVerbs", p); } int ISidebarOleObject.Update() { return Ole("OleUpdate"); } int ISidebarOleObject.IsUpToDate() { return Ole("IsUpToDate"); }
        int ISidebarOleObject.GetUserClassID(IntPtr p) { return Ole("GetUserClassID", p); } int ISidebarOleObject.GetUserType(uint n, IntPtr p) { return Ole("GetUserType", (int)n, p); }
        int ISidebarOleObject.SetExtent(uint n, IntPtr p) { return Ole("SetExtent", (int)n, p); } int ISidebarOleObject.GetExtent(uint n, IntPtr p) { return Ole("GetExtent", (int)n, p); }
        int ISidebarOleObject.Advise(IntPtr p, IntPtr c) { return Ole("Advise", p, c); } int ISidebarOleObject.Unadvise(uint n) { return Ole("Unadvise", (int)n); } int ISidebarOleObject.EnumAdvise(IntPtr p) { return Ole("EnumAdvise", p); }
        int ISidebarOleObject.GetMiscStatus(uint n, IntPtr p) { return Ole("GetMiscStatus", (int)n, p); } int ISidebarOleObject.SetColorScheme(IntPtr p) { return Ole("SetColorScheme", p); }

        /// <summary>
        /// Each persistence interface reports this control's own CLSID, taken from its Guid
        /// attribute, instead of asking the framework.
        /// </summary>
        int ISidebarPersistStorage.GetClassID(out Guid id) { id = GetType().GUID; return 0; }
        int ISidebarPersistStorage.IsDirty() { return Forward(StorageMap, "IsDirty"); }
        int ISidebarPersistStorage.InitNew(IntPtr storage) { return Forward(StorageMap, "InitNew", storage); }
        int ISidebarPersistStorage.Load(IntPtr storage) { return Forward(StorageMap, "Load", storage); }
        /// <summary>
        /// The COM BOOL argument is converted to a .NET bool here, as in the other Save calls
        /// below.
        /// </summary>
        int ISidebarPersistStorage.Save(IntPtr storage, int sameAsLoad) { return Forward(StorageMap, "Save", storage, sameAsLoad != 0); }
        int ISidebarPersistStorage.SaveCompleted(IntPtr storage) { return Forward(StorageMap, "SaveCompleted", storage); }
        int ISidebarPersistStorage.HandsOffStorage() { return Forward(StorageMap, "HandsOffStorage"); }
        int ISidebarPersistPropertyBag.GetClassID(out Guid id) { id = GetType().GUID; return 0; }
        int ISidebarPersistPropertyBag.InitNew() { return Forward(BagMap, "InitNew"); }
        int ISidebarPersistPropertyBag.Load(IntPtr bag, IntPtr errorLog) { return Forward(BagMap, "Load", bag, errorLog); }
        int ISidebarPersistPropertyBag.Save(IntPtr bag, int clearDirty, int allProperties) { return Forward(BagMap, "Save", bag, clearDirty != 0, allProperties != 0); }
        int ISidebarPersistStream.GetClassID(out Guid id) { id = GetType().GUID; return 0; }
        int ISidebarPersistStream.IsDirty() { return Forward(StreamMap, "IsDirty"); }
        int ISidebarPersistStream.Load(IntPtr stream) { return Forward(StreamMap, "Load", stream); }
        int ISidebarPersistStream.Save(IntPtr stream, int clearDirty) { return Forward(StreamMap, "Save", stream, clearDirty != 0); }
        int ISidebarPersistStream.GetSizeMax(IntPtr size) { return Forward(StreamMap, "GetSizeMax", size); }
        int ISidebarPersistStream.InitNew() { return Forward(StreamMap, "InitNew"); }

        /// <summary>When hosted as ActiveX, sets the host's dirty bit so the container saves the settings.</summary>
        void MarkOleSettingsDirty() { DaldaNix.ActiveXHost.MarkDirty(this, false); }
        /// <summary>Asks the client site to save the control now, when hosted as ActiveX.</summary>
        internal void SaveOleSettings() { DaldaNix.ActiveXHost.SaveObject(this); }

        /// <summary>
        /// The view-notification state is captured before invalidating. If the base call throws an
        /// error that this capture identifies as a disconnection, the notification is forgotten and
        /// the error is swallowed; any other error propagates.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            var notification = DaldaNix.ActiveXViewNotifications.Capture(this);
            try { base.OnInvalidated(e); }
            catch (Exception error) when (notification.IsDisconnected(error)) { notification.Forget(); }
        }
    }
}
