/*
 * A named panel whose icon art is looked up from its key (default "0") as given, without
 * SidebarItem's trimming or lower-casing.
 */
using System.Runtime.InteropServices;
namespace AccessSidebar
{ [ComVisible(false)]
  public sealed class SidebarPanel { public string Key { get; } public string Caption { get; } public string IconKey { get; }
      public SidebarIcon IconArt { get; internal set; }
      public SidebarPanel(string key, string caption, string iconKey="0") { Key=key; Caption=caption; IconKey=iconKey; IconArt=SidebarIcon.Find(iconKey); } } }
