/*
 * Declares the widest COM contract for the planner control. It covers the resource tree, bookings
 * shown over a time range, move and resize requests, and the fonts, colours, lanes, hidden hours,
 * time bands and header and footer settings. Members with dispatch ids 1 through 71 repeat
 * IPlannerCalendar's names, signatures and ids exactly. Ids 72 onward add header and footer text,
 * row and day colours, an overlap switch and an About box entry. Bookings can be addressed by text
 * id, by an integer key or by a guid string, and most booking members come in all three forms.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// The fixed Guid is the identity COM clients bind to, and a dual interface is reached both
    /// through its vtable and through IDispatch. Changing member order, signatures or dispatch ids
    /// breaks callers already built or scripted against this Guid.
    /// </summary>
    [ComVisible(true), Guid("55038B49-FD9E-4592-962E-A5D05446EE74"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerBranding
    {
        [DispId(1)] void Clear();
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        /// <summary>
        /// longKey is typed object with a null default rather than int, so a COM caller can leave
        /// it out, while the ByLong members take an int. C# default values surface as optional
        /// parameters in the exported type library.
        /// </summary>
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
        [DispId(5)] void ResolveMove(string token, bool accept);
        /// <summary>
        /// Returns a string instead of void. MoveRequested events carry a token string, and
        /// ResolveMove takes a token string plus an accept flag.
        /// </summary>
        [DispId(6)] string RequestMove(string id, string resource, DateTime start);
        [DispId(7)] DateTime BookingStart(string id);
        [DispId(8)] string BookingResource(string id);
        [DispId(9)] string StatusText { get; }
        [DispId(10)] void BeginUpdate();
        [DispId(11)] void EndUpdate();
        /// <summary>
        /// The ByLong and ByGuid members through dispatch id 17 repeat the text-id queries with the
        /// other two key forms. The integer key is a 32-bit int, which matches a COM Long.
        /// </summary>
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
        /// <summary>
        /// RequestResize takes a new start and end but no resource, while RequestMove takes a
        /// resource and start but no end, so a change of row and a change of length are separate
        /// requests.
        /// </summary>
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
        /// The style properties are get-only, so callers cannot replace a PlannerTextStyle object
        /// and can only work through its own members.
        /// </summary>
        [DispId(35)] PlannerTextStyle DefaultResourceFont { get; }
        [DispId(36)] PlannerTextStyle DefaultBookingFont { get; }
        [DispId(37)] PlannerTextStyle Font1 { get; }
        [DispId(38)] PlannerTextStyle Font2 { get; }
        [DispId(39)] PlannerTextStyle Font3 { get; }
        [DispId(40)] PlannerTextStyle Font4 { get; }
        [DispId(41)] PlannerTextStyle Font5 { get; }
        /// <summary>
        /// Resources and the three Bookings lookups are methods, not indexed properties. They
        /// return appearance objects keyed by the same id and key forms as the booking queries.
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
        /// <summary>
        /// Booking groups are set, read and removed by text key only, with no ByLong or ByGuid
        /// forms.
        /// </summary>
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
        /// GetDayColor returns object rather than the int that SetDayColor accepts, so its declared
        /// type allows a value that is not an int.
        /// </summary>
        [DispId(76)] object GetDayColor(int weekday);
        [DispId(77)] void ClearDayColor(int weekday);
        [DispId(78)] void ResetVerticalColors();
        [DispId(79)] void ResetHorizontalColors();
        [DispId(80)] bool AllowOverlap { get; set; }
        /// <summary>
        /// Dispatch id -552 is the standard ActiveX About box id that containers invoke to offer an
        /// About command. It is the only negative id in this interface.
        /// </summary>
        [DispId(-552)] void AboutBox();
    }

}
