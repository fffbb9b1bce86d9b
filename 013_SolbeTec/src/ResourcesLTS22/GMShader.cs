/*
 * Describes a shader resource stored in a "shaders/<name>" folder holding a vertex file
 * "<name>.vsh" and a fragment file "<name>.fsh". The two name helpers are used for the inspector
 * paths, the file listing, renaming and duplicating, so both files always follow the resource name
 * as a pair. The shader language is kept separately in type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract][InspectableLayout(FillLayout = true)]
    public class GMShader : ResourceBase
    {
        /// <summary>
        /// New shaders start as GLSLES until type is set.
        /// </summary>
        private eShaderType mType = eShaderType.GLSLES;

        [DataMember]
        public eShaderType type
        {
            get { return GetValue<eShaderType>(mType); }
            set { SetValueAndThrowChange<eShaderType>(value, ref mType); }
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("shaders", _name ?? name ?? string.Empty);
        }

        public string GetVertexShader(string _name = null)
        {
            return (_name ?? name ?? string.Empty) + ".vsh";
        }

        public string GetFragmentShader(string _name = null)
        {
            return (_name ?? name ?? string.Empty) + ".fsh";
        }

        [Inspectable("GMShader_VertexShaderPath", CustomLayout = "Inspector_DocPreview", Order = 53)]
        public string VertexShaderPath { get { return FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetVertexShader()); }}

        [Inspectable("GMShader_FragmentShaderPath", CustomLayout = "Inspector_DocPreview", Order = 63)]
        public string FragmentShaderPath { get { return FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetFragmentShader()); } }

        public override List<string> GetAllFilePaths()
        {
            // Both shader files are always listed, whether or not they exist on disk.
            List<string> result = new List<string>
            {
                path,
                FileIO.PathCombine(GetDirectory(), GetVertexShader()),
                FileIO.PathCombine(GetDirectory(), GetFragmentShader())
            };
            return result;
        }

        protected override bool Rename(string _newName)
        {
            // Inactive resources and read-only projects report success and touch no files.
            if (!IsActive || project?.isReadOnly == true) return true;
            string oldName = name;
            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            if (base.Rename(_newName))
            {
                // A resource that had no name has no files to rename, so the name change alone
                // counts as success.
                if (oldName == null) return true;
                // The vertex file is renamed first; if that fails, the fragment file is left alone
                // and false is returned.
                if (!RenameResourceFile(_newName, GetVertexShader(oldName), GetVertexShader(_newName))) return false;
                if (!RenameResourceFile(_newName, GetFragmentShader(oldName), GetFragmentShader(_newName))) return false;
                return true;
            }
            return false;
        }

        public override void PostDuplicate(ResourceBase _from)
        {
            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // Both paths sit in this copy's directory, so the files still named after the source
            // are renamed to this copy's name.
            string oldpathV = FileIO.PathCombine(projectFolder, GetDirectory(), GetVertexShader(_from.name));
            string newpathV = FileIO.PathCombine(projectFolder, GetDirectory(), GetVertexShader());

            string oldpathF = FileIO.PathCombine(projectFolder, GetDirectory(), GetFragmentShader(_from.name));
            string newpathF = FileIO.PathCombine(projectFolder, GetDirectory(), GetFragmentShader());
            // Each target is deleted only if it exists, then the source is moved there only if it
            // exists; the vertex and fragment pairs are handled independently.
            if (FileIO.CheckFileExists(newpathV)) FileIO.DeleteFile(newpathV);
            if (FileIO.CheckFileExists(oldpathV)) FileIO.MoveFile(oldpathV, newpathV);
            if (FileIO.CheckFileExists(newpathF)) FileIO.DeleteFile(newpathF);
            if (FileIO.CheckFileExists(oldpathF)) FileIO.MoveFile(oldpathF, newpathF);
        }
    }
}
