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
    public partial class ContextMenu {
       
    }
    /// <summary>
    /// Creates an image reference
    /// </summary>
    public partial class ImageRef {
       
    }
    /// <summary>
    /// The editor window a sequence tag or extension works in
    /// </summary>
    public partial interface IWindowInterface {
    }
}
