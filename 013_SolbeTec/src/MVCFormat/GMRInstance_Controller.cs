/*
 * Exposes the editable fields of a single room instance to the inspector and to other callers.
 * Each read goes straight to the underlying GMRInstance_Model and each write passes checks first.
 * Every setter does nothing while the model is locked. Most setters also call Validation.Validate
 * with the property's reflection info, which carries the frozen-layer, frozen-item and unique-name
 * attributes, and write only if it passes. The overridden-properties list is translated between
 * controller and model objects: reads map models to their controllers, and writes look controllers
 * up by id in the model manager.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMRInstance", null, 1359, IsLocalised = false)]
    public class GMRInstance_Controller : GMRItem_Controller
    {
        
        #region Private Members

        /// <summary>
        /// Casts the wrapped object on each access and returns null if it is not a
        /// GMRInstance_Model, in which case every property below throws on use.
        /// </summary>
        private GMRInstance_Model objectModel { get { return m_pObject as GMRInstance_Model; } }
        
        /// <summary>
        /// Tells the base class which model type this controller belongs to.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMRInstance_Model); } }

        #endregion // Private Members
    
        #region Construction

        /// <summary>
        /// Read from the wrapped object's view and cast; null if that view is of another type.
        /// </summary>
        public GMRInstance_View view
        {
            get { return m_pObject.view as GMRInstance_View; }
        }
        
        public Type parentType { get { return typeof(GMRItem_Controller); } }
        /// <summary>
        /// Typed as GMRItem_Controller, so members reached through parent bind to the base class's
        /// versions.
        /// </summary>
        public GMRItem_Controller parent { get { return this; } }

        #endregion // Construction

        #region Properties

        // MVC Model Properties
        
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("properties", "Inspector_Tooltip_properties", 1390, IsLocalised = false)]
        public List<GMOverriddenProperty_Controller> properties
        {
            // Builds a fresh list on each read, so adding to or removing from it leaves the model
            // unchanged. Null model entries are skipped and a null model list gives null, so model
            // entries [P1, null, P2] give [P1.controller, P2.controller].
            get
            {
                if (objectModel.properties == null)
                    return null;
                
                List<GMOverriddenProperty_Controller> controllers = new List<GMOverriddenProperty_Controller>();
                foreach (GMOverriddenProperty_Model model in objectModel.properties)
                {
                    if (model != null)
                    {
                        controllers.Add(model.controller);
                    }
                }
                return controllers;
            }
            // Runs only when the model is unlocked and validation passes, and null clears the
            // model list. Otherwise each controller's id is looked up in the model manager and the
            // results are stored in the same order. value must hold no null controllers, since
            // each one's id is read.
            set
            {
                if (!objectModel.locked && Validation.Validate<List<GMOverriddenProperty_Controller>>(value, GetType().GetProperty("properties"), m_pObject, true))
                {
                    if (value == null)
                    {
                        objectModel.properties = null;
                    }
                    else
                    {
                        List<GMOverriddenProperty_Model> modelList = new List<GMOverriddenProperty_Model>();
                        foreach (GMOverriddenProperty_Controller controller in value)
                        {
                            modelList.Add(m_pObject.ModelManager.FindObject<GMOverriddenProperty_Model>(controller.id));
                        }
                        objectModel.properties = modelList;
                    }
                }
            }
        }

        [Inspectable("propertyControllers", "Inspector_Tooltip_propertyControllers", 1400, IsLocalised = false)]
        public List<GMOverriddenProperty_Controller> propertyControllers
        {
            // Returns a copy of the model's list, or null, so callers cannot change the model's
            // list through it; there is no setter.
            get
            {
                if(objectModel.propertyControllers == null)
                    return null;
                return new List<GMOverriddenProperty_Controller>(objectModel.propertyControllers);
            }
        }

        [Inspectable("IsDnD", "Inspector_Tooltip_IsDnD", 1409, IsLocalised = false)]
        public bool IsDnD
        {
            get { return objectModel.IsDnD; }
            // Only the lock is checked, with no validation call. The same holds for parentItem,
            // inheritCode, objId and creationCodeFile.
            set 
            { 
                if (!objectModel.locked)
                    objectModel.IsDnD = value;
            }
        }

        [Inspectable("parentItem", "Inspector_Tooltip_parentItem", 1419, IsLocalised = false)]
        public GMRInstance_View parentItem
        {
            get { return objectModel.parentItem; }
            set 
            { 
                if (!objectModel.locked)
                    objectModel.parentItem = value;
            }
        }

		/// <summary>
		/// Validated against the frozen-layer, frozen-item and unique-name rules; a locked or
		/// rejected write leaves the name unchanged.
		/// </summary>
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[LocalisedUniqueResourceName(LocaliseErrorMessage = "Validate_UniqueName")]
		[Inspectable("name", "Inspector_Tooltip_name", 1432, IsLocalised = false)]
        public string name
        {
            get { return objectModel.name; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<string>(value, GetType().GetProperty("name"), m_pObject, true))
                    objectModel.name = value; 
            }
        }
        
        [Inspectable("inheritCode", "Inspector_Tooltip_inheritCode", 1442, IsLocalised = false)]
        public bool inheritCode
        {
            get { return objectModel.inheritCode; }
            set 
            { 
                if (!objectModel.locked)
                    objectModel.inheritCode = value; 
            }
        }

		/// <summary>
		/// Same lock and validation pattern as name, but without the unique-name rule.
		/// </summary>
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("objectView", "Inspector_Tooltip_objectView", 1454, IsLocalised = false)]
        public GMObject_View objectView
        {
            get { return objectModel.objectView; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<GMObject_View>(value, GetType().GetProperty("objectView"), m_pObject, true))
                    objectModel.objectView = value; 
            }
        }

        [Inspectable("objId", "Inspector_Tooltip_objId", 1464, IsLocalised = false)]
        public Guid objId
        {
            get { return objectModel.objId; }
            set 
            { 
                // Writes only objId; this setter does not touch objectView.
                if (!objectModel.locked)
                    objectModel.objId = value; 
            }
        }
        
        [Inspectable("creationCodeFile", "Inspector_Tooltip_creationCodeFile", 1474, IsLocalised = false)]
        public string creationCodeFile
        {
            get { return objectModel.creationCodeFile; }
            set 
            { 
                if (!objectModel.locked)
                    objectModel.creationCodeFile = value; 
            }
        }

		/// <summary>
		/// Unlike creationCodeFile, the type string goes through the frozen checks before it is
		/// written.
		/// </summary>
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("creationCodeType", "Inspector_Tooltip_creationCodeType", 1486, IsLocalised = false)]
        public string creationCodeType
        {
            get { return objectModel.creationCodeType; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<string>(value, GetType().GetProperty("creationCodeType"), m_pObject, true))
                    objectModel.creationCodeType = value; 
            }
        }

		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("colour", "Inspector_Tooltip_colour", 1498, IsLocalised = false)]
        public Colour colour
        {
            get { return objectModel.colour; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<Colour>(value, GetType().GetProperty("colour"), m_pObject, true))
                    objectModel.colour = value; 
            }
        }

		/// <summary>
		/// rotation, both scales, imageIndex, imageSpeed and both flips share one pattern: the
		/// value goes to Validate with its PropertyInfo, and only a passing value reaches the
		/// model.
		/// </summary>
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("rotation", "Inspector_Tooltip_rotation", 1510, IsLocalised = false)]
        public float rotation
        {
            get { return objectModel.rotation; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("rotation"), m_pObject, true))
                    objectModel.rotation = value; 
            }
        }

		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("scaleX", "Inspector_Tooltip_scaleX", 1522, IsLocalised = false)]
        public float scaleX
        {
            get { return objectModel.scaleX; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleX"), m_pObject, true))
                    objectModel.scaleX = value; 
            }
        }

		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("scaleY", "Inspector_Tooltip_scaleY", 1534, IsLocalised = false)]
        public float scaleY
        {
            get { return objectModel.scaleY; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleY"), m_pObject, true))
                    objectModel.scaleY = value; 
            }
        }

		/// <summary>
		/// Its only attributes are the two frozen checks, so no range rule is attached to the index
		/// here.
		/// </summary>
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("imageIndex", "Inspector_Tooltip_imageIndex", 1546, IsLocalised = false)]
        public int imageIndex
        {
            get { return objectModel.imageIndex; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<int>(value, GetType().GetProperty("imageIndex"), m_pObject, true))
                    objectModel.imageIndex = value; 
            }
        }

		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("imageSpeed", "Inspector_Tooltip_imageSpeed", 1558, IsLocalised = false)]
        public float imageSpeed
        {
            get { return objectModel.imageSpeed; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("imageSpeed"), m_pObject, true))
                    objectModel.imageSpeed = value; 
            }
        }

		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("flipX", "Inspector_Tooltip_flipX", 1570, IsLocalised = false)]
        public bool flipX
        {
            get { return objectModel.flipX; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipX"), m_pObject, true))
                    objectModel.flipX = value; 
            }
        }
        
		[LocalisedRoomItemOwnerLayerFrozenCheckAttribute(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		[Inspectable("flipY", "Inspector_Tooltip_flipY", 1582, IsLocalised = false)]
        public bool flipY
        {
            get { return objectModel.flipY; }
            set 
            { 
                if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipY"), m_pObject, true))
                    objectModel.flipY = value; 
            }
        }
        
        #endregion // Properties

        public GMRInstance_Controller(GMRInstance_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Typed wrapper over the base Clone; the cast throws if the base returns another type.
        /// </summary>
        public GMRInstance_Controller Clone()
        {
            return (GMRInstance_Controller) base.Clone();
        }

        public string AddInstanceCreationCode(SourceControlAction action, string contents, string dndLayout)
        {
            // Passes the action, contents and layout to the model unchanged and returns the
            // model's string result.
            return objectModel.AddInstanceCreationCode(action, contents, dndLayout);
        }
        public void CopyInstanceSettings(GMRInstance_Controller _copyInst)
        {
            // Hands the model the other controller itself, not that controller's model.
            objectModel.CopyInstanceSettings(_copyInst);
        }
        /// <summary>
        /// _config is forwarded to the model, so each caller gets the code for the config it passes.
        /// </summary>
        public string InstanceCreationCode(string _config = null)
        {
            return objectModel.InstanceCreationCode(_config);
        }
    }
}
