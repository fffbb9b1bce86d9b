/*
 * Inspector-facing controller for a sprite frame: SpriteId is written only while the model is
 * unlocked, and the path and composite-image methods hand each call to the wrapped
 * GMSpriteFrame_Model and return its result as is.
 */
using System;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[Inspectable( "GMSpriteFrame", null, 1414, IsLocalised = false )]
	public class GMSpriteFrame_Controller : ControllerBase
	{
		/// <summary>
		/// Null when the wrapped object isn't a GMSpriteFrame_Model.
		/// </summary>
		private GMSpriteFrame_Model objectModel
		{
			get { return m_pObject as GMSpriteFrame_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof( GMSpriteFrame_Model ); }
		}

		public GMSpriteFrame_View view
		{
			get { return m_pObject.view as GMSpriteFrame_View; }
		}

		public Type parentType
		{
			get { return typeof( ControllerBase ); }
		}

		public ControllerBase parent
		{
			get { return this; }
		}

		[Inspectable( "SpriteId", "Inspector_Tooltip_SpriteId", 1443, IsLocalised = false )]
		public System.Guid SpriteId
		{
			get { return objectModel.SpriteId; }
			// An assignment made while the model is locked is dropped without notice.
			set { if(!objectModel.locked) objectModel.SpriteId = value; }
		}

		public GMSpriteFrame_Controller( GMSpriteFrame_Model _model )
			: base( _model )
		{
		}

		public GMSpriteFrame_Controller Clone()
		{
			return ( GMSpriteFrame_Controller )base.Clone();
		}

		public string GetLayerPath( Guid _layerId )
		{
			return objectModel.GetLayerPath( _layerId );
		}

		public string GetCompositePath()
		{
			return objectModel.GetCompositePath();
		}

		public GMSpriteImage_Controller GetCompositeImage()
		{
			return objectModel.GetCompositeImage();
		}
	}
}
