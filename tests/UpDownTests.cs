using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelteTor;
using Xunit;

namespace Tests
{
    public class UpDownTests
    {
        /// <summary>
        /// Builds a control whose events are logged in firing order, with each Change entry showing
        /// the value read at the moment it fires.
        /// </summary>
        static (UpDownControl, List<string>) Make()
        {
            var control = new UpDownControl();
            var events = new List<string>();
            control.Change += () => events.Add("Change " + control.Value);
            control.UpClick += () => events.Add("UpClick");
            control.DownClick += () => events.Add("DownClick");
            return (control, events);
        }

        [Fact]
        public void SteppingByCallKeyWheelAndButtonRaisesEvents()
        {
            var (control, events) = Make();
            using (Form form = Ui.Host(control))
            {
                control.StepUp();
                Ui.Call(control, "OnKeyDown", new KeyEventArgs(Keys.Up));
                control.Focus(); Application.DoEvents();
                Ui.Call(control, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
                Ui.Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                // Change fires before the click event, and the wheel delta of -120 steps down. The
                // press at (5, 5) lands on the up button, so the value goes 1, 2, 1, 2.
                Assert.Equal(new[] { "Change 1", "UpClick", "Change 2", "UpClick", "Change 1", "DownClick", "Change 2", "UpClick" }, events);
                // Releases the press started above once the log has been checked.
                Ui.Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }
        }

        [Fact]
        public void HeldButtonRepeatsWhileThePointerStaysOnIt()
        {
            var (control, events) = Make();
            using (Form form = Ui.Host(control))
            {
                // The cursor is put on the button because repeating continues only while the
                // pointer stays on it.
                Cursor.Position = control.PointToScreen(new Point(5, 5));
                Ui.Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                DateTime end = DateTime.Now.AddMilliseconds(700);
                while (DateTime.Now < end) Application.DoEvents();
                Ui.Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                int value = control.Value;
                // A value above 1 shows at least one repeat after the first step.
                Assert.True(value > 1, "held for 700 ms, value " + value);
                end = DateTime.Now.AddMilliseconds(200);
                while (DateTime.Now < end) Application.DoEvents();
                // With the button released, 200 ms of message pumping must leave the value
                // unchanged.
                Assert.Equal(value, control.Value);
            }
        }

        [Fact]
        public void LimitsStopOrWrapAndClicksStillFire()
        {
            var (control, events) = Make();
            control.SetRange(0, 10); control.Increment = 3; control.Value = 9;
            events.Clear();
            control.StepUp(); control.StepUp();
            // 9 + 3 clamps to 10 with one Change. A step at the limit raises UpClick without a
            // Change.
            Assert.Equal(new[] { "Change 10", "UpClick", "UpClick" }, events);
            control.Wrap = true;
            control.StepUp();
            // With Wrap, stepping up past Max goes to Min, and stepping down past Min goes to Max.
            Assert.Equal(0, control.Value);
            control.StepDown();
            Assert.Equal(10, control.Value);
        }

        [Fact]
        public void RangeClampsAndRefusesValuesOutsideIt()
        {
            var (control, events) = Make();
            control.Value = 80;
            events.Clear();
            control.SetRange(10, 50);
            // Narrowing the range pulls 80 down to 50 and raises a single Change.
            Assert.Equal(50, control.Value);
            Assert.Equal("Change 50", events.Single());
            Assert.Throws<ArgumentOutOfRangeException>(() => control.Value = 51);
            Assert.Throws<ArgumentException>(() => control.SetRange(5, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => control.Increment = 0);
            // Lowering Max below the value clamps the value, and Min can then not exceed Max.
            control.Max = 30;
            Assert.Equal(30, control.Value);
            Assert.Throws<ArgumentException>(() => control.Min = 31);
        }

        [Fact]
        public void TypedTextCommitsOrReverts()
        {
            var (control, events) = Make();
            using (Form form = Ui.Host(control))
            {
                control.ShowValue = true;
                TextBox field = control.Controls.OfType<TextBox>().Single();
                Assert.True(field.Visible);
                field.Text = "42";
                Ui.Call(field, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Assert.Equal(42, control.Value);
                field.Text = "500";
                Ui.Call(field, "OnKeyDown", new KeyEventArgs(Keys.Return));
                field.Text = "abc";
                Ui.Call(field, "OnLeave", EventArgs.Empty);
                Assert.Equal(42, control.Value);
                Assert.Equal("42", field.Text);
                // "500" lies outside the default range, so it is refused without an exception.
                // Leaving with "abc" restores the text, so only one Change is logged.
                Assert.Equal(new[] { "Change 42" }, events);
            }
        }

        [Fact]
        public void LookReadOnlyAndEnabled()
        {
            var (control, events) = Make();
            using (Form form = Ui.Host(control))
            {
                control.Size = new Size(60, 20);
                control.Horizontal = true;
                // In the horizontal layout, x = 55 of a 60-wide control is on the up side.
                Ui.Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 55, 10, 0));
                Ui.Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 55, 10, 0));
                Assert.Equal(1, control.Value);
                Ui.Call(control, "OnKeyDown", new KeyEventArgs(Keys.Left));
                Assert.Equal(0, control.Value);

                control.ThemeName = "ocean";
                // Theme names are matched ignoring case and stored in canonical form.
                Assert.Equal("Ocean", control.ThemeName);
                Assert.Equal(UpDownThemeChoice.Ocean, ((IUpDownChoices)control).Theme);
                ((IUpDownChoices)control).Theme = UpDownThemeChoice.Dark;
                Assert.Equal("Dark", control.ThemeName);
                Assert.Throws<ArgumentException>(() => control.ThemeName = "Neon");
                control.ThemeName = "Classic";
                // "Classic" is accepted as another name for Turquoise.
                Assert.Equal("Turquoise", control.ThemeName);
                form.Refresh();

                control.ReadOnly = true;
                control.StepUp();
                control.ReadOnly = false;
                control.Enabled = false;
                control.StepUp();
                // Both ReadOnly and a disabled control block StepUp.
                Assert.Equal(0, control.Value);
            }
        }

        [Fact]
        public void SettingsDataRoundTripsAndBadDataChangesNothing()
        {
            var (source, _) = Make();
            source.SetRange(-5, 20); source.Value = 7; source.Increment = 2; source.Wrap = true; source.Horizontal = true; source.ShowValue = true; source.ThemeName = "Slate";
            var (copy, events) = Make();
            copy.SettingsData = source.SettingsData;
            Assert.Equal(source.SettingsData, copy.SettingsData);
            Assert.Equal(7, copy.Value);
            // Loading settings raises no Change.
            Assert.Empty(events);

            string before = copy.SettingsData;
            // The fourth field, 11, lies outside the range 0..10.
            Assert.Throws<ArgumentException>(() => copy.SettingsData = "1|0|10|11|1|False|False|False|False|Ocean");
            Assert.Throws<ArgumentException>(() => copy.SettingsData = "2|0|10|1|1|False|False|False|False|Ocean");
            Assert.Throws<ArgumentException>(() => copy.SettingsData = "1|0|10|1|1|False|False|False|False|Neon");
            Assert.Throws<FormatException>(() => copy.SettingsData = "1|0|x|1|1|False|False|False|False|Ocean");
            copy.SettingsData = "";
            Assert.Equal(before, copy.SettingsData);
        }

        [Fact]
        public void ResizeToTwipsUsesTheScreenResolution()
        {
            var control = new UpDownControl();
            float dpi;
            using (Graphics g = control.CreateGraphics()) dpi = g.DpiX;
            control.ResizeToTwips(1440, 720);
            // 1440 twips make one inch, so the width in pixels equals the DPI, for example 96 at
            // 96 DPI.
            Assert.Equal((int)Math.Round(dpi), control.ClientSize.Width);
            Assert.Throws<ArgumentOutOfRangeException>(() => control.ResizeToTwips(100, 720));
        }

        [Fact]
        public void AboutBoxOpensAndCloses()
        {
            var control = new UpDownControl();
            string title = null;
            Ui.WithModal(control.AboutBox, about => { title = about.Text; about.Close(); });
            Assert.Equal("About — UpDown Control", title);
        }
    }
}
