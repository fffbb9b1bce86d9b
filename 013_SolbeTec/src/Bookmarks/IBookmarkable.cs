namespace SolbeTec
{
    /// <summary>A view the user can set a bookmark in: MakeBookmark marks where it is.</summary>
    public interface IBookmarkable
    {
        Bookmark MakeBookmark();
    }
}
