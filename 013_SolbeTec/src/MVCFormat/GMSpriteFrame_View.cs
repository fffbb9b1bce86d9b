/*
 * Read-only view of a sprite frame that exposes only the SpriteId of the wrapped
 * GMSpriteFrame_Model, plus a Clone typed as this view.
 */
using System;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMSpriteFrame_View : ViewBase
	{
		private GMSpriteFrame_Model objectModel
		{
			get { return m_pObject as GMSpriteFrame_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof( GMSpriteFrame_Model ); }
		}

		public Type parentType
		{
			get { return typeof( ViewBase ); }
		}

		public ViewBase parent
		{
			get { return this; }
		}


		public System.Guid SpriteId
		{
			get { return objectModel.SpriteId; }
		}

		public GMSpriteFrame_View( GMSpriteFrame_Model _model )
			: base( _model )
		{
		}

		public GMSpriteFrame_View Clone()
		{
			return ( GMSpriteFrame_View )base.Clone();
		}
	}
}
