/*
 * Declares the IOleObject vtable under its standard IID 00000112-0000-0000-C000-000000000046 as a
 * plain IUnknown-based interface. Every method uses PreserveSig, so COM HRESULTs come back as int
 * values instead of being turned into exceptions. All pointer and structure arguments are raw
 * IntPtr, so callers must read and write the memory themselves. The method order must match the
 * IOleObject vtable slot for slot, because COM resolves these calls by position, not by name.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// Minimal custom IOleObject surface.  It extends IUnknown, not IDispatch.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000112-0000-0000-C000-000000000046")]
    public interface IKanbanOleObject
    {
        [PreserveSig] int SetClientSite(IntPtr site);
        /// <summary>
        /// The IntPtr is the address where the site pointer is written, not the site itself.
        /// </summary>
        [PreserveSig] int GetClientSite(IntPtr site);
        [PreserveSig] int SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string app, [MarshalAs(UnmanagedType.LPWStr)] string obj);
        [PreserveSig] int Close(int option);
        [PreserveSig] int SetMoniker(int which, IntPtr moniker);
        [PreserveSig] int GetMoniker(int assign, int which, IntPtr moniker);
        [PreserveSig] int InitFromData(IntPtr data, int creation, int reserved);
        [PreserveSig] int GetClipboardData(int reserved, IntPtr data);
        [PreserveSig] int DoVerb(int verb, IntPtr message, IntPtr site, int index, IntPtr parent, IntPtr rect);
        [PreserveSig] int EnumVerbs(IntPtr verbs);
        /// <summary>
        /// Sits in the vtable slot of IOleObject::Update; only its position matters to COM callers,
        /// not its name.
        /// </summary>
        [PreserveSig] int OleUpdate();
        [PreserveSig] int IsUpToDate();
        [PreserveSig] int GetUserClassID(IntPtr clsid);
        [PreserveSig] int GetUserType(int form, IntPtr type);
        [PreserveSig] int SetExtent(int aspect, IntPtr size);
        [PreserveSig] int GetExtent(int aspect, IntPtr size);
        /// <summary>
        /// Connection is a pointer that receives the advise cookie; Unadvise later takes that
        /// cookie back as an int.
        /// </summary>
        [PreserveSig] int Advise(IntPtr sink, IntPtr connection);
        [PreserveSig] int Unadvise(int connection);
        [PreserveSig] int EnumAdvise(IntPtr enumerator);
        /// <summary>
        /// Status points to a DWORD that receives the OLEMISC flags for the given aspect.
        /// </summary>
        [PreserveSig] int GetMiscStatus(int aspect, IntPtr status);
        [PreserveSig] int SetColorScheme(IntPtr palette);
    }
}
