/*
 * Holds thirteen per-target option models as child models: analytics, android, html5, ios, linux,
 * mac, main, ps3, ps4, psvita, tvos, windows and xboxseriesxs. Each life-cycle operation of the
 * MVC model base is forwarded to every child that is not null, always in that same fixed order.
 * Copy clones the source's children and raises change events. OverwriteWithModel takes the
 * source's instances as they are and records the changes in a list instead. The teardown,
 * registration, dirty-state and finalise walks visit the children before calling the base version.
 * Property reads and writes go through GetConfigProperty and SetConfigProperty, keyed by the
 * property name, and CreateDefaultOptions fills every slot through those setters.
 */
namespace SolbeTec.MVCFormat;
using System;
using System.Collections.Generic;
using SolbeTec;
using SolbeTec.MVC;
using System.Runtime.Serialization;

/// <summary>
/// A GMDefaultOptions Model
///</summary>
[DataContract]
public class GMDefaultOptions_Model : GMOptionsBase_Model
{
    #region Structures



    #endregion

    #region Statics

    /// <summary>
    /// The latest version of MVC this GMDefaultOptions_Model was compiled with.
    /// </summary>
    internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

    #endregion

    #region Construction / Destruction

    /// <summary>
    /// Parameterless constructor, usable by serialization as well as by code. It leaves all
    /// thirteen child fields null until something assigns them, for example CreateDefaultOptions.
    /// </summary>
    public GMDefaultOptions_Model()
        : base()
    {
        // The model name is set after the base constructor has run, so this value replaces
        // anything the base assigned.
        m_modelName = "GMDefaultOptions";
        // Stamps a new instance with the version that LatestMVCVersion parses, so the model
        // reports the version it was built against.
        m_mvcversion = GMDefaultOptions_Model.LatestMVCVersion;
    }

    /// <summary>
    /// Builds a model with a known id and owning ModelManager; the base constructor receives both
    /// before the name and version are set here.
    /// </summary>
    public GMDefaultOptions_Model(Guid _id, ModelManager _pModelManager)
        : base(_id, _pModelManager)
    {
        m_modelName = "GMDefaultOptions";
        // Like the parameterless constructor, this stamps the current MVC version onto the new
        // instance.
        m_mvcversion = GMDefaultOptions_Model.LatestMVCVersion;
    }

    /// <summary>
    /// Constructor used when cloning from an existing model; the base receives the source model
    /// along with the new id and manager.
    /// </summary>
    public GMDefaultOptions_Model(Guid _id, ModelManager _pModelManager, GMDefaultOptions_Model _cloneModel)
        : base(_id, _pModelManager, _cloneModel)
    {
        // Unlike the other two constructors, this one does not assign m_mvcversion here; only the
        // model name is set.
        m_modelName = "GMDefaultOptions";
    }
    #endregion

    #region Copying / Cloning

    /// <summary>
    /// Copies every child slot from another model of this type. When _sendEvents is false, the copy
    /// happens without raising any change events.
    /// </summary>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
        // The base copies its own state first, so listeners of base properties are notified before
        // any child property changes here.
        base.Copy(_copyModel, _sendEvents);
        // If _copyModel is some other ModelBase subtype, the cast yields null and only the base
        // part is copied.
        GMDefaultOptions_Model _model = _copyModel as GMDefaultOptions_Model;
        if (_model != null)
        {
            // A slot is copied only when the two values differ under !=. For example, if both
            // models hold the same android instance, nothing is cloned and no "android" event is
            // raised.
            if (this.m_analytics != _model.m_analytics) 
            {
                // The source's child is cloned rather than shared, so later edits to either model
                // do not reach the other. A null source slot makes this slot null and still raises
                // the event. For example, a null source ios over a non-null ios here clears it and
                // fires "ios".
                this.m_analytics = _model.m_analytics?.Clone();
                // The event name matches the property name, so listeners can tell which of the
                // thirteen slots changed.
                if (_sendEvents)
                    Throw_OnChange("analytics");
            }
            if (this.m_android != _model.m_android) 
            {
                this.m_android = _model.m_android?.Clone();
                if (_sendEvents)
                    Throw_OnChange("android");
            }
            if (this.m_html5 != _model.m_html5) 
            {
                this.m_html5 = _model.m_html5?.Clone();
                if (_sendEvents)
                    Throw_OnChange("html5");
            }
            if (this.m_ios != _model.m_ios) 
            {
                this.m_ios = _model.m_ios?.Clone();
                if (_sendEvents)
                    Throw_OnChange("ios");
            }
            if (this.m_linux != _model.m_linux) 
            {
                this.m_linux = _model.m_linux?.Clone();
                if (_sendEvents)
                    Throw_OnChange("linux");
            }
            if (this.m_mac != _model.m_mac) 
            {
                this.m_mac = _model.m_mac?.Clone();
                if (_sendEvents)
                    Throw_OnChange("mac");
            }
            if (this.m_main != _model.m_main) 
            {
                this.m_main = _model.m_main?.Clone();
                if (_sendEvents)
                    Throw_OnChange("main");
            }
            if (this.m_ps3 != _model.m_ps3) 
            {
                this.m_ps3 = _model.m_ps3?.Clone();
                if (_sendEvents)
                    Throw_OnChange("ps3");
            }
            if (this.m_ps4 != _model.m_ps4) 
            {
                this.m_ps4 = _model.m_ps4?.Clone();
                if (_sendEvents)
                    Throw_OnChange("ps4");
            }
            if (this.m_psvita != _model.m_psvita) 
            {
                this.m_psvita = _model.m_psvita?.Clone();
                if (_sendEvents)
                    Throw_OnChange("psvita");
            }
            if (this.m_tvos != _model.m_tvos) 
            {
                this.m_tvos = _model.m_tvos?.Clone();
                if (_sendEvents)
                    Throw_OnChange("tvos");
            }
            if (this.m_windows != _model.m_windows) 
            {
                this.m_windows = _model.m_windows?.Clone();
                if (_sendEvents)
                    Throw_OnChange("windows");
            }
            if (this.m_xboxseriesxs != _model.m_xboxseriesxs) 
            {
                this.m_xboxseriesxs = _model.m_xboxseriesxs?.Clone();
                if (_sendEvents)
                    Throw_OnChange("xboxseriesxs");
            }
        }
    }

    /// <summary>
    /// Replaces child slots in place without raising events. Each changed property is appended to
    /// _changeList, which the caller then owns and can replay or report.
    /// </summary>
    internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
    {
        // The base overwrites its own properties first and may add its own entries to the same
        // change list.
        base.OverwriteWithModel(_copyModel, _changeList);
        // As in Copy, a model of another type leaves every child slot untouched here.
        GMDefaultOptions_Model _model = _copyModel as GMDefaultOptions_Model;
        if (_model != null)
        {
            if (this.m_analytics != _model.m_analytics) 
            {
                // Unlike Copy, this assigns the source's instance directly instead of a clone, so
                // after the call both models refer to the same analytics object.
                this.m_analytics = _model.m_analytics;
                // One entry is added per differing slot. If all thirteen slots differ, this method
                // adds thirteen entries in field order after whatever the base added.
                _changeList.Add(new ModelPropertyChange(this, "analytics"));
            }
            if (this.m_android != _model.m_android) 
            {
                this.m_android = _model.m_android;
                _changeList.Add(new ModelPropertyChange(this, "android"));
            }
            if (this.m_html5 != _model.m_html5) 
            {
                this.m_html5 = _model.m_html5;
                _changeList.Add(new ModelPropertyChange(this, "html5"));
            }
            if (this.m_ios != _model.m_ios) 
            {
                this.m_ios = _model.m_ios;
                _changeList.Add(new ModelPropertyChange(this, "ios"));
            }
            if (this.m_linux != _model.m_linux) 
            {
                this.m_linux = _model.m_linux;
                _changeList.Add(new ModelPropertyChange(this, "linux"));
            }
            if (this.m_mac != _model.m_mac) 
            {
                this.m_mac = _model.m_mac;
                _changeList.Add(new ModelPropertyChange(this, "mac"));
            }
            if (this.m_main != _model.m_main) 
            {
                this.m_main = _model.m_main;
                _changeList.Add(new ModelPropertyChange(this, "main"));
            }
            if (this.m_ps3 != _model.m_ps3) 
            {
                this.m_ps3 = _model.m_ps3;
                _changeList.Add(new ModelPropertyChange(this, "ps3"));
            }
            if (this.m_ps4 != _model.m_ps4) 
            {
                this.m_ps4 = _model.m_ps4;
                _changeList.Add(new ModelPropertyChange(this, "ps4"));
            }
            if (this.m_psvita != _model.m_psvita) 
            {
                this.m_psvita = _model.m_psvita;
                _changeList.Add(new ModelPropertyChange(this, "psvita"));
            }
            if (this.m_tvos != _model.m_tvos) 
            {
                this.m_tvos = _model.m_tvos;
                _changeList.Add(new ModelPropertyChange(this, "tvos"));
            }
            if (this.m_windows != _model.m_windows) 
            {
                this.m_windows = _model.m_windows;
                _changeList.Add(new ModelPropertyChange(this, "windows"));
            }
            if (this.m_xboxseriesxs != _model.m_xboxseriesxs) 
            {
                this.m_xboxseriesxs = _model.m_xboxseriesxs;
                _changeList.Add(new ModelPropertyChange(this, "xboxseriesxs"));
            }
        }
    }

    #endregion

    #region MVC API

    /// <summary>
    /// Get a list of all sub MVC Models
    /// </summary>
    public override List<ModelBase> AllSubMVCModels()
    {
        // Builds a flat, pre-order list that starts with the base's entries. Each non-null child
        // is added and then, recursively, all of its own descendants. For example, with only
        // analytics (holding sub-model A1) and main set, the result is base entries, analytics,
        // A1, main, then main's descendants.
        List<ModelBase> _mvcs = base.AllSubMVCModels();
        // Null slots are skipped entirely, so a model that has never had CreateDefaultOptions
        // called contributes only the base entries.
        if (this.m_analytics != null)
        {
            _mvcs.Add(this.m_analytics);
            _mvcs.AddRange(this.m_analytics.AllSubMVCModels());
        }
        if (this.m_android != null)
        {
            _mvcs.Add(this.m_android);
            _mvcs.AddRange(this.m_android.AllSubMVCModels());
        }
        if (this.m_html5 != null)
        {
            _mvcs.Add(this.m_html5);
            _mvcs.AddRange(this.m_html5.AllSubMVCModels());
        }
        if (this.m_ios != null)
        {
            _mvcs.Add(this.m_ios);
            _mvcs.AddRange(this.m_ios.AllSubMVCModels());
        }
        if (this.m_linux != null)
        {
            _mvcs.Add(this.m_linux);
            _mvcs.AddRange(this.m_linux.AllSubMVCModels());
        }
        if (this.m_mac != null)
        {
            _mvcs.Add(this.m_mac);
            _mvcs.AddRange(this.m_mac.AllSubMVCModels());
        }
        if (this.m_main != null)
        {
            _mvcs.Add(this.m_main);
            _mvcs.AddRange(this.m_main.AllSubMVCModels());
        }
        if (this.m_ps3 != null)
        {
            _mvcs.Add(this.m_ps3);
            _mvcs.AddRange(this.m_ps3.AllSubMVCModels());
        }
        if (this.m_ps4 != null)
        {
            _mvcs.Add(this.m_ps4);
            _mvcs.AddRange(this.m_ps4.AllSubMVCModels());
        }
        if (this.m_psvita != null)
        {
            _mvcs.Add(this.m_psvita);
            _mvcs.AddRange(this.m_psvita.AllSubMVCModels());
        }
        if (this.m_tvos != null)
        {
            _mvcs.Add(this.m_tvos);
            _mvcs.AddRange(this.m_tvos.AllSubMVCModels());
        }
        if (this.m_windows != null)
        {
            _mvcs.Add(this.m_windows);
            _mvcs.AddRange(this.m_windows.AllSubMVCModels());
        }
        if (this.m_xboxseriesxs != null)
        {
            _mvcs.Add(this.m_xboxseriesxs);
            _mvcs.AddRange(this.m_xboxseriesxs.AllSubMVCModels());
        }
        return _mvcs;
    }

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// The controller is not built eagerly; the controller getter calls this the first time it
    /// finds m_controller null.
    /// </summary>
    protected override void CreateController()
    {
        // CreateAccess is given the concrete controller type, and the controller getter later
        // casts its result back to GMDefaultOptions_Controller.
        this.m_controller = CreateAccess(typeof(GMDefaultOptions_Controller));
    }

    /// <summary>
    /// Same lazy pattern as CreateController, this time for the view; it is invoked from the view
    /// getter.
    /// </summary>
    protected override void CreateView()
    {
        this.m_view = CreateAccess(typeof(GMDefaultOptions_View));
    }

    /// <summary>
    /// Deletes each non-null child before the base deletes its own references, so children are gone
    /// before the parent's own cleanup runs.
    /// </summary>
    internal override void DeleteMVCObjectReferences()
    {
        // Deleting a child does not null this field here, so the field still holds the deleted
        // object afterwards.
        if (this.m_analytics != null)
        {
            this.m_analytics.Delete();
        }
        if (this.m_android != null)
        {
            this.m_android.Delete();
        }
        if (this.m_html5 != null)
        {
            this.m_html5.Delete();
        }
        if (this.m_ios != null)
        {
            this.m_ios.Delete();
        }
        if (this.m_linux != null)
        {
            this.m_linux.Delete();
        }
        if (this.m_mac != null)
        {
            this.m_mac.Delete();
        }
        if (this.m_main != null)
        {
            this.m_main.Delete();
        }
        if (this.m_ps3 != null)
        {
            this.m_ps3.Delete();
        }
        if (this.m_ps4 != null)
        {
            this.m_ps4.Delete();
        }
        if (this.m_psvita != null)
        {
            this.m_psvita.Delete();
        }
        if (this.m_tvos != null)
        {
            this.m_tvos.Delete();
        }
        if (this.m_windows != null)
        {
            this.m_windows.Delete();
        }
        if (this.m_xboxseriesxs != null)
        {
            this.m_xboxseriesxs.Delete();
        }
        // Called last so the base sees the children already deleted.
        base.DeleteMVCObjectReferences();
    }

    /// <summary>
    /// Same walk as the delete pass, calling Destroy on each non-null child in field order and then
    /// the base.
    /// </summary>
    internal override void DestroyMVCObjectReferences()
    {
        if (this.m_analytics != null)
        {
            this.m_analytics.Destroy();
        }
        if (this.m_android != null)
        {
            this.m_android.Destroy();
        }
        if (this.m_html5 != null)
        {
            this.m_html5.Destroy();
        }
        if (this.m_ios != null)
        {
            this.m_ios.Destroy();
        }
        if (this.m_linux != null)
        {
            this.m_linux.Destroy();
        }
        if (this.m_mac != null)
        {
            this.m_mac.Destroy();
        }
        if (this.m_main != null)
        {
            this.m_main.Destroy();
        }
        if (this.m_ps3 != null)
        {
            this.m_ps3.Destroy();
        }
        if (this.m_ps4 != null)
        {
            this.m_ps4.Destroy();
        }
        if (this.m_psvita != null)
        {
            this.m_psvita.Destroy();
        }
        if (this.m_tvos != null)
        {
            this.m_tvos.Destroy();
        }
        if (this.m_windows != null)
        {
            this.m_windows.Destroy();
        }
        if (this.m_xboxseriesxs != null)
        {
            this.m_xboxseriesxs.Destroy();
        }
        // The base is destroyed only after all thirteen children have been handled.
        base.DestroyMVCObjectReferences();
    }

    /// <summary>
    /// Dispose pass over the children, in the same order and shape as the delete and destroy
    /// passes, finishing with the base.
    /// </summary>
    internal override void DisposeMVCObjectReferences()
    {
        if (this.m_analytics != null)
        {
            this.m_analytics.Dispose();
        }
        if (this.m_android != null)
        {
            this.m_android.Dispose();
        }
        if (this.m_html5 != null)
        {
            this.m_html5.Dispose();
        }
        if (this.m_ios != null)
        {
            this.m_ios.Dispose();
        }
        if (this.m_linux != null)
        {
            this.m_linux.Dispose();
        }
        if (this.m_mac != null)
        {
            this.m_mac.Dispose();
        }
        if (this.m_main != null)
        {
            this.m_main.Dispose();
        }
        if (this.m_ps3 != null)
        {
            this.m_ps3.Dispose();
        }
        if (this.m_ps4 != null)
        {
            this.m_ps4.Dispose();
        }
        if (this.m_psvita != null)
        {
            this.m_psvita.Dispose();
        }
        if (this.m_tvos != null)
        {
            this.m_tvos.Dispose();
        }
        if (this.m_windows != null)
        {
            this.m_windows.Dispose();
        }
        if (this.m_xboxseriesxs != null)
        {
            this.m_xboxseriesxs.Dispose();
        }
        // The base dispose runs last, after every non-null child has been disposed.
        base.DisposeMVCObjectReferences();
    }

    #endregion Construction and Destruction

    /// <summary>
    /// This model has no collections of its own, so pushing a named config only forwards to the
    /// base.
    /// </summary>
    internal override void PushConfig_Collections(String _configName)
    {
        base.PushConfig_Collections(_configName);
    }

    /// <summary>
    /// Mirrors PushConfig_Collections: it forwards to the base with nothing of its own to restore.
    /// </summary>
    internal override void PopConfig_Collections()
    {
        base.PopConfig_Collections();
    }
    #region Configuration methods

    /// <summary>
    /// Invokes a reflected method on every non-null child with the same argument array, letting a
    /// config operation reach all children. This method does not call the base version.
    /// </summary>
    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
        // Children are read through the public getters, which pass through GetConfigProperty. This
        // differs from the teardown and dirty methods, which read the m_ fields directly.
        if (this.analytics != null)
        {
            // An exception thrown by the invoked method stops the walk, and the remaining children
            // are not visited.
            _method.Invoke(this.analytics, _params);
        }
        if (this.android != null)
        {
            _method.Invoke(this.android, _params);
        }
        if (this.html5 != null)
        {
            _method.Invoke(this.html5, _params);
        }
        if (this.ios != null)
        {
            _method.Invoke(this.ios, _params);
        }
        if (this.linux != null)
        {
            _method.Invoke(this.linux, _params);
        }
        if (this.mac != null)
        {
            _method.Invoke(this.mac, _params);
        }
        if (this.main != null)
        {
            _method.Invoke(this.main, _params);
        }
        if (this.ps3 != null)
        {
            _method.Invoke(this.ps3, _params);
        }
        if (this.ps4 != null)
        {
            _method.Invoke(this.ps4, _params);
        }
        if (this.psvita != null)
        {
            _method.Invoke(this.psvita, _params);
        }
        if (this.tvos != null)
        {
            _method.Invoke(this.tvos, _params);
        }
        if (this.windows != null)
        {
            _method.Invoke(this.windows, _params);
        }
        if (this.xboxseriesxs != null)
        {
            _method.Invoke(this.xboxseriesxs, _params);
        }
    }


    /// <summary>
    /// Collects config deltas from every non-null child into one shared dictionary, keyed first by
    /// config name and then by Guid. Each child adds to the same dictionary instance that was
    /// passed in.
    /// </summary>
    protected override void AddSubMVCDeltas(Dictionary<String, Dictionary<Guid, ConfigDelta>> _configDeltas)
    {
        if (this.analytics != null)
        {
            // The children run in field order, so analytics writes into the dictionary first and
            // xboxseriesxs last.
            this.analytics.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.android != null)
        {
            this.android.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.html5 != null)
        {
            this.html5.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.ios != null)
        {
            this.ios.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.linux != null)
        {
            this.linux.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.mac != null)
        {
            this.mac.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.main != null)
        {
            this.main.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.ps3 != null)
        {
            this.ps3.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.ps4 != null)
        {
            this.ps4.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.psvita != null)
        {
            this.psvita.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.tvos != null)
        {
            this.tvos.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.windows != null)
        {
            this.windows.AbsorbConfigDeltas(_configDeltas);
        }
        if (this.xboxseriesxs != null)
        {
            this.xboxseriesxs.AbsorbConfigDeltas(_configDeltas);
        }
    }

    #endregion Configuration methods

    #region Dirty State Control

    /// <summary>
    /// Reports whether any child is dirty, stopping at the first one that is. For example, if
    /// android is dirty, only analytics and android are checked, and neither html5 onward nor the
    /// base is consulted.
    /// </summary>
    protected override Boolean CheckSubMVCDirty()
    {
        // The null check comes first, so an unset slot counts as clean and CheckDirty is never
        // called on null.
        if ((this.m_analytics != null) && (this.m_analytics.CheckDirty()))
        {
            return true;
        }
        if ((this.m_android != null) && (this.m_android.CheckDirty()))
        {
            return true;
        }
        if ((this.m_html5 != null) && (this.m_html5.CheckDirty()))
        {
            return true;
        }
        if ((this.m_ios != null) && (this.m_ios.CheckDirty()))
        {
            return true;
        }
        if ((this.m_linux != null) && (this.m_linux.CheckDirty()))
        {
            return true;
        }
        if ((this.m_mac != null) && (this.m_mac.CheckDirty()))
        {
            return true;
        }
        if ((this.m_main != null) && (this.m_main.CheckDirty()))
        {
            return true;
        }
        if ((this.m_ps3 != null) && (this.m_ps3.CheckDirty()))
        {
            return true;
        }
        if ((this.m_ps4 != null) && (this.m_ps4.CheckDirty()))
        {
            return true;
        }
        if ((this.m_psvita != null) && (this.m_psvita.CheckDirty()))
        {
            return true;
        }
        if ((this.m_tvos != null) && (this.m_tvos.CheckDirty()))
        {
            return true;
        }
        if ((this.m_windows != null) && (this.m_windows.CheckDirty()))
        {
            return true;
        }
        if ((this.m_xboxseriesxs != null) && (this.m_xboxseriesxs.CheckDirty()))
        {
            return true;
        }
        // The base result decides the answer only when none of the thirteen children is dirty.
        return base.CheckSubMVCDirty();
    }

    /// <summary>
    /// Pushes one dirty flag down to every non-null child and then to the base, so a clean or dirty
    /// mark on this model spreads through its whole subtree.
    /// </summary>
    protected override void SetSubMVCDirty(Boolean _dirty)
    {
        if (this.m_analytics != null)
        {
            // The second argument, true, is passed to every child. The same SetDirty call is used
            // for all thirteen slots.
            this.m_analytics.SetDirty(_dirty, true);
        }
        if (this.m_android != null)
        {
            this.m_android.SetDirty(_dirty, true);
        }
        if (this.m_html5 != null)
        {
            this.m_html5.SetDirty(_dirty, true);
        }
        if (this.m_ios != null)
        {
            this.m_ios.SetDirty(_dirty, true);
        }
        if (this.m_linux != null)
        {
            this.m_linux.SetDirty(_dirty, true);
        }
        if (this.m_mac != null)
        {
            this.m_mac.SetDirty(_dirty, true);
        }
        if (this.m_main != null)
        {
            this.m_main.SetDirty(_dirty, true);
        }
        if (this.m_ps3 != null)
        {
            this.m_ps3.SetDirty(_dirty, true);
        }
        if (this.m_ps4 != null)
        {
            this.m_ps4.SetDirty(_dirty, true);
        }
        if (this.m_psvita != null)
        {
            this.m_psvita.SetDirty(_dirty, true);
        }
        if (this.m_tvos != null)
        {
            this.m_tvos.SetDirty(_dirty, true);
        }
        if (this.m_windows != null)
        {
            this.m_windows.SetDirty(_dirty, true);
        }
        if (this.m_xboxseriesxs != null)
        {
            this.m_xboxseriesxs.SetDirty(_dirty, true);
        }
        // The base is updated only after all the children have been.
        base.SetSubMVCDirty(_dirty);
    }

    #endregion

    #region Model Management Functions
    /// <summary>
    /// Registers each non-null child with this model's ModelManager and then recurses into it, so
    /// grandchildren are registered right after their parent.
    /// </summary>
    public override void RegisterSubMVCModels()
    {   

        // Registration order follows field order; analytics and its subtree are registered before
        // android.
        if (this.m_analytics != null)
        {
            // This uses the instance's ModelManager, whereas CreateDefaultOptions creates children
            // through IDE.ModelManager.
            this.ModelManager.RegisterObject(this.m_analytics);
            this.m_analytics.RegisterSubMVCModels();
        }
        if (this.m_android != null)
        {
            this.ModelManager.RegisterObject(this.m_android);
            this.m_android.RegisterSubMVCModels();
        }
        if (this.m_html5 != null)
        {
            this.ModelManager.RegisterObject(this.m_html5);
            this.m_html5.RegisterSubMVCModels();
        }
        if (this.m_ios != null)
        {
            this.ModelManager.RegisterObject(this.m_ios);
            this.m_ios.RegisterSubMVCModels();
        }
        if (this.m_linux != null)
        {
            this.ModelManager.RegisterObject(this.m_linux);
            this.m_linux.RegisterSubMVCModels();
        }
        if (this.m_mac != null)
        {
            this.ModelManager.RegisterObject(this.m_mac);
            this.m_mac.RegisterSubMVCModels();
        }
        if (this.m_main != null)
        {
            this.ModelManager.RegisterObject(this.m_main);
            this.m_main.RegisterSubMVCModels();
        }
        if (this.m_ps3 != null)
        {
            this.ModelManager.RegisterObject(this.m_ps3);
            this.m_ps3.RegisterSubMVCModels();
        }
        if (this.m_ps4 != null)
        {
            this.ModelManager.RegisterObject(this.m_ps4);
            this.m_ps4.RegisterSubMVCModels();
        }
        if (this.m_psvita != null)
        {
            this.ModelManager.RegisterObject(this.m_psvita);
            this.m_psvita.RegisterSubMVCModels();
        }
        if (this.m_tvos != null)
        {
            this.ModelManager.RegisterObject(this.m_tvos);
            this.m_tvos.RegisterSubMVCModels();
        }
        if (this.m_windows != null)
        {
            this.ModelManager.RegisterObject(this.m_windows);
            this.m_windows.RegisterSubMVCModels();
        }
        if (this.m_xboxseriesxs != null)
        {
            this.ModelManager.RegisterObject(this.m_xboxseriesxs);
            this.m_xboxseriesxs.RegisterSubMVCModels();
        }
        // The base registers its own sub-models after all thirteen children.
        base.RegisterSubMVCModels();
    }
    /// <summary>
    /// Same walk as RegisterSubMVCModels, but it calls ReregisterObject and ReregisterSubMVCModels
    /// for each non-null child and then the base.
    /// </summary>
    internal override void ReregisterSubMVCModels()
    {   

        if (this.m_analytics != null)
        {
            // Each child is re-registered before its own subtree, keeping the parent-first order
            // used at registration.
            this.ModelManager.ReregisterObject(this.m_analytics);
            this.m_analytics.ReregisterSubMVCModels();
        }
        if (this.m_android != null)
        {
            this.ModelManager.ReregisterObject(this.m_android);
            this.m_android.ReregisterSubMVCModels();
        }
        if (this.m_html5 != null)
        {
            this.ModelManager.ReregisterObject(this.m_html5);
            this.m_html5.ReregisterSubMVCModels();
        }
        if (this.m_ios != null)
        {
            this.ModelManager.ReregisterObject(this.m_ios);
            this.m_ios.ReregisterSubMVCModels();
        }
        if (this.m_linux != null)
        {
            this.ModelManager.ReregisterObject(this.m_linux);
            this.m_linux.ReregisterSubMVCModels();
        }
        if (this.m_mac != null)
        {
            this.ModelManager.ReregisterObject(this.m_mac);
            this.m_mac.ReregisterSubMVCModels();
        }
        if (this.m_main != null)
        {
            this.ModelManager.ReregisterObject(this.m_main);
            this.m_main.ReregisterSubMVCModels();
        }
        if (this.m_ps3 != null)
        {
            this.ModelManager.ReregisterObject(this.m_ps3);
            this.m_ps3.ReregisterSubMVCModels();
        }
        if (this.m_ps4 != null)
        {
            this.ModelManager.ReregisterObject(this.m_ps4);
            this.m_ps4.ReregisterSubMVCModels();
        }
        if (this.m_psvita != null)
        {
            this.ModelManager.ReregisterObject(this.m_psvita);
            this.m_psvita.ReregisterSubMVCModels();
        }
        if (this.m_tvos != null)
        {
            this.ModelManager.ReregisterObject(this.m_tvos);
            this.m_tvos.ReregisterSubMVCModels();
        }
        if (this.m_windows != null)
        {
            this.ModelManager.ReregisterObject(this.m_windows);
            this.m_windows.ReregisterSubMVCModels();
        }
        if (this.m_xboxseriesxs != null)
        {
            this.ModelManager.ReregisterObject(this.m_xboxseriesxs);
            this.m_xboxseriesxs.ReregisterSubMVCModels();
        }
        base.ReregisterSubMVCModels();
    }
    /// <summary>
    /// Clears the named config's delta on every non-null child and then on the base. Children are
    /// reached through the getters, as in MVCConfigsFunction.
    /// </summary>
    protected override void ClearSubMVCConfigDeltas(String _config)
    {
        if (this.analytics != null)
        {
            this.analytics.ClearConfigDelta(_config);
        }
        if (this.android != null)
        {
            this.android.ClearConfigDelta(_config);
        }
        if (this.html5 != null)
        {
            this.html5.ClearConfigDelta(_config);
        }
        if (this.ios != null)
        {
            this.ios.ClearConfigDelta(_config);
        }
        if (this.linux != null)
        {
            this.linux.ClearConfigDelta(_config);
        }
        if (this.mac != null)
        {
            this.mac.ClearConfigDelta(_config);
        }
        if (this.main != null)
        {
            this.main.ClearConfigDelta(_config);
        }
        if (this.ps3 != null)
        {
            this.ps3.ClearConfigDelta(_config);
        }
        if (this.ps4 != null)
        {
            this.ps4.ClearConfigDelta(_config);
        }
        if (this.psvita != null)
        {
            this.psvita.ClearConfigDelta(_config);
        }
        if (this.tvos != null)
        {
            this.tvos.ClearConfigDelta(_config);
        }
        if (this.windows != null)
        {
            this.windows.ClearConfigDelta(_config);
        }
        if (this.xboxseriesxs != null)
        {
            this.xboxseriesxs.ClearConfigDelta(_config);
        }
        // The base clears its own delta for _config after every child has cleared theirs.
        base.ClearSubMVCConfigDeltas(_config);
    }

    /// <summary>
    /// Finalises each non-null child in field order before the base finalises this model, so the
    /// base runs with its children already finalised.
    /// </summary>
    public override void Finalise()
    {
        if (this.m_analytics != null)
        {
            this.m_analytics.Finalise(); ;
        }
        if (this.m_android != null)
        {
            this.m_android.Finalise(); ;
        }
        if (this.m_html5 != null)
        {
            this.m_html5.Finalise(); ;
        }
        if (this.m_ios != null)
        {
            this.m_ios.Finalise(); ;
        }
        if (this.m_linux != null)
        {
            this.m_linux.Finalise(); ;
        }
        if (this.m_mac != null)
        {
            this.m_mac.Finalise(); ;
        }
        if (this.m_main != null)
        {
            this.m_main.Finalise(); ;
        }
        if (this.m_ps3 != null)
        {
            this.m_ps3.Finalise(); ;
        }
        if (this.m_ps4 != null)
        {
            this.m_ps4.Finalise(); ;
        }
        if (this.m_psvita != null)
        {
            this.m_psvita.Finalise(); ;
        }
        if (this.m_tvos != null)
        {
            this.m_tvos.Finalise(); ;
        }
        if (this.m_windows != null)
        {
            this.m_windows.Finalise(); ;
        }
        if (this.m_xboxseriesxs != null)
        {
            this.m_xboxseriesxs.Finalise(); ;
        }
        // The base finalise is the last step.
        base.Finalise();
    }

    #endregion Model Management Functions

    #region Clone

    /// <summary>
    /// Hides the base Clone with a strongly typed version. The explicit cast throws an
    /// InvalidCastException if base.Clone returns an object of another type.
    /// </summary>
    public new GMDefaultOptions_Model Clone()
    {
        return (GMDefaultOptions_Model)base.Clone();
    }
    #endregion

    #region Public Getters / Setters

    /// <summary>
    /// Lazily creates the controller on first access. Later calls return the same cached
    /// m_controller.
    /// </summary>
    public GMDefaultOptions_Controller controller
    {
        get
        {
            // CreateController is called only while m_controller is null, so repeated reads do not
            // create new controllers.
            if (this.m_controller == null)
            {
                this.CreateController();
            }
            // The as cast yields null, not an exception, if m_controller holds some other
            // controller type.
            return this.m_controller as GMDefaultOptions_Controller;
        }
    }

    /// <summary>
    /// Lazily creates the view on first read, in the same pattern as the controller getter.
    /// </summary>
    public GMDefaultOptions_View view
    {
        get
        {
            if (this.m_view == null)
            {
                this.CreateView();
            }
            // As with the controller, a view of any other type makes this getter return null.
            return this.m_view as GMDefaultOptions_View;
        }
    }

    /// <summary>
    /// Always reports the base options type, regardless of the runtime type of this instance.
    /// </summary>
    public Type parentType
    {
        get
        {
            return typeof(GMOptionsBase_Model);
        }
    }
    /// <summary>
    /// Returns this instance typed as its base class rather than some separate parent object.
    /// </summary>
    public GMOptionsBase_Model parent
    {
        get
        {
            return this;
        }
    }



    #region analytics

    /// <summary>
    /// Backing field for analytics. The Copy, overwrite, dirty, registration and teardown methods
    /// read it directly, bypassing GetConfigProperty.
    /// </summary>
    private GMAnalyticsOptions_Model m_analytics;

    /// <summary>
    /// Marked as a data contract member, so this child is part of the serialized form of the model.
    /// </summary>
    [DataMember]
    public GMAnalyticsOptions_Model analytics
    {
        get
        {
            // The field's value is handed to GetConfigProperty under the name "analytics", and the
            // result is cast back. A result of another type would make this cast throw.
            return (GMAnalyticsOptions_Model)this.GetConfigProperty("analytics", this.m_analytics);
        }
        set
        {      
            // Writes to a locked or deleted model are dropped silently, with no event and no
            // exception.
            if (!this.m_locked && !this.m_deleted)
            {
                // The new value is compared with the getter's result, not with the raw field, so
                // the comparison uses the same config-aware value that readers see.
                if (!ComparePropertyValue(value, this.analytics))
                {
                    // The field is passed by ref so SetConfigProperty can update it directly under
                    // the "analytics" key.
                    this.SetConfigProperty<GMAnalyticsOptions_Model>("analytics", value, ref m_analytics);
                    // The change event is raised only after the store, and only when the value
                    // actually differed.
                    Throw_OnChange("analytics");
                }
            }
        }
    }
    #endregion analytics

    #region android

    /// <summary>
    /// Backing field for android; it follows the same access pattern as m_analytics.
    /// </summary>
    private GMAndroidOptions_Model m_android;

    [DataMember]
    public GMAndroidOptions_Model android
    {
        get
        {
            // The getter resolves through GetConfigProperty under "android", exactly as analytics
            // does.
            return (GMAndroidOptions_Model)this.GetConfigProperty("android", this.m_android);
        }
        set
        {      
            // As with analytics, a locked or deleted model ignores the assignment.
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.android))
                {
                    this.SetConfigProperty<GMAndroidOptions_Model>("android", value, ref m_android);
                    Throw_OnChange("android");
                }
            }
        }
    }
    #endregion android

    #region html5

    /// <summary>
    /// Backing field for the html5 child, read directly by the traversal methods above.
    /// </summary>
    private GMHtml5Options_Model m_html5;

    [DataMember]
    public GMHtml5Options_Model html5
    {
        get
        {
            return (GMHtml5Options_Model)this.GetConfigProperty("html5", this.m_html5);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                // An assignment of a value equal to the current one under ComparePropertyValue is
                // a no-op and raises no event.
                if (!ComparePropertyValue(value, this.html5))
                {
                    this.SetConfigProperty<GMHtml5Options_Model>("html5", value, ref m_html5);
                    Throw_OnChange("html5");
                }
            }
        }
    }
    #endregion html5

    #region ios

    /// <summary>
    /// Backing field for ios; its property name and event name are both "ios".
    /// </summary>
    private GMiOSOptions_Model m_ios;

    [DataMember]
    public GMiOSOptions_Model ios
    {
        get
        {
            return (GMiOSOptions_Model)this.GetConfigProperty("ios", this.m_ios);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.ios))
                {
                    this.SetConfigProperty<GMiOSOptions_Model>("ios", value, ref m_ios);
                    Throw_OnChange("ios");
                }
            }
        }
    }
    #endregion ios

    #region linux

    /// <summary>
    /// Backing field for linux, stored and reported under the "linux" key.
    /// </summary>
    private GMLinuxOptions_Model m_linux;

    [DataMember]
    public GMLinuxOptions_Model linux
    {
        get
        {
            return (GMLinuxOptions_Model)this.GetConfigProperty("linux", this.m_linux);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.linux))
                {
                    this.SetConfigProperty<GMLinuxOptions_Model>("linux", value, ref m_linux);
                    Throw_OnChange("linux");
                }
            }
        }
    }
    #endregion linux

    #region mac

    /// <summary>
    /// Backing field for mac, stored and reported under the "mac" key.
    /// </summary>
    private GMMacOptions_Model m_mac;

    [DataMember]
    public GMMacOptions_Model mac
    {
        get
        {
            return (GMMacOptions_Model)this.GetConfigProperty("mac", this.m_mac);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.mac))
                {
                    this.SetConfigProperty<GMMacOptions_Model>("mac", value, ref m_mac);
                    Throw_OnChange("mac");
                }
            }
        }
    }
    #endregion mac

    #region main

    /// <summary>
    /// Backing field for main, stored and reported under the "main" key.
    /// </summary>
    private GMMainOptions_Model m_main;

    [DataMember]
    public GMMainOptions_Model main
    {
        get
        {
            return (GMMainOptions_Model)this.GetConfigProperty("main", this.m_main);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.main))
                {
                    this.SetConfigProperty<GMMainOptions_Model>("main", value, ref m_main);
                    Throw_OnChange("main");
                }
            }
        }
    }
    #endregion main

    #region ps3

    /// <summary>
    /// Backing field for ps3; the key string and the event name both match the property name.
    /// </summary>
    private GMPS3Options_Model m_ps3;

    [DataMember]
    public GMPS3Options_Model ps3
    {
        get
        {
            return (GMPS3Options_Model)this.GetConfigProperty("ps3", this.m_ps3);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.ps3))
                {
                    this.SetConfigProperty<GMPS3Options_Model>("ps3", value, ref m_ps3);
                    Throw_OnChange("ps3");
                }
            }
        }
    }
    #endregion ps3

    #region ps4

    /// <summary>
    /// Backing field for ps4, stored and reported under the "ps4" key.
    /// </summary>
    private GMPS4Options_Model m_ps4;

    [DataMember]
    public GMPS4Options_Model ps4
    {
        get
        {
            return (GMPS4Options_Model)this.GetConfigProperty("ps4", this.m_ps4);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.ps4))
                {
                    this.SetConfigProperty<GMPS4Options_Model>("ps4", value, ref m_ps4);
                    Throw_OnChange("ps4");
                }
            }
        }
    }
    #endregion ps4

    #region psvita

    /// <summary>
    /// Backing field for psvita, stored and reported under the "psvita" key.
    /// </summary>
    private GMPSVitaOptions_Model m_psvita;

    [DataMember]
    public GMPSVitaOptions_Model psvita
    {
        get
        {
            return (GMPSVitaOptions_Model)this.GetConfigProperty("psvita", this.m_psvita);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.psvita))
                {
                    this.SetConfigProperty<GMPSVitaOptions_Model>("psvita", value, ref m_psvita);
                    Throw_OnChange("psvita");
                }
            }
        }
    }
    #endregion psvita

    #region tvos

    /// <summary>
    /// Backing field for tvos, stored and reported under the "tvos" key.
    /// </summary>
    private GMtvOSOptions_Model m_tvos;

    [DataMember]
    public GMtvOSOptions_Model tvos
    {
        get
        {
            return (GMtvOSOptions_Model)this.GetConfigProperty("tvos", this.m_tvos);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.tvos))
                {
                    this.SetConfigProperty<GMtvOSOptions_Model>("tvos", value, ref m_tvos);
                    Throw_OnChange("tvos");
                }
            }
        }
    }
    #endregion tvos

    #region windows

    /// <summary>
    /// Backing field for windows, stored and reported under the "windows" key.
    /// </summary>
    private GMWindowsOptions_Model m_windows;

    [DataMember]
    public GMWindowsOptions_Model windows
    {
        get
        {
            return (GMWindowsOptions_Model)this.GetConfigProperty("windows", this.m_windows);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.windows))
                {
                    this.SetConfigProperty<GMWindowsOptions_Model>("windows", value, ref m_windows);
                    Throw_OnChange("windows");
                }
            }
        }
    }
    #endregion windows

    #region xboxseriesxs

    /// <summary>
    /// Backing field for xboxseriesxs, the last slot in every traversal order in this class.
    /// </summary>
    private GMXboxSeriesXSOptions_Model m_xboxseriesxs;

    [DataMember]
    public GMXboxSeriesXSOptions_Model xboxseriesxs
    {
        get
        {
            return (GMXboxSeriesXSOptions_Model)this.GetConfigProperty("xboxseriesxs", this.m_xboxseriesxs);
        }
        set
        {      
            if (!this.m_locked && !this.m_deleted)
            {
                if (!ComparePropertyValue(value, this.xboxseriesxs))
                {
                    // As with every slot, the string key passed here must equal the one used by
                    // the getter and Throw_OnChange for this property.
                    this.SetConfigProperty<GMXboxSeriesXSOptions_Model>("xboxseriesxs", value, ref m_xboxseriesxs);
                    Throw_OnChange("xboxseriesxs");
                }
            }
        }
    }
    #endregion xboxseriesxs
    #endregion

    /// <summary>
    /// Fills all thirteen slots with new models created by the global IDE.ModelManager. Each named
    /// type is passed as a string.
    /// </summary>
    public void CreateDefaultOptions()
    {
            // Assigning through the property rather than the field means each assignment goes
            // through the lock check, the comparison, SetConfigProperty and a change event. On a
            // locked or deleted model, every assignment is ignored and the created models are not
            // stored.
            analytics = IDE.ModelManager.CreateObject<GMAnalyticsOptions_Model>("GMAnalyticsOptions");
            android = IDE.ModelManager.CreateObject<GMAndroidOptions_Model>("GMAndroidOptions");
            html5 = IDE.ModelManager.CreateObject<GMHtml5Options_Model>("GMHtml5Options");
            ios = IDE.ModelManager.CreateObject<GMiOSOptions_Model>("GMiOSOptions");
            linux = IDE.ModelManager.CreateObject<GMLinuxOptions_Model>("GMLinuxOptions");
            mac = IDE.ModelManager.CreateObject<GMMacOptions_Model>("GMMacOptions");
            main = IDE.ModelManager.CreateObject<GMMainOptions_Model>("GMMainOptions");
            ps3 = IDE.ModelManager.CreateObject<GMPS3Options_Model>("GMPS3Options");
            ps4 = IDE.ModelManager.CreateObject<GMPS4Options_Model>("GMPS4Options");
            psvita = IDE.ModelManager.CreateObject<GMPSVitaOptions_Model>("GMPSVitaOptions");
            tvos = IDE.ModelManager.CreateObject<GMtvOSOptions_Model>("GMtvOSOptions");
            windows = IDE.ModelManager.CreateObject<GMWindowsOptions_Model>("GMWindowsOptions");
            // Assignments run in field order, so change events fire from analytics through
            // xboxseriesxs, one per slot whose value changed.
            xboxseriesxs = IDE.ModelManager.CreateObject<GMXboxSeriesXSOptions_Model>("GMXboxSeriesXSOptions");
    }
}
