using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Read-only counterpart of the controller: the same settings with getters only and no lock or
    /// validation logic.
    /// </summary>
    public class GMRLayer_View : MVC.ViewBase
    {
        /// <summary>
        /// Null if the backing object is not a GMRLayer_Model, which makes every getter throw.
        /// </summary>
        private GMRLayer_Model objectModel
        {
            get { return m_pObject as GMRLayer_Model; }
        }

        internal override Type ModelType { get { return typeof(GMRLayer_Model); } }

        public Type parentType { get { return typeof(MVC.ViewBase); } }

        /// <summary>
        /// Returns this view itself, not a containing object.
        /// </summary>
        public MVC.ViewBase parent { get { return this; } }

        // Field:- suppressLayerEvents
        // ============================

        public bool suppressLayerEvents
        {
            get { return objectModel.suppressLayerEvents; }
        }


        // Field:- frozen
        // ==============

        /// <summary>
        /// A boot flag to indicate that the layer is frozen and will not update during
        /// the game cycle.
        /// </summary>
        public bool frozen
        {
            get { return objectModel.frozen; }
        }


        // Field:- hierarchyFrozen
        // =======================

        public bool hierarchyFrozen
        {
            get { return objectModel.hierarchyFrozen; }
        }


        // Field:- visible
        // ===============

        /// <summary>
        /// A boot flag to indicate the layer's visibility.
        /// </summary>
        public bool visible
        {
            get { return objectModel.visible; }
        }


        // Field:- inheritVisibility
        // =========================

        /// <summary>
        /// A boot flag to indicate if the layer is visible when its parent layer is
        /// visible.
        /// </summary>
        public bool inheritVisibility
        {
            get { return objectModel.inheritVisibility; }
        }


        // Field:- hierarchyVisible
        // ========================

        public bool hierarchyVisible
        {
            get { return objectModel.hierarchyVisible; }
        }


        // Field:- depth
        // =============

        public int depth
        {
            get { return objectModel.depth; }
        }


        // Field:- userdefined_depth
        // =========================

        public bool userdefined_depth
        {
            get { return objectModel.userdefined_depth; }
        }


        // Field:- inheritLayerDepth
        // =========================
        /// <summary>
        /// A boot flag to indicate if the layer inherits its depth from another layer
        /// (that layer known as the parent)
        /// </summary>
        public bool inheritLayerDepth
        {
            get { return objectModel.inheritLayerDepth; }
        }


        // Field:- parentLayer
        // ===================

        public GMRLayer_View parentLayer
        {
            get { return objectModel.parentLayer; }
        }


        // Field:- inheritLayerSettings
        // ============================

        public bool inheritLayerSettings
        {
            get { return objectModel.inheritLayerSettings; }
        }


        // Field:- grid_x
        // ==============

        public int grid_x
        {
            get { return objectModel.grid_x; }
        }


        // Field:- grid_y
        // ==============

        public int grid_y
        {
            get { return objectModel.grid_y; }
        }


        // Field:- name
        // ============

        /// <summary>
        /// The unique name of the layer.
        /// </summary>
        public string name
        {
            get { return objectModel.name; }
        }


        // Field:- layers
        // ==============

        /// <summary>
        /// The layers which are sub-layers of this layer.
        /// </summary>
        public List<GMRLayer_View> layers
        {
            get
            {
                // Null is passed through, keeping "no list" distinct from an empty list.
                if (objectModel.layers == null)
                {
                    return null;
                }
                // A new list is built on every call; changing it does not affect the model, and
                // null model entries are left out.
                List<GMRLayer_View> retVal = new List<GMRLayer_View>();
                foreach (var item in objectModel.layers)
                {
                    if (item != null)
                    {
                        retVal.Add(item.view);
                    }
                }

                return retVal;
            }
        }


        // Field:- inheritSubLayers
        // ========================

        public bool inheritSubLayers
        {
            get { return objectModel.inheritSubLayers; }
        }

        public GMRLayer_View(GMRLayer_Model _model)
            : base(_model)
        {
        }

        /// <summary>
        /// Hides the base Clone so callers get the layer view type; the cast assumes the base clone
        /// keeps the runtime type.
        /// </summary>
        public new GMRLayer_View Clone()
        {
            return (GMRLayer_View)base.Clone();
        }

        /// <summary>
        /// Returns controllers, not views, exactly as the model supplies them.
        /// </summary>
        public List<GMRLayer_Controller> GetChildLayers()
        {
            return objectModel.GetChildLayers();
        }
    }

}
