/*
 * Models a notes resource whose text lives in "<name>.txt" inside "notes/<name>", shown in the
 * inspector through an absolute path. Renaming and duplicating move that text file along with the
 * resource. Upgrade moves files from the older flat "notes" layout into per-note folders and
 * registers a redirect for the old id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    [InspectableLayout(FillLayout = true)]
    public class GMNotes : ResourceBase, IProvideText
    {
        public GMNotes()
        {
            // New instances start at version 1.1, the layout that Upgrade produces.
            version = new SerialiseVersion(1, 1);
        }

        public override string GetDirectory(string _name = null)
        {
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
                // Absolute path: the project file's folder, then the note's directory, then the
                // .txt file name.
                var folder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(folder, GetDirectory(), GetNotesPath());
            }
        }

        public IReadOnlyList<string> DocumentPaths => new[] { NotesPath };

        public bool IsDocumentVisualized => false;

        public override List<string> GetAllFilePaths()
        {
            return new List<string>
            {
                path,
                FileIO.PathCombine(GetDirectory(), GetNotesPath())
            };
        }

        protected override bool Rename(string _newName)
        {
            // On a read-only project an active note reports success without renaming anything.
            if (IsActive && project?.isReadOnly == true)
            {
                return true;
            }
            var oldName = name;
            if (base.Rename(_newName))
            {
                string oldNotesPath = GetNotesPath(oldName);
                string newNotesPath = GetNotesPath(_newName);
                // The text file is renamed only after the base rename succeeds, and the result is
                // false if that file rename fails.
                if (!RenameResourceFile(_newName, oldNotesPath, newNotesPath))
                    return false;
                return true;
            }
            return false;
        }

        public override void PostDuplicate(ResourceBase _from)
        {
            var folder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string from = FileIO.PathCombine(folder, GetDirectory(), GetNotesPath(_from.name));
            string to = FileIO.PathCombine(folder, GetDirectory(), GetNotesPath());
            FileIO.DeleteFile(to);
            if (FileIO.CheckFileExists(from))
            {
                FileIO.MoveFile(from, to);
            }
        }

        public override bool ReferencedByName()
        {
            return false;
        }

        public override string Upgrade(string _object)
        {
            var jObject = JObject.Parse(_object);
            // Before 1.1, both files sat directly in "notes"; each is moved into the per-note
            // folder, which is created if needed.
            if (loadedVersion < "1.1")
            {
                string folder = FileIO.FolderName(ProjectInfo.GetProjectPath(ProjectInfo.Loading));
                var myName = jObject["name"]?.ToString();

                string oldMain = FileIO.PathCombine(folder, "notes", GetPath(myName));
                string newMain = FileIO.PathCombine(folder, GetDirectory(myName), GetPath(myName));
                if (FileIO.CheckFileExists(oldMain))
                {
                    if (!FileIO.CheckFolderExists(FileIO.PathCombine(folder, GetDirectory(myName))))
                    {
                        FileIO.CreateFolder(FileIO.PathCombine(folder, GetDirectory(myName)));
                    }
                    // Each old file is deleted only after its copy succeeds, so a failed copy
                    // leaves the original in place.
                    if (FileIO.CopyFile(oldMain, newMain))
                    {
                        FileIO.DeleteFile(oldMain);
                    }
                }
                
                string oldNotes = FileIO.PathCombine(folder, "notes", GetNotesPath(myName));
                string newNotes = FileIO.PathCombine(folder, GetDirectory(myName), GetNotesPath(myName));
                if (FileIO.CheckFileExists(oldNotes))
                {
                    if (!FileIO.CheckFolderExists(FileIO.PathCombine(folder, GetDirectory(myName))))
                    {
                        FileIO.CreateFolder(FileIO.PathCombine(folder, GetDirectory(myName)));
                    }
                    if (FileIO.CopyFile(oldNotes, newNotes))
                    {
                        FileIO.DeleteFile(oldNotes);
                    }
                }

                string oldId = "notes/" + myName + ".yy";
                string newId = "notes/" + myName + "/" + myName + ".yy";
                ProjectInfo.AddIdReferenceRedirect(oldId, newId);
            }

            // The version is set to 1.1 whether or not the move ran, and resourceVersion is
            // written back into the JSON.
            version = new SerialiseVersion(1, 1);
            jObject["resourceVersion"] = resourceVersion.ToString();

            return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
