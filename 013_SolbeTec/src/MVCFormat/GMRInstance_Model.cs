/*
 * Holds the data for one instance placed in a room: the object it refers to, its transform, colour
 * and image settings, its creation-code file and its list of overridden property models. Most
 * getters return the parent instance's value while the item inherits settings or code, and fall
 * back to the value read through GetConfigProperty. Setters do nothing while the model is locked
 * or deleted, store through SetConfigProperty and raise a change named after the property. Some
 * setters also change linked state: scale sign and flip, inheritCode and the creation-code files,
 * name and the files on disk. Copy, CopyParent and OverwriteWithModel move raw fields between
 * models, and the lifecycle and config overrides pass each call to the property child models
 * before the base class.
 */
#nullable enable

namespace SolbeTec.MVCFormat
{
    using System;

    using SolbeTec.FileAPI;
    using SolbeTec.MVC;
    using SolbeTec.Resources;


    using SolbeTec.Core.Utils;

    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Instance item in a room
    /// </summary>
    [DataContract]
    public class GMRInstance_Model : GMRItem_Model
    {
        /// <summary>
        /// Newly built models are stamped with this version. Finalise compares a loaded model's
        /// version against "1.1" to decide whether imageSpeed must be reset.
        /// </summary>
        internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.1"); } }

        /// <summary>
        /// Built lazily: the first read calls CreateController, which stores the result of
        /// CreateAccess in m_controller, and later reads reuse it. The view below works the same
        /// way through CreateView.
        /// </summary>
        public new GMRInstance_Controller controller { get { if (m_controller == null) CreateController(); return m_controller as GMRInstance_Controller; } }
        public new GMRInstance_View view { get { if (m_view == null) CreateView(); return m_view as GMRInstance_View; } }
        public Type parentType { get { return typeof(GMRItem_Model); } }
        /// <summary>
        /// Returns this instance typed as the base class. parentItem reads and writes through it so
        /// that the call reaches the base class's parentItem member and not the hiding member
        /// declared below, which would call itself.
        /// </summary>
        public GMRItem_Model parent { get { return this; } }

        private string m_name = "";

        /// <summary>
        /// Renames without touching disk, unlike name. When a creation-code file is recorded, only
        /// the stored file name is rebuilt from the path computed after the rename, and nothing is
        /// moved. It raises "name" and not its own property name.
        /// </summary>
        [DataMember]
        public string name_with_no_file_rename
        {
            get { return m_name; }
            set
            {
                // The extra value != this.name test compares against the same field that the
                // getter returns, because name reads m_name.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.name_with_no_file_rename) && value != this.name)
                {
                    m_name = value;
                    if (!string.IsNullOrEmpty(this.creationCodeFile))
                        this.creationCodeFile = FileAPIPath.GetFileName(this.InstanceCreationCode());
                    Dirty = true;
                    Throw_OnChange("name");
                }
            }
        }

        private List<GMOverriddenProperty_Model> m_properties;

        [DataMember]
        public List<GMOverriddenProperty_Model> properties
        {
            // Serialised list of per-instance property overrides. The getter passes m_properties
            // to GetConfigProperty under the key "properties", while most other members of this
            // class read m_properties directly.
            get { return (List<GMOverriddenProperty_Model>)this.GetConfigProperty("properties", m_properties); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    this.SetConfigProperty("properties", value, ref m_properties);
                    Throw_OnChange("properties");
                }
            }
        }
        /// <summary>
        /// Builds a new list of controllers from m_properties on every read, so adding items to the
        /// returned list does not change the model. Null entries are skipped. The result is null
        /// only when m_properties itself is null.
        /// </summary>
        public List<GMOverriddenProperty_Controller> propertyControllers
        {
            get
            {
                if (m_properties == null)
                    return null;
                List<GMOverriddenProperty_Controller> propertyControllerList = new List<GMOverriddenProperty_Controller>();
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        propertyControllerList.Add(propertyModel.controller);
                    }
                }
                return propertyControllerList;
            }
        }

        private bool m_IsDnD;
        [DataMember]
        public bool IsDnD
        {
            // Constructors set this from the project's IsDnDProject flag, so a new instance starts
            // in the project's mode.
            get { return (bool)this.GetConfigProperty("IsDnD", m_IsDnD); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.IsDnD))
                {
                    this.SetConfigProperty("IsDnD", value, ref m_IsDnD);
                    Throw_OnChange("IsDnD");
                }
            }
        }

        /// <summary>
        /// Hides the base member with a typed version. The value comes from the base class's
        /// parentItem through parent, cast to GMRInstance_View, so a parent of any other type reads
        /// as null.
        /// </summary>
        public new GMRInstance_View parentItem
        {
            get { return parent.parentItem as GMRInstance_View; }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.parentItem))
                {
                    // Writes only the base member. Unlike the other setters, this one raises no
                    // change and does not mark the model dirty.
                    parent.parentItem = value;
                }
            }
        }


        [DataMember]
        public override string name {
            // The name setter records the old path. When a creation code file exists and
            // both paths resolve (not while loading, with no owner room), the file is moved to the
            // new path and its stored name is rebuilt, then the model is marked dirty and the
            // change raised.
            get => m_name;
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.name) && value != this.name)
                {
                    // Taken before m_name changes, so it can be compared with the path computed
                    // afterwards. If inheritCode is on, both calls return the parent's path, the
                    // two strings match and no file is moved.
                    string oldFilePath = InstanceCreationCode();

                    m_name = value;
                    if (!string.IsNullOrEmpty(this.creationCodeFile))
                    {
                        string newFilePath = InstanceCreationCode();
                        // An empty path means no owner room or no creationCodeType, as
                        // InstanceCreationCode returns "" in those cases. Both paths must be
                        // non-empty and different before any file is moved.
                        if (!string.IsNullOrEmpty(oldFilePath) && !string.IsNullOrEmpty(newFilePath) && oldFilePath != newFilePath)
                        {
                            if (File.Exists(oldFilePath))
                                File.Move(oldFilePath, newFilePath);
                            // The layout file sits next to the code file with ".dnd" appended, as
                            // AddInstanceCreationCode writes it, so it moves together with the
                            // code file.
                            if (File.Exists(oldFilePath + ".dnd"))
                                File.Move(oldFilePath + ".dnd", newFilePath + ".dnd");
                            this.creationCodeFile = FileAPIPath.GetFileName(newFilePath);
                        }
                    }
                    Dirty = true;
                    Throw_OnChange("name");
                }
            }
        }

        /// <summary>
        /// Defaults to true, but the getter reports false whenever there is no parentItem, so an
        /// instance without a parent never counts as inheriting code.
        /// </summary>
        private bool m_inheritCode = true;
        [DataMember]
        public bool inheritCode
        {
            get { 
                if (this.parentItem == null)
                    return false;
                return (bool)this.GetConfigProperty("inheritCode", m_inheritCode); 
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.inheritCode))
                {
                    // Because the getter returns false without a parent, the value can only be
                    // changed to false when the current value is true. So the copy branch below
                    // runs only when parentItem is set. The file work is skipped when there is no
                    // owner room, but the flag is still stored.
                    if (value != this.inheritCode && this.m_ownerRoom != null)
                    {
                        // The path is resolved with a null config, so the file affected is the one
                        // for the base configuration.
                        var ccPath = ResourceManager.GetInstanceCreationCodePath(this.m_ownerRoom.id, this.view, null, false);
                        if (value)
                        {
                            // Switching to inherited code deletes this instance's own
                            // creation-code file, because reads will follow the parent from now
                            // on.
                            GMRoomHelper.DeleteCreationCode(ccPath);
                        }
                        else
                        {
                            // Switching away from inheritance seeds the instance's own file with a
                            // copy of the parent's current creation code, so the code it ran
                            // before stays the same.
                            GMRoomHelper.CopyParentCreationCode(ccPath, this.parentItem.InstanceCreationCode());
                        }
                    }

                    this.SetConfigProperty("inheritCode", value, ref m_inheritCode);
                    Throw_OnChange("inheritCode");
                }
            }
        }

        private GMObject_View m_objectView;
        /// <summary>
        /// Not a data member: only objId is serialised, and Finalise rebuilds m_objectView from it
        /// through ResourceManager. While settings are inherited and a parent exists, the parent's
        /// view is returned.
        /// </summary>
        public GMObject_View objectView
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.objectView;
                return (GMObject_View)this.GetConfigProperty("objectView", m_objectView);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.objectView))
                {
                    // Any local edit ends inheritance first, so the new value is not hidden by the
                    // parent. The other item-settings setters follow the same rule.
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    // Unlike the other setters, this one writes the fields directly and not
                    // through SetConfigProperty. m_objId is kept in step with the view, and a null
                    // view gives Guid.Empty.
                    m_objectView = value;
                    m_objId = value?.id ?? Guid.Empty;
                    Dirty = true;
                    Throw_OnChange("objectView");
                }
            }
        }

        /// <summary>
        /// Change handler for the referenced object view. It forwards the view's change as a nested
        /// name, such as "objectView.name", unless this instance is already deleted.
        /// </summary>
        private void objectViewChanged(object _sender, string _property)
        {
            if (!m_deleted)
            {
                Throw_OnChange("objectView." + _property);
            }
        }

        /// <summary>
        /// Handler for the referenced object being deleted. The instance deletes itself.
        /// </summary>
        private void objectViewDeleted(object _sender)
        {
            DeleteItem();
        }

        private Guid m_objId;
        [DataMember]
        public Guid objId
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.objId;
                return (Guid)this.GetConfigProperty("objId", m_objId);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.objId))
                {
                    // Changing objId does not refresh m_objectView; only the objectView setter and
                    // Finalise keep the two in step.
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("objId", value, ref m_objId);
                    Throw_OnChange("objId");
                }
            }
        }

        private string m_creationCodeFile = "";
        [DataMember]
        public string creationCodeFile
        {
            get
            {
                return (string)this.GetConfigProperty("creationCodeFile", m_creationCodeFile);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.creationCodeFile))
                {
                    this.SetConfigProperty("creationCodeFile", value, ref m_creationCodeFile);
                    Throw_OnChange("creationCodeFile");
                }
            }
        }

        private string m_creationCodeType = "";
        [DataMember]
        public string creationCodeType
        {
            get
            {
                // Follows inheritCode, not inheritItemSettings, because the type belongs to the
                // creation code.
                if (this.inheritCode && this.parentItem != null)
                    return this.parentItem.creationCodeType;
                return (string)this.GetConfigProperty("creationCodeType", m_creationCodeType);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.creationCodeType))
                {
                    // Turning inheritCode off here runs that setter's file handling: with an owner
                    // room, the parent's code is copied into this instance's own file before the
                    // new type is stored.
                    if (this.inheritCode)
                        this.inheritCode = false;
                    this.SetConfigProperty("creationCodeType", value, ref m_creationCodeType);
                    Throw_OnChange("creationCodeType");
                }
            }
        }

        /// <summary>
        /// Default colour for a new instance. Copy, OverwriteWithModel and CopyParent assign Colour
        /// references between models, while CopyInstanceSettings builds a new Colour from the
        /// source.
        /// </summary>
        private Colour m_colour = new Colour("#ffffffff");
        [DataMember]
        public Colour colour
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.colour;
                return (Colour)this.GetConfigProperty("colour", m_colour);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.colour))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("colour", value, ref m_colour);
                    Throw_OnChange("colour");
                }
            }
        }

        private float m_rotation;
        [DataMember]
        public float rotation
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.rotation;
                return (float)this.GetConfigProperty("rotation", m_rotation);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.rotation))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("rotation", value, ref m_rotation);
                    Throw_OnChange("rotation");
                }
            }
        }

        /// <summary>
        /// Defaults to 1, so a new instance is drawn at its natural size.
        /// </summary>
        private float m_scaleX = 1.0f;
        [DataMember]
        public float scaleX
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.scaleX;
                return (float)this.GetConfigProperty("scaleX", m_scaleX);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.scaleX))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("scaleX", value, ref m_scaleX);
                    Throw_OnChange("scaleX");

                    // update flip
                    this.flipX = Math.Sign(value) < 0;
                }
            }
        }

        private float m_scaleY = 1.0f;
        [DataMember]
        public float scaleY
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.scaleY;
                return (float)this.GetConfigProperty("scaleY", m_scaleY);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.scaleY))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("scaleY", value, ref m_scaleY);
                    Throw_OnChange("scaleY");

                    // update flip
                    this.flipY = Math.Sign(value) < 0;
                }
            }
        }

        private int m_imageIndex;
        [DataMember]
        public int imageIndex
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.imageIndex;
                return (int)this.GetConfigProperty("imageIndex", m_imageIndex);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.imageIndex))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("imageIndex", value, ref m_imageIndex);
                    Throw_OnChange("imageIndex");
                }
            }
        }

        /// <summary>
        /// Defaults to 1. Finalise also forces this value for models saved before version 1.1.
        /// </summary>
        private float m_imageSpeed = 1.0f;
        [DataMember]
        public float imageSpeed
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.imageSpeed;
                return (float)this.GetConfigProperty("imageSpeed", m_imageSpeed);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.imageSpeed))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("imageSpeed", value, ref m_imageSpeed);
                    Throw_OnChange("imageSpeed");
                }
            }
        }

        /// <summary>
        /// Not a data member. It is set from the scale sign by the scaleX setter and changes that
        /// sign in return.
        /// </summary>
        private bool m_flipX;
        public bool flipX
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.flipX;
                return (bool)this.GetConfigProperty("flipX", m_flipX);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.flipX))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("flipX", value, ref m_flipX);
                    Throw_OnChange("flipX");

                    // update scale
                    int scaleSign = value ? -1 : 1;
                    if (scaleSign != Math.Sign(this.scaleX))
                        this.scaleX = -this.scaleX;
                }
            }
        }

        private bool m_flipY;
        public bool flipY
        {
            get
            {
                if (this.inheritItemSettings && this.parentItem != null)
                    return this.parentItem.flipY;
                return (bool)this.GetConfigProperty("flipY", m_flipY);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.flipY))
                {
                    if (this.inheritItemSettings)
                        this.inheritItemSettings = false;
                    this.SetConfigProperty("flipY", value, ref m_flipY);
                    Throw_OnChange("flipY");

                    // update scale
                    int scaleSign = value ? -1 : 1;
                    if (scaleSign != Math.Sign(this.scaleY))
                        this.scaleY = -this.scaleY;
                }
            }
        }

        /// <summary>
        /// Builds a new instance for a room. Each constructor that takes a room stamps the latest
        /// version, picks up the project's DnD mode and calls LinkProperties. Setting IsDnD goes
        /// through its guarded setter.
        /// </summary>
        public GMRInstance_Model(GMRoom_View _ownerRoom)
            : base(_ownerRoom)
        {
            m_modelName = "GMRInstance";
            m_mvcversion = LatestMVCVersion;
            this.IsDnD = ResourceManager.ProjectController.IsDnDProject;
            LinkProperties();
        }

        public GMRInstance_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom)
            : base(_id, _pModelManager, _ownerRoom)
        {
            m_modelName = "GMRInstance";
            m_mvcversion = LatestMVCVersion;
            this.IsDnD = ResourceManager.ProjectController.IsDnDProject;
            LinkProperties();
        }

        /// <summary>
        /// Clone constructor. It sets only m_modelName; unlike the other two constructors it
        /// assigns no version or IsDnD here and does not call LinkProperties.
        /// </summary>
        public GMRInstance_Model(Guid _id, ModelManager _pModelManager, GMRInstance_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMRInstance";
        }

        /// <summary>
        /// Copies raw fields from another instance model, bypassing the lock and deleted guards,
        /// inheritance redirection, file renames and the scale and flip coupling. Each field raises
        /// a change only when it differed and _sendEvents is true. m_objectView is not copied, only
        /// m_objId.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMRInstance_Model copyPropertyModel = _copyModel as GMRInstance_Model;
            if (copyPropertyModel != null)
            {
                if (m_name != copyPropertyModel.m_name)
                {
                    m_name = copyPropertyModel.m_name;
                    if (_sendEvents)
                    {
                        // Both name properties read m_name, so both are raised.
                        Throw_OnChange("name_with_no_file_rename");
                        Throw_OnChange("name");
                    }
                }
                // The list is first copied and then each entry is replaced by its Clone, so the
                // two instances do not share property models. listCopy only supplies the count.
                m_properties = copyPropertyModel.m_properties == null ? null : new List<GMOverriddenProperty_Model>(copyPropertyModel.m_properties);
                if (m_properties != null)
                {
                    var listCopy = new List<GMOverriddenProperty_Model>(m_properties);
                    for (int i = 0; i < listCopy.Count; ++i)
                    {
                        m_properties[i] = m_properties[i].Clone();
                    }
                }
                // Raised whenever events are on, even when the property list is unchanged, because
                // the list is always rebuilt.
                if (_sendEvents)
                {
                    Throw_OnChange("properties");
                    Throw_OnChange("propertyControllers");
                }
                if (m_IsDnD != copyPropertyModel.m_IsDnD)
                {
                    m_IsDnD = copyPropertyModel.m_IsDnD;
                    if (_sendEvents)
                        Throw_OnChange("IsDnD");
                }
                if (m_inheritCode != copyPropertyModel.m_inheritCode)
                {
                    m_inheritCode = copyPropertyModel.m_inheritCode;
                    if (_sendEvents)
                        Throw_OnChange("inheritCode");
                }
                if (m_objId != copyPropertyModel.m_objId)
                {
                    m_objId = copyPropertyModel.m_objId;
                    if (_sendEvents)
                        Throw_OnChange("objId");
                }
                if (m_creationCodeFile != copyPropertyModel.m_creationCodeFile)
                {
                    m_creationCodeFile = copyPropertyModel.m_creationCodeFile;
                    if (_sendEvents)
                        Throw_OnChange("creationCodeFile");
                }
                if (m_creationCodeType != copyPropertyModel.m_creationCodeType)
                {
                    m_creationCodeType = copyPropertyModel.m_creationCodeType;
                    if (_sendEvents)
                        Throw_OnChange("creationCodeType");
                }
                if (m_colour != copyPropertyModel.m_colour)
                {
                    m_colour = copyPropertyModel.m_colour;
                    if (_sendEvents)
                        Throw_OnChange("colour");
                }
                if (m_rotation != copyPropertyModel.m_rotation)
                {
                    m_rotation = copyPropertyModel.m_rotation;
                    if (_sendEvents)
                        Throw_OnChange("rotation");
                }
                if (m_scaleX != copyPropertyModel.m_scaleX)
                {
                    m_scaleX = copyPropertyModel.m_scaleX;
                    if (_sendEvents)
                        Throw_OnChange("scaleX");
                }
                if (m_scaleY != copyPropertyModel.m_scaleY)
                {
                    m_scaleY = copyPropertyModel.m_scaleY;
                    if (_sendEvents)
                        Throw_OnChange("scaleY");
                }
                if (m_imageIndex != copyPropertyModel.m_imageIndex)
                {
                    m_imageIndex = copyPropertyModel.m_imageIndex;
                    if (_sendEvents)
                        Throw_OnChange("imageIndex");
                }
                if (m_imageSpeed != copyPropertyModel.m_imageSpeed)
                {
                    m_imageSpeed = copyPropertyModel.m_imageSpeed;
                    if (_sendEvents)
                        Throw_OnChange("imageSpeed");
                }
                if (m_flipX != copyPropertyModel.m_flipX)
                {
                    m_flipX = copyPropertyModel.m_flipX;
                    if (_sendEvents)
                        Throw_OnChange("flipX");
                }
                if (m_flipY != copyPropertyModel.m_flipY)
                {
                    m_flipY = copyPropertyModel.m_flipY;
                    if (_sendEvents)
                        Throw_OnChange("flipY");
                }
            }
        }

        /// <summary>
        /// Pulls the parent's values into this model's own fields, but only for the groups
        /// currently inherited. Item settings follow inheritItemSettings, and creationCodeType
        /// follows inheritCode. The values come from the parent's getters, so a parent that itself
        /// inherits passes on its own parent's values. creationCodeFile, name and properties are
        /// left alone.
        /// </summary>
        public override void CopyParent(bool _sendEvents = true)
        {
            base.CopyParent(_sendEvents);

            if (this.parentItem != null)
            {
                if (this.inheritItemSettings)
                {
                    // Assigned straight to the fields, bypassing the setters, which would switch
                    // inheritance off.
                    if (this.m_objectView != this.parentItem.objectView)
                    {
                        this.m_objectView = this.parentItem.objectView;
                        if (_sendEvents)
                            Throw_OnChange("objectView");
                    }
                    if (this.m_objId != this.parentItem.objId)
                    {
                        this.m_objId = this.parentItem.objId;
                        if (_sendEvents)
                            Throw_OnChange("objId");
                    }
                    if (this.m_colour != this.parentItem.colour)
                    {
                        this.m_colour = this.parentItem.colour;
                        if (_sendEvents)
                            Throw_OnChange("colour");
                    }
                    if (this.m_rotation != this.parentItem.rotation)
                    {
                        this.m_rotation = this.parentItem.rotation;
                        if (_sendEvents)
                            Throw_OnChange("rotation");
                    }
                    if (this.m_scaleX != this.parentItem.scaleX)
                    {
                        this.m_scaleX = this.parentItem.scaleX;
                        if (_sendEvents)
                            Throw_OnChange("scaleX");
                    }
                    if (this.m_scaleY != this.parentItem.scaleY)
                    {
                        this.m_scaleY = this.parentItem.scaleY;
                        if (_sendEvents)
                            Throw_OnChange("scaleY");
                    }
                    if (this.m_imageIndex != this.parentItem.imageIndex)
                    {
                        this.m_imageIndex = this.parentItem.imageIndex;
                        if (_sendEvents)
                            Throw_OnChange("imageIndex");
                    }
                    if (this.m_imageSpeed != this.parentItem.imageSpeed)
                    {
                        this.m_imageSpeed = this.parentItem.imageSpeed;
                        if (_sendEvents)
                            Throw_OnChange("imageSpeed");
                    }
                    if (this.m_flipX != this.parentItem.flipX)
                    {
                        this.m_flipX = this.parentItem.flipX;
                        if (_sendEvents)
                            Throw_OnChange("flipX");
                    }
                    if (this.m_flipY != this.parentItem.flipY)
                    {
                        this.m_flipY = this.parentItem.flipY;
                        if (_sendEvents)
                            Throw_OnChange("flipY");
                    }
                }
                if (this.inheritCode && this.m_creationCodeType != this.parentItem.creationCodeType)
                {
                    this.m_creationCodeType = this.parentItem.creationCodeType;
                    if (_sendEvents)
                        Throw_OnChange("creationCodeType");
                }
            }
        }

        /// <summary>
        /// Same field transfer as Copy, but each change is added to _changeList as a
        /// ModelPropertyChange and no event is raised. The caller is left to act on the list.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMRInstance_Model copyPropertyModel = _copyModel as GMRInstance_Model;
            if (copyPropertyModel != null)
            {
                if (m_name != copyPropertyModel.m_name)
                {
                    m_name = copyPropertyModel.m_name;
                    _changeList.Add(new ModelPropertyChange(this, "name_with_no_file_rename"));
                    _changeList.Add(new ModelPropertyChange(this, "name"));
                }
                // Merges the property lists by id. Example: this model holds A and B, and the
                // source holds B and C. B keeps its existing object, which is overwritten in
                // place, C is taken from the source as is and not cloned, and A is left out of the
                // new list without being deleted.
                if (copyPropertyModel.m_properties == null)
                    m_properties = null;
                else
                {
                    List<GMOverriddenProperty_Model> newProperties = new List<GMOverriddenProperty_Model>(copyPropertyModel.m_properties.Count);
                    foreach (GMOverriddenProperty_Model newModel in copyPropertyModel.m_properties)
                    {
                        GMOverriddenProperty_Model oldModel = m_properties?.Find(_model => _model.id == newModel.id);
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            newProperties.Add(oldModel);
                        }
                        else
                            newProperties.Add(newModel);
                    }
                    m_properties = newProperties;
                }
                // Both list properties are always reported, whether or not any entry changed.
                _changeList.Add(new ModelPropertyChange(this, "properties"));
                _changeList.Add(new ModelPropertyChange(this, "propertyControllers"));

                if (m_IsDnD != copyPropertyModel.m_IsDnD)
                {
                    m_IsDnD = copyPropertyModel.m_IsDnD;
                    _changeList.Add(new ModelPropertyChange(this, "IsDnD"));
                }

                if (m_inheritCode != copyPropertyModel.m_inheritCode)
                {
                    m_inheritCode = copyPropertyModel.m_inheritCode;
                    _changeList.Add(new ModelPropertyChange(this, "inheritCode"));
                }
                if (m_objId != copyPropertyModel.m_objId)
                {
                    m_objId = copyPropertyModel.m_objId;
                    _changeList.Add(new ModelPropertyChange(this, "objId"));
                }
                if (m_creationCodeFile != copyPropertyModel.m_creationCodeFile)
                {
                    m_creationCodeFile = copyPropertyModel.m_creationCodeFile;
                    _changeList.Add(new ModelPropertyChange(this, "creationCodeFile"));
                }
                if (m_creationCodeType != copyPropertyModel.m_creationCodeType)
                {
                    m_creationCodeType = copyPropertyModel.m_creationCodeType;
                    _changeList.Add(new ModelPropertyChange(this, "creationCodeType"));
                }
                if (m_colour != copyPropertyModel.m_colour)
                {
                    m_colour = copyPropertyModel.m_colour;
                    _changeList.Add(new ModelPropertyChange(this, "colour"));
                }
                if (m_rotation != copyPropertyModel.m_rotation)
                {
                    m_rotation = copyPropertyModel.m_rotation;
                    _changeList.Add(new ModelPropertyChange(this, "rotation"));
                }
                if (m_scaleX != copyPropertyModel.m_scaleX)
                {
                    m_scaleX = copyPropertyModel.m_scaleX;
                    _changeList.Add(new ModelPropertyChange(this, "scaleX"));
                }
                if (m_scaleY != copyPropertyModel.m_scaleY)
                {
                    m_scaleY = copyPropertyModel.m_scaleY;
                    _changeList.Add(new ModelPropertyChange(this, "scaleY"));
                }
                if (m_imageIndex != copyPropertyModel.m_imageIndex)
                {
                    m_imageIndex = copyPropertyModel.m_imageIndex;
                    _changeList.Add(new ModelPropertyChange(this, "imageIndex"));
                }
                if (m_imageSpeed != copyPropertyModel.m_imageSpeed)
                {
                    m_imageSpeed = copyPropertyModel.m_imageSpeed;
                    _changeList.Add(new ModelPropertyChange(this, "imageSpeed"));
                }
                if (m_flipX != copyPropertyModel.m_flipX)
                {
                    m_flipX = copyPropertyModel.m_flipX;
                    _changeList.Add(new ModelPropertyChange(this, "flipX"));
                }
                if (m_flipY != copyPropertyModel.m_flipY)
                {
                    m_flipY = copyPropertyModel.m_flipY;
                    _changeList.Add(new ModelPropertyChange(this, "flipY"));
                }
            }
        }

        /// <summary>
        /// Collects this model's descendants depth first: base results, then each non-null property
        /// model followed by its own sub-models.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> models = base.AllSubMVCModels();

            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        models.Add(propertyModel);
                        models.AddRange(propertyModel.AllSubMVCModels());
                    }
                }
            }

            return models;
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMRInstance_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRInstance_View));
        }

        /// <summary>
        /// Deletes each property child before the base class clears this model's own references.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        propertyModel.Delete();
                    }
                }
            }
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            if (m_properties != null)
            {
                // Walks a copy of the list, so the loop does not depend on m_properties staying
                // unchanged while each child is destroyed. Dispose below does the same.
                foreach (GMOverriddenProperty_Model propertyModel in new List<GMOverriddenProperty_Model>(m_properties))
                {
                    if (propertyModel != null)
                    {
                        propertyModel.Destroy();
                    }
                }
            }
            base.DestroyMVCObjectReferences();
        }
        internal override void DisposeMVCObjectReferences()
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in new List<GMOverriddenProperty_Model>(m_properties))
                {
                    if (propertyModel != null)
                    {
                        propertyModel.Dispose();
                    }
                }
            }
            base.DisposeMVCObjectReferences();
        }


        /// <summary>
        /// Reports "properties" when ListHasDeltaChanges finds changes in the list for this config;
        /// otherwise it returns an empty list.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> collections = new List<string>();
            if (ListHasDeltaChanges(properties, _configName))
                collections.Add("properties");
            return collections;
        }
        /// <summary>
        /// Restores recorded list changes only when a delta exists for this config name, then lets
        /// the base class push its own state.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta delta;
            if (ConfigDeltas.TryGetValue(_configName, out delta))
            {
                delta.RestoreListChanges(properties, "properties");
                delta.RestoreListChanges(propertyControllers, "propertyControllers");
            }
            base.PushConfig_Collections(_configName);
        }
        /// <summary>
        /// Looks at the top delta by popping it, records the current list changes into it and
        /// pushes it back, so the stack depth is the same when the base class pops. An empty stack
        /// returns before the base class is reached.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            if (ConfigStack.Count == 0)
                return;

            ConfigDelta delta = ConfigStack.Pop();
            delta.EnumerateListChanges(properties, "properties");
            delta.EnumerateListChanges(propertyControllers, "propertyControllers");

            ConfigStack.Push(delta);
            base.PopConfig_Collections();
        }

        /// <summary>
        /// Invokes the given method on each non-null property model through reflection, so a config
        /// operation on this instance reaches its children. This reads the list through the
        /// properties getter, not m_properties.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            if (this.properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in this.properties)
                {
                    if (propertyModel != null)
                    {
                        _method.Invoke(propertyModel, _params);
                    }
                }
            }
        }
        /// <summary>
        /// Has each property model add its own config deltas into the shared dictionary.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (this.properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in this.properties)
                {
                    if (propertyModel != null)
                    {
                        propertyModel.AbsorbConfigDeltas(_configDeltas);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first dirty property model and stops there. The base check runs only
        /// when no child is dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        if (propertyModel.CheckDirty())
                            return true;
                    }
                }
            }
            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Sets the dirty state on every property child before the base class.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                        propertyModel.SetDirty(_dirty, true);
                }
            }
            base.SetSubMVCDirty(_dirty);
        }

        /// <summary>
        /// Registers each property model with the model manager, and then its own sub-models,
        /// before the base class registers the rest.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        ModelManager.RegisterObject(propertyModel);
                        propertyModel.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }

        /// <summary>
        /// Same walk as RegisterSubMVCModels, using ReregisterObject.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        ModelManager.ReregisterObject(propertyModel);
                        propertyModel.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }

        /// <summary>
        /// Clears the named config's delta on each property model, then on the base.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (this.properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in this.properties)
                {
                    if (propertyModel != null)
                    {
                        propertyModel.ClearConfigDelta(_config);
                    }
                }
            }
            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Completes loading: resolves the object view from the stored id, upgrades old data,
        /// finalises children, then finalises the base class last.
        /// </summary>
        public override void Finalise()
        {
            m_objectView = ResourceManager.RetrieveResourceView<GMObject_View>(m_objId);
            // Models older than 1.1 get imageSpeed 1. This goes through the setter, so it is
            // skipped while locked or deleted, and when the current value differs it also clears
            // inheritItemSettings.
            if (this.mvcVersion < "1.1")
            {
                this.imageSpeed = 1.0f;
            }

            if (m_properties != null)
            {
                foreach (GMOverriddenProperty_Model propertyModel in m_properties)
                {
                    if (propertyModel != null)
                    {
                        propertyModel.Finalise();
                    }
                }
            }
            // LinkProperties runs here only for models not yet marked loaded; the room
            // constructors call it directly.
            if (!m_loaded)
                LinkProperties();
            base.Finalise();
        }

        private void LinkProperties()
        {
        }

        /// <summary>
        /// Returns the base clone cast to this type.
        /// </summary>
        public GMRInstance_Model Clone()
        {
            return (GMRInstance_Model)base.Clone();
        }

        /// <summary>
        /// Creates this instance's own creation-code file, and optionally its layout file, as new
        /// text files on a source-control action. It always returns "".
        /// </summary>
        public string AddInstanceCreationCode(SourceControlAction action, string contents, string dndLayout)
        {
            bool selfEndCommand = false;
            // Must come before the path lookup, because InstanceCreationCode returns "" while
            // creationCodeType is empty. Setting the type also turns inheritCode off, and with an
            // owner room that setter copies the parent's code to the same path first.
            this.creationCodeType = ResourceHelper.GetDefaultScriptExtension();

            // With no action supplied, the method opens its own and ends it at the bottom. A
            // caller-supplied action is left open for the caller to end.
            if (action == null)
            {
                selfEndCommand = true;
                action = new SourceControlAction("RoomEditor_Room:CreateRoomInstanceCreationCode", null);
            }
            string newFilePath = this.InstanceCreationCode();
            this.creationCodeFile = FileAPIPath.GetFileName(newFilePath);

            // Skipped only when contents is exactly the empty string.
            if (string.Empty != contents)
            {
                action.AddNewTextFile(newFilePath, contents);
            }

            if (!string.IsNullOrWhiteSpace(dndLayout))
            {
                XmlDocument dnd_doc = new XmlDocument();
                // A parse failure is logged at verbose level and not rethrown. The DocumentElement
                // null check below then decides whether anything is written.
                try
                {
                    dnd_doc.LoadXml(dndLayout);
                }
                catch (XmlException ex)
                {
                    Log.WriteLine(eLog.Verbose, "Instance copy DND layout xml exception {0}", ex.ToString());
                }
                XmlElement dnd_element = dnd_doc.DocumentElement;
                if (dnd_element != null)
                {
                    XmlNode dnd_group = dnd_element.FirstChild;
                    if (dnd_group != null)
                    {
                        XmlNode id_node = dnd_group.Attributes.GetNamedItem("layout_guid");
                        if (id_node != null)
                        {
                            // The layout_guid attribute on the first child of the root gets a new
                            // Guid, so the written layout has a different id from the one passed
                            // in.
                            id_node.InnerText = Guid.NewGuid().ToString();

                            using (StringWriter sw = new StringWriter())
                            {
                                using (XmlWriter xw = XmlWriter.Create(sw))
                                {
                                    dnd_doc.WriteTo(xw);
                                    xw.Flush();

                                    // The layout is written next to the code file with ".dnd"
                                    // appended, the name the name setter moves on rename.
                                    string inst_dnd_file_path = newFilePath + ".dnd";
                                    action.AddNewTextFile(inst_dnd_file_path, sw.GetStringBuilder().ToString());
                                }
                            }
                        }
                    }
                }
            }
            if (selfEndCommand)
            {
                action.End(true);
            }
            return "";
        }

        /// <summary>
        /// Copies settings from another instance's controller through this model's setters, so each
        /// one follows the lock and deleted guards and ends item-setting inheritance. The scale
        /// setters also set the flip flags from the copied signs. Name, creation code and
        /// inheritCode are not copied.
        /// </summary>
        public void CopyInstanceSettings(GMRInstance_Controller _copyInst)
        {
            this.objectView = _copyInst.objectView;
            this.x = _copyInst.x;
            this.y = _copyInst.y;
            // Builds a new Colour from the source's colour, so the two instances do not share one
            // Colour reference.
            this.colour = new Colour(_copyInst.colour);
            this.rotation = _copyInst.rotation;
            this.scaleX = _copyInst.scaleX;
            this.scaleY = _copyInst.scaleY;
            this.IsDnD = _copyInst.IsDnD;
            this.imageIndex = _copyInst.imageIndex;
            this.imageSpeed = _copyInst.imageSpeed;

            if (_copyInst.properties != null)
            {
                // Starts from an empty list of the source's size, then clones each property model
                // found on the source's model, which is looked up by id in the model manager.
                // propertyView is assigned on each clone from its source model.
                this.properties = new List<GMOverriddenProperty_Model>(_copyInst.properties.Count);
                var copyModel = IDE.ms_ModelManager.FindObject<GMRInstance_Model>(_copyInst.id);
                var newProperties = copyModel.properties;
                foreach (GMOverriddenProperty_Model propertyModel in newProperties)
                {
                    GMOverriddenProperty_Model clonePropertyModel = propertyModel.Clone();
                    clonePropertyModel.propertyView = propertyModel.propertyView;
                    this.properties.Add(clonePropertyModel);
                }
            }
        }
        /// <summary>
        /// Resolves the creation-code path. An instance that inherits code and has a parent uses
        /// the parent's path, which can chain up through several parents. Otherwise the path is
        /// built from the owner room id and this view, and only when there is an owner room and a
        /// creationCodeType. In any other case it returns "", and the name setter treats that as
        /// "nothing to move".
        /// </summary>
        public string InstanceCreationCode(string? _config = null)
        {
            if (this.inheritCode && this.parentItem != null)
                return this.parentItem.InstanceCreationCode(_config);
            else if (this.m_ownerRoom != null && !string.IsNullOrEmpty(this.creationCodeType))
                return ResourceManager.GetInstanceCreationCodePath(this.m_ownerRoom.id, this.view, _config, false);
            return "";
        }
    }
}
