using System.Linq;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;

namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>
        /// The user's bookmark keys (bound by hotkey files): "Toggle Bookmark N" and "Go To Bookmark N", N from 1 to 9.
        /// </summary>
        private static void RegisterBookmarkShortcuts()
        {
            for (int i = 1; i <= 9; i++)
            {
                int id = i;
                KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut($"Toggle Bookmark {id}", () => ToggleBookmark(id)));
                KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut($"Go To Bookmark {id}", () => GoToBookmark(id)));
            }
        }

        /// <summary>
        /// Sets bookmark _id on the place the editor in use gives (its set_bookmark: a code editor's caret line), or
        /// clears it when it is already there.
        /// </summary>
        public static void ToggleBookmark(int _id)
        {
            if (Command.execute("set_bookmark") is Bookmark bookmark)
                BookmarkManager.SetBookmark(_id, bookmark);
        }

        /// <summary>Opens the code document of bookmark _id at its line.</summary>
        public static void GoToBookmark(int _id)
        {
            if (BookmarkManager.Bookmarks.FirstOrDefault(_b => _b._id == _id) is Document2Bookmark bookmark)
                Command.execute("ce_open_document", bookmark.Link.Resource, bookmark.Line, 0);
        }
    }
}
