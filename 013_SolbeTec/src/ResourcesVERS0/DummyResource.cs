/*
 * Records the path a resource is loaded from and reports it as its hosted file, while giving no
 * path or directory of its own; the base class handles the rest of loading.
 */
namespace SolbeTec.Resources
{
    /// <summary>
    /// A dummy resource that we can host random files in our project with.
    /// </summary>
    public class DummyResource : ResourceBase
    {
        private string originalPath = null;
        public string originalType = null;

        public override string GetPath(string _name = null)
		{
			return string.Empty;
		}

		public override bool HasOwnDirectory()
		{
			return false;
		}

        public override string GetHostedFilePath()
        {
            return originalPath;
        }

        public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            // Set before base.Load so GetHostedFilePath returns this path during and after
            // loading.
            originalPath = _path;
            loadedVersion = version;
            base.Load(_path, _onSuccess, _onUpdate, _onFailed);
        }
    }
}
