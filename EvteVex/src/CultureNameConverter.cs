using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EvteVex
{
    /// <summary>
    /// Offers the culture names in the designer and the settings grid. The list is not exclusive,
    /// so a typed Windows culture name is accepted too; PickerSettings.Validate checks it.
    /// </summary>
    public sealed class CultureNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => c.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray());
        }
    }
}
