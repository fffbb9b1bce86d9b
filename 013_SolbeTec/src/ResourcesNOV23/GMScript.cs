/*
 * Script resource whose code lives in scripts/<name>/ in a file named <name>.js when
 * project.isEcma is set and <name>.gml otherwise. When isDnD is set, a layout file named after the
 * code file plus ".dnd" sits beside it. The same name-to-file helpers feed ScriptPath, the single
 * document link, the file list, and the rename and duplicate steps. Each of these includes the
 * layout file only when isDnD is set.
 */
using GMCommon;
using SolbeTec.Inspector23;

using GMProject;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
[InspectableLayout(FillLayout = true)]
public class GMScript : ResourceBase, IProvideText
{
  private bool mIsDnD;
  private bool mIsCompatibility;

  [DataMember]
  [InspectableIgnore]
  public bool isDnD
  {
    get =>
        this.GetValue(mIsDnD);
    set =>
        this.SetValueAndThrowChange(value, ref mIsDnD);
  }

  [DataMember]
  [InspectableIgnore]
  public bool isCompatibility
  {
    get =>
        this.GetValue(mIsCompatibility);
    set =>
        this.SetValueAndThrowChange(value, ref mIsCompatibility);
  }

  [Inspectable("Inspector_Script", CustomLayout = "Inspector_DocPreview", AllowCoalesce = false, AutoExpand = false)]
  public string ScriptPath { get => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(), GetScriptPath()); }

  /// <summary>
  /// Exactly one link is produced, pointing at ScriptPath and carrying the resource name and the
  /// isDnD flag.
  /// </summary>
  IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new[] { new DocumentLink(this, ScriptPath, "_Argument0", name, isDnD, "[\"asset_type_icon_font\", \"AT_icon_scripts\"]") };

  string IProvideText.CreateNewDocumentCommand => null;
  string IProvideText.DeleteDocumentCommand => null;
  string IProvideText.DocumentContextMenuCommand => null;
  string IProvideText.DocumentLinksSourceProperty => null;

  public override string GetDirectory(string _name = null) => FileIO.PathCombine("scripts", _name ?? name ?? string.Empty);

  /// <summary>
  /// _name lets callers build the file name for a name other than the current one, as Rename and
  /// PostDuplicate do. A null _name falls back to name, and a null name falls back to an empty
  /// string.
  /// </summary>
  public string GetScriptPath(string _name = null) => (_name ?? name ?? string.Empty) + (project.isEcma ? ".js" : ".gml");
  public string GetDnDLayoutPath(string _name = null) => GetScriptPath(_name) + ".dnd";

  public override List<string> GetAllFilePaths()
  {
    // Unlike ScriptPath, these paths do not start with the project folder. The list holds the
    // resource's own path, the code file and, only when isDnD is set, the layout file.
    List<string> result = new() { path };
    result.Add(FileIO.PathCombine(GetDirectory(), GetScriptPath()));
    if (isDnD)
    {
      result.Add(FileIO.PathCombine(GetDirectory(), GetDnDLayoutPath()));
    }
    return result;
  }

  protected override bool Rename(string _newName)
  {
    // The rename proceeds when the resource is inactive, or when the project is null or not
    // read-only. An active resource in a read-only project returns true with nothing renamed.
    if (!IsActive || !(project?.isReadOnly ?? false))
    {
      // Captured before base.Rename changes name, because the old file names are built from it.
      string currentName = name;
      if (base.Rename(_newName))
      {
        string oldScriptPath = GetScriptPath(currentName);
        string newScriptPath = GetScriptPath(_newName);
        // The code file is renamed first. If that fails, false is returned before the layout file
        // is tried, and the base rename has already happened.
        if (!RenameResourceFile(_newName, oldScriptPath, newScriptPath))
        {
          return false;
        }
        if (isDnD)
        {
          oldScriptPath = GetDnDLayoutPath(currentName);
          newScriptPath = GetDnDLayoutPath(_newName);
          if (!RenameResourceFile(_newName, oldScriptPath, newScriptPath))
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }
    return true;
  }

  public override void PostDuplicate(ResourceBase _from)
  {
    // The duplicate already has its new name, so GetDirectory() gives the new directory for both
    // paths, and only the file names differ. For example, a copy "a_1" of "a" moves
    // scripts/a_1/a.gml to scripts/a_1/a_1.gml. Any existing target is deleted first, and a
    // missing source is skipped.
    string folderPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
    string scriptPathFrom = FileIO.PathCombine(folderPath, GetDirectory(), GetScriptPath(_from.name));
    string scriptPathTo = FileIO.PathCombine(folderPath, GetDirectory(), GetScriptPath());
    FileIO.DeleteFile(scriptPathTo);
    if (FileIO.CheckFileExists(scriptPathFrom))
    {
      FileIO.MoveFile(scriptPathFrom, scriptPathTo);
    }
    if (isDnD)
    {
      scriptPathFrom = FileIO.PathCombine(folderPath, GetDirectory(), GetDnDLayoutPath(_from.name));
      scriptPathTo = FileIO.PathCombine(folderPath, GetDirectory(), GetDnDLayoutPath());
      FileIO.DeleteFile(scriptPathTo);
      if (FileIO.CheckFileExists(scriptPathFrom))
      {
        FileIO.MoveFile(scriptPathFrom, scriptPathTo);
      }
    }
  }
}
