/*
 * Keeps language-server definition files in step with a project's resources, based on template
 * files from the provider's directory. The constructor finds the template files and picks a
 * default one. The first opened document whose grammar scope is allowed runs a one-time setup: it
 * copies workspace files into the project root, writes one definition file per resource, and
 * records the config version in a .ver file so later setups skip that work unless the version goes
 * up. After setup, resource add, rename and remove events create or delete each resource's file,
 * and closing the workspace clears the flag so setup runs again. Every write or delete is wrapped
 * in an ignore/unignore pair on the project watcher for that resource.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

using CompletionItem = OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem;
using System.Reactive;


namespace SolbeTec.Plugins.CodeEditor2
{
    public sealed class LspInterface
    {


        #region Fields

        private LspClient LspClient { get; set; }
        private LspConfig LspConfig { get; set; }
        internal bool Initialised { get; private set; }

        /// <summary>
        /// Stays null when no templates directory is configured. Null turns off per-resource files,
        /// and if CopyToProjectRoot is also null it stops setup entirely.
        /// </summary>
        private string[] templateFilepaths;
        /// <summary>
        /// Fallback template for resource types that no template name matches. It stays null if no
        /// template file name contains "GMAsset".
        /// </summary>
        private string defaultAssetTemplateFilepath;

        #endregion


        #region Public Methods

        internal LspInterface(LspClient lspClient, LspConfig lspConfig)
        {
            LspClient = lspClient;
            LspConfig = lspConfig;

            if (!string.IsNullOrEmpty(LspConfig.AssetsResourceTemplatesDir))
            {
                var templatesDir = FileSystem.PlatformSafePath(FileAPIPath.Combine(LspClient.ProviderRootDir, LspConfig.AssetsResourceTemplatesDir));
                // Takes only the top-level files, in the order GetFiles returns them. That order
                // decides which template wins in the substring matches below.
                templateFilepaths = Directory.GetFiles(templatesDir);

                // Very lazy way of getting default asset template filepath
                foreach (var filepath in templateFilepaths)
                {
                    // This is a substring test, so a file named "MyGMAssetTemplate.txt" matches.
                    // The first match wins.
                    if (FileAPIPath.GetFileNameWithoutExtension(filepath).Contains("GMAsset"))
                    {
                        defaultAssetTemplateFilepath = filepath;
                        break;
                    }
                }
            }
        }


        // Called when the workspace (project directory) is loaded during application start
        internal void OnWorkspaceOpened(GMProject project, WorkspaceFolder openWorkspace)
        {
        }


        // Called when the workspace (project directory) is unloaded during application shutdown
        internal void OnWorkspaceClosed(WorkspaceFolder openWorkspace)
        {
            // After this reset, resource events are ignored until the next OnDocumentOpened runs
            // CheckInitialisation again.
            Initialised = false;
        }

        internal void OnResourceAdded(ResourceBase res)
        {
            // Events that arrive before setup are dropped. Setup itself writes files for every
            // resource that exists at that time.
            if (!Initialised)
            {
                return;
            }

            AddLanguageServerFilesForResource(res);
        }

        internal void OnResourceNameChanged(ResourceBase res, string oldSourcePath, string newSourcePath)
        {
            if (!Initialised)
            {
                return;
            }

            // The old file is looked up in the new path's folder under the old name. For example,
            // renaming scr_a to scr_b deletes scr_a's definition there and then writes one for
            // scr_b.
            RemoveLanguageServerFileForResource(res, FileAPIPath.GetDirectoryName(newSourcePath), Path.GetFileNameWithoutExtension(oldSourcePath));
            AddLanguageServerFilesForResource(res);
        }

        internal void OnResourceRemoved(ResourceBase res)
        {
            if (!Initialised)
            {
                return;
            }

            RemoveLanguageServerFileForResource(res);
        }


        // Called when a code editor is opened for an active document
        internal void OnDocumentOpened(GMProject project, string grammarScope)
        {
            CheckInitialisation(project, grammarScope);
        }

        #endregion


        #region Private Methods - Initialisation

        /// <summary>
        /// The guards run in order: already set up, scope not allowed, unnamed generic provider,
        /// nothing to copy or generate. Any of them returns early and leaves Initialised false.
        /// </summary>
        private void CheckInitialisation(GMProject project, string grammarScope)
        {
            if (Initialised)
            {
                return;
            }

            // Only initialise for scopes on the whitelist defined in lspconfig
            if (!LspConfig.Scopes.Contains(grammarScope))
            {
                return;
            }

            // Only initialise if the provider has been resolved, i.e. this is not the boilerplate generic client
            if (string.IsNullOrEmpty(LspConfig.Name))
            {
                return;
            }

            // Only initialise if there is something to initialise
            if (templateFilepaths == null && LspConfig.CopyToProjectRoot == null)
            {
                return;
            }

            // Only run the initialisation if a version has not been recorded, or the new version is newer than the old one
            var workspaceRoot = LspClient.OpenWorkspace.Uri.GetFileSystemPath();
            // The workspace URI may point at a file rather than a folder. In that case its
            // containing folder is used as the root.
            if (!File.GetAttributes(workspaceRoot).HasFlag(FileAttributes.Directory))
            {
                workspaceRoot = FileAPIPath.GetDirectoryName(workspaceRoot);
            }

            // The version marker is named after the provider. For example, Name "gml" gives
            // "gml.ver" in the workspace root.
            var lspConfigVersionFilepath = FileAPIPath.Combine(workspaceRoot, $"{LspConfig.Name}.ver");
            if (RequiresVersionUpdate(lspConfigVersionFilepath))
            {
                AddProjectWorkspaceFiles(workspaceRoot);
                AddLanguageServerFilesForResources(project);

                // With no configured version, no marker is written. A missing marker means
                // RequiresVersionUpdate returns true, so the copy and the generation run on every
                // setup.
                if (LspConfig.Version != null)
                {
                    File.WriteAllText(lspConfigVersionFilepath, LspConfig.Version.ToString());
                }
            }

            // This is set even when no update was needed, so resource events start being handled.
            Initialised = true;
        }

        /// <summary>
        /// Returns true when the marker is missing. When it exists, returns true only if the
        /// configured version is strictly newer. For example, marker "1.2" with config 1.3 gives
        /// true, with 1.2 gives false, and with a null config version gives false. Version.Parse
        /// throws if the marker content is not a valid version.
        /// </summary>
        private bool RequiresVersionUpdate(string lspConfigVersionFilepath)
        {
            var requiresUpdate = true;

            if (File.Exists(lspConfigVersionFilepath))
            {
                requiresUpdate = false;

                if (LspConfig.Version != null)
                {
                    var currentVersion = Version.Parse(File.ReadAllText(lspConfigVersionFilepath));
                    if (LspConfig.Version > currentVersion)
                    {
                        requiresUpdate = true;
                    }
                }
            }

            return requiresUpdate;
        }

        private void AddProjectWorkspaceFiles(string workspaceRoot)
        {
            if (LspClient.ProviderRootDir == null || LspConfig.CopyToProjectRoot == null)
            {
                return;
            }

            var templateRoot = LspClient.ProviderRootDir;
            foreach (var file in LspConfig.CopyToProjectRoot)
            {
                var sourceFilepath = FileSystem.PlatformSafePath(FileAPIPath.Combine(templateRoot, file));
                // Listed files that are missing from the provider directory are skipped without an
                // error.
                if (!File.Exists(sourceFilepath))
                {
                    continue;
                }

                var destFilepath = FileAPIPath.Combine(workspaceRoot, FileAPIPath.GetFileName(sourceFilepath));
                // Only the file name is kept, so every listed file lands flat in the workspace
                // root and replaces any existing copy.
                File.Copy(sourceFilepath, destFilepath, overwrite: true);
            }
        }

        private void AddLanguageServerFilesForResources(GMProject project)
        {
            // Each resource goes through the single-resource path, so the same whitelist, primary
            // and template rules apply to all of them.
            foreach (var res in project.GetResources(ContainerSorting.None, false))
            {
                AddLanguageServerFilesForResource(res);
            }
        }

        private void AddLanguageServerFilesForResource(ResourceBase res)
        {
            if (templateFilepaths == null)
            {
                return;
            }

            // Only add for resources that are still on the whitelist
            if (LspConfig.AssetsResourceTypeWhitelist != null && !LspConfig.AssetsResourceTypeWhitelist.Contains(res.resourceType))
            {
                return;
            }

            // Don't add language server files for resources that are not "primary"
            // i.e GMScript instead of GMScript.gml, GMObject instead of GMObject.yy
            if (!res.IsPrimary)
            {
                return;
            }

            foreach (var templateFilepath in templateFilepaths)
            {
                // The first template whose name contains the type wins. For example, type
                // "GMScript" matches "GMScriptTemplate.json". If none matches, the default
                // template is used below.
                if (FileAPIPath.GetFileNameWithoutExtension(templateFilepath).Contains(res.resourceType))
                {
                    CreateLanguageServerResourceFile(res, templateFilepath);
                    return;
                }
            }

            if (defaultAssetTemplateFilepath != null)
            {
                CreateLanguageServerResourceFile(res, defaultAssetTemplateFilepath);
            }
        }

        private void CreateLanguageServerResourceFile(ResourceBase res, string templateFilepath)
        {
            // The watcher ignores this resource during the write, so the generated file is not
            // handled as an outside change to it.
            ProjectManager.Current.Watcher.IgnoreResource(res);

            // Create the contents for the language server definition file
            var resourceDir = res.pathToResourceFolder;
            var lspAssetFileContents = File.ReadAllText(templateFilepath);
            // The ${name} and ${type} placeholders in the template body are replaced with the
            // resource's values.
            lspAssetFileContents = lspAssetFileContents.Replace("${name}", res.name);
            lspAssetFileContents = lspAssetFileContents.Replace("${type}", res.resourceType);

            // Write the language server definition file to the resource's folder
            var lspDefinitionFilename = LspConfig.AssetsResourceTemplateFilename.Replace("${name}", res.name);
            var lspAssetFilepath = FileAPIPath.Combine(resourceDir, lspDefinitionFilename);
            // Creates the resource folder if it does not exist yet. If it already exists, this
            // does nothing.
            Directory.CreateDirectory(resourceDir);
            // An existing definition file is replaced, so regenerating after an update or rename
            // refreshes its content.
            File.WriteAllText(lspAssetFilepath, lspAssetFileContents);

            ProjectManager.Current.Watcher.UnignoreResource(res);
        }

        private void RemoveLanguageServerFileForResource(ResourceBase res)
        {
            var sourceDir = res.pathToResourceFolder;
            RemoveLanguageServerFileForResource(res, sourceDir, res.name);
        }

        private void RemoveLanguageServerFileForResource(ResourceBase res, string sourceDir, string resName)
        {
            // With no filename template, no definition files were ever written, so there is
            // nothing to delete.
            if (LspConfig.AssetsResourceTemplateFilename == null)
            {
                return;
            }

            ProjectManager.Current.Watcher.IgnoreResource(res);

            var lspDefinitionFilename = LspConfig.AssetsResourceTemplateFilename.Replace("${name}", resName);
            var lspAssetFilepath = FileAPIPath.Combine(sourceDir, lspDefinitionFilename);
            // A missing file is not an error, so calling this for resources without a definition
            // file is harmless.
            if (File.Exists(lspAssetFilepath))
            {
                File.Delete(lspAssetFilepath);
            }

            ProjectManager.Current.Watcher.UnignoreResource(res);
        }

        #endregion

    }
}
