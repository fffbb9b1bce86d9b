namespace SolbeTec.MVC.Sequences
{
    /// <summary>
    /// Callback type reporting that the gizmo for an int key was turned on or off.
    /// </summary>
    public delegate void SequenceGizmoToggled(int _key, bool _enabled);
}
