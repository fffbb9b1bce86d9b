// Stands in for the OS layer's drag-and-drop event kinds (Core.CoreOS.System.eOSDndEventType) and the
// handler of an OS file drop.
namespace Core.CoreOS.System
{
    public enum eOSDndEventType
    {
        Enter,
        Leave,
        FilesDropped,
    }

    public delegate void OSDndEvent(eOSDndEventType _type, float _mousex, float _mousey, IReadOnlyList<string> _filenames);
}
