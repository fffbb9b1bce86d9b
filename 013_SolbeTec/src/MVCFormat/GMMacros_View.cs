/*
 * View for the macros resource. It exposes no properties of its own and only supplies the typed
 * model, parent and clone members on top of GMResource_View.
 */
using System;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	public class GMMacros_View : GMResource_View
	{
        /// <summary>
        /// Null when m_pObject is not a GMMacros_Model. No member of this class reads it.
        /// </summary>
        private GMMacros_Model objectModel { get { return m_pObject as GMMacros_Model; } }

        internal override Type ModelType { get { return typeof(GMMacros_Model); } }

        public Type parentType
        {
            get
            {
                return typeof(GMResource_View);
            }
        }
        
        public new GMResource_View parent
        {
            get
            {
                return this;
            }
        }

        public GMMacros_View(GMMacros_Model _model) : base(_model)
        {
        }

        public new GMMacros_View Clone()
        {
            return base.Clone() as GMMacros_View;
        }
    }
}
