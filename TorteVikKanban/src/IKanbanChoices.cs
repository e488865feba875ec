/*
 * Enum-typed theme and style choices for COM clients, which see them as named constants in the
 * type library instead of free strings.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    [ComVisible(true)]
    public enum KanbanThemeChoice
    {
        /// <summary>
        /// The numeric values are part of the COM contract: stored or scripted values map by
        /// number, so renumbering would change which theme an existing value selects.
        /// </summary>
        Turquoise = 0,
        Ocean = 1,
        Cobalt = 2,
        Emerald = 3,
        Olive = 4,
        Amethyst = 5,
        Bordeaux = 6,
        Terracotta = 7,
        Amber = 8,
        Graphite = 9,
        /// <summary>
        /// No member has the value 10, so Dark follows Graphite at 11 rather than 10.
        /// </summary>
        Dark = 11,
        Light = 12,
        Warm = 13,
        White = 14,
        Jade = 15,
        Mos = 16,
        Slate = 17,
        Lavender = 18,
        Modern = 19,
        Sand = 20
    }

    /// <summary>
    /// Modern is 0, so an unset or zero value reads as the Modern style.
    /// </summary>
    [ComVisible(true)]
    public enum KanbanStyleChoice { Modern = 0, Classic = 1 }

    /// <summary>Enum-typed properties for theme and style.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("1574654b-71b8-4532-bb47-1c50d9aff6d2")]
    public interface IKanbanChoices
    {
        [DispId(1)] KanbanThemeChoice Theme { get; set; }
        [DispId(2)] KanbanStyleChoice Style { get; set; }
    }
}
