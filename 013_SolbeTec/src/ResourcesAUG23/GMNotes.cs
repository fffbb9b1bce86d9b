/*
 * Describes a notes resource whose text lives in a "<name>.txt" file inside a "notes/<name>"
 * directory, together with its metadata file. Rename and PostDuplicate move that text file so it
 * follows the resource name, and NotesPath gives its absolute path for the inspector's document
 * preview. Upgrade migrates data loaded from before version 1.1, when both files sat directly in
 * "notes", into the per-note directory, and records a redirect from the old metadata path to the
 * new one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [InspectableLayout(FillLayout = true)]
    public class GMNotes : ResourceBase, IProvideText
    {
        public GMNotes()
        {
            // New notes start at version 1.1, so they already use the per-note directory layout
            // that Upgrade migrates to.
            version = new SerialiseVersion(1, 1);
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(new string[]
                                            {
                                                "notes",
                                                _name ?? name ?? string.Empty
                                            });
        }

        public string GetNotesPath(string _name = null)
        {
            return (_name ?? name) + ".txt";
        }

        [Inspectable("Inspector_Notes", CustomLayout = "Inspector_DocPreview", AllowCoalesce = false)]
        public string NotesPath
        {
            get
            {
                // Joins the folder containing the project file with the notes directory and the
                // text file name, giving an absolute path.
                var appPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(appPath, GetDirectory(), GetNotesPath());
            }
        }

        public IReadOnlyList<string> DocumentPaths
        {
            get { return new[] { NotesPath }; }
        }

        public bool IsDocumentVisualized => false;

        public override List<string> GetAllFilePaths()
        {
            var retval = new List<string>
                {
                    path,
                    FileIO.PathCombine(GetDirectory(), GetNotesPath())
                };
            return retval;
        }

        protected override bool Rename(string _newName)
        {
            bool canRename = true;
            // As with fonts, an active note in a read-only project reports success without
            // renaming anything.
            if (IsActive && project?.isReadOnly == true)
            {
                canRename = false;
            }

            if (!canRename)
                return true;

            var oldName = name;

            // Rename base
            if (base.Rename(_newName))
            {
                // Rename associated note file
                var oldNote = GetNotesPath(oldName);
                var newNote = GetNotesPath(_newName);
                // A failed text file move makes the rename report false after the base rename has
                // already succeeded.
                if (!RenameResourceFile(_newName, oldNote, newNote))
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes any text file already at this note's name, then moves the file named after the
        /// source, looked up in this note's directory, onto that name. If the source file is
        /// missing, this note is left with no text file.
        /// </summary>
        public override void PostDuplicate(ResourceBase _from)
        {
            var appPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            var fromNotesPath = FileIO.PathCombine(appPath, GetDirectory(), GetNotesPath(_from.name));
            var toNotesPath = FileIO.PathCombine(appPath, GetDirectory(), GetNotesPath());
            FileIO.DeleteFile(toNotesPath);
            if (FileIO.CheckFileExists(fromNotesPath))
            {
                FileIO.MoveFile(fromNotesPath, toNotesPath);
            }
        }

        public override bool ReferencedByName()
        {
            return false;
        }

        public override string Upgrade(string _object)
        {
            JObject retval = JObject.Parse(_object);

            // The migration runs only for data older than 1.1. In either case the version is then
            // set to 1.1 and written back into the JSON.
            if (loadedVersion < "1.1")
            {
                // changed to using a directory
                string appPath = FileIO.FolderName(ProjectInfo.GetProjectPath(ProjectInfo.Loading));
                var name = retval["name"]?.ToString(); // we have to double check that name is populated, because it is used for all file operations
                // note: done as if it were a folder in the root, will make mistakes on actual folders

                var oldPath = FileIO.PathCombine(appPath, "notes", GetPath(name));
                var newPath = FileIO.PathCombine(appPath, GetDirectory(name), GetPath(name));
                // Each file is copied, and the old one is deleted only after the copy succeeds, so
                // a failed copy leaves the original in place. The target directory is created
                // first when it is missing.
                if (FileIO.CheckFileExists(oldPath))
                {
                    if (!FileIO.CheckFolderExists(FileIO.PathCombine(appPath, GetDirectory(name))))
                    {
                        FileIO.CreateFolder(FileIO.PathCombine(appPath, GetDirectory(name)));
                    }

                    if (FileIO.CopyFile(oldPath, newPath))
                    {
                        FileIO.DeleteFile(oldPath);
                    }
                }

                var oldNotesPath = FileIO.PathCombine(appPath, "notes", GetNotesPath(name));
                var newNotesPath = FileIO.PathCombine(appPath, GetDirectory(name), GetNotesPath(name));
                if (FileIO.CheckFileExists(oldNotesPath))
                {
                    if (!FileIO.CheckFolderExists(FileIO.PathCombine(appPath, GetDirectory(name))))
                    {
                        FileIO.CreateFolder(FileIO.PathCombine(appPath, GetDirectory(name)));
                    }

                    if (FileIO.CopyFile(oldNotesPath, newNotesPath))
                    {
                        FileIO.DeleteFile(oldNotesPath);
                    }
                }

                var old = "notes/" + name + ".yy";
                var newest = "notes/" + name + "/" + name + ".yy";
                ProjectInfo.AddIdReferenceRedirect(old, newest);
            }

            version = new SerialiseVersion(1, 1);
            // The version field is refreshed before the object is re-serialised with the default
            // settings.
            retval["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(retval, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
