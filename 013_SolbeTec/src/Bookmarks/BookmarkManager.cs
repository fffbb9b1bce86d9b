/*
 * Keeps at most one bookmark per number in an unordered list and raises OnBookmarksChanged after
 * each change. Setting the same place again under a number clears it. UpdateDocument2 shifts
 * document bookmarks as lines are inserted or deleted, so they follow edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>The IDE's numbered bookmarks: one place per number.</summary>
    public class BookmarkManager : IBookmarkManager
    {
        private readonly List<Bookmark> m_bookmarks = new List<Bookmark>();

        public event Action OnBookmarksChanged;

        /// <summary>
        /// Sorted by number into a new list on every read, so callers get a snapshot that later
        /// changes do not alter.
        /// </summary>
        public IReadOnlyList<Bookmark> Bookmarks => m_bookmarks.OrderBy(b => b._id).ToList();

        public void SetBookmark(int _id, Bookmark _bookmark)
        {
            if (_bookmark == null)
                return;
            var existing = m_bookmarks.FirstOrDefault(b => b._id == _id);
            m_bookmarks.RemoveAll(b => b._id == _id);
            // Toggle: if the number already held this same place, the bookmark is only removed;
            // any other bookmark replaces it.
            if (existing == null || !existing.SamePlace(_bookmark))
            {
                _bookmark._id = _id;
                m_bookmarks.Add(_bookmark);
            }
            OnBookmarksChanged?.Invoke();
        }

        public void ApplyActiveBookmarks<T>(GUI.GUIBase _window, Func<T, bool> _match) where T : Bookmark
        {
            foreach (var bookmark in m_bookmarks.OfType<T>().Where(b => _match == null || _match(b)))
                bookmark._gadget = _window;
        }

        public void ClearBookmark(int _id)
        {
            if (m_bookmarks.RemoveAll(b => b._id == _id) > 0)
                OnBookmarksChanged?.Invoke();
        }

        public List<Document2Bookmark> GetDocument2Bookmarks(ResourceBase _resource)
        {
            return m_bookmarks.OfType<Document2Bookmark>().Where(b => b.Link?.Resource == _resource || b.Link?.Resource?.parent == _resource).OrderBy(b => b.Line).ToList();
        }

        public void UpdateDocument2(ResourceBase _resource, int _startLine, int _endLine, string _text)
        {
            // A whole-document change (-1) keeps the lines as they are.
            if (_startLine < 0 || _endLine < 0)
                return;
            int delta = (_text ?? string.Empty).Count(c => c == '\n') - (_endLine - _startLine);
            if (delta == 0)
                return;
            bool changed = false;
            foreach (var bookmark in m_bookmarks.OfType<Document2Bookmark>().Where(b => b.Link?.Resource == _resource && b.Line > _startLine))
            {
                // Clamped so a bookmark inside deleted lines lands on the edit's first line
                // instead of before it.
                bookmark.Line = Math.Max(_startLine, bookmark.Line + delta);
                changed = true;
            }
            if (changed)
                OnBookmarksChanged?.Invoke();
        }
    }
}
