/*
 * Models a script resource whose code lives in a file beside its descriptor, and keeps those files
 * in step with the resource. Path helpers build the folder as scripts/<name> and the file name as
 * <name>.gml, or <name>.js when the project is flagged Ecma, plus a further .dnd for the visual
 * layout. The inspector path, the document preview link, the file list, renaming and duplication
 * all derive their paths from these helpers. Every helper takes an optional name, so old and new
 * paths come from the same code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using GMSCLibrary23;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources;

[DataContract]
[InspectableLayout(FillLayout = true)]
public partial class GMScript : ResourceBase, IProvideText {
    bool mIsDnD;
    bool mIsCompatibility;
        
    [DataMember]
    [InspectableIgnore]
    public bool isDnD {
        get => this.GetValue(this.mIsDnD);
        set => this.SetValueAndThrowChange(value, ref this.mIsDnD);
    }

    [DataMember]
    [InspectableIgnore]
    public bool isCompatibility {
        get => this.GetValue(this.mIsCompatibility);
        set => this.SetValueAndThrowChange(value, ref this.mIsCompatibility);
    }

    [Inspectable("Inspector_Script", null, 40, CustomLayout = "Inspector_DocPreview", AllowCoalesce = false, AutoExpand = false)]
    public string ScriptPath => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), this.GetDirectory(), this.GetScriptPath());

    #region DocPreview IProvideText

    /// <summary>
    /// A new single-element array is built on each read, so the link follows the current name, path
    /// and isDnD flag.
    /// </summary>
    IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new DocumentLink[] { new(this, this.ScriptPath, "_Argument0", this.name, this.isDnD, "[\"asset_type_icon_font\", \"AT_icon_scripts\"]") };

    string? IProvideText.CreateNewDocumentCommand => null;
    string? IProvideText.DeleteDocumentCommand => null;
    string? IProvideText.DocumentContextMenuCommand => null;
    string? IProvideText.DocumentLinksSourceProperty => null;

    #endregion // DocPreview IProvideText

    public override string GetDirectory( string? _name = null ) => FileIO.PathCombine("scripts", _name ?? this.name ?? string.Empty);

    public string GetScriptPath( string? _name = null ) => (_name ?? this.name ?? string.Empty) + (this.project.isEcma ? ".js" : ".gml");

    public string GetDnDLayoutPath( string? _name = null ) => this.GetScriptPath(_name) + ".dnd";

    /// <summary>
    /// Returns the descriptor path followed by paths relative to the project folder. The .dnd
    /// layout is listed only when isDnD is set.
    /// </summary>
    public override List<string> GetAllFilePaths(){
        List<string> filePaths = new List<string>();
        filePaths.Add(this.path);
        filePaths.Add(FileIO.PathCombine(this.GetDirectory(), this.GetScriptPath()));

        if (this.isDnD){
            filePaths.Add(FileIO.PathCombine(this.GetDirectory(), this.GetDnDLayoutPath()));
        }
        return filePaths;
    }

    protected override bool Rename( string _newName ){
        // Inactive resources and read-only projects skip all file work and report success.
        if (!(this.IsActive is true && this.project?.isReadOnly is not true)) {
            return true;
        }

		// Held before base.Rename so the old file names are built from the name on entry.
		var oldName		= this.name;
		if (base.Rename(_newName)){

			// Describe ScriptPath as string FilePath rather than as an Asset Reference, so that it doesn't get
			// changed automatically during asset renaming. This way we make sure that all script files are renamed.
			var oldGMLPath	= this.GetScriptPath(oldName);
			var newGMLPath	= this.GetScriptPath( _newName);
				if (!this.RenameResourceFile(_newName, oldGMLPath, newGMLPath)) return false;
			if (this.isDnD){
				oldGMLPath	= this.GetDnDLayoutPath(oldName);
				newGMLPath	= this.GetDnDLayoutPath(_newName);
				// The layout file is renamed only after the script file succeeded, and only for
				// visual scripts.
				if (!this.RenameResourceFile(_newName, oldGMLPath, newGMLPath)) return false;
			}
			return true;
		}
		return false;
	}
    
    /// <summary>
    /// Expects the copied files inside this resource's folder but still named after the source. For
    /// scr_a duplicated to scr_a_1 it moves scripts/scr_a_1/scr_a.gml to
    /// scripts/scr_a_1/scr_a_1.gml, deleting any file already at the target first. It does the same
    /// for the .dnd file when isDnD is set.
    /// </summary>
    public override void PostDuplicate( ResourceBase _from ){
        string projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(this.project));
        string file = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetScriptPath(_from.name));
        string newFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetScriptPath());

        FileIO.DeleteFile(newFile);
        if (FileIO.CheckFileExists(file)){
            FileIO.MoveFile(file, newFile);
        }

        if (this.isDnD){
            string dndFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetDnDLayoutPath(_from.name));
            string newDndFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetDnDLayoutPath());
            FileIO.DeleteFile(newDndFile);
            if (FileIO.CheckFileExists(dndFile)){
                FileIO.MoveFile(dndFile, newDndFile);
            }
        }
    }
}
