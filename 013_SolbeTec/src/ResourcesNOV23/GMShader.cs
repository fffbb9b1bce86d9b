/*
 * Shader resource backed by two files, <name>.vsh and <name>.fsh, in shaders/<name>/, with type
 * defaulting to GLSLES. The same name-to-file helpers give the absolute paths shown in the
 * inspector, the two document links, the relative file list, and the old and new file names used
 * when renaming or duplicating. As a result, both files follow the resource name.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using SolbeTec.Inspector23;
using GMCommon;


namespace SolbeTec.ResourcesNOV23;

[DataContract]
[InspectableLayout(FillLayout = true)]
public class GMShader : ResourceBase, IProvideText
{
    [DataMember]
    public eShaderType type { get => this.GetValue(mType); set => this.SetValueAndThrowChange(value, ref mType); }

    /// <summary>
    /// Default used until a value is set or deserialised.
    /// </summary>
    private eShaderType mType = eShaderType.GLSLES;

    public override string GetDirectory(string _name = null) => FileIO.PathCombine("shaders", _name ?? name ?? string.Empty);
    public string GetVertexShader(string _name = null) => (_name ?? name ?? string.Empty) + ".vsh";
    /// <summary>
    /// A null _name falls back to name, and a null name falls back to an empty string. Rename and
    /// PostDuplicate pass other names here to build the old file names.
    /// </summary>
    public string GetFragmentShader(string _name = null) => (_name ?? name ?? string.Empty) + ".fsh";

    [Inspectable("GMShader_VertexShaderPath", CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
    public string VertexShaderPath => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetVertexShader());

    [Inspectable("GMShader_FragmentShaderPath", CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
    public string FragmentShaderPath => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetFragmentShader());

    /// <summary>
    /// The vertex link always comes before the fragment link.
    /// </summary>
    IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new[]
    {
    new DocumentLink(this, VertexShaderPath, "VertexShader", null, false, null),
    new DocumentLink(this, FragmentShaderPath, "FragmentShader", null, false, null),
    };

    string IProvideText.CreateNewDocumentCommand => null;
    string IProvideText.DeleteDocumentCommand => null;
    string IProvideText.DocumentContextMenuCommand => null;
    string IProvideText.DocumentLinksSourceProperty => null;

    public override List<string> GetAllFilePaths()
    {
        // Paths here do not start with the project folder: the resource path comes first, then the
        // vertex file, then the fragment file.
        List<string> result = [];
        result.Add(path);
        result.Add(FileIO.PathCombine(GetDirectory(), GetVertexShader()));
        result.Add(FileIO.PathCombine(GetDirectory(), GetFragmentShader()));
        return result;
    }

    protected override bool Rename(string _newName)
    {
        // The rename proceeds when the resource is inactive, or when the project is null or not
        // read-only. Otherwise true is returned without renaming anything.
        if (!IsActive || !(project?.isReadOnly ?? false))
        {
            string currentName = name;
            string folderPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            if (base.Rename(_newName))
            {
                // A resource that had no previous name has no shader files under an old name, so
                // success is returned as soon as the base rename succeeds.
                if (currentName == null)
                {
                    return true;
                }

                string oldVertexShaderPath = GetVertexShader(currentName);
                string newVertexShaderPath = GetVertexShader(_newName);
                string oldFragmentShaderPath = GetFragmentShader(currentName);
                string newFragmentShaderPath = GetFragmentShader(_newName);
                // The vertex file is renamed before the fragment file. If the fragment rename
                // fails, false is returned with the vertex file already under its new name.
                if (!RenameResourceFile(_newName, oldVertexShaderPath, newVertexShaderPath))
                {
                    return false;
                }
                if (!RenameResourceFile(_newName, oldFragmentShaderPath, newFragmentShaderPath))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        return true;
    }

    public override void PostDuplicate(ResourceBase _from)
    {
        // The source files carry the original name but already sit in this copy's directory,
        // because GetDirectory() uses the new name. Each target is deleted only if it exists, and
        // each move happens only when its source exists. A duplicate that lacks one shader file
        // still gets the other one moved.
        string folderPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
        string vertexPathFrom = FileIO.PathCombine(folderPath, GetDirectory(), GetVertexShader(_from.name));
        string vertexPathTo = FileIO.PathCombine(folderPath, GetDirectory(), GetVertexShader());
        string fragmentPathFrom = FileIO.PathCombine(folderPath, GetDirectory(), GetFragmentShader(_from.name));
        string fragmentPathTo = FileIO.PathCombine(folderPath, GetDirectory(), GetFragmentShader());
        if (FileIO.CheckFileExists(vertexPathTo))
        {
            FileIO.DeleteFile(vertexPathTo);
        }
        if (FileIO.CheckFileExists(vertexPathFrom))
        {
            FileIO.MoveFile(vertexPathFrom, vertexPathTo);
        }
        if (FileIO.CheckFileExists(fragmentPathTo))
        {
            FileIO.DeleteFile(fragmentPathTo);
        }
        if (FileIO.CheckFileExists(fragmentPathFrom))
        {
            FileIO.MoveFile(fragmentPathFrom, fragmentPathTo);
        }
    }
}
