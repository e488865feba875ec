using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// A proposed card move.  A handler may call Reject(reason) to veto it,
    /// or Accept() to approve it.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("4F01708F-F3DC-4813-9244-AC590F7F4351")]
    public interface ICardChange
    {
        /// <summary>
        /// DispIds are the automation contract; late-bound callers bind by these numbers, so
        /// renumbering or reusing one breaks existing hosts.
        /// </summary>
        [DispId(1)] string CardKey { get; }
        [DispId(2)] string BeforeColumnKey { get; }
        [DispId(3)] string AfterColumnKey { get; }
        [DispId(4)] bool Accepted { get; }
        [DispId(5)] void Accept();
        [DispId(6)] void Reject(string reason);
        [DispId(7)] string Reason { get; }
    }
}
