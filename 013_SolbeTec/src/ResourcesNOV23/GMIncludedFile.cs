/*
 * Represents a file bundled with the project, recording the directory it lives in (normalised on
 * every set) and a copy-to mask. It appears to text-providing views as a single document whose
 * path is filePath joined with the resource name. It has no resource path or directory of its own,
 * and Rename reports success without calling the base rename.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract()]
    [InspectableClass()]
    public class GMIncludedFile : ResourceBase, IProvideText
    {
        /// <summary>
        /// -1 in a long has every bit set, so the mask starts with all bits on.
        /// </summary>
        private long mCopyToMask = -1;
        private string mFilePath = "";

        [DataMember]
        [Inspectable("", null, 20, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_IncludedFile", Order = 100)]
        public long CopyToMask
        {
            get { return GetConfigValue(mCopyToMask, "CopyToMask"); }
            set { SetConfigValueAndThrowChange(value, ref mCopyToMask, false, "CopyToMask"); }
        }

        [DataMember]
        public string filePath
        {
            get { return GetValue(mFilePath, "filePath"); }
            set { SetValueAndThrowChange(FileIO.ResourceReferencePath(value), ref mFilePath, "filePath"); }
        }

        /// <summary>
        /// Each access builds a new one-element array whose link is labelled with the file's name.
        /// </summary>
        IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new DocumentLink[] { new DocumentLink(this, fullFilePath, "_Argument0", name, false) };

        string IProvideText.CreateNewDocumentCommand => null;

        string IProvideText.DeleteDocumentCommand => null;

        string IProvideText.DocumentContextMenuCommand => null;

        string IProvideText.DocumentLinksSourceProperty => null;

        protected override bool Rename(string _newName)
        {
            return true;
        }

        /// <summary>
        /// Example: filePath "datafiles" and name "a.txt" give "datafiles/a.txt" after
        /// normalisation.
        /// </summary>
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
