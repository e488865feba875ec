/*
 * Exposes a COM property page, registered under a fixed GUID and ProgID, that passes the name
 * "Layout" to its shared base class.
 */
using System.Runtime.InteropServices;

namespace AccessSidebar
{
    [ComVisible(true)]
    [Guid("1960A6F7-3164-42BF-B17C-2AC7C06D52A2")]
    [ProgId("AccessSidebar.LayoutPropertyPage")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISidebarPropertyPage))]
    public sealed class LayoutPropertyPage : SidebarPropertyPageBase
    {
        public LayoutPropertyPage() : base("Layout") { }
    }
}
