namespace SolbeTec {
    /// <summary>
    /// Represents an editor key in the sequence dope sheet
    /// </summary>
    public class SequenceDopeSheetKey {
    }
    /// <summary>
    /// Represents the sequence dope sheet
    /// </summary>
    public class SequenceDopeSheet {
       
    }
    /// <summary>
    /// Represent an item on the sequence canvas
    /// </summary>
    public class CanvasItem {
        
    }
    /// <summary>
    /// Estbalishes the Sequence Canvas
    /// </summary>
    public class SequenceCanvas {
        
    }
    /// <summary>
    /// Creates a context menu
    /// </summary>
    public class ContextMenu {
       
    }
    /// <summary>
    /// Creates an image reference
    /// </summary>
    public class ImageRef {
        public string Name { get; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        /// <summary>The pixels, one 32-bit value each, in row order.</summary>
        public uint[] Raw { get; private set; }
        /// <summary>The holders of the image; it is released when the last lets go.</summary>
        public int RefCount { get; private set; }

        public ImageRef(string _name, bool _mipmapped = false, bool _filtered = false) {
            Name = _name;
        }

        /// <summary>Replaces the image's size and pixels (_region: the part changed, null for all).</summary>
        public void UpdateData(uint _width, uint _height, uint[] _pixels, object _region) {
            width = _width;
            height = _height;
            Raw = _pixels;
        }

        public void IncRefCount() => RefCount++;

        public void DecRefCount() {
            if (--RefCount <= 0)
                Raw = null;
        }
    }
    /// <summary>
    /// The editor window a sequence tag or extension works in
    /// </summary>
    public partial interface IWindowInterface {
    }
}
