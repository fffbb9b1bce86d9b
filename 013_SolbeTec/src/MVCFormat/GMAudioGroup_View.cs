namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Adds only typed access on top of the base group view.
	/// </summary>
	public class GMAudioGroup_View : GMBaseGroup_View
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioGroup_Model objectModel { get { return m_pObject as GMAudioGroup_Model; } }
		/// <summary>The type of the model for this view.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioGroup_Model); } }
		
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMBaseGroup_View); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMBaseGroup_View parent { get { return this; } }
		#endregion

		#region Constructors		
		public GMAudioGroup_View(GMAudioGroup_Model _model) : base(_model)
		{
		}
		#endregion
		
		/// <summary>
		/// Typed wrapper over the base clone.
		/// </summary>
		new public GMAudioGroup_View Clone()
		{
			return (GMAudioGroup_View)base.Clone();
		}
	}
}
