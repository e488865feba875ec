using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AccessSidebar
{
    /// <summary>
    /// The sidebar as the user sees it: the two header lines, the menu items with their icons
    /// grouped under their panels, and the footer with the early-alpha notice. Clicking an item
    /// selects it and raises NavigationRequested with its key.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class SidebarView : UserControl
    {
        /// <summary>One panel of the menu; items without a panel form a group without a caption.</summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public sealed class Group
        {
            public string Caption { get; internal set; }
            public SidebarIcon IconArt { get; internal set; }
            public List<SidebarItem> Items { get; internal set; }
        }

        private List<SidebarItem> items = new List<SidebarItem>();
        private bool captionsBelow;

        public event Action<string> NavigationRequested;

        public SidebarView()
        {
            InitializeComponent();
            SetTheme("Turquoise");
        }

        public void SetTheme(string theme) { SidebarThemes.Apply(this, theme); }

        /// <summary>Captions below the icons stack each item vertically with a larger icon.</summary>
        public bool CaptionsBelow
        {
            get { return captionsBelow; }
            set
            {
                captionsBelow = value;
                Resources["ItemOrientation"] = value ? Orientation.Vertical : Orientation.Horizontal;
                Resources["IconSize"] = value ? 28.0 : 20.0;
            }
        }

        public void SetTexts(string header1, string header2, string footer)
        {
            Header1Text.Text = header1 ?? ""; Header2Text.Text = header2 ?? ""; FooterText.Text = footer ?? "";
            Header1Text.Visibility = string.IsNullOrEmpty(header1) ? Visibility.Collapsed : Visibility.Visible;
            FooterText.Visibility = string.IsNullOrEmpty(footer) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Items without a panel come first, then each panel in its order with its items; an item
        /// whose panel is unknown joins the first group.
        /// </summary>
        public void SetMenu(List<SidebarItem> menu, List<SidebarPanel> panels)
        {
            items = menu.ToList();
            var known = new HashSet<string>(panels.Select(p => p.Key));
            var groups = new List<Group>();
            List<SidebarItem> loose = items.Where(i => string.IsNullOrEmpty(i.PanelKey) || !known.Contains(i.PanelKey)).ToList();
            if (loose.Count > 0) groups.Add(new Group { Caption = "", Items = loose });
            foreach (SidebarPanel panel in panels)
                groups.Add(new Group { Caption = panel.Caption, IconArt = panel.IconArt, Items = items.Where(i => i.PanelKey == panel.Key).ToList() });
            Groups.ItemsSource = groups;
        }

        public void SelectItem(string key) { foreach (SidebarItem item in items) item.IsSelected = item.Key == key; }

        private void ItemClicked(object sender, RoutedEventArgs e)
        {
            string key = (string)((FrameworkElement)sender).Tag;
            SelectItem(key);
            NavigationRequested?.Invoke(key);
        }
    }
}
