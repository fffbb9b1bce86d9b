namespace SolbeTec.MVCFormat
{
	public class GMAudioEmitter_View : GMResource_View
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioEmitter_Model objectModel { get { return m_pObject as GMAudioEmitter_Model; } }
		/// <summary>The type of the model for this view.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioEmitter_Model); } }
		
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMResource_View); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMResource_View parent { get { return this; } }
		#endregion

		#region Properties
		
		public System.Collections.Generic.List<GMSound_View> sounds
		{
			get 
			{
				// Null is passed through so callers can tell an unset list from an empty one.
				if (objectModel.sounds == null)
				{
					return null;
				}
				else
				{
					// Built fresh on each read, skipping null entries; changes to the returned
					// list do not reach the model.
					System.Collections.Generic.List<GMSound_View> resultList = new System.Collections.Generic.List<GMSound_View>();
					foreach (GMSound_Model subModel in objectModel.sounds)
					{
						if (subModel != null)
						{
							resultList.Add(subModel.view);
						}
					}
					return resultList;
				}
			}
		}
		#endregion
		
		#region Constructors		
		public GMAudioEmitter_View(GMAudioEmitter_Model _model) : base(_model)
		{
		}
		#endregion
		
		new public GMAudioEmitter_View Clone()
		{
			return (GMAudioEmitter_View)base.Clone();
		}
	}
}
