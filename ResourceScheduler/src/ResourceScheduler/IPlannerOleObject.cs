/*
 * Declares an OLE object interface as a raw vtable inheriting only IUnknown. Method order alone
 * fixes the slot each native caller reaches, so members must not be reordered, inserted or
 * removed.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// PreserveSig on every member returns the HRESULT as an int instead of turning failures into
    /// exceptions. The IntPtr parameters are passed without marshalling, so the implementer reads
    /// or writes the native memory itself.
    /// </summary>
    [ComVisible(true), Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlannerOleObject
    {
        [PreserveSig] int SetClientSite(IntPtr site);
        [PreserveSig] int GetClientSite(IntPtr site);
        /// <summary>
        /// This is the only member that marshals managed strings, and it marshals them as
        /// null-terminated UTF-16 strings.
        /// </summary>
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
}
