/*
 * Gives read access to a GMIncludedFile_Model's properties as get-only pass-throughs, while the
 * controller holds the guarded setters. filePath is the one property here with a setter, checked
 * only against the model's locked flag before the model's own checks run. resourceName and
 * setIncludeFileName forward to the model.
 */
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.MVCFormat;

using System;

namespace SolbeTec.MVCFormat
{
	public class GMIncludedFile_View : GMResource_View
	{
		#region MVC Management
		
		/// <summary>
		/// The constructor only accepts a GMIncludedFile_Model, so this cast matches the model
		/// handed to the base class.
		/// </summary>
		GMIncludedFile_Model objectModel { get { return m_pObject as GMIncludedFile_Model; } }
		internal override Type ModelType { get { return typeof(GMIncludedFile_Model); } }

		public Type parentType
		{
			get { return typeof(GMResource_View); }
		}

		public GMResource_View parent
		{
			// Returns this same instance, typed as its base view.
			get { return this; }
		}

		#region GENERATED CODE   
		public string origName
		{
			get { return objectModel.origName; }
		}
		public bool exists
		{
			get { return objectModel.exists; }
		}
		public int size
		{
			get { return objectModel.size; }
		}
		public int exportAction
		{
			get { return objectModel.exportAction; }
		}
		public string exportDir
		{
			get { return objectModel.exportDir; }
		}
		public bool overwrite
		{
			get { return objectModel.overwrite; }
		}
		public bool freeData
		{
			get { return objectModel.freeData; }
		}
		public bool removeEnd
		{
			get { return objectModel.removeEnd; }
		}
		public bool store
		{
			get { return objectModel.store; }
		}
		public Int64 CopyToMask
		{
			get { return objectModel.CopyToMask; }
		}
		public string tags
		{
			get { return objectModel.tags; }
		}
		public string fileName
		{
			get { return objectModel.fileName; }
		}
		public string filePath
		{
			get { return objectModel.filePath; }
			// The locked check is repeated in the model setter, which also skips deleted models
			// and equal values.
			set { if( !objectModel.locked ) objectModel.filePath = value; }
		}
		#endregion GENERATED CODE
		#endregion MVC
		
		#region CONSTRUCTION
		public GMIncludedFile_View( GMIncludedFile_Model _model )
			: base( _model )
		{
		}
		
		/// <summary>
		/// Typed wrapper over the base Clone. The cast throws if the base returns another type.
		/// </summary>
		public new GMIncludedFile_View Clone()
		{
			return (GMIncludedFile_View)base.Clone();
		}
		#endregion CONSTRUCTION
		
		#region PROPERTIES

		#endregion PROPERTIES
		
		#region METHODS

		/// <summary>
		/// Defers to the model, so the view reports the same joined path as the controller.
		/// </summary>
		override public string resourceName()
		{
			return objectModel.resourceName();
		}

		public void setIncludeFileName(string _name)
		{
			objectModel.setIncludeFileName(_name);
		}

		#endregion METHODS
	}
}
