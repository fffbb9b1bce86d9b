/*
 * Controller for the macros resource, registered with the inspector as GMMacros. It adds no
 * settings of its own and only supplies the typed model, view, parent and clone members on top of
 * GMResource_Controller.
 */
using System;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[Inspectable("GMMacros", null, 273, IsLocalised = false)]
	public class GMMacros_Controller : GMResource_Controller
	{
        private GMMacros_Model objectModel { get { return m_pObject as GMMacros_Model; } }

        internal override Type ModelType { get { return typeof(GMMacros_Model); } }

        public new GMMacros_View view { get { return m_pObject.view as GMMacros_View; } }

        public Type parentType
        {
            get
            {
                return typeof(GMResource_Controller);
            }
        }
        
        public new GMResource_Controller parent
        {
            get
            {
                return this;
            }
        }

        public GMMacros_Controller(GMMacros_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Returns null instead of throwing when the base clone is of another type.
        /// </summary>
        public new GMMacros_Controller Clone()
        {
            return base.Clone() as GMMacros_Controller;
        }
    }
}
