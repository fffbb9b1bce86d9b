using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Defines a really weird "includedfile" resource. In GMS1, this actually represented a texture, complete with
	/// frames, positions etc., which was then added to a special "includedfile" TPE. However, in GMS2, they modified
	/// this to now represent a generic text file with no display or manipulation functionality - any display must be
	/// manually handled in code. As a more descriptive name, it is named GMTextFile. However, we deserialise to this
	/// type from a resource "type" of includedfile.
	/// </summary>
	[DataContract]
	[Inspector.InspectableClass]
	public class GMIncludedFile : ResourceBase, IProvideText
	{
		/// <summary>
		/// -1 sets every bit, so by default the file is copied to all targets.
		/// </summary>
		private long mCopyToMask = -1;
		private string mFilePath = "";

		[DataMember]
		[Inspector.Inspectable("", null,
			Category = "Inspector_Category_Properties", Order = 100, CustomLayout = "Inspector_IncludedFile")]
		public long CopyToMask
		{
			get => GetConfigValue(mCopyToMask);
			set => SetConfigValueAndThrowChange(value, ref mCopyToMask, false);
		}

		[DataMember]
		public string filePath
		{
			get => GetValue(mFilePath);
			// Paths are normalised to resource-reference form on every assignment.
			set => SetValueAndThrowChange(FileIO.ResourceReferencePath(value), ref mFilePath);
		}

		IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => new[] {
			new DocumentLink(this, fullFilePath, "_Argument0", name, false, null)
		};

		string IProvideText.CreateNewDocumentCommand => null;

		string IProvideText.DeleteDocumentCommand => null;

		string IProvideText.DocumentContextMenuCommand => null;

		string IProvideText.DocumentLinksSourceProperty => null;


		#region Renaming and Movement

		/// <summary>
		/// Renaming touches no files here and always succeeds.
		/// </summary>
		protected override bool Rename(string _newName)
			=> true;
		#endregion

		/// <summary>
		/// The name is the file name inside filePath.
		/// </summary>
		public string fullFilePath => FileIO.ResourceReferencePath(FileIO.PathCombine(filePath, name));

		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}

		public override bool HasOwnDirectory() => false;
	}
}
