/*
 * Gives read-only access to a room instance's data by forwarding each getter to the wrapped
 * GMRInstance_Model, with no setters, locks or validation. Overridden properties are exposed as
 * their view objects, while propertyControllers returns a copy of the model's controller list.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    public class GMRInstance_View : GMRItem_View
    {
        
        #region Private Members

        /// <summary>
        /// Cast on each access; null if the wrapped object is not a GMRInstance_Model, and every
        /// getter below then throws.
        /// </summary>
        private GMRInstance_Model objectModel { get { return m_pObject as GMRInstance_Model; } }
        
        internal override Type ModelType { get { return typeof(GMRInstance_Model); } }

        #endregion // Private Members
    
        #region Construction

        public Type parentType { get { return typeof(GMRItem_View); } }
        /// <summary>
        /// Typed as GMRItem_View, so members reached through parent resolve to the base class's
        /// versions.
        /// </summary>
        public GMRItem_View parent { get { return this; } }

        #endregion // Construction

        #region Properties

        // MVC Model Properties
        public List<GMOverriddenProperty_View> properties
        {
            // Builds a new list on each read: null model entries are skipped and a null model list
            // gives null, so [P1, null, P2] becomes [P1.view, P2.view].
            get
            {
                if (objectModel.properties == null)
                    return null;
                
                List<GMOverriddenProperty_View> views = new List<GMOverriddenProperty_View>();
                foreach (GMOverriddenProperty_Model model in objectModel.properties)
                {
                    if (model != null)
                    {
                        views.Add(model.view);
                    }
                }
                return views;
            }
        }
        
        public List<GMOverriddenProperty_Controller> propertyControllers
        {
            get
            {
                // Copied, so callers cannot change the model's list through the view.
                if(objectModel.propertyControllers == null)
                    return null;
                return new List<GMOverriddenProperty_Controller>(objectModel.propertyControllers);
            }
        }
        
        public bool IsDnD
        {
            get { return objectModel.IsDnD; }
        }

        public GMRInstance_View parentItem
        {
            get { return objectModel.parentItem; }
        }

        public string name
        {
            get { return objectModel.name; }
        }
        
        public bool inheritCode
        {
            get { return objectModel.inheritCode; }
        }

        public GMObject_View objectView
        {
            get { return objectModel.objectView; }
        }

        public Guid objId
        {
            get { return objectModel.objId; }
        }
        
        public string creationCodeFile
        {
            get { return objectModel.creationCodeFile; }
        }

        public string creationCodeType
        {
            get { return objectModel.creationCodeType; }
        }

        public Colour colour
        {
            get { return objectModel.colour; }
        }

        public float rotation
        {
            get { return objectModel.rotation; }
        }

        public float scaleX
        {
            get { return objectModel.scaleX; }
        }

        public float scaleY
        {
            get { return objectModel.scaleY; }
        }

        public int imageIndex
        {
            get { return objectModel.imageIndex; }
        }

        public float imageSpeed
        {
            get { return objectModel.imageSpeed; }
        }

        public bool flipX
        {
            get { return objectModel.flipX; }
        }
        
        public bool flipY
        {
            get { return objectModel.flipY; }
        }
        
        #endregion // Properties

        public GMRInstance_View(GMRInstance_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Typed wrapper over the base Clone; the cast throws if the base returns another type.
        /// </summary>
        public GMRInstance_View Clone()
        {
            return (GMRInstance_View) base.Clone();
        }

        /// <summary>
        /// As in the controller, _config is forwarded to the model.
        /// </summary>
        public string InstanceCreationCode(string _config = null)
        {
            return objectModel.InstanceCreationCode(_config);
        }
    }
}
