/*
 * Wraps a GMProject with chainable helpers that set up prefab metadata, add or look up
 * GMTestResource entries by name, and build linked resource graphs from arrow notation. Each added
 * resource goes into the project's storage with the project as its parent. It is also listed as a
 * prefab export, but only when prefab metadata already exists, so CreatePrefabMetadata must come
 * before AddGMTestResource for exports to be recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrefabPluginTests.Library;
using SolbeTec.Resources;

namespace PrefabPluginTests.Library
{
    public class ProjectBuilder
    {
        public readonly GMProject Project;

        public ProjectBuilder(GMProject project)
        {
            Project = project;
        }

        /// <summary>
        /// Throws when called a second time. The project name becomes packageId-version, so
        /// "com.test.pack" and "1.0.0" give "com.test.pack-1.0.0". The metadata and the project
        /// then reference each other.
        /// </summary>
        public ProjectBuilder CreatePrefabMetadata(string packageId, string version)
        {
            if (Project.mPrefabMetadata != null) throw new Exception("Project already has prefab metadata");
            var project = Project;
            {
                var metaData = new PrefabMetadata();
                var folder = new GMFolder() { name = "TestFolder" };
                metaData.Author = "SampleAuthor";
                metaData.Description = "A delightful collection of Test Framework prefabs";
                metaData.DisplayName = $"Test Framework's Prefab Collection";
                metaData.PackageId = packageId;
                metaData.Version = version;
                project.name = $"{metaData.PackageId}-{metaData.Version}";
                project.SerialiserSetpathToYYP(metaData.PathToYYP);
                project.mPrefabMetadata = metaData;
                metaData.Project = project;
            }
            return this;
        }

        /// <summary>
        /// Keeps the project's serialiser path and the metadata's PathToYYP equal when metadata
        /// exists; otherwise only the project is updated.
        /// </summary>
        public ProjectBuilder SetPathToYYP(string path)
        {
            Project.SerialiserSetpathToYYP(path);
            if (Project.mPrefabMetadata != null)
                Project.mPrefabMetadata.PathToYYP = path;
            return this;
        }

        public ProjectBuilder AddGMTestResource(string name, out GMTestResource out_newResource)
        {
            var newResource = new GMTestResource();
            newResource.name = name;
            newResource.parent = this.Project;
            newResource.project = this.Project;
            this.Project.AddResourceToStorage(newResource, doAssertNoExisting: true, @explicit: true);
            var metaData = new PrefabExportMetadata
            {
                Asset = newResource,
                DisplayName = "My asset",
                Description = "My description",
                FolderPath = newResource.GetFolderPath(),
            };
            if (Project.mPrefabMetadata != null)
                Project.mPrefabMetadata.Exports.Add(metaData);
            out_newResource = newResource;

            return this;
        }

        /// <summary>
        /// Looks up by id.name. If a resource of another type already has the name, the out value
        /// is null and nothing is added, while a missing name falls through to AddGMTestResource.
        /// </summary>
        public ProjectBuilder GetOrAddGMTestResource(string name, out GMTestResource out_newResource)
        {
            var existing = this.Project.resources.Find(x => x.id.name == name);
            if (existing != null)
                out_newResource = existing.id as GMTestResource;
            else return AddGMTestResource(name, out out_newResource);

            return this;
        }

        /// <summary>
        /// Throws when no resource has the name, but returns null when the name belongs to a
        /// resource of another type. GetResources stops at the first missing name.
        /// </summary>
        public GMTestResource GetResource(string name)
        {
            var existing = this.Project.resources.Find(x => x.id.name == name);
            if (existing != null)
                return existing.id as GMTestResource;
            throw new Exception("Resource not found");
        }

        public GMTestResource[] GetResources(string[] names)
        {
            return names.Select(GetResource).ToArray();
        }

        /// <summary>
        /// Create resources from a string of node connectivity, providing links between them e.g. "A->B A->C B->D E->A B->E B->F B->G"
        /// </summary>
        /// <param name="connectivity">See summary</param>
        public List<GMTestResource> MergeResourceGraph(string connectivity)
        {
            // Existing resources are reused by name, so repeated calls merge into one graph: after
            // "A->B", merging "A->C" leaves A linked to both B and C. Repeating an arc adds a
            // duplicate link. Only the nodes named in the string are returned.
            return GraphBuilder.MakeNodes(connectivity,
                (name) =>
                {
                    GetOrAddGMTestResource(name, out var addedOrGetted);
                    return addedOrGetted;
                },
                (resFrom, resTo) =>
                {
                    resFrom.OutwardLinks.Add(resTo);
                });
        }
    }
}
