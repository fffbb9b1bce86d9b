/*
 * Exposes a GMAutoTileSet model through two wrappers: a controller that the inspector can read and
 * edit, and a view that only reads. Both fetch the typed model from m_pObject on every access and
 * pass each property through to it, so neither wrapper holds state of its own. Controller setters
 * return without effect while the model is locked. List properties are copied in both directions,
 * so callers never share the model's tiles list. GetAutoTileType in both wrappers defers to the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SolbeTec.MVC;
using SolbeTec.Inspector;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMAutoTileSet", null, 2406, IsLocalised = false)]
    public class GMAutoTileSet_Controller : ControllerBase
    {
        /// <summary>
        /// Casts the shared m_pObject on each call, and yields null if the wrapped object is not a
        /// GMAutoTileSet_Model.
        /// </summary>
        private GMAutoTileSet_Model objectModel
        {
            get { return m_pObject as GMAutoTileSet_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMAutoTileSet_Model); }
        }

        /// <summary>
        /// Goes through the model's view property, so this view and the controller wrap the same
        /// model.
        /// </summary>
        public GMAutoTileSet_View view
        {
            get { return m_pObject.view as GMAutoTileSet_View; }
        }
        public Type parentType
        {
            get { return typeof(ControllerBase);}
        }
        /// <summary>
        /// Returns this instance typed as the base class, matching parentType.
        /// </summary>
        public ControllerBase parent
        {
            get { return this;}
        }

        [LocalisedStringLength(1,999, LocaliseErrorMessage = "Validate_NameLength")]
        [Inspectable("name", "Inspector_Tooltip_name", 2436, IsLocalised = false)]
        public string name
        {
            get { return objectModel.name; }
            // The value is checked by Validation against this name property, which carries the
            // LocalisedStringLength attribute of 1 to 999. A rejected write or a write to a locked
            // model is dropped silently, with no error.
            set { if (objectModel.locked == true) return; if (!Validation.Validate( value, GetType().GetProperty("name"), m_pObject)) return; objectModel.name = value; }
        }

        [Inspectable("tiles", "Inspector_Tooltip_tiles", 2446, IsLocalised = false)]
        public List<uint> tiles
        {
            // A new list is built on read and on write, so editing the returned list does not
            // change the model. For example, adding 7 to the returned list leaves the model's
            // tiles as they were. Null passes through as null.
            get { return objectModel.tiles==null? null : new List<uint>(objectModel.tiles); }
            set { if (objectModel.locked == true) return; objectModel.tiles = value==null? null : new List<uint>(value); }
        }

        [Inspectable("closed_edge", "Inspector_Tooltip_closed_edge", 2456, IsLocalised = false)]
        public bool closed_edge
        {
            get { return objectModel.closed_edge; }
            set { if (objectModel.locked == true) return; objectModel.closed_edge = value; }
        }

        [Inspectable("ownerTileSet", "Inspector_Tooltip_ownerTileSet", 2466, IsLocalised = false)]
        public GMTileSet_View ownerTileSet
        {
            // Read-only here, so the owner tile set cannot be changed through the controller.
            get { return objectModel.ownerTileSet; }
        }

        public GMAutoTileSet_Controller(GMAutoTileSet_Model _model)
            :base( _model)
        {
        }
        public new GMAutoTileSet_Controller Clone()
        {
            return (GMAutoTileSet_Controller)base.Clone();
        }
        public eAutoTileType GetAutoTileType()
        {
            return objectModel.GetAutoTileType();
        }
    }

    public class GMAutoTileSet_View : ViewBase
    {
        private GMAutoTileSet_Model objectModel
        {
            get { return m_pObject as GMAutoTileSet_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMAutoTileSet_Model); }
        }

        public Type parentType
        {
            get { return typeof(ViewBase);}
        }
        public ViewBase parent
        {
            get { return this;}
        }

        /// <summary>
        /// View members mirror the controller's getters but offer no setters.
        /// </summary>
        public string name
        {
            get { return objectModel.name; }
        }

        public List<uint> tiles
        {
            get { return objectModel.tiles==null? null : new List<uint>(objectModel.tiles); }
        }

        public bool closed_edge
        {
            get { return objectModel.closed_edge; }
        }

        public GMTileSet_View ownerTileSet
        {
            get { return objectModel.ownerTileSet; }
        }

        public GMAutoTileSet_View(GMAutoTileSet_Model _model)
            :base( _model)
        {
        }
        public new GMAutoTileSet_View Clone()
        {
            return (GMAutoTileSet_View)base.Clone();
        }
        public eAutoTileType GetAutoTileType()
        {
            return objectModel.GetAutoTileType();
        }
    }
}
