/*
 * Exposes a folder layer's model to inspector-facing code. The layers property converts between
 * the model's list of child layer models and their controllers in both directions. Layer creation
 * and child listing are passed straight to the model. All state sits in the model reached through
 * m_pObject, so the controller keeps no data of its own.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

using SolbeTec.Inspector;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMImageFolderLayer", null, 2682, IsLocalised = false)]
    public class GMImageFolderLayer_Controller : GMImageLayer_Controller
    {
        /// <summary>
        /// Typed view of the shared model object, used by every member below.
        /// </summary>
        GMImageFolderLayer_Model objectModel { get { return m_pObject as GMImageFolderLayer_Model; } }
        internal override Type ModelType { get { return typeof(GMImageFolderLayer_Model); } }
        public GMImageFolderLayer_View view { get { return m_pObject.view as GMImageFolderLayer_View; } }

        #region Inheritance

        public Type parentType { get { return typeof(GMImageLayer_Controller); } }
        public new GMImageLayer_Controller parent { get { return this; } }

        #endregion


        #region properties

        [Inspectable("layers", "Inspector_Tooltip_layers", 2711, IsLocalised = false)]
        public List<GMImageLayer_Controller> layers
        {
            get
            {
                // When the model has no list, null is returned rather than an empty list.
                if (objectModel.layers == null)
                {
                    return null;
                }
                // A new list is built on each read, so adding to or removing from the returned
                // list does not change the model; assign it back through the setter instead.
                List<GMImageLayer_Controller> output = new List<GMImageLayer_Controller> ();
                foreach(GMImageLayer_Model obj in objectModel.layers)
                {
                    // Null model entries are skipped, so the result can be shorter than the model
                    // list and indices need not line up.
                    if(obj != null)
                    {
                        output.Add (obj.controller);
                    }
                }
                return output;
            }
            set
            {
                // While the model is locked, any assignment, including null, is ignored without
                // error.
                if(!objectModel.locked)
                {
                    if(value == null)
                    {
                        objectModel.layers = null;
                        return;
                    }
                    List<GMImageLayer_Model> list = new List<GMImageLayer_Model> ();
                    foreach(GMImageLayer_Controller cont in value)
                    {
                        // Each controller is mapped back to its model by id through the model
                        // manager, so the stored list holds models in the same order as the given
                        // controllers.
                        list.Add (m_pObject.ModelManager.FindObject<GMImageLayer_Model> (cont.id));
                    }
                    objectModel.layers = list;
                }
            }
        }



        #endregion

        #region Constructors

        public GMImageFolderLayer_Controller(GMImageFolderLayer_Model _model) : base(_model)
        {

        }

        #endregion

        #region Functions

        public new GMImageFolderLayer_Controller Clone()
        {
            return (GMImageFolderLayer_Controller)base.Clone();
        }

        #region layers

        public GMImageLayer_Controller AddLayer()
        {
            return objectModel.AddLayer();
        }

        public GMImageFolderLayer_Controller AddLayerFolder()
        {
            return objectModel.AddLayerFolder();
        }

        public List<GMImageLayer_Controller> GetChildLayers ()
        {
            return objectModel.GetChildLayers ();
        }

        #endregion
        #endregion
    }
}
