/*
 * Exercises the resource planner through its public API, its mouse handlers and its drawing. Make
 * builds the same board for every test, four rows and three bookings, and logs ChangeRequested,
 * MoveRequested, MoveRequestedWithKeys and BookingChanged to one list. The tests assert both the
 * order of the approval events and the bookings' final state. Screen points come from X, which
 * rounds the planner's own position for a time, and from RowY, which gives the middle of a row.
 * Drag drives the mouse handlers, Pixels reads the drawn board and Rows reads the print snapshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ResourceScheduler;
using Xunit;

namespace Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// Every booking in these tests lies on this one day.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>
        /// Rows: group (r1, r2) and r3, 40 px each from y = 40 (no header text, no calendar row); the
        /// timeline starts at x = 205 and shows one whole day. Bookings a (r1 09-11, text key), b (r2
        /// 12-14, Long key 7) and c (r3 08-10, GUID key).
        /// </summary>
        static (PlannerControl, List<string>) Make()
        {
            // With the calendar header off, the rows stay at the 40 px positions RowY assumes. The
            // now line starts off, so the now-line test can show red appearing only once it is
            // switched on.
            var planner = new PlannerControl { Size = new Size(900, 400), TreeViewWidth = 200, PlanboardWidth = 680, CalendarHeader = false, ShowNowLine = false };
            var events = new List<string>();
            // The handlers are attached after EndUpdate, so adding resources and bookings logs
            // nothing.
            planner.BeginUpdate();
            planner.AddResource("group", "Rooms");
            planner.AddResource("r1", "Room 1", "group");
            planner.AddResource("r2", "Room 2", "group");
            planner.AddResource("r3", "Room 3");
            planner.AddBooking("a", "r1", Day.AddHours(9), Day.AddHours(11), "A", 0x80FF80);
            // b has an empty text key and long key 7, so it is found by its long key; c has a null
            // text key, no long key and only the GUID.
            planner.AddBooking("", "r2", Day.AddHours(12), Day.AddHours(14), "B", 0x80FF80, 7);
            planner.AddBooking(null, "r3", Day.AddHours(8), Day.AddHours(10), "C", 0x80FF80, null, "6f9619ff-8b86-d011-b42d-00cf4fc964ff");
            planner.ShowRange(Day, Day.AddDays(1));
            planner.EndUpdate();
            // The text key and the long key are concatenated, so a booking that has only one of
            // them logs just that key.
            planner.ChangeRequested += c => events.Add("ChangeRequested " + c.Kind + " " + c.TextKey + c.LongKey + " " + c.AfterResourceId + " " + c.AfterStart.ToString("HH:mm") + "-" + c.AfterEnd.ToString("HH:mm"));
            planner.MoveRequested += (token, id, resource, start, end) => events.Add("MoveRequested " + id + " " + resource);
            planner.MoveRequestedWithKeys += (token, text, longKey, guid, resource, start, end) => events.Add("MoveRequestedWithKeys " + text + longKey + guid);
            planner.BookingChanged += c => events.Add("BookingChanged " + c.TextKey + c.LongKey + " " + c.BeforeStart.ToString("HH:mm") + ">" + c.AfterStart.ToString("HH:mm"));
            return (planner, events);
        }

        /// <summary>
        /// Rounds the float that the planner's X member gives for Day plus the hours, so points
        /// follow the timeline even when hidden hours change its scale.
        /// </summary>
        static int X(PlannerControl planner, double hours) { return (int)Math.Round((float)Ui.Call(planner, "X", Day.AddHours(hours))); }
        /// <summary>
        /// Rows are 40 px high from y = 40, so the middle of row n is 60 + 40n: row 1 is at 100 and
        /// row 3 at 180.
        /// </summary>
        static int RowY(int row) { return 40 + 40 * row + 20; }

        static void Drag(PlannerControl planner, Point from, Point to)
        {
            Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            // The moves carry a click count of 0; only the press and the release carry 1.
            Ui.Call(planner, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (from.X + to.X) / 2, (from.Y + to.Y) / 2, 0));
            Ui.Call(planner, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
        }

        /// <summary>The x of each pixel of this colour on line y of the board as drawn.</summary>
        static int[] Pixels(PlannerControl planner, int y, Color colour)
        {
            using (var image = new Bitmap(planner.Width, planner.Height))
            {
                // The control is drawn into the bitmap rather than onto the screen, and colours
                // match only on their exact ARGB value.
                planner.DrawToBitmap(image, new Rectangle(Point.Empty, planner.Size));
                return Enumerable.Range(0, image.Width).Where(x => image.GetPixel(x, y).ToArgb() == colour.ToArgb()).ToArray();
            }
        }

        /// <summary>
        /// Each row's Id is indented by one space per level of depth, and collapsed children are
        /// absent from the list.
        /// </summary>
        static string[] Rows(PlannerControl planner) { return planner.CapturePrintSnapshot().Rows.Select(r => new string(' ', r.Depth) + r.Id).ToArray(); }

        [Fact]
        public void ResourcesFormATreeThatExpandsCollapsesAndSelects()
        {
            var (planner, _) = Make();
            using (Form host = Ui.Host(planner))
            {
                Assert.Equal(new[] { "group", " r1", " r2", "r3" }, Rows(planner));
                // Collapsing group hides r1 and r2.
                planner.SetResourceExpanded("group", false);
                Assert.False(planner.IsResourceExpanded("group"));
                Assert.Equal(new[] { "group", "r3" }, Rows(planner));
                // A press near the left edge of the group row opens it again.
                Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 8, RowY(0), 0));
                Assert.Equal(new[] { "group", " r1", " r2", "r3" }, Rows(planner));
                // With the group open, row 3 is r3, and a press in the tree column selects it.
                Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, RowY(3), 0));
                Assert.Equal("r3", planner.SelectedResourceId);
                // CollapseAll leaves only the top-level rows, group and r3.
                planner.CollapseAll();
                Assert.Equal(2, Rows(planner).Length);
                // Duplicate ids and unknown parents are refused.
                Assert.Throws<ArgumentException>(() => planner.AddResource("r1", "again"));
                Assert.Throws<ArgumentException>(() => planner.AddResource("r9", "orphan", "nowhere"));
                // Clear removes every row and clears the selection to an empty string.
                planner.Clear();
                Assert.Empty(Rows(planner));
                Assert.Equal("", planner.SelectedResourceId);
            }
        }

        [Fact]
        public void BookingsAreFoundByEachKindOfKeyAndRemovedByKeyOrGroup()
        {
            var (planner, _) = Make();
            // Each booking is found by the key it has: text for a, long for b, GUID for c.
            Assert.Equal(Day.AddHours(9), planner.BookingStart("a"));
            Assert.Equal(Day.AddHours(14), planner.BookingEndByLong(7));
            // The GUID is compared as a GUID, so braces and upper case still find the lower-case
            // key given to AddBooking.
            Assert.Equal("r3", planner.BookingResourceByGuid("{6F9619FF-8B86-D011-B42D-00CF4FC964FF}"));
            // A text or long key already in use, a booking with no key at all and an end before
            // its start are refused, as is a lookup by a string that is not a GUID.
            Assert.Throws<ArgumentException>(() => planner.AddBooking("a", "r1", Day, Day.AddHours(1), "again", 0));
            Assert.Throws<ArgumentException>(() => planner.AddBooking("", "r1", Day, Day.AddHours(1), "again", 0, 7));
            Assert.Throws<ArgumentException>(() => planner.AddBooking("", "r1", Day, Day.AddHours(1), "no key", 0));
            Assert.Throws<ArgumentException>(() => planner.AddBooking("d", "r1", Day.AddHours(2), Day.AddHours(1), "backwards", 0));
            Assert.Throws<ArgumentException>(() => planner.BookingStartByGuid("not a guid"));
            // DBNull as the long key means none, so d has only its text key.
            planner.AddBooking("d", "r1", Day, Day.AddHours(1), "D", 0, DBNull.Value);
            planner.AddBooking("e", "r1", Day.AddHours(1), Day.AddHours(2), "E", 0);
            // d and e share group g, and RemoveBookingGroup removes them together.
            planner.SetBookingGroup("d", "g"); planner.SetBookingGroup("e", "g");
            Assert.Equal("g", planner.BookingGroup("e"));
            planner.RemoveBookingGroup("g");
            Assert.Throws<ArgumentException>(() => planner.BookingStart("d"));
            // Once b is removed by long key 7, that key is free for a new booking.
            planner.RemoveBookingByLong(7);
            Assert.Throws<ArgumentException>(() => planner.BookingStartByLong(7));
            planner.AddBooking("", "r2", Day, Day.AddHours(1), "B again", 0, 7);
            // ClearBookings leaves no bars in the print snapshot.
            planner.ClearBookings();
            Assert.Empty(planner.CapturePrintSnapshot().Bars);
        }

        [Fact]
        public void AChangeWaitsForTheHostAndLandsOnlyWhenAccepted()
        {
            var (planner, events) = Make();
            // No handler sets Accept, so the request stays pending and returns a token for
            // ResolveMove.
            string token = planner.RequestMove("a", "r2", Day.AddHours(15));
            Assert.Contains("waiting", planner.StatusText);
            // A second request while one is pending throws, and a stays on r1 until the answer
            // comes.
            Assert.Throws<InvalidOperationException>(() => planner.RequestResizeByLong(7, Day.AddHours(12), Day.AddHours(18)));
            Assert.Equal("r1", planner.BookingResource("a"));
            // Accepting moves a to r2 and keeps its two-hour length, so a start of 15:00 gives an
            // end of 17:00. A token can be resolved only once.
            planner.ResolveMove(token, true);
            Assert.Throws<InvalidOperationException>(() => planner.ResolveMove(token, true));
            Assert.Equal("r2", planner.BookingResource("a"));
            Assert.Equal(Day.AddHours(17), planner.BookingEnd("a"));
            // A refused resize leaves b ending at 14:00 and raises no BookingChanged.
            string refused = planner.RequestResizeByLong(7, Day.AddHours(12), Day.AddHours(18));
            planner.ResolveMove(refused, false);
            Assert.Equal(Day.AddHours(14), planner.BookingEndByLong(7));
            // An undecided request raises ChangeRequested, then MoveRequested with the text key
            // and MoveRequestedWithKeys with the keys concatenated. b's text key is empty, hence
            // the double space and the lone 7.
            Assert.Equal(new[]
            {
                "ChangeRequested Move a r2 15:00-17:00", "MoveRequested a r2", "MoveRequestedWithKeys a",
                "BookingChanged a 09:00>15:00",
                "ChangeRequested Resize 7 r2 12:00-18:00", "MoveRequested  r2", "MoveRequestedWithKeys 7",
            }, events);
        }

        [Fact]
        public void AHandlerThatDecidesResolvesAtOnce()
        {
            var (planner, events) = Make();
            // A handler that sets Accept settles the request during the event: the move to r1 is
            // accepted and the move to r3 refused.
            planner.ChangeRequested += c => c.Accept = c.AfterResourceId != "r3";
            planner.RequestMoveByGuid("6f9619ff-8b86-d011-b42d-00cf4fc964ff", "r1", Day.AddHours(12));
            planner.RequestMove("a", "r3", Day.AddHours(12));
            Assert.Equal("r1", planner.BookingResourceByGuid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"));
            Assert.Equal("r1", planner.BookingResource("a"));
            // Requests decided by a handler raise neither MoveRequested event, only the accepted
            // one raises BookingChanged, and the status shows the last answer.
            Assert.DoesNotContain(events, e => e.StartsWith("MoveRequested"));
            Assert.Equal(1, events.Count(e => e.StartsWith("BookingChanged")));
            Assert.Equal("Move refused.", planner.StatusText);
        }

        [Fact]
        public void DraggingABarMovesOrResizesItThroughTheApproval()
        {
            var (planner, events) = Make();
            planner.ChangeRequested += c => c.Accept = true;
            using (Form host = Ui.Host(planner))
            {
                // Grabbing a at 10:00 and letting go at 12:00 on row 3 shifts it by two hours, so
                // 09-11 on r1 becomes 11-13 on r3.
                Drag(planner, new Point(X(planner, 10), RowY(1)), new Point(X(planner, 12), RowY(3)));
                Assert.Equal("r3", planner.BookingResource("a"));
                Assert.Equal(Day.AddHours(11), planner.BookingStart("a"));
                // A point two pixels inside a's right edge, now at 13:00, takes the edge, so this
                // resizes: the end goes to 16:00 and the start stays at 11:00.
                Drag(planner, new Point(X(planner, 13) - 2, RowY(3)), new Point(X(planner, 16), RowY(3)));
                Assert.Equal(Day.AddHours(16), planner.BookingEnd("a"));
                // With 60-minute snapping, dragging b's right edge to 17.4 hours gives an end of
                // 17:00.
                planner.SnapMinutes = 60;
                Drag(planner, new Point(X(planner, 14) - 2, RowY(2)), new Point(X(planner, 17.4), RowY(2)));
                Assert.Equal(Day.AddHours(17), planner.BookingEndByLong(7));
                // Over hidden hours the bar starts where its left edge lands on the visible timeline,
                // and a start that snaps into a hidden hour moves on to the next visible one.
                planner.SetHiddenHour(12, true); planner.SetHiddenHour(13, true);
                // Hours 12 and 13 are hidden, so between 14.5 and 11.5 only one visible hour lies
                // (11.5-12 and 14-14.5). The bar moves left one visible hour, and 11-16 becomes
                // 10-15.
                Drag(planner, new Point(X(planner, 14.5), RowY(3)), new Point(X(planner, 11.5), RowY(3)));
                // From 10.5 to 14.25 lie 1.75 visible hours, so the start of 10:00 lands at 11:45
                // and snaps to 12:00. That hour is hidden, so the start moves on to 14:00, and
                // keeping five hours gives 14-19.
                Drag(planner, new Point(X(planner, 10.5), RowY(3)), new Point(X(planner, 14.25), RowY(3)));
                // For the resizes, BookingChanged shows the same start before and after, since
                // only the end moved.
                Assert.Equal(new[]
                {
                    "ChangeRequested Move a r3 11:00-13:00", "BookingChanged a 09:00>11:00",
                    "ChangeRequested Resize a r3 11:00-16:00", "BookingChanged a 11:00>11:00",
                    "ChangeRequested Resize 7 r2 12:00-17:00", "BookingChanged 7 12:00>12:00",
                    "ChangeRequested Move a r3 10:00-15:00", "BookingChanged a 11:00>10:00",
                    "ChangeRequested Move a r3 14:00-19:00", "BookingChanged a 10:00>14:00",
                }, events);
            }
        }

        [Fact]
        public void ClicksDoubleClicksContextMenuAndHint()
        {
            var (planner, events) = Make();
            var seen = new List<string>();
            planner.OnClick += b => seen.Add("click " + b.TextKey);
            planner.OnDblClick += b => seen.Add("dbl " + b.Text);
            planner.OnProperties += b => seen.Add("props " + b.ResourceText);
            planner.OnContextMenu += c => { seen.Add("menu " + c.Booking.Text); c.Handled = true; };
            planner.OnResourceDblClick += id => seen.Add("resource " + id);
            planner.OnHint += h => { seen.Add("hint " + h.Text.Split('\n')[0].Trim()); h.Cancel = true; };
            using (Form host = Ui.Host(planner))
            {
                // At 10:00, x falls inside a's bar on row 1.
                int x = X(planner, 10);
                // A double-click: press, release, then the second press, the double-click and its release.
                Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, RowY(1), 0));
                Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, RowY(1), 0));
                Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 2, x, RowY(1), 0));
                Ui.Call(planner, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, x, RowY(1), 0));
                Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, RowY(1), 0));
                // The handler showed its own menu on the bar; elsewhere the control's menu opens.
                ContextMenuStrip menu = Ui.Field<ContextMenuStrip>(planner, "menu");
                // A right-button release on a raises OnContextMenu; the handler sets Handled, so
                // the control's menu stays closed.
                Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, x, RowY(1), 0));
                Assert.False(menu.Visible);
                // Below the last row there is no bar, so the control's own menu opens.
                Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, x, RowY(3) + 40, 0));
                Assert.True(menu.Visible);
                menu.Close();
                // x = 50 is in the resource tree, so this double-click reports the row r3 rather
                // than a booking.
                Ui.Call(planner, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 50, RowY(3), 0));
                // Hovering with no button over b at 13:00 raises OnHint; the first line of its
                // text is the booking text B.
                Ui.Call(planner, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, X(planner, 13), RowY(2), 0));
            }
            // The double-click sequence gave a single click, then dbl and props, with props
            // carrying the row's text. None of these handlers asked for a change.
            Assert.Equal(new[] { "click a", "dbl A", "props Room 1", "menu A", "resource r3", "hint B" }, seen);
            Assert.Empty(events);
        }

        [Fact]
        public void PermissionsBookingOverRowOverParentsOverScheduler()
        {
            var (planner, events) = Make();
            planner.ChangeRequested += c => c.Accept = true;
            using (Form host = Ui.Host(planner))
            {
                // Row changes are off for the scheduler but allowed on group, the parent of r1 and
                // r2, while r1 denies moves in time.
                planner.AllowMoveToOtherRow = false;
                planner.Resources("group").AllowMoveToOtherRow = PermissionSetting.PermissionAllow;
                planner.Resources("r1").AllowMoveInTime = PermissionSetting.PermissionDeny;
                // The parent row allows the row change; the row denies time: the times stay.
                Drag(planner, new Point(X(planner, 10), RowY(1)), new Point(X(planner, 13), RowY(3)));
                // a lands on r3 but keeps its 09:00 start, although the pointer moved three hours.
                Assert.Equal("r3", planner.BookingResource("a"));
                Assert.Equal(Day.AddHours(9), planner.BookingStart("a"));
                // The booking's own denial wins over the parent row's allowance.
                planner.BookingsByLong(7).AllowMoveToOtherRow = PermissionSetting.PermissionDeny;
                // The pointer keeps 13:00 and only the row changes, yet the booking's denial keeps
                // b on r2.
                Drag(planner, new Point(X(planner, 13), RowY(2)), new Point(X(planner, 13), RowY(1)));
                Assert.Equal("r2", planner.BookingResourceByLong(7));
                // The scheduler's switch decides for r3, which sets nothing and has no parent.
                planner.AllowResize = false;
                // X(11) - 2 lies inside a's right edge, now at 11:00 on r3; with AllowResize off,
                // the end stays where it is.
                Drag(planner, new Point(X(planner, 11) - 2, RowY(3)), new Point(X(planner, 13), RowY(3)));
                Assert.Equal(Day.AddHours(11), planner.BookingEnd("a"));
                // Only the first drag changed a booking.
                Assert.Single(events, e => e.StartsWith("BookingChanged"));
            }
        }

        [Fact]
        public void WithoutOverlapOnlyAFreeSlotTakesTheBarAndTouchingIsFine()
        {
            var (planner, events) = Make();
            planner.ChangeRequested += c => c.Accept = true;
            using (Form host = Ui.Host(planner))
            {
                // With overlap off, dropping at 14:00 on row 2 would shift a by four hours to
                // 13-15, over b's 12-14, so a stays on r1.
                planner.AllowOverlap = false;
                Drag(planner, new Point(X(planner, 10), RowY(1)), new Point(X(planner, 14), RowY(2)));
                Assert.Equal("r1", planner.BookingResource("a"));
                // A six-hour shift gives 15-17 on r2, clear of b, so the move lands.
                Drag(planner, new Point(X(planner, 10), RowY(1)), new Point(X(planner, 16), RowY(2)));
                Assert.Equal("r2", planner.BookingResource("a"));
                Assert.Equal(Day.AddHours(15), planner.BookingStart("a"));
                // The booking's own Allow overrides the scheduler's switch: moving back three
                // hours to 12-14 lies exactly on b and is accepted.
                planner.Bookings("a").AllowOverlap = PermissionSetting.PermissionAllow;
                Drag(planner, new Point(X(planner, 16), RowY(2)), new Point(X(planner, 13), RowY(2)));
                Assert.Equal(Day.AddHours(12), planner.BookingStart("a"));
            }
        }

        [Fact]
        public void HiddenHoursAndTheNowLineShowOnTheBoard()
        {
            var (planner, _) = Make();
            using (Form host = Ui.Host(planner))
            {
                Color fill = ColorTranslator.FromOle(0x80FF80);
                // The first pixel of a's fill on row 1 marks where 09:00 is drawn.
                int before = Pixels(planner, RowY(1), fill).First();
                // Hiding hours 0 to 7 takes them off the timeline, so 09:00 is drawn further left.
                for (int h = 0; h < 8; h++) planner.SetHiddenHour(h, true);
                Assert.True(planner.IsHourHidden(3));
                Assert.True(Pixels(planner, RowY(1), fill).First() < before);
                for (int h = 8; h < 23; h++) planner.SetHiddenHour(h, true);
                // With hours 0 to 22 hidden, hiding 23 as well would leave nothing to show, so it
                // throws; 24 is not an hour of the day.
                Assert.Throws<InvalidOperationException>(() => planner.SetHiddenHour(23, true));
                Assert.Throws<ArgumentOutOfRangeException>(() => planner.SetHiddenHour(24, true));
                for (int h = 0; h < 23; h++) planner.SetHiddenHour(h, false);

                // This range contains the current time, so the now line falls inside it once it is
                // shown.
                planner.ShowRange(DateTime.Today, DateTime.Today.AddDays(1));
                Assert.Equal(DateTime.Today.AddDays(1), planner.RangeEnd);
                // On y = 150, red pixels appear only after ShowNowLine is switched on.
                Assert.Empty(Pixels(planner, 150, Color.Red));
                planner.ShowNowLine = true;
                Assert.NotEmpty(Pixels(planner, 150, Color.Red));
                // An empty range and an empty time band are refused.
                Assert.Throws<ArgumentException>(() => planner.ShowRange(Day, Day));
                Assert.Throws<ArgumentException>(() => planner.AddTimeBand(Day, Day, 0));
            }
        }

        [Fact]
        public void StackedLanesGrowTheRowAndTheSplitterSetsTheTreeWidth()
        {
            var (planner, _) = Make();
            using (Form host = Ui.Host(planner))
            {
                // x on r3 runs from 9 to 12 and overlaps c, which runs from 8 to 10.
                planner.AddBooking("x", "r3", Day.AddHours(9), Day.AddHours(12), "X", 0);
                planner.StackOverlappingBookings = true;
                planner.BookingLaneHeight = 30;
                // Two lanes of 30 make r3 taller than the default 40, so a point below its usual bottom still hits X.
                var seen = new List<string>();
                planner.OnClick += b => seen.Add(b.TextKey);
                // r3 starts at y = 160, and 45 px down lies past the usual 40 px row but inside
                // the second lane; at 11:00 only x is there.
                Ui.Call(planner, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, X(planner, 11), 160 + 45, 0));
                Ui.Call(planner, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, X(planner, 11), 160 + 45, 0));
                Assert.Equal(new[] { "x" }, seen);
                // x = 202 lies between the tree's 200 px and the timeline at 205, on the splitter,
                // and dragging it to 260 sets the tree width.
                Drag(planner, new Point(202, 100), new Point(260, 100));
                Assert.Equal(260, planner.TreeViewWidth);
                planner.AllowSplitterDrag = false;
                // With splitter dragging off, the width stays 260, read here through
                // ResourceColumnWidth.
                Drag(planner, new Point(262, 100), new Point(300, 100));
                Assert.Equal(260, planner.ResourceColumnWidth);
            }
        }

        [Fact]
        public void TextStylesPresetsAndRowHeights()
        {
            var (planner, _) = Make();
            // A booking without its own style follows DefaultBookingFont.
            planner.DefaultBookingFont.Size = 12;
            Assert.Equal(12, planner.Bookings("a").TextStyle.Size);
            // 0xFF as an OLE colour is red, which shows as the ink of bar A once a uses Font2.
            planner.Font2.Bold = true; planner.Font2.Color = 0xFF;
            planner.Bookings("a").TextStyle = planner.Font2;
            Assert.True(planner.Bookings("a").TextStyle.Bold);
            Assert.Equal(Color.Red.ToArgb(), planner.CapturePrintSnapshot().Bars.Single(b => b.Text == "A").Ink.ToArgb());
            // Both another planner's Font1 and this planner's DefaultResourceFont are refused as a
            // resource's style.
            Assert.Throws<ArgumentException>(() => planner.Resources("r1").TextStyle = new PlannerControl().Font1);
            Assert.Throws<ArgumentException>(() => planner.Resources("r1").TextStyle = planner.DefaultResourceFont);
            // Reset returns a to the default style, so Bold goes back to false.
            planner.Bookings("a").Reset();
            Assert.False(planner.Bookings("a").TextStyle.Bold);
            // A size of 200 is out of range for a font.
            Assert.Throws<ArgumentException>(() => planner.DefaultResourceFont.Size = 200);
            // An explicit row height outlives a change of DefaultRowHeight, and setting 0 returns
            // the row to the default, now 50.
            planner.Resources("r1").RowHeight = 60;
            planner.DefaultRowHeight = 50;
            Assert.Equal(60, planner.Resources("r1").RowHeight);
            planner.Resources("r1").RowHeight = 0;
            Assert.Equal(50, planner.Resources("r1").RowHeight);
            // 10 is below and 1001 above the heights these properties accept.
            Assert.Throws<ArgumentOutOfRangeException>(() => planner.Resources("r1").RowHeight = 10);
            Assert.Throws<ArgumentOutOfRangeException>(() => planner.DefaultRowHeight = 1001);
        }

        [Fact]
        public void SettingsDialogAndPropertyPageEditACopy()
        {
            var (planner, _) = Make();
            using (Form host = Ui.Host(planner))
            {
                // The first NumericUpDown edits the row height; Cancel leaves the default of 40.
                Ui.WithModal(planner.ShowSettings, dialog => { Ui.All(dialog).OfType<NumericUpDown>().First().Value = 55; Ui.Click(dialog, "Cancel"); });
                Assert.Equal(40, planner.DefaultRowHeight);
                Ui.WithModal(planner.ShowSettings, dialog => { Ui.All(dialog).OfType<NumericUpDown>().First().Value = 55; Ui.Click(dialog, "OK"); });
                Assert.Equal(55, planner.DefaultRowHeight);

                // The page is driven in the order of the COM property page calls: SetObjects,
                // Activate, then Apply and Deactivate.
                var page = new PlannerPropertyPage();
                page.SetObjects(1, new object[] { planner });
                var bounds = new PageRect { Right = 700, Bottom = 500 };
                page.Activate(IntPtr.Zero, ref bounds, false);
                // IsPageDirty returns 1 (S_FALSE) while the page is clean and 0 (S_OK) once it is
                // edited, as COM property pages report it.
                Assert.Equal(1, page.IsPageDirty());
                Control editor = (Control)Ui.Field<object>(page, "editor");
                Ui.All(editor).OfType<CheckBox>().First(c => c.Text == "Subtle 3D effect").Checked = true;
                Assert.Equal(0, page.IsPageDirty());
                // The editor works on a copy, so the planner changes only on Apply.
                Assert.False(planner.Use3DBars);
                page.Apply();
                Assert.True(planner.Use3DBars);
                page.Deactivate();
                // Any object other than a planner is refused.
                Assert.Throws<ArgumentException>(() => page.SetObjects(1, new object[] { new object() }));
            }
        }

        [Fact]
        public void SettingsPersistAndApplyIsAllOrNothing()
        {
            var (planner, _) = Make();
            // Settings of several kinds, including a day colour and a preset font, so the round
            // trip covers each of them.
            planner.Theme = "Slate"; planner.HeaderText = "Plan"; planner.SetDayColor(1, 0xFF); planner.Font3.Italic = true; planner.AllowOverlap = false;
            var copy = new PlannerControl();
            // SettingsData is text, so a new planner can take it whole, and reading it back gives
            // the same text.
            copy.SettingsData = planner.SettingsData;
            Assert.Equal(planner.SettingsData, copy.SettingsData);
            Assert.True(copy.Font3.Italic);
            Assert.Equal(0xFF, copy.GetDayColor(1));

            PlannerSettingsData bad = copy.ExportSettings();
            // A tree width of 10 makes the whole apply fail, so the valid header text is not
            // applied either, as the final comparison shows.
            bad.HeaderText = "changed"; bad.TreeWidth = 10;
            Assert.Throws<ArgumentException>(() => copy.ApplySettings(bad));
            // A size of 500 in the preset at index 4 fails the same way.
            bad = copy.ExportSettings(); bad.Presets[4].Size = 500;
            Assert.Throws<ArgumentException>(() => copy.ApplySettings(bad));
            Assert.Equal(planner.SettingsData, copy.SettingsData);
            // Text that does not hold valid settings data throws InvalidOperationException or a
            // type derived from it.
            Assert.ThrowsAny<InvalidOperationException>(() => copy.SettingsData = "<PlannerSettingsData><RowHeight>x</RowHeight></PlannerSettingsData>");
        }

        [Fact]
        public void PrintServiceCountsExportsAndPreviewsPages()
        {
            var (planner, _) = Make();
            // With 34 rows over ten days, the board needs more than one page in each direction.
            for (int i = 0; i < 30; i++) planner.AddResource("extra" + i, "Extra " + i);
            planner.ShowRange(Day, Day.AddDays(10));
            var print = new PlannerPrintService();
            // At 1100 by 800, the board splits into two pages across and two down.
            Assert.Equal(2 * 2, print.PageCount(planner, 1100, 800));
            string path = Path.Combine(Path.GetTempPath(), "planner-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                // Page 3 is the last of four, so pages count from 0 and page 4 is out of range;
                // the image has the requested size.
                print.ExportPage(planner, "Plan", path, 3, 1100, 800);
                using (var image = Image.FromFile(path)) Assert.Equal(new Size(1100, 800), image.Size);
            }
            finally { File.Delete(path); }
            Assert.Throws<ArgumentOutOfRangeException>(() => print.ExportPage(planner, "Plan", path, 4, 1100, 800));
            // Only a planner can be counted.
            Assert.Throws<ArgumentException>(() => print.PageCount(new object(), 1100, 800));
            // The preview window opens; its pages need a printer, which this machine does not have.
            string title = null;
            Ui.WithModal(() => print.ShowPreview(planner, "Plan"), preview => { title = preview.GetType().Name; preview.Close(); });
            Assert.Equal("PrintPreviewDialog", title);
        }

        [Fact]
        public void ThemeStyleAndWeekdayColours()
        {
            var (planner, _) = Make();
            var choices = (ISchedulerChoices)planner;
            // GetDayColor and SetDayColor number Sunday as 1 and Monday as 2. A day with no colour
            // set reads as DBNull, and 8 is out of range.
            choices.SetWeekdayColor(SchedulerWeekday.Monday, 0x00FF00);
            Assert.Equal(0x00FF00, planner.GetDayColor(2));
            Assert.Equal(DBNull.Value, choices.GetWeekdayColor(SchedulerWeekday.Sunday));
            Assert.Throws<ArgumentOutOfRangeException>(() => planner.SetDayColor(8, 0));
            planner.RowColor = 0xEEEEEE;
            // ResetVerticalColors clears only the day colours; RowColor keeps its value.
            planner.ResetVerticalColors();
            Assert.Equal(DBNull.Value, planner.GetDayColor(2));
            Assert.Equal(0xEEEEEE, planner.RowColor);
            planner.SetDayColor(2, 0x00FF00);
            // A theme change clears the day colours and replaces RowColor with the theme's.
            choices.Theme = SchedulerThemeChoice.Ocean;
            Assert.Equal("Ocean", planner.Theme);
            Assert.Equal(DBNull.Value, planner.GetDayColor(2));
            Assert.NotEqual(0xEEEEEE, planner.RowColor);
            // Style through the interface, IControlStyle.Style and SchedulerStyle all read one
            // setting, and names match without regard to case.
            choices.Style = SchedulerStyleChoice.Classic;
            Assert.Equal("Classic", ((IControlStyle)planner).Style);
            planner.SchedulerStyle = "modern";
            Assert.Equal(SchedulerStyleChoice.Modern, choices.Style);
            // Unknown style and theme names throw.
            Assert.Throws<ArgumentException>(() => planner.Style = "Retro");
            Assert.Throws<ArgumentException>(() => planner.Theme = "Neon");
        }

        [Fact]
        public void AboutBoxOpensAndCloses()
        {
            var planner = new PlannerControl();
            string title = null;
            // The about box is modal, so the callback reads its title and then closes it.
            Ui.WithModal(planner.AboutBox, about => { title = about.Text; about.Close(); });
            Assert.Equal("About — Resource Scheduler", title);
        }
    }
}
