using System;
using System.Collections.Generic;
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>The IDE's bookmarks (IDE.BookmarkManager).</summary>
    public interface IBookmarkManager
    {
        event Action OnBookmarksChanged;

        IReadOnlyList<Bookmark> Bookmarks { get; }

        /// <summary>Sets bookmark _id on the place _bookmark marks; the same place again clears it.</summary>
        void SetBookmark(int _id, Bookmark _bookmark);

        void ClearBookmark(int _id);

        /// <summary>The bookmarks on the code documents of the resource (or its sub-resources).</summary>
        List<Document2Bookmark> GetDocument2Bookmarks(ResourceBase _resource);

        /// <summary>Keeps the resource's bookmarks on their lines when lines startLine..endLine are replaced by the text.</summary>
        void UpdateDocument2(ResourceBase _resource, int _startLine, int _endLine, string _text);

        /// <summary>The bookmarks of the kind that _match picks mark the window again (it was opened anew).</summary>
        void ApplyActiveBookmarks<T>(GUI.GUIBase _window, Func<T, bool> _match) where T : Bookmark;
    }
}
