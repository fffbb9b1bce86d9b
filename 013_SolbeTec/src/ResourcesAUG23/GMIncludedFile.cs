/*
 * Represents an included file found by a folder path plus the resource name. It reports that
 * combined, normalised path as its single document, and returns fixed results for rename, metadata
 * path and directory.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [InspectableClass]
    public class GMIncludedFile : ResourceBase, IProvideText
    {
        /// <summary>
        /// Starts at -1, which sets every bit of the long.
        /// </summary>
        private long mCopyToMask = -1;
        [DataMember]
        [Inspectable("", CustomLayout = "Inspector_IncludedFile", Category = "Inspector_Category_Properties", Order = 100)]
        public long CopyToMask
        {
            get { return GetConfigValue(mCopyToMask); }
            set { SetConfigValueAndThrowChange(value, ref mCopyToMask); }
        }

        private string mFilePath = "";
        [DataMember]
        public string filePath
        {
            get { return GetValue(mFilePath); }
            // Every path written here is normalised through ResourceReferencePath before it is
            // stored.
            set { SetValueAndThrowChange(FileIO.ResourceReferencePath(value), ref mFilePath); }
        }

        public IReadOnlyList<string> DocumentPaths
        {
            get { return new[] { fullFilePath }; }
        }

        public bool IsDocumentVisualized => false;

        protected override bool Rename(string _newName)
        {
            // Accepts any new name without touching files.
            return true;
        }

        public string fullFilePath => FileIO.ResourceReferencePath(FileIO.PathCombine(filePath, name));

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
