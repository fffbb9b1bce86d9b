/*
 * Read-only view of a bitmap sprite image. It exposes ImageRef and type by casting m_pObject to
 * GMSpriteBitmap_Model and, unlike the controller, carries no inspector attributes.
 */
using System;

using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.Core;

namespace SolbeTec.MVCFormat
{
	public class GMSpriteBitmap_View : GMSpriteImage_View
	{
		/// <summary>
		/// Null if the underlying object is another model type, in which case both properties
		/// throw.
		/// </summary>
		private GMSpriteBitmap_Model objectModel => m_pObject as GMSpriteBitmap_Model;

		internal override System.Type ModelType    => typeof(GMSpriteBitmap_Model);

		#region Parent access

		public    System.Type parentType => typeof(GMSpriteImage_View);
		public    GMSpriteImage_View         parent => this;

		#endregion

		#region Properties

        public ImageRef ImageRef => objectModel.ImageRef;

        public eGMSpriteType type => objectModel.type;

        #endregion

		#region Constructors

		public GMSpriteBitmap_View(GMSpriteBitmap_Model _model)
			: base(_model)
		{
		}

		#endregion

		#region Clone

		public new GMSpriteBitmap_View Clone()
		{
			return (GMSpriteBitmap_View)base.Clone();
		}

		#endregion
	}
}
