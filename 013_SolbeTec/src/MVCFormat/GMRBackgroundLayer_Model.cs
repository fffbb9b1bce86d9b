/*
 * Models one background layer of a room: a sprite reference, a tint colour, an offset, tiling
 * flags, scroll speeds, a stretch flag and animation-speed settings. Every property getter first
 * returns the parent layer's value when inheritLayerSettings is on and a parent exists. Otherwise
 * it passes its backing field to GetConfigProperty, and the two animation properties instead
 * follow the sprite while userdefined_animFPS is off. Setters skip locked, deleted or unchanged
 * cases, switch inheritance off, store the value and raise a change named after the property.
 * Copy, OverwriteWithModel and CopyParent move the backing fields directly, and Finalise and the
 * serialization hook keep the sprite view and spriteId consistent.
 */
namespace SolbeTec.MVCFormat;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using System;
using System.Runtime.Serialization;

using System.Collections.Generic;

/// <summary>
/// Only the properties marked DataMember are serialized, and the m_ fields are not, so the sprite
/// view itself is never written and is rebuilt from spriteId in Finalise.
/// </summary>
[DataContract]
public class GMRBackgroundLayer_Model : GMRLayer_Model
{
    /// <summary>
    /// Resolved sprite view object; the spriteView setter, CopyParent and Finalise are the places
    /// that assign it, and it is not passed through SetConfigProperty like the other fields.
    /// </summary>
    private GMSprite_View m_spriteView;

    /// <summary>
    /// Identifier of the sprite, kept alongside m_spriteView so the reference can be saved and
    /// looked up again.
    /// </summary>
    private Guid m_spriteId;
    /// <summary>
    /// This initial value is replaced by Colour.White in the two non-clone constructors, which
    /// assign through the colour setter.
    /// </summary>
    private Colour m_colour = new Colour(0xFF181818);
    private int m_x;
    private int m_y;
    private bool m_htiled;
    private bool m_vtiled;
    private float m_hspeed;
    private float m_vspeed;
    private bool m_stretch;
    /// <summary>
    /// Fallback frame rate, used by the animationFPS getter only when no sprite drives the value or
    /// userdefined_animFPS is on.
    /// </summary>
    private float m_animationFPS = 15;
    private eAnimSpeedType m_animationSpeedType;
    /// <summary>
    /// When false, animationFPS and animationSpeedType mirror the sprite's sequenceSpeed and
    /// sequencePlaybackSpeedType instead of the stored fields.
    /// </summary>
    private bool m_userdefined_animFPS;

    /// <summary>
    /// Expression-bodied, so a fresh MVCVersion is parsed from "1.0" on every access rather than
    /// cached.
    /// </summary>
    internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

    /// <summary>
    /// Builds a new layer for a room; setting colour goes through the property setter, so lock,
    /// deleted and inheritance checks apply even here.
    /// </summary>
    public GMRBackgroundLayer_Model(GMRoom_View _ownerRoom)
        : base(_ownerRoom)
    {
        m_modelName = "GMRBackgroundLayer";
        // Each model gets a chance to specify an older MVC version that it's backwards compatible to
        m_mvcversion = LatestMVCVersion;
        colour = Colour.White;
        LinkProperties();
    }

    /// <summary>
    /// Same setup as the room-only constructor, but with an explicit id and model manager handed to
    /// the base class.
    /// </summary>
    public GMRBackgroundLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom)
        : base(_id, _pModelManager, _ownerRoom)
    {
        m_modelName = "GMRBackgroundLayer";
        // Each model gets a chance to specify an older MVC version that it's backwards compatible to
        m_mvcversion = LatestMVCVersion;
        colour = Colour.White;
        LinkProperties();
    }


    /// <summary>
    /// Clone constructor: passes the source model to the base constructor and, unlike the other
    /// two, sets neither the version nor the colour and does not call LinkProperties here.
    /// </summary>
    public GMRBackgroundLayer_Model(Guid _id, ModelManager _pModelManager, GMRBackgroundLayer_Model _cloneModel)
        : base(_id, _pModelManager, _cloneModel)
    {
        m_modelName = "GMRBackgroundLayer";
    }

    /// <summary>
    /// Lazily creates the controller on first access; the as cast yields null if CreateAccess
    /// returned some other type.
    /// </summary>
    public GMRBackgroundLayer_Controller controller
    {
        get
        {
            if (m_controller == null)
            {
                CreateController();
            }

            return (m_controller as GMRBackgroundLayer_Controller);
        }
    }

    /// <summary>
    /// Lazily creates the view on first access, with the same null-on-wrong-type cast as
    /// controller.
    /// </summary>
    public GMRBackgroundLayer_View view
    {
        get
        {
            if (m_view == null)
            {
                CreateView();
            }

            return (m_view as GMRBackgroundLayer_View);
        }
    }

    public Type parentType => typeof(GMRLayer_Model);

    /// <summary>
    /// The instance itself typed as GMRLayer_Model, so parent.parentLayer below reaches the
    /// base-class parentLayer that this class's property hides.
    /// </summary>
    public GMRLayer_Model parent => this;

    /// <summary>
    /// Narrows the inherited parent layer to a background-layer view; a parent of any other layer
    /// type reads as null, which disables inheritance in every getter here.
    /// </summary>
    public GMRBackgroundLayer_View parentLayer
    {
        get => parent.parentLayer as GMRBackgroundLayer_View;
        set
        {
            // Assignment is ignored when the model is locked, deleted or the value is unchanged;
            // no change event is raised from this class.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentLayer))
            {
                parent.parentLayer = value;
            }
        }
    }

    /// <summary>
    /// Effective sprite view: the parent's when inheriting, otherwise the config value with
    /// m_spriteView as its fallback.
    /// </summary>
    public GMSprite_View spriteView
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.spriteView;
            }

            return (GMSprite_View)GetConfigProperty("spriteView", m_spriteView);
        }
        set
        {
            // Comparing against the getter means that while inheriting, assigning the parent's own
            // sprite is treated as no change and inheritance stays on.
            if (m_locked || m_deleted || ComparePropertyValue(value, spriteView))
            {
                return;
            }

            if (inheritLayerSettings)
            {
                inheritLayerSettings = false;
            }

            m_spriteView = value;
            // A null sprite clears the stored id to Guid.Empty, so the two fields never point at
            // different sprites after this setter runs.
            m_spriteId = value?.id ?? Guid.Empty;

            this.Dirty = true;
            this.Throw_OnChange("spriteView");

            // With no user-defined rate the animation getters read from the sprite, so swapping
            // sprites changes their values and listeners must be told.
            if (!userdefined_animFPS)
            {
                // spriteView properties affect these too, might be a mistake to have it in 'animationFPS' rather than 'userdefined_animFPS'
                this.Throw_OnChange("animationFPS");
                this.Throw_OnChange("animationSpeedType");
            }

        }
    }
    /// <summary>
    /// Re-raises a sprite property change under a prefixed name, for example "sequenceSpeed"
    /// becomes "spriteView.sequenceSpeed"; suppressed once this layer is deleted.
    /// </summary>
    private void spriteViewChanged(object _sender, string _property)
    {
        if (!m_deleted)
        {
            Throw_OnChange("spriteView." + _property);
        }
    }

    /// <summary>
    /// Routes through the spriteView setter, so clearing the reference is skipped if the layer is
    /// locked or deleted.
    /// </summary>
    private void spriteViewDeleted(object _sender)
    {
        spriteView = null;
    }

    /// <summary>
    /// Handler for sprite property changes: when the rate follows the sprite, a "sequenceSpeed"
    /// change marks the layer dirty and raises "animationFPS", and "sequencePlaybackSpeedType" does
    /// the same for "animationSpeedType"; every change is then forwarded as
    /// "spriteView.&lt;name&gt;".
    /// </summary>
    public void SpriteViewChanged(object _sender, string _property)
    {
        if (!userdefined_animFPS)
        {
            if (_property == "sequenceSpeed")
            {
                Dirty = true;
                Throw_OnChange("animationFPS");
            }

            if (_property == "sequencePlaybackSpeedType")
            {
                Dirty = true;
                Throw_OnChange("animationSpeedType");
            }
        }

        spriteViewChanged(_sender, _property);
    }

    [DataMember]
    public Guid spriteId
    {
        // Effective sprite id, resolved with the same parent-first rule as spriteView.
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.spriteId;
            }

            return (Guid)GetConfigProperty("spriteId", m_spriteId);
        }
        set
        {
            // Unlike the spriteView setter, this stores only the id and leaves m_spriteView
            // untouched; Finalise resolves the view from the id later.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, spriteId))
            {
                // Any explicit edit detaches the layer from its parent, so later reads return this
                // layer's own values instead of the parent's.
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("spriteId", value, ref m_spriteId);
                Throw_OnChange("spriteId");
            }
        }
    }
    [DataMember]
    public Colour colour
    {
        get
        {
            // Same parent-first rule as every other property here: while inheriting, the layer's
            // own stored colour is ignored, not merged.
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.colour;
            }

            return (Colour)GetConfigProperty("colour", m_colour);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, colour))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("colour", value, ref m_colour);
                Throw_OnChange("colour");
            }
        }
    }
    [DataMember]
    public int x
    {
        get
        {
            // Offsets, tiling, speeds and stretch all repeat this read pattern: parent value, then
            // config value with the field as fallback.
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.x;
            }

            return (int)GetConfigProperty("x", m_x);
        }
        set
        {
            // Every setter below repeats this guard and the inheritance switch-off before storing
            // through SetConfigProperty and raising the change.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, x))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("x", value, ref m_x);
                Throw_OnChange("x");
            }
        }
    }
    [DataMember]
    public int y
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.y;
            }

            return (int)GetConfigProperty("y", m_y);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, y))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("y", value, ref m_y);
                Throw_OnChange("y");
            }
        }
    }
    [DataMember]
    public bool htiled
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.htiled;
            }

            return (bool)GetConfigProperty("htiled", m_htiled);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, htiled))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("htiled", value, ref m_htiled);
                Throw_OnChange("htiled");
            }
        }
    }
    [DataMember]
    public bool vtiled
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.vtiled;
            }

            return (bool)GetConfigProperty("vtiled", m_vtiled);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, vtiled))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("vtiled", value, ref m_vtiled);
                Throw_OnChange("vtiled");
            }
        }
    }
    [DataMember]
    public float hspeed
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.hspeed;
            }

            return (float)GetConfigProperty("hspeed", m_hspeed);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, hspeed))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("hspeed", value, ref m_hspeed);
                Throw_OnChange("hspeed");
            }
        }
    }
    [DataMember]
    public float vspeed
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.vspeed;
            }

            return (float)GetConfigProperty("vspeed", m_vspeed);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, vspeed))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("vspeed", value, ref m_vspeed);
                Throw_OnChange("vspeed");
            }
        }
    }
    [DataMember]
    public bool stretch
    {
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.stretch;
            }

            return (bool)GetConfigProperty("stretch", m_stretch);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, stretch))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("stretch", value, ref m_stretch);
                Throw_OnChange("stretch");
            }
        }
    }
    [DataMember]
    public float animationFPS
    {
        // Precedence is parent (when inheriting), then the sprite's sequenceSpeed (when not
        // user-defined and a sprite is set), then the stored value; with a sprite at 30 and the
        // field at 15, the getter returns 30.
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.animationFPS;
            }

            // While this branch applies, a value assigned through the setter is stored but not
            // returned until userdefined_animFPS turns on or the sprite is cleared.
            if (!userdefined_animFPS && spriteView != null)
            {
                return spriteView.sequenceSpeed;
            }

            return (float)GetConfigProperty("animationFPS", m_animationFPS);
        }
        set
        {
            // The comparison is against the effective value, so assigning the sprite's current
            // rate while following the sprite counts as no change.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, animationFPS))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("animationFPS", value, ref m_animationFPS);
                Throw_OnChange("animationFPS");
            }
        }
    }
    [DataMember]
    public eAnimSpeedType animationSpeedType
    {
        // Same three-step precedence as animationFPS, with the sprite's sequencePlaybackSpeedType
        // in the middle step.
        get
        {
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.animationSpeedType;
            }

            if (!userdefined_animFPS && spriteView != null)
            {
                return spriteView.sequencePlaybackSpeedType;
            }

            return (eAnimSpeedType)GetConfigProperty("animationSpeedType", m_animationSpeedType);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, animationSpeedType))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                SetConfigProperty("animationSpeedType", value, ref m_animationSpeedType);
                Throw_OnChange("animationSpeedType");
            }
        }
    }
    [DataMember]
    public bool userdefined_animFPS
    {
        get
        {
            // While inheriting, the parent's flag decides whether the animation getters follow a
            // sprite, and that sprite is the parent's as well.
            if ((inheritLayerSettings) && (parentLayer != null))
            {
                return parentLayer.userdefined_animFPS;
            }

            return (bool)GetConfigProperty("userdefined_animFPS", m_userdefined_animFPS);
        }
        set
        {
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, userdefined_animFPS))
            {
                if (inheritLayerSettings)
                {
                    inheritLayerSettings = false;
                }
                // Stored before the checks below, so the getter calls that follow already see the
                // new flag.
                SetConfigProperty("userdefined_animFPS", value, ref m_userdefined_animFPS);
                Throw_OnChange("userdefined_animFPS");

                // Turning the flag on seeds the stored rate and speed type from the sprite, so the
                // displayed values stay the same instead of dropping to the old stored ones; those
                // setters raise their own events only if values differ.
                if (userdefined_animFPS && spriteView != null)
                {
                    animationFPS = spriteView.sequenceSpeed;
                    animationSpeedType = spriteView.sequencePlaybackSpeedType;
                    return;
                }

                // Turning the flag off makes the getters return the sprite's values again, so both
                // are announced as changed.
                if (!userdefined_animFPS)
                {
                    // spriteView properties affect these too, might be a mistake to have it in 'animationFPS' rather than 'userdefined_animFPS'
                    this.Throw_OnChange("animationFPS");
                    this.Throw_OnChange("animationSpeedType");
                }
            }
        }
    }

    /// <summary>
    /// Typed wrapper over the base Clone; the cast throws if the base returns a different model
    /// type.
    /// </summary>
    public GMRBackgroundLayer_Model Clone()
    {
        return (GMRBackgroundLayer_Model)base.Clone();
    }

    /// <summary>
    /// Copies backing fields directly, bypassing the setters, so lock, deleted and inheritance
    /// rules are not applied and events are raised per changed field only when _sendEvents is true.
    /// </summary>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
        // Base copy first
        base.Copy(_copyModel, _sendEvents);

        GMRBackgroundLayer_Model src = _copyModel as GMRBackgroundLayer_Model;

        // A source of another model type gets only the base-class copy.
        if (src == null)
        {
            return;
        }

        // Only the id is copied, not m_spriteView, so the sprite view stays as it was until
        // Finalise or the spriteView setter resolves it.
        if (m_spriteId != src.m_spriteId)
        {
            m_spriteId = src.m_spriteId;
            if (_sendEvents)
            {
                Throw_OnChange("spriteId");
            }
        }

        if (m_colour != src.m_colour)
        {
            m_colour = src.m_colour;
            if (_sendEvents)
            {
                Throw_OnChange("colour");
            }
        }

        if (m_x != src.m_x)
        {
            m_x = src.m_x;
            if (_sendEvents)
            {
                Throw_OnChange("x");
            }
        }

        if (m_y != src.m_y)
        {
            m_y = src.m_y;
            if (_sendEvents)
            {
                Throw_OnChange("y");
            }
        }

        if (m_htiled != src.m_htiled)
        {
            m_htiled = src.m_htiled;
            if (_sendEvents)
            {
                Throw_OnChange("htiled");
            }
        }

        if (m_vtiled != src.m_vtiled)
        {
            m_vtiled = src.m_vtiled;
            if (_sendEvents)
            {
                Throw_OnChange("vtiled");
            }
        }

        if (m_hspeed != src.m_hspeed)
        {
            m_hspeed = src.m_hspeed;
            if (_sendEvents)
            {
                Throw_OnChange("hspeed");
            }
        }

        if (m_vspeed != src.m_vspeed)
        {
            m_vspeed = src.m_vspeed;
            if (_sendEvents)
            {
                Throw_OnChange("vspeed");
            }
        }

        if (m_stretch != src.m_stretch)
        {
            m_stretch = src.m_stretch;
            if (_sendEvents)
            {
                Throw_OnChange("stretch");
            }
        }

        // The raw stored rate is copied, not the effective one, so a source that follows its
        // sprite passes on its fallback value.
        if (m_animationFPS != src.m_animationFPS)
        {
            m_animationFPS = src.m_animationFPS;
            if (_sendEvents)
            {
                Throw_OnChange("animationFPS");
            }
        }

        if (m_animationSpeedType != src.m_animationSpeedType)
        {
            m_animationSpeedType = src.m_animationSpeedType;
            if (_sendEvents)
            {
                Throw_OnChange("animationSpeedType");
            }
        }

        if (m_userdefined_animFPS != src.m_userdefined_animFPS)
        {
            m_userdefined_animFPS = src.m_userdefined_animFPS;
            if (_sendEvents)
            {
                Throw_OnChange("userdefined_animFPS");
            }
        }
    }

    /// <summary>
    /// Same field-by-field transfer as Copy, but each changed field is appended to _changeList
    /// instead of raising an event at once.
    /// </summary>
    internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
    {
        // Base copy first
        base.OverwriteWithModel(_copyModel, _changeList);

        GMRBackgroundLayer_Model src = _copyModel as GMRBackgroundLayer_Model;

        if (src == null)
        {
            return;
        }

        // Nothing is added for unchanged fields, so an identical source leaves the list with only
        // what the base class added.
        if (m_spriteId != src.m_spriteId)
        {
            m_spriteId = src.m_spriteId;
            _changeList.Add(new ModelPropertyChange(this, "spriteId"));
        }

        if (m_colour != src.m_colour)
        {
            m_colour = src.m_colour;
            _changeList.Add(new ModelPropertyChange(this, "colour"));
        }

        if (m_x != src.m_x)
        {
            m_x = src.m_x;
            _changeList.Add(new ModelPropertyChange(this, "x"));
        }

        if (m_y != src.m_y)
        {
            m_y = src.m_y;
            _changeList.Add(new ModelPropertyChange(this, "y"));
        }

        if (m_htiled != src.m_htiled)
        {
            m_htiled = src.m_htiled;
            _changeList.Add(new ModelPropertyChange(this, "htiled"));
        }

        if (m_vtiled != src.m_vtiled)
        {
            m_vtiled = src.m_vtiled;
            _changeList.Add(new ModelPropertyChange(this, "vtiled"));
        }

        if (m_hspeed != src.m_hspeed)
        {
            m_hspeed = src.m_hspeed;
            _changeList.Add(new ModelPropertyChange(this, "hspeed"));
        }

        if (m_vspeed != src.m_vspeed)
        {
            m_vspeed = src.m_vspeed;
            _changeList.Add(new ModelPropertyChange(this, "vspeed"));
        }

        if (m_stretch != src.m_stretch)
        {
            m_stretch = src.m_stretch;
            _changeList.Add(new ModelPropertyChange(this, "stretch"));
        }

        if (m_animationFPS != src.m_animationFPS)
        {
            m_animationFPS = src.m_animationFPS;
            _changeList.Add(new ModelPropertyChange(this, "animationFPS"));
        }

        if (m_animationSpeedType != src.m_animationSpeedType)
        {
            m_animationSpeedType = src.m_animationSpeedType;
            _changeList.Add(new ModelPropertyChange(this, "animationSpeedType"));
        }

        if (m_userdefined_animFPS != src.m_userdefined_animFPS)
        {
            m_userdefined_animFPS = src.m_userdefined_animFPS;
            _changeList.Add(new ModelPropertyChange(this, "userdefined_animFPS"));
        }
    }

    /// <summary>
    /// Bakes the parent's effective values into this layer's own fields, so they are already in
    /// place if inheritance is later switched off.
    /// </summary>
    public override void CopyParent(bool _sendEvents = true)
    {
        // Base copy first
        base.CopyParent(_sendEvents);

        // Without a parent or with inheritance off there is nothing to mirror, and the fields keep
        // their own values.
        if (parentLayer == null || !inheritLayerSettings)
        {
            return;
        }

        // Unlike Copy, the resolved sprite view is copied too, keeping m_spriteView and m_spriteId
        // matched to the parent.
        if (m_spriteView != parentLayer.spriteView)
        {
            m_spriteView = parentLayer.spriteView;
            if (_sendEvents)
            {
                Throw_OnChange("spriteView");
            }
        }

        if (m_spriteId != parentLayer.spriteId)
        {
            m_spriteId = parentLayer.spriteId;
            if (_sendEvents)
            {
                Throw_OnChange("spriteId");
            }
        }

        if (m_colour != parentLayer.colour)
        {
            m_colour = parentLayer.colour;
            if (_sendEvents)
            {
                Throw_OnChange("colour");
            }
        }

        if (m_x != parentLayer.x)
        {
            m_x = parentLayer.x;
            if (_sendEvents)
            {
                Throw_OnChange("x");
            }
        }

        if (m_y != parentLayer.y)
        {
            m_y = parentLayer.y;
            if (_sendEvents)
            {
                Throw_OnChange("y");
            }
        }

        if (m_htiled != parentLayer.htiled)
        {
            m_htiled = parentLayer.htiled;
            if (_sendEvents)
            {
                Throw_OnChange("htiled");
            }
        }

        if (m_vtiled != parentLayer.vtiled)
        {
            m_vtiled = parentLayer.vtiled;
            if (_sendEvents)
            {
                Throw_OnChange("vtiled");
            }
        }

        if (m_hspeed != parentLayer.hspeed)
        {
            m_hspeed = parentLayer.hspeed;
            if (_sendEvents)
            {
                Throw_OnChange("hspeed");
            }
        }

        if (m_vspeed != parentLayer.vspeed)
        {
            m_vspeed = parentLayer.vspeed;
            if (_sendEvents)
            {
                Throw_OnChange("vspeed");
            }
        }

        if (m_stretch != parentLayer.stretch)
        {
            m_stretch = parentLayer.stretch;
            if (_sendEvents)
            {
                Throw_OnChange("stretch");
            }
        }

        // Reads the parent's effective rate, which may itself come from the parent's sprite, so
        // the stored value reflects what the parent displayed.
        if (m_animationFPS != parentLayer.animationFPS)
        {
            m_animationFPS = parentLayer.animationFPS;
            if (_sendEvents)
            {
                Throw_OnChange("animationFPS");
            }
        }

        if (m_animationSpeedType != parentLayer.animationSpeedType)
        {
            m_animationSpeedType = parentLayer.animationSpeedType;
            if (_sendEvents)
            {
                Throw_OnChange("animationSpeedType");
            }
        }

        if (m_userdefined_animFPS != parentLayer.userdefined_animFPS)
        {
            m_userdefined_animFPS = parentLayer.userdefined_animFPS;
            if (_sendEvents)
            {
                Throw_OnChange("userdefined_animFPS");
            }
        }
    }

    /// <summary>
    /// This layer adds no sub-models of its own, so the base list is returned unchanged.
    /// </summary>
    public override List<ModelBase> AllSubMVCModels()
    {
        List<ModelBase> list = base.AllSubMVCModels();
        return list;
    }

    /// <summary>
    /// Called by the controller getter when no controller exists yet.
    /// </summary>
    protected override void CreateController()
    {
        m_controller = CreateAccess(typeof(GMRBackgroundLayer_Controller));
    }

    /// <summary>
    /// Called by the view getter when no view exists yet.
    /// </summary>
    protected override void CreateView()
    {
        m_view = CreateAccess(typeof(GMRBackgroundLayer_View));
    }

    internal override void DeleteMVCObjectReferences()
    {
        base.DeleteMVCObjectReferences();
    }

    internal override void DestroyMVCObjectReferences()
    {
        base.DestroyMVCObjectReferences();
    }

    internal override void DisposeMVCObjectReferences()
    {
        base.DisposeMVCObjectReferences();
    }

    internal override void PushConfig_Collections(string _configName)
    {
        base.PushConfig_Collections(_configName);
    }

    internal override void PopConfig_Collections()
    {
        base.PopConfig_Collections();
    }

    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
    }

    protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
    {
    }

    /// <summary>
    /// Rebuilds the sprite view from the effective spriteId, which while inheriting is the parent's
    /// id; the lookup result is assigned even if it is null.
    /// </summary>
    public override void Finalise()
    {
        // Ensure valid references to resources
        m_spriteView = ResourceManager.RetrieveResourceView<GMSprite_View>(spriteId);

        // LinkProperties runs here only for models not flagged as loaded.
        if (!m_loaded)
        {
            LinkProperties();
        }

        base.Finalise();
    }

    void LinkProperties()
    {
    }

    /// <summary>
    /// Runs before serialization so the saved spriteId matches the sprite actually referenced; with
    /// no sprite it is written as Guid.Empty.
    /// </summary>
    [OnSerializing]
    public void OnBackgroundLayerSerialize(StreamingContext context)
    {
        Guid actualSpriteId = spriteView?.id ?? Guid.Empty;
        if (spriteId != actualSpriteId)
        {
            // Goes through the spriteId setter, so the sync is skipped when the model is locked or
            // deleted and it switches off inheritance if that was on.
            spriteId = actualSpriteId;
        }
    }
}
