using System.IO;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>
    /// The user's template projects (no file declares the class; written from its callers): a template is a .yyz in a
    /// folder of its own, beside its info (template_info.json: description, icon, picture, kind).
    /// </summary>
    public static class TemplateProjects
    {
        public const string InfoFileName = "template_info.json";

        /// <summary>What is kept about a template beside its .yyz (icon and picture as file names in its folder).</summary>
        public class TemplateInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string IconPath { get; set; }
            public string ImagePath { get; set; }
            public string TemplateType { get; set; }
            public int ProjectFlags { get; set; }
        }

        /// <summary>
        /// Writes the open project's template info (from its main options) into the template's folder, copying the icon
        /// and picture there when their files exist.
        /// </summary>
        public static void WriteTemplateInfo(string _templateDir, string _name)
        {
            GMProject project = ProjectInfo.Current;
            GMMainOptions options = project?.adapter<GMProjectAdapter>()?.GetMainOptions();
            var info = new TemplateInfo
            {
                Name = _name,
                Description = options?.option_template_description,
                IconPath = CopyInto(_templateDir, "icon", options?.option_template_icon),
                ImagePath = CopyInto(_templateDir, "image", options?.option_template_image),
                TemplateType = project?.templateType,
                ProjectFlags = project == null ? 0 : (int)project.defaultScriptType,
            };
            FileIO.WriteTextFile(RalvoVel.Combine(_templateDir, InfoFileName), JsonConvert.SerializeObject(info, Formatting.Indented));
        }

        private static string CopyInto(string _dir, string _name, string _path)
        {
            string source = string.IsNullOrEmpty(_path) ? null : MacroExpansion.Expand(_path);
            if (source == null || !FileIO.CheckFileExists(source))
                return null;
            string fileName = _name + Path.GetExtension(source);
            FileIO.CopyFile(source, RalvoVel.Combine(_dir, fileName));
            return fileName;
        }
    }
}
