/*
 * Offers a pair of radio buttons for "Modern" or "Classic" and exposes the choice as a string
 * Value; any value other than exactly "Classic" selects Modern. Changed fires when a button
 * becomes checked, whether by the user or by the setter. Its handlers are attached after the
 * initial Value is set, so construction raises nothing.
 */
using System;
using System.Windows.Forms;

namespace DaldaNix
{
    internal sealed class StyleChoice : FlowLayoutPanel
    {
        readonly RadioButton modern = new RadioButton { Text = "Modern", AutoSize = true };
        readonly RadioButton classic = new RadioButton { Text = "Classic", AutoSize = true };
        internal event Action Changed;
        internal string Value
        {
            get { return classic.Checked ? "Classic" : "Modern"; }
            set { classic.Checked = value == "Classic"; modern.Checked = !classic.Checked; }
        }
        internal StyleChoice(string value)
        {
            Name = "Style";
            AutoSize = true;
            WrapContents = false;
            Controls.AddRange(new Control[] { modern, classic });
            Value = value;
            modern.CheckedChanged += (s, e) => { if (modern.Checked && Changed != null) Changed(); };
            classic.CheckedChanged += (s, e) => { if (classic.Checked && Changed != null) Changed(); };
        }
    }
}
