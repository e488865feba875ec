/*
 * Defines the automation surface a COM client uses to drive the scheduler. The dual interface
 * exposes resources, bookings, layout, fonts, colours and themes under fixed dispatch IDs.
 * Move-request and resource-action delegates are kept out of COM. Sequential structs mirror native
 * memory layout, and COM-visible enums give clients named integer values.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// A dual interface can be called through its vtable or late-bound through IDispatch by DispId,
    /// so renumbering or reordering members breaks compiled or scripted clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("95CCFC71-7E0B-4E18-BB52-FEC05E220A9D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUniformAutomation
    {
        [DispId(1)] void Clear();
        /// <summary>
        /// The empty-string default lets COM callers leave out the parent argument.
        /// </summary>
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        /// <summary>
        /// A booking can carry up to three keys: the text id, a long key typed as object so that
        /// null can mean none, and a GUID string. The ByLong and ByGuid members below look bookings
        /// up by the second and third keys, and the ByLong members take an int.
        /// </summary>
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
        /// <summary>
        /// ResolveMove takes a token and an accept flag, which matches the token argument carried
        /// by the move-request delegates declared below.
        /// </summary>
        [DispId(5)] void ResolveMove(string token, bool accept);
        [DispId(6)] string RequestMove(string id, string resource, DateTime start);
        [DispId(7)] DateTime BookingStart(string id);
        [DispId(8)] string BookingResource(string id);
        [DispId(9)] string StatusText { get; }
        [DispId(10)] void BeginUpdate();
        [DispId(11)] void EndUpdate();
        [DispId(12)] DateTime BookingStartByLong(int key);
        [DispId(13)] DateTime BookingStartByGuid(string key);
        [DispId(14)] string BookingResourceByLong(int key);
        [DispId(15)] string BookingResourceByGuid(string key);
        [DispId(16)] string RequestMoveByLong(int key, string resource, DateTime start);
        [DispId(17)] string RequestMoveByGuid(string key, string resource, DateTime start);
        [DispId(18)] void SetResourceExpanded(string id, bool expanded);
        [DispId(19)] bool IsResourceExpanded(string id);
        [DispId(20)] void ExpandAll();
        [DispId(21)] void CollapseAll();
        [DispId(22)] string SelectedResourceId { get; }
        [DispId(23)] int ResourceColumnWidth { get; set; }
        [DispId(24)] bool Use3DBars { get; set; }
        [DispId(25)] string RequestResize(string id, DateTime start, DateTime end);
        [DispId(26)] string RequestResizeByLong(int key, DateTime start, DateTime end);
        [DispId(27)] string RequestResizeByGuid(string key, DateTime start, DateTime end);
        [DispId(28)] DateTime BookingEnd(string id);
        [DispId(29)] DateTime BookingEndByLong(int key);
        [DispId(30)] DateTime BookingEndByGuid(string key);
        [DispId(31)] bool AllowSplitterDrag { get; set; }
        [DispId(32)] int TreeViewWidth { get; set; }
        [DispId(33)] int PlanboardWidth { get; set; }
        [DispId(34)] int DefaultRowHeight { get; set; }
        /// <summary>
        /// These style properties are get-only, so through this interface a client can only change
        /// the returned objects, never replace them.
        /// </summary>
        [DispId(35)] PlannerTextStyle DefaultResourceFont { get; }
        [DispId(36)] PlannerTextStyle DefaultBookingFont { get; }
        [DispId(37)] PlannerTextStyle Font1 { get; }
        [DispId(38)] PlannerTextStyle Font2 { get; }
        [DispId(39)] PlannerTextStyle Font3 { get; }
        [DispId(40)] PlannerTextStyle Font4 { get; }
        [DispId(41)] PlannerTextStyle Font5 { get; }
        /// <summary>
        /// Resources and Bookings are methods that take a key and return an appearance object, not
        /// indexed properties.
        /// </summary>
        [DispId(42)] ResourceAppearance Resources(string id);
        [DispId(43)] BookingAppearance Bookings(string textKey);
        [DispId(44)] BookingAppearance BookingsByLong(int key);
        [DispId(45)] BookingAppearance BookingsByGuid(string key);
        [DispId(46)] void ShowSettings();
        [DispId(47)] int RowColor { get; set; }
        [DispId(48)] int AlternateRowColor { get; set; }
        [DispId(49)] bool AllowMoveInTime { get; set; }
        [DispId(50)] bool AllowMoveToOtherRow { get; set; }
        [DispId(51)] bool AllowResize { get; set; }
        [DispId(52)] DateTime RangeStart { get; }
        [DispId(53)] DateTime RangeEnd { get; }
        [DispId(54)] void ClearBookings();
        [DispId(55)] void RemoveBooking(string key);
        [DispId(56)] void RemoveBookingByLong(int key);
        [DispId(57)] void RemoveBookingByGuid(string key);
        [DispId(58)] void SetBookingGroup(string key, string groupKey);
        [DispId(59)] string BookingGroup(string key);
        [DispId(60)] void RemoveBookingGroup(string groupKey);
        [DispId(61)] bool StackOverlappingBookings { get; set; }
        [DispId(62)] int BookingLaneHeight { get; set; }
        [DispId(63)] void SetHiddenHour(int hour, bool hidden);
        [DispId(64)] bool IsHourHidden(int hour);
        [DispId(65)] int SnapMinutes { get; set; }
        [DispId(66)] bool CalendarHeader { get; set; }
        [DispId(67)] void ClearTimeBands();
        [DispId(68)] void AddTimeBand(DateTime start, DateTime end, int color, string text = "");
        [DispId(69)] bool ShadeWeekends { get; set; }
        [DispId(70)] int WeekendColor { get; set; }
        [DispId(71)] bool ShowNowLine { get; set; }
        [DispId(72)] string HeaderText { get; set; }
        [DispId(73)] string FooterText { get; set; }
        [DispId(74)] bool TreeViewUsesRowColors { get; set; }
        [DispId(75)] void SetDayColor(int weekday, int color);
        /// <summary>
        /// GetDayColor returns object even though SetDayColor takes an int colour.
        /// </summary>
        [DispId(76)] object GetDayColor(int weekday);
        [DispId(77)] void ClearDayColor(int weekday);
        [DispId(78)] void ResetVerticalColors();
        [DispId(79)] void ResetHorizontalColors();
        [DispId(80)] bool AllowOverlap { get; set; }
        /// <summary>
        /// -552 is the standard reserved DISPID_ABOUTBOX, which container hosts call to show an
        /// About box.
        /// </summary>
        [DispId(-552)] void AboutBox();
        /// <summary>
        /// These dispatch IDs sit apart from the 1–80 block. Style and Theme are exposed as
        /// strings, not as the enums declared below.
        /// </summary>
        [DispId(1001)] string Style { get; set; }
        [DispId(1002)] string Theme { get; set; }
        [DispId(1003)] void ResetThemeColors();
    }

    /// <summary>
    /// ComVisible(false) keeps these delegate types out of the exported COM type information.
    /// </summary>
    [ComVisible(false)]
    public delegate void MoveRequestedHandler(string token, string bookingId, string resourceId, DateTime start, DateTime end);

    /// <summary>
    /// This delegate reports all three booking keys, with longKey typed as object to match
    /// AddBooking.
    /// </summary>
    [ComVisible(false)]
    public delegate void MoveRequestedWithKeysHandler(string token, string textKey, object longKey,
                                                      string guidKey, string resourceId, DateTime start, DateTime end);

    [ComVisible(false)]
    public delegate void ResourceActionHandler(string resourceId);

    /// <summary>
    /// Sequential layout keeps the fields in declaration order so the struct marshals
    /// field-for-field to native memory. The IntPtr fields carry raw pointers, which are not
    /// marshalled as strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PageInfo
    {
        public int Size;
        public IntPtr Title;
        public int Width;
        public int Height;
        public IntPtr DocString;
        public IntPtr HelpFile;
        public int HelpContext;
    }

    /// <summary>
    /// Count and Pages are laid out as an int followed by a raw pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PageList
    {
        public int Count;
        public IntPtr Pages;
    }

    /// <summary>
    /// The edges follow the Win32 RECT order, so width is Right − Left. For example, Left 10 and
    /// Right 110 give a width of 100.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PageRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [ComVisible(true)]
    public enum PermissionSetting
    {
        /// <summary>
        /// Inherit is 0, so default(PermissionSetting) and zero-initialised memory both read as
        /// Inherit.
        /// </summary>
        PermissionInherit = 0,
        PermissionAllow = 1,
        PermissionDeny = 2
    }

    [ComVisible(true)]
    public enum SchedulerWeekday
    {
        /// <summary>
        /// Numbering starts at Sunday = 1, unlike System.DayOfWeek where Sunday = 0. Converting
        /// from DayOfWeek therefore means adding 1, so Saturday goes from 6 to 7.
        /// </summary>
        Sunday = 1,
        Monday = 2,
        Tuesday = 3,
        Wednesday = 4,
        Thursday = 5,
        Friday = 6,
        Saturday = 7
    }

    [ComVisible(true)]
    public enum SchedulerStyleChoice
    {
        Modern = 0,
        Classic = 1
    }

    [ComVisible(true)]
    public enum SchedulerThemeChoice
    {
        /// <summary>
        /// Values are explicit so the numbers stay stable for COM clients. No member has the value
        /// 10, so casting 10 gives an unnamed value.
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
}
