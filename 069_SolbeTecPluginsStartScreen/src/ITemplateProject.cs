using System.Collections.Generic;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A template the new-project panel offers: an official one from the template service, a user template (a .yyz in
    /// the user's templates folder) or a blank project of a kind.
    /// </summary>
    internal interface ITemplateProject
    {
        string DisplayName { get; }
        string DescriptionUnicode { get; }
        /// <summary>Tells the panel's entries apart (a template's package address or file).</summary>
        string Id { get; }
        int Position { get; }
        eTemplateType TemplateType { get; }
        /// <summary>The script forms it comes in.</summary>
        List<eProjectScriptType> ProjectTypes { get; }
        bool BlankProject { get; }
        /// <summary>Whether a package of it is on this machine (what offline mode lists).</summary>
        bool HasLocalFile { get; }
        bool GetHasLocalFile(eProjectScriptType _scriptType);
        /// <summary>Where its package of the script form is (or goes once downloaded).</summary>
        string GetLocalFilePath(eProjectScriptType _scriptType);
        string IconFilePath { get; }
        string ImageFilePath { get; }
        void GetIconFilePath(SSDownloadCache.GetFileResult _result);
        void GetImageFilePath(SSDownloadCache.GetFileResult _result);
    }
}
