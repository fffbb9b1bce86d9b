namespace SolbeTec.MVCFormat
{
	/// <summary>Controller part of the GMAudioGroup MVC structure.</summary>
	[SolbeTec.Inspector.Inspectable("GMAudioGroup", null, 200, IsLocalised = false)]
	public class GMAudioGroup_Controller : GMBaseGroup_Controller
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioGroup_Model objectModel { get { return m_pObject as GMAudioGroup_Model; } }
		/// <summary>The type of the model for this controller.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioGroup_Model); } }
		/// <summary>View access.</summary>
		public new GMAudioGroup_View view { get { return m_pObject.view as GMAudioGroup_View; } }
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMBaseGroup_Controller); } }
		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMBaseGroup_Controller parent { get { return this; } }
		#endregion

		#region Constructors		
		
		/// <summary>
		/// All state and properties come from the base group controller.
		/// </summary>
		public GMAudioGroup_Controller(GMAudioGroup_Model _model) : base(_model)
		{
		}
		#endregion
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioGroup_Controller Clone()
		{
			return (GMAudioGroup_Controller)base.Clone();
		}
	}
}
