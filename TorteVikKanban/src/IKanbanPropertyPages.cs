/*
 * Lets containers ask the control which property pages it offers, using the ISpecifyPropertyPages
 * IID and a struct laid out like CAUUID.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// Sequential layout mirrors CAUUID, so Count is the element count and Pages points to that
    /// many GUIDs allocated with CoTaskMemAlloc.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KanbanPageList
    {
        public int Count;
        public IntPtr Pages;
    }

    /// <summary>
    /// COM property-page source with the ISpecifyPropertyPages layout.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B196B28B-BAB4-101A-B69C-00AA00341D07")]
    public interface IKanbanPropertyPages
    {
        void GetPages(out KanbanPageList pages);
    }
}
