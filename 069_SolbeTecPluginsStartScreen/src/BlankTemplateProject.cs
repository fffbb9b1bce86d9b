/*
 * Describes a blank project template backed by a single .yyz file. The same file serves both GML
 * and DnD script types, it always counts as local, and it has no icon or image, so both
 * download-cache callbacks are invoked at once with null.
 */
using System.Collections.Generic;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A blank project of a kind: the .yyz the IDE installs under its ProjectTemplates folder (the file given relative
    /// to that folder).
    /// </summary>
    internal class BlankTemplateProject : ITemplateProject
    {
        private readonly string m_yyzFile;

        public BlankTemplateProject(string _yyzFile, eTemplateType _templateType)
        {
            m_yyzFile = _yyzFile;
            TemplateType = _templateType;
        }

        public string DisplayName { get; set; }
        public string DescriptionUnicode { get; set; }
        /// <summary>
        /// The Id is the file itself, so two instances made for the same file share an Id.
        /// </summary>
        public string Id => m_yyzFile;
        public int Position => 0;
        public eTemplateType TemplateType { get; }
        /// <summary>
        /// A new list is built on every get, so a caller's changes to it are not kept.
        /// </summary>
        public List<eProjectScriptType> ProjectTypes => new List<eProjectScriptType> { eProjectScriptType.GML, eProjectScriptType.DnD };
        public bool BlankProject => true;
        public bool HasLocalFile => true;
        public bool GetHasLocalFile(eProjectScriptType _scriptType) => true;
        public string GetLocalFilePath(eProjectScriptType _scriptType) => m_yyzFile;
        public string IconFilePath => null;
        public string ImageFilePath => null;
        public void GetIconFilePath(SSDownloadCache.GetFileResult _result) => _result(null);
        public void GetImageFilePath(SSDownloadCache.GetFileResult _result) => _result(null);
    }
}
