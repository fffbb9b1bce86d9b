/*
 * Models a room resource whose settings, views, layers, instance creation order and creation code
 * can inherit from a parent room. Assigning parentRoom breaks the old links and points the
 * settings objects and views at the new parent. It also moves a change listener onto the new
 * parent's layers and, for an active room outside loading, calls InheritFrom to switch inheritance
 * back on. UpdateInheritedLayers rebuilds the layer list from the parent's layers.
 * InheritanceLayersDiffer detects when the child's list stops mirroring the parent, and that
 * switches inheritLayers off. The class also supplies file paths, duplication with renaming, and
 * name lookup over its layers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
  [DataContract]
  [InspectableClass]
  public class GMRoom : ResourceBase, IResourceContainer
  {
    /// <summary>
    /// True only while InheritFrom is setting the inherit flags, so code reacting to those changes
    /// can tell they come from a bulk inherit.
    /// </summary>
    public bool ProcessingInheritFrom { get; private set; }

    #region Members

    [DataMember]
    public bool isDnd
    {
      get { return Changeable.GetValue(mIsDnd); }
      set { Changeable.SetValueAndThrowChangeIn(value, ref mIsDnd, this); }
    }
    private bool mIsDnd;

    [DataMember]
    public float volume
    {
      get { return Changeable.GetValue(mVolume); }
      set { Changeable.SetValueAndThrowChangeIn(value, ref mVolume, this); }
    }
    private float mVolume = 1.0f;

    [JsonConverter(typeof(ResourceLinkConverter))]
    [DataMember]
    public GMRoom parentRoom
    {
      get { return Changeable.GetValue(mParentRoom); }
      set
      {
        GMRoom lOldParent = mParentRoom;
        // Inheritance is only torn down and rebuilt when the parent really changes and no project
        // is loading or converting; during loading the saved flags are kept as they are.
        bool lRemove = (value != mParentRoom) && ((ProjectInfo.Loading == null) && (!ProjectInfo.Converting));

        if (lRemove && (mParentRoom != null))
        {
          if ((State == ResourceState.Active) || (State == ResourceState.Destroyed))
            RemoveInheritance();
        }

        // The reference is stored before UpdateInheritance so the settings objects and views link
        // to the new parent; with a null parent UpdateInheritance changes nothing.
        this.UpdateResourceReference(value, ref mParentRoom);
        UpdateInheritance();

        // Moves the "layers" listener from the old parent to the new one, so
        // ParentRoomLayersChanged only hears from the current parent.
        SetReferencedResourceListener(lOldParent, mParentRoom, ParentRoomLayersChanged, "layers");

        if (lRemove && (State == ResourceState.Active))
        {
          // Cleared first so that InheritFrom setting inheritLayers to true is a real change; the
          // setter only rebuilds layers when the value changes.
          inheritLayers = false;

          if (mParentRoom != null)
            InheritFrom(mParentRoom);
        }
      }
    }
    private GMRoom mParentRoom;

    #region Layers

    /// <summary>
    /// Handles two senders. A room means the parent's layer list changed, so this room's layers are
    /// rebuilt if they no longer match. A layer means one parent layer changed, so the child layer
    /// linked to it rebuilds its own sub layers if they no longer match.
    /// </summary>
    private void ParentRoomLayersChanged(object _sender, string _property)
    {
      if (inheritLayers && IsActive)
      {
        GMRoom lSenderRoom = (_sender as GMRoom);
        var lSenderLayer = (_sender as GMRLayer);

        if(lSenderRoom != null)
        {
          if (ShouldBreakLayerInheritance())
          {
            UpdateInheritedLayers(mInheritLayers, false);
          }
        }
        else if(lSenderLayer != null)
        {
          GMRLayer lChildLayer = null;
          // Returning false at the first layer linked to the sender stops the traversal, so only
          // that first match is used.
          TraverseLayers(_layer =>
          {
            if (_layer.inheritedLayer == lSenderLayer)
            {
              lChildLayer = _layer;
              return false;
            }
            return true;
          });

          if(lChildLayer != null)
          {
            if (lChildLayer.isInheritingSubLayers && lChildLayer.ShouldBreakLayerInheritance())
              lChildLayer.UpdateInheritedLayers(true, false);
          }
        }
      }
    }

    /// <summary>
    /// Walks each top-level layer through the layer's own TraverseLayers and stops at the first one
    /// that reports false; a null list visits nothing.
    /// </summary>
    internal void TraverseLayers(Func<GMRLayer, bool> _func)
    {
      if(mLayers != null)
      {
        foreach(GMRLayer lLayer in mLayers)
        {
          if (!lLayer.TraverseLayers(_func))
            return;
        }
      }
    }

    [Inspectable(CustomLayout= "Inspector_RoomViewList", Category = "RoomProperties_Views", AllowCoalesce = false, Order = 250)]
    [DataMember]
    public ResourceList<GMRView> views
    {
      get { return Changeable.GetValue(mViews); }
      set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mViews, this); }
    }
    private ResourceList<GMRView> mViews = new ResourceList<GMRView>();

    [DataMember]
    public ResourceList<GMRLayer> layers
    {
      get { return Changeable.GetValue(mLayers); }
      set
      {
        if (value != null)
        {
          // Every incoming layer is reparented to this room before the list is stored.
          foreach (GMRLayer lLayer in value)
            lLayer.parent = this;
        }

        Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mLayers, this);

        // Assigning a list that no longer mirrors the parent turns layer inheritance off.
        // UpdateInheritedLayers sets m_updatingInheritedLayers, so its own assignment does not
        // trigger this.
        if (ResourceState.Active == State && inheritLayers && ShouldBreakLayerInheritance())
          inheritLayers = false;
      }
    }
    private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();

    [DataMember]
    public bool inheritLayers
    {
      get { return Changeable.GetValue(mInheritLayers); }
      set
      {
        bool _oldValue = mInheritLayers;
        Changeable.SetValueAndThrowChangeIn(value, ref mInheritLayers, this);

        // While loading only the flag is stored; PostDeserialise performs the rebuild afterwards.
        if(ProjectInfo.Loading == null)
        {
          if(mInheritLayers != _oldValue)
          {
            UpdateInheritedLayers(value, true);
          }
        }
      }
    }
    private bool mInheritLayers;

    /// <summary>
    /// Set for the duration of UpdateInheritedLayers so that ShouldBreakLayerInheritance returns
    /// false while the list is being replaced.
    /// </summary>
    private bool m_updatingInheritedLayers = false;

    #endregion

    #region Code

    [DataMember]
    public string creationCodeFile
    {
      get {
        // Reads follow the parent chain while inheritCode is set; writes always go to this room's
        // own field, passed through FileIO.ResourceReferencePath.
        if ((inheritCode) && (parentRoom != null))
          return parentRoom.creationCodeFile;
        else
          return Changeable.GetValue(mCreationCodeFile);
      }
      set { Changeable.SetValueAndThrowChangeIn(FileIO.ResourceReferencePath(value), ref mCreationCodeFile, this); }
    }
    private string mCreationCodeFile = "";

    [DataMember]
    [Inspectable(CustomLayout = "Inspector_RoomCCButton", Category = "RoomProperties_Settings", AllowCoalesce = false, Order = 150)]
    public bool inheritCode
    {
      get { return Changeable.GetValue(mInheritCode); }
      set {
        Changeable.SetValueAndThrowChangeIn(value, ref mInheritCode, this);
      }
    }
    private bool mInheritCode;

    #endregion

    #region Instance Creation Order

    [JsonConverter(typeof(ResourceLinkListConverter<GMRInstance>))]
    [UndoDisable]
    [DataMember]
    [CanInherit]
    public ResourceList<GMRInstance> instanceCreationOrder
    {
      get { return Changeable.GetValue(mInstanceCreationOrder); }
      set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mInstanceCreationOrder, this); }
    }
    private ResourceList<GMRInstance> mInstanceCreationOrder = new ResourceList<GMRInstance>();

    [DataMember]
    public bool inheritCreationOrder
    {
      get { return Changeable.GetValue(mInheritCreationOrder); }
      set { Changeable.SetValueAndThrowChangeIn(value, ref mInheritCreationOrder, this); }
    }
    private bool mInheritCreationOrder;
    #endregion

    #region Sequences
    [InspectableIgnore]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [DataMember]
    [CanInherit]
    public GMSequence sequenceId
    {
      get { return Changeable.GetValue(mSequence); }
      set { this.UpdateResourceReference(value, ref mSequence); }
    }
    private GMSequence mSequence;
    #endregion

    #region Settings

    [DataMember]
    public GMRoomSettings roomSettings
    {
      get { return Changeable.GetValue(mRoomSettings); }
      set
      {
        Changeable.SetValueAndThrowChangeIn(value, ref mRoomSettings, this);
      }
    }
    private GMRoomSettings mRoomSettings = new GMRoomSettings();

    [DataMember]
    public GMRoomViewSettings viewSettings
    {
      get { return Changeable.GetValue(mViewSettings); }
      set
      {
        Changeable.SetValueAndThrowChangeIn(value, ref mViewSettings, this);
      }
    }
    private GMRoomViewSettings mViewSettings = new GMRoomViewSettings();

    [DataMember]
    public GMRoomPhysicsSettings physicsSettings
    {
      get { return Changeable.GetValue(mPhysicsSettings); }
      set
      {
        Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsSettings, this);
      }
    }
    private GMRoomPhysicsSettings mPhysicsSettings = new GMRoomPhysicsSettings();

    #endregion


    #endregion

    #region Transactions

    /// <summary>
    /// Setting inheritLayers to true runs the layer rebuild through its setter. Each layer and view
    /// is then marked as inheriting, and turning on the settings flags makes those objects read
    /// from the parent.
    /// </summary>
    private void InheritFrom(GMRoom _parentRoom)
    {
      GMRoom lParentRoom = _parentRoom;
      if (lParentRoom == null)
        return;
      ProcessingInheritFrom = true;

      inheritCode = true;
      inheritCreationOrder = true;
      inheritLayers = true;
      UpdateInheritance();

      foreach (GMRLayer lLayer in layers)
      {
        lLayer.InheritAll(true);
      }

      foreach (GMRView lView in views)
      {
        lView.inherit = true;
      }


      roomSettings.inheritRoomSettings = true;
      viewSettings.inheritViewSettings = true;
      physicsSettings.inheritPhysicsSettings = true;

      ProcessingInheritFrom = false;
    }

    /// <summary>
    /// Example: parent layers [A, B], this room [X, A] with _inherit true. A matches by name and is
    /// linked to the parent's A. B has no match, so a copy of the parent's B is made and linked. X
    /// is left over and goes to the front with inheritLayerSettings false, giving [X, A, B]. With
    /// _inherit false the inherited list is empty, so all own layers are left over and keep their
    /// order.
    /// </summary>
    private void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
    {
      var lParent = parentRoom;
      if (lParent == null)
        return;
      m_updatingInheritedLayers = true;

      ResourceList<GMRLayer> lNewList;
      ResourceList<GMRLayer> lInheritedList;
      ResourceList<GMRLayer> lParentList;

      lNewList = new ResourceList<GMRLayer>();
      lInheritedList = (_inherit)
        ? new ResourceList<GMRLayer>(lParent.layers.ToList())
        : new ResourceList<GMRLayer>();
      // lParentList holds a copy of this room's own layers; matched entries are removed, so
      // whatever remains afterwards belongs only to this room.
      lParentList = new ResourceList<GMRLayer>(layers.ToList());

      foreach (GMRLayer lInheritedLayer in lInheritedList)
      {
        // Matching is by name and takes the first hit; because a matched layer is removed, a
        // second layer with the same name can match a later parent layer.
        GMRLayer lMatchLayer = lParentList.Find(x => x.name == lInheritedLayer.name);

        if (lMatchLayer != null)
        {
          lMatchLayer.inheritedLayer = (_inherit) ? lInheritedLayer : null;
          if (_inheritLayerSettings)
            lMatchLayer.inheritLayerSettings = _inherit;
          lParentList.Remove(lMatchLayer);
          if(lMatchLayer.inheritSubLayers)
          {
            lMatchLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
          }
        }
        else
        {
          // The copy is made with post-duplicate deferred. It is given the parent layer's exact
          // name, this room as parent and owner, and a link to its source before its own sub
          // layers are rebuilt.
          lMatchLayer = lInheritedLayer.Duplicate(true) as GMRLayer;
          lMatchLayer.name = lInheritedLayer.name;
          lMatchLayer.parent = this;
          lMatchLayer.inheritedLayer = lInheritedLayer;
          lMatchLayer.OwnerRoom = this;
          lMatchLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);

          // Outside loading the new layer is post-deserialised here; during loading
          // PostDeserialise of this room later does it for every layer.
          if (ProjectInfo.Loading == null)
          {
            lMatchLayer.PostDeserialise(project);

            lMatchLayer.inheritLayerSettings = _inherit;
          }
        }


        lNewList.Add(lMatchLayer);
      }

      // Walking backwards and inserting at index 0 keeps the leftover layers in their original
      // order ahead of the inherited ones, e.g. leftovers [X, Y] give Y, then X, Y.
      for (int i = lParentList.Count - 1; i >= 0; i--)
      {
        GMRLayer lExtraLayer = lParentList[i];
        lExtraLayer.inheritLayerSettings = false;
        lNewList.Insert(0, lExtraLayer);
      }

      // Assigning through the setter reparents every layer and raises the change.
      layers = lNewList;
      m_updatingInheritedLayers = false;
    }

    /// <summary>
    /// Returns false while a rebuild is in progress or when there is no parent.
    /// </summary>
    internal bool ShouldBreakLayerInheritance()
    {
      if (m_updatingInheritedLayers)
        return false;
      var lParent = parentRoom;
      if (lParent == null)
        return false;

      return InheritanceLayersDiffer(lParent.layers, layers);
    }

    /// <summary>
    /// The rule is that layers linked to the parent must form one unbroken block at the end of the
    /// child list, the same length as the parent list, with the i-th linked layer pointing at the
    /// parent's i-th layer. Example: parent [A, B] and child [X, A', B'] gives a start of 1, and 2
    /// equals 3 - 1 with both links matching, so false. Child [A', X, B'] returns true when X
    /// follows the start.
    /// </summary>
    internal static bool InheritanceLayersDiffer(ResourceList<GMRLayer> _parentLayers, ResourceList<GMRLayer> _childLayers)
    {
      int lChildCount = _childLayers.Count;
      int lParentCount = _parentLayers.Count;
      int lStartI = -1;

      for (int i = 0; i < lChildCount; i++)
      {
        GMRLayer lChildLayer = _childLayers[i];
        if (lChildLayer.inheritedLayer == null)
        {
          if (lStartI >= 0)
          {
            return true;
          }
          continue;
        }

        if (lStartI < 0)
        {
          lStartI = i;
          if (lParentCount != lChildCount - lStartI)
          {
            return true;
          }
        }
        int lParentI = i - lStartI;
        if (lParentI >= 0 && lParentI < _parentLayers.Count && _parentLayers[lParentI] != lChildLayer.inheritedLayer)
        {
          return true;
        }
      }

      // An empty parent with no linked child layers counts as matching.
      if ((lStartI < 0) && (lParentCount > 0)) return true; //No inherited layers although the parent has layers

      return false;
    }

    #endregion

    #region File Handling

    public override string GetPath(string _name = null)
    {
      // A null name and a null argument give just ".yy".
      return (_name ?? name ?? string.Empty) + ".yy";
    }

    public override string GetDirectory(string _name = null)
    {
      return FileIO.PathCombine("rooms", _name ?? name ?? string.Empty);
    }

    /// <summary>
    /// Recurses up the parent chain while inheritCode is set; the room where the chain stops
    /// returns the fixed file name.
    /// </summary>
    public string GetCreationCodePath(string _name = null)
    {
      if ((inheritCode) && (parentRoom != null))
        return parentRoom?.GetCreationCodePath(_name);

      return "RoomCreationCode.gml";
    }

    /// <summary>
    /// Follows the same chain as GetCreationCodePath; the room where it stops asks the instance for
    /// its own code path.
    /// </summary>
    public string GetInstanceCreationCodePath(GMRInstance _inst, string _roomName = null)
    {
      if ((inheritCode) && (parentRoom != null))
        return parentRoom?.GetInstanceCreationCodePath(_inst, _roomName);
      return _inst.GetCodePath(null);
    }

    #endregion

    #region Overrides

    #region File Handling

    /// <summary>
    /// Returns the resource path, then the creation code file if creationCodeFile is not blank,
    /// then one file per instance in creation order that has creation code. Code paths are always
    /// combined with this room's directory, even when the file name came from a parent.
    /// </summary>
    public override List<string> GetAllFilePaths()
    {
      List<string> lPaths = new List<string>() { path };

      // lCCFullPath is added to the returned list when a creation code file is set.
      string lCCFullPath = (string.IsNullOrWhiteSpace(creationCodeFile))
        ? null
        : FileIO.PathCombine(GetDirectory(), GetCreationCodePath());
      if (lCCFullPath != null)
        lPaths.Add(lCCFullPath);

      foreach (GMRInstance lInst in mInstanceCreationOrder)
      {
        if (lInst.hasCreationCode)
        {
          string lICFullPath = FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(lInst));
          lPaths.Add(lICFullPath);
        }
      }

      return lPaths;
    }

    #region YYP Serialise

    #region Deserialisation

    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);

      // The layer rebuild skipped by the inheritLayers setter during loading happens here, before
      // the layers are reparented and post-deserialised.
      if (inheritLayers)
        UpdateInheritedLayers(inheritLayers, false);

      foreach(var lLayer in layers)
      {
        lLayer.parent = this;
        lLayer.OwnerRoom = this;
        lLayer.PostDeserialise(_project);
      }

      UpdateInheritance();
      RemoveBadReferences();
    }
    #endregion

    #endregion

    /// <summary>
    /// The base copy always defers post-duplicate, so every asset and instance in the copy is
    /// renamed before PostDuplicate runs. Each gets its name plus "_" and a number starting at 1,
    /// raised while the project already holds a resource of that name. With no project the first
    /// candidate is used.
    /// </summary>
    public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
    {
      ResourceBase lRet = base.Duplicate(true);
      GMRoom lRoom = lRet as GMRoom;
      GMProject lProj = project;

      var lInstances = lRoom.AllInstances();
      foreach (var lAsset in lRoom.AllAssets().Concat(lInstances))
      {
        int i = 1;
        string lNameBase = lAsset.name + "_";
        string lName = lNameBase + i;
        while (lProj?.FindResourceByName(lName, _rType: null) != null)
        {
          lName = lNameBase + (i++);
        }

        lAsset.name = lName;
      }

      // PostDuplicate runs here unless the caller asked to defer it.
      if (!_deferPostDuplicate)
        lRet.PostDuplicate(this);

      return lRet;
    }
    #endregion

    /// <summary>
    /// Collects instances from every instance layer at any depth, in the order AllLayers produces.
    /// </summary>
    public IEnumerable<GMRInstance> AllInstances()
    {
      return AllLayers().OfType<GMRInstanceLayer>().Where(_layer => (_layer != null)).SelectMany(_layer => _layer.instances);
    }

    public IEnumerable<GMRItem> AllAssets()
    {
      return AllLayers().OfType<GMRAssetLayer>().Where(_layer => (_layer != null)).SelectMany(_layer => _layer.assets);
    }

    public List<GMRLayer> AllLayers()
    {
      return RetrieveAllSubLayers(layers);
    }

    /// <summary>
    /// Pre-order flattening: each layer is followed by all its sub layers, e.g. [A containing A1,
    /// B] gives [A, A1, B].
    /// </summary>
    private static List<GMRLayer> RetrieveAllSubLayers(IReadOnlyList<GMRLayer> _layers)
    {
      List<GMRLayer> lList = new List<GMRLayer>();
      foreach (GMRLayer lLayer in _layers)
      {
        lList.Add(lLayer);
        lList.AddRange(RetrieveAllSubLayers(lLayer.layers));
      }
      return lList;
    }

    #region Undo

    /// <summary>
    /// Makes this room the owner of its settings objects and lists, so their change and undo calls
    /// are passed up to it.
    /// </summary>
    protected override void SetIChangeableOwners()
    {
      if(roomSettings != null)
        roomSettings.Owner = this;
      if (viewSettings != null)
        viewSettings.Owner = this;
      if (physicsSettings != null)
        physicsSettings.Owner = this;

      if (layers != null)
        layers.Owner = this;
      if (views != null)
        views.Owner = this;
      if (instanceCreationOrder != null)
        instanceCreationOrder.Owner = this;

    }

    /// <summary>
    /// Views are paired by index with the parent's views, so this relies on the parent having at
    /// least as many views as this room.
    /// </summary>
    private void UpdateInheritance()
    {
      if(parentRoom != null)
      {
        roomSettings.inheritedRoom = parentRoom;
        viewSettings.inheritedRoom = parentRoom;
        physicsSettings.inheritedRoom = parentRoom;

        for(int i=0;i< views.Count; i++ )
        {
          views[i].inheritedSettings = parentRoom.views[i];
        }
      }
    }

    /// <summary>
    /// Each settings object breaks inheritance before its link is cleared; breaking copies the
    /// parent's values in, which needs the link still in place.
    /// </summary>
    private void RemoveInheritance()
    {
      roomSettings.BreakInheritance();
      roomSettings.inheritedRoom = null;
      viewSettings.BreakInheritance();
      viewSettings.inheritedRoom = null;
      physicsSettings.BreakInheritance();
      physicsSettings.inheritedRoom = null;

      for (int i = 0; i < views.Count; i++)
      {
        views[i].BreakInheritance();
        views[i].inheritedSettings = null;
      }

      foreach(GMRLayer lLayer in layers)
      {
        lLayer.RemoveInheritance();
      }

      inheritCode = false;
      inheritCreationOrder = false;
    }

    #endregion

    #endregion

    public override void Delete()
    {
      base.Delete();

      // The base deletion runs first, then each top-level layer is deleted.
      foreach(GMRLayer lLayer in layers)
        lLayer.Delete();
    }

    #region IResourceContainer

    public bool ContainsChildren()
    {
      return false;
    }

    public bool ContainsSubResources()
    {
      return true;
    }

    /// <summary>
    /// Each layer is followed by its own resources when _recursive is set; those nested lists are
    /// unsorted, and only the final list goes through _sort.
    /// </summary>
    public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
      List<ResourceBase> lResources = new List<ResourceBase>();
      foreach(GMRLayer lLayer in layers)
      {
        lResources.Add(lLayer);

        if(_recursive)
          lResources.AddRange(lLayer.GetResources(ContainerSorting.None, _recursive));
      }

      return _sort(lResources);
    }

    /// <summary>
    /// Rejects the room itself, anything already parented here and anything that is not a layer.
    /// During loading a layer is added even if the list already contains it.
    /// </summary>
    public bool AddResource(ResourceBase _res)
    {
      if (this == _res)
        return false;

      if (_res.parent == this)
        return false;

      GMRLayer lLayer = _res as GMRLayer;
      if((null != lLayer) && ((ProjectInfo.Loading != null) || (!layers.Contains(lLayer))))
      {
        layers.Add(lLayer);
        return true;
      }

      return false;
    }

    public bool RemoveResource(ResourceBase _res)
    {
      GMRLayer lLayer = _res as GMRLayer;
      // False for a non-layer or a layer not in the list.
      return (lLayer != null) && layers.Remove(lLayer);
    }
    #endregion

    /// <summary>
    /// A non-blank path must equal this room's hosted file path. After that the room's own name is
    /// checked, then each top-level layer by name, searching inside each layer before moving on to
    /// the next when _recursive is set.
    /// </summary>
    public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
      if (!string.IsNullOrWhiteSpace(_resourcePath) && (_resourcePath != GetHostedFilePath()))
      {
        _res = null;
        return false;
      }

      if (_resourceName == name)
      {
        _res = this;
        return true;
      }

      foreach (GMRLayer lLayer in layers)
      {
        if (_resourceName == lLayer.name)
        {
          _res = lLayer;
          return true;
        }
        else if (_recursive && (lLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res)))
          return true;
      }
      _res = null;
      return false;
    }
  }
}
