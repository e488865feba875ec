/*
 * Declares the standard OLE property-page interfaces under their well-known identifiers. A host
 * asks the control for its pages through ISpecifyPropertyPages and drives each page through
 * IPropertyPage, and the page calls back into the host through IPropertyPageSite. These interfaces
 * are IUnknown-based, so their member order is the vtable layout and must follow the standard
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true)]
    [Guid("B196B28D-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyPage
    {
        void SetPageSite([MarshalAs(UnmanagedType.Interface)] IPropertyPageSite site);
        void Activate(IntPtr parent, ref PageRect bounds, [MarshalAs(UnmanagedType.Bool)] bool modal);
        void Deactivate();
        void GetPageInfo(out PageInfo info);
        /// <summary>
        /// SizeParamIndex = 0 tells the marshaller to take the length of objects from count.
        /// </summary>
        void SetObjects(int count, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 0)] object[] objects);
        void Show(int command);
        void Move(ref PageRect bounds);
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int instead of turning failures into
        /// exceptions, so success codes other than S_OK reach the caller unchanged.
        /// </summary>
        [PreserveSig] int IsPageDirty();
        void Apply();
        void Help([MarshalAs(UnmanagedType.LPWStr)] string directory);
        [PreserveSig] int TranslateAccelerator(IntPtr message);
    }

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

    [ComVisible(true)]
    [Guid("B196B28B-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISpecifyPropertyPages
    {
        void GetPages(out PageList pages);
    }
}
