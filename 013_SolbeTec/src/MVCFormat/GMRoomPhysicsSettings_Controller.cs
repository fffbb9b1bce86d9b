/*
 * Gives lock-checked access to a GMRoomPhysicsSettings_Model's physics fields: getters read the
 * model directly, and setters write through only when objectModel.locked is false, otherwise doing
 * nothing and raising no error.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable access to a GMRoomPhysicsSettings_Model, like the other resource
    /// controllers: every setter is ignored while the model is locked.
    /// </summary>
    public class GMRoomPhysicsSettings_Controller : ControllerBase
    {
        /// <summary>
        /// Returns null when the wrapped object is of another type, after which every property
        /// throws NullReferenceException.
        /// </summary>
        private GMRoomPhysicsSettings_Model objectModel { get { return m_pObject as GMRoomPhysicsSettings_Model; } }
        internal override Type ModelType { get { return typeof(GMRoomPhysicsSettings_Model); } }

        public GMRoomPhysicsSettings_View view { get { return m_pObject.view as GMRoomPhysicsSettings_View; } }
        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }

        /// <summary>
        /// Only the lock is checked: no range or value test is made here, so whatever the caller
        /// passes reaches the model as it is.
        /// </summary>
        public bool inheritPhysicsSettings { get { return objectModel.inheritPhysicsSettings; } set { if (!objectModel.locked) objectModel.inheritPhysicsSettings = value; } }
        public GMRoomPhysicsSettings_View parentSettings { get { return objectModel.parentSettings; } set { if (!objectModel.locked) objectModel.parentSettings = value; } }
        public bool PhysicsWorld { get { return objectModel.PhysicsWorld; } set { if (!objectModel.locked) objectModel.PhysicsWorld = value; } }
        public float PhysicsWorldGravityX { get { return objectModel.PhysicsWorldGravityX; } set { if (!objectModel.locked) objectModel.PhysicsWorldGravityX = value; } }
        public float PhysicsWorldGravityY { get { return objectModel.PhysicsWorldGravityY; } set { if (!objectModel.locked) objectModel.PhysicsWorldGravityY = value; } }
        public float PhysicsWorldPixToMeters { get { return objectModel.PhysicsWorldPixToMeters; } set { if (!objectModel.locked) objectModel.PhysicsWorldPixToMeters = value; } }

        public GMRoomPhysicsSettings_Controller(GMRoomPhysicsSettings_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if base.Clone returns another type.
        /// </summary>
        public new GMRoomPhysicsSettings_Controller Clone()
        {
            return (GMRoomPhysicsSettings_Controller)base.Clone();
        }
    }

}
