/*
 * Keeps an in-memory model of a resource tree and of the bookings placed on those resources, with
 * a two-step workflow for changing bookings. Resources are held in insertion order, in an ordinal
 * ID lookup, and as a parent and child tree whose expanded flags decide a cached flat list of
 * visible rows; every change to the tree or to expansion drops that cache. Each booking gets a
 * generated internal ID and is also indexed under whichever of its text, Long and GUID keys were
 * given, and those indexes are kept in step on add and remove. A move or resize is first stored as
 * a single pending proposal carrying a token, which Resolve then applies or discards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ResourceScheduler
{
    /// <summary>
    /// One row of the tree; AddResource sets Depth to the parent's depth plus one and appends the
    /// row to its parent's Children in insertion order, and Expanded starts true so new children
    /// are shown.
    /// </summary>
    public sealed class Resource
    {
        internal readonly List<Resource> Children = new List<Resource>();
        internal int? HeightOverride;
        internal ResourceAppearance Appearance;
        public string Id { get; internal set; }
        public string Text { get; internal set; }
        public string ParentId { get; internal set; }
        public int Depth { get; internal set; }
        public bool HasChildren { get { return Children.Count != 0; } }
        public bool Expanded { get; internal set; } = true;
    }

    /// <summary>
    /// Id is a generated key separate from the caller's TextKey, LongKey and GuidKey, any of which
    /// may be null but never all three.
    /// </summary>
    public sealed class Booking
    {
        internal BookingAppearance Appearance;
        public string Id { get; internal set; }
        public string TextKey { get; internal set; }
        public int? LongKey { get; internal set; }
        public Guid? GuidKey { get; internal set; }
        public string ResourceId { get; internal set; }
        public string Text { get; internal set; }
        public string GroupKey { get; internal set; } = ""; public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
        public int Color { get; internal set; }
    }

    /// <summary>
    /// A waiting change to one booking's row and times; the Token must be handed back to
    /// PlannerModel.Resolve to apply or discard it.
    /// </summary>
    public sealed class MoveProposal
    {
        public string Kind { get; internal set; }
        public string Token { get; internal set; }
        public string BookingId { get; internal set; }
        public string ResourceId { get; internal set; }
        public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
    }

    public sealed class PlannerModel
    {
        /// <summary>
        /// Cached result of VisibleResources; null means it is rebuilt on the next read.
        /// </summary>
        IReadOnlyList<Resource> visible;
        public IEnumerable<Resource> Resources { get { return resources.AsReadOnly(); } }
        public IEnumerable<Booking> Bookings { get { return bookings.Values; } }
        /// <summary>
        /// Removal is keyed by the internal Id, and a booking that is not held returns early
        /// without touching the key indexes.
        /// </summary>
        public void RemoveBooking(Booking booking)
        {
            if (!bookings.Remove(booking.Id)) return;
            if (booking.TextKey != null) textKeys.Remove(booking.TextKey);
            if (booking.LongKey != null) longKeys.Remove(booking.LongKey.Value);
            if (booking.GuidKey != null) guidKeys.Remove(booking.GuidKey.Value);
            // Dropping a proposal for the removed booking keeps Resolve from later looking up an
            // Id that is gone.
            if (Pending != null && Pending.BookingId == booking.Id) Pending = null;
        }
        public void ClearBookings()
        {
            // Copies the values first because RemoveBooking changes the dictionary being
            // enumerated.
            foreach (var booking in bookings.Values.ToArray()) RemoveBooking(booking);
        }
        public MoveProposal Pending { get; private set; }
        readonly List<Resource> resources = new List<Resource>();
        readonly List<Resource> roots = new List<Resource>();
        readonly Dictionary<string, Resource> resourceIds = new Dictionary<string, Resource>(StringComparer.Ordinal);
        /// <summary>
        /// Each booking is held here once under its generated Id, and in each index below for every
        /// key it carries.
        /// </summary>
        readonly Dictionary<string, Booking> bookings = new Dictionary<string, Booking>();
        readonly Dictionary<string, Booking> textKeys = new Dictionary<string, Booking>(StringComparer.Ordinal);
        readonly Dictionary<int, Booking> longKeys = new Dictionary<int, Booking>();
        readonly Dictionary<Guid, Booking> guidKeys = new Dictionary<Guid, Booking>();

        public void Clear()
        {
            Pending = null;
            resources.Clear(); roots.Clear(); resourceIds.Clear(); visible = null;
            bookings.Clear(); textKeys.Clear(); longKeys.Clear(); guidKeys.Clear();
        }
        public Resource GetResource(string id)
        {
            Resource r;
            if (id == null || !resourceIds.TryGetValue(id, out r)) throw new ArgumentException("Unknown resource ID.");
            return r;
        }
        /// <summary>
        /// The parent must already exist, so parents are added before their children; a null or
        /// empty parentId makes a root row.
        /// </summary>
        public void AddResource(string id, string text, string parentId = "")
        {
            if (string.IsNullOrWhiteSpace(id) || resourceIds.ContainsKey(id)) throw new ArgumentException("Resource ID is missing or already exists.");
            // Example: adding "B" under root "A" (depth 0) gives B a depth of 1 and a ParentId of
            // "A".
            var parent = string.IsNullOrEmpty(parentId) ? null : GetResource(parentId);
            var resource = new Resource { Id = id, Text = text ?? "", ParentId = parent == null ? "" : parent.Id,
                Depth = parent == null ? 0 : parent.Depth + 1 };
            resources.Add(resource); resourceIds.Add(id, resource);
            (parent == null ? roots : parent.Children).Add(resource);
            // Clearing the cache makes the next VisibleResources read include the new row.
            visible = null;
        }
        public void SetResourceExpanded(string id, bool expanded)
        {
            GetResource(id).Expanded = expanded;
            visible = null;
        }
        public void SetAllExpanded(bool expanded)
        {
            foreach (var resource in resources) resource.Expanded = expanded;
            visible = null;
        }
        /// <summary>
        /// Builds a depth-first, pre-order list of the rows a user can see, and caches it until the
        /// tree or an expanded flag changes.
        /// </summary>
        public IReadOnlyList<Resource> VisibleResources
        {
            get
            {
                if (visible != null) return visible;
                var result = new List<Resource>();
                var stack = new Stack<Resource>();
                // Roots and children are pushed in reverse so the first one is popped first, which
                // keeps insertion order. Example: roots A and B, with A holding A1 and A2, give A,
                // A1, A2, B; collapsing A gives A, B.
                for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i]);
                while (stack.Count != 0)
                {
                    var resource = stack.Pop(); result.Add(resource);
                    // A collapsed row is still listed, but its whole subtree is skipped.
                    if (!resource.Expanded) continue;
                    for (int i = resource.Children.Count - 1; i >= 0; i--) stack.Push(resource.Children[i]);
                }
                return visible = result.AsReadOnly();
            }
        }
        /// <summary>
        /// Throws for an unknown row, and for an empty or reversed span; equal start and end are
        /// rejected.
        /// </summary>
        void Validate(string resource, DateTime start, DateTime end)
        {
            GetResource(resource);
            if (end <= start) throw new ArgumentException("End must be after start.");
        }
        public void AddBooking(string id, string resource, DateTime start, DateTime end,
                               string text, int color, int? longKey = null, string guidKey = null)
        {
            // A blank text key counts as no text key.
            string key = string.IsNullOrWhiteSpace(id) ? null : id;
            Guid? guid = null;
            if (!string.IsNullOrWhiteSpace(guidKey))
            {
                Guid parsed; if (!Guid.TryParse(guidKey, out parsed)) throw new ArgumentException("Invalid GUID key.");
                guid = parsed;
            }
            // All key checks run before anything is stored, so a failing call leaves every index
            // unchanged.
            if (key == null && longKey == null && guid == null) throw new ArgumentException("Provide at least one text, Long or GUID key.");
            if (key != null && textKeys.ContainsKey(key)) throw new ArgumentException("Text key already exists.");
            if (longKey != null && longKeys.ContainsKey(longKey.Value)) throw new ArgumentException("Long key already exists.");
            if (guid != null && guidKeys.ContainsKey(guid.Value)) throw new ArgumentException("GUID key already exists.");
            Validate(resource, start, end);
            // The internal Id is a fresh GUID written as 32 hex digits, unrelated to the caller's
            // keys.
            var booking = new Booking { Id = Guid.NewGuid().ToString("N"), TextKey = key,
                LongKey = longKey, GuidKey = guid, ResourceId = resource, Start = start, End = end,
                Text = text ?? "", Color = color };
            bookings.Add(booking.Id, booking);
            if (key != null) textKeys.Add(key, booking);
            if (longKey != null) longKeys.Add(longKey.Value, booking);
            if (guid != null) guidKeys.Add(guid.Value, booking);
        }
        /// <summary>
        /// Looks up only the text key index, not the internal Id.
        /// </summary>
        public Booking Get(string id)
        {
            Booking b;
            if (id == null || !textKeys.TryGetValue(id, out b)) throw new ArgumentException("Unknown text key.");
            return b;
        }
        public Booking GetByLong(int key)
        {
            Booking b; if (!longKeys.TryGetValue(key, out b)) throw new ArgumentException("Unknown Long key."); return b;
        }
        public Booking GetByGuid(string key)
        {
            Guid g; if (!Guid.TryParse(key, out g)) throw new ArgumentException("Invalid GUID key.");
            Booking b; if (!guidKeys.TryGetValue(g, out b)) throw new ArgumentException("Unknown GUID key."); return b;
        }
        /// <summary>
        /// Keeps the booking's duration: a booking from 09:00 to 11:00 proposed at 14:00 gets an
        /// end of 16:00.
        /// </summary>
        public MoveProposal Propose(string id, string resource, DateTime start) { return Propose(Get(id), resource, start); }
        internal MoveProposal Propose(Booking b, string resource, DateTime start)
        { return ProposeChange(b, resource, start, start.Add(b.End - b.Start), "Move"); }
        internal MoveProposal ProposeChange(Booking b, string resource, DateTime start, DateTime end, string kind)
        {
            // Only one proposal can wait at a time; further calls throw until Resolve or
            // RemoveBooking clears Pending.
            if (Pending != null) throw new InvalidOperationException("A change is already waiting for approval.");
            Validate(resource, start, end);
            // Pending is set only after validation passes, so a rejected request does not block
            // later ones.
            return (Pending = new MoveProposal { Kind = kind, Token = Guid.NewGuid().ToString("N"), BookingId = b.Id,
                ResourceId = resource, Start = start, End = end }); }
        /// <summary>
        /// A missing or stale token throws; accepting copies the row, start and end onto the
        /// booking, and both outcomes clear Pending.
        /// </summary>
        public void Resolve(string token, bool accept)
        {
            if (Pending == null || Pending.Token != token) throw new InvalidOperationException("This change request is no longer valid.");
            var p = Pending;
            if (accept)
            {
                var b = bookings[p.BookingId];
                b.ResourceId = p.ResourceId; b.Start = p.Start; b.End = p.End;
            }
            Pending = null;
        }
    }
}
