using System;
using System.Runtime.InteropServices;

namespace EvteVex
{
    /// <summary>
    /// Values cross COM as integers; keep Modern at 0 and Classic at 1, as in the other parts.
    /// </summary>
    [ComVisible(true)]
    public enum DatePickerStyleChoice { Modern = 0, Classic = 1 }

    [ComVisible(true)]
    public enum DateFormatPreset
    {
        DayMonthYearDash = 0,
        DayMonthYearSlash = 1,
        YearMonthDayDash = 2,
        MonthDayYearSlash = 3,
        DayMonthNameYear = 4
    }

    [ComVisible(true)]
    public enum DateCulturePreset
    {
        EnglishUnitedKingdom = 0,
        DutchNetherlands = 1,
        EnglishUnitedStates = 2,
        GermanGermany = 3,
        FrenchFrance = 4
    }

    /// <summary>
    /// Entry and range members; the DispIds are IUniformAutomation's, so a script means the same
    /// member through either interface.
    /// </summary>
    [ComVisible(true), Guid("174bdf75-7470-418e-bc68-96e1e6e9a49b"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatePicker
    {
        [DispId(0)] object Value { get; set; }
        [DispId(1)] bool HasValue { get; }
        [DispId(12)] void Clear();
        [DispId(13)] void OpenPicker();
        [DispId(14)] void ClosePicker();
        [DispId(16)] string FormattedValue { get; }
        [DispId(17)] bool SetText(string text);
        [DispId(19)] int WeekNumber { get; }
        [DispId(21)] void SetValue(object value);
        [DispId(22)] object RangeStart { get; }
        [DispId(23)] object RangeEnd { get; }
        [DispId(24)] int RangeDays { get; }
        [DispId(25)] void SetRange(DateTime startDate, DateTime endDate);
        [DispId(26)] bool ShiftRange(int periods);
    }

    /// <summary>
    /// The colour overrides as OLE colour integers, with IUniformAutomation's DispIds.
    /// </summary>
    [ComVisible(true), Guid("cdc1e99b-79fc-4142-a710-f55a4e888efd"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatePickerAppearance
    {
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
    }

    /// <summary>Enum-typed style and the format and culture presets.</summary>
    [ComVisible(true), Guid("6d832a8c-d43f-423f-b41a-b7a882333b13"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatePickerChoices
    {
        [DispId(1)] DatePickerStyleChoice Style { get; set; }
        [DispId(2)] void ApplyDateFormatPreset(DateFormatPreset value);
        [DispId(3)] void ApplyCulturePreset(DateCulturePreset value);
    }

    /// <summary>Style-only dispatch interface; keep DispId 1 unchanged.</summary>
    [ComVisible(true), Guid("8429cebd-472a-4cec-98fc-fb039e1779b5"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IControlStyle
    {
        [DispId(1)] string Style { get; set; }
    }

    /// <summary>
    /// Dispatch-only event source; hosts bind handlers by these DispIds, shaped like the event
    /// delegates.
    /// </summary>
    [ComVisible(true), Guid("23212f0a-39f7-4dd0-9a9c-8e3c23f0b99e"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDatePickerEvents
    {
        [DispId(1)] void ValueChanged(object value);
        [DispId(2)] void RangeChanged(object startDate, object endDate);
        [DispId(3)] void WeekSelected(DateTime start, DateTime end, int weekNumber);
        [DispId(4)] void ValidationFailed(string text);
    }
}
