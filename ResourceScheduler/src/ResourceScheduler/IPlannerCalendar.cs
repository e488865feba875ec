/*
 * Declares the planner's calendar-level COM control interface and the first outgoing event
 * interface. IPlannerCalendar holds dispatch ids 1 to 71, covering resources and their expansion,
 * booking add, query, move, resize and removal, view range, drag permissions, fonts, appearance
 * objects, grouping, lane stacking, hidden hours, snapping and time bands. IPlannerEvents is the
 * event side a client sinks. Both of its events hand over a token string of the kind ResolveMove
 * accepts together with an accept flag.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// Dual, so both vtable and IDispatch clients can call it. Ids 1 through 30 match IPlannerEdit
    /// member for member, so code written against that smaller interface meets the same ids here.
    /// </summary>
    [ComVisible(true), Guid("B3E59BD2-CA6A-4FC6-A804-448162531826"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerCalendar
    {
        [DispId(1)] void Clear();
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        /// <summary>
        /// One booking can carry three keys at once: the text id, an optional longKey passed as
        /// object and an optional guidKey string. The later lookups take any one of these.
        /// </summary>
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
        /// <summary>
        /// The token is a plain string, so it passes unchanged through late-bound event calls and
        /// back into this method.
        /// </summary>
        [DispId(5)] void ResolveMove(string token, bool accept);
        /// <summary>
        /// Only a new resource and start are passed, with no end. The end of a moved booking is
        /// therefore not supplied by the caller.
        /// </summary>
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
        [DispId(35)] PlannerTextStyle DefaultResourceFont { get; }
        [DispId(36)] PlannerTextStyle DefaultBookingFont { get; }
        [DispId(37)] PlannerTextStyle Font1 { get; }
        [DispId(38)] PlannerTextStyle Font2 { get; }
        [DispId(39)] PlannerTextStyle Font3 { get; }
        [DispId(40)] PlannerTextStyle Font4 { get; }
        [DispId(41)] PlannerTextStyle Font5 { get; }
        [DispId(42)] ResourceAppearance Resources(string id);
        [DispId(43)] BookingAppearance Bookings(string textKey);
        [DispId(44)] BookingAppearance BookingsByLong(int key);
        [DispId(45)] BookingAppearance BookingsByGuid(string key);
        [DispId(46)] void ShowSettings();
        [DispId(47)] int RowColor { get; set; }
        [DispId(48)] int AlternateRowColor { get; set; }
        /// <summary>
        /// Moving in time, moving to another row and resizing are three independent switches. They
        /// mirror the start, resource and start-plus-end arguments of the request members.
        /// </summary>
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
        /// Grouping accepts only the text key. A booking known to the caller only by its integer or
        /// guid key has no direct grouping call.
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
    }

    /// <summary>
    /// The event interface is dispatch-only, as COM source interfaces consumed by scripting hosts
    /// commonly are. Events reach sinks by dispatch id, so these ids must stay as declared.
    /// </summary>
    [ComVisible(true), Guid("4FE622E6-838B-41FA-95CD-5B53D19931F5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPlannerEvents
    {
        [DispId(1)] void MoveRequested(string token, string bookingId, string resourceId, DateTime start, DateTime end);
        /// <summary>
        /// Carries all three key forms of the booking rather than only the text id. longKey is
        /// typed object, matching AddBooking's optional object parameter.
        /// </summary>
        [DispId(2)] void MoveRequestedWithKeys(string token, string textKey, object longKey, string guidKey, string resourceId, DateTime start, DateTime end);
    }
}
