/*
 * Inspector-facing controller for an image layer: each property reads straight from the wrapped
 * GMImageLayer_Model and writes to it only while the model is unlocked, and the two hierarchy
 * checks are passed through to the model.
 */
using System;
using System.Reflection;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[Inspectable( "GMImageLayer", null, 1955, IsLocalised = false )]
	public class GMImageLayer_Controller : ControllerBase
	{
		/// <summary>
		/// Null when the wrapped object isn't a GMImageLayer_Model; the property accessors assume
		/// it is.
		/// </summary>
		private GMImageLayer_Model objectModel
		{
			get { return m_pObject as GMImageLayer_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof( GMImageLayer_Model ); }
		}

		public GMImageLayer_View view
		{
			get { return m_pObject.view as GMImageLayer_View; }
		}

		public Type parentType
		{
			get { return typeof( ControllerBase ); }
		}

		public ControllerBase parent
		{
			get { return this; }
		}

		[Inspectable( "SpriteId", "Inspector_Tooltip_SpriteId", 1984, IsLocalised = false )]
		public System.Guid SpriteId
		{
			get { return objectModel.SpriteId; }
			set { if(!objectModel.locked) objectModel.SpriteId = value; }
		}

		[Inspectable( "name", "Inspector_Tooltip_name", 1995, IsLocalised = false )]
		[LocalisedStringLength( 1, 999, LocaliseErrorMessage = "Validate_ImageLayerName" )]
		public string name
		{
			get { return objectModel.name; }
			// Besides the lock check, the value must pass Validation.Validate, which is given the
			// reflected name property (which carries LocalisedStringLength of 1 to 999) and the
			// model.
			set { if(!objectModel.locked && Validation.Validate( value, this.GetType().GetProperty( "name" ), m_pObject, true )) objectModel.name = value; }
		}

		[Inspectable( "visible", "Inspector_Tooltip_visible", 2005, IsLocalised = false )]
		public bool visible
		{
			get { return objectModel.visible; }
			set { if(!objectModel.locked) objectModel.visible = value; }
		}

		[Inspectable( "hierarchyVisible", "Inspector_Tooltip_hierarchyVisible", 2015, IsLocalised = false )]
		public bool hierarchyVisible
		{
			get { return objectModel.hierarchyVisible; }
			// Writes to the model's hierarchyVisible, which in turn assigns the layer's own
			// visible flag; parent folders are untouched.
			set { if(!objectModel.locked) objectModel.hierarchyVisible = value; }
		}

		[Inspectable( "isLocked", "Inspector_Tooltip_isLocked", 2025, IsLocalised = false )]
		public bool isLocked
		{
			get { return objectModel.isLocked; }
			set { if(!objectModel.locked) objectModel.isLocked = value; }
		}

		[Inspectable( "hierarchyLocked", "Inspector_Tooltip_hierarchyLocked", 2035, IsLocalised = false )]
		public bool hierarchyLocked
		{
			get { return objectModel.hierarchyLocked; }
			set { if(!objectModel.locked) objectModel.hierarchyLocked = value; }
		}

		[Inspectable( "blendMode", "Inspector_Tooltip_blendMode", 2045, IsLocalised = false )]
		public eLayerBlendType blendMode
		{
			get { return objectModel.blendMode; }
			set { if(!objectModel.locked) objectModel.blendMode = value; }
		}

		[Inspectable( "opacity", "Inspector_Tooltip_opacity", 2055, IsLocalised = false )]
		public float opacity
		{
			get { return objectModel.opacity; }
			set { if(!objectModel.locked) objectModel.opacity = value; }
		}

		public GMImageLayer_Controller( GMImageLayer_Model _model )
			: base( _model )
		{
		}

		public GMImageLayer_Controller Clone()
		{
			return ( GMImageLayer_Controller )base.Clone();
		}

		public bool IsHierarchicallyVisible()
		{
			// Recomputed on every call by searching for the layer's parent folders; nothing is
			// cached.
			return objectModel.IsHierarchicallyVisible();
		}

		public bool IsHierarchicallyLocked()
		{
			return objectModel.IsHierarchicallyLocked();
		}
	}
}
