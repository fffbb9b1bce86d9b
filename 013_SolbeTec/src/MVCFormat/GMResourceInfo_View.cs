/*
 * Gives read-only access to a resource-info model: its path, type, config lists and the wrapped
 * resource model. Each getter reads the model through m_pObject, so values always match the model.
 * The controller is looked up from the model on each access.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	public class GMResourceInfo_View : ViewBase
	{
		internal override Type ModelType		{ get { return typeof(GMResourceInfo_Model); } }
        private GMResourceInfo_Model objectModel	{ get { return m_pObject as GMResourceInfo_Model; } }
        public new GMResourceInfo_Controller controller	{ get { return m_pObject.controller as GMResourceInfo_Controller; } }
        
		public Type parentType      { get { return typeof(ViewBase); } }
        public ViewBase parent      { get { return this; } }
        
		/// <summary>
		/// Unlike the other members, this hands out the model object itself rather than a single
		/// value.
		/// </summary>
		public GMResourceInfo_Model ParentModel { get { return objectModel; } }
		
		/// <summary>
		/// Returns the live resource model, which is not serialized and can be null until it is
		/// assigned.
		/// </summary>
		public ModelBase resource { get { return objectModel.resource; } }

        // projection values
        public string resourcePath { get { return objectModel.resourcePath; } }
        public string resourceType { get { return objectModel.resourceType; } }
        /// <summary>
        /// The lists are returned by reference, so editing them changes the model directly without
        /// setting Dirty or raising a change event.
        /// </summary>
        public List<string> resourceCreationConfigs { get { return objectModel.resourceCreationConfigs; } }
        public List<string> configDeltas { get { return objectModel.configDeltas; } }
        public List<string> configDeltaFiles { get { return objectModel.configDeltaFiles; } }

		public GMResourceInfo_View(GMResourceInfo_Model _model ) : base( _model )
        {
        }

        public new GMResourceInfo_View Clone()
        {
			return base.Clone() as GMResourceInfo_View;
        }
	}
}
