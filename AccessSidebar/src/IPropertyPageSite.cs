using System;
using System.Runtime.InteropServices;

namespace AccessSidebar
{
    /// <summary>
    /// The property frame supplies this interface, which is why it is ComImport and not exported.
    /// Its GUID and method order have to match the system definition.
    /// </summary>
    [ComImport]
    [Guid("B196B28C-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyPageSite
    {
        void OnStatusChange(int flags);
        void GetLocaleID(out int locale);
        void GetPageContainer([MarshalAs(UnmanagedType.IUnknown)] out object container);
        [PreserveSig] int TranslateAccelerator(IntPtr message);
    }
}
