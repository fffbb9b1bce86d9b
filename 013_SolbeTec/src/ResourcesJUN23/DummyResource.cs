/*
 * Resource with no path or directory of its own that remembers the path it was loaded from and
 * returns it as its hosted file path.
 */
using System;
using System.Runtime.CompilerServices;
namespace SolbeTec.ResourcesJUN23
{
	public class DummyResource : ResourceBase
	{
		private string originalPath = null;
		public string originalType = null;
		public override string GetPath( string _name = null )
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

		public override void Load( String _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed )
		{
			originalPath = _path;
			// loadedVersion is set to the current version before base loading continues.
			loadedVersion = version;

			base.Load( _path, _onSuccess, _onUpdate, _onFailed );
		}
	}
}
