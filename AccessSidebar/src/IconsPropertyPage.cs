using System.Runtime.InteropServices;

namespace AccessSidebar
{
    [ComVisible(true)]
    [Guid("728B1CFA-D534-439D-BBA5-1F23AF90365B")]
    [ProgId("AccessSidebar.IconsPropertyPage")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISidebarPropertyPage))]
    public sealed class IconsPropertyPage : SidebarPropertyPageBase
    {
        /// <summary>
        /// The base class receives the page caption "Icons".
        /// </summary>
        public IconsPropertyPage() : base("Icons") { }
    }
}
