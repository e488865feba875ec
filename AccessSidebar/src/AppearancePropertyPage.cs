/*
 * A COM-registered property page captioned "Appearance". All of its behaviour comes from
 * SidebarPropertyPageBase. Its GUID is one of the four page CLSIDs that SidebarControl's GetPages
 * returns.
 */
using System.Runtime.InteropServices;

namespace AccessSidebar
{
    [ComVisible(true)]
    [Guid("C6085A4E-609E-42F7-82B1-01121D13156E")]
    [ProgId("AccessSidebar.AppearancePropertyPage")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISidebarPropertyPage))]
    public sealed class AppearancePropertyPage : SidebarPropertyPageBase
    {
        /// <summary>
        /// The base class receives the page caption "Appearance".
        /// </summary>
        public AppearancePropertyPage() : base("Appearance") { }
    }
}
