/*
 * Wraps a GMMoment model in an editable controller and a read-only view, and both resolve the
 * typed model from m_pObject on each access. The controller hands out the event as its controller
 * and the view hands it out as its view, so callers stay within one layer. Writes are dropped
 * while the model is locked.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.Inspector;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMMoment", null, 336, IsLocalised = false)]
    public class GMMoment_Controller : GMResource_Controller
    {
        private GMMoment_Model objectModel
        {
            get { return m_pObject as GMMoment_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMMoment_Model); }
        }

        public GMMoment_View view
        {
            get { return m_pObject.view as GMMoment_View; }
        }
        public Type parentType
        {
            get { return typeof(GMResource_Controller);}
        }
        public GMResource_Controller parent
        {
            get { return this;}
        }

        [Inspectable("moment", "Inspector_Tooltip_moment", 365, IsLocalised = false)]
        public Int32 moment
        {
            get { return objectModel.moment; }
            // Writes go through the model's moment setter, which also ignores deleted models and
            // unchanged values.
            set { if (objectModel.locked == true) return; objectModel.moment = value; }
        }

        [Inspectable("evnt", "Inspector_Tooltip_evnt", 375, IsLocalised = false)]
        public GMEvent_Controller evnt
        {
            // A moment without an event yields null rather than a controller.
            get { return objectModel.evnt==null? null : objectModel.evnt.controller; }
            // The model is looked up in the model manager by the controller's id, so the stored
            // event is whatever object is registered under that id.
            set { if (objectModel.locked == true) return; objectModel.evnt = m_pObject.ModelManager.FindObject<GMEvent_Model>(value.id); }
        }

        public GMMoment_Controller(GMMoment_Model _model)
            :base( _model)
        {
        }
        public new GMMoment_Controller Clone()
        {
            return (GMMoment_Controller)base.Clone();
        }
    }

    public class GMMoment_View : GMResource_View
    {
        private GMMoment_Model objectModel
        {
            get { return m_pObject as GMMoment_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMMoment_Model); }
        }

        public Type parentType
        {
            get { return typeof(GMResource_View);}
        }
        public GMResource_View parent
        {
            get { return this;}
        }

        public Int32 moment
        {
            get { return objectModel.moment; }
        }

        public GMEvent_View evnt
        {
            // Returns the event's view, or null when no event is set.
            get { return objectModel.evnt==null? null : objectModel.evnt.view; }
        }

        public GMMoment_View(GMMoment_Model _model)
            :base( _model)
        {
        }
        public new GMMoment_View Clone()
        {
            return (GMMoment_View)base.Clone();
        }
    }
}
