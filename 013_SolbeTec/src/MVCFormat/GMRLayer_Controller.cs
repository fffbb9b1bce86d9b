/*
 * Exposes a layer's settings as inspectable properties by reading and writing the GMRLayer_Model
 * held in m_pObject. Every getter reads straight from the model. Every setter first checks the
 * model's locked flag and drops the write when it is set. Seven setters also pass the new value,
 * the reflected PropertyInfo and m_pObject to MVC.Validation.Validate, and store the value only
 * when that call returns true. The layers property converts between lists of controllers and lists
 * of models, finding each sub-layer model by id through the model manager, and the last three
 * methods simply forward to the model.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SolbeTec;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMRLayer", null, 1256, IsLocalised = false)]
    public class GMRLayer_Controller : MVC.ControllerBase
    {
        /// <summary>
        /// Uses an `as` cast, so if m_pObject is not a GMRLayer_Model this returns null, and any
        /// property below throws a NullReferenceException when it touches it.
        /// </summary>
        private GMRLayer_Model objectModel
        {
            get { return m_pObject as GMRLayer_Model; }
        }

        /// <summary>
        /// Reports GMRLayer_Model as the model type that goes with this controller, matching the
        /// cast in objectModel.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMRLayer_Model); } }

        ///<summary>
        /// Gets the view for the object controlled by this instance of Controller
        ///</summary>
        public GMRLayer_View view
        {
            // The `as` cast yields null when the object's view is some other type rather than a
            // GMRLayer_View.
            get { return m_pObject.view as GMRLayer_View; }
        }

        /// <summary>
        /// Always reports ControllerBase, whatever the runtime type of this instance.
        /// </summary>
        public Type parentType { get { return typeof(MVC.ControllerBase); } }

        /// <summary>
        /// Returns this same instance typed as its base class, not a separate parent object.
        /// </summary>
        public MVC.ControllerBase parent { get { return this; } }

        // Field:- suppressLayerEvents
        // ============================

        [Inspectable("suppressLayerEvents", "Inspector_Tooltip_suppressLayerEvents", 1285, IsLocalised = false)]
        public bool suppressLayerEvents
        {
            get { return objectModel.suppressLayerEvents; }
            set
            {
                // A locked model ignores the assignment without raising an error, so the caller
                // cannot tell that the value was kept. The same guard wraps every setter in this
                // class.
                if (!objectModel.locked)
                {
                    objectModel.suppressLayerEvents = value;
                }
            }
        }

        // Field:- frozen
        // ==============

        [Inspectable("frozen", "Inspector_Tooltip_frozen", 1295, IsLocalised = false)]
        public bool frozen
        {
            get { return objectModel.frozen; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.frozen = value;
                }
            }
        }

        // Field:- hierarchyFrozen
        // =======================

        [Inspectable("hierarchyFrozen", "Inspector_Tooltip_hierarchyFrozen", 1305, IsLocalised = false)]
        public bool hierarchyFrozen
        {
            get { return objectModel.hierarchyFrozen; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.hierarchyFrozen = value;
                }
            }
        }

        // Field:- visible
        // ===============

        [Inspectable("visible", "Inspector_Tooltip_visible", 1315, IsLocalised = false)]
        public bool visible
        {
            get { return objectModel.visible; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.visible = value;
                }
            }
        }

        // Field:- inheritVisibility
        // =========================

        [Inspectable("inheritVisibility", "Inspector_Tooltip_inheritVisibility", 1325, IsLocalised = false)]
        public bool inheritVisibility
        {
            get { return objectModel.inheritVisibility; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.inheritVisibility = value;
                }
            }
        }

        // Field:- hierarchyVisible
        // ========================

        [Inspectable("hierarchyVisible", "Inspector_Tooltip_hierarchyVisible", 1335, IsLocalised = false)]
        public bool hierarchyVisible
        {
            get { return objectModel.hierarchyVisible; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.hierarchyVisible = value;
                }
            }
        }

        // Field:- depth
        // =============

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("depth", "Inspector_Tooltip_depth", 1346, IsLocalised = false)]
        public int depth
        {
            get { return objectModel.depth; }
            set
            {
                if (!objectModel.locked)
                {
                    // GetType() returns the runtime type and GetProperty looks the property up by
                    // the literal name. That name must stay equal to the property's own name,
                    // because a renamed property makes GetProperty return null. The PropertyInfo
                    // gives the validator access to the attributes declared above this property.
                    if (MVC.Validation.Validate(value, GetType().GetProperty("depth"), m_pObject, true))
                    {
                        // Runs only when Validate returns true, so a rejected value leaves the
                        // previous depth in place.
                        objectModel.depth = value;
                    }
                }
            }
        }

        // Field:- userdefined_depth
        // =========================

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("userdefined_depth", "Inspector_Tooltip_userdefined_depth", 1357, IsLocalised = false)]
        public bool userdefined_depth
        {
            get { return objectModel.userdefined_depth; }
            set
            {
                if (!objectModel.locked)
                {
                    if (MVC.Validation.Validate(value, GetType().GetProperty("userdefined_depth"), m_pObject, true))
                    {
                        objectModel.userdefined_depth = value;
                    }
                }
            }
        }

        // Field:- inheritLayerDepth
        // =========================

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("inheritLayerDepth", "Inspector_Tooltip_inheritLayerDepth", 1368, IsLocalised = false)]
        public bool inheritLayerDepth
        {
            get { return objectModel.inheritLayerDepth; }
            set
            {
                if (!objectModel.locked)
                {
                    if (MVC.Validation.Validate(value, GetType().GetProperty("inheritLayerDepth"), m_pObject, true))
                    {
                        objectModel.inheritLayerDepth = value;
                    }
                }
            }
        }

        // Field:- parentLayer
        // ===================

        [Inspectable("parentLayer", "Inspector_Tooltip_parentLayer", 1378, IsLocalised = false)]
        public GMRLayer_View parentLayer
        {
            get { return objectModel.parentLayer; }
            set
            {
                if (!objectModel.locked)
                {
                    // Stores a view reference rather than a controller, and unlike depth it skips
                    // the Validate call, so only the lock can block it.
                    objectModel.parentLayer = value;
                }
            }
        }

        // Field:- inheritLayerSettings
        // ============================

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("inheritLayerSettings", "Inspector_Tooltip_inheritLayerSettings", 1389, IsLocalised = false)]
        public bool inheritLayerSettings
        {
            get { return objectModel.inheritLayerSettings; }
            set
            {
                if (!objectModel.locked)
                {
                    if (MVC.Validation.Validate(value, GetType().GetProperty("inheritLayerSettings"), m_pObject, true))
                    {
                        objectModel.inheritLayerSettings = value;
                    }
                }
            }
        }

        // Field:- grid_x
        // ==============

        [Inspectable("grid_x", "Inspector_Tooltip_grid_x", 1399, IsLocalised = false)]
        public int grid_x
        {
            get { return objectModel.grid_x; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.grid_x = value;
                }
            }
        }

        // Field:- grid_y
        // ==============

        [Inspectable("grid_y", "Inspector_Tooltip_grid_y", 1409, IsLocalised = false)]
        public int grid_y
        {
            get { return objectModel.grid_y; }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.grid_y = value;
                }
            }
        }

        // Field:- name
        // ============

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [MVC.LocalisedUniqueLayerName(LocaliseErrorMessage = "Validate_UniqueLayerName")]
        [Inspectable("name", "Inspector_Tooltip_name", 1421, IsLocalised = false)]
        public string name
        {
            get { return objectModel.name; }
            set
            {
                if (!objectModel.locked)
                {
                    // This property declares two validation attributes, so both travel with the
                    // PropertyInfo. The model's name changes only if Validate returns true.
                    if (MVC.Validation.Validate(value, GetType().GetProperty("name"), m_pObject, true))
                    {
                        objectModel.name = value;
                    }
                }
            }
        }

        // Field:- layers
        // ==============

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("layers", "Inspector_Tooltip_layers", 1432, IsLocalised = false)]
        public List<GMRLayer_Controller> layers
        {
            get
            {
                // A null model list comes back as null rather than an empty list, so callers must
                // handle both cases.
                if (objectModel.layers == null)
                {
                    return null;
                }
                // A new list is built on each read. Adding to or removing from the returned list
                // does not change the model, and the edited list has to be assigned back through
                // the setter to take effect.
                List<GMRLayer_Controller> retVal = new List<GMRLayer_Controller>();
                foreach (var item in objectModel.layers)
                {
                    // Null entries are skipped. For example, a model list of [A, null, B] yields
                    // [A.controller, B.controller], so the count can be lower than the model's.
                    if (item != null)
                    {
                        retVal.Add(item.controller);
                    }
                }

                return retVal;
            }
            set
            {
                if (!objectModel.locked)
                {
                    if (MVC.Validation.Validate(value, GetType().GetProperty("layers"), m_pObject, true))
                    {
                        // Assigning null clears the model's list to null instead of emptying it.
                        if (value == null)
                        {
                            objectModel.layers = null;
                        }
                        else
                        {
                            // The model list is rebuilt from scratch, keeping the order of the
                            // incoming controllers.
                            List<GMRLayer_Model> model_values = new List<GMRLayer_Model>();
                            foreach (var item in value)
                            {
                                // Each model is looked up by the controller's id through the model
                                // manager rather than taken from the controller itself. A null
                                // element in value throws here when item.id is read.
                                model_values.Add(m_pObject.ModelManager.FindObject<GMRLayer_Model>(item.id));
                            }
                            // Replaces the whole list in one assignment. Because the getter drops
                            // nulls, reading the list and writing it back removes any null entries
                            // the model had.
                            objectModel.layers = model_values;
                        }
                    }
                }
            }
        }

        // Field:- inheritSubLayers
        // ========================

        [MVC.LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = @"cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("inheritSubLayers", "Inspector_Tooltip_inheritSubLayers", 1443, IsLocalised = false)]
        public bool inheritSubLayers
        {
            get { return objectModel.inheritSubLayers; }
            set
            {
                if (!objectModel.locked)
                {
                    if (MVC.Validation.Validate(value, GetType().GetProperty("inheritSubLayers"), m_pObject, true))
                    {
                        objectModel.inheritSubLayers = value;
                    }
                }
            }
        }

        public GMRLayer_Controller(GMRLayer_Model _model)
            : base(_model)
        {
        }

        /// <summary>
        /// `new` hides the base Clone, so this typed version runs only when it is called through a
        /// GMRLayer_Controller reference. The cast throws InvalidCastException if the base returns
        /// some other type.
        /// </summary>
        public new GMRLayer_Controller Clone()
        {
            return (GMRLayer_Controller)base.Clone();
        }

        /// <summary>
        /// Forwards straight to the model. The controller adds no lock or validation check here.
        /// </summary>
        public void LayersChanged()
        {
            objectModel.LayersChanged();
        }

        /// <summary>
        /// Returns whatever the model reports, unchanged.
        /// </summary>
        public GMRLayer_Controller OwnerLayer()
        {
            return objectModel.OwnerLayer();
        }

        /// <summary>
        /// Returns the model's list directly instead of building a new one as the layers getter
        /// does.
        /// </summary>
        public List<GMRLayer_Controller> GetChildLayers()
        {
            return objectModel.GetChildLayers();
        }
    }
}
