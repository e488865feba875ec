using System; using System.Collections; using System.Collections.Generic; using System.Diagnostics; using System.Drawing; using System.Drawing.Drawing2D; using System.Globalization; using System.IO; using System.Reflection; using System.Runtime.InteropServices; using System.Security.Cryptography; using System.Text; using System.Text.RegularExpressions; using System.Threading; using System.Windows.Forms; using System.Xml.Serialization;
namespace EvteVex {
 /// <summary>
 /// Wraps a raw window handle so it can be passed where WinForms expects an IWin32Window owner; it
 /// holds only the handle and owns nothing.
 /// </summary>
 internal sealed class NativeWindowOwner:IWin32Window{
  public NativeWindowOwner(IntPtr handle){Handle=handle;}
  public IntPtr Handle{get;}
 }
}
