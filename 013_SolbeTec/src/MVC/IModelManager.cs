/*
 * Creates, registers and releases ModelBase objects, tracking them by Guid, with a separate
 * creation path for undoable objects.
 */
namespace SolbeTec.MVC
{
    public interface IModelManager
    {
        T CreateObject<T>(string _name, params object[] _args)
            where T : ModelBase;

        T CreateUndoableObject<T>(string _name, params object[] _args) where T : ModelBase;

        void RegisterObject(ModelBase _model);

        bool ReleaseObject(System.Guid _modelID);

        bool IsObjectRegistered(System.Guid _modelId);
    }
}
