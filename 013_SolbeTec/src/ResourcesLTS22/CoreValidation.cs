/*
 * Validates names for resources and folders. A resource name must be identifier-like and, when the
 * resource demands it, unique in its project by name and type. A folder name must contain no path
 * separators and differ from its sibling folders. MakeValidVariableName turns any non-empty string
 * into one that passes the identifier check. Both validators take a resource, a proposed name and
 * a broadcast flag, and return true to accept.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace SolbeTec.ResourcesLTS22
{
    public static class CoreValidation
    {
        public static bool DefaultNameValidator(ResourceBase _resource, string _newName, bool _broadcast)
        {
            if (!IsValidVariableName(_newName))
                return false;
			// The uniqueness lookup runs only when the resource requires it, and only after the
			// pattern check has passed.
			if (_resource.NameMustBeUnique() && !ValidateResourceNameIsUnique(_resource, _newName))
				return false;

			return true;
        }
		public static bool FolderNameValidator(ResourceBase _resource, string _name, bool _broadcast)
		{
            return ValidateFolderName(_resource, _name);
        }

		public static bool ValidateFolderName(ResourceBase _resource, string _name)
		{
            return CheckValidFolderName(_resource.parent as IResourceContainer, _name);
        }

        public static bool CheckValidFolderName(IResourceContainer con, string _name)
        {
            if (_name.Contains('/') || _name.Contains('\\'))
                return false;

			// With no parent container only the separator check applies; the comparison with
			// sibling folder names is case-sensitive.
			if (con != null)
				if (con.GetResources(ContainerSorting.FoldersOnly).FirstOrDefault(_folderId => _folderId.name == _name) != null)
                    return false;

			return true;
        }

        public static bool ValidateResourceNameIsUnique(ResourceBase _resource, string _name)
        {
			GMProject proj = _resource.project;
			if (proj != null)
			{
				ResourceBase res = proj.FindResourceByName(_name, _resource.GetType());

				// Finding the resource itself under the name is not a clash, so keeping its
				// current name passes.
				if (res != null && res != _resource)
					return false;

                if (_resource is GMRInstance)
                {
                    GMRInstance inst = _resource as GMRInstance;

                    // Room instances must also differ, ignoring case, from every other instance in
                    // their room's creation order.
                    if(inst.OwnerRoom != null && inst.OwnerRoom.instanceCreationOrder.Find(_res => _name.Equals(_res.name, StringComparison.OrdinalIgnoreCase) && (_res != (_resource as GMRInstance))) != null )
                        return false;
                }
			}

			return true;
		}

        public static bool IsValidVariableName(string _name)
        {
            if (string.IsNullOrEmpty(_name))
                return false;
            
            Regex regex = new Regex("^[a-zA-Z_][a-zA-Z0-9_]*$"); // must start with a letter or underscore
            return regex.IsMatch(_name);
		}

        public static bool IsValidFilename(string _name)
        {
            if (string.IsNullOrEmpty(_name))
                return false;
            
            return -1 == _name.IndexOfAny(Path.GetInvalidFileNameChars());
		}

        /// <summary>
        /// Example: "3d model!" starts with a digit, so it gains a leading underscore as "_3d
        /// model!". The space and '!' then become underscores, giving "_3d_model_".
        /// </summary>
        public static string MakeValidVariableName(string _name)
        {
            if (IsValidVariableName(_name))
                return _name;

            // add starting underscore if name begins with numbers
            if (Regex.IsMatch(_name, "^[0-9]"))
                _name = "_" + _name;

            // strip out unaccepted characters
            string res = "";
            foreach (char c in _name.ToCharArray())
                if (Char.IsDigit(c) || ('a' <= Char.ToLower(c) && Char.ToLower(c) <= 'z') || c == '_')
                    res += c;
                else
                    res += '_';
           
            return res;
		}
    }
}
