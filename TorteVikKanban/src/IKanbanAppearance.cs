/*
 * Colour and settings surface for the board. Seven colour properties are exchanged as plain ints,
 * and settings can be shown in a dialog, exported as one string, or applied from one string.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Public appearance colors.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("89A6AE7C-A1F3-40D9-8769-96C0084ECABB")]
    public interface IKanbanAppearance
    {
        [DispId(1)] int CardBackColor { get; set; }
        [DispId(2)] int HoverColor { get; set; }
        [DispId(3)] int SelectionColor { get; set; }
        [DispId(4)] int BoardBackColor { get; set; }
        [DispId(5)] int HeaderColor { get; set; }
        [DispId(6)] int TextColor { get; set; }
        [DispId(7)] int BorderColor { get; set; }
        /// <summary>
        /// The bool result lets the caller tell the dialog's outcome apart without a separate
        /// property.
        /// </summary>
        [DispId(8)] bool ShowSettings();
        [DispId(9)] string ExportSettings();
        /// <summary>
        /// Takes a single string, the same shape that ExportSettings returns.
        /// </summary>
        [DispId(10)] void ApplySettings(string settings);
    }
}
