/*
 * Read-only controller for a bitmap sprite image. It reaches its model by casting the base class's
 * m_pObject to GMSpriteBitmap_Model, and it shows ImageRef and type in the inspector through
 * Inspectable attributes. CopyFrom is redirected to the model.
 */
using System;

using SolbeTec.Resources;
using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMSpriteBitmap", IsLocalised=false)]
	public class GMSpriteBitmap_Controller : GMSpriteImage_Controller
	{
		/// <summary>
		/// Yields null when the underlying object is not a GMSpriteBitmap_Model, and then ImageRef
		/// and type throw NullReferenceException.
		/// </summary>
		private    GMSpriteBitmap_Model objectModel => m_pObject as GMSpriteBitmap_Model;
		internal override System.Type ModelType    => typeof(GMSpriteBitmap_Model);

		#region View access

		public new GMSpriteBitmap_View view => m_pObject.view as GMSpriteBitmap_View;

		#endregion

		#region Parent access

		public    System.Type parentType => typeof(GMSpriteImage_Controller);
		public    GMSpriteImage_Controller           parent => this;

		#endregion

		#region Properties

        #region ImageRef

        [Inspectable("ImageRef", "Inspector_Tooltip_ImageRef", IsLocalised=false)]
		public ImageRef ImageRef => objectModel.ImageRef;

        #endregion

        #region type

        [Inspectable("type", "Inspector_Tooltip_type", IsLocalised=false)]
        public eGMSpriteType type => objectModel.type;

		#endregion

		#endregion

		#region Constructors

		public GMSpriteBitmap_Controller(GMSpriteBitmap_Model _model)
			: base(_model)
		{
		}

		#endregion

		#region Clone

		public new GMSpriteBitmap_Controller Clone()
        {
            // The cast throws InvalidCastException if the base clone is not a
            // GMSpriteBitmap_Controller.
            return (GMSpriteBitmap_Controller)base.Clone();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// GMSpriteBitmap_Model does not override CopyFrom, so this runs the GMSpriteImage_Model
        /// version, whose body is empty.
        /// </summary>
        public override void CopyFrom(GMSpriteImage_Controller _from)
        {
            objectModel.CopyFrom(_from);
        }

        #endregion
    }
}
