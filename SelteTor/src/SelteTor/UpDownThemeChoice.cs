/*
 * Declares the parameterless delegate used for the control's events and the theme enum whose
 * numbers cross the COM boundary.
 */
using System.Runtime.InteropServices;

namespace SelteTor;

[ComVisible(false)]
public delegate void UpDownEventHandler();

[ComVisible(true)]
public enum UpDownThemeChoice
{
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
    /// No member has the value 10, and clients see these numbers directly, so existing values must
    /// not change.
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
