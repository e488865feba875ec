/*
 * One navigation entry in the sidebar, holding its key, caption, the form or report it opens, and
 * its icon. The icon key is normalised once, and it selects both the glyph and the icon art.
 * IsSelected and IconArt raise PropertyChanged so that bound views can update.
 */
using System.Collections.Generic;
using System.ComponentModel;
namespace AccessSidebar
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class SidebarItem : INotifyPropertyChanged
    {
        private SidebarIcon iconArt;
        private bool selected;
        public string Key { get; }
        public string Caption { get; }
        public string Icon { get; }
        public SidebarIcon IconArt
        {
            get { return iconArt; }
            // Inside the constructor no handler is attached yet, so this raises nothing there.
            internal set { iconArt = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IconArt")); }
        }
        public string IconKey { get; }
        public string ActionType { get; }
        public string ObjectName { get; }
        public string PanelKey { get; internal set; }
        public bool IsSelected
        {
            get { return selected; }
            // The event is raised on every set, even when the value is unchanged.
            set { selected = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected")); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public SidebarItem(string key, string caption, string iconKey, string actionType, string objectName)
        {
            // A null key becomes "", and every key is trimmed and lower-cased, so " Home" and
            // "home" find the same icon.
            Key = key; Caption = caption; IconKey = (iconKey ?? "").Trim().ToLowerInvariant();
            ActionType = actionType; ObjectName = objectName;
            Icon = SidebarIcon.Find(IconKey).Glyph;
            IconArt = SidebarIcon.Find(IconKey);
        }
        internal SidebarItem Copy()
        { return new SidebarItem(Key, Caption, IconKey, ActionType, ObjectName){ PanelKey = PanelKey,
            IsSelected = IsSelected, IconArt = IconArt }; }
        internal static List<SidebarItem> Examples()
        { return new List<SidebarItem>{ new SidebarItem("dashboard","Dashboard","home","Form","frmDashboard"),
            new SidebarItem("customers","Customers","people","Form","frmCustomers"),
            new SidebarItem("sales-report","Sales report","report","Report","rptSales")}; }
    }
}
