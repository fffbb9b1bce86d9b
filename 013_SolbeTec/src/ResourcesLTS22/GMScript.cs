/*
 * Describes a script resource and maps its name to the files it owns: a "scripts/<name>" folder
 * holding "<name>.gml", or "<name>.js" when the project's isEcma flag is set, plus
 * "<name>.gml.dnd" or "<name>.js.dnd" when isDnD is on. The path helpers are shared by the
 * listing, rename and duplicate code, so a change to a file name rule changes all three together.
 * isDnD decides whether the layout file is included in each of those steps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract][InspectableLayout(FillLayout = true)]
    public class GMScript : ResourceBase
    {
        private bool mIsDnD;
        private bool mIsCompatibility;

        [DataMember][InspectableIgnore]
        public bool isDnD
        {
            get { return GetValue<bool>(mIsDnD); }
            set { SetValueAndThrowChange<bool>(value, ref mIsDnD); }
        }

        [DataMember][InspectableIgnore]
        public bool isCompatibility
        {
            get { return GetValue<bool>(mIsCompatibility); }
            set { SetValueAndThrowChange<bool>(value, ref mIsCompatibility); }
        }

        [Inspectable("Inspector_Script", CustomLayout = "Inspector_DocPreview", Order = 38)]
        public string ScriptPath { get { return FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetScriptPath()); }}

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("scripts", _name ?? name ?? string.Empty);
        }

        public string GetScriptPath(string _name = null)
        {
            // If both _name and name are null, the result is only the extension, for example
            // ".gml".
            return (_name ?? name ?? string.Empty) + (project.isEcma ? ".js" : ".gml");
        }

        public string GetDnDLayoutPath(string _name = null)
        {
            // The suffix goes after the script extension, so "scr_a" gives "scr_a.gml.dnd" or
            // "scr_a.js.dnd".
            return GetScriptPath(_name) + ".dnd";
        }

        public override List<string> GetAllFilePaths()
        {
            // Unlike ScriptPath, these entries are not prefixed with the project folder.
            List<string> result = new List<string> { path, FileIO.PathCombine(GetDirectory(), GetScriptPath()) };
            if (isDnD) result.Add(FileIO.PathCombine(GetDirectory(), GetDnDLayoutPath()));
            return result;
        }

        protected override bool Rename(string _newName)
        {
            // Inactive resources and read-only projects report success without renaming anything.
            if (!IsActive || project?.isReadOnly == true) return true;
            // The old name is saved before base.Rename runs, so the old file names can still be
            // built afterwards.
            string oldName = name;
            if (base.Rename(_newName))
            {
                string oldScriptPath = GetScriptPath(oldName);
                string newScriptPath = GetScriptPath(_newName);
                // If the script file cannot be renamed, the method returns false at once and the
                // DnD layout file is not tried.
                if (!RenameResourceFile(_newName, oldScriptPath, newScriptPath)) return false;
                if (isDnD)
                {
                    oldScriptPath = GetDnDLayoutPath(oldName);
                    newScriptPath = GetDnDLayoutPath(_newName);
                    if (!RenameResourceFile(_newName, oldScriptPath, newScriptPath)) return false;
                }
                return true;
            }
            return false;
        }

        public override void PostDuplicate(ResourceBase _from)
        {
            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // Both paths use this copy's directory, so the file still named after the source
            // inside the new folder is renamed to this copy's name.
            string oldpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetScriptPath(_from.name));
            string newpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetScriptPath());
            // Any file already at the target name is removed first, so the move has a free
            // destination.
            FileIO.DeleteFile(newpath);
            if (FileIO.CheckFileExists(oldpath)) FileIO.MoveFile(oldpath, newpath);
            if (isDnD)
            {
                oldpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetDnDLayoutPath(_from.name));
                newpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetDnDLayoutPath());
                FileIO.DeleteFile(newpath);
                if (FileIO.CheckFileExists(oldpath)) FileIO.MoveFile(oldpath, newpath);
            }
        }
    }
}
