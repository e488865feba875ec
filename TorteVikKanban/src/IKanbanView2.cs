/*
 * Declares the IViewObject2 vtable under its standard IID so a container can have the control draw
 * itself into a device context. ComImport marks it as an existing COM interface rather than one
 * defined by this assembly. The first six methods follow IViewObject and GetExtent is the
 * IViewObject2 addition, so the order must not change.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>IViewObject2 layout used for drawing the control.</summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000127-0000-0000-C000-000000000046")]
    public interface IKanbanView2
    {
        /// <summary>
        /// The final UIntPtr mirrors the pointer-sized continuation value that is handed to the
        /// callback while drawing.
        /// </summary>
        [PreserveSig] int Draw(int aspect, int index, IntPtr info, IntPtr device, IntPtr targetDc, IntPtr drawDc, IntPtr bounds, IntPtr windowBounds, IntPtr callback, UIntPtr argument);
        [PreserveSig] int GetColorSet(int aspect, int index, IntPtr info, IntPtr device, IntPtr targetDc, IntPtr palette);
        [PreserveSig] int Freeze(int aspect, int index, IntPtr info, IntPtr freeze);
        [PreserveSig] int Unfreeze(int freeze);
        [PreserveSig] int SetAdvise(int aspect, int flags, IntPtr sink);
        [PreserveSig] int GetAdvise(IntPtr aspects, IntPtr flags, IntPtr sink);
        /// <summary>
        /// Size points to a SIZEL that receives the extent for the given aspect.
        /// </summary>
        [PreserveSig] int GetExtent(int aspect, int index, IntPtr device, IntPtr size);
    }
}
