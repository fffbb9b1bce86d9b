/*
 * Models a shader resource backed by a vertex (.vsh) and a fragment (.fsh) source file in
 * shaders/<name>. The same name-based helpers feed the inspector paths, the two document preview
 * links, the file list, renaming and duplication, so a change to a file name rule applies to all
 * of them. The type field starts as GLSLES.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using GMSCLibrary23;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources;

[DataContract]
[InspectableLayout(FillLayout = true)]
public class GMShader : ResourceBase, IProvideText {
	eShaderType mType = eShaderType.GLSLES;
	
	[DataMember]
	public eShaderType type {
		get => this.GetValue(this.mType);
		set => this.SetValueAndThrowChange(value, ref this.mType);
	}

    public override string GetDirectory( string? _name = null ) => FileIO.PathCombine("shaders", _name ?? this.name ?? string.Empty);
	public string GetVertexShader(string? _name = null) => (_name ?? this.name ?? string.Empty) + ".vsh";
	public string GetFragmentShader(string? _name = null) => (_name ?? this.name ?? string.Empty) + ".fsh";

	[Inspectable("GMShader_VertexShaderPath", null, 55, CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
	public string VertexShaderPath => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), this.GetDirectory(), this.GetVertexShader());
	[Inspectable("GMShader_FragmentShaderPath", null, 65, CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
	public string FragmentShaderPath => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), this.GetDirectory(), this.GetFragmentShader());

	#region DocPreview IProvideText

	/// <summary>
	/// Two links, vertex first, rebuilt on every read from the current paths.
	/// </summary>
	IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new DocumentLink[] {
		new(this, this.VertexShaderPath, "VertexShader"),
		new(this, this.FragmentShaderPath, "FragmentShader")
	};

	string? IProvideText.CreateNewDocumentCommand => null;
	string? IProvideText.DeleteDocumentCommand => null;
	string? IProvideText.DocumentContextMenuCommand => null;
	string? IProvideText.DocumentLinksSourceProperty => null;

	#endregion // DocPreview IProvideText
	
	/// <summary>
	/// Descriptor path first, then the two shader files relative to the project folder.
	/// </summary>
	public override List<string> GetAllFilePaths() {
		List<string> filePaths = new();
		filePaths.Add(this.path);
		filePaths.Add(FileIO.PathCombine(this.GetDirectory(), this.GetVertexShader()));
		filePaths.Add(FileIO.PathCombine(this.GetDirectory(), this.GetFragmentShader()));
		return filePaths;
	}

	protected override bool Rename( string _newName ){
		// Inactive resources and read-only projects return true without touching any file.
		if (!(this.IsActive is true && this.project?.isReadOnly is not true)) {
			return true;
		}

		string? oldName = this.name;

		// Get project folder
		string projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(this.project));

		if (base.Rename(_newName)) {
			// With no previous name there are no old files to rename, so a successful base rename
			// is reported as it is.
			if (oldName == null) return true;
			
			var oldVSHPath	= this.GetVertexShader(oldName);
			var newVSHPath	= this.GetVertexShader(_newName);
			// A failed vertex rename returns false at once, leaving the fragment file under its
			// old name.
			if (!this.RenameResourceFile(_newName, oldVSHPath, newVSHPath)) return false;

			var oldFSHPath = this.GetFragmentShader(oldName);
			var newFSHPath = this.GetFragmentShader(_newName);
			if (!this.RenameResourceFile(_newName, oldFSHPath, newFSHPath)) return false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies arrive in the new resource's folder under the source name. Each of the two files is
	/// moved to the new name after any file already there is removed, and a missing source file is
	/// skipped without error. Example: sh_blur duplicated to sh_blur_1 turns
	/// shaders/sh_blur_1/sh_blur.vsh into shaders/sh_blur_1/sh_blur_1.vsh.
	/// </summary>
	public override void PostDuplicate( ResourceBase _from ){
		string projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(this.project));
		string vertexShaderFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetVertexShader(_from.name));
		string newVertexShaderFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetVertexShader());
		string fragmentShaderFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetFragmentShader(_from.name));
		string newFragmentShaderFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetFragmentShader());

		if (FileIO.CheckFileExists(newVertexShaderFile)) {
			FileIO.DeleteFile(newVertexShaderFile);
		}

		if (FileIO.CheckFileExists(vertexShaderFile)) {
			FileIO.MoveFile(vertexShaderFile, newVertexShaderFile);
		}

		if (FileIO.CheckFileExists(newFragmentShaderFile)) {
			FileIO.DeleteFile(newFragmentShaderFile);
		}

		if (FileIO.CheckFileExists(fragmentShaderFile)) {
			FileIO.MoveFile(fragmentShaderFile, newFragmentShaderFile);
		}
	}
}
