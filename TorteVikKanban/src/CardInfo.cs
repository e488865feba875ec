using System;
using System.Runtime.InteropServices;

namespace TorteVikKanban
{
    /// <summary>
    /// Read-only snapshot of one card, taken when it is built; later changes to the card are not
    /// reflected here.
    /// </summary>
    [ComVisible(true)]
    [Guid("F9FBF3EB-6E06-4351-9C9C-6203180621F3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ICardInfo))]
    public sealed class CardInfo : ICardInfo
    {
        public string Key { get; private set; }
        public string ColumnKey { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public string Badge { get; private set; }
        public string Data { get; private set; }

        internal CardInfo(string key, string columnKey, string title, string detail, string badge, string data)
        {
            Key = key; ColumnKey = columnKey; Title = title; Detail = detail; Badge = badge; Data = data;
        }
    }
}
