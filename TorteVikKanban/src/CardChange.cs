using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// A proposed card move with its planned position. It lands unless a ChangeRequested handler
    /// calls Reject(reason); Accept() approves it again. The last call wins.
    /// </summary>
    [ComVisible(true)]
    [Guid("3FABED82-3204-4DAA-B013-7945BF6F6FF5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ICardChange))]
    public sealed class CardChange : ICardChange, ICardPlacement
    {
        public string CardKey { get; private set; }
        public string BeforeColumnKey { get; private set; }
        public string AfterColumnKey { get; private set; }
        public int BeforeIndex { get; private set; }
        public int AfterIndex { get; private set; }
        /// <summary>The card the moved card goes before; empty when it goes last.</summary>
        public string BeforeCardKey { get; private set; }
        /// <summary>True when the card stays in its column and only its position changes.</summary>
        public bool IsReorder { get { return BeforeColumnKey == AfterColumnKey; } }
        public bool Accepted { get; private set; }
        public string Reason { get; private set; }

        internal CardChange(string cardKey, string beforeColumnKey, int beforeIndex, string afterColumnKey, int afterIndex, string beforeCardKey)
        {
            CardKey = cardKey; BeforeColumnKey = beforeColumnKey; BeforeIndex = beforeIndex;
            AfterColumnKey = afterColumnKey; AfterIndex = afterIndex; BeforeCardKey = beforeCardKey;
            Accepted = true; Reason = "";
        }

        public void Accept() { Accepted = true; Reason = ""; }
        public void Reject(string reason) { Accepted = false; Reason = reason ?? ""; }
    }
}
