/*
 * Read-only COM description of where a proposed move would put a card, given as positions before
 * and after the move, the key of a neighbouring card, and a reorder flag.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Planned card position for a proposed move.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("D2B7EA72-756E-4653-B1CC-62529A169097")]
    public interface ICardPlacement
    {
        [DispId(1)] int BeforeIndex { get; }
        [DispId(2)] int AfterIndex { get; }
        [DispId(3)] string BeforeCardKey { get; }
        [DispId(4)] bool IsReorder { get; }
    }
}
