/*
 * Read-only view of one card, exposed to COM clients through both early-bound vtable calls and
 * late-bound IDispatch calls using fixed DispIds, with every field returned as a string.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Read-only snapshot of one card.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("0B1654E9-B403-47AA-A668-A20CD43B83F8")]
    public interface ICardInfo
    {
        [DispId(1)] string Key { get; }
        [DispId(2)] string ColumnKey { get; }
        [DispId(3)] string Title { get; }
        [DispId(4)] string Detail { get; }
        [DispId(5)] string Badge { get; }
        [DispId(6)] string Data { get; }
    }
}
