/*
 * Holds font settings in which each property is either set locally or inherited. A read takes the
 * local value, then the linked preset, then the owner-supplied fallback, and finally a built-in
 * default. Each setter validates, stores locally and calls changed. Linking clears local values so
 * the preset shows through.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ResourceScheduler {
    [Guid("3F780FE1-4DE7-4BCF-9422-8DD4DDE76189"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IPlannerTextStyle)), TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class PlannerTextStyle : IPlannerTextStyle {
        internal readonly PlannerControl Owner;
        readonly Action changed;
        readonly Func<PlannerTextStyle> fallback;
        PlannerTextStyle linked;
        string name; float? size; int? color; bool? bold, italic, underline;
        internal PlannerTextStyle(PlannerControl owner, Action changed, Func<PlannerTextStyle> fallback = null) { Owner = owner; this.changed = changed; this.fallback = fallback; }
        /// <summary>
        /// linked wins over fallback, and fallback is a function, so the owner's current default
        /// font is looked up on every read.
        /// </summary>
        PlannerTextStyle Parent { get { return linked ?? (fallback == null ? null : fallback()); } }
        public string Name { get { return name ?? Parent?.Name ?? "Segoe UI"; } set { if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Specify a font name."); name = value; changed(); } }
        /// <summary>
        /// Example: with size unset, a linked preset of 12 gives 12, and with nothing linked and no
        /// fallback the result is 10. NaN, infinity or values outside 4–144 throw before anything
        /// is stored.
        /// </summary>
        public float Size { get { return size ?? (Parent?.Size ?? 10f); } set { if (float.IsNaN(value) || float.IsInfinity(value) || value < 4f || value > 144f) throw new ArgumentException("Font size must be between 4 and 144 points."); size = value; changed(); } }
        /// <summary>
        /// The value passes through ColorTranslator.FromOle before it is stored, so if that call
        /// throws the style is left unchanged.
        /// </summary>
        public int Color { get { return color ?? (Parent?.Color ?? 0); } set { ColorTranslator.FromOle(value); color = value; changed(); } }
        public bool Bold { get { return bold ?? (Parent?.Bold ?? false); } set { bold = value; changed(); } }
        public bool Italic { get { return italic ?? (Parent?.Italic ?? false); } set { italic = value; changed(); } }
        public bool Underline { get { return underline ?? (Parent?.Underline ?? false); } set { underline = value; changed(); } }
        public void Reset() { linked = null; name = null; size = null; color = null; bold = italic = underline = null; changed(); }
        internal void Link(PlannerTextStyle value) {
            if (value == null) { Reset(); return; }
            // Only preset styles of this same scheduler can be linked.
            if (!ReferenceEquals(value.Owner, Owner) || !Owner.IsPreset(value)) throw new ArgumentException("Use Font1 through Font5 from this scheduler.");
            linked = value; name = null; size = null; color = null; bold = italic = underline = null; changed();
        }
        /// <summary>
        /// Each call returns a new Font, which the caller owns and must dispose.
        /// </summary>
        internal Font CreateFont() { return new Font(Name, Size, (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | (Underline ? FontStyle.Underline : 0), GraphicsUnit.Point); }
        public override string ToString() { return Name + ", " + Size + " pt" + (Bold ? ", bold" : ""); }
    }
}
