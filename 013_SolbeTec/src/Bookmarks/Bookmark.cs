namespace SolbeTec
{
    /// <summary>A place the user marked with a numbered bookmark (0 to 9), to go back to.</summary>
    public class Bookmark
    {
        public int _id;
        /// <summary>The gadget marked, and the module that set the bookmark.</summary>
        public GUI.GUIBase _gadget;
        public object _owner;

        /// <summary>The icon shown beside the bookmark (an image file of the IDE's; none by default).</summary>
        public virtual string DisplayIcon => null;

        /// <summary>Whether the bookmark marks the same place as another.</summary>
        public virtual bool SamePlace(Bookmark _other) => ReferenceEquals(this, _other);
    }
}
