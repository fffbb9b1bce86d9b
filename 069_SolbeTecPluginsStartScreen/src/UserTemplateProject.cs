/*
 * Describes a template the user made, backed by one .yyz path. Its display name comes from the
 * file name, its Id is the full path, it always counts as local, and it is offered only for GML.
 * Icon and image paths are settable, and the download-cache callbacks pass back whatever is set,
 * null included.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>A template the user made: a .yyz in a folder of the user's templates folder, named after its file.</summary>
    internal class UserTemplateProject : ITemplateProject
    {
        private readonly string m_path;

        public UserTemplateProject(string _path)
        {
            m_path = _path;
        }

        public string DisplayName => FileAPIPath.GetFileNameWithoutExtension(m_path);
        public string DescriptionUnicode { get; set; } = string.Empty;
        public string Id => m_path;
        public int Position => 0;
        /// <summary>
        /// New user templates count as game templates unless the caller sets another type.
        /// </summary>
        public eTemplateType TemplateType { get; set; } = eTemplateType.game;
        /// <summary>The script form of the project it holds.</summary>
        public eDefaultScriptType ProjectFlags { get; set; }
        /// <summary>
        /// GML only, unlike the blank template's GML and DnD. A new list is built on every get.
        /// </summary>
        public List<eProjectScriptType> ProjectTypes => new List<eProjectScriptType> { eProjectScriptType.GML };
        public bool BlankProject => false;
        public bool HasLocalFile => true;
        public bool GetHasLocalFile(eProjectScriptType _scriptType) => true;
        public string GetLocalFilePath(eProjectScriptType _scriptType) => m_path;
        public string IconFilePath { get; set; }
        public string ImageFilePath { get; set; }
        /// <summary>
        /// No download happens: the callback runs at once with the stored path, which may be null.
        /// </summary>
        public void GetIconFilePath(SSDownloadCache.GetFileResult _result) => _result(IconFilePath);
        public void GetImageFilePath(SSDownloadCache.GetFileResult _result) => _result(ImageFilePath);
    }
}
