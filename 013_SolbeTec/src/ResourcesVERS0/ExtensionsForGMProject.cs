using System;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The project operations the IDE's editors call on a project or resource:
    /// adding and removing resources (ProjectManager's), unique names.
    /// </summary>
    public static class ExtensionsForGMProject
    {
        public static bool AddResourceToProject(this GMProject _project, ResourceBase _resource, IResourceContainer _parent)
        {
            return ProjectManager.AddResourceToProject(_project, _resource, _parent);
        }

        public static void RemoveResourceFromProject(this ResourceBase _resource)
        {
            ProjectManager.RemoveResourceFromProject(_resource);
        }

        /// <summary>A name no resource of the project has: _basedOn itself when free, else _basedOn1, _basedOn2...</summary>
        public static string MakeUniqueResourceName(this GMProject _project, string _basedOn, Type _type)
        {
            string name = _basedOn;
            for (int n = 1; _project.FindResourceByName(name, _type) != null; n++)
                name = _basedOn + n;
            return name;
        }
    }
}
