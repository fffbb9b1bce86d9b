/*
 * Gives view-side access to a folder layer's model, mapping the model's child layer models to
 * their views through a read-only property. Layer creation and child listing are forwarded to the
 * model, and these calls return controllers rather than views.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

using SolbeTec.Inspector;
namespace SolbeTec.MVCFormat
{
    public class GMImageFolderLayer_View : GMImageLayer_View
    {
        GMImageFolderLayer_Model objectModel { get { return m_pObject as GMImageFolderLayer_Model; } }
        internal override Type ModelType { get { return typeof(GMImageFolderLayer_Model); } }

        #region Inheritance

        public Type parentType { get { return typeof(GMImageLayer_View); } }
        public new GMImageLayer_View parent { get { return this; } }

        #endregion


        #region properties

        public List<GMImageLayer_View> layers
        {
            get
            {
                // A model without a list yields null, not an empty list.
                if (objectModel.layers == null)
                {
                    return null;
                }
                // A fresh list is built on every read, and there is no setter, so changing the
                // returned list never affects the model.
                List<GMImageLayer_View> output = new List<GMImageLayer_View>();
                foreach (GMImageLayer_Model obj in objectModel.layers)
                {
                    // Null entries are dropped, so positions may differ from the model's list.
                    if (obj != null)
                    {
                        output.Add(obj.view);
                    }
                }
                return output;
            }
        }


        #endregion

        #region Constructors

        public GMImageFolderLayer_View(GMImageFolderLayer_Model _model) : base(_model)
        {

        }

        #endregion

        #region Functions

        public new GMImageFolderLayer_View Clone()
        {
            // Narrows the base clone to this type; the cast throws if the base returns some other
            // view type.
            return (GMImageFolderLayer_View)base.Clone();
        }

        #region layers
        /// <summary>
        /// Forwarded to the model; the result is the new layer's controller, not its view.
        /// </summary>
        public GMImageLayer_Controller AddLayer()
        {
            return objectModel.AddLayer();
        }

        public GMImageFolderLayer_Controller AddLayerFolder()
        {
            return objectModel.AddLayerFolder();
        }

        public List<GMImageLayer_Controller> GetChildLayers()
        {
            return objectModel.GetChildLayers();
        }

        #endregion
        #endregion
    }
}
