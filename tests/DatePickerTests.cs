/*
 * xUnit tests for DatePickerControl and its helpers. They drive the control as a user and a host
 * would: typed text, key presses sent to the input box, clicks inside the popup window, the
 * settings dialog and the SettingsData string. Make gives each test a control whose events are
 * logged as strings in one list, so every test can check exactly which events fired and in what
 * order. WithPopup opens the popup, hands its panel to the test and always closes it again. The
 * later tests call the Dates and PickerSettings helpers directly to check week numbers, range
 * parsing, shifting, formats and validation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EvteVex;
using Xunit;

namespace Tests
{
    public class DatePickerTests
    {
        /// <summary>
        /// Sunday 13 December 2026, used as the value in several tests; its ISO week starts on
        /// Monday 7 December.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 13);

        /// <summary>
        /// Each handler logs one line in a fixed shape, so a test compares the whole event history
        /// with one Assert.Equal.
        /// </summary>
        static (DatePickerControl, List<string>) Make(PickerMode mode = PickerMode.Date)
        {
            var control = new DatePickerControl { Mode = mode };
            var events = new List<string>();
            // Values other than DateTime, such as DBNull after Clear, are logged as Null.
            control.ValueChanged += v => events.Add("Value " + (v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : "Null"));
            control.RangeChanged += (s, e) => events.Add("Range " + control.FormattedValue);
            control.WeekSelected += (s, e, w) => events.Add("Week " + w + " " + s.ToString("yyyy-MM-dd") + " " + e.ToString("yyyy-MM-dd"));
            control.ValidationFailed += t => events.Add("Invalid " + t);
            return (control, events);
        }

        /// <summary>Opens the popup of a hosted control and hands its panel to act; the popup is closed afterwards.</summary>
        static void WithPopup(DatePickerControl control, Action<Control> act)
        {
            control.OpenPicker();
            Application.DoEvents();
            // Finds the popup by the end of its window title; Single fails the test if there is no
            // popup or more than one.
            Form popup = Application.OpenForms.Cast<Form>().Single(f => f.Text.EndsWith("Date Picker"));
            // The finally closes the popup even when the test code throws, so a failed assertion
            // does not leave a window open for the next call.
            try { act(popup.Controls[0]); }
            finally { control.ClosePicker(); }
        }

        [Fact]
        public void TypedEntryValidatesAndEscapeRestores()
        {
            var (control, events) = Make();
            using (Form host = Ui.Host(control))
            {
                Assert.True(control.SetText("31-12-2026"));
                Assert.Equal(new DateTime(2026, 12, 31), control.Value);
                // 31 December 2026 is a Thursday, so it falls in week 53: 2026 begins on a
                // Thursday too and has 53 ISO weeks.
                Assert.Equal(53, control.WeekNumber);
                // 31 February does not exist, so SetText returns false, logs an Invalid event and
                // leaves the value at 31 December.
                Assert.False(control.SetText("31-02-2026"));
                control.SetValue(Day);
                Assert.Equal("13-12-2026", control.FormattedValue);

                TextBox input = control.Controls.OfType<TextBox>().Single();
                ErrorProvider error = Ui.Field<ErrorProvider>(control, "error");
                input.Text = "not a date";
                // Pressing Return is what validates the typed text. Bad text sets the error
                // provider's message and logs Invalid, but does not change the value.
                Ui.Call(input, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Assert.StartsWith("Enter a valid value: dd-MM-yyyy", error.GetError(input));
                // Escape puts back the text of the last valid value, 13 December, and clears the
                // error message.
                Ui.Call(input, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.Equal("13-12-2026", input.Text);
                Assert.Equal("", error.GetError(input));

                control.Clear();
                Assert.Equal(DBNull.Value, control.Value);
                Assert.Equal(0, control.WeekNumber);
                // Turning AllowNull off while the value is null logs a change to today's date, the
                // last entry in the list below. From then on Clear throws.
                control.AllowNull = false;
                Assert.Throws<ArgumentException>(() => control.Clear());
                // Escape and the failed Clear add nothing, so six events remain. The first four
                // come from typed or set values, then Clear logs Null and the AllowNull change
                // logs today.
                Assert.Equal(new[] { "Value 2026-12-31 00:00", "Invalid 31-02-2026", "Value 2026-12-13 00:00", "Invalid not a date", "Value Null", "Value " + DateTime.Today.ToString("yyyy-MM-dd") + " 00:00" }, events);
            }
        }

        [Fact]
        public void PopupPicksADayAWeekAShortcutAndClears()
        {
            var (control, events) = Make();
            using Form host = Ui.Host(control);
            control.SetValue(new DateTime(2020, 6, 10));
            // The history is cleared so that only the popup's effects are compared.
            events.Clear();
            WithPopup(control, panel => { Ui.Click(panel, "17"); Ui.Click(panel, "Apply"); });
            // 15 June 2020 is the Monday of ISO week 25. Picking the week sets the value to that
            // Monday and also logs the Monday to Sunday span, 15 to 21 June.
            WithPopup(control, panel => { Ui.Click(panel, "Select week 25"); Ui.Click(panel, "Apply"); });
            WithPopup(control, panel =>
            {
                ComboBox month = Ui.All(panel).OfType<ComboBox>().First(c => c.AccessibleName == "Month");
                ComboBox year = Ui.All(panel).OfType<ComboBox>().First(c => c.AccessibleName == "Year");
                // The year and month lists move the calendar to February 2021 before day 28 is
                // clicked.
                year.SelectedItem = 2021; month.SelectedIndex = 1;
                Ui.Click(panel, "28");
                Ui.Click(panel, "Apply");
            });
            // Cancel drops the click on day 3, so no event is logged for this popup.
            WithPopup(control, panel => { Ui.Click(panel, "3"); Ui.Click(panel, "Cancel"); });
            WithPopup(control, panel => { Ui.Click(panel, "Yesterday"); Ui.Click(panel, "Apply"); });
            WithPopup(control, panel => { Ui.Click(panel, "Clear"); Ui.Click(panel, "Apply"); });
            Assert.Equal(new[]
            {
                "Value 2020-06-17 00:00", "Value 2020-06-15 00:00", "Week 25 2020-06-15 2020-06-21", "Value 2021-02-28 00:00",
                "Value " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + " 00:00", "Value Null",
            }, events);
        }

        [Fact]
        public void TimeListsFollowTheMinuteStep()
        {
            var (control, events) = Make(PickerMode.DateTime);
            using Form host = Ui.Host(control);
            control.MinuteStep = 15;
            control.SetValue(new DateTime(2026, 12, 13, 9, 7, 42));
            Assert.Equal("13-12-2026 09:07", control.FormattedValue);
            WithPopup(control, panel =>
            {
                ListBox[] lists = Ui.All(panel).OfType<ListBox>().ToArray();
                ListBox hours = lists.Single(l => l.AccessibleName == "Hour"), minutes = lists.Single(l => l.AccessibleName == "Minute");
                // With a step of 15 the list holds 00, 15, 30 and 45, plus 07, the minute of the
                // current value, in sorted order.
                Assert.Equal(new[] { "00", "07", "15", "30", "45" }, minutes.Items.Cast<string>());
                // Index 14 is the hour 14 in a list that starts at 00. Apply then gives 14:30 with
                // the seconds cleared.
                hours.SelectedIndex = 14;
                minutes.SelectedItem = "30";
                Ui.Click(panel, "Apply");
            });
            Assert.Equal(new DateTime(2026, 12, 13, 14, 30, 0), control.Value);
            control.Mode = PickerMode.Time;
            // In Time mode the date part becomes 30 December 1899, the zero day of OLE automation
            // dates, and there is no week number.
            Assert.Equal(new DateTime(1899, 12, 30, 14, 30, 0), control.Value);
            Assert.Equal(0, control.WeekNumber);
            Assert.Throws<ArgumentException>(() => control.MinuteStep = 31);
        }

        [Fact]
        public void RangesBySetRangeShiftAndThePopup()
        {
            var (control, events) = Make(PickerMode.DateRange);
            using Form host = Ui.Host(control);
            control.SetRange(new DateTime(2026, 12, 7), new DateTime(2026, 12, 13));
            // 7 to 13 December counts as 7 days, both ends included.
            Assert.Equal(7, control.RangeDays);
            // A shift moves the range by its own length: forward 7 days gives 14 to 20 December.
            Assert.True(control.ShiftRange(1));
            Assert.Equal(new DateTime(2026, 12, 14), control.RangeStart);
            Assert.Equal(new DateTime(2026, 12, 20), control.RangeEnd);
            control.MaxDate = new DateTime(2026, 12, 25);
            // A second shift would end on 27 December, past the new MaxDate of 25 December, so it
            // is refused and the range stays put.
            Assert.False(control.ShiftRange(1));
            Assert.Throws<ArgumentException>(() => control.SetRange(new DateTime(2026, 12, 10), new DateTime(2026, 12, 9)));
            // The range text uses an en dash between the two dates, as FormattedValue does.
            Assert.True(control.SetText("01-12-2026 – 03-12-2026"));
            events.Clear();
            WithPopup(control, panel =>
            {
                Ui.Click(panel, "9");
                // Clicking 9 and then 4 gives the range 4 to 9 December, in order, 6 days long.
                Ui.Click(panel, "4");
                // Two quick clicks on the arrow: the second comes as a double-click and still counts.
                foreach (int clicks in new[] { 1, 2 })
                {
                    var press = new MouseEventArgs(MouseButtons.Left, clicks, 5, 5, 0);
                    Control next = Ui.All(panel).First(c => c.Text == "Next period ›");
                    Ui.Call(next, "OnMouseDown", press);
                    Ui.Call(next, "OnMouseUp", press);
                }
                Ui.Click(panel, "Apply");
            });
            // Two shifts of 6 days move 4 to 9 into 16 to 21 December. If the double-click did not
            // count, the result would be 10 to 15.
            Assert.Equal(new[] { "Value 2026-12-16 00:00", "Range 16-12-2026 – 21-12-2026" }, events);
            Assert.Equal(6, control.RangeDays);
            control.Mode = PickerMode.Date;
            // Switching back to single-date mode empties the range: the start becomes DBNull and
            // the length 0.
            Assert.Equal(DBNull.Value, control.RangeStart);
            Assert.Equal(0, control.RangeDays);
        }

        [Fact]
        public void SettingsDialogAppliesOnOkOnlyAndRefusesInvalidSettings()
        {
            var (control, events) = Make();
            using (Form host = Ui.Host(control))
            {
                control.SetValue(Day);
                Ui.WithModal(control.ShowSettings, dialog =>
                {
                    ((SettingsDialog)dialog).Value.MinuteStep = 10;
                    Ui.Click(dialog, "Cancel");
                });
                // Cancel throws away the edit to the dialog's settings, so the step keeps its
                // value of 5 minutes.
                Assert.Equal(5, control.MinuteStep);
                string refusal = null;
                Ui.WithModal(control.ShowSettings, dialog =>
                {
                    PickerSettings edited = ((SettingsDialog)dialog).Value;
                    edited.MaxDate = new DateTime(2026, 12, 1);
                    // A MaxDate of 1 December lies before the current value, 13 December. OK then
                    // shows a message box instead of closing; the inner WithModal reads the
                    // message text and closes that box.
                    Ui.WithModal(() => Ui.Click(dialog, "OK"), message => { refusal = Ui.Field<string>(message, "msgbox_text"); message.Close(); });
                    Assert.True(dialog.Visible);
                    // The refused OK leaves the control untouched, MaxDate still at 31 December
                    // 9998, and the dialog stays open for another try.
                    Assert.Equal(new DateTime(9998, 12, 31), control.MaxDate);
                    edited.MaxDate = new DateTime(2026, 12, 31);
                    edited.Theme = PickerTheme.Jade;
                    // With the limit moved past the value, OK applies both the new MaxDate and the
                    // Jade theme together.
                    Ui.Click(dialog, "OK");
                });
                Assert.Equal("Current value is outside the proposed limits.", refusal);
                Assert.Equal(new DateTime(2026, 12, 31), control.MaxDate);
                Assert.Equal(PickerTheme.Jade, control.Theme);
            }
        }

        [Fact]
        public void SettingsDataRoundTripsWithFontsAndRefusesBadData()
        {
            var (source, _) = Make(PickerMode.DateTime);
            source.DateFormat = "yyyy-MM-dd"; source.Theme = PickerTheme.Slate; source.AccentColor = ColorTranslator.ToOle(Color.Red);
            PickerSettings settings = source.ExportSettings();
            // A font size of 12.3 points comes back as 12.5 in the data below, the nearest half
            // point. The font is stored under PopupFontData.
            using (var font = new Font("DejaVu Sans", 12.3f)) settings.WriteFont(true, font);
            source.ApplySettings(settings);
            var (copy, events) = Make();
            copy.SettingsData = source.SettingsData;
            // Reading the data back after applying it gives the same string, so the format
            // round-trips.
            Assert.Equal(source.SettingsData, copy.SettingsData);
            Assert.Contains("<PopupFontData>DejaVu Sans, 12.5pt</PopupFontData>", copy.SettingsData);
            Assert.Equal(PickerMode.DateTime, copy.Mode);
            Assert.Equal(ColorTranslator.ToOle(Color.Red), copy.AccentColor);
            // Loading settings through SettingsData raises none of the value or range events.
            Assert.Empty(events);

            string before = copy.SettingsData;
            // Three kinds of bad data: broken XML, an unknown Mode name, and a 40-point font. Each
            // is refused.
            Assert.ThrowsAny<Exception>(() => copy.SettingsData = "<PickerSettings>");
            Assert.ThrowsAny<InvalidOperationException>(() => copy.SettingsData = before.Replace("<Mode>DateTime</Mode>", "<Mode>Sometimes</Mode>"));
            Assert.Throws<ArgumentException>(() => copy.SettingsData = before.Replace("DejaVu Sans, 12.5pt", "DejaVu Sans, 40pt"));
            // After every refusal the data reads back exactly as before, so a failed load changes
            // nothing.
            Assert.Equal(before, copy.SettingsData);
        }

        [Fact]
        public void AutomationThemeStyleColoursLimitsAndPresets()
        {
            var (control, events) = Make();
            control.Theme = PickerTheme.Ocean;
            int themeAccent = control.AccentColor;
            control.AccentColor = ColorTranslator.ToOle(Color.Orange);
            Assert.Equal(ColorTranslator.ToOle(Color.Orange), ((IDatePickerAppearance)control).AccentColor);
            // Resetting drops the orange override and brings back the accent saved from the Ocean
            // theme.
            control.ResetThemeColors();
            Assert.Equal(themeAccent, control.AccentColor);
            control.Theme = PickerTheme.Classic;
            // Asking for the Classic theme leaves Turquoise as the theme.
            Assert.Equal(PickerTheme.Turquoise, control.Theme);

            // Style names are matched without regard to case and stored as Classic or Modern; the
            // two interfaces below read and write the same setting.
            control.Style = "classic";
            Assert.Equal("Classic", control.PickerStyle);
            Assert.Equal(DatePickerStyleChoice.Classic, ((IDatePickerChoices)control).Style);
            ((IDatePickerChoices)control).Style = DatePickerStyleChoice.Modern;
            Assert.Equal("Modern", ((IControlStyle)control).Style);
            Assert.Throws<ArgumentException>(() => control.Style = "Retro");

            var choices = (IDatePickerChoices)control;
            choices.ApplyDateFormatPreset(DateFormatPreset.YearMonthDayDash);
            choices.ApplyCulturePreset(DateCulturePreset.DutchNetherlands);
            control.SetValue(Day);
            // The year-month-day preset shows the value as 2026-12-13. The Dutch culture preset
            // sets the culture name to nl-NL.
            Assert.Equal("2026-12-13", control.FormattedValue);
            Assert.Equal("nl-NL", control.CultureName);
            // A preset number outside the enum is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => choices.ApplyCulturePreset((DateCulturePreset)9));

            control.MinDate = new DateTime(2026, 1, 1);
            // A value one day before MinDate is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => control.SetValue(new DateTime(2025, 12, 31)));
            // A MaxDate before the current value of 13 December is refused, and the value stays as
            // it was.
            Assert.Throws<ArgumentException>(() => control.MaxDate = new DateTime(2026, 12, 1));
            Assert.Equal(Day, control.Value);
        }

        [Fact]
        public void AboutBoxOpensAndCloses()
        {
            var control = new DatePickerControl();
            string title = null;
            Ui.WithModal(control.AboutBox, about => { title = about.Text; about.Close(); });
            Assert.Equal("About — Date Picker", title);
        }

        [Fact]
        public void IsoWeeksBelongToTheYearOfTheirThursday()
        {
            // 3 January 2021 is a Sunday whose week's Thursday is 31 December 2020, so it is week
            // 53 of 2020.
            Assert.Equal(53, Dates.IsoWeek(new DateTime(2021, 1, 3)));
            // Monday 30 December 2024 belongs to week 1, because that week's Thursday is 2 January
            // 2025.
            Assert.Equal(1, Dates.IsoWeek(new DateTime(2024, 12, 30)));
            Assert.Equal(new DateTime(2026, 12, 7), Dates.Monday(Day));
        }

        [Fact]
        public void RangeTextParsesInOrderOnly()
        {
            var s = new PickerSettings { Mode = PickerMode.DateRange };
            // The word to also works as a separator. 1 to 10 May counts as 10 days, both ends
            // included.
            Assert.True(Dates.ParseRange("01-05-2024 to 10-05-2024", s, out DateTime? start, out DateTime? end));
            Assert.Equal(10, (end.Value - start.Value).Days + 1);
            Assert.False(Dates.ParseRange("10-05-2024 – 01-05-2024", s, out start, out end));
            // A reversed range and a text with three dates both fail to parse.
            Assert.False(Dates.ParseRange("01-05-2024 – 02-05-2024 – 03-05-2024", s, out start, out end));
            // Blank text stands for an empty range. It parses only while AllowNull is true.
            Assert.True(Dates.ParseRange(" ", s, out start, out end));
            s.AllowNull = false;
            Assert.False(Dates.ParseRange(" ", s, out start, out end));
        }

        [Fact]
        public void ShiftStopsAtTheLimitsAndBeforeOverflow()
        {
            var s = new PickerSettings { MaxDate = new DateTime(2026, 12, 31) };
            // Moving the 7-day range back two whole periods gives 14 days earlier, so 1 December
            // becomes 17 November.
            Assert.True(Dates.ShiftRange(new DateTime(2026, 12, 1), new DateTime(2026, 12, 7), -2, s, out DateTime a, out DateTime b));
            Assert.Equal(new DateTime(2026, 11, 17), a);
            // One period forward would give 27 December to 2 January, past MaxDate 31 December, so
            // the shift is refused.
            Assert.False(Dates.ShiftRange(new DateTime(2026, 12, 20), new DateTime(2026, 12, 26), 1, s, out a, out b));
            // A count of int.MaxValue periods would overflow the date arithmetic; the shift
            // returns false instead of throwing.
            Assert.False(Dates.ShiftRange(new DateTime(2026, 12, 1), new DateTime(2026, 12, 7), int.MaxValue, s, out a, out b));
        }

        [Fact]
        public void FormatsAreNormalisedAndMustHoldACompleteDate()
        {
            // Lower-case mm and jjjj are rewritten to MM and yyyy.
            Assert.Equal("dd-MM-yyyy", Dates.NormalizeFormat("dd-mm-jjjj"));
            Assert.Throws<ArgumentException>(() => Dates.NormalizeFormat(" "));
            // Each of these is refused: no day, a two-digit year, and a valid format padded with
            // 60 spaces.
            foreach (string bad in new[] { "MM-yyyy", "dd-MM-yy", "dd-MM-yyyy" + new string(' ', 60) })
                Assert.Throws<ArgumentException>(() => new PickerSettings { DateFormat = bad }.Validate());
        }

        [Fact]
        public void ValidateRefusesBadSettings()
        {
            Action<PickerSettings>[] bad =
            {
                s => s.Version = 2,
                s => s.Mode = (PickerMode)7,
                s => s.MinDate = new DateTime(2027, 1, 1),
                s => s.MaxDate = new DateTime(9999, 1, 1),
                s => s.CultureName = "xx-NOPE",
                s => s.CultureName = "th-TH",
                s => s.PickerStyle = "Retro",
            };
            foreach (var change in bad)
            {
                // A fresh object for each case, so every refusal is caused by its one change
                // alone.
                var s = new PickerSettings { MaxDate = new DateTime(2026, 12, 31) };
                change(s);
                Assert.Throws<ArgumentException>(() => s.Validate());
            }
        }
    }
}
