/*
 * The settings window hosts four property pages as COM-style pages in the first four tabs and the
 * color editor in a fifth. Each page is activated lazily, the first time its tab is shown.
 * ActivatePage hands the page the target control's IUnknown and activates it inside the tab's
 * window handle. OK applies every page first and then the colors. If any page returns a failing
 * HRESULT from Apply, the dialog stays open.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace AccessSidebar
{
    internal sealed class SidebarSettingsDialog : Form
    {
        private readonly SidebarControl target;
        private readonly SidebarColorEditor colors;
        private readonly SidebarPropertyPageBase[] pages = {
            new AppearancePropertyPage(), new NavigationPropertyPage(), new IconsPropertyPage(), new LayoutPropertyPage() };
        private readonly TabControl tabs = new DaldaNix.SettingsTabs { Dock = DockStyle.Fill };
        /// <summary>
        /// These flags run parallel to pages and tabs 0–3. A flag is set once that page has been
        /// activated, so it is never set up twice.
        /// </summary>
        private readonly bool[] active = new bool[4];

        internal SidebarSettingsDialog(SidebarControl control)
        {
            target = control; colors = new SidebarColorEditor(control);
            Text = "Access Sidebar — Settings"; ShowIcon = true; Icon = DaldaNix.Branding.WindowIcon; ShowInTaskbar = false;
            Font = new System.Drawing.Font(
                "Segoe UI", 10F); BackColor = DaldaNix.SettingsTheme.Canvas;
            ForeColor = DaldaNix.SettingsTheme.Ink;
            StartPosition = FormStartPosition.CenterParent; MinimizeBox = false; MaximizeBox = false;
            // AutoScaleMode.None turns off automatic scaling, and OnLoad does its own DPI sizing,
            // replacing this ClientSize.
            AutoScaleMode = AutoScaleMode.None; ClientSize = new Size(1040, 900); MinimumSize = new Size(720, 560);
            string[] names = { "Appearance", "Navigation", "Icons", "Layout" };

            foreach (string n in names)
                tabs.TabPages.Add(new TabPage(n) { BackColor = System.Drawing.SystemColors.Window,
                    AutoScroll = true });
            TabPage colorPage = new TabPage("Colors") { BackColor = System.Drawing.SystemColors.Window };
            colorPage.Controls.Add(colors); tabs.TabPages.Add(colorPage);
            tabs.SelectedIndexChanged += (s, e) => ActivatePage(tabs.SelectedIndex);
            // The tabs are added before the header and the bottom panel, so under WinForms docking
            // order the Fill tab control gets only the space the later docked controls leave.
            Controls.Add(tabs);
            Controls.Add(DaldaNix.Branding.Header("Access Sidebar",
                "Settings · Appearance, navigation and icons",
                () => target.ShowAbout(Handle)));

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 76, BackColor = DaldaNix.SettingsTheme.Canvas };
            FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false,
                FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 10, 16, 10) };
            Button ok = DaldaNix.SettingsTheme.Button("OK", true);
            ok.Click += (s,e)=>{
                foreach (SidebarPropertyPageBase page in pages)
                    if (page.Apply() < 0) return;
                // This runs after the pages have applied, so the editor picks up the theme that
                // the Appearance page may just have written before its colors are copied to the
                // target.
                colors.SelectTheme(target.Theme);
                colors.Apply(target); DialogResult=DialogResult.OK; Close(); };
            Button cancel = DaldaNix.SettingsTheme.Button("Cancel", false);
            cancel.DialogResult = DialogResult.Cancel;
            actions.Controls.Add(ok); actions.Controls.Add(cancel);
            bottom.Controls.Add(actions);
            bottom.Controls.Add(new Label { Text="Remember to save the Access form afterwards.", AutoSize=true,
                ForeColor=DaldaNix.SettingsTheme.Muted, Location=new Point(24,27) });
            Controls.Add(bottom); AcceptButton=ok; CancelButton=cancel;
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Rectangle work = Screen.FromControl(this).WorkingArea;
            float dpi;
            using (Graphics g = CreateGraphics()) dpi = g.DpiX / 96F;
            // The window is 760×640 logical pixels scaled by DPI and kept 24 px inside the work
            // area. At 144 DPI (1.5), a 1366×728 area gives 1140×704.
            Size=new Size(Math.Min((int)(760 * dpi), work.Width - 24), Math.Min((int)(640 * dpi), work.Height - 24));
            // The minimum is lowered too. Otherwise it could push the size back above the work
            // area.
            MinimumSize = new Size(Math.Min(MinimumSize.Width, work.Width - 24),
                Math.Min(MinimumSize.Height,work.Height-24));
            // This clamps again, because the size set above may have been raised to the old
            // minimum before that minimum was lowered.
            Size = new Size(Math.Min(Width, work.Width - 24), Math.Min(Height, work.Height - 24));
            Location = new Point(work.Left + (work.Width - Width) / 2,
                work.Top + (work.Height - Height) / 2);
            // SelectedIndexChanged does not fire for the tab that is shown first, so the first
            // page is activated here by hand.
            ActivatePage(0);
        }
        private void ActivatePage(int index)
        {
            if (index == 4)
            {
                // The Colors tab follows the Appearance page's current, unapplied choice. Because
                // it returns before the active check, this runs on every visit.
                colors.SelectTheme(pages[0].SelectedTheme); return;
            }
            // SelectedIndex is -1 when no tab is selected.
            if (index < 0 || active[index]) return;
            SidebarPropertyPageBase page = pages[index]; TabPage tab = tabs.TabPages[index];
            IntPtr unknown = Marshal.GetIUnknownForObject(target), objects = Marshal.AllocCoTaskMem(IntPtr.Size);
            // SetObjects receives an array of one IUnknown pointer. The array and the reference
            // from GetIUnknownForObject are released even if the call fails.
            try { Marshal.WriteIntPtr(objects, unknown); Marshal.ThrowExceptionForHR(page.SetObjects(1, objects)); }
            finally { Marshal.FreeCoTaskMem(objects); Marshal.Release(unknown); }
            // Only the reported width and height are used, so the title string allocated by the
            // page is freed at once.
            PageInfo info; Marshal.ThrowExceptionForHR(page.GetPageInfo(out info)); Marshal.FreeCoTaskMem(info.Title);
            PageRect rect = new PageRect { Right=info.Width, Bottom=info.Height };
            Marshal.ThrowExceptionForHR(page.Activate(tab.Handle, ref rect, 0));
            System.Windows.Forms.UserControl surface = page.Surface;
            surface.BackColor = DaldaNix.SettingsTheme.Surface;
            surface.ForeColor = DaldaNix.SettingsTheme.Ink;
            tab.Controls.Add(surface);
            surface.Location = Point.Empty;
            if (index == 2) foreach (Control control in surface.Controls) control.Dock = DockStyle.Fill;
            Action fit = () => {
                // The Icons page (2) fills the tab and does not scroll. The other pages keep their
                // reported height, leave room for a vertical scrollbar and set AutoScrollMinSize
                // so the tab scrolls. Max(1, …) keeps the width positive when the tab is narrower
                // than a scrollbar.
                int h = index == 2 ? tab.ClientSize.Height : info.Height;
                surface.Size = new Size(Math.Max(1, tab.ClientSize.Width - (index == 2 ? 0 :
                    SystemInformation.VerticalScrollBarWidth)), h);
                tab.AutoScrollMinSize = new Size(0, index == 2 ? 0 : h); };
            tab.SizeChanged += (s,e) => fit(); fit(); page.Show(1); active[index] = true;
        }
        protected override void Dispose(bool disposing)
        { if (disposing) foreach (SidebarPropertyPageBase page in pages) { page.Deactivate(); page.SetObjects(0, IntPtr.Zero); } base.Dispose(disposing); }
    }
}
