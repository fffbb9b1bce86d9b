using System.Collections.Generic;
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Messages
{
    /// <summary>
    /// Requests waiting to be sent to the game, first in first out; a request already waiting is
    /// not queued twice.
    /// </summary>
    internal class FetchList
    {
        private readonly List<SFetchData> m_items = new List<SFetchData>();

        public int Count => m_items.Count;

        public void AddItem(SFetchData _item)
        {
            if (!m_items.Contains(_item))
                m_items.Add(_item);
        }

        public bool RemoveFirstItem(ref SFetchData _item)
        {
            if (m_items.Count == 0)
                return false;
            _item = m_items[0];
            m_items.RemoveAt(0);
            return true;
        }
    }
}
