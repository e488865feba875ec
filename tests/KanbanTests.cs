/*
 * Exercises the kanban board through its public methods and its mouse handlers. Each test starts
 * from Make, which builds the same three-column board and logs ChangeRequested, CardChanged and
 * CardDoubleClick into a list. The tests then compare that list, and the card order given by
 * Order, with expected strings. Drag passes the names of four handlers to Ui.Call in a fixed
 * order: press, move to the midpoint, move to the target, release. Every coordinate in the tests
 * assumes the 520 by 400 size that Make sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorteVikKanban;
using Xunit;

namespace Tests
{
    public class KanbanTests
    {
        /// <summary>A board of 3 columns, each 160 px wide plus gaps: todo (a, b, c), doing (d), done (empty).</summary>
        static (KanbanControl, List<string>) Make()
        {
            var board = new KanbanControl { Size = new Size(520, 400) };
            var events = new List<string>();
            // Cards and columns are added between BeginUpdate and EndUpdate, and the handlers are
            // attached only after EndUpdate, so none of the setup adds appear in the event list.
            board.BeginUpdate();
            board.AddColumn("todo", "To do"); board.AddColumn("doing", "Doing"); board.AddColumn("done", "Done");
            foreach (string key in new[] { "a", "b", "c" }) board.AddCard(key, "todo", "Card " + key);
            board.AddCard("d", "doing", "Card d", "detail", "badge", "data");
            board.EndUpdate();
            // Each request is logged as the key, then column:index before and after, then the card
            // it will sit in front of (empty when appended) and a reorder flag; the expected
            // strings in the tests follow this format.
            board.ChangeRequested += ch => events.Add("Requested " + ch.CardKey + " " + ch.BeforeColumnKey + ":" + ch.BeforeIndex + ">" + ch.AfterColumnKey + ":" + ch.AfterIndex + " before=" + ch.BeforeCardKey + (ch.IsReorder ? " reorder" : ""));
            board.CardChanged += ch => events.Add("Changed " + ch.CardKey);
            board.CardDoubleClick += card => events.Add("DoubleClick " + card.Key);
            return (board, events);
        }

        /// <summary>
        /// Sorting is by CardIndex alone, the position inside a card's own column, so keys from
        /// different columns interleave by index: c at 0, d at 1 and a at 2 in doing give
        /// "c@doing,d@doing,a@doing".
        /// </summary>
        static string Order(KanbanControl board, params string[] keys) { return string.Join(",", keys.OrderBy(board.CardIndex).Select(k => k + "@" + board.Cards(k).ColumnKey)); }

        static MouseEventArgs At(int x, int y, MouseButtons button = MouseButtons.Left, int clicks = 1) { return new MouseEventArgs(button, clicks, x, y, 0); }

        static void Drag(KanbanControl board, Point from, Point to)
        {
            Ui.Call(board, "OnMouseDown", At(from.X, from.Y));
            Ui.Call(board, "OnMouseMove", At((from.X + to.X) / 2, (from.Y + to.Y) / 2));
            Ui.Call(board, "OnMouseMove", At(to.X, to.Y));
            Ui.Call(board, "OnMouseUp", At(to.X, to.Y));
        }

        [Fact]
        public void BoardHoldsColumnsAndCards()
        {
            var (board, _) = Make();
            Assert.Equal(3, board.ColumnCount);
            Assert.Equal(4, board.CardCount);
            CardInfo d = board.Cards("d");
            Assert.Equal(new[] { "d", "doing", "Card d", "detail", "badge", "data" }, new[] { d.Key, d.ColumnKey, d.Title, d.Detail, d.Badge, d.Data });
            board.SetCardText("d", "New", "", "!");
            Assert.Equal("New", board.Cards("d").Title);
            // The CardInfo fetched before SetCardText keeps the old title, so what Cards returns
            // is not updated by later changes.
            Assert.Equal("Card d", d.Title);
            // A duplicate card key, an unknown column and a duplicate column key are all refused
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => board.AddCard("a", "doing", "again"));
            Assert.Throws<ArgumentException>(() => board.AddCard("x", "nowhere", "lost"));
            Assert.Throws<ArgumentException>(() => board.AddColumn("todo", "twice"));
            // Removing b closes the gap: c moves from index 2 to 1, and looking up b afterwards
            // throws.
            board.RemoveCard("b");
            Assert.Equal(1, board.CardIndex("c"));
            Assert.Throws<ArgumentException>(() => board.Cards("b"));
            // Clear drops the columns as well as the cards.
            board.Clear();
            Assert.Equal(0, board.ColumnCount + board.CardCount);
        }

        [Fact]
        public void MovesByCallAndByDragAskFirst()
        {
            var (board, events) = Make();
            using (Form host = Ui.Host(board))
            {
                // This short drag raises no request; the expected list starts with the next drag.
                Drag(board, new Point(80, 70), new Point(80, 100));
                Drag(board, new Point(80, 70), new Point(80, 230));
                Assert.Equal("b@todo,a@todo,c@todo", Order(board, "a", "b", "c"));
                // RequestMove without a target card appends: a goes to index 1 in doing, after d,
                // with an empty before key.
                board.RequestMove("a", "doing");
                board.RequestPlacement("c", "todo", "b");
                Drag(board, new Point(80, 70), new Point(270, 60));
                // No handler objects, so every request is followed by its Changed event.
                Assert.Equal(new[]
                {
                    "Requested a todo:0>todo:1 before=c reorder", "Changed a",
                    "Requested a todo:1>doing:1 before=", "Changed a",
                    "Requested c todo:1>todo:0 before=b reorder", "Changed c",
                    "Requested c todo:0>doing:0 before=d", "Changed c",
                }, events);
                Assert.Equal("c@doing,d@doing,a@doing", Order(board, "a", "c", "d"));
            }
        }

        [Fact]
        public void ARejectedMoveKeepsColumnAndOrder()
        {
            var (board, events) = Make();
            string reason = null;
            // Reject stores its reason on the change. This handler runs after Make's logger, so
            // the request is still logged while the move is refused.
            board.ChangeRequested += ch => { if (ch.AfterColumnKey == "done") ch.Reject("Not finished"); reason = ch.Reason; };
            board.RequestPlacement("b", "done");
            Assert.Equal("Not finished", reason);
            Assert.Equal("a@todo,b@todo,c@todo", Order(board, "a", "b", "c"));
            // A rejected request raises no CardChanged.
            Assert.DoesNotContain("Changed b", events);
        }

        [Fact]
        public void ReorderNeedsAllowReorder()
        {
            var (board, events) = Make();
            using (Form host = Ui.Host(board))
            {
                board.AllowReorder = false;
                Assert.Throws<InvalidOperationException>(() => board.RequestPlacement("c", "todo", "a"));
                Drag(board, new Point(80, 215), new Point(80, 60));
                Assert.Empty(events);
                // A move to another column is still allowed, and c is appended after d at index 1.
                board.RequestMove("c", "doing");
                Assert.Equal(1, board.CardIndex("c"));
            }
        }

        [Fact]
        public void DragNeedsAllowMoveAndAMovableCard()
        {
            var (board, events) = Make();
            using (Form host = Ui.Host(board))
            {
                // A card marked not movable cannot be dragged, and with AllowMove off no card can;
                // neither drag raises a request.
                board.SetCardMovable("a", false);
                Drag(board, new Point(80, 70), new Point(450, 70));
                board.AllowMove = false;
                Drag(board, new Point(80, 145), new Point(450, 70));
                Assert.Empty(events);
                // Both switches limit only dragging: RequestMove still moves the unmovable a to
                // done.
                board.RequestMove("a", "done");
                Assert.Equal("a@done", Order(board, "a"));
            }
        }

        [Fact]
        public void PlacementErrorsChangeNothing()
        {
            var (board, events) = Make();
            // Each call fails before any request is raised: the target card is in another column,
            // the target is the card itself, or the card key is unknown.
            Assert.Throws<ArgumentException>(() => board.RequestPlacement("a", "doing", "b"));
            Assert.Throws<ArgumentException>(() => board.RequestPlacement("a", "todo", "a"));
            Assert.Throws<ArgumentException>(() => board.RequestMove("zz", "doing"));
            Assert.Empty(events);
        }

        [Fact]
        public void ClickSelectsAndDoubleClickReports()
        {
            var (board, events) = Make();
            using (Form host = Ui.Host(board))
            {
                // A press and release without movement selects b rather than dragging it.
                Ui.Call(board, "OnMouseDown", At(80, 145));
                Ui.Call(board, "OnMouseUp", At(80, 145));
                Assert.Equal("b", board.SelectedCardKey);
                // Double-clicking d in the second column reports it through CardDoubleClick, and
                // no change request is logged alongside it.
                Ui.Call(board, "OnMouseDoubleClick", At(270, 70, clicks: 2));
                Assert.Equal(new[] { "DoubleClick d" }, events);
                // A press on empty space in the done column clears the selection to an empty
                // string, not null.
                Ui.Call(board, "OnMouseDown", At(480, 300));
                Assert.Equal("", board.SelectedCardKey);
                board.RemoveCard("b");
            }
        }

        [Fact]
        public void LookThemeStyleColoursAndSize()
        {
            var (board, _) = Make();
            // Theme names match without regard to case and read back in their stored spelling.
            board.Theme = "ocean";
            Assert.Equal("Ocean", board.Theme);
            Assert.Equal(KanbanThemeChoice.Ocean, ((IKanbanChoices)board).Theme);
            int accent = board.AccentColor;
            // Colours are OLE values, and explicitly set colours outlive a theme change, as the
            // check after switching to Jade shows.
            board.AccentColor = ColorTranslator.ToOle(Color.Red);
            board.CardBackColor = ColorTranslator.ToOle(Color.Yellow);
            board.Theme = "Jade";
            Assert.Equal(ColorTranslator.ToOle(Color.Red), board.AccentColor);
            // ResetThemeColors drops the overrides, so choosing Ocean again gives back the accent
            // recorded before them.
            board.ResetThemeColors();
            board.Theme = "Ocean";
            Assert.Equal(accent, board.AccentColor);
            // BoardStyle, the Style enum on IKanbanChoices and IControlStyle.Style all read one
            // setting, and an unknown style name throws.
            board.BoardStyle = "classic";
            Assert.Equal(KanbanStyleChoice.Classic, ((IKanbanChoices)board).Style);
            ((IKanbanChoices)board).Style = KanbanStyleChoice.Modern;
            Assert.Equal("Modern", ((IControlStyle)board).Style);
            Assert.Throws<ArgumentException>(() => board.Style = "Retro");
            // A height of 10 is outside the range CardHeight accepts; 90 is inside it.
            Assert.Throws<ArgumentOutOfRangeException>(() => board.CardHeight = 10);
            board.CardHeight = 90;
            // There are 1440 twips to an inch, so 2880 by 1440 is a 2:1 shape at any screen
            // resolution; the check compares the client area's ratio, not its pixel counts.
            board.ResizeToTwips(2880, 1440);
            using (Form host = Ui.Host(board)) host.Refresh();
            Assert.Equal(board.ClientSize.Width, 2 * board.ClientSize.Height);
        }

        [Fact]
        public void SettingsRoundTripAndBadDataChangesNothing()
        {
            var (board, _) = Make();
            // Non-default values in several settings make the round trip meaningful.
            board.Theme = "Slate"; board.Style = "Classic"; board.CardHeight = 100; board.AllowReorder = false; board.HoverColor = ColorTranslator.ToOle(Color.Pink);
            var (copy, _) = Make();
            // Applying an export to a fresh board reproduces the export exactly, and SettingsData
            // reads and writes the same text.
            copy.ApplySettings(board.ExportSettings());
            Assert.Equal(board.ExportSettings(), copy.ExportSettings());
            Assert.False(copy.AllowReorder);
            Assert.Equal(ColorTranslator.ToOle(Color.Pink), copy.HoverColor);
            var (loaded, _) = Make();
            loaded.SettingsData = board.SettingsData;
            Assert.Equal(board.ExportSettings(), loaded.SettingsData);

            string before = copy.ExportSettings();
            // Each bad text differs from a valid export in one field: empty, first character
            // replaced by 2, card height 10, unknown theme, unknown style, and a boolean reading
            // maybe. The pipes in the replacements match the field separators of the export.
            foreach (string bad in new[] { "", "2" + before.Substring(1), before.Replace("|100|", "|10|"), before.Replace("Slate", "Neon"), before.Replace("|Classic|", "|Retro|"), before.Replace("|False|", "|maybe|") })
                Assert.ThrowsAny<ArgumentException>(() => copy.ApplySettings(bad));
            // After six failed applies the export is unchanged, so a failing apply leaves every
            // setting as it was.
            Assert.Equal(before, copy.ExportSettings());
        }

        [Fact]
        public void ShowSettingsAppliesOnlyOnOk()
        {
            var (board, _) = Make();
            using (Form host = Ui.Host(board))
            {
                bool applied = true;
                // Cancel discards even a value written straight into the dialog's Value:
                // CardHeight keeps its default of 72 and ShowSettings returns false.
                Ui.WithModal(() => applied = board.ShowSettings(), dialog => { ((KanbanSettingsDialog)dialog).Value.CardHeight = 120; Ui.Click(dialog, "Cancel"); });
                Assert.False(applied);
                Assert.Equal(72, board.CardHeight);
                // This time the edits go through the dialog's only NumericUpDown and only
                // ComboBox, and OK applies both.
                Ui.WithModal(() => applied = board.ShowSettings(), dialog =>
                {
                    Ui.All(dialog).OfType<NumericUpDown>().Single().Value = 120;
                    Ui.All(dialog).OfType<ComboBox>().Single().SelectedItem = "Amber";
                    Ui.Click(dialog, "OK");
                });
                Assert.True(applied);
                Assert.Equal(120, board.CardHeight);
                Assert.Equal("Amber", board.Theme);
            }
        }

        [Fact]
        public void AboutBoxOpensAndCloses()
        {
            var (board, _) = Make();
            string title = null;
            // The about box is modal, so the callback reads its title and then closes it.
            Ui.WithModal(board.AboutBox, about => { title = about.Text; about.Close(); });
            Assert.Equal("About — Kanban Board", title);
        }
    }
}
