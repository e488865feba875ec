/*
 * Declares the COM-visible dual interfaces through which a late- or early-bound host drives the
 * scheduler, and the delegates for its booking notifications. The delegates are not exported to
 * COM. Their arguments are these interfaces, and only a few members are writable: Accept on a
 * change, Handled on a context menu, and Text and Cancel on a hint. Those writable members carry
 * the handler's answer. A booking can be addressed by a text id, an integer key or a GUID string,
 * which is why most booking members come in threes. Each GUID names the interface, and each DispId
 * is the id that IDispatch callers use for a member.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    /// <summary>
    /// Hidden from COM. Handlers see only the interface-typed argument.
    /// </summary>
    [ComVisible(false)]
    public delegate void BookingInfoHandler(IBookingInfo booking);
    [ComVisible(false)]
    public delegate void BookingChangeHandler(IBookingChange change);
    [ComVisible(false)]
    public delegate void BookingContextMenuHandler(IBookingContextMenu context);
    [ComVisible(false)]
    public delegate void BookingHintHandler(IBookingHint hint);

    /// <summary>
    /// A dual interface, so callers can bind through the vtable or by DispId through IDispatch.
    /// </summary>
    [ComVisible(true),Guid("EF31D862-531D-4D52-A773-09EF8F2B65B9"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingAppearance
    {
        [DispId(1)]PlannerTextStyle TextStyle{get;set;}
        [DispId(2)]void Reset();
    }

    [ComVisible(true),Guid("3509A779-7306-4792-81D4-370D34163FB2"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingChange
    {
        [DispId(1)]string Kind{get;}
        [DispId(2)]string TextKey{get;}
        /// <summary>
        /// Typed object, which reaches COM as a Variant, so it can be empty. AddBooking's longKey
        /// defaults to null.
        /// </summary>
        [DispId(3)]object LongKey{get;}
        [DispId(4)]string GuidKey{get;}
        /// <summary>
        /// The Before and After pairs give the booking's resource and times on either side of the
        /// change. Accept is the only settable member.
        /// </summary>
        [DispId(5)]string BeforeResourceId{get;}
        [DispId(6)]string AfterResourceId{get;}
        [DispId(7)]DateTime BeforeStart{get;}
        [DispId(8)]DateTime BeforeEnd{get;}
        [DispId(9)]DateTime AfterStart{get;}
        [DispId(10)]DateTime AfterEnd{get;}
        [DispId(11)]bool Accept{get;set;}
    }

    [ComVisible(true),Guid("AD2CE867-7378-4271-9C72-DA120ED378D5"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingContextMenu
    {
        [DispId(1)]BookingInfo Booking{get;}
        [DispId(2)]bool Handled{get;set;}
    }

    [ComVisible(true),Guid("8E0A61F8-643B-4BB6-8BB5-C13A5F0C0CB5"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingHint
    {
        [DispId(1)]BookingInfo Booking{get;}
        /// <summary>
        /// Text and Cancel are settable, so the handler's values are what come back from the call.
        /// </summary>
        [DispId(2)]string Text{get;set;}
        [DispId(3)]bool Cancel{get;set;}
    }

    [ComVisible(true),Guid("DA054CB5-E8B2-4F4C-8B45-C383505D83CC"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingInfo
    {
        [DispId(1)]string TextKey{get;}
        [DispId(2)]object LongKey{get;}
        [DispId(3)]string GuidKey{get;}
        [DispId(4)]string ResourceId{get;}
        [DispId(5)]string ResourceText{get;}
        [DispId(6)]DateTime Start{get;}
        [DispId(7)]DateTime End{get;}
        [DispId(8)]string Text{get;}
    }

    [ComVisible(true),Guid("8E5554F4-213B-489C-B671-D566991B0EFC"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingOptions
    {
        /// <summary>
        /// Per-booking permissions use PermissionSetting, while IPlannerAppearance exposes
        /// planner-wide bool flags under the same names.
        /// </summary>
        [DispId(1)]PlannerTextStyle TextStyle{get;set;}
        [DispId(2)]void Reset();
        [DispId(3)]PermissionSetting AllowMoveInTime{get;set;}
        [DispId(4)]PermissionSetting AllowMoveToOtherRow{get;set;}
        [DispId(5)]PermissionSetting AllowResize{get;set;}
    }

    /// <summary>
    /// Repeats IBookingOptions with the same DispIds 1 to 5 and adds AllowOverlap as 6. It does not
    /// inherit, so the members are declared again.
    /// </summary>
    [ComVisible(true),Guid("859798DE-0440-40C3-91DC-D4EB390AEB68"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingOverlapOptions
    {
        [DispId(1)]PlannerTextStyle TextStyle{get;set;}
        [DispId(2)]void Reset();
        [DispId(3)]PermissionSetting AllowMoveInTime{get;set;}
        [DispId(4)]PermissionSetting AllowMoveToOtherRow{get;set;}
        [DispId(5)]PermissionSetting AllowResize{get;set;}
        [DispId(6)]PermissionSetting AllowOverlap{get;set;}
    }

    [ComVisible(true),Guid("adebb157-b569-4c75-9ea9-c2205d442f14"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IControlStyle
    {
        [DispId(1)]string Style{get;set;}
    }

    /// <summary>
    /// DispIds 1 to 17 match IPlannerAppearance name for name. That interface adds members 18 to 79
    /// and an optional parentId on AddResource.
    /// </summary>
    [ComVisible(true),Guid("D5218EA8-B2AC-41F8-9C05-7623E8C73918"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlanner
    {
        [DispId(1)]void Clear();
        [DispId(2)]void AddResource(string id,string text);
        /// <summary>
        /// longKey and guidKey are optional, with defaults of null and empty, so a caller can give
        /// only the text id. color is an int, like every color in these interfaces.
        /// </summary>
        [DispId(3)]void AddBooking(string id,string resource,DateTime start,DateTime end,string text,int color,object longKey=null,string guidKey="");
        [DispId(4)]void ShowRange(DateTime start,DateTime end);
        [DispId(5)]void ResolveMove(string token,bool accept);
        /// <summary>
        /// Each Request method returns a string, and ResolveMove takes a string token plus an
        /// accept flag.
        /// </summary>
        [DispId(6)]string RequestMove(string id,string resource,DateTime start);
        [DispId(7)]DateTime BookingStart(string id);
        [DispId(8)]string BookingResource(string id);
        [DispId(9)]string StatusText{get;}
        [DispId(10)]void BeginUpdate();
        [DispId(11)]void EndUpdate();
        /// <summary>
        /// The ByLong lookups take a 32-bit int, although LongKey is reported as an object.
        /// </summary>
        [DispId(12)]DateTime BookingStartByLong(int key);
        [DispId(13)]DateTime BookingStartByGuid(string key);
        [DispId(14)]string BookingResourceByLong(int key);
        [DispId(15)]string BookingResourceByGuid(string key);
        [DispId(16)]string RequestMoveByLong(int key,string resource,DateTime start);
        [DispId(17)]string RequestMoveByGuid(string key,string resource,DateTime start);
    }

    [ComVisible(true),Guid("A7DB536A-798F-4C82-B30C-D50B64018360"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerAppearance
    {
        [DispId(1)]void Clear();
        /// <summary>
        /// parentId defaults to empty. It is the only parameter here that relates one resource to
        /// another. Expansion is then set and read by id through DispIds 18 to 21.
        /// </summary>
        [DispId(2)]void AddResource(string id,string text,string parentId="");
        [DispId(3)]void AddBooking(string id,string resource,DateTime start,DateTime end,string text,int color,object longKey=null,string guidKey="");
        [DispId(4)]void ShowRange(DateTime start,DateTime end);
        [DispId(5)]void ResolveMove(string token,bool accept);
        [DispId(6)]string RequestMove(string id,string resource,DateTime start);
        [DispId(7)]DateTime BookingStart(string id);
        [DispId(8)]string BookingResource(string id);
        [DispId(9)]string StatusText{get;}
        [DispId(10)]void BeginUpdate();
        [DispId(11)]void EndUpdate();
        [DispId(12)]DateTime BookingStartByLong(int key);
        [DispId(13)]DateTime BookingStartByGuid(string key);
        [DispId(14)]string BookingResourceByLong(int key);
        [DispId(15)]string BookingResourceByGuid(string key);
        [DispId(16)]string RequestMoveByLong(int key,string resource,DateTime start);
        [DispId(17)]string RequestMoveByGuid(string key,string resource,DateTime start);
        [DispId(18)]void SetResourceExpanded(string id,bool expanded);
        [DispId(19)]bool IsResourceExpanded(string id);
        [DispId(20)]void ExpandAll();
        [DispId(21)]void CollapseAll();
        [DispId(22)]string SelectedResourceId{get;}
        [DispId(23)]int ResourceColumnWidth{get;set;}
        [DispId(24)]bool Use3DBars{get;set;}
        /// <summary>
        /// Mirrors the RequestMove trio but takes a new start and end instead of a resource and
        /// start.
        /// </summary>
        [DispId(25)]string RequestResize(string id,DateTime start,DateTime end);
        [DispId(26)]string RequestResizeByLong(int key,DateTime start,DateTime end);
        [DispId(27)]string RequestResizeByGuid(string key,DateTime start,DateTime end);
        [DispId(28)]DateTime BookingEnd(string id);
        [DispId(29)]DateTime BookingEndByLong(int key);
        [DispId(30)]DateTime BookingEndByGuid(string key);
        [DispId(31)]bool AllowSplitterDrag{get;set;}
        [DispId(32)]int TreeViewWidth{get;set;}
        [DispId(33)]int PlanboardWidth{get;set;}
        [DispId(34)]int DefaultRowHeight{get;set;}
        /// <summary>
        /// Get-only, so callers change these styles through the returned objects rather than by
        /// replacing them.
        /// </summary>
        [DispId(35)]PlannerTextStyle DefaultResourceFont{get;}
        [DispId(36)]PlannerTextStyle DefaultBookingFont{get;}
        [DispId(37)]PlannerTextStyle Font1{get;}
        [DispId(38)]PlannerTextStyle Font2{get;}
        [DispId(39)]PlannerTextStyle Font3{get;}
        [DispId(40)]PlannerTextStyle Font4{get;}
        [DispId(41)]PlannerTextStyle Font5{get;}
        /// <summary>
        /// Returns an appearance object for one item. Bookings can be found by text key, integer
        /// key or GUID.
        /// </summary>
        [DispId(42)]ResourceAppearance Resources(string id);
        [DispId(43)]BookingAppearance Bookings(string textKey);
        [DispId(44)]BookingAppearance BookingsByLong(int key);
        [DispId(45)]BookingAppearance BookingsByGuid(string key);
        [DispId(46)]void ShowSettings();
        [DispId(47)]int RowColor{get;set;}
        [DispId(48)]int AlternateRowColor{get;set;}
        /// <summary>
        /// Planner-wide bools, unlike the PermissionSetting values on the booking options.
        /// </summary>
        [DispId(49)]bool AllowMoveInTime{get;set;}
        [DispId(50)]bool AllowMoveToOtherRow{get;set;}
        [DispId(51)]bool AllowResize{get;set;}
        [DispId(52)]DateTime RangeStart{get;}
        [DispId(53)]DateTime RangeEnd{get;}
        [DispId(54)]void ClearBookings();
        [DispId(55)]void RemoveBooking(string key);
        [DispId(56)]void RemoveBookingByLong(int key);
        [DispId(57)]void RemoveBookingByGuid(string key);
        /// <summary>
        /// Groups are named by a string key. RemoveBookingGroup takes that key.
        /// </summary>
        [DispId(58)]void SetBookingGroup(string key,string groupKey);
        [DispId(59)]string BookingGroup(string key);
        [DispId(60)]void RemoveBookingGroup(string groupKey);
        [DispId(61)]bool StackOverlappingBookings{get;set;}
        [DispId(62)]int BookingLaneHeight{get;set;}
        [DispId(63)]void SetHiddenHour(int hour,bool hidden);
        [DispId(64)]bool IsHourHidden(int hour);
        [DispId(65)]int SnapMinutes{get;set;}
        [DispId(66)]bool CalendarHeader{get;set;}
        [DispId(67)]void ClearTimeBands();
        /// <summary>
        /// text is optional and defaults to empty.
        /// </summary>
        [DispId(68)]void AddTimeBand(DateTime start,DateTime end,int color,string text="");
        [DispId(69)]bool ShadeWeekends{get;set;}
        [DispId(70)]int WeekendColor{get;set;}
        [DispId(71)]bool ShowNowLine{get;set;}
        [DispId(72)]string HeaderText{get;set;}
        [DispId(73)]string FooterText{get;set;}
        [DispId(74)]bool TreeViewUsesRowColors{get;set;}
        [DispId(75)]void SetDayColor(int weekday,int color);
        /// <summary>
        /// Returns object rather than int, unlike the other color getters, so the value reaches COM
        /// as a Variant. ClearDayColor removes a weekday's setting.
        /// </summary>
        [DispId(76)]object GetDayColor(int weekday);
        [DispId(77)]void ClearDayColor(int weekday);
        [DispId(78)]void ResetVerticalColors();
        [DispId(79)]void ResetHorizontalColors();
    }
}
