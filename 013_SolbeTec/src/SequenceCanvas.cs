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
       
    }
    // IWindowInterface (the editor window a sequence tag or extension works in) is the window manager's interface,
    // declared with the GUI toolkit stand-in (stubs/Gui/SolbeTec/IWindowInterface.cs).
}
