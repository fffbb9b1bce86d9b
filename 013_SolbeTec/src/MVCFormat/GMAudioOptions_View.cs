namespace SolbeTec.MVCFormat
{
	public class GMAudioOptions_View : GMOptionsBase_View
	{
		#region Model Access
		/// <summary>Encapsulated and correctly typed model.</summary>
		GMAudioOptions_Model objectModel { get { return m_pObject as GMAudioOptions_Model; } }
		/// <summary>The type of the model for this view.</summary>
		internal override System.Type ModelType { get { return typeof(GMAudioOptions_Model); } }
		
        /// <summary>The type of 'parent' (see below).</summary>
		public System.Type parentType { get { return typeof(GMOptionsBase_View); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMOptionsBase_View parent { get { return this; } }
		#endregion

		#region Properties
		
		public System.Collections.Generic.List<GMAudioGroup_View> audioGroups
		{
			get 
			{
				// Null passes through unchanged so callers can tell unset from empty.
				if (objectModel.audioGroups == null)
				{
					return null;
				}
				else
				{
					// Built fresh on each read, skipping null groups; it is read-only with respect
					// to the model.
					System.Collections.Generic.List<GMAudioGroup_View> resultList = new System.Collections.Generic.List<GMAudioGroup_View>();
					foreach (GMAudioGroup_Model subModel in objectModel.audioGroups)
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
		public GMAudioOptions_View(GMAudioOptions_Model _model) : base(_model)
		{
		}
		#endregion
		
		new public GMAudioOptions_View Clone()
		{
			return (GMAudioOptions_View)base.Clone();
		}
	}
}
