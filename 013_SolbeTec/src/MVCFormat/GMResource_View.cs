/*
 * Gives read-only access to a resource model's name and passes directory and name queries through
 * to the model, with no setters.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.Core;

namespace SolbeTec.MVCFormat
{
    public class GMResource_View : ViewBase
    {
        internal override Type ModelType { get { return typeof(GMResource_Model); } }
        private GMResource_Model objectModel	{ get { return m_pObject as GMResource_Model; } }
        
      public Type parentType      { get { return typeof(ViewBase); } }
      public ViewBase parent      { get { return this; } }
        
      // projection values
      public string name		{ get { return objectModel.name; } }

        public GMResource_View(GMResource_Model _model ) : base(_model)
        {
        }

        public new GMResource_View Clone()
        {
          return base.Clone() as GMResource_View;
        }

        /// <summary>
        /// Forwards to the model, which resolves the directory through MVC.ResourceManager.
        /// </summary>
        public string resourceDirectory()
        {
            return objectModel.resourceDirectory();
        }
        
        /// <summary>
        /// Virtual so subclasses can override it; by default it returns the model's resourceName.
        /// </summary>
        public virtual string resourceName()
        {
          return objectModel.resourceName();
        }
    }
}
