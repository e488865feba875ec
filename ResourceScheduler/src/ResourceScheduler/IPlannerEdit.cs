/*
 * Declares the editing COM interface and three event interfaces, each larger than the last.
 * IPlannerEdit holds dispatch ids 1 to 30: loading resources and bookings, showing a range,
 * requesting and resolving moves and resizes, querying start, end and resource by any key form,
 * and tree expansion and selection. Each event interface repeats the events of the one before it
 * under the same ids, starting from IPlannerEvents, and adds more. The additions are change
 * notifications carrying an IBookingChange, then hint, properties and double-click, then click,
 * context menu and resource double-click. A sink written for a smaller set sees unchanged ids for
 * the events it knows.
 */
using System;
using System.Runtime.InteropServices;
namespace ResourceScheduler
{
    /// <summary>
    /// It has its own Guid although its members are the first 30 of IPlannerCalendar with identical
    /// ids. A COM class can expose both, and each client queries for the interface it was built
    /// against.
    /// </summary>
    [ComVisible(true), Guid("95C5D8AF-5017-4235-8FFB-48B79E3CC042"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerEdit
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

        /// <summary>
        /// Expansion is addressed by resource id, and SelectedResourceId is read-only, so selection
        /// can be read but not set through this interface.
        /// </summary>
        [DispId(18)] void SetResourceExpanded(string id, bool expanded);
        [DispId(19)] bool IsResourceExpanded(string id);
        [DispId(20)] void ExpandAll();
        [DispId(21)] void CollapseAll();
        [DispId(22)] string SelectedResourceId { get; }
        [DispId(23)] int ResourceColumnWidth { get; set; }
        [DispId(24)] bool Use3DBars { get; set; }
        /// <summary>
        /// Resize requests use the same three key forms as move requests and also return a string.
        /// </summary>
        [DispId(25)] string RequestResize(string id, DateTime start, DateTime end);
        [DispId(26)] string RequestResizeByLong(int key, DateTime start, DateTime end);
        [DispId(27)] string RequestResizeByGuid(string key, DateTime start, DateTime end);
        [DispId(28)] DateTime BookingEnd(string id);
        [DispId(29)] DateTime BookingEndByLong(int key);
        [DispId(30)] DateTime BookingEndByGuid(string key);
    }
    /// <summary>
    /// Ids 1 and 2 match IPlannerEvents exactly, so a handler for the older set still receives move
    /// events.
    /// </summary>
    [ComVisible(true), Guid("63222E72-2880-47A4-9C36-1DE015B95D0F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPlannerEditEvents
    {
        [DispId(1)] void MoveRequested(string token, string bookingId, string resourceId, DateTime start, DateTime end);
        [DispId(2)] void MoveRequestedWithKeys(string token, string textKey, object longKey, string guidKey, string resourceId, DateTime start, DateTime end);
        /// <summary>
        /// ChangeRequested and BookingChanged share the IBookingChange argument type, so one
        /// handler shape serves both. Their data travels in that object rather than in loose
        /// parameters.
        /// </summary>
        [DispId(3)] void ChangeRequested(IBookingChange change);
        [DispId(4)] void BookingChanged(IBookingChange change);
    }
    [ComVisible(true), Guid("815793FE-A312-479E-9EC3-3A0C80F023F2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPlannerInteractionEvents
    {
        [DispId(1)] void MoveRequested(string token, string bookingId, string resourceId, DateTime start, DateTime end);
        [DispId(2)] void MoveRequestedWithKeys(string token, string textKey, object longKey, string guidKey, string resourceId, DateTime start, DateTime end);
        [DispId(3)] void ChangeRequested(IBookingChange change);
        [DispId(4)] void BookingChanged(IBookingChange change);
        /// <summary>
        /// Hint, properties and double-click events pass IBookingHint or IBookingInfo objects, so
        /// further booking data reaches the sink through those objects rather than through extra
        /// parameters.
        /// </summary>
        [DispId(5)] void OnHint(IBookingHint hint);
        [DispId(6)] void OnProperties(IBookingInfo booking);
        [DispId(7)] void OnDblClick(IBookingInfo booking);
    }
    [ComVisible(true), Guid("EBB31314-BE99-4D67-A806-9EBB1636219D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPlannerCalendarEvents
    {
        [DispId(1)] void MoveRequested(string token, string bookingId, string resourceId, DateTime start, DateTime end);
        [DispId(2)] void MoveRequestedWithKeys(string token, string textKey, object longKey, string guidKey, string resourceId, DateTime start, DateTime end);
        [DispId(3)] void ChangeRequested(IBookingChange change);
        [DispId(4)] void BookingChanged(IBookingChange change);
        [DispId(5)] void OnHint(IBookingHint hint);
        [DispId(6)] void OnProperties(IBookingInfo booking);
        [DispId(7)] void OnDblClick(IBookingInfo booking);
        /// <summary>
        /// OnClick reuses IBookingInfo as OnDblClick does, while the context-menu event gets its
        /// own IBookingContextMenu type.
        /// </summary>
        [DispId(8)] void OnClick(IBookingInfo booking);
        [DispId(9)] void OnContextMenu(IBookingContextMenu context);

        /// <summary>
        /// This is the only event that passes a plain resource id string instead of a booking
        /// object.
        /// </summary>
        [DispId(10)] void OnResourceDblClick(string resourceId);
    }
}
