/*
 * Stands in as a resource that has no path or directory of its own. GetPath returns an empty
 * string, and Load records the path it was given so that GetHostedFilePath can hand it back later.
 */
namespace SolbeTec.ResourcesLTS22
{
    public class DummyResource : ResourceBase
    {
        #region Variables

        private string  originalPath;
        public string   originalType;

        #endregion

        #region Accessors

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }

        /// <summary>
        /// Since the DummyResource doesn't really have a path, it needs to know its hosted file path.
        /// </summary>
        public override string GetHostedFilePath()
        {
            return originalPath;
        }

        #endregion

        #region Operations

        public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            originalPath = _path;
            // Sets loadedVersion to the current version before the base load runs, so the loaded
            // data is treated as already at this type's version.
            loadedVersion = version;
            base.Load(_path, _onSuccess, _onUpdate, _onFailed);
        }

        #endregion
    }
}
