/*
 * Gives read-only access to the same background-layer model fields the controller edits. Every
 * property reads straight from the model, so values are never stale, and changes have to go
 * through the controller.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    public class GMRBackgroundLayer_View : GMRLayer_View
    {
        internal override Type ModelType { get { return typeof(GMRBackgroundLayer_Model); } }
        /// <summary>
        /// The 'as' cast makes objectModel null for a model of the wrong type, and every getter
        /// below would then throw.
        /// </summary>
        private GMRBackgroundLayer_Model objectModel	{ get { return m_pObject as GMRBackgroundLayer_Model; } }
        
        public Type parentType { get { return typeof(GMRLayer_View); } }
        public GMRLayer_View parent { get { return this; } }
        /// <summary>
        /// Returns the model's stored parentLayer view, not this object; parent below is the one
        /// that returns this.
        /// </summary>
        public GMRBackgroundLayer_View parentLayer { get { return objectModel.parentLayer; } }
        public GMSprite_View spriteView { get { return objectModel.spriteView; } }
        public System.Guid spriteId { get { return objectModel.spriteId; } }
        public Colour colour { get { return objectModel.colour; } }
        public int x { get { return objectModel.x; } }
        public int y { get { return objectModel.y; } }
        public bool htiled { get { return objectModel.htiled; } }
        public bool vtiled { get { return objectModel.vtiled; } }
        public float hspeed { get { return objectModel.hspeed; } }
        public float vspeed { get { return objectModel.vspeed; } }
        public bool stretch { get { return objectModel.stretch; } }
        public float animationFPS { get { return objectModel.animationFPS; } }
        public eAnimSpeedType animationSpeedType { get { return objectModel.animationSpeedType; } }
        public bool userdefined_animFPS { get { return objectModel.userdefined_animFPS; } }

        /// <summary>
        /// The model passed here becomes m_pObject in the base view, which all getters read.
        /// </summary>
        public GMRBackgroundLayer_View(GMRBackgroundLayer_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// A typed wrapper over the base Clone; the 'as' cast yields null if the clone is of
        /// another type.
        /// </summary>
        public new GMRBackgroundLayer_View Clone()
        {
          return base.Clone() as GMRBackgroundLayer_View;
        }


    }
}
