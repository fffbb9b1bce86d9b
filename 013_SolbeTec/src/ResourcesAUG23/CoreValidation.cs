/*
 * Checks and repairs names for resources, folders and files. DefaultNameValidator combines an
 * identifier-syntax check with a project-wide uniqueness check when the resource requires one.
 * Folder names are checked for path separators and against sibling folders in the parent
 * container.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolbeTec.ResourcesAUG23
{
    public static class CoreValidation {
        public static bool DefaultNameValidator(ResourceBase _resource, string _newName, bool _broadcast)
        {
            if (!IsValidVariableName(_newName)) {
                return false;
            }

            if (_resource.NameMustBeUnique()) {
                if (!ValidateResourceNameIsUnique(_resource, _newName)) {
                    return false;
                }
            }

            return true;
        }

        public static bool FolderNameValidator(ResourceBase _resource, string _name, bool _broadcast)
        {
            return ValidateFolderName(_resource, _name);
        }

        public static bool ValidateFolderName(ResourceBase _resource, string _name)
        {
            // If the parent is not an IResourceContainer, the cast yields null and only the
            // separator check applies.
            return CheckValidFolderName(_resource.parent as IResourceContainer, _name);
        }

        public static bool CheckValidFolderName(IResourceContainer con, string _name)
        {
            if (_name.Contains('/') || _name.Contains('\\')) {
                return false;
            }

            if (con != null) {
                // Sibling folders are compared by exact, case-sensitive name.
                object _takenFolder = con.GetResources(ContainerSorting.FoldersOnly).FirstOrDefault(_folderId => _folderId.name == _name);
                if (_takenFolder != null) {
                    return false;
                }
            }

            return true;
        }

        public static bool ValidateResourceNameIsUnique(ResourceBase _resource, string _name)
        {
            GMProject project = _resource.project;
            if (project != null) {
                // check this name isn't already in use.
                ResourceBase res = project.FindResourceByName(_name, _resource.GetType());
                // Finding the resource itself is allowed, so keeping the current name during a
                // rename passes.
                if (res != null && res != _resource) {
                    return false;
                }

                // extra instance specific rule
                // make sure it's unique within its room (so instance C# naming conventions work)
                if (_resource is GMRInstance) {
                    var instance = _resource as GMRInstance;

                    // Within a room the comparison ignores case, so 'Inst_A' clashes with an
                    // existing 'inst_a' there.
                    if (instance.OwnerRoom != null && instance.OwnerRoom.instanceCreationOrder.Find(_res => _name.Equals(_res.name, System.StringComparison.OrdinalIgnoreCase)
                    && _res != _resource) != null)
                        return false;
                }

            }

            return true;
        }

        public static bool IsValidVariableName(string _name)
        {
            if (string.IsNullOrEmpty(_name)) {
                return false;
            }

            // The name must start with an ASCII letter or underscore, followed by letters, digits
            // or underscores; for example 'player_2' passes and '2player' fails.
            Regex pattern = new Regex("^[a-zA-Z_][a-zA-Z0-9_]*$");
            return pattern.IsMatch(_name);
        }

        public static bool IsValidFilename(string _name)
        {
            if (string.IsNullOrEmpty(_name)) {
                return false;
            }

            // Uses the platform's invalid file name characters, so the result can differ between
            // operating systems.
            return -1 == _name.IndexOfAny(Path.GetInvalidFileNameChars());
        }

        public static string MakeValidVariableName(string _name)
        {
            if (IsValidVariableName(_name)) {
                return _name;
            } else {
                // A leading digit gets an underscore prefix before the character pass; for example
                // '9 lives' becomes '_9 lives', then '_9_lives' once the space is replaced. An
                // empty name comes back empty.
                if (Regex.IsMatch(_name, "^[0-9]")) {
                    _name = "_" + _name;
                }

                string _result = "";
                foreach (char _c in _name) {
                    // char.IsDigit also accepts non-ASCII digits, so those are kept, while any
                    // letter outside A–Z and a–z becomes an underscore.
                    if (char.IsDigit(_c) || (char.ToLower(_c) >= 'a' && char.ToLower(_c) <= 'z') || _c == '_') {
                        _result += _c;
                    } else {
                        _result += "_";
                    }
                }
                return _result;
            }
        }
    }
}
