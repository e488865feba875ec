/*
 * Lets a COM host edit a resource tree and its bookings. Resources and bookings live in a
 * PlannerModel, and most edits end with Redraw. A move or resize goes through Request, which
 * creates a pending proposal and raises ChangeRequested. If no handler decides, MoveRequested
 * carries a token that ResolveMove settles later, and BookingChanged follows an accepted change.
 * Display settings live in one PlannerSettingsData object that this file never edits in place:
 * Change exports a copy with the live fonts, edits it, and Apply validates it and swaps it in.
 * Apply marks the host dirty unless the loading flag is set for a restore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace ResourceScheduler
{
    /// <summary>
    /// The resource scheduler: resources in a tree, bookings as bars on a timeline. Every change of
    /// a booking, from VBA or from the mouse, is one proposal that the host approves through
    /// ChangeRequested or, later, ResolveMove. This file holds the automation surface; the board's
    /// drawing and mouse handling are in PlannerControl.Board.cs.
    /// </summary>
    [ComVisible(true), Guid("72091EB6-8BEB-4DFC-AB6E-0725A2F1650F"), ProgId("DaldaNix.ResourceScheduler"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IUniformAutomation)), ComSourceInterfaces(typeof(IPlannerCalendarEvents))]
    public sealed partial class PlannerControl : UserControl, IUniformAutomation, IPlannerBranding, IPlannerCalendar, IPlannerOverlap, IPlannerPermissions, IPlannerSettings, IPlannerEdit, IPlannerTree, IPlanner, IPlannerAppearance, IPlannerStyle, IPlannerTheme, IControlStyle, ISchedulerChoices, IPlannerOleObject, ISpecifyPropertyPages, ICustomQueryInterface
    {
        /// <summary>
        /// Owns resources, bookings and the single pending proposal; every lookup by text, long or
        /// guid key goes through it.
        /// </summary>
        readonly PlannerModel model = new PlannerModel();
        /// <summary>
        /// Replaced whole by Apply, never edited in place, so a failed validation leaves the
        /// previous object untouched.
        /// </summary>
        PlannerSettingsData settings = new PlannerSettingsData();
        /// <summary>
        /// Fallback styles for resources and bookings whose Appearance has not been created, as
        /// StyleOf shows.
        /// </summary>
        readonly PlannerTextStyle resourceFont, bookingFont;
        readonly PlannerTextStyle[] presets;
        /// <summary>
        /// Indexed by hour of day, 0 to 23; true hides that hour, and SetHiddenHour keeps at least
        /// one entry false.
        /// </summary>
        readonly bool[] hiddenHours = new bool[24];
        readonly List<TimeBand> timeBands = new List<TimeBand>();
        DateTime rangeStart, rangeEnd;
        string selectedResourceId = "", status = "Ready";
        /// <summary>
        /// loading suppresses the dirty mark while settings are applied as a restore; it is saved
        /// and restored around Apply so the two uses can nest.
        /// </summary>
        bool stackOverlapping, calendarHeader = true, showNowLine = true, loading;
        /// <summary>
        /// updateDepth counts unmatched BeginUpdate calls; EndUpdate lowers it but never below
        /// zero.
        /// </summary>
        int laneHeight = 18, snapMinutes = 15, updateDepth;

        /// <summary>
        /// Color is an OLE colour value, as checked by AddTimeBand; Text is never null when added
        /// there.
        /// </summary>
        sealed class TimeBand { internal DateTime Start, End; internal int Color; internal string Text; }

        public event MoveRequestedHandler MoveRequested;
        public event MoveRequestedWithKeysHandler MoveRequestedWithKeys;
        public event BookingChangeHandler ChangeRequested;
        public event BookingChangeHandler BookingChanged;
        public event BookingHintHandler OnHint;
        public event BookingInfoHandler OnProperties;
        public event BookingInfoHandler OnDblClick;
        public new event BookingInfoHandler OnClick;
        public event BookingContextMenuHandler OnContextMenu;
        public event ResourceActionHandler OnResourceDblClick;

        public PlannerControl()
        {
            // Each style gets TextStyleChanged as its callback, so editing a font through any of
            // these objects marks the host dirty and redraws.
            resourceFont = new PlannerTextStyle(this, TextStyleChanged);
            bookingFont = new PlannerTextStyle(this, TextStyleChanged);
            // Five preset styles, exposed as Font1 to Font5 in index order.
            presets = Enumerable.Range(0, 5).Select(i => new PlannerTextStyle(this, TextStyleChanged)).ToArray();
            // The first range is the current week, Monday to Monday.
            DateTime today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so (day + 6) % 7 is the number of days back to Monday.
            // Wednesday (3) gives 2 days back, and Sunday (0) gives 6. rangeEnd is the following
            // Monday at midnight.
            rangeStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); rangeEnd = rangeStart.AddDays(7);
            // Runs after the range and styles are set.
            InitializeBoard();
        }

        // ---- Resources ----

        public void Clear() { model.Clear(); selectedResourceId = ""; status = "Ready"; Redraw(); }
        /// <summary>
        /// The resource is handed to the model first, and the board is redrawn only after the add
        /// has succeeded.
        /// </summary>
        public void AddResource(string id, string text, string parentId = "") { model.AddResource(id, text, parentId); Redraw(); }
        /// <summary>
        /// The IPlanner form has no parent argument and passes the empty parent.
        /// </summary>
        void IPlanner.AddResource(string id, string text) { AddResource(id, text, ""); }
        public void SetResourceExpanded(string id, bool expanded) { model.SetResourceExpanded(id, expanded); Redraw(); }
        /// <summary>
        /// Reads the flag straight from the model's resource, with no redraw.
        /// </summary>
        public bool IsResourceExpanded(string id) { return model.GetResource(id).Expanded; }
        public void ExpandAll() { model.SetAllExpanded(true); Redraw(); }
        public void CollapseAll() { model.SetAllExpanded(false); Redraw(); }
        [Browsable(false)] public string SelectedResourceId { get { return selectedResourceId; } }
        public ResourceAppearance Resources(string id) { return Appearance(model.GetResource(id)); }
        /// <summary>
        /// Creates the appearance on first request and stores it on the resource, so later calls
        /// return the same object and StyleOf starts using its text style.
        /// </summary>
        ResourceAppearance Appearance(Resource r) { return r.Appearance ?? (r.Appearance = new ResourceAppearance(this, r, TextStyleChanged)); }

        // ---- Bookings ----

        /// <summary>
        /// longKey is a VBA Long, or Null or left out for none; guidKey is empty for none.
        /// </summary>
        public void AddBooking(string id, string resource, DateTime start, DateTime end, string text, int color, object longKey = null, string guidKey = "")
        {
            // The converted colour is discarded; the raw OLE value is what the model stores.
            ColorTranslator.FromOle(color);
            // Null, DBNull and a left-out VBA argument all mean no long key. Any other value goes
            // through Convert.ToInt32 with the invariant culture, so a VBA Double of 7 becomes 7
            // and text such as "42" becomes 42.
            int? key = longKey == null || longKey is DBNull || longKey is Missing ? null : Convert.ToInt32(longKey, System.Globalization.CultureInfo.InvariantCulture);
            model.AddBooking(id, resource, start, end, text, color, key, guidKey);
            Redraw();
        }
        /// <summary>
        /// Each booking query comes in three forms that differ only in which model lookup finds the
        /// booking: text id, long key or guid key.
        /// </summary>
        public DateTime BookingStart(string id) { return model.Get(id).Start; }
        public DateTime BookingStartByLong(int key) { return model.GetByLong(key).Start; }
        public DateTime BookingStartByGuid(string key) { return model.GetByGuid(key).Start; }
        public DateTime BookingEnd(string id) { return model.Get(id).End; }
        public DateTime BookingEndByLong(int key) { return model.GetByLong(key).End; }
        public DateTime BookingEndByGuid(string key) { return model.GetByGuid(key).End; }
        public string BookingResource(string id) { return model.Get(id).ResourceId; }
        public string BookingResourceByLong(int key) { return model.GetByLong(key).ResourceId; }
        public string BookingResourceByGuid(string key) { return model.GetByGuid(key).ResourceId; }
        /// <summary>
        /// Like Resources, this builds the booking's appearance on first use and keeps it on the
        /// booking.
        /// </summary>
        public BookingAppearance Bookings(string textKey) { return Appearance(model.Get(textKey)); }
        public BookingAppearance BookingsByLong(int key) { return Appearance(model.GetByLong(key)); }
        public BookingAppearance BookingsByGuid(string key) { return Appearance(model.GetByGuid(key)); }
        BookingAppearance Appearance(Booking b) { return b.Appearance ?? (b.Appearance = new BookingAppearance(this, TextStyleChanged)); }
        /// <summary>
        /// Removes every booking from the model, but the resources stay.
        /// </summary>
        public void ClearBookings() { model.ClearBookings(); Redraw(); }
        public void RemoveBooking(string key) { model.RemoveBooking(model.Get(key)); Redraw(); }
        public void RemoveBookingByLong(int key) { model.RemoveBooking(model.GetByLong(key)); Redraw(); }
        public void RemoveBookingByGuid(string key) { model.RemoveBooking(model.GetByGuid(key)); Redraw(); }
        /// <summary>
        /// A null group key is stored as empty. RemoveBookingGroup refuses the empty key, so
        /// ungrouped bookings can't be removed as a group. No redraw is needed because grouping is
        /// not drawn here.
        /// </summary>
        public void SetBookingGroup(string key, string groupKey) { model.Get(key).GroupKey = groupKey ?? ""; }
        public string BookingGroup(string key) { return model.Get(key).GroupKey; }
        /// <summary>Removes every booking of the group; an empty group key names no group.</summary>
        public void RemoveBookingGroup(string groupKey)
        {
            if (string.IsNullOrEmpty(groupKey)) throw new ArgumentException("Specify a group key.");
            // The matching bookings are copied to an array first, so removing them does not change
            // the sequence being enumerated.
            foreach (Booking b in model.Bookings.Where(b => b.GroupKey == groupKey).ToArray()) model.RemoveBooking(b);
            Redraw();
        }

        // ---- Change approval ----

        public string RequestMove(string id, string resource, DateTime start) { return RequestMove(model.Get(id), resource, start); }
        /// <summary>
        /// Each key form resolves the booking, then shares the private RequestMove or
        /// RequestResize.
        /// </summary>
        public string RequestMoveByLong(int key, string resource, DateTime start) { return RequestMove(model.GetByLong(key), resource, start); }
        public string RequestMoveByGuid(string key, string resource, DateTime start) { return RequestMove(model.GetByGuid(key), resource, start); }
        public string RequestResize(string id, DateTime start, DateTime end) { return RequestResize(model.Get(id), start, end); }
        public string RequestResizeByLong(int key, DateTime start, DateTime end) { return RequestResize(model.GetByLong(key), start, end); }
        public string RequestResizeByGuid(string key, DateTime start, DateTime end) { return RequestResize(model.GetByGuid(key), start, end); }
        /// <summary>
        /// A move keeps the duration: a booking from 09:00 to 11:00 moved to start at 14:00 is
        /// proposed as 14:00 to 16:00.
        /// </summary>
        string RequestMove(Booking b, string resource, DateTime start) { return Request(b, resource, start, start.Add(b.End - b.Start), "Move"); }
        /// <summary>
        /// A resize keeps the resource and proposes only new times.
        /// </summary>
        string RequestResize(Booking b, DateTime start, DateTime end) { return Request(b, b.ResourceId, start, end, "Resize"); }

        /// <summary>
        /// Makes the one pending proposal and returns its token. ChangeRequested comes first: a
        /// handler that sets Accept resolves it at once. Otherwise MoveRequested and
        /// MoveRequestedWithKeys carry the token, and the host answers later with ResolveMove.
        /// </summary>
        string Request(Booking b, string resource, DateTime start, DateTime end, string kind)
        {
            // The model records the proposal as its pending one; the token it carries is what
            // ResolveMove must later present.
            MoveProposal proposal = model.ProposeChange(b, resource, start, end, kind);
            var change = new BookingChange(b, proposal);
            // Status text reads, for example, "Move of 'Audit' is waiting for approval." The
            // redraw shows it before any handler runs.
            status = kind + " of '" + b.Text + "' is waiting for approval.";
            Redraw();
            // ChangeRequested is raised before the MoveRequested events, so a handler that decides
            // at once settles the proposal here.
            DaldaNix.ActiveXHost.Notify(ChangeRequested, h => ((BookingChangeHandler)h)(change));
            // When a decision was made, the token is returned at once and neither MoveRequested
            // event is raised.
            if (change.HasDecision) { Resolve(proposal, change, change.Accept); return proposal.Token; }
            // "D" format is 32 hex digits in hyphenated groups without braces; a booking without a
            // guid key sends an empty string.
            string guid = b.GuidKey.HasValue ? b.GuidKey.Value.ToString("D") : "";
            // A booking without a text key sends an empty string rather than null to the host.
            DaldaNix.ActiveXHost.Notify(MoveRequested, h => ((MoveRequestedHandler)h)(proposal.Token, b.TextKey ?? "", proposal.ResourceId, proposal.Start, proposal.End));
            // Same proposal as MoveRequested, with the long and guid keys added.
            DaldaNix.ActiveXHost.Notify(MoveRequestedWithKeys, h => ((MoveRequestedWithKeysHandler)h)(proposal.Token, b.TextKey ?? "", b.LongKey, guid, proposal.ResourceId, proposal.Start, proposal.End));
            return proposal.Token;
        }

        /// <summary>A stale or repeated token is refused; an accepted change is applied, then reported.</summary>
        public void ResolveMove(string token, bool accept)
        {
            // Only the model's current pending proposal can be resolved, matched by exact token.
            MoveProposal proposal = model.Pending;
            if (proposal == null || proposal.Token != token) throw new InvalidOperationException("This change request is no longer valid.");
            // A new BookingChange is built for the booking with the proposal's Id. First throws
            // InvalidOperationException if no such booking remains.
            Resolve(proposal, new BookingChange(model.Bookings.First(b => b.Id == proposal.BookingId), proposal), accept);
        }

        void Resolve(MoveProposal proposal, BookingChange change, bool accept)
        {
            // The model acts on the proposal before the BookingChange records the outcome, so the
            // change's Complete runs after the model has settled it.
            model.Resolve(proposal.Token, accept);
            change.Complete(accept);
            // For example, "Resize refused." or "Move applied."
            status = proposal.Kind + (accept ? " applied." : " refused.");
            Redraw();
            // BookingChanged is raised only on acceptance and after the redraw, so its handlers
            // see the board already updated.
            if (accept) DaldaNix.ActiveXHost.Notify(BookingChanged, h => ((BookingChangeHandler)h)(change));
        }

        /// <summary>
        /// Holds the last message set by Clear, Request or Resolve.
        /// </summary>
        [Browsable(false)] public string StatusText { get { return status; } }


        // ---- Timeline ----

        public void ShowRange(DateTime start, DateTime end)
        {
            // An empty range is refused as well as a reversed one, so rangeEnd is always later
            // than rangeStart.
            if (end <= start) throw new ArgumentException("End must be after start.");
            rangeStart = start; rangeEnd = end; Redraw();
        }
        [Browsable(false)] public DateTime RangeStart { get { return rangeStart; } }
        [Browsable(false)] public DateTime RangeEnd { get { return rangeEnd; } }
        /// <summary>
        /// Pairs with EndUpdate; nested calls just raise the count.
        /// </summary>
        public void BeginUpdate() { updateDepth++; }
        /// <summary>Drawing waits until the outermost EndUpdate.</summary>
        public void EndUpdate() { if (updateDepth > 0) updateDepth--; Redraw(); }

        /// <summary>At least one hour of the day stays visible.</summary>
        public void SetHiddenHour(int hour, bool hidden)
        {
            // Hours outside 0 to 23 throw before anything changes.
            if (hour < 0 || hour > 23) throw new ArgumentOutOfRangeException("hour", "Choose an hour from 0 to 23.");
            // Refuses only hiding the last visible hour. If only hour 8 is visible, hiding 8
            // throws. Hiding 9, which is already hidden, is allowed because it changes nothing.
            if (hidden && hiddenHours.Count(h => !h) == 1 && !hiddenHours[hour]) throw new InvalidOperationException("At least one hour must stay visible.");
            hiddenHours[hour] = hidden; Redraw();
        }
        /// <summary>
        /// Uses the same range check as SetHiddenHour.
        /// </summary>
        public bool IsHourHidden(int hour) { if (hour < 0 || hour > 23) throw new ArgumentOutOfRangeException("hour", "Choose an hour from 0 to 23."); return hiddenHours[hour]; }
        /// <summary>
        /// 1440 minutes is one day. No redraw, since the snap step changes nothing already drawn.
        /// </summary>
        [DefaultValue(15)] public int SnapMinutes { get { return snapMinutes; } set { if (value < 1 || value > 1440) throw new ArgumentOutOfRangeException("value", "SnapMinutes must be between 1 and 1440."); snapMinutes = value; } }
        [DefaultValue(true)] public bool CalendarHeader { get { return calendarHeader; } set { calendarHeader = value; Redraw(); } }
        [DefaultValue(true)] public bool ShowNowLine { get { return showNowLine; } set { showNowLine = value; Redraw(); } }
        [DefaultValue(false)] public bool StackOverlappingBookings { get { return stackOverlapping; } set { stackOverlapping = value; Redraw(); } }
        /// <summary>
        /// Lane height is kept between 8 and 200 pixels; a value outside throws and leaves
        /// laneHeight unchanged.
        /// </summary>
        [DefaultValue(18)] public int BookingLaneHeight { get { return laneHeight; } set { if (value < 8 || value > 200) throw new ArgumentOutOfRangeException("value", "BookingLaneHeight must be between 8 and 200 pixels."); laneHeight = value; Redraw(); } }
        /// <summary>
        /// Time bands are held by the control alone, not in the model or the settings.
        /// </summary>
        public void ClearTimeBands() { timeBands.Clear(); Redraw(); }
        public void AddTimeBand(DateTime start, DateTime end, int color, string text = "")
        {
            if (end <= start) throw new ArgumentException("End must be after start.");
            // Only converts the colour; the result is discarded and the raw value is stored.
            ColorTranslator.FromOle(color);
            // A null caption is stored as empty text.
            timeBands.Add(new TimeBand { Start = start, End = end, Color = color, Text = text ?? "" }); Redraw();
        }

        // ---- Settings: held in PlannerSettingsData ----

        [DefaultValue(300)] public int TreeViewWidth { get { return settings.TreeWidth; } set { Change(s => s.TreeWidth = value); } }
        /// <summary>
        /// Another name for TreeViewWidth, hidden from the designer.
        /// </summary>
        [Browsable(false)] public int ResourceColumnWidth { get { return TreeViewWidth; } set { TreeViewWidth = value; } }
        [DefaultValue(746)] public int PlanboardWidth { get { return settings.PlanWidth; } set { Change(s => s.PlanWidth = value); } }
        [DefaultValue(40)] public int DefaultRowHeight { get { return settings.RowHeight; } set { Change(s => s.RowHeight = value); } }
        [DefaultValue(false)] public bool Use3DBars { get { return settings.Use3DBars; } set { Change(s => s.Use3DBars = value); } }
        [DefaultValue(true)] public bool AllowSplitterDrag { get { return settings.AllowSplitterDrag; } set { Change(s => s.AllowSplitterDrag = value); } }
        [DefaultValue(true)] public bool AllowMoveInTime { get { return settings.AllowMoveInTime; } set { Change(s => s.AllowMoveInTime = value); } }
        [DefaultValue(true)] public bool AllowMoveToOtherRow { get { return settings.AllowMoveToOtherRow; } set { Change(s => s.AllowMoveToOtherRow = value); } }
        [DefaultValue(true)] public bool AllowResize { get { return settings.AllowResize; } set { Change(s => s.AllowResize = value); } }
        [DefaultValue(true)] public bool AllowOverlap { get { return settings.AllowOverlap; } set { Change(s => s.AllowOverlap = value); } }
        [DefaultValue(false)] public bool ShadeWeekends { get { return settings.ShadeWeekends; } set { Change(s => s.ShadeWeekends = value); } }
        [DefaultValue(true)] public bool TreeViewUsesRowColors { get { return settings.TreeViewUsesRowColors; } set { Change(s => s.TreeViewUsesRowColors = value); } }
        [DefaultValue("")] public string HeaderText { get { return settings.HeaderText; } set { Change(s => s.HeaderText = value ?? ""); } }
        [DefaultValue("")] public string FooterText { get { return settings.FooterText; } set { Change(s => s.FooterText = value ?? ""); } }
        /// <summary>
        /// Each colour setter runs its value through ColorTranslator.FromOle before Change, but
        /// stores the raw OLE value.
        /// </summary>
        public int RowColor { get { return settings.RowColor; } set { ColorTranslator.FromOle(value); Change(s => s.RowColor = value); } }
        public int AlternateRowColor { get { return settings.AlternateRowColor; } set { ColorTranslator.FromOle(value); Change(s => s.AlternateRowColor = value); } }
        public int WeekendColor { get { return settings.WeekendColor; } set { ColorTranslator.FromOle(value); Change(s => s.WeekendColor = value); } }

        /// <summary>weekday is VBA's day number, Sunday = 1 to Saturday = 7, as SchedulerWeekday.</summary>
        public void SetDayColor(int weekday, int color) { int day = Weekday(weekday); ColorTranslator.FromOle(color); Change(s => s.DayColors[day] = color); }
        /// <summary>Null for a day without a colour.</summary>
        public object GetDayColor(int weekday) { int? color = settings.DayColors[Weekday(weekday)]; return color.HasValue ? color.Value : DBNull.Value; }
        /// <summary>
        /// The weekday is checked before Change, so a bad day throws before any copy is made; null
        /// clears the colour.
        /// </summary>
        public void ClearDayColor(int weekday) { int day = Weekday(weekday); Change(s => s.DayColors[day] = null); }
        /// <summary>
        /// Maps VBA day numbers to DayColors indexes: Sunday 1 becomes 0, Saturday 7 becomes 6.
        /// </summary>
        static int Weekday(int weekday) { if (weekday < 1 || weekday > 7) throw new ArgumentOutOfRangeException("weekday", "Choose a weekday from 1 (Sunday) to 7 (Saturday)."); return weekday - 1; }
        /// <summary>
        /// The enum value is passed on as its number and checked by Weekday like any other.
        /// </summary>
        void ISchedulerChoices.SetWeekdayColor(SchedulerWeekday day, int color) { SetDayColor((int)day, color); }
        object ISchedulerChoices.GetWeekdayColor(SchedulerWeekday day) { return GetDayColor((int)day); }
        void ISchedulerChoices.ClearWeekdayColor(SchedulerWeekday day) { ClearDayColor((int)day); }

        /// <summary>
        /// ResetThemeColors runs on a copy, so the reset is validated and applied whole.
        /// </summary>
        public void ResetThemeColors() { Change(s => s.ResetThemeColors()); }
        /// <summary>
        /// The reset runs on a copy and is applied whole, like every other settings change.
        /// </summary>
        public void ResetHorizontalColors() { Change(s => s.ResetHorizontalColors()); }
        /// <summary>The day colours and the weekend shading, as ResetThemeColors resets them, leaving the row colours.</summary>
        public void ResetVerticalColors() { Change(s => { int row = s.RowColor, alternate = s.AlternateRowColor; s.ResetThemeColors(); s.RowColor = row; s.AlternateRowColor = alternate; }); }

        /// <summary>Choosing a theme also restores its colours, as the settings editor does.</summary>
        [DefaultValue("Turquoise")] public string Theme { get { return settings.Theme; } set { string theme = DaldaNix.ControlThemes.Normalize(value); Change(s => { s.Theme = theme; s.ResetThemeColors(); }); } }
        /// <summary>
        /// The style is normalized before Change, so an unknown name throws without touching the
        /// settings.
        /// </summary>
        [DefaultValue("Modern"), TypeConverter(typeof(SchedulerStyleConverter))] public string SchedulerStyle { get { return settings.SchedulerStyle; } set { string style = NormalizeSchedulerStyle(value); Change(s => s.SchedulerStyle = style); } }
        /// <summary>
        /// Another name for SchedulerStyle.
        /// </summary>
        [Browsable(false)] public string Style { get { return SchedulerStyle; } set { SchedulerStyle = value; } }
        /// <summary>
        /// The typed choice is read from and written through the string property, so the string
        /// property's normalization and validation also apply to it.
        /// </summary>
        SchedulerThemeChoice ISchedulerChoices.Theme { get { return DaldaNix.AutomationChoices.Read<SchedulerThemeChoice>(Theme); } set { Theme = DaldaNix.AutomationChoices.Name(value); } }
        SchedulerStyleChoice ISchedulerChoices.Style { get { return DaldaNix.AutomationChoices.Read<SchedulerStyleChoice>(SchedulerStyle); } set { SchedulerStyle = DaldaNix.AutomationChoices.Name(value); } }

        /// <summary>
        /// Case-insensitive and returns the canonical spelling: "classic" becomes "Classic". Null
        /// and any other name throw.
        /// </summary>
        internal static string NormalizeSchedulerStyle(string value)
        {
            if (string.Equals(value, "Modern", StringComparison.OrdinalIgnoreCase)) return "Modern";
            if (string.Equals(value, "Classic", StringComparison.OrdinalIgnoreCase)) return "Classic";
            throw new ArgumentException("SchedulerStyle must be Modern or Classic.");
        }
        /// <summary>The settings editor's range: 24 to 1000 pixels.</summary>
        internal static void ValidateRowHeight(int value) { if (value < 24 || value > 1000) throw new ArgumentOutOfRangeException("value", "Row height must be between 24 and 1000 pixels."); }

        // ---- Text styles ----

        [Browsable(false)] public PlannerTextStyle DefaultResourceFont { get { return resourceFont; } }
        /// <summary>
        /// Font1 to Font5 are presets[0] to presets[4].
        /// </summary>
        [Browsable(false)] public PlannerTextStyle DefaultBookingFont { get { return bookingFont; } }
        [Browsable(false)] public PlannerTextStyle Font1 { get { return presets[0]; } }
        [Browsable(false)] public PlannerTextStyle Font2 { get { return presets[1]; } }
        [Browsable(false)] public PlannerTextStyle Font3 { get { return presets[2]; } }
        [Browsable(false)] public PlannerTextStyle Font4 { get { return presets[3]; } }
        [Browsable(false)] public PlannerTextStyle Font5 { get { return presets[4]; } }
        /// <summary>
        /// True when style is one of the five preset objects.
        /// </summary>
        internal bool IsPreset(PlannerTextStyle style) { return presets.Contains(style); }
        /// <summary>
        /// During a restore or Apply, the dirty mark is skipped but the board is still redrawn.
        /// </summary>
        void TextStyleChanged() { if (!loading) MarkOleSettingsDirty(); Redraw(); }

        // ---- Settings as a whole ----

        /// <summary>A copy of every setting, the fonts read from the live text styles.</summary>
        internal PlannerSettingsData ExportSettings()
        {
            // The fonts are written fresh because TextStyleChanged never updates settings. The
            // font data in settings may therefore lag behind edits made through the live style
            // objects.
            PlannerSettingsData copy = Copy(settings);
            copy.ResourceFont = FontData.From(resourceFont); copy.BookingFont = FontData.From(bookingFont);
            // One FontData per preset, in the same order as Font1 to Font5.
            copy.Presets = presets.Select(FontData.From).ToArray();
            return copy;
        }

        /// <summary>Validates first and changes all or nothing; the control keeps its own copy of value.</summary>
        internal void ApplySettings(PlannerSettingsData value) { Apply(Copy(value)); }

        /// <summary>Validates next, which the control then owns, and applies it whole.</summary>
        void Apply(PlannerSettingsData next)
        {
            // Validate runs before any state changes, so invalid data throws with everything
            // unchanged.
            next.Validate();
            // loading is set so that each style's TextStyleChanged callback, raised as fonts are
            // applied, skips the dirty mark. The dirty mark then happens once below.
            bool wasLoading = loading; loading = true;
            try
            {
                settings = next;
                next.ResourceFont.Apply(resourceFont); next.BookingFont.Apply(bookingFont);
                // Presets are matched by index: next.Presets[0] goes to Font1, and so on.
                for (int i = 0; i < presets.Length; i++) next.Presets[i].Apply(presets[i]);
            }
            finally { loading = wasLoading; }
            // When the caller had loading set, as in the SettingsData setter, nothing is marked
            // dirty.
            if (!loading) MarkOleSettingsDirty();
            Redraw();
        }

        /// <summary>ExportSettings already gives a fresh copy, so it is changed and applied without copying again.</summary>
        void Change(Action<PlannerSettingsData> change) { PlannerSettingsData copy = ExportSettings(); change(copy); Apply(copy); }

        /// <summary>
        /// A deep copy made by an XmlSerializer round trip. Only members that XmlSerializer writes,
        /// its public read/write fields and properties, survive the copy.
        /// </summary>
        static PlannerSettingsData Copy(PlannerSettingsData value)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PlannerSettingsData));
            using (var text = new StringWriter()) { serializer.Serialize(text, value); using (var reader = new StringReader(text.ToString())) return (PlannerSettingsData)serializer.Deserialize(reader); }
        }

        /// <summary>
        /// The settings as PlannerSettingsData XML, written and read back by the framework with the
        /// form; a restore raises no events and marks nothing dirty. An empty string changes nothing.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string SettingsData
        {
            // Serializes ExportSettings, so the text carries the current fonts rather than the
            // possibly stale ones in settings.
            get { using (var text = new StringWriter()) { new System.Xml.Serialization.XmlSerializer(typeof(PlannerSettingsData)).Serialize(text, ExportSettings()); return text.ToString(); } }
            set
            {
                // Null and the empty string leave the settings as they are.
                if (string.IsNullOrEmpty(value)) return;
                // A DTD or a document longer than 64 × 1024 characters makes the read fail before
                // anything is applied; no external resources are resolved.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 64 * 1024 };
                PlannerSettingsData restored;
                using (var text = new StringReader(value)) using (XmlReader reader = XmlReader.Create(text, readerSettings))
                    restored = (PlannerSettingsData)new System.Xml.Serialization.XmlSerializer(typeof(PlannerSettingsData)).Deserialize(reader);
                // The restore applies with loading set, so neither Apply nor the style callbacks
                // mark the host dirty.
                loading = true;
                try { Apply(restored); }
                finally { loading = false; }
            }
        }
        /// <summary>
        /// Always true, so the designer writes SettingsData even when every value is at its
        /// default.
        /// </summary>
        public bool ShouldSerializeSettingsData() { return true; }

        public void ShowSettings() { EditSettings(false); }
        /// <summary>
        /// persist is true only from the properties verb; ShowSettings applies the result without
        /// asking the host to save.
        /// </summary>
        void EditSettings(bool persist)
        {
            // The dialog works on an exported copy, so Cancel leaves the control untouched.
            using (var dialog = new SettingsDialog(ExportSettings()))
                if (dialog.ShowDialog(Owner()) == DialogResult.OK)
                {
                    // ApplySettings validates and copies the dialog's value; invalid data throws
                    // before the host is asked to save.
                    ApplySettings(dialog.Value);
                    if (persist) SaveOleSettings();
                }
        }

        public void AboutBox()
        {
            // The version shown is that of the assembly holding PlannerControl.
            DaldaNix.Branding.ShowAbout(Owner(), "Resource Scheduler", "A flexible resource and booking scheduler, fully controlled through VBA.", typeof(PlannerControl).Assembly.GetName().Version);
        }

        /// <summary>
        /// Uses the containing form as owner, or the control itself when it is not on a form.
        /// </summary>
        IWin32Window Owner() { return (IWin32Window)FindForm() ?? this; }

        // ---- Printing ----

        /// <summary>The visible rows in order and the bars of the shown range, as they are drawn.</summary>
        internal PlannerPrintSnapshot CapturePrintSnapshot()
        {
            // Bars are bookings that overlap the range strictly. With a range starting Monday
            // 00:00, a booking from Sunday 22:00 to Monday 00:00 is left out. Ink comes from the
            // booking's text style, or from the default booking font when it has no appearance.
            return new PlannerPrintSnapshot
            {
                Rows = model.VisibleResources.Select(r => new PlannerPrintSnapshot.Row { Id = r.Id, Text = r.Text, Depth = r.Depth }).ToArray(),
                Bars = model.Bookings.Where(b => b.Start < rangeEnd && b.End > rangeStart).OrderBy(b => b.Start).Select(b => new PlannerPrintSnapshot.Bar
                {
                    Resource = b.ResourceId, Text = b.Text, Start = b.Start, End = b.End,
                    Fill = ColorTranslator.FromOle(b.Color), Ink = ColorTranslator.FromOle(StyleOf(b).Color)
                }).ToArray(),
                Start = rangeStart, End = rangeEnd
            };
        }

        /// <summary>
        /// Without an appearance, a booking uses DefaultBookingFont and a resource uses
        /// DefaultResourceFont.
        /// </summary>
        PlannerTextStyle StyleOf(Booking b) { return b.Appearance != null ? b.Appearance.TextStyle : bookingFont; }
        PlannerTextStyle StyleOf(Resource r) { return r.Appearance != null ? r.Appearance.TextStyle : resourceFont; }

        // ---- ActiveX host ----

        /// <summary>The framework's IOleObject implementation, empty under Mono.</summary>
        static readonly InterfaceMapping FrameworkOleMap = DaldaNix.ActiveXHost.FrameworkMap("IOleObject");

        /// <summary>
        /// Only the OLE object and property-page interfaces are answered here; NotHandled lets the
        /// runtime answer every other interface the usual way. Ignore mode keeps
        /// GetComInterfaceForObject from calling back into this method.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            if (iid == typeof(IPlannerOleObject).GUID) { pointer = Marshal.GetComInterfaceForObject(this, typeof(IPlannerOleObject), CustomQueryInterfaceMode.Ignore); return CustomQueryInterfaceResult.Handled; }
            if (iid == typeof(ISpecifyPropertyPages).GUID) { pointer = Marshal.GetComInterfaceForObject(this, typeof(ISpecifyPropertyPages), CustomQueryInterfaceMode.Ignore); return CustomQueryInterfaceResult.Handled; }
            return CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>One page, PlannerPropertyPage; the caller frees the CLSID array.</summary>
        void ISpecifyPropertyPages.GetPages(out PageList pages)
        {
            // Room for exactly one GUID, matching Count = 1.
            IntPtr clsids = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Guid)));
            // false because the freshly allocated block holds nothing to release.
            Marshal.StructureToPtr(typeof(PlannerPropertyPage).GUID, clsids, false);
            pages = new PageList { Count = 1, Pages = clsids };
        }

        /// <summary>
        /// Calls the framework's IOleObject method of that name with the native arguments and
        /// returns its HRESULT.
        /// </summary>
        int ForwardOle(string name, params object[] native) { return DaldaNix.ActiveXHost.Forward(this, FrameworkOleMap, name, native); }
        /// <summary>
        /// Each IOleObject member except DoVerb passes its arguments unchanged to the framework
        /// method of the same name.
        /// </summary>
        int IPlannerOleObject.SetClientSite(IntPtr p) { return ForwardOle("SetClientSite", p); } int IPlannerOleObject.GetClientSite(IntPtr p) { return ForwardOle("GetClientSite", p); } int IPlannerOleObject.SetHostNames(string a, string b) { return ForwardOle("SetHostNames", a, b); } int IPlannerOleObject.Close(int n) { return ForwardOle("Close", n); }
        int IPlannerOleObject.SetMoniker(int n, IntPtr p) { return ForwardOle("SetMoniker", n, p); } int IPlannerOleObject.GetMoniker(int a, int b, IntPtr p) { return ForwardOle("GetMoniker", a, b, p); } int IPlannerOleObject.InitFromData(IntPtr p, int a, int b) { return ForwardOle("InitFromData", p, a, b); }
        int IPlannerOleObject.GetClipboardData(int n, IntPtr p) { return ForwardOle("GetClipboardData", n, p); }
        /// <summary>Verb -7 (OLEIVERB_PROPERTIES) opens the settings and saves them to the host; every other verb goes to the framework.</summary>
        int IPlannerOleObject.DoVerb(int verb, IntPtr msg, IntPtr site, int index, IntPtr parent, IntPtr rect) { if (verb == -7) { try { EditSettings(true); return 0; } catch (Exception ex) { return Marshal.GetHRForException(ex); } } return ForwardOle("DoVerb", verb, msg, site, index, parent, rect); }
        int IPlannerOleObject.EnumVerbs(IntPtr p) { return ForwardOle("EnumVerbs", p); } int IPlannerOleObject.OleUpdate() { return ForwardOle("OleUpdate"); } int IPlannerOleObject.IsUpToDate() { return ForwardOle("IsUpToDate"); }
        int IPlannerOleObject.GetUserClassID(IntPtr p) { return ForwardOle("GetUserClassID", p); } int IPlannerOleObject.GetUserType(int n, IntPtr p) { return ForwardOle("GetUserType", n, p); }
        int IPlannerOleObject.SetExtent(int n, IntPtr p) { return ForwardOle("SetExtent", n, p); } int IPlannerOleObject.GetExtent(int n, IntPtr p) { return ForwardOle("GetExtent", n, p); }
        int IPlannerOleObject.Advise(IntPtr p, IntPtr c) { return ForwardOle("Advise", p, c); } int IPlannerOleObject.Unadvise(int n) { return ForwardOle("Unadvise", n); } int IPlannerOleObject.EnumAdvise(IntPtr p) { return ForwardOle("EnumAdvise", p); }
        int IPlannerOleObject.GetMiscStatus(int n, IntPtr p) { return ForwardOle("GetMiscStatus", n, p); } int IPlannerOleObject.SetColorScheme(IntPtr p) { return ForwardOle("SetColorScheme", p); }

        /// <summary>When hosted as ActiveX, sets the host's dirty bit and tells it the view changed.</summary>
        void MarkOleSettingsDirty() { DaldaNix.ActiveXHost.MarkDirty(this, true); }
        /// <summary>Asks the client site to save the control now, when hosted as ActiveX.</summary>
        internal void SaveOleSettings() { DaldaNix.ActiveXHost.SaveObject(this); }

        /// <summary>
        /// The view notification is captured before the base call. Only an error that it reports as
        /// a disconnect is caught, after which it forgets the host; any other exception propagates.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            var notification = DaldaNix.ActiveXViewNotifications.Capture(this);
            try { base.OnInvalidated(e); }
            catch (Exception error) when (notification.IsDisconnected(error)) { notification.Forget(); }
        }
    }
}
