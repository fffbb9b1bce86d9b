/*
 * Gives read-only access to an animation curve channel model. Each property reads straight from
 * the GMAnimCurveChannel_Model wrapped by m_pObject, and none has a setter. Curve points are
 * handed out as their GMCurvePoint_View objects.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    public class GMAnimCurveChannel_View : ViewBase
    {
        private GMAnimCurveChannel_Model objectModel { get { return m_pObject as GMAnimCurveChannel_Model; } }
        internal override Type ModelType { get { return typeof(GMAnimCurveChannel_Model); } }

        public Type parentType { get { return typeof(ViewBase); } }
        public ViewBase parent { get { return this; } }
        public string description
        {
            get { return this.objectModel.description; }
        }
        public eAnimCurveType function
        {
            get { return this.objectModel.function; }
        }
        public ushort iterations
        {
            get { return this.objectModel.iterations; }
        }
        public List<GMCurvePoint_View> points
        {
            get
            {
                if (this.objectModel.points == null)
                {
                    return null;
                }
                // A new list is built on every read, skipping null points and keeping their order.
                // A null model list gives null, not an empty list.
                List<GMCurvePoint_View> viewList = new List<GMCurvePoint_View>();
                foreach (GMCurvePoint_Model modelField in this.objectModel.points)
                {
                    if (modelField != null)
                    {
                        viewList.Add(modelField.view);
                    }
                }
                return viewList;
            }
        }
        public GMAnimCurveChannel_View(GMAnimCurveChannel_Model _model) : base(_model)
        {
        }

        #region Access Functions

        /// <summary>
        /// Narrows the base clone to this view type.
        /// </summary>
        new public GMAnimCurveChannel_View Clone()
        {
            return (GMAnimCurveChannel_View)base.Clone();
        }

        #endregion Access Functions
    }
}
