/*
 * Holds the scheduler's look and behaviour settings and checks them. FontData copies a text style
 * to and from a PlannerTextStyle and checks its name and size. PlannerSettingsData groups colours,
 * switches, sizes and text styles, with reset helpers that take colours from the selected theme's
 * palette. Its Validate normalizes the theme and style names before running the range checks.
 * SchedulerStyleConverter offers a fixed pair of style names for a string property.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ResourceScheduler
{
    public sealed class FontData
    {
        public string Name = "Segoe UI";
        public float Size = 10f;
        public int Color;
        public bool Bold, Italic, Underline;
        public static FontData From(PlannerTextStyle f)
        { return new FontData { Name = f.Name, Size = f.Size, Color = f.Color, Bold = f.Bold, Italic = f.Italic, Underline = f.Underline }; }
        public void Validate()
        {
            // Size must be a finite number from 4 to 144; NaN and the infinities are rejected.
            if (string.IsNullOrWhiteSpace(Name) || float.IsNaN(Size) || float.IsInfinity(Size) || Size < 4f || Size > 144f)
                throw new ArgumentException("Invalid text style.");
            ColorTranslator.FromOle(Color);
        }
        public void Apply(PlannerTextStyle f) { f.Name=Name; f.Size=Size; f.Color=Color; f.Bold=Bold; f.Italic=Italic; f.Underline=Underline; }
    }

    public sealed class PlannerSettingsData
    {
        public int Version = 1;
        public string Theme = "Turquoise"; public string SchedulerStyle = "Modern";
        public string HeaderText = "", FooterText = "";
        public bool ShadeWeekends, Use3DBars, TreeViewUsesRowColors = true;
        public int WeekendColor = 16772045;
        /// <summary>
        /// One optional colour for each of the seven weekdays; null means no colour for that day.
        /// </summary>
        public int?[] DayColors = new int?[7];
        public int RowColor = ColorTranslator.ToOle(Color.White), AlternateRowColor = ColorTranslator.ToOle(Color.FromArgb(243,247,249));
        public bool AllowSplitterDrag = true, AllowMoveInTime = true, AllowMoveToOtherRow = true, AllowResize = true, AllowOverlap = true;
        public int RowHeight = 40, TreeWidth = 300, PlanWidth = 746;
        public FontData ResourceFont = new FontData(), BookingFont = new FontData();
        public FontData[] Presets = { new FontData(), new FontData(), new FontData(), new FontData(), new FontData() };
        public void ResetHorizontalColors()
        {
            var palette = DaldaNix.ControlThemes.Get(Theme);
            RowColor = ColorTranslator.ToOle(palette.Background);
            AlternateRowColor = ColorTranslator.ToOle(palette.Surface);
        }
        /// <summary>
        /// Clears every day colour, turns weekend shading off and takes the weekend colour from the
        /// theme's selection colour.
        /// </summary>
        public void ResetThemeColors() { ResetHorizontalColors(); Array.Clear(DayColors, 0, 7); ShadeWeekends = false; WeekendColor = ColorTranslator.ToOle(DaldaNix.ControlThemes.Get(Theme).Selection); }
        public void Validate()
        {
            // The names are normalized first, and they stay changed even if a later check throws.
            Theme = DaldaNix.ControlThemes.Normalize(Theme); SchedulerStyle = PlannerControl.NormalizeSchedulerStyle(SchedulerStyle);
            if (DayColors == null || DayColors.Length != 7) throw new ArgumentException("Day colors are missing.");
            if (Version != 1) throw new ArgumentException("Unknown settings version.");
            PlannerControl.ValidateRowHeight(RowHeight);
            // Both widths must stay between their minimums (80 and 120) and 20000.
            if (TreeWidth < 80 || TreeWidth > 20000 || PlanWidth < 120 || PlanWidth > 20000) throw new ArgumentException("Invalid column width.");
            if (ResourceFont == null || BookingFont == null || Presets == null || Presets.Length != 5) throw new ArgumentException("Text styles are missing.");
            ResourceFont.Validate(); BookingFont.Validate();
            // Each of the five presets must be present and valid.
            foreach (var preset in Presets) { if (preset == null) throw new ArgumentException("Text style is missing."); preset.Validate(); }
        }
    }

    public sealed class SchedulerStyleConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext c)
        { return true; }
        /// <summary>
        /// Returning true restricts the property to the listed names only.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext c)
        { return true; }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext c)
        { return new TypeConverter.StandardValuesCollection(new[] { "Modern", "Classic" }); }
    }
}
