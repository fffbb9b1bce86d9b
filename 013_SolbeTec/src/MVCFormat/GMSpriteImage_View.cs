/*
 * Read-only view of a sprite image that exposes only the model's type, read by casting m_pObject
 * to GMSpriteImage_Model. GMSpriteBitmap_View extends it with ImageRef.
 */
using System;

using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.Core;

namespace SolbeTec.MVCFormat
{
	public class GMSpriteImage_View : ViewBase
	{
		/// <summary>
		/// Null if the underlying object is another model type, in which case type throws.
		/// </summary>
		private GMSpriteImage_Model objectModel => m_pObject as GMSpriteImage_Model;

		internal override System.Type ModelType    => typeof(GMSpriteImage_Model);

		#region Parent access

		public System.Type parentType => typeof(ViewBase);
		public ViewBase 			parent => this;

		#endregion

		#region Properties

        public eGMSpriteType type => objectModel.type;

        #endregion

		#region Constructors

		public GMSpriteImage_View(GMSpriteImage_Model _model)
			: base(_model)
		{
		}

		#endregion

		#region Clone

		public new GMSpriteImage_View Clone()
		{
			// Throws InvalidCastException if the base clone is not a GMSpriteImage_View.
			return (GMSpriteImage_View)base.Clone();
		}

		#endregion
	}
}
