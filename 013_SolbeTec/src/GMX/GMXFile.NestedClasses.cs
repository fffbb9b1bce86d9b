using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

namespace SolbeTec.GMX
{
    /// <summary>
    /// The nested classes of GMXFile (used by GMXFile, GMXFile.Loading, GMXFile.ReadAndPatch
    /// and the package importer): the progress and completion event arguments, a
    /// resource file read from disk, the lists of imported resources whose references are patched
    /// once everything is loaded, and what one resource kind is called in the .gmx file.
    /// </summary>
    public partial class GMXFile
    {
        public class LoadProgressArgs : EventArgs
        {
            public string FileName { get; }
            public int FilesLoaded { get; }
            public int FilesTotal { get; }

            public LoadProgressArgs(string _fileName, int _filesLoaded, int _filesTotal)
            {
                FileName = _fileName;
                FilesLoaded = _filesLoaded;
                FilesTotal = _filesTotal;
            }
        }

        public class LoadCompleteArgs : EventArgs
        {
            public bool Success { get; }
            public int FilesLoaded { get; }
            public int FilesFailed { get; }

            public LoadCompleteArgs(bool _success, int _filesLoaded, int _filesFailed)
            {
                Success = _success;
                FilesLoaded = _filesLoaded;
                FilesFailed = _filesFailed;
            }
        }

        /// <summary>A resource's file as read (null when the read failed).</summary>
        private class ResourceFile
        {
            public readonly GMXResource resource;
            public readonly string xmlData;

            public ResourceFile(GMXResource _resource, string _xmlData)
            {
                resource = _resource;
                xmlData = _xmlData;
            }
        }

        /// <summary>The .gmx element names of one resource kind and the list its resources go to.</summary>
        private class ResTypeInfo
        {
            public readonly string NodeName;
            public readonly string FolderName;
            public readonly IList<GMXResource> ResList;

            public ResTypeInfo(string _nodeName, string _folderName, IList<GMXResource> _resList)
            {
                NodeName = _nodeName;
                FolderName = _folderName;
                ResList = _resList;
            }
        }

        /// <summary>
        /// The objects, sprites, sounds and rooms whose references (by name in the .gmx files) are
        /// patched to the models once every file is loaded: either those the import added
        /// (OnResourceAdded) or, for a whole project, every one the project holds (BuildResourceLists).
        /// </summary>
        internal class PatchData
        {
            /// <summary>Audio groups by their index in the .gmx file, which sounds refer to.</summary>
            public static Dictionary<int, GMAudioGroup_Controller> AudioGroupLookup = new Dictionary<int, GMAudioGroup_Controller>();

            public IList<GMObject_Controller> ObjList { get; } = new List<GMObject_Controller>();
            public IList<GMSprite_Controller> SpriteList { get; } = new List<GMSprite_Controller>();
            public IList<GMSound_Controller> Sounds { get; } = new List<GMSound_Controller>();
            public IList<GMRoom_Controller> RoomList { get; } = new List<GMRoom_Controller>();
            public Dictionary<string, GMObject_Controller> ObjLookup { get; } = new Dictionary<string, GMObject_Controller>();
            public Dictionary<string, GMSprite_Controller> SpriteLookup { get; } = new Dictionary<string, GMSprite_Controller>();

            public void BuildResourceLists()
            {
                foreach (var c in ResourceManager.RetrieveResourceListByType<GMObject_Controller>()) OnResourceAdded(c);
                foreach (var c in ResourceManager.RetrieveResourceListByType<GMSprite_Controller>()) OnResourceAdded(c);
                foreach (var c in ResourceManager.RetrieveResourceListByType<GMSound_Controller>()) OnResourceAdded(c);
                foreach (var c in ResourceManager.RetrieveResourceListByType<GMRoom_Controller>()) OnResourceAdded(c);
            }

            public void OnResourceAdded(ControllerBase _controller)
            {
                switch (_controller)
                {
                    case GMObject_Controller obj: ObjList.Add(obj); break;
                    case GMSprite_Controller spr: SpriteList.Add(spr); SpriteLookup[spr.name] = spr; break;
                    case GMSound_Controller snd: Sounds.Add(snd); break;
                    case GMRoom_Controller room: RoomList.Add(room); break;
                }
            }
        }
    }
}
