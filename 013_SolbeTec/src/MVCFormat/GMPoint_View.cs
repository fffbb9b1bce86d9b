/*
 * Read-only view of a GMPoint_Model that returns x and y through the model's getters, with no
 * setters or lock checks.
 */
#region Using

using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

#endregion
namespace SolbeTec.MVCFormat
{
    public class GMPoint_View : ViewBase
    {
        private GMPoint_Model objectModel
        {
            get { return m_pObject as GMPoint_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMPoint_Model); }
        }
        public Type parentType
        {
            get { return typeof(ViewBase); }
        }
        /// <summary>
        /// Returns this instance typed as ViewBase.
        /// </summary>
        public ViewBase parent
        {
            get { return this; }
        }
        public float x
        {
            get { return objectModel.x; }
        }
        public float y
        {
            get { return objectModel.y; }
        }
        public GMPoint_View(GMPoint_Model _model)
            : base(_model)
        {
        }
        /// <summary>
        /// Casts the base clone to this view type.
        /// </summary>
        public GMPoint_View Clone()
        {
            return (GMPoint_View)base.Clone();
        }
    }
}
