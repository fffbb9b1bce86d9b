/*
 * Inspector-facing wrapper over a GMPoint_Model that exposes its x and y coordinates as editable
 * floats. Reads forward to the model, and writes forward only while the model is unlocked. The
 * model then also rejects writes to a deleted model and writes of unchanged values.
 */
using System;
using System.Drawing.Design;
using SolbeTec.Inspector;
using SolbeTec.MVC;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMPoint", null, 234, IsLocalised = false)]
    public class GMPoint_Controller : ControllerBase
    {
        private GMPoint_Model objectModel
        {
            get { return m_pObject as GMPoint_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMPoint_Model); }
        }
        public GMPoint_View view
        {
            get { return m_pObject.view as GMPoint_View; }
        }
        public Type parentType
        {
            get { return typeof(ControllerBase); }
        }
        /// <summary>
        /// Returns this instance typed as ControllerBase.
        /// </summary>
        public ControllerBase parent
        {
            get { return this; }
        }
        /// <summary>
        /// A write while locked is ignored without error, so x still reads the old value
        /// afterwards.
        /// </summary>
        [Inspectable("x", "Inspector_Tooltip_x", 263, IsLocalised = false)]
        public float x
        {
            get { return objectModel.x; }
            set { if (!objectModel.locked)
                objectModel.x = value; }
        }
        [Inspectable("y", "Inspector_Tooltip_y", 273, IsLocalised = false)]
        public float y
        {
            get { return objectModel.y; }
            set { if (!objectModel.locked)
                objectModel.y = value; }
        }
        public GMPoint_Controller(GMPoint_Model _model)
            : base(_model)
        {
        }
        /// <summary>
        /// Casts the base clone to this controller type.
        /// </summary>
        public GMPoint_Controller Clone()
        {
            return (GMPoint_Controller)base.Clone();
        }
    }
}
