/*
 * Read-only counterpart of the path controller. It returns the same path model values but has no
 * setters and no lock handling. Its points property maps each non-null child model to that child's
 * view and builds a new list on every read.
 */
#region Using

using System;
using System.Collections.Generic;
using SolbeTec.Inspector;
using SolbeTec.MVC;

#endregion
namespace SolbeTec.MVCFormat
{
    public class GMPath_View : GMResource_View
    {
        /// <summary>
        /// Casts the wrapped object to the path model; the properties throw if it is not one.
        /// </summary>
        private GMPath_Model objectModel
        {
            get { return m_pObject as GMPath_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMPath_Model); }
        }
        public Type parentType
        {
            get { return typeof(GMResource_View); }
        }
        /// <summary>
        /// Returns this instance typed as the base view.
        /// </summary>
        public GMResource_View parent
        {
            get { return this; }
        }
        public int kind
        {
            get { return objectModel.kind; }
        }
        public bool closed
        {
            get { return objectModel.closed; }
        }
        public int precision
        {
            get { return objectModel.precision; }
        }
        public int hsnap
        {
            get { return objectModel.hsnap; }
        }
        public int vsnap
        {
            get { return objectModel.vsnap; }
        }
        public List<GMPathPoint_View> points
        {
            get
            {
                // A null model list yields null, and null entries are skipped rather than copied,
                // so the result can be shorter than the model list.
                if (objectModel.points == null) return null;
                List<GMPathPoint_View> list = new List<GMPathPoint_View>();
                foreach (GMPathPoint_Model childModel in objectModel.points)
                    if (childModel != null) list.Add(childModel.view);
                return list;
            }
        }
        public GMPath_View(GMPath_Model _model)
            : base(_model)
        {
        }
        public GMPath_View Clone()
        {
            return (GMPath_View)base.Clone();
        }
    }
}
