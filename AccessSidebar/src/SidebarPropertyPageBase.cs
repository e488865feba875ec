using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace AccessSidebar
{
    /// <summary>
    /// One settings page, for the settings dialog and for the host's property frame. The page's
    /// caption chooses its surface: Appearance (theme, style and texts), Navigation (the navigation
    /// and panel tables), Icons (the icon picker over the navigation table) or Layout (captions and
    /// size). Apply writes the page's values to the control, or shows why they are invalid and
    /// returns a failure.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class SidebarPropertyPageBase : ISidebarPropertyPage
    {
        /// <summary>
        /// E_INVALIDARG: the first object is not a SidebarControl. E_FAIL: there is no target or a
        /// value is invalid. E_NOTIMPL: returned by Help.
        /// </summary>
        const int E_FAIL = unchecked((int)0x80004005), E_INVALIDARG = unchecked((int)0x80070057), E_NOTIMPL = unchecked((int)0x80004001);
        [DllImport("user32.dll")] static extern IntPtr SetParent(IntPtr child, IntPtr parent);

        readonly string caption;
        IPropertyPageSite site;
        SidebarControl target;
        UserControl surface;
        bool dirty;
        ComboBox theme; DaldaNix.StyleChoice style; TextBox header1, header2, footer, menuTable, panelTable;
        CheckBox captionsBelow; NumericUpDown width, height;
        IconPicker picker; AccessIconStore store;

        protected SidebarPropertyPageBase(string caption) { this.caption = caption; }

        /// <summary>The page's WinForms surface, built by Activate.</summary>
        internal UserControl Surface { get { return surface; } }
        /// <summary>The theme chosen on the Appearance page, which the colour tab follows; else the control's.</summary>
        internal string SelectedTheme { get { return theme?.SelectedItem as string ?? target?.Theme ?? "Turquoise"; } }

        /// <summary>
        /// The site may stay null; Edited and Apply then skip the status notification.
        /// </summary>
        public int SetPageSite(IPropertyPageSite value) { site = value; return 0; }

        /// <summary>Takes the SidebarControl from the array of IUnknown pointers; a count of 0 lets it go.</summary>
        public int SetObjects(uint count, IntPtr objects)
        {
            // A count of 0 drops the control; Dispose in the settings dialog relies on this.
            if (count == 0) { target = null; return 0; }
            // Only the first pointer is read and any further objects are ignored. A null array
            // gives null and so E_INVALIDARG.
            object first = objects == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(Marshal.ReadIntPtr(objects));
            target = first as SidebarControl;
            return target == null ? E_INVALIDARG : 0;
        }

        public int GetPageInfo(out PageInfo info)
        {
            bool icons = caption == "Icons";
            // The title is allocated with CoTaskMem and the caller owns it and must free it. The
            // Icons page asks for 900 by 600, the others for 600 by 420.
            info = new PageInfo { Size = (uint)Marshal.SizeOf(typeof(PageInfo)), Title = Marshal.StringToCoTaskMemUni(caption), Width = icons ? 900 : 600, Height = icons ? 600 : 420 };
            return 0;
        }

        public int Activate(IntPtr parent, ref PageRect rect, int modal)
        {
            // SetObjects must have supplied a control before the page can be built.
            if (target == null) return E_FAIL;
            try
            {
                surface = new UserControl { Font = new Font("Segoe UI", 10F) };
                Build();
                // A freshly built page starts clean, so Apply writes nothing until the user edits
                // something.
                dirty = false;
                // The window is reparented only when the host supplies one.
                if (parent != IntPtr.Zero) SetParent(surface.Handle, parent);
                Move(ref rect);
                return 0;
            }
            catch (Exception error) { return Marshal.GetHRForException(error); }
        }

        void Build()
        {
            if (caption == "Icons") { BuildIcons(); return; }
            var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(24) };
            surface.Controls.Add(table);
            switch (caption)
            {
                case "Appearance":
                    theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
                    // The handler is attached after the initial selection, so loading the current
                    // theme does not mark the page edited.
                    theme.Items.AddRange(SidebarThemes.Names); theme.SelectedItem = target.Theme; theme.SelectedIndexChanged += (s, e) => Edited();
                    style = new DaldaNix.StyleChoice(target.Style); style.Changed += Edited;
                    Row(table, "Theme", theme); Row(table, "Style", style);
                    Row(table, "Header line 1", header1 = Text(target.Header1)); Row(table, "Header line 2", header2 = Text(target.Header2)); Row(table, "Footer", footer = Text(target.Footer));
                    break;
                case "Navigation":
                    Row(table, "Navigation table", menuTable = Text(target.MenuTableName));
                    Row(table, "Panel table", panelTable = Text(target.PanelTableName));
                    var create = DaldaNix.SettingsTheme.Button("Create navigation tables");
                    create.Enabled = target.Application != null;
                    // Creating the numbered tables is AccessIconStore's; the page only takes the names it chose.
                    create.Click += (s, e) =>
                    {
                        // names[0] is the panel table and names[1] the element table. Filling the
                        // boxes marks the page edited, and the control takes the names only on
                        // Apply.
                        try { string[] names = AccessIconStore.AllocateNavigation(target.Application); panelTable.Text = names[0]; menuTable.Text = names[1]; }
                        catch (InvalidOperationException error) { MessageBox.Show(surface, error.Message, "Access Sidebar", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                    };
                    Row(table, "", create);
                    // A maximum height of 0 leaves the height unlimited, so the text wraps at 420
                    // pixels.
                    Row(table, "", new Label { AutoSize = true, MaximumSize = new Size(420, 0), Text = target.Application == null ? "Load the menu from the database (LoadMenu) to create tables here." : "Creates a panel table and a numbered element table in this database." });
                    break;
                // Handles "Layout" and any other caption.
                default:
                    captionsBelow = new CheckBox { Text = "Show captions below the icons", AutoSize = true, Checked = target.CaptionsBelow };
                    captionsBelow.CheckedChanged += (s, e) => Edited();
                    width = Number(target.Width); height = Number(target.Height);
                    Row(table, "", captionsBelow); Row(table, "Width (pixels)", width); Row(table, "Height (pixels)", height);
                    break;
            }
        }

        /// <summary>The icon picker, embedded, over the rows, custom icons and panels that AccessIconStore reads.</summary>
        void BuildIcons()
        {
            // Without an application only the hint is shown; picker and store stay null and Apply
            // skips this page.
            if (target.Application == null) { surface.Controls.Add(new Label { Dock = DockStyle.Top, Padding = new Padding(24), AutoSize = true, Text = "Load the menu from the database (LoadMenu) to choose its icons here." }); return; }
            store = new AccessIconStore(target.Application, target.MenuTableName, target.PanelTableName, target);
            List<IconPickerRow> rows = store.Read();
            picker = new IconPicker(rows, true, store.ReadAssets(), true, store.ReadPanels(), target.Theme, target.CaptionsBelow, target.Header1, target.Header2, target.Footer);
            // Icons imported here are numbered after the control's own custom icons, as ImportCustomIcon numbers them.
            foreach (SidebarIcon icon in target.EmbeddedAssets) picker.NextCustomNumber = checked(icon.Number + 1);
            picker.Edited += Edited;
            surface.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = picker });
        }

        static void Row(TableLayoutPanel table, string label, Control editor)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(0, 8, 16, 0) });
            table.Controls.Add(editor);
        }
        TextBox Text(string value) { var box = new TextBox { Text = value, Width = 320 }; box.TextChanged += (s, e) => Edited(); return box; }
        /// <summary>
        /// NumericUpDown throws when Value is outside its range, so the value is clamped first; a
        /// width of 5 shows as 8.
        /// </summary>
        NumericUpDown Number(int value) { var box = new NumericUpDown { Minimum = 8, Maximum = 10000, Value = Math.Max(8, Math.Min(10000, value)), Width = 100 }; box.ValueChanged += (s, e) => Edited(); return box; }

        /// <summary>
        /// Status 1 is PROPPAGESTATUS_DIRTY, which tells the site that Apply has something to
        /// write.
        /// </summary>
        void Edited() { dirty = true; site?.OnStatusChange(1); }

        /// <summary>
        /// A command of 0 hides the page and any other value shows it.
        /// </summary>
        public int Show(uint command) { if (surface != null) surface.Visible = command != 0; return 0; }
        public int Move(ref PageRect rect) { surface?.SetBounds(rect.Left, rect.Top, Math.Max(1, rect.Right - rect.Left), Math.Max(1, rect.Bottom - rect.Top)); return 0; }
        /// <summary>COM's convention: S_OK (0) when dirty, S_FALSE (1) when not.</summary>
        public int IsPageDirty() { return dirty ? 0 : 1; }

        /// <summary>Writes the page's values to the control; invalid values are shown and refused with E_FAIL.</summary>
        public int Apply()
        {
            // Does nothing and reports success when the page was never activated or has no edits.
            if (target == null || surface == null || !dirty) return 0;
            try
            {
                switch (caption)
                {
                    case "Appearance":
                        // Assigns the theme only when it differs, so the theme setter does not run
                        // for an unchanged choice.
                        if ((string)theme.SelectedItem != target.Theme) target.Theme = (string)theme.SelectedItem;
                        target.Style = style.Value; target.Header1 = header1.Text; target.Header2 = header2.Text; target.Footer = footer.Text;
                        break;
                    case "Navigation":
                        // Both names are validated before either is assigned, so a bad panel name
                        // leaves both unchanged.
                        SidebarControl.ValidateTableName(menuTable.Text); SidebarControl.ValidateTableName(panelTable.Text);
                        target.MenuTableName = menuTable.Text; target.PanelTableName = panelTable.Text;
                        break;
                    case "Icons":
                        if (picker == null) break;
                        // Icons are saved to the database first, then embedded, then the menu is
                        // reloaded so it shows the saved icons.
                        store.SaveIcons(picker.Pending, picker.ImportedIcons);
                        target.AddEmbeddedAssets(picker.ImportedIcons);
                        target.LoadMenu(target.Application);
                        break;
                    default:
                        target.CaptionsBelow = captionsBelow.Checked;
                        target.Size = new Size((int)width.Value, (int)height.Value);
                        break;
                }
                // Cleared only on success; after a refusal the page stays edited and the next
                // Apply tries again.
                dirty = false;
                site?.OnStatusChange(0);
                return 0;
            }
            catch (Exception error) when (error is ArgumentException || error is InvalidOperationException)
            {
                MessageBox.Show(surface, error.Message, "Access Sidebar — " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return E_FAIL;
            }
        }

        /// <summary>
        /// Releases the surface but keeps the control until SetObjects(0).
        /// </summary>
        public int Deactivate() { surface?.Dispose(); surface = null; picker = null; store = null; theme = null; return 0; }
        public int Help(string directory) { return E_NOTIMPL; }
        /// <summary>S_FALSE: the page handles no accelerator keys itself.</summary>
        public int TranslateAccelerator(IntPtr message) { return 1; }
    }
}
