/*
 * A track tag with localised name, description and icon, a numeric type id, deep cloning, a
 * multiselection check, and an edit step with a completion callback.
 */
namespace SolbeTec.MVC.Sequences
{
    public interface ITag
    {
        string LocalisedName { get; }
        string LocalisedDescription { get; }
        string Icon { get; }
        bool Vectorized { get; }

        int UniqueTagTypeId { get; }

        ITag DeepClone();

        bool CanApplyToMultiselection(System.Collections.Generic.IEnumerable<MVCFormat.GMBaseTrack_Controller> _tracks);

        void BeginEdit(IWindowInterface _interface, MVCFormat.GMBaseTrack_Controller[] _tracks, EmptyCallback setupComplete);
    }
}
