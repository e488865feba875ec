/*
 * Declares the automation contract of a date and time picker: themes and modes as COM-visible
 * enums, event handler signatures kept out of COM, a dual interface with fixed dispatch IDs, and a
 * COM-visible struct pairing a count with a raw pointer. COM clients see only the ComVisible(true)
 * types, and they bind to the interface by its GUID and dispatch IDs rather than by member names.
 */
using System;
using System.Runtime.InteropServices;

namespace EvteVex
{
    /// <summary>
    /// The numbers are explicit because COM clients store and pass the raw integers, so renumbering
    /// or reordering members would change which theme existing callers select.
    /// </summary>
    [ComVisible(true)]
    public enum PickerTheme
    {
        Turquoise = 0,     // Türkiz
        Ocean     = 1,     // Ozean
        Cobalt    = 2,     // Kobalt
        Emerald   = 3,     // Smaragd
        Olive     = 4,     // Olive
        Amethyst  = 5,     // Amethyst
        Bordeaux  = 6,     // Bordeaux
        Terracotta= 7,     // Terrakotta
        Amber     = 8,     // Bernstein
        Graphite  = 9,     // Grafit
        Classic   = 10,    // Access-Blau
        Dark      = 11,    // Dunkel
        Light     = 12,    // Hell
        Warm      = 13,    // Warm
        White     = 14,    // Weiss
        Jade      = 15,    // Jade
        Mos       = 16,    // Moos-Grün
        Slate     = 17,    // Schiefer
        Lavender  = 18,    // Lavendel
        Modern    = 19,    // Modern
        Sand      = 20,    // Sand
    }

    /// <summary>
    /// Marked invisible to COM, so these four handler types appear in no type library and can only
    /// be used from .NET code.
    /// </summary>
    [ComVisible(false)]
    public delegate void ValueChangedHandler(object value);

    [ComVisible(false)]
    public delegate void ValidationFailedHandler(string text);

    [ComVisible(false)]
    public delegate void WeekSelectedHandler(DateTime start, DateTime end, int weekNumber);

    [ComVisible(false)]
    public delegate void RangeChangedHandler(object startDate, object endDate);

    [ComVisible(true)]
    public enum PickerMode
    {
        Date = 0,
        Time = 1,
        DateTime = 2,
        DateRange = 3
    }

    /// <summary>
    /// The dual interface serves both late-bound IDispatch callers and early-bound vtable callers,
    /// so the GUID, the member order and every DispId must stay fixed once clients are built
    /// against them.
    /// </summary>
    [ComVisible(true)]
    [Guid("010bb7af-a72c-4c43-a87d-453324fbe686")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUniformAutomation
    {
        [DispId(0)] object Value { get; }
        [DispId(1)] bool HasValue { get; }

        [DispId(2)] PickerTheme Theme { get; set; }
        [DispId(3)] PickerMode Mode { get; set; }

        [DispId(4)] string DateFormat { get; set; }
        [DispId(5)] string CultureName { get; set; }

        [DispId(6)] bool ShowWeekNumbers { get; set; }
        [DispId(7)] bool ShowShortcuts { get; set; }
        [DispId(8)] bool AllowNull { get; set; }

        [DispId(9)] int MinuteStep { get; set; }
        [DispId(10)] DateTime MinDate { get; set; }
        [DispId(11)] DateTime MaxDate { get; set; }

        [DispId(12)] void Clear();
        [DispId(13)] void OpenPicker();
        [DispId(14)] void ClosePicker();
        [DispId(15)] void ShowSettings();

        [DispId(16)] string FormattedValue { get; }
        [DispId(17)] bool SetText(string text);
        [DispId(18)] bool ShowTime { get; set; }

        [DispId(19)] int WeekNumber { get; }
        [DispId(20)] string Version { get; }
        [DispId(21)] void SetValue(object value);

        [DispId(22)] object RangeStart { get; }
        [DispId(23)] object RangeEnd { get; }
        [DispId(24)] int RangeDays { get; }

        [DispId(25)] void SetRange(DateTime startDate, DateTime endDate);
        [DispId(26)] bool ShiftRange(int periods);
        /// <summary>
        /// -552 is the standard OLE dispatch ID for an About box, which containers invoke by that
        /// number rather than by name.
        /// </summary>
        [DispId(-552)] void AboutBox();

        [DispId(27)] bool YearsDescending { get; set; }

        [DispId(28)] int AccentColor { get; set; }
        [DispId(29)] int SelectionColor { get; set; }
        [DispId(30)] int HeaderColor { get; set; }
        [DispId(31)] int TextColor { get; set; }
        [DispId(32)] int BorderColor { get; set; }
        [DispId(33)] int MutedColor { get; set; }
        [DispId(34)] int SidebarColor { get; set; }
        [DispId(35)] int BackgroundColor { get; set; }
        [DispId(36)] int SelectedTextColor { get; set; }
        [DispId(37)] void ResetThemeColors();

        /// <summary>
        /// This DispId stands apart from the 0 to 37 sequence, so any new member needs an ID that
        /// no other member already uses.
        /// </summary>
        [DispId(1001)] string Style { get; set; }
    }    

    /// <summary>
    /// Pages is an untyped pointer, so the struct records only Count and an address and does not
    /// state the element type.
    /// </summary>
    [ComVisible(true)]
    public struct PageList
    {
        public int Count;
        public IntPtr Pages;
    }
}
