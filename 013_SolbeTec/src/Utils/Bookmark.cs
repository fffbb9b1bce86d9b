using System;
using SolbeTec.GUI;

namespace SolbeTec.Utils
{
    /// <summary>A place the user marked in an editor (no file declares it; written from its callers): the gadget and the module that made it.</summary>
    public class Bookmark
    {
        public GUIBase _gadget;
        public object _owner;

        public virtual string DisplayIcon => null;
    }

    /// <summary>Shows the bookmarks set in a window again (no file declares it; written from its callers).</summary>
    public interface IBookmarkManager
    {
        void ApplyActiveBookmarks<T>(GUIBase _window, Func<T, bool> _match) where T : Bookmark;
    }
}
