namespace SolbeTec.Resources.Prefabs
{
    /// <summary>
    /// How a link into a prefab library is written: the path of a name/path link starts with '@' and the library's
    /// package ID and version, then the resource's path inside that library, e.g.
    /// "@com.dinosaurs-1.0/sprites/spr_rex/spr_rex.yy". Links inside one project keep their plain relative path.
    /// </summary>
    public static class PrefabLink
    {
        public const char Marker = '@';

        public static string MakePath(string _packageIdAndVersion, string _relPath) => Marker + _packageIdAndVersion + "/" + _relPath;

        public static bool IsPrefabPath(string _path) => !string.IsNullOrEmpty(_path) && _path[0] == Marker && _path.IndexOf('/') > 1;

        /// <summary>Splits "@pkg-1.0/rel/path.yy" into "pkg-1.0" and "rel/path.yy"; false for a plain path.</summary>
        public static bool TryParse(string _path, out string _packageIdAndVersion, out string _relPath)
        {
            _packageIdAndVersion = null;
            _relPath = _path;
            if (!IsPrefabPath(_path)) return false;
            int slash = _path.IndexOf('/');
            _packageIdAndVersion = _path.Substring(1, slash - 1);
            _relPath = _path.Substring(slash + 1);
            return true;
        }
    }
}
