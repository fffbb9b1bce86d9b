/*
 * Represents a notes resource whose text is kept in a separate .txt file inside a per-resource
 * folder, notes/<name>/<name>.txt. GetDirectory and GetNotesPath build the relative pieces;
 * NotesPath joins them under the project's folder for the inspector preview and for the single
 * IProvideText document link. GetAllFilePaths, Rename and PostDuplicate keep that text file in
 * step with the resource. Upgrade moves older projects' files out of the flat notes/ folder into
 * the per-resource folder and redirects the old ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	[DataContract]
	[InspectableLayout(FillLayout = true)]
	public class GMNotes : ResourceBase, IProvideText
	{
		public override string GetDirectory(string _name = null)
		{
			// For name "Intro" this yields notes/Intro; if both names are null, an empty segment
			// is combined instead.
			return FileIO.PathCombine("notes", _name ?? name ?? string.Empty);
		}
		public string GetNotesPath(string _name = null)
		{
			// Gives a bare file name, not a path: "Intro" becomes "Intro.txt", and a null name
			// gives ".txt" because concatenating null adds nothing.
			return (_name ?? name) + ".txt";
		}

		[Inspectable("Inspector_Notes", null, 33, CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
		public string NotesPath
		{
			get
			{
				// The notes live under the folder that holds the project file, not under the
				// project file path itself.
				string	resourcePath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				return FileIO.PathCombine(resourcePath, GetDirectory(), GetNotesPath());
			}
		}
		
		IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => [new DocumentLink(this, NotesPath, "_Argument0", name)];
		
		string IProvideText.CreateNewDocumentCommand => null;
		string IProvideText.DeleteDocumentCommand => null;
		string IProvideText.DocumentContextMenuCommand => null;
		string IProvideText.DocumentLinksSourceProperty => null;

		public override List<string> GetAllFilePaths()
		{
			List<string> res = new();

			// Unlike NotesPath, the notes entry below is relative, e.g. notes/Intro/Intro.txt.
			res.Add(path);
			res.Add(FileIO.PathCombine(GetDirectory(), GetNotesPath()));

			return res;
		}

		protected override bool Rename(string _newName)
		{
			// Inactive or read-only resources report success without touching any file.
			if (!IsActive || project?.isReadOnly == true)
			{
				return true;
			}

			// Captured before base.Rename runs, because the old notes file name is built from it.
			string	oldName = name;

			if (base.Rename(_newName))
			{
				string	oldNotesPath = GetNotesPath(oldName);
				string	newNotesPath = GetNotesPath(_newName);

				if (!RenameResourceFile(_newName, oldNotesPath, newNotesPath)) return false;

				return true;
			}
			
			return false;
		}

		public override void PostDuplicate(ResourceBase _from)
		{
			// GetDirectory() uses this copy's name, so renaming "Intro" into "Intro_1" looks for
			// notes/Intro_1/Intro.txt and moves it to notes/Intro_1/Intro_1.txt.
			string	resourcePath		= FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			string	originalNotesPath	= FileIO.PathCombine(resourcePath, GetDirectory(), GetNotesPath(_from.name));
			string	duplicatedNotesPath	= FileIO.PathCombine(resourcePath, GetDirectory(), GetNotesPath());

			// Any file already at the target is removed first so the move can take its place.
			FileIO.DeleteFile(duplicatedNotesPath);
			if (FileIO.CheckFileExists(originalNotesPath))
			{
				FileIO.MoveFile(originalNotesPath, duplicatedNotesPath);
			}

		}

		public override bool ReferencedByName()
		{
			return false;
		}

		public override string Upgrade(string _object)
		{
			JObject	root		= JObject.Parse(_object);
			
			// Before 1.1 both the resource file and its .txt sat directly in notes/; this block
			// moves each into notes/<name>/.
			if (loadedVersion < "1.1")
			{
				string	workingPath     = FileIO.FolderName(ProjectInfo.GetProjectPath(ProjectInfo.Loading));
				string	objectName		= root["name"]?.ToString();
				string	oldPath			= FileIO.PathCombine(workingPath, "notes", GetPath(objectName));
				string	newPath			= FileIO.PathCombine(workingPath, GetDirectory(objectName), GetPath(objectName));

				if (FileIO.CheckFileExists(oldPath))
				{
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(workingPath, GetDirectory(objectName))))
					{
						FileIO.CreateFolder(FileIO.PathCombine(workingPath, GetDirectory(objectName)));
					}
					// The old file is deleted only after a successful copy, so a failed copy
					// leaves it where it was.
					if (FileIO.CopyFile(oldPath, newPath))
					{
						FileIO.DeleteFile(oldPath);
					}
				}

				string	oldNotePath = FileIO.PathCombine(workingPath, "notes", GetNotesPath(objectName));
				string	newNotePath = FileIO.PathCombine(workingPath, GetDirectory(objectName), GetNotesPath(objectName));

				if (FileIO.CheckFileExists(oldNotePath))
				{
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(workingPath, GetDirectory(objectName))))
					{
						FileIO.CreateFolder(FileIO.PathCombine(workingPath, GetDirectory(objectName)));
					}
					if (FileIO.CopyFile(oldNotePath, newNotePath))
					{
						FileIO.DeleteFile(oldNotePath);
					}
				}

				// For "Intro" the redirect maps notes/Intro.yy to notes/Intro/Intro.yy, so
				// references using the old id still resolve.
				string	oldId	= "notes/" + objectName + ".yy";
				string	newId	= "notes/" + objectName + "/" + objectName + ".yy";

				ProjectInfo.AddIdReferenceRedirect(oldId, newId);
			}
			
			// Set to 1.1 whether or not the migration block ran.
			version					= new SerialiseVersion(1, 1);

			root["resourceVersion"] = resourceVersion.ToString();
			
			return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
		}

		#region Constructor / Destructor

		public GMNotes()
		{
			// New instances start at 1.1, the layout that Upgrade migrates older data to.
			version = new SerialiseVersion(1, 1);
		}

		#endregion
	}
}
