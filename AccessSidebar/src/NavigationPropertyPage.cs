/*
 * A COM-registered property page captioned "Navigation". All of its behaviour comes from
 * SidebarPropertyPageBase. Its GUID is one of the four page CLSIDs that SidebarControl's GetPages
 * returns.
 */
using System.Runtime.InteropServices;

namespace AccessSidebar
{
    [ComVisible(true)]
    [Guid("C039CB44-CFA4-49C6-8E0E-D98A8FE07D16")]
    [ProgId("AccessSidebar.NavigationPropertyPage")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISidebarPropertyPage))]
    public sealed class NavigationPropertyPage : SidebarPropertyPageBase
    {
        /// <summary>
        /// The base class receives the page caption "Navigation".
        /// </summary>
        public NavigationPropertyPage() : base("Navigation") { }
    }
}
