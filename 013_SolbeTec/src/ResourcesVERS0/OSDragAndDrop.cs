using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.CoreOS.System;
using SolbeTec.Plugins;

namespace SolbeTec.Resources
{
    /// <summary>
    /// What the IDE does with files dropped on it from the OS (called by
    /// the OS drag-drop module, and the IDE's open and import paths).
    /// </summary>
    public static class OSDragAndDrop
    {
        /// <summary>
        /// Handles the first project file of a drop: a project in the current format is opened (the open one
        /// closes first, asking to save its changes); an older-format project is converted; a .yyz, .gmz or
        /// .project.gmx is imported (the user picks where).
        /// </summary>
        public static void HandleDroppedProjectFiles(eOSDndEventType _type, float _mousex, float _mousey, IReadOnlyList<string> _filenames)
        {
            if (_type != eOSDndEventType.FilesDropped || _filenames == null)
                return;

            foreach (var file in _filenames)
            {
                string lower = file.ToLowerInvariant();
                if (lower.EndsWith(".yyp"))
                {
                    if (IDE.IsProjectInLatestFormat(file))
                        IDE.CloseProject(() => IDE.OpenProject(file, "open_project"), true);
                    else
                        IDE.ConvertProject(file);
                    return;
                }
                if (lower.EndsWith(".yyz") || lower.EndsWith(".gmz") || lower.EndsWith(".project.gmx"))
                {
                    Command.execute("import_specific_project_dialog", file);
                    return;
                }
            }
        }
    }
}
