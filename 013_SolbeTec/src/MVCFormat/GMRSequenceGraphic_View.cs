/*
 * Read-only view over a sequence graphic model: every property reads straight through to the model
 * held in m_pObject, with no local state or setters.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    public class GMRSequenceGraphic_View : GMRItem_View
    {
        /// <summary>
        /// Casts the wrapped object; if it is not a GMRSequenceGraphic_Model this is null and every
        /// forwarding getter throws NullReferenceException.
        /// </summary>
        GMRSequenceGraphic_Model objectModel { get { return m_pObject as GMRSequenceGraphic_Model; } }

        internal override Type ModelType
        {
            get { return typeof(GMRSequenceGraphic_Model); }
        }

        public Type parentType
        {
            get { return typeof(GMRItem_View); }
        }
        /// <summary>
        /// parent is this view seen as its base type, and parentType names that type.
        /// </summary>
        public GMRItem_View parent
        {
            get { return this; }
        }

		#region Parent Model Methods

		/// <summary>
		/// Returns the model's parent view as is, with no inheritance logic of its own.
		/// </summary>
		public GMRSequenceGraphic_View parentItem
		{
			get { return objectModel.parentItem; }
		}
		#endregion

		public GMSequence_View sequenceView { get { return objectModel.sequenceView; } }

        public Guid sequenceId { get { return objectModel.sequenceId; } }

        public int headPosition { get { return objectModel.headPosition; } }

        public Colour colour { get { return objectModel.colour; } }
        public float rotation { get { return objectModel.rotation; } }
        public float scaleX { get { return objectModel.scaleX; } }
        public float scaleY { get { return objectModel.scaleY; } }
        public bool flipX { get { return objectModel.flipX; } }
        public bool flipY { get { return objectModel.flipY; } }
		public float animationFPS { get { return objectModel.animationFPS; } }
		public bool userdefined_animFPS { get { return objectModel.userdefined_animFPS; } }

        public GMRSequenceGraphic_View(GMRSequenceGraphic_Model _model)
            : base(_model)
        { }

        public GMRSequenceGraphic_View Clone()
        {
            return (GMRSequenceGraphic_View)base.Clone();
        }
    }
}
