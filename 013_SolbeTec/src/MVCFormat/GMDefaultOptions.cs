/*
 * Wraps a GMDefaultOptions_Model that holds one sub-model per platform or feature option set, and
 * gives it a controller for edits and a view for reads. Neither class keeps state of its own: both
 * reach the model through m_pObject cast to the concrete type. Controller getters return each
 * sub-model's controller. Controller setters rebind a slot by taking the id of the controller
 * passed in and looking up a model of the matching type in the ModelManager, and they skip the
 * write while the model is locked. The view exposes the same slots as read-only sub-views, and
 * CreateDefaultOptions on either class forwards to the model.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable side of the default options. Each of the thirteen slot properties below has the
    /// same shape: an empty slot reads as null, otherwise it reads as the sub-model's controller,
    /// and a write is a ModelManager lookup by id.
    /// </summary>
    [Inspectable("GMDefaultOptions", null, 1116, IsLocalised = false)]
    public class GMDefaultOptions_Controller : GMOptionsBase_Controller
    {
        /// <summary>
        /// The as cast gives null when m_pObject holds another model type, and every slot property
        /// below would then throw NullReferenceException on first use.
        /// </summary>
        private GMDefaultOptions_Model objectModel
        {
            get
            {
                return m_pObject as GMDefaultOptions_Model;
            }
        }

        /// <summary>
        /// Reports the model class this controller accepts. It must match the type that objectModel
        /// casts to, or the properties see a null model.
        /// </summary>
        internal override Type ModelType
        {
            get
            {
                return typeof(GMDefaultOptions_Model);
            }
        }

        /// <summary>
        /// Casts whatever the model's view property returns, so the result is null if that view is
        /// not a GMDefaultOptions_View.
        /// </summary>
        public GMDefaultOptions_View view
        {
            get
            {
                return m_pObject.view as GMDefaultOptions_View;
            }
        }
        
        /// <summary>
        /// Reports the base controller type. The parent property below returns this same instance,
        /// so callers get the object itself seen as its base class, not a separate parent object.
        /// </summary>
        public Type parentType
        {
            get
            {
                return typeof(GMOptionsBase_Controller);
            }
        }        
        
        /// <summary>
        /// Same instance as this, typed as GMOptionsBase_Controller.
        /// </summary>
        public GMOptionsBase_Controller parent
        {
            get
            {
                return this;
            }
        }
                        
        /// <summary>
        /// The getter returns null for an empty slot instead of dereferencing it. The setter uses
        /// only value.id: it asks the ModelManager for a GMAnalyticsOptions_Model with that id and
        /// stores whatever comes back. The slot therefore points at the model the manager holds,
        /// not at an object taken from the passed controller.
        /// </summary>
        [Inspectable("analytics", "Inspector_Tooltip_analytics",1145, IsLocalised = false)]
        public GMAnalyticsOptions_Controller analytics
        {
            get
            {
                if (objectModel.analytics == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.analytics.controller;
                }
            }
            set
            {
                // Because locked is checked first, the ModelManager lookup does not run at all for
                // a locked model, and the assignment is dropped with no error or notice.
                if (!objectModel.locked)
                {
                    objectModel.analytics = m_pObject.ModelManager.FindObject<GMAnalyticsOptions_Model>(value.id);
                }
            }
        }

        /// <summary>
        /// Same pattern as analytics, bound to GMAndroidOptions_Model. The lookup type must match
        /// the slot's type, or the id search is made against the wrong kind of model.
        /// </summary>
        [Inspectable("android", "Inspector_Tooltip_android",1155, IsLocalised = false)]
        public GMAndroidOptions_Controller android
        {
            get
            {
                if (objectModel.android == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.android.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.android = m_pObject.ModelManager.FindObject<GMAndroidOptions_Model>(value.id);
                }
            }
        }

        [Inspectable("html5", "Inspector_Tooltip_html5",1165, IsLocalised = false)]
        public GMHtml5Options_Controller html5
        {
            get
            {
                if (objectModel.html5 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.html5.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.html5 = m_pObject.ModelManager.FindObject<GMHtml5Options_Model>(value.id);
                }
            }
        }

        [Inspectable("ios", "Inspector_Tooltip_ios",1175, IsLocalised = false)]
        public GMiOSOptions_Controller ios
        {
            get
            {
                if (objectModel.ios == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ios.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.ios = m_pObject.ModelManager.FindObject<GMiOSOptions_Model>(value.id);
                }
            }
        }

        /// <summary>
        /// Linux slot. Like every slot here, reading it when the model has no sub-model gives null,
        /// not a fresh default controller.
        /// </summary>
        [Inspectable("linux", "Inspector_Tooltip_linux",1185, IsLocalised = false)]
        public GMLinuxOptions_Controller linux
        {
            get
            {
                if (objectModel.linux == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.linux.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.linux = m_pObject.ModelManager.FindObject<GMLinuxOptions_Model>(value.id);
                }
            }
        }

        [Inspectable("mac", "Inspector_Tooltip_mac",1195, IsLocalised = false)]
        public GMMacOptions_Controller mac
        {
            get
            {
                if (objectModel.mac == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.mac.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.mac = m_pObject.ModelManager.FindObject<GMMacOptions_Model>(value.id);
                }
            }
        }

        /// <summary>
        /// The main slot gets no special handling compared with the platform slots: same null
        /// mapping, same lock check, same lookup by id.
        /// </summary>
        [Inspectable("main", "Inspector_Tooltip_main",1205, IsLocalised = false)]
        public GMMainOptions_Controller main
        {
            get
            {
                if (objectModel.main == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.main.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.main = m_pObject.ModelManager.FindObject<GMMainOptions_Model>(value.id);
                }
            }
        }

        [Inspectable("ps3", "Inspector_Tooltip_ps3",1215, IsLocalised = false)]
        public GMPS3Options_Controller ps3
        {
            get
            {
                if (objectModel.ps3 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ps3.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.ps3 = m_pObject.ModelManager.FindObject<GMPS3Options_Model>(value.id);
                }
            }
        }

        [Inspectable("ps4", "Inspector_Tooltip_ps4",1225, IsLocalised = false)]
        public GMPS4Options_Controller ps4
        {
            get
            {
                if (objectModel.ps4 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ps4.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.ps4 = m_pObject.ModelManager.FindObject<GMPS4Options_Model>(value.id);
                }
            }
        }

        [Inspectable("psvita", "Inspector_Tooltip_psvita",1235, IsLocalised = false)]
        public GMPSVitaOptions_Controller psvita
        {
            get
            {
                if (objectModel.psvita == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.psvita.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.psvita = m_pObject.ModelManager.FindObject<GMPSVitaOptions_Model>(value.id);
                }
            }
        }

        [Inspectable("tvos", "Inspector_Tooltip_tvos",1245, IsLocalised = false)]
        public GMtvOSOptions_Controller tvos
        {
            get
            {
                if (objectModel.tvos == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.tvos.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.tvos = m_pObject.ModelManager.FindObject<GMtvOSOptions_Model>(value.id);
                }
            }
        }

        [Inspectable("windows", "Inspector_Tooltip_windows",1255, IsLocalised = false)]
        public GMWindowsOptions_Controller windows
        {
            get
            {
                if (objectModel.windows == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.windows.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.windows = m_pObject.ModelManager.FindObject<GMWindowsOptions_Model>(value.id);
                }
            }
        }

        /// <summary>
        /// Last slot, following the same lookup-by-id rule with GMXboxSeriesXSOptions_Model as the
        /// search type.
        /// </summary>
        [Inspectable("xboxseriesxs", "Inspector_Tooltip_xboxseriesxs",1265, IsLocalised = false)]
        public GMXboxSeriesXSOptions_Controller xboxseriesxs
        {
            get
            {
                if (objectModel.xboxseriesxs == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.xboxseriesxs.controller;
                }
            }
            set
            {
                if (!objectModel.locked)
                {
                    objectModel.xboxseriesxs = m_pObject.ModelManager.FindObject<GMXboxSeriesXSOptions_Model>(value.id);
                }
            }
        }


        /// <summary>
        /// All state stays in the model given here, which every property reaches through m_pObject.
        /// </summary>
        public GMDefaultOptions_Controller(GMDefaultOptions_Model _model) : base(_model)
        {
                        
        }

        /// <summary>
        /// new hides the base Clone so callers get the concrete type. The cast throws
        /// InvalidCastException if the base clone is not a GMDefaultOptions_Controller.
        /// </summary>
        public new GMDefaultOptions_Controller Clone() 
        {
            return  (GMDefaultOptions_Controller) base.Clone();
        }

        /// <summary>
        /// Delegates to the model. This method adds no lock check, unlike the slot setters above.
        /// </summary>
        public void CreateDefaultOptions()
        {
            objectModel.CreateDefaultOptions();

        }
    }


    /// <summary>
    /// Read-only counterpart of the controller. It has the same thirteen slots, each returning the
    /// sub-model's view, and no setters.
    /// </summary>
    public class GMDefaultOptions_View : GMOptionsBase_View
    {
        /// <summary>
        /// Same as-cast as in the controller, so a wrong model type makes the slot getters throw.
        /// </summary>
        private GMDefaultOptions_Model objectModel
        {
            get
            {
                return m_pObject as GMDefaultOptions_Model;
            }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMDefaultOptions_Model);
            }
        }
        
        public Type parentType
        {
            get
            {
                // Reports the base view type. The parent property below returns this instance, not
                // another object.
                return typeof(GMOptionsBase_View);
            }
        }
        
        public GMOptionsBase_View parent
        {
            get
            {
                return this;
            }
        }
                        
        /// <summary>
        /// Mirrors the controller's analytics getter but returns the sub-model's view, so code
        /// holding only a view never receives a controller.
        /// </summary>
        public GMAnalyticsOptions_View analytics
        {
            get
            {
                if (objectModel.analytics == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.analytics.view;
                }
            }
        }

        public GMAndroidOptions_View android
        {
            get
            {
                if (objectModel.android == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.android.view;
                }
            }
        }

        public GMHtml5Options_View html5
        {
            get
            {
                if (objectModel.html5 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.html5.view;
                }
            }
        }

        public GMiOSOptions_View ios
        {
            get
            {
                if (objectModel.ios == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ios.view;
                }
            }
        }

        public GMLinuxOptions_View linux
        {
            get
            {
                if (objectModel.linux == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.linux.view;
                }
            }
        }

        public GMMacOptions_View mac
        {
            get
            {
                if (objectModel.mac == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.mac.view;
                }
            }
        }

        public GMMainOptions_View main
        {
            get
            {
                if (objectModel.main == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.main.view;
                }
            }
        }

        public GMPS3Options_View ps3
        {
            get
            {
                if (objectModel.ps3 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ps3.view;
                }
            }
        }

        public GMPS4Options_View ps4
        {
            get
            {
                if (objectModel.ps4 == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.ps4.view;
                }
            }
        }

        public GMPSVitaOptions_View psvita
        {
            get
            {
                if (objectModel.psvita == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.psvita.view;
                }
            }
        }

        public GMtvOSOptions_View tvos
        {
            get
            {
                if (objectModel.tvos == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.tvos.view;
                }
            }
        }

        public GMWindowsOptions_View windows
        {
            get
            {
                if (objectModel.windows == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.windows.view;
                }
            }
        }

        /// <summary>
        /// Final slot. An empty xboxseriesxs sub-model reads as null here, just as it does in the
        /// controller.
        /// </summary>
        public GMXboxSeriesXSOptions_View xboxseriesxs
        {
            get
            {
                if (objectModel.xboxseriesxs == null)
                {
                    return null;
                }
                else
                {
                    return objectModel.xboxseriesxs.view;
                }
            }
        }


        /// <summary>
        /// The view keeps nothing beyond the model passed to the base constructor.
        /// </summary>
        public GMDefaultOptions_View(GMDefaultOptions_Model _model) : base(_model)
        {
                        
        }

        /// <summary>
        /// Hides the base Clone, and the cast fails with InvalidCastException if the base returns
        /// another view type.
        /// </summary>
        public new GMDefaultOptions_View Clone() 
        {
            return  (GMDefaultOptions_View) base.Clone();
        }

        /// <summary>
        /// Even the read-only view can ask the model to create its default options. Nothing at this
        /// level checks locked first.
        /// </summary>
        public void CreateDefaultOptions()
        {
            objectModel.CreateDefaultOptions();

        }
    }
}
