/*
 * Dual interface for in-column ordering, with a switch for reordering, a placement request that
 * can name a neighbouring card, and a lookup of a card's index.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Optional card ordering policy.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("55667297-A37D-461D-8A54-E13B68E927CC")]
    public interface IKanbanOrdering
    {
        [DispId(1)] bool AllowReorder { get; set; }

        /// <summary>
        /// BeforeCardKey defaults to empty, so COM callers may omit it.
        /// </summary>
        [DispId(2)] void RequestPlacement(string cardKey, string columnKey, string beforeCardKey = "");

        /// <summary>Card index within its column.</summary>
        [DispId(3)] int CardIndex(string cardKey);
    }
}
