/*
 * Gives typed, lock-checked access to a GMRPathLayer_Model: each property reads straight from the
 * model, and each setter forwards only while objectModel.locked is false, silently dropping the
 * assignment otherwise.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable access to a GMRPathLayer_Model, like the other resource
    /// controllers: every setter is ignored while the model is locked.
    /// </summary>
    public class GMRPathLayer_Controller : GMRLayer_Controller
    {
        /// <summary>
        /// The as-cast gives null if the wrapped object is not a GMRPathLayer_Model, and every
        /// member below would then throw NullReferenceException.
        /// </summary>
        private GMRPathLayer_Model objectModel { get { return m_pObject as GMRPathLayer_Model; } }
        internal override Type ModelType { get { return typeof(GMRPathLayer_Model); } }

        /// <summary>
        /// These new members hide the base ones with narrower types; a caller holding a
        /// GMRLayer_Controller reference gets the base versions.
        /// </summary>
        public new GMRPathLayer_View view { get { return m_pObject.view as GMRPathLayer_View; } }
        public new Type parentType { get { return typeof(GMRLayer_Controller); } }
        public new GMRLayer_Controller parent { get { return this; } }

        public Guid pathId { get { return objectModel.pathId; } set { if (!objectModel.locked) objectModel.pathId = value; } }
        public GMRPathLayer_View parentLayer { get { return objectModel.parentLayer; } set { if (!objectModel.locked) objectModel.parentLayer = value; } }
        public GMPath_Controller Path { get { return objectModel.Path; } set { if (!objectModel.locked) objectModel.Path = value; } }
        public int kind { get { return objectModel.kind; } set { if (!objectModel.locked) objectModel.kind = value; } }
        public bool closed { get { return objectModel.closed; } set { if (!objectModel.locked) objectModel.closed = value; } }
        public int precision { get { return objectModel.precision; } set { if (!objectModel.locked) objectModel.precision = value; } }
        public Colour colour { get { return objectModel.colour; } set { if (!objectModel.locked) objectModel.colour = value; } }

        public GMRPathLayer_Controller(GMRPathLayer_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Casts the base clone, throwing InvalidCastException if it is of another type.
        /// </summary>
        public new GMRPathLayer_Controller Clone()
        {
            return (GMRPathLayer_Controller)base.Clone();
        }
    }

}
