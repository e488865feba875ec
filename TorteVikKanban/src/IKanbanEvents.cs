using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Delegate that receives a card event.</summary>
    [ComVisible(false)]
    public delegate void CardHandler(CardInfo card);

    /// <summary>Delegate that receives a proposed move.</summary>
    [ComVisible(false)]
    public delegate void ChangeHandler(CardChange change);

    /// <summary>Event interface of the Kanban control.</summary>
    /// <remarks>
    /// ChangeRequested(CardChange) fires before a move lands; a handler may
    /// call change.Reject(reason).
    /// CardChanged(CardChange) fires after a move.
    /// CardDoubleClick(CardInfo) fires on a double-click on a card.
    /// </remarks>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8BF73207-7E84-478E-A90D-5205708FCE10")]
    public interface IKanbanEvents
    {
        /// <summary>
        /// This is a pure IDispatch event sink, so hosts match events by DispId alone; keep these
        /// numbers fixed.
        /// </summary>
        [DispId(1)] void ChangeRequested(CardChange change);
        /// <summary>
        /// The remarks say ChangeRequested fires before a move lands and may be rejected there,
        /// while CardChanged fires after the move.
        /// </summary>
        [DispId(2)] void CardChanged(CardChange change);
        /// <summary>
        /// This event passes a CardInfo snapshot, not a CardChange, so it carries no accept or
        /// reject.
        /// </summary>
        [DispId(3)] void CardDoubleClick(CardInfo card);
    }
}
