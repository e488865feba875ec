/*
 * Main COM contract of the board. It lets script or compiled clients build columns and cards,
 * query counts and the selection, and request moves by DispId or vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Default dual interface of the Kanban control.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("474B939C-AFB4-46AC-AE92-9F5E3140995E")]
    public interface IKanban
    {
        /// <summary>
        /// DispIds 1 to 19 here are the same as in IKanbanBranding and IUniformAutomation, so a
        /// late-bound caller reaches the same member whichever interface it holds.
        /// </summary>
        [DispId(1)] void Clear();
        [DispId(2)] void BeginUpdate();
        [DispId(3)] void EndUpdate();
        [DispId(4)] void AddColumn(string key, string caption);
        /// <summary>
        /// The three trailing string parameters default to empty, so a COM caller can pass only
        /// key, column and title.
        /// </summary>
        [DispId(5)] void AddCard(string key, string columnKey, string title, string detail = "", string badge = "", string data = "");
        /// <summary>
        /// Returns the concrete CardInfo class rather than the ICardInfo interface, so the class
        /// itself must be visible to COM for this to marshal.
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
        /// <summary>
        /// Takes effect per card, alongside the board-wide AllowMove flag.
        /// </summary>
        [DispId(17)] void SetCardMovable(string key, bool allowed);
        [DispId(18)] void RemoveCard(string key);
        /// <summary>Resize to twips.</summary>
        [DispId(19)] void ResizeToTwips(int widthTwips, int heightTwips);
    }
}
