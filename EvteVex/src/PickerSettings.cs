/*
 * Holds one picker's options, checks them as a whole, and stores fonts and colour overrides in
 * forms that serialize simply. Each colour property is a view over a nullable OLE int. When that
 * int is null, the colour falls back to the current theme's palette, and assigning Theme clears
 * every override. Validate must run before the settings are used: it reads both fonts, normalizes
 * the style, and rejects unknown enums, bad date limits, unlisted or non-Gregorian cultures, and
 * date formats that do not round-trip. Copy gives an independent copy, because every field is a
 * value type or a string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;
namespace EvteVex {
 /// <summary>
 /// Lists "Modern" and "Classic" in the property grid. Because the list is exclusive, the grid
 /// offers only these two values.
 /// </summary>
 public sealed class PickerStyleConverter:StringConverter{
  public override bool GetStandardValuesSupported(ITypeDescriptorContext c){return true;}
  public override bool GetStandardValuesExclusive(ITypeDescriptorContext c){return true;}
  public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext c){return new TypeConverter.StandardValuesCollection(new[]{"Modern","Classic"});}
 }
 public sealed class PickerSettings {
  private PickerTheme theme;
  /// <summary>
  /// Classic is stored as Turquoise. Every assignment, even one with the same value, wipes the
  /// colour overrides, so anything that sets Theme after the overrides loses them.
  /// </summary>
  [Browsable(false)][Category("Appearance")][DefaultValue(PickerTheme.Turquoise)] public PickerTheme Theme{get{return theme;}set{theme=value==PickerTheme.Classic?PickerTheme.Turquoise:value;ResetThemeColors();}}
  [Browsable(false)][Category("Appearance")][DefaultValue("Modern")][TypeConverter(typeof(PickerStyleConverter))] public string PickerStyle {get;set;}="Modern";
  /// <summary>
  /// Validate rejects every value except 1.
  /// </summary>
  [Browsable(false)] public int Version {get;set;}=1;
  [Category("Input")][DefaultValue(PickerMode.Date)] public PickerMode Mode {get;set;}
  [Category("Input")][DefaultValue("dd-MM-yyyy")][Description("For example dd-MM-yyyy, yyyy-MM-dd or MM/dd/yyyy. Dutch dd-mm-jjjj is also accepted.")] public string DateFormat {get;set;}="dd-MM-yyyy";
  [Category("Input")][DefaultValue("en-GB")][TypeConverter(typeof(CultureNameConverter))][Description("Choose a culture or type a Windows culture name, for example nl-NL or en-GB.")] public string CultureName {get;set;}="en-GB";
  [Category("Calendar")][DefaultValue(false)][Description("Show years newest first.")] public bool YearsDescending{get;set;}
  /// <summary>
  /// Stores the AccentColor override as an OLE colour, which keeps no alpha. This is why the colour
  /// setters accept only opaque colours. The same pattern repeats for the other eight colours
  /// below.
  /// </summary>
  [Browsable(false)] public int? AccentOverride{get;set;}
  /// <summary>
  /// XmlIgnore leaves only the int override to be persisted. The getter returns the theme's colour
  /// whenever no override is set.
  /// </summary>
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color AccentColor{get{return AccentOverride.HasValue?ColorTranslator.FromOle(AccentOverride.Value):Palette.Default(this).Accent;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");AccentOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? SelectionOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color SelectionColor{get{return SelectionOverride.HasValue?ColorTranslator.FromOle(SelectionOverride.Value):Palette.Default(this).Soft;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");SelectionOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? HeaderOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color HeaderColor{get{return HeaderOverride.HasValue?ColorTranslator.FromOle(HeaderOverride.Value):Palette.Default(this).Header;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");HeaderOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? TextOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color TextColor{get{return TextOverride.HasValue?ColorTranslator.FromOle(TextOverride.Value):Palette.Default(this).Ink;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");TextOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? BorderOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color BorderColor{get{return BorderOverride.HasValue?ColorTranslator.FromOle(BorderOverride.Value):Palette.Default(this).Edge;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");BorderOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? MutedOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color MutedColor{get{return MutedOverride.HasValue?ColorTranslator.FromOle(MutedOverride.Value):Palette.Default(this).Muted;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");MutedOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? SidebarOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color SidebarColor{get{return SidebarOverride.HasValue?ColorTranslator.FromOle(SidebarOverride.Value):Palette.Default(this).Rail;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");SidebarOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? BackgroundOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color BackgroundColor{get{return BackgroundOverride.HasValue?ColorTranslator.FromOle(BackgroundOverride.Value):Palette.Default(this).Background;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");BackgroundOverride=ColorTranslator.ToOle(value);}}
  [Browsable(false)] public int? SelectedTextOverride{get;set;}
  [XmlIgnore][Category("Colors")][Description("Overrides this control only. Reset theme colors restores the original palette.")] public Color SelectedTextColor{get{return SelectedTextOverride.HasValue?ColorTranslator.FromOle(SelectedTextOverride.Value):Palette.Default(this).SelectedText;}set{if(value.IsEmpty||value.A!=255)throw new ArgumentException("Choose an opaque color.");SelectedTextOverride=ColorTranslator.ToOle(value);}}
  /// <summary>
  /// Sets all nine overrides back to null, so every colour getter returns the theme palette again.
  /// </summary>
  public void ResetThemeColors(){AccentOverride=SelectionOverride=HeaderOverride=TextOverride=BorderOverride=MutedOverride=SidebarOverride=BackgroundOverride=SelectedTextOverride=null;}
  /// <summary>
  /// Gives a shallow copy. This is enough because every field is a value type or an immutable
  /// string.
  /// </summary>
  internal PickerSettings Copy(){return (PickerSettings)MemberwiseClone();}
  internal void Validate(){
   // Each font is read only to prove that it parses and is within range, then disposed at once. A
   // failure throws ArgumentException with the size message.
   using(Font input=ReadFont(false)){}
   using(Font popup=ReadFont(true)){}
   // Validate changes state here as well as checking it.
   PickerStyle=DatePickerControl.NormalizePickerStyle(PickerStyle);
   if(Version!=1)throw new ArgumentException("Unsupported settings version.");
   if(!Enum.IsDefined(typeof(PickerTheme),Theme)||!Enum.IsDefined(typeof(PickerMode),Mode))throw new ArgumentException("Unknown theme or mode.");
   if(MinuteStep<1||MinuteStep>30)throw new ArgumentException("MinuteStep must be between 1 and 30.");
   // Only the date parts are compared, so times on MinDate or MaxDate are ignored.
   if(MinDate.Date<new DateTime(100,1,1)||MaxDate.Date>new DateTime(9998,12,31)||MinDate.Date>MaxDate.Date)throw new ArgumentException("Invalid minimum or maximum date (years 100–9998).");
   if(String.IsNullOrWhiteSpace(CultureName))throw new ArgumentException("A culture name is required.");
   CultureInfo info;
   // GetCultureInfo can accept names that are not in the enumerated list, so the case-insensitive
   // search that follows is a second, stricter check.
   try{info=CultureInfo.GetCultureInfo(CultureName);}catch(CultureNotFoundException){throw new ArgumentException("Unknown CultureName. Choose a value from the list or enter a valid culture such as nl-NL or en-GB.");}
   if(Array.Find(CultureInfo.GetCultures(CultureTypes.AllCultures),c=>String.Equals(c.Name,CultureName,StringComparison.OrdinalIgnoreCase))==null)throw new ArgumentException("Unknown CultureName. Choose a listed Windows culture, for example nl-NL or en-GB.");
   if(!(info.DateTimeFormat.Calendar is GregorianCalendar))throw new ArgumentException("This picker requires a culture using the Gregorian calendar.");
   string format=Dates.NormalizeFormat(DateFormat);
   // The length and token checks run on the normalized format, so Dutch input like "dd-mm-jjjj"
   // passes as "dd-MM-yyyy".
   if(format.Length>64||!format.Contains("yyyy")||!format.Contains("MM")||!format.Contains("dd"))throw new ArgumentException("Use a complete date format, for example dd-MM-yyyy.");
   DateTime probe=new DateTime(2026,11,23);DateTime parsed;
   // A fixed probe date is formatted and parsed back with the same culture. Any format whose
   // output fails to parse, or parses to a different value, is rejected.
   if(!DateTime.TryParseExact(probe.ToString(format,info),format,info,DateTimeStyles.None,out parsed)||parsed!=probe)throw new ArgumentException("The date format must contain only a complete date.");
  }
  /// <summary>
  /// Converts the stored invariant font string. The caller owns the returned Font and must dispose
  /// it. Parse failures and size failures both end in the same size message.
  /// </summary>
  internal Font ReadFont(bool popup){
   try{Font f=(Font)new FontConverter().ConvertFromInvariantString(popup?PopupFontData:InputFontData);
    // The out-of-range font is disposed before throwing, so no GDI handle is left open.
    if(f==null||f.SizeInPoints<7||f.SizeInPoints>(popup?16:20)){ if(f!=null)f.Dispose();throw new ArgumentException();}
    return f;
   }catch(Exception e) when(e is ArgumentException||e is NotSupportedException||e is FormatException){throw new ArgumentException(popup?"Calendar font must be between 7 and 16 pt.":"Input font must be between 7 and 20 pt.");}
  }
  internal void WriteFont(bool popup,Font font){
   // Rounds to the nearest half point, then clamps. For example, 10.3 pt gives 20.6, which rounds
   // to 21 and becomes 10.5 pt. Math.Round rounds halves to even, so 10.25 pt gives 20.5, which
   // rounds to 20 and becomes 10 pt. A 25 pt input font becomes 20 pt, and a popup font becomes 16
   // pt.
   float size=Math.Max(7,Math.Min(popup?16:20,(float)Math.Round(font.SizeInPoints*2)/2));
   // Only the temporary normalized font is disposed. The caller's font is left untouched.
   string data; using(Font normalized=new Font(font.FontFamily,size,font.Style,GraphicsUnit.Point))data=new FontConverter().ConvertToInvariantString(normalized);
   if(popup)PopupFontData=data;else InputFontData=data;
  }
  internal string InputFontData{get;set;}="Segoe UI, 10pt";
  internal string PopupFontData{get;set;}="Segoe UI, 10pt";
  [Category("Calendar")][DefaultValue(true)] public bool ShowWeekNumbers{get;set;}=true;
  [Category("Calendar")][DefaultValue(true)] public bool ShowShortcuts{get;set;}=true;
  [Category("Input")][DefaultValue(true)] public bool AllowNull{get;set;}=true;
  /// <summary>
  /// Validate limits this to the range 1 to 30.
  /// </summary>
  [Category("Input")][DefaultValue(5)][Description("Minutes between suggestions. Typed input can use any minute.")] public int MinuteStep{get;set;}=5;
  /// <summary>
  /// The default equals Validate's lowest allowed date. With no DefaultValue attribute, the
  /// property grid always treats this value as changed.
  /// </summary>
  [Category("Input")] public DateTime MinDate{get;set;}=new DateTime(100,1,1);
  [Category("Input")] public DateTime MaxDate{get;set;}=new DateTime(9998,12,31);
 }
}
