using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.Json23;
using SolbeTec.Utilities;

namespace SolbeTec.ResourcesNOV23
{
	// a resource that contains a reference to a .txt file (either html or plain)
	[DataContract, InspectableLayout(FillLayout = true)]
	public class GMNotes : ResourceBase, IProvideText
	{
		public GMNotes()
		{
			version = new SerialiseVersion(1, 1);
		}

		public override string GetDirectory(string _name = null)
		{
			// Falls back to an empty name so a nameless resource yields the bare "notes" folder
			// rather than a null path.
			return FileIO.PathCombine("notes", _name ?? name ?? string.Empty);
		}

		public string GetNotesPath(string _name = null)
		{
			return (_name ?? name) + ".txt";
		}
		
		[Inspectable("Inspector_Notes", null, 33, CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
		public string NotesPath
		{
			get
			{
				var projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				return FileIO.PathCombine(projectDir, GetDirectory(), GetNotesPath());
			}
		}

		IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
		{
			get
			{
				return
					new[]
					{
						new DocumentLink(this, NotesPath, "_Argument0", name)
					};
			}
		}

		string IProvideText.CreateNewDocumentCommand { get { return null; } }
		string IProvideText.DeleteDocumentCommand { get { return null; } }
		string IProvideText.DocumentContextMenuCommand { get { return null; } }
		string IProvideText.DocumentLinksSourceProperty { get { return null; } }

		// returns a list of all of the files that relate to this resource
		public override List<string> GetAllFilePaths()
		{
			List<string> files = new List<string>();
			// Holds the metadata path beside the text file, so both travel together when the
			// resource's files are handled.
			files.Add(path);
			files.Add(FileIO.PathCombine(GetDirectory(), GetNotesPath()));
			return files;
		}

		// rename override also renames the [name].txt file
		protected override bool Rename(string _newName)
		{
			// Do not rename from GMTools.
			if (!IsActive || project?.isReadOnly == true) return true;

			var oldName = name;
			if (base.Rename(_newName))
			{
				var oldPath = GetNotesPath(oldName);
				var newPath = GetNotesPath(_newName);

				// The base rename has already succeeded here, so a false return leaves the
				// resource renamed but its text file under the old name.
				if (!RenameResourceFile(_newName, oldPath, newPath)) return false;
				return true;
			}
			return false;
		}

		public override void PostDuplicate(ResourceBase _from)
		{
			var projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			var oldPath = FileIO.PathCombine(projectDir, GetDirectory(), GetNotesPath(_from.name));
			var newPath = FileIO.PathCombine(projectDir, GetDirectory(), GetNotesPath());
			// if there's a destination file, kill it
			FileIO.DeleteFile(newPath);
			// if there's an existing file at the source, move it over
			if (FileIO.CheckFileExists(oldPath))
				FileIO.MoveFile(oldPath, newPath);
		}

		public override bool ReferencedByName()
		{
			return false;
		}

		public override string Upgrade(string _object)
		{
			// look into the text so we can modify it
			var json = JObject.Parse(_object);

			// Projects saved before 1.1 kept notes flat under "notes"; this moves both files into
			// a per-note folder, e.g. notes/Foo.txt becomes notes/Foo/Foo.txt.
			if (loadedVersion < "1.1")
			{
				var projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(ProjectInfo.Loading));
				var name = json["name"]?.ToString();

				// move ".yy" file first
				var oldMetaFilePath = FileIO.PathCombine(projectPath, "notes", GetPath(name));
				var newMetaFilePath = FileIO.PathCombine(projectPath, GetDirectory(name), GetPath(name));
				if (FileIO.CheckFileExists(oldMetaFilePath))
				{
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(projectPath, GetDirectory(name))))
					{
						FileIO.CreateFolder(FileIO.PathCombine(projectPath, GetDirectory(name)));
					}
					// Copy then delete, so a failed copy leaves the original in place; the source
					// is removed only after the copy succeeds.
					if (FileIO.CopyFile(oldMetaFilePath, newMetaFilePath))
						FileIO.DeleteFile(oldMetaFilePath);
				}

				// move notes ".txt"
				var oldFilePath = FileIO.PathCombine(projectPath, "notes", GetNotesPath(name));
				var newFilePath = FileIO.PathCombine(projectPath, GetDirectory(name), GetNotesPath(name));
				if (FileIO.CheckFileExists(oldFilePath))
				{
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(projectPath, GetDirectory(name))))
					{
						FileIO.CreateFolder(FileIO.PathCombine(projectPath, GetDirectory(name)));
					}
					if (FileIO.CopyFile(oldFilePath, newFilePath))
						FileIO.DeleteFile(oldFilePath);
				}

				// redirect references from the old id to the new one
				var oldId = "notes/" + name + ".yy";
				var newId = "notes/" + name + "/" + name + ".yy";
				ProjectInfo.AddIdReferenceRedirect(oldId, newId);
			}

			// Set after any upgrade so the resource reports the current version whichever branch
			// ran.
			version = new SerialiseVersion(1, 1);

			// add the resource version
			json["resourceVersion"] = resourceVersion.ToString();

			// and return the serialised result
			return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
		}
	}
}
