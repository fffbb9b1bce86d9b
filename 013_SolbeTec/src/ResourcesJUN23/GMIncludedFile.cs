/*
 * Models an included file by a normalised folder path and a 64-bit copy-to mask. The resource has
 * no path or directory of its own, and renaming always succeeds without touching disk.
 */
using GMSCLibrary23;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeTec.ProjectToolLib;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMIncludedFile : ResourceBase
    {
        /// <summary>
        /// -1 sets all 64 bits of the mask.
        /// </summary>
        private long mCopyToMask = -1L;
        [DataMember]
        [InspectableIgnore]
        public long CopyToMask
        {
            get { return GetConfigValue(mCopyToMask); }
            set { SetConfigValueAndThrowChange(value, ref mCopyToMask, false); }
        }

        private string mFilePath = "";
        [DataMember]
        [InspectableReadOnly]
        public string filePath
        {
            get { return GetValue(mFilePath); }
            // Values are normalised on write, so the stored path is always the normalised form.
            set { SetValueAndThrowChange(FileIO.ResourceReferencePath(value), ref mFilePath); }
        }

        public IReadOnlyList<string> DocumentPaths => new[] { filePath };

        public bool IsDocumentVisualized => false;

        protected override bool Rename(string _newName)
        {
            return true;
        }

        public string fullFilePath
        {
            // Joins the folder path with the resource name and normalises the result.
            get { return FileIO.ResourceReferencePath(FileIO.PathCombine(filePath, name)); }
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }
    }
}
