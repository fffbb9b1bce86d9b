/*
 * Wraps a GMTimeline model in an editable controller and a read-only view, both exposing its list
 * of moments. On every read, both turn the model's list of GMMoment models into a new list of
 * moment controllers or views, so callers never hold the model's own list. The controller's setter
 * maps controllers back to models by id and replaces the whole list. It does nothing while the
 * model is locked.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Inspector;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMTimeline", null, 893, IsLocalised = false)]
    public class GMTimeline_Controller : GMResource_Controller
    {
        private GMTimeline_Model objectModel
        {
            get { return m_pObject as GMTimeline_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMTimeline_Model); }
        }

        public GMTimeline_View view
        {
            get { return m_pObject.view as GMTimeline_View; }
        }
        public Type parentType
        {
            get { return typeof(GMResource_Controller);}
        }
        public GMResource_Controller parent
        {
            get { return this;}
        }

        [Inspectable("momentList", "Inspector_Tooltip_momentList", 922, IsLocalised = false)]
        public List<GMMoment_Controller> momentList
        {
            // Null entries in the model list are skipped, so the result can be shorter than the
            // model list; for example, models [m1, null, m2] give two controllers. A null model
            // list gives null.
            get { if (objectModel.momentList == null) return null; List<GMMoment_Controller> __momentListResult = new List<GMMoment_Controller>(); foreach(GMMoment_Model __momentListControllerLoop in objectModel.momentList)
            { if (__momentListControllerLoop!=null){ __momentListResult.Add(__momentListControllerLoop.controller);}  } return __momentListResult; }
            // A null value clears the list. Otherwise each controller's id is resolved through the
            // model manager in input order, and the new list replaces the old one in a single
            // assignment.
            set { if (objectModel.locked == true) return; if (value == null){ objectModel.momentList = null; return;}List<GMMoment_Model> __momentListResult = new List<GMMoment_Model>(); foreach (GMMoment_Controller __momentListControllerLoop in value)
            {__momentListResult.Add(m_pObject.ModelManager.FindObject<GMMoment_Model>(__momentListControllerLoop.id)); } objectModel.momentList = __momentListResult; }
        }

        public GMTimeline_Controller(GMTimeline_Model _model)
            :base( _model)
        {
        }
        public new GMTimeline_Controller Clone()
        {
            return (GMTimeline_Controller)base.Clone();
        }
    }

    public class GMTimeline_View : GMResource_View
    {
        private GMTimeline_Model objectModel
        {
            get { return m_pObject as GMTimeline_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMTimeline_Model); }
        }

        public Type parentType
        {
            get { return typeof(GMResource_View);}
        }
        public GMResource_View parent
        {
            get { return this;}
        }

        public List<GMMoment_View> momentList
        {
            // Same conversion as the controller, but yields each moment's view, still skipping
            // null entries.
            get { if (objectModel.momentList == null) return null; List<GMMoment_View> __momentListResult = new List<GMMoment_View>(); foreach(GMMoment_Model __momentListViewLoop in objectModel.momentList)
            { if (__momentListViewLoop!=null){ __momentListResult.Add(__momentListViewLoop.view);}  } return __momentListResult; }
        }

        public GMTimeline_View(GMTimeline_Model _model)
            :base( _model)
        {
        }
        public new GMTimeline_View Clone()
        {
            return (GMTimeline_View)base.Clone();
        }
    }
}
