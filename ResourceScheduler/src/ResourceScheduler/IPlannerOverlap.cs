/*
 * Declares the COM-visible contracts of the scheduler control as dual interfaces. Late-bound and
 * script hosts reach members through IDispatch by DispId, while early-bound clients use the
 * vtable. IPlannerOverlap is the widest contract, with DispIds 1 to 80. IPlannerPermissions
 * repeats its first 51 members, IPlannerSettings its first 48 and IPlannerTree its first 22, each
 * with the same DispIds and signatures. IPlannerStyle, IPlannerTextStyle and IPlannerTheme are
 * small separate contracts. None of these interfaces inherits another, so a class that implements
 * several satisfies each shared member with one public method.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// The Guid is the interface identifier that compiled COM clients bind to. InterfaceIsDual
    /// exposes both IDispatch and a vtable, so the declaration order below also fixes the vtable
    /// layout. Inserting, removing or reordering members, or changing the Guid, breaks clients
    /// built against the current layout.
    /// </summary>
    [ComVisible(true)]
    [Guid("F04324CB-1AA3-4498-A737-76B0ACCF696C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerOverlap
    {
        /// <summary>
        /// DispIds 1 to 22 carry the same numbers in all four planner interfaces in this file, so a
        /// late-bound caller uses the same number for Clear whichever of them it holds.
        /// </summary>
        [DispId(1)] void Clear();
        /// <summary>
        /// parentId has a trailing default, so late-bound callers may omit it. C# callers get the
        /// default compiled into their call site, so changing it only affects callers that are
        /// rebuilt.
        /// </summary>
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        /// <summary>
        /// longKey is an optional object while the ByLong members take an int key, so callers may
        /// leave it out or pass a VARIANT here. guidKey is a string, matching the string key of the
        /// ByGuid members. The DateTime parameters cross COM as OLE DATE values.
        /// </summary>
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
        /// <summary>
        /// ResolveMove, RequestMove, RequestMoveByLong, RequestMoveByGuid and the three
        /// RequestResize members all pass a string across the interface. What that string holds is
        /// decided by the implementing class, not by this contract.
        /// </summary>
        [DispId(5)] void ResolveMove(string token, bool accept);
        /// <summary>
        /// Each booking query, request and removal comes in three forms: by string id, by int key
        /// (ByLong) and by string key (ByGuid). The remaining parameters are the same in each form.
        /// </summary>
        [DispId(6)] string RequestMove(string id, string resource, DateTime start);
        [DispId(7)] DateTime BookingStart(string id);
        [DispId(8)] string BookingResource(string id);
        /// <summary>
        /// StatusText has only a getter, so it maps to a single propget entry and cannot be
        /// assigned through this interface.
        /// </summary>
        [DispId(9)] string StatusText { get; }
        /// <summary>
        /// BeginUpdate and EndUpdate are two independent calls. The contract does not pair them, so
        /// any nesting or matching rule belongs to the implementing class.
        /// </summary>
        [DispId(10)] void BeginUpdate();
        [DispId(11)] void EndUpdate();
        /// <summary>
        /// The ByLong keys are declared int, so they hold 32-bit values only, from -2,147,483,648
        /// to 2,147,483,647.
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
        /// <summary>
        /// SelectedResourceId has a getter only, so the selection cannot be set through this
        /// interface.
        /// </summary>
        [DispId(22)] string SelectedResourceId { get; }
        /// <summary>
        /// A property with both get and set becomes a propget and propput pair that share one
        /// DispId. ResourceColumnWidth therefore uses 23 for both reading and writing.
        /// </summary>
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
        /// The font properties have getters only, so callers cannot assign another PlannerTextStyle
        /// instance through them. DispIds 35 to 41 cover the two defaults and the five numbered
        /// styles.
        /// </summary>
        [DispId(35)] PlannerTextStyle DefaultResourceFont { get; }
        [DispId(36)] PlannerTextStyle DefaultBookingFont { get; }
        [DispId(37)] PlannerTextStyle Font1 { get; }
        [DispId(38)] PlannerTextStyle Font2 { get; }
        [DispId(39)] PlannerTextStyle Font3 { get; }
        [DispId(40)] PlannerTextStyle Font4 { get; }
        [DispId(41)] PlannerTextStyle Font5 { get; }
        /// <summary>
        /// Resources and the three Bookings members are methods that take a key, not indexers, so
        /// late-bound callers pass the key as an ordinary call argument.
        /// </summary>
        [DispId(42)] ResourceAppearance Resources(string id);
        [DispId(43)] BookingAppearance Bookings(string textKey);
        [DispId(44)] BookingAppearance BookingsByLong(int key);
        [DispId(45)] BookingAppearance BookingsByGuid(string key);
        [DispId(46)] void ShowSettings();
        /// <summary>
        /// Colours here and in the other interfaces are plain int values; the signatures themselves
        /// set no encoding or range.
        /// </summary>
        [DispId(47)] int RowColor { get; set; }
        [DispId(48)] int AlternateRowColor { get; set; }
        [DispId(49)] bool AllowMoveInTime { get; set; }
        [DispId(50)] bool AllowMoveToOtherRow { get; set; }
        [DispId(51)] bool AllowResize { get; set; }
        /// <summary>
        /// RangeStart and RangeEnd have getters only. Of the members here, ShowRange is the one
        /// that receives the range to display.
        /// </summary>
        [DispId(52)] DateTime RangeStart { get; }
        [DispId(53)] DateTime RangeEnd { get; }
        /// <summary>
        /// ClearBookings (54) is a separate member from Clear (1). RemoveBooking comes in the same
        /// three key forms as the queries.
        /// </summary>
        [DispId(54)] void ClearBookings();
        [DispId(55)] void RemoveBooking(string key);
        [DispId(56)] void RemoveBookingByLong(int key);
        [DispId(57)] void RemoveBookingByGuid(string key);
        /// <summary>
        /// SetBookingGroup and BookingGroup take a booking key, and RemoveBookingGroup takes the
        /// group key; all of these are strings.
        /// </summary>
        [DispId(58)] void SetBookingGroup(string key, string groupKey);
        [DispId(59)] string BookingGroup(string key);
        [DispId(60)] void RemoveBookingGroup(string groupKey);
        [DispId(61)] bool StackOverlappingBookings { get; set; }
        [DispId(62)] int BookingLaneHeight { get; set; }
        /// <summary>
        /// The hour is a plain int, so the signature sets no range on it.
        /// </summary>
        [DispId(63)] void SetHiddenHour(int hour, bool hidden);
        [DispId(64)] bool IsHourHidden(int hour);
        [DispId(65)] int SnapMinutes { get; set; }
        [DispId(66)] bool CalendarHeader { get; set; }
        [DispId(67)] void ClearTimeBands();
        /// <summary>
        /// text is an optional trailing string, like parentId on AddResource, so late-bound callers
        /// may omit it.
        /// </summary>
        [DispId(68)] void AddTimeBand(DateTime start, DateTime end, int color, string text = "");
        [DispId(69)] bool ShadeWeekends { get; set; }
        [DispId(70)] int WeekendColor { get; set; }
        [DispId(71)] bool ShowNowLine { get; set; }
        [DispId(72)] string HeaderText { get; set; }
        [DispId(73)] string FooterText { get; set; }
        [DispId(74)] bool TreeViewUsesRowColors { get; set; }
        /// <summary>
        /// Weekdays are plain ints here, whereas ISchedulerChoices uses SchedulerWeekday.
        /// GetDayColor returns object rather than int, so callers receive a VARIANT whose type is
        /// set by the implementing class.
        /// </summary>
        [DispId(75)] void SetDayColor(int weekday, int color);
        [DispId(76)] object GetDayColor(int weekday);
        [DispId(77)] void ClearDayColor(int weekday);
        [DispId(78)] void ResetVerticalColors();
        [DispId(79)] void ResetHorizontalColors();
        /// <summary>
        /// AllowOverlap holds DispId 80, the highest in the file. Members added after it with new
        /// numbers leave the existing DispIds and vtable slots where current clients expect them.
        /// </summary>
        [DispId(80)] bool AllowOverlap { get; set; }
    }

    /// <summary>
    /// IPlannerPermissions has its own Guid but repeats IPlannerOverlap's members 1 to 51 with
    /// identical DispIds and signatures, ending at the three Allow flags.
    /// </summary>
    [ComVisible(true)]
    [Guid("B13759E1-9CCC-4695-A326-15B4BE83017E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerPermissions
    {
        [DispId(1)] void Clear();
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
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
        [DispId(49)] bool AllowMoveInTime { get; set; }
        [DispId(50)] bool AllowMoveToOtherRow { get; set; }
        [DispId(51)] bool AllowResize { get; set; }
    }

    /// <summary>
    /// IPlannerSettings matches IPlannerOverlap through DispId 48, ending at the row colours. It
    /// has none of the Allow flags or the members after them.
    /// </summary>
    [ComVisible(true)]
    [Guid("C71B3D89-6354-499E-8774-D5B35A8DCF0A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerSettings
    {
        [DispId(1)] void Clear();
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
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
    }

    /// <summary>
    /// IPlannerStyle carries the style as a free string, while ISchedulerChoices exposes the style
    /// as SchedulerStyleChoice.
    /// </summary>
    [ComVisible(true)]
    [Guid("7B925FF1-1DBE-45F9-9D76-FDC1F6876DCF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerStyle
    {
        [DispId(1)] string SchedulerStyle { get; set; }
    }

    /// <summary>
    /// Size is a float, so fractional point sizes pass through unchanged, and Color is an int like
    /// the other colours in these contracts.
    /// </summary>
    [ComVisible(true)]
    [Guid("6C86C944-A551-4C53-8871-80D222BF0821")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerTextStyle
    {
        [DispId(1)] string Name { get; set; }
        [DispId(2)] float Size { get; set; }
        [DispId(3)] int Color { get; set; }
        [DispId(4)] bool Bold { get; set; }
        [DispId(5)] bool Italic { get; set; }
        [DispId(6)] bool Underline { get; set; }
        [DispId(7)] void Reset();
    }

    /// <summary>
    /// IPlannerTheme takes the theme as a string, while ISchedulerChoices exposes it as
    /// SchedulerThemeChoice.
    /// </summary>
    [ComVisible(true)]
    [Guid("B6A0D614-14AA-4A84-ABAD-50DD0792B687")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerTheme
    {
        [DispId(1)] string Theme { get; set; }
        [DispId(2)] void ResetThemeColors();
    }

    /// <summary>
    /// IPlannerTree stops at DispId 22. It keeps the data, move, lookup and expand members but has
    /// none of the layout, font or permission members.
    /// </summary>
    [ComVisible(true)]
    [Guid("7A40A4D3-78B7-4E9F-A695-7362A4B9826C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerTree
    {
        [DispId(1)] void Clear();
        [DispId(2)] void AddResource(string id, string text, string parentId = "");
        [DispId(3)] void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "");
        [DispId(4)] void ShowRange(DateTime start, DateTime end);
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
    }
}
