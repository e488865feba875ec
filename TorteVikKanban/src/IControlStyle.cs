/*
 * Exposes a single readable and writable Style string to COM clients through a dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>Style-only dispatch interface.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("79cb9ffd-5cef-44fa-b5e5-11eb0595cb6e")]
    public interface IControlStyle
    {
        [DispId(1)] string Style { get; set; }
    }
}
