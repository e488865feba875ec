/*
 * Converts between DateTime values and picker text, driven by the settings' mode, date format and
 * culture. Format and Parse build the same pattern, so text written by Format can be read back by
 * Parse, and the range methods split or join two such texts. Parse normalizes each value to its
 * mode and then checks it against the allowed date range.
 */
using System;
using System.Globalization;
namespace EvteVex {
 internal static class Dates{
  internal static string NormalizeFormat(string value){
   if(String.IsNullOrWhiteSpace(value))throw new ArgumentException("A date format is required.");
   // Dutch year letters are mapped to the .NET ones, so "dd-mm-jjjj" becomes "dd-MM-yyyy". Because
   // every lowercase "mm" becomes month here, callers must append " HH:mm" only after this call.
   return value.Replace("jjjj","yyyy").Replace("mm","MM");
  }
  internal static DateTime Monday(DateTime d){return d.Date.AddDays(-(((int)d.DayOfWeek+6)%7));}
  /// <summary>
  /// Moves to the Thursday of the same Monday-based week, and that Thursday's day of year fixes the
  /// week number. A Monday whose Thursday is 1 January therefore gets week 1 of the new year.
  /// </summary>
  internal static int IsoWeek(DateTime d){DateTime t=d.Date.AddDays(3-(((int)d.DayOfWeek+6)%7));return 1+(t.DayOfYear-1)/7;}
  internal static DateTime Normalize(DateTime value,PickerMode mode){
   switch(mode){case PickerMode.Date:return value.Date;case PickerMode.DateRange:return value.Date;case PickerMode.Time:return new DateTime(1899,12,30).Add(value.TimeOfDay);default:return new DateTime(value.Year,value.Month,value.Day,value.Hour,value.Minute,0);}
  }
  internal static string FormatRange(DateTime?start,DateTime?end,PickerSettings s){
   if(start==null)return "";if(end==null||start.Value==end.Value)return Format(start,s);return Format(start,s)+" – "+Format(end,s);
  }
  internal static bool ParseRange(string text,PickerSettings s,out DateTime?start,out DateTime?end){
   start=end=null;if(String.IsNullOrWhiteSpace(text))return s.AllowNull;
   // Three or more pieces fail. A single piece is read as a one-day range whose end equals its
   // start.
   string[]parts=text.Split(new[]{" – "," - "," to "},StringSplitOptions.None);
   if(parts.Length==1){if(!Parse(text,s,out start)||start==null)return false;end=start;return true;}
   if(parts.Length==2&&Parse(parts[0],s,out start)&&Parse(parts[1],s,out end)&&start!=null&&end!=null)return start<=end;
   return false;
  }
  internal static bool ShiftRange(DateTime start,DateTime end,int periods,PickerSettings s,out DateTime nextStart,out DateTime nextEnd){
   // The span counts both ends, so a seven-day range shifted by -1 moves back 7 days. The day cap
   // keeps days times ticks-per-day within long range, and the min/max check keeps new DateTime
   // from throwing.
   nextStart=start;nextEnd=end;long days=((end.Date-start.Date).Days+1L)*periods;
   if(days>3652058||days<-3652058)return false;
   long first=start.Ticks+days*864000000000L,last=end.Ticks+days*864000000000L;
   if(first<s.MinDate.Date.Ticks||last>s.MaxDate.Date.Ticks)return false;
   nextStart=new DateTime(first);nextEnd=new DateTime(last);return true;
  }
  internal static string Format(DateTime?value,PickerSettings s){
   if(value==null)return "";
   string f=s.Mode==PickerMode.Time?"HH:mm":NormalizeFormat(s.DateFormat)+(s.Mode==PickerMode.DateTime?" HH:mm":"");
   return value.Value.ToString(f,CultureInfo.GetCultureInfo(s.CultureName));
  }
  internal static bool Parse(string text,PickerSettings s,out DateTime?value){
   value=null;if(String.IsNullOrWhiteSpace(text))return s.AllowNull;
   string f=s.Mode==PickerMode.Time?"HH:mm":NormalizeFormat(s.DateFormat)+(s.Mode==PickerMode.DateTime?" HH:mm":"");
   DateTime dt;if(!DateTime.TryParseExact(text.Trim(),f,CultureInfo.GetCultureInfo(s.CultureName),DateTimeStyles.None,out dt))return false;
   dt=Normalize(dt,s.Mode);if(!Allowed(dt,s))return false;value=dt;return true;
  }
  internal static bool Allowed(DateTime d,PickerSettings s){return s.Mode==PickerMode.Time||(d.Date>=s.MinDate.Date&&d.Date<=s.MaxDate.Date);}
 }
}
