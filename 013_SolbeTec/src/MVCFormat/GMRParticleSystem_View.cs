/*
 * Gives read-only access to a particle-system item's model. Each property reads the matching field
 * of the model in m_pObject, with no lock or validation checks. It also exposes particleSystemId,
 * which the controller doesn't.
 */
using System;

using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	public class GMRParticleSystem_View : GMRItem_View
	{
		private GMRParticleSystem_Model objectModel { get { return m_pObject as GMRParticleSystem_Model; } }
		internal override Type ModelType { get { return typeof(GMRParticleSystem_Model); } }
		
		public Type parentType { get { return typeof(GMRItem_View); } }
		public GMRItem_View parent { get { return this; } }
		/// <summary>
		/// parentItem comes back typed as a particle-system view, the same type the controller's
		/// setter stores.
		/// </summary>
		public GMRParticleSystem_View parentItem { get { return objectModel.parentItem; } }
		public Guid particleSystemId { get { return objectModel.particleSystemId; } }
		public float timeOffset { get { return objectModel.timeOffset; } }
		public bool automaticUpdate { get { return objectModel.automaticUpdate; } }
		public bool automaticDraw { get { return objectModel.automaticDraw; } }
		public Colour colour { get { return objectModel.colour; } }
		public float rotation { get { return objectModel.rotation; } }
		public float scaleX { get { return objectModel.scaleX; } }
		public float scaleY { get { return objectModel.scaleY; } }
		public bool flipX { get { return objectModel.flipX; } }
		public bool flipY { get { return objectModel.flipY; } }
		public float animationFPS { get { return objectModel.animationFPS; } }
		public bool userdefined_animFPS { get { return objectModel.userdefined_animFPS; } }
		
		
		public GMRParticleSystem_View(GMRParticleSystem_Model _model) : base(_model) {}
		/// <summary>
		/// The cast throws InvalidCastException if the base Clone returns a view of another type.
		/// </summary>
		public new GMRParticleSystem_View Clone() { return (GMRParticleSystem_View)base.Clone(); }
	}
}
