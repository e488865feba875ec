/*
 * Gathers every Kanban member, the About box, and style and theme into one dual interface so a
 * single late-bound client sees all of them. DispIds 1 to 19 and -552 match IKanban and
 * IKanbanBranding. IControlStyle.Style and IKanbanTheme.Theme each use DispId 1 in their own
 * interfaces, which here would clash with Clear, so they move to 1001 to 1003. New members need
 * ids outside both ranges.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// Superset contract of the Kanban control: one dual interface providing
    /// every Kanban member plus style and theme, with stable DispIds.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("d9bf80b3-509c-481d-87e1-d7c4d4ea373c")]
    public interface IUniformAutomation
    {
        // --- Kanban signatures, dual-tagged, stable DispIds ---
        [DispId(1)] void Clear();
        [DispId(2)] void BeginUpdate();
        [DispId(3)] void EndUpdate();
        [DispId(4)] void AddColumn(string key, string caption);
        /// <summary>
        /// Same optional empty-string defaults as IKanban.AddCard, so scripts calling with three
        /// arguments behave the same through either interface.
        /// </summary>
        [DispId(5)] void AddCard(string key, string columnKey, string title, string detail = "", string badge = "", string data = "");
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

        // --- IKanbanBranding ---
        [DispId(-552)] void AboutBox();

        // --- IControlStyle and IKanbanTheme ---
        [DispId(1001)] string Style { get; set; }
        /// <summary>
        /// String-typed here, while IKanbanChoices exposes Theme as an enum, so clients pick the
        /// interface matching the type they pass.
        /// </summary>
        [DispId(1002)] string Theme { get; set; }
        /// <summary>
        /// Keeps a DispId in the 1000 range, clear of the Kanban ids, for the same reason as Style
        /// and Theme.
        /// </summary>
        [DispId(1003)] void ResetThemeColors();
    }
}
