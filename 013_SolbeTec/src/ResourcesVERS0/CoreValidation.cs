/*
 * Name rules for resources and folders. A resource name must be an ASCII identifier not starting
 * with a digit and, when the resource requires it, unique within its project. A folder name must
 * contain no slashes and must not repeat a sibling folder's name. MakeValidVariableName rewrites a
 * name to fit the identifier rule.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolbeTec.Resources
{
    public static class CoreValidation
    {
        public static bool DefaultNameValidator(ResourceBase _resource, string _newName, bool _broadcast)
        {
            if (IsValidVariableName(_newName) == false)
                return false;

            // Uniqueness is checked only when the resource demands it, and only after the format
            // check passes.
            if (_resource.NameMustBeUnique() && ValidateResourceNameIsUnique(_resource, _newName) == false)
            {
                return false;
            }

            return true;
        }

        public static bool FolderNameValidator(ResourceBase _resource, string _name, bool _broadcast)
        {
            return ValidateFolderName(_resource, _name);
        }

        public static bool ValidateFolderName(ResourceBase _resource, string _name)
        {
            // Siblings come from the resource's parent; a parent that is not a container skips the
            // duplicate check.
            return CheckValidFolderName(_resource.parent as IResourceContainer, _name);
        }

        public static bool CheckValidFolderName(IResourceContainer con, string _name)
        {

            if (_name.Contains('/') || _name.Contains('\\'))
                return false;

            if (con != null)
            {
                // Compared with ==, so names differing only in case may sit side by side.
                var folders = con.GetResources(ContainerSorting.FoldersOnly, false).FirstOrDefault(_folderId => _folderId.name == _name);
                if (folders != null)

                {
                    return false;

                }
            }
            return true;
        }

        public static bool ValidateResourceNameIsUnique(ResourceBase _resource, string _name)
        {
            // Unique name check stuff
            GMProject proj = _resource.project;
            if (proj != null)
            {
                var RetrievedRes = proj.FindResourceByName(_name, _resource.GetType());
                // Finding the resource itself is not a clash, so keeping the current name passes.
                if (RetrievedRes != null && RetrievedRes != _resource)
                {

                    return false;
                }

                // Room instances must also be unique, ignoring case, among the instances of their
                // own room.
                if (_resource is GMRInstance)
                {
                    GMRInstance ri = _resource as GMRInstance;
                    if (ri.OwnerRoom != null && ri.OwnerRoom.instanceCreationOrder.Find(_res => _name.Equals(_res.name, StringComparison.OrdinalIgnoreCase) && _res != _resource) != null)
                    {

                        return false;
                    }
                }
            }
            return true;
        }

        public static bool IsValidVariableName(string _name)
        {
            if (string.IsNullOrEmpty(_name))
                return false;
           
          
            // Letter or underscore first, then letters, digits or underscores, all ASCII. Example:
            // "_a1" passes, while "1a" and "a-b" fail.
            Regex regex = new Regex(@"^[a-zA-Z_][a-zA-Z0-9_]*$");
            return regex.IsMatch(_name);
        }

        public static bool IsValidFilename(string _name)
        {
            if (string.IsNullOrEmpty(_name))
                return false;
            return -1 == _name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Prefixes '_' when the name starts with a digit, then replaces every disallowed character
        /// with '_'. Example: "3d box" becomes "_3d_box".
        /// </summary>
        public static string MakeValidVariableName(string _name)
        {
            if (CoreValidation.IsValidVariableName(_name))
                return _name;

            if (Regex.IsMatch(_name, "^[0-9]"))
                _name = "_" + _name;

            string ret = "";
            foreach (char c in _name)
            {
                if (char.IsDigit(c) ||
                    (char.ToLower(c) >= 'a' && char.ToLower(c) <= 'z') ||
                    c == '_')
                {
                    ret += c;
                }
                else
                {
                    ret += '_';
                }
            }

            return ret;
        }
    }
}
