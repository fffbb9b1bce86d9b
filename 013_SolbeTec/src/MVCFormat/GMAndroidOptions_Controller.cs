using System;

namespace SolbeTec.MVCFormat
{
    using MVC;
    using Core.Utils;
    using Inspector;
    

    using SolbeTec.Resources;
    #region // $DependentRes
	using SolbeTec.MVCFormat;
#endregion
    
    #region $GenDocs { "descriptionSummary" : "", "descriptionRemarks" : "", "exampleUsage" : "" }
	/// <summary>
	/// 
	/// Model 'GMAndroidOptions' : 
	/// </summary>
#endregion // $GenDocs
	/// <summary>
	/// This is used for editing model data through Commands, to ensure consistency of data, and it should also be retrieved through ModelManager. Models can also be configured to support Undo/Redo behaviour.
	/// </summary>
	[Inspectable("GMAndroidOptions", null, IsLocalised = false)]
    public class GMAndroidOptions_Controller : GMOptionsBase_Controller
    {
        /// <summary>
        /// The 'as' cast yields null rather than throwing if the wrapped object is not a
        /// GMAndroidOptions_Model, so members reading through this fail with a null reference
        /// instead of an invalid cast.
        /// </summary>
        private GMAndroidOptions_Model objectModel { get { return m_pObject as GMAndroidOptions_Model; } }
        
        #region // $ControllerInternalsInsert
	
#endregion

        /// <summary>
        /// Reports the model type this controller wraps; must stay in step with the constructor's
        /// parameter type and the objectModel cast.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMAndroidOptions_Model); } }
        
        /// <summary>
        /// Get the view model associated with this controller model.
        /// </summary>
        public GMAndroidOptions_View view { get { return m_pObject.view as GMAndroidOptions_View; } }
        
        #region // $InheritanceDefinition
			/// <summary>
			/// Get the type of the base model that this model controller inherits from.
			/// </summary>
            public Type parentType { get { return typeof(GMOptionsBase_Controller); } }
            /// <summary>
            /// Get the base model controller that this model controller inherits from.
            /// </summary>
            public GMOptionsBase_Controller parent { get { return this; } }
		#endregion
        
        /// <summary>
        /// The model is handed to the options base controller, which holds it as m_pObject; all
        /// property access here goes through that reference.
        /// </summary>
        public GMAndroidOptions_Controller(GMAndroidOptions_Model _model) : base(_model)
        {  
            #region // $ControllerConstruction
		
		#endregion
        }

		#region // $MVCFormat_CloneController
		/// <summary>
		/// Create a full clone of this object, to use dependent on this. (Prefer to use this version for accessing critical data, opposed to copies)
		/// </summary>
		public GMAndroidOptions_Controller Clone()
		{
			// The cast holds only if the base Clone returns an object of this controller's runtime
			// type; otherwise it throws an invalid cast exception.
			return (GMAndroidOptions_Controller)base.Clone();
		}
		#endregion
    }
}
