using System.Collections.Generic;
using System.IO;

namespace SolbeTec.Resources
{
    public partial class GMProject
    {
        /// <summary>
        /// The problems of the project's files on disk (the project health report): each resource whose file is
        /// missing, and each code file a resource names that is missing. Empty for a healthy project.
        /// </summary>
        public IEnumerable<string> GetFileSystemStatusReport()
        {
            foreach (var weight in resources)
            {
                var resource = weight?.id;
                if (resource == null || string.IsNullOrEmpty(resource.path))
                    continue;
                if (!File.Exists(Path.Combine(pathToProjectFolder, resource.path)))
                {
                    yield return $"{resource.name}: the file '{resource.path}' is missing";
                    continue;
                }
                if (resource is IProvideText text)
                    foreach (var link in text.DocumentLinks ?? new List<DocumentLink>())
                        if (link?.Path != null && !link.IsDocumentVisualized && !File.Exists(Path.IsPathRooted(link.Path) ? link.Path : Path.Combine(pathToProjectFolder, link.Path)))
                            yield return $"{resource.name}: the code file '{link.Path}' is missing";
            }
        }
    }
}
