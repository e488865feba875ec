/*
 * Wraps a raw window handle so WinForms APIs accept it as owner.
 */
using System;
using System.Windows.Forms;
namespace EvteVex {
 internal sealed class NativeWindowOwner:IWin32Window{
  public NativeWindowOwner(IntPtr handle){Handle=handle;}
  public IntPtr Handle{get;}
 }
}
