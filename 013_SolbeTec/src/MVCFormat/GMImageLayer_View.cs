/*
 * Read-only view of an image layer that mirrors the model's properties without setters. The
 * hierarchical visibility and lock values, like the two methods, are recomputed by the model on
 * each read by walking the layer's parent folders.
 */
using System;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMImageLayer_View : ViewBase 
	{
		/// <summary>
		/// Null when the wrapped object isn't a GMImageLayer_Model.
		/// </summary>
		private GMImageLayer_Model objectModel
		{
			get { return m_pObject as GMImageLayer_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof( GMImageLayer_Model ); }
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

		public string name
		{
			get { return objectModel.name; }
		}

		public bool visible
		{
			get { return objectModel.visible; }
		}

		public bool hierarchyVisible
		{
			// Not stored: each read searches the sprite's layers for this layer's parent folders.
			get { return objectModel.hierarchyVisible; }
		}

		public bool isLocked
		{
			get { return objectModel.isLocked; }
		}

		public bool hierarchyLocked
		{
			get { return objectModel.hierarchyLocked; }
		}

		public eLayerBlendType blendMode
		{
			get { return objectModel.blendMode; }
		}

		public float opacity
		{
			get { return objectModel.opacity; }
		}


		public GMImageLayer_View( GMImageLayer_Model _model )
			: base( _model )
		{
		}

		public GMImageLayer_View Clone()
		{
			return ( GMImageLayer_View )base.Clone();
		}

		public bool IsHierarchicallyVisible()
		{
			return objectModel.IsHierarchicallyVisible();
		}

		public bool IsHierarchicallyLocked()
		{
			return objectModel.IsHierarchicallyLocked();
		}
	}
}
