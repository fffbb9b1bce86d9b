/*
 * Controller for a generic sprite image. It casts m_pObject to GMSpriteImage_Model and forwards
 * type, CopyFrom and GetFilePath to it, showing type in the inspector. GMSpriteBitmap_Controller
 * derives from it and overrides CopyFrom.
 */
using System;

using SolbeTec.Resources;
using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMSpriteImage", IsLocalised=false)]
	public class GMSpriteImage_Controller : ControllerBase
	{
		private    GMSpriteImage_Model objectModel => m_pObject as GMSpriteImage_Model;
		internal override System.Type ModelType    => typeof(GMSpriteImage_Model);

		#region View access

		public GMSpriteImage_View view => m_pObject.view as GMSpriteImage_View;

		#endregion

		#region Parent access

		public    System.Type parentType => typeof(ControllerBase);
		public    ControllerBase              parent => this;

		#endregion

		#region Properties

        #region type

        [Inspectable("type", "Inspector_Tooltip_type", IsLocalised=false)]
        public eGMSpriteType type => objectModel.type;

		#endregion

		#endregion

		#region Constructors

		public GMSpriteImage_Controller(GMSpriteImage_Model _model)
			: base(_model)
		{
		}

		#endregion

		#region Clone

		public new GMSpriteImage_Controller Clone()
		{
			return (GMSpriteImage_Controller)base.Clone();
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Virtual so a subclass can replace it. Here it passes the source controller to the
        /// model's virtual CopyFrom.
        /// </summary>
        public virtual void CopyFrom(GMSpriteImage_Controller _from)
        {
            objectModel.CopyFrom(_from);
        }

        public string GetFilePath()
        {
            // Gives an empty string when the image's frame cannot be found. Otherwise it returns
            // the frame's layer path, which is null for sprites that are neither Bitmap nor
            // Vector.
            return objectModel.GetFilePath();
        }

        #endregion
    }
}
