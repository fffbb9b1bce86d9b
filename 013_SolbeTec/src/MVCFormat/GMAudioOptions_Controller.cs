namespace SolbeTec.MVCFormat
{
	/// <summary>Controller part of the GMAudioOptions MVC structure.</summary>
	[SolbeTec.Inspector.Inspectable("GMAudioOptions", null, 429, IsLocalised = false)]
	public class GMAudioOptions_Controller : GMOptionsBase_Controller
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioOptions_Model objectModel { get { return m_pObject as GMAudioOptions_Model; } }
		/// <summary>The type of the model for this controller.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioOptions_Model); } }
		/// <summary>View access.</summary>
		public new GMAudioOptions_View view { get { return m_pObject.view as GMAudioOptions_View; } }
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMOptionsBase_Controller); } }
		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMOptionsBase_Controller parent { get { return this; } }
		#endregion

		#region Properties
		
		/// <summary>
		/// Inspector entry for the group list; the number is taken as its ordering value.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("audioGroups", "Inspector_Tooltip_audioGroups", 458, IsLocalised = false)]
		public System.Collections.Generic.List<GMAudioGroup_Controller> audioGroups
		{
			get 
			{
				// Null is kept as null so the inspector can tell an unset list from an empty one.
				if (objectModel.audioGroups == null)
				{
					return null;
				}
				else
				{
					// A new list each read; edits to it only reach the model when it is assigned
					// back.
					System.Collections.Generic.List<GMAudioGroup_Controller> resultList = new System.Collections.Generic.List<GMAudioGroup_Controller>();
					foreach (GMAudioGroup_Model subModel in objectModel.audioGroups)
					{
						if (subModel != null)
						{
							resultList.Add(subModel.controller);
						}
					}
					return resultList;
				}
			}
			set
			{
				// Only the lock is tested here; the model setter also drops writes once the model
				// is deleted.
				if (objectModel.locked == false)
				{
					if (value == null)
					{
						objectModel.audioGroups = null;
					}
					else
					{
						System.Collections.Generic.List<GMAudioGroup_Model> modelList = new System.Collections.Generic.List<GMAudioGroup_Model>();
						foreach (GMAudioGroup_Controller subController in value)
						{
							// Controllers are mapped back to registered models by id; an unknown
							// id gives whatever FindObject returns.
							modelList.Add(m_pObject.ModelManager.FindObject<GMAudioGroup_Model>(subController.id));
						}
						objectModel.audioGroups = modelList;
					}
				}
			}
		}
		#endregion
		
		#region Constructors		
		
		public GMAudioOptions_Controller(GMAudioOptions_Model _model) : base(_model)
		{
		}
		#endregion
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioOptions_Controller Clone()
		{
			return (GMAudioOptions_Controller)base.Clone();
		}
	}
}
