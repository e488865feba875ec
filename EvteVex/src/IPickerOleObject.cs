using System;
using System.Runtime.InteropServices;

namespace EvteVex
{
    /// <summary>
    /// This GUID is OLE's IOleObject IID, so the method order must match the OLE vtable exactly.
    /// PreserveSig hands the raw HRESULT to the container.
    /// </summary>
    [ComVisible(true), Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPickerOleObject
    {
        [PreserveSig] int SetClientSite(IntPtr site);
        [PreserveSig] int GetClientSite(IntPtr site);
        [PreserveSig] int SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string app, [MarshalAs(UnmanagedType.LPWStr)] string obj);
        [PreserveSig] int Close(int option);
        [PreserveSig] int SetMoniker(int which, IntPtr moniker);
        [PreserveSig] int GetMoniker(int assign, int which, IntPtr moniker);
        [PreserveSig] int InitFromData(IntPtr data, int creation, int reserved);
        [PreserveSig] int GetClipboardData(int reserved, IntPtr data);
        [PreserveSig] int DoVerb(int verb, IntPtr message, IntPtr site, int index, IntPtr parent, IntPtr rect);
        [PreserveSig] int EnumVerbs(IntPtr verbs);
        [PreserveSig] int OleUpdate();
        [PreserveSig] int IsUpToDate();
        [PreserveSig] int GetUserClassID(IntPtr clsid);
        [PreserveSig] int GetUserType(int form, IntPtr type);
        [PreserveSig] int SetExtent(int aspect, IntPtr size);
        [PreserveSig] int GetExtent(int aspect, IntPtr size);
        [PreserveSig] int Advise(IntPtr sink, IntPtr connection);
        [PreserveSig] int Unadvise(int connection);
        [PreserveSig] int EnumAdvise(IntPtr enumerator);
        [PreserveSig] int GetMiscStatus(int aspect, IntPtr status);
        [PreserveSig] int SetColorScheme(IntPtr palette);
    }

    /// <summary>
    /// Hosts query for this interface to find the control's property pages; it keeps the system
    /// GUID.
    /// </summary>
    [ComVisible(true), Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISpecifyPropertyPages
    {
        void GetPages(out PageList pages);
    }
}
