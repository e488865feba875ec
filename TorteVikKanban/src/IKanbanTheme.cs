using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Theme-only dispatch interface. ResetThemeColors is a separate
    /// command that restores the theme colors.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("B344005B-D2E8-4490-966A-A69D72A3C0CF")]
    public interface IKanbanTheme
    {
        /// <summary>
        /// This is the string-typed theme; IKanbanChoices exposes an enum Theme separately.
        /// </summary>
        [DispId(1)] string Theme { get; set; }
        /// <summary>
        /// The interface comment calls this a separate command that restores the theme colors,
        /// rather than a side effect of setting Theme.
        /// </summary>
        [DispId(2)] void ResetThemeColors();
    }
}
