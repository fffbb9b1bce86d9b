using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
	/// <summary>
	/// Notes resource whose text lives in "notes/&lt;name&gt;/&lt;name&gt;.txt" beside its .yy
	/// file.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	[InspectableLayout(FillLayout = true)]
	public class GMNotes : ResourceBase
	{
		public GMNotes()
		{
			// New notes start at 1.1, so Upgrade moves files only for older loaded data.
			version = new SerialiseVersion(1, 1);
		}

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine(new string[] { "notes", _name != null ? _name : name ?? string.Empty });
		}

		public string GetNotesPath(string _name = null)
		{
			string fname = (_name != null ? _name : name);
			return fname + ".txt";
		}

		[Inspectable("Inspector_Notes", null, AllowCoalesce = false, CustomLayout = "Inspector_DocPreview")]
		public string NotesPath
		{
			get
			{
				string projPath = ProjectInfo.GetProjectPath(project);
				string folderPath = FileIO.FolderName(projPath);

				return FileIO.PathCombine(new string[] { folderPath, GetDirectory(), GetNotesPath() });
			}
		}

		public override List<string> GetAllFilePaths()
		{
			return new List<string>() { path, FileIO.PathCombine(new string[] { GetDirectory(), GetNotesPath() }) };
		}

		protected override bool Rename(string _newName)
		{
			if (IsActive == true && project?.isReadOnly == true)
				return true;

			string oldName = name;
			if (base.Rename(_newName))
			{
				string oldFontPath = GetNotesPath(oldName);
				string newFontPath = GetNotesPath(_newName);

				if (!RenameResourceFile(_newName, oldFontPath, newFontPath))
					return false;

				return true;

			}

			return false;
		}

		/// <summary>
		/// Moves the source's text file to this copy's name, dropping any file already at the
		/// destination; with no source file nothing is moved.
		/// </summary>
		public override void PostDuplicate(ResourceBase _from)
		{
			string projPath = ProjectInfo.GetProjectPath(project);
			string folderPath = FileIO.FolderName(projPath);

			string src = FileIO.PathCombine(new string[]{ folderPath, GetDirectory(), GetNotesPath(_from.name) });
			string dest = FileIO.PathCombine(new string[]{ folderPath, GetDirectory(), GetNotesPath() });

			FileIO.DeleteFile(dest);
			if( FileIO.CheckFileExists(src) )
				FileIO.MoveFile(src, dest);
		}

		/// <summary>
		/// Notes are not referred to by name.
		/// </summary>
		public override bool ReferencedByName()
		{
			return false;
		}


		public override string Upgrade(string _object)
		{
			JObject obj = JObject.Parse(_object);

			// Before 1.1 files sat flat in "notes"; they are moved into "notes/<name>". The old
			// file is deleted only after a successful copy.
			if (loadedVersion < "1.1")
			{
				// ok, this is a note file that is in the old location - we need to move it to the new location
				// this one uses some of the old pathing functions that no longer exist
				string folderPath = FileIO.FolderName(ProjectInfo.GetProjectPath(ProjectInfo.Loading));

				string _objName = obj["name"]?.ToString();

				string oldNotesOnly = FileIO.PathCombine(new string[] { folderPath, "notes", GetPath(_objName) });
				string newNotesOnly = FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName), GetPath(_objName) });
				if (FileIO.CheckFileExists(oldNotesOnly))
				{
					// make sure the new folder exists
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName) })))
					{
						FileIO.CreateFolder(FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName) }));
					}

					// copy note across
					if (FileIO.CopyFile(oldNotesOnly, newNotesOnly))
					{
						// delete old file if it all worked
						FileIO.DeleteFile(oldNotesOnly);
					}
				}

				string oldNotesPath = FileIO.PathCombine(new string[] { folderPath, "notes", GetNotesPath(_objName) });
				string newNotesPath = FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName), GetNotesPath(_objName) });
				if (FileIO.CheckFileExists(oldNotesPath))
				{
					// make sure the new folder exists
					if (!FileIO.CheckFolderExists(FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName) })))
					{
						FileIO.CreateFolder(FileIO.PathCombine(new string[] { folderPath, GetDirectory(_objName) }));
					}

					// copy note across
					if (FileIO.CopyFile(oldNotesPath, newNotesPath))
					{
						// delete old file if it all worked
						FileIO.DeleteFile(oldNotesPath);
					}
				}

				// plus add in some redirects as well
				string oldNotesIdPath = $"notes/{_objName}.yy";
				string newNotesIdPath = $"notes/{_objName}/{_objName}.yy";
				ProjectInfo.AddIdReferenceRedirect(oldNotesIdPath, newNotesIdPath);
			}

			// now we have loaded it up ok, we can update it to the latest version.
			version = new SerialiseVersion(1, 1);
			obj["resourceVersion"] = resourceVersion.ToString();
			return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
		}

	}
}
