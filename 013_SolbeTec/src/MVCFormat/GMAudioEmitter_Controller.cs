namespace SolbeTec.MVCFormat
{
	/// <summary>Controller part of the GMAudioEmitter MVC structure.</summary>
	[SolbeTec.Inspector.Inspectable("GMAudioEmitter", null, 430, IsLocalised = false)]
	public class GMAudioEmitter_Controller : GMResource_Controller
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioEmitter_Model objectModel { get { return m_pObject as GMAudioEmitter_Model; } }
		/// <summary>The type of the model for this controller.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioEmitter_Model); } }
		/// <summary>View access.</summary>
		public new GMAudioEmitter_View view { get { return m_pObject.view as GMAudioEmitter_View; } }
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMResource_Controller); } }
		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMResource_Controller parent { get { return this; } }
		#endregion

		#region Properties
		
		/// <summary>
		/// The number is taken as the inspector ordering value for this entry; the tooltip key is
		/// looked up with localisation off.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("sounds", "Inspector_Tooltip_sounds", 459, IsLocalised = false)]
		public System.Collections.Generic.List<GMSound_Controller> sounds
		{
			get 
			{
				// A null model list stays null here instead of becoming an empty list, so the
				// inspector can tell unset from empty.
				if (objectModel.sounds == null)
				{
					return null;
				}
				else
				{
					// A new list is built on each read, so adding to or removing from it does not
					// change the model; assign it back to apply.
					System.Collections.Generic.List<GMSound_Controller> resultList = new System.Collections.Generic.List<GMSound_Controller>();
					foreach (GMSound_Model subModel in objectModel.sounds)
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
				// Only the lock is tested here; the model setter also ignores writes once the
				// model is deleted.
				if (objectModel.locked == false)
				{
					if (value == null)
					{
						objectModel.sounds = null;
					}
					else
					{
						System.Collections.Generic.List<GMSound_Model> modelList = new System.Collections.Generic.List<GMSound_Model>();
						foreach (GMSound_Controller subController in value)
						{
							// Each controller is turned back into the registered model with its
							// id; an id the manager does not know lets FindObject decide what is
							// stored.
							modelList.Add(m_pObject.ModelManager.FindObject<GMSound_Model>(subController.id));
						}
						objectModel.sounds = modelList;
					}
				}
			}
		}
		#endregion
		
		#region Constructors		
		
		public GMAudioEmitter_Controller(GMAudioEmitter_Model _model) : base(_model)
		{
		}
		#endregion
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioEmitter_Controller Clone()
		{
			return (GMAudioEmitter_Controller)base.Clone();
		}
	}
}
