/*
 * Provides COM-visible objects that are handed out for booking events. BookingChange records a
 * booking's keys, resource and times before and after a proposed move. The receiver may set
 * Accept, which also sets HasDecision, until Complete fixes the outcome; after that, writing
 * Accept throws. BookingContextMenu carries a booking and a Handled flag that the receiver can
 * set.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true), Guid("8E21282F-5738-42C8-98F9-776FB45692FD"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IBookingChange))]
    public sealed class BookingChange : IBookingChange
    {
        bool accept;
        bool completed;
        public string Kind { get; private set; }
        public string TextKey { get; private set; }
        public object LongKey { get; private set; }
        public string GuidKey { get; private set; }
        public string BeforeResourceId { get; private set; }
        public string AfterResourceId { get; private set; }
        public DateTime BeforeStart { get; private set; }
        public DateTime BeforeEnd { get; private set; }
        public DateTime AfterStart { get; private set; }
        public DateTime AfterEnd { get; private set; }
        internal bool HasDecision { get; private set; }
        public bool Accept
        {
            get { return accept; }
            set
            {
                if (completed) throw new InvalidOperationException("This change has already been handled.");
                accept = value;
                HasDecision = true;
            }
        }
        internal BookingChange(Booking b, MoveProposal p)
        {
            // A missing text key becomes an empty string, and the GUID key is formatted with
            // hyphens ("D"), or left empty when there is none.
            Kind = p.Kind; TextKey = b.TextKey ?? ""; LongKey = b.LongKey; GuidKey = b.GuidKey.HasValue ? b.GuidKey.Value.ToString("D") : "";
            BeforeResourceId = b.ResourceId; AfterResourceId = p.ResourceId;
            BeforeStart = b.Start; BeforeEnd = b.End; AfterStart = p.Start; AfterEnd = p.End;
        }
        /// <summary>
        /// Overwrites whatever the receiver chose with the final outcome, and leaves HasDecision as
        /// it was.
        /// </summary>
        internal void Complete(bool accepted)
        {
            accept = accepted; completed = true;
        }
    }

    [ComVisible(true), Guid("EAB31F91-E378-423B-A653-9C477E7AB409"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IBookingContextMenu))]
    public sealed class BookingContextMenu : IBookingContextMenu
    {
        public BookingInfo Booking { get; private set; }
        public bool Handled { get; set; }
        internal BookingContextMenu(BookingInfo booking) { Booking = booking; }
    }
}
