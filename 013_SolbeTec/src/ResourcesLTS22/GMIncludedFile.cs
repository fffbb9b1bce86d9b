/*
 * Resource for a project-included file. The constructor parents it to ProjectInfo.Loading, and
 * filePath is normalised through ResourceReferencePath on every set. Rename always succeeds,
 * GetPath is empty, and there is no own directory.
 */
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
	[System.Runtime.Serialization.DataContract]
	public class GMIncludedFile : ResourceBase
	{
		public GMIncludedFile()
		{
			parent = ProjectInfo.Loading;
		}

		[System.Runtime.Serialization.DataMember]
		[InspectableIgnore]
		public long CopyToMask
		{
			get { return GetConfigValue(mCopyToMask); }
			set { SetConfigValueAndThrowChange(value, ref mCopyToMask); }
		}

		[System.Runtime.Serialization.DataMember]
		[InspectableReadOnly]
		public string filePath
		{
			get { return GetValue(mFilePath); }
			set { SetValueAndThrowChange(FileIO.ResourceReferencePath(value), ref mFilePath); }
		}

		protected override bool Rename(string _newName) => true;

		// nasty bodge
		public override string GetPath(string _name=null) => string.Empty;
		public override bool HasOwnDirectory() => false;

		/// <summary>
		/// -1 sets every bit of the long.
		/// </summary>
		long mCopyToMask = -1;
		string mFilePath = "";
	}
}
