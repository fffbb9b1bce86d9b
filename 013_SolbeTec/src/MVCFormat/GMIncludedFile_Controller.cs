/*
 * Exposes a GMIncludedFile_Model to the inspector as editable properties. Each property reads
 * straight from the model and writes only while the model is not locked. The model sits in the
 * base field m_pObject and is reached through the objectModel cast, and the matching view comes
 * from the model's own view property. The fileName setter adds a validation step. resourceName and
 * setIncludeFileName hand off to the model, so their results match what the model computes.
 */
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Inspector;
using System;
using SolbeTec.MVCFormat;


namespace SolbeTec.MVCFormat
{
	[Inspectable( "GMIncludedFile", null, 541, IsLocalised = false )]
	public class GMIncludedFile_Controller : SolbeTec.MVCFormat.GMResource_Controller
	{
		#region MVC Management
		
		/// <summary>
		/// The constructor only accepts a GMIncludedFile_Model, so this as-cast matches the object
		/// handed to the base class.
		/// </summary>
		GMIncludedFile_Model objectModel { get { return m_pObject as GMIncludedFile_Model; } }
		internal override Type ModelType { get { return typeof(GMIncludedFile_Model); } }

		public GMIncludedFile_View view
		{
			// The model creates its view lazily on first access, so reading this property may
			// construct the view.
			get { return m_pObject.view as GMIncludedFile_View; }
		}

		/// <summary>
		/// Paired with parent below: it names the base controller type that parent is typed as.
		/// </summary>
		public Type parentType
		{
			get { return typeof(GMResource_Controller); }
		}

		public GMResource_Controller parent
		{
			// Returns this same instance, typed as its base controller.
			get { return this; }
		}
		
		#region GENERATED CODE
		[Inspectable( "origName", "Inspector_Tooltip_origName", 570, IsLocalised = false )]
		public string origName
		{
			get { return objectModel.origName; }
			// The locked check here is only a first gate. The model setter repeats it, also
			// refuses writes on a deleted model and skips equal values. A refused write is dropped
			// silently rather than raising an error.
			set { if( !objectModel.locked ) objectModel.origName = value; }
		}
		[Inspectable( "exists", "Inspector_Tooltip_exists", 580, IsLocalised = false )]
		public bool exists
		{
			get { return objectModel.exists; }
			set { if( !objectModel.locked ) objectModel.exists = value; }
		}
		[Inspectable( "size", "Inspector_Tooltip_size", 590, IsLocalised = false )]
		public int size
		{
			get { return objectModel.size; }
			set { if( !objectModel.locked ) objectModel.size = value; }
		}
		[Inspectable( "exportAction", "Inspector_Tooltip_exportAction", 600, IsLocalised = false )]
		public int exportAction
		{
			get { return objectModel.exportAction; }
			set { if( !objectModel.locked ) objectModel.exportAction = value; }
		}
		[Inspectable( "exportDir", "Inspector_Tooltip_exportDir", 610, IsLocalised = false )]
		public string exportDir
		{
			get { return objectModel.exportDir; }
			set { if( !objectModel.locked ) objectModel.exportDir = value; }
		}
		[Inspectable( "overwrite", "Inspector_Tooltip_overwrite", 620, IsLocalised = false )]
		public bool overwrite
		{
			get { return objectModel.overwrite; }
			set { if( !objectModel.locked ) objectModel.overwrite = value; }
		}
		[Inspectable( "freeData", "Inspector_Tooltip_freeData", 630, IsLocalised = false )]
		public bool freeData
		{
			get { return objectModel.freeData; }
			set { if( !objectModel.locked ) objectModel.freeData = value; }
		}
		[Inspectable( "removeEnd", "Inspector_Tooltip_removeEnd", 640, IsLocalised = false )]
		public bool removeEnd
		{
			get { return objectModel.removeEnd; }
			set { if( !objectModel.locked ) objectModel.removeEnd = value; }
		}
		[Inspectable( "store", "Inspector_Tooltip_store", 650, IsLocalised = false )]
		public bool store
		{
			get { return objectModel.store; }
			set { if( !objectModel.locked ) objectModel.store = value; }
		}
		[Inspectable( "CopyToMask", "Inspector_Tooltip_CopyToMask", 660, IsLocalised = false )]
		public Int64 CopyToMask
		{
			get { return objectModel.CopyToMask; }
			set { if( !objectModel.locked ) objectModel.CopyToMask = value; }
		}
		[Inspectable( "tags", "Inspector_Tooltip_tags", 670, IsLocalised = false )]
		public string tags
		{
			get { return objectModel.tags; }
			set { if( !objectModel.locked ) objectModel.tags = value; }
		}
		[Inspectable( "fileName", "Inspector_Tooltip_fileName", 681, IsLocalised = false )]
		[LocalisedValidFilename( LocaliseErrorMessage ="Validate_InvalidFilename")]
		public string fileName
		{
			get { return objectModel.fileName; }
			set
			{
				// Short-circuit order means validation runs only when the model is unlocked. The
				// reflected property carries the LocalisedValidFilename attribute, and a false
				// result leaves fileName unchanged without any exception from this setter.
				if( !objectModel.locked && Validation.Validate<string>( value, GetType().GetProperty( "fileName" ), m_pObject, true ))
					objectModel.fileName = value;
			}
		}
		[Inspectable( "filePath", "Inspector_Tooltip_filePath", 691, IsLocalised = false )]
		public string filePath
		{
			get { return objectModel.filePath; }
			set { if( !objectModel.locked ) objectModel.filePath = value; }
		}
		#endregion GENERATED CODE   
		#endregion MVC
		
		#region CONSTRUCTION
		
		/// <summary>
		/// The base constructor stores the model in m_pObject, which objectModel and view read
		/// from.
		/// </summary>
		public GMIncludedFile_Controller( GMIncludedFile_Model _model )
			: base( _model  )
		{
		}
		
		/// <summary>
		/// Hides the base Clone with a typed version. The cast throws InvalidCastException if the
		/// base returns an object of another type.
		/// </summary>
		public new GMIncludedFile_Controller Clone()
		{
			return (GMIncludedFile_Controller)base.Clone();
		}
		#endregion CONSTRUCTION
		
		#region PROPERTIES
		
		#endregion PROPERTIES
		
		#region METHODS

		/// <summary>
		/// Defers to the model so the path joining is done in one place.
		/// </summary>
		override public string resourceName()
		{
			return objectModel.resourceName();
		}

		/// <summary>
		/// Forwards to the model, which changes only the inherited name.
		/// </summary>
		public void setIncludeFileName(string _name)
		{
			objectModel.setIncludeFileName(_name);
		}
		
		#endregion METHODS
	}
	
}
