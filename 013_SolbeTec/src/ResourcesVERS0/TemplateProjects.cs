using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Project templates kept as .yyz archives: what the
    /// new-project page shows of a user's template.
    /// </summary>
    public static class TemplateProjects
    {
        /// <summary>What a template archive says of itself.</summary>
        public class TemplateInfo
        {
            /// <summary>The template's description (its main options' option_template_description).</summary>
            public string Description { get; set; }
            /// <summary>Its icon and picture: the files its main options name, when they stand beside the archive.</summary>
            public string IconPath { get; set; }
            public string ImagePath { get; set; }
            /// <summary>The script form of its project.</summary>
            public eDefaultScriptType ProjectFlags { get; set; }
            /// <summary>The kind of project it makes (its project's templateType).</summary>
            public string TemplateType { get; set; }
        }

        /// <summary>
        /// Reads the project inside the .yyz: _result gets its information, or null when the file holds no project.
        /// </summary>
        public static void GetTemplateInfo(string _yyzPath, Action<TemplateInfo> _result)
        {
            TemplateInfo info = null;
            try
            {
                using var archive = ZipFile.OpenRead(_yyzPath);
                var yyp = archive.Entries.FirstOrDefault(e => !e.FullName.Contains('/') && e.FullName.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase));
                if (yyp != null)
                {
                    var project = Read(yyp);
                    var options = archive.GetEntry("options/main/options_main.yy");
                    var main = options == null ? new JObject() : Read(options);
                    string folder = Path.GetDirectoryName(_yyzPath);
                    info = new TemplateInfo
                    {
                        Description = (string)main["option_template_description"],
                        IconPath = Beside(folder, (string)main["option_template_icon"]),
                        ImagePath = Beside(folder, (string)main["option_template_image"]),
                        ProjectFlags = (eDefaultScriptType)((int?)project["defaultScriptType"] ?? 0),
                        TemplateType = (string)project["templateType"],
                    };
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is Newtonsoft.Json.JsonException)
            {
                info = null;
            }
            _result?.Invoke(info);
        }

        /// <summary>
        /// Puts the open project's template icon and picture (the files its main options name) in the template's folder,
        /// beside the .yyz named _name that the export writes there, where GetTemplateInfo finds them.
        /// </summary>
        public static void WriteTemplateInfo(string _templateDir, string _name)
        {
            GMMainOptions options = ProjectInfo.Current?.adapter<GMProjectAdapter>()?.GetMainOptions();
            foreach (string option in new[] { options?.option_template_icon, options?.option_template_image })
            {
                string source = string.IsNullOrEmpty(option) ? null : Core.Utils.MacroExpansion.Expand(option);
                if (source != null && FileIO.CheckFileExists(source))
                    FileIO.CopyFile(source, Path.Combine(_templateDir, Path.GetFileName(source)));
            }
        }

        private static JObject Read(ZipArchiveEntry _entry)
        {
            using var reader = new StreamReader(_entry.Open());
            return JObject.Parse(reader.ReadToEnd());
        }

        private static string Beside(string _folder, string _optionPath)
        {
            if (string.IsNullOrEmpty(_optionPath))
                return null;
            string file = Path.Combine(_folder, Path.GetFileName(_optionPath.Replace('\\', '/')));
            return File.Exists(file) ? file : null;
        }
    }
}
