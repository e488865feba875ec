/*
 * Repeats the full IKanban member list with identical DispIds 1 to 19 and adds an About box entry.
 * A client holding this interface can do everything IKanban offers plus show the About box.
 * Because DispIds match, a late-bound call by number lands on the same member whichever of the two
 * interfaces the host queried. Any new member must keep these numbers unchanged to stay
 * compatible.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Dual interface of the Kanban surface including the About box.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("ED2647F6-5A9F-4946-9C4A-BBD5D3FEBD27")]
    public interface IKanbanBranding
    {
        [DispId(1)] void Clear();
        [DispId(2)] void BeginUpdate();
        [DispId(3)] void EndUpdate();
        [DispId(4)] void AddColumn(string key, string caption);
        [DispId(5)] void AddCard(string key, string columnKey, string title, string detail = "", string badge = "", string data = "");
        /// <summary>
        /// Same return type as IKanban.Cards, so both interfaces hand back the identical CardInfo
        /// object type.
        /// </summary>
        [DispId(6)] CardInfo Cards(string key);
        [DispId(7)] void RequestMove(string cardKey, string columnKey);
        [DispId(8)] int CardCount { get; }
        [DispId(9)] int ColumnCount { get; }
        [DispId(10)] string SelectedCardKey { get; }
        [DispId(11)] bool AllowMove { get; set; }
        [DispId(12)] string BoardStyle { get; set; }
        [DispId(13)] int AccentColor { get; set; }
        [DispId(14)] int CardHeight { get; set; }
        [DispId(15)] string Version { get; }

        // --- v2 transaction API ---
        [DispId(16)] void SetCardText(string key, string title, string detail, string badge);
        [DispId(17)] void SetCardMovable(string key, bool allowed);
        [DispId(18)] void RemoveCard(string key);
        [DispId(19)] void ResizeToTwips(int widthTwips, int heightTwips);

        /// <summary>
        /// DispId -552 is the standard DISPID_ABOUTBOX, which ActiveX containers invoke by number
        /// to show a control's About box.
        /// </summary>
        [DispId(-552)] void AboutBox();
    }
}
