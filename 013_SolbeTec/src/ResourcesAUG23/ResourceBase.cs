/*
 * Implements the shared behaviour of a project resource: its name, parent, project, tags,
 * cross-resource references and per-config override values, plus a lifecycle State that decides
 * whether change notifications, undo recording and disk operations happen. Property setters go
 * through SetValueAndThrowChange and Throw_Change, which mark the resource dirty and pass the
 * notification up through Owner, which is the parent. Reference properties pointing at other
 * resources go through UpdateResourceReference, which keeps m_refPatchList, the target's
 * references list and a delete hook in step; PostDeserialise replays that list after loading, and
 * Delete and Restore undo and redo it. Renaming moves the resource folder on disk by copying
 * through an intermediate ".new" path. Config overrides are stored as strings in ConfigValues and
 * resolved by walking from the current config up its parent chain to the project's base config.
 */
using SolbeTec.Inspector23;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using FileIO = GMSCJsonLibrary.FileIO;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
  /// <summary>
  /// Owner returns the parent, so change notifications, undo state and undo commands climb the
  /// parent chain. At the resource with no parent, StoreUndoCommand hands commands to the project.
  /// </summary>
  [GMSCLibrary.GMSCFileRoot]
  [GMSCLibrary.GMSCNotifyCreated]
  [GMSCLibrary.GMSCParentNode]
  [DataContract]
  [DebuggerDisplay("{DebugBrowserSummary,nq}")]
  public abstract class ResourceBase : IChangeable, IJSONSerialise, ISerialise, IResourcePathSource
  {
    public ResourceSCMState SCMState;
    public const int StartOrder = 3;

    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    public string DebugBrowserSummary => DebugBrowser.Summary.PropertiesOfObject(this, (x => "'" + x.name + "'"));

    /// <summary>
    /// Written as the runtime type name. IsPrimary uses this property, while Rename and the
    /// constructor use GetType().Name directly, to look up ResourceMetaData.
    /// </summary>
    [DataMember]
    [JsonProperty(Order = -10540)]
    public virtual string resourceType { get => GetType().Name; set {} } // we get them but we ignore them - we don't need to check compatibility
    /// <summary>
    /// The negative JsonProperty orders put type, version and name first in the written JSON.
    /// </summary>
    [DataMember]
    [JsonProperty(Order = -10539)]
    public string resourceVersion => version.ToString();
    /// <summary>
    /// PostDeserialise compares this with version. When they differ, the resource is marked dirty
    /// and the adapter's PostUpgrade runs.
    /// </summary>
    public SerialiseVersion loadedVersion { get; set; } = null;

    /// <summary>
    /// The version this class writes. Subclasses can assign a higher one so that PostDeserialise
    /// treats older files as needing an upgrade.
    /// </summary>
    protected SerialiseVersion version = new SerialiseVersion(1, 0);
    
    //////// Name
    [DataMember]
    [JsonProperty(Order = -10538)]
    [Inspectable(CustomLayout = "Inspector_AssetInfoPanel", Sticky = true, Order=0, AllowCoalesce = false)]
    public virtual string name
    {
      get { return this.GetValue(mName); }
      set
      {
        if (value == null)
        {
          value = "";
        }
        // Trimming happens only while Active, so names read during loading are kept exactly as
        // stored. For example, " obj " set on an active resource becomes "obj".
        String newValue = IsActive ? value.Trim() : value;
        // Rename validates the name and may move files on disk. It returns false for an unchanged
        // name, for a name the validator rejects, or when the folder move fails.
        if (Rename(newValue))
        {
          string previous = mName;
          if (IsActive)
          {
            // The resource is removed from the watcher before the field changes and added back
            // afterwards, so the watcher sees it leave under the old name and return under the new
            // one. The adapter's Renamed hook receives the previous name.
            project?.Watcher.DeleteResource(this);
          }
          this.SetValueAndThrowChange(newValue, ref mName);
          if (IsActive)
          {
            project?.Watcher.AddResource(this);
            mAdapter?.Renamed(previous);
          }
        }
      }
    }

    /// <summary>
    /// IsActive compares with &gt;=, so any ResourceState ordered after Active also counts as
    /// active. The order of the enum members matters here.
    /// </summary>
    public ResourceState State { get; private set; } = ResourceState.Created;
    public bool IsActive => State >= ResourceState.Active;
    /// <summary>
    /// IsPrimary is false when no metadata exists for the type name.
    /// </summary>
    public bool IsPrimary => (SerialiseInfo.GetMetaData(resourceType) as ResourceMetaData)?.isPrimary == true;
    /// <summary>
    /// Follows reference properties transitively and returns every resource reached. The set is
    /// seeded with this resource so that a cycle leading back here stops. It is then removed, so
    /// the result never contains the caller. For example, if A points at B, B points at C and C
    /// points at A, A gets [B, C] in the set's enumeration order.
    /// </summary>
    public List<ResourceBase> GetDependentResources()
    {
      HashSet<ResourceBase> _refs = new HashSet<ResourceBase>();
      // get all resources that reference...
      _refs.Add(this);
      AddDependants(_refs);
      _refs.Remove(this);
      return _refs.ToList();
    }
    
    /// <summary>
    /// Depth-first walk. HashSet.Add returns false for a resource already visited, so each resource
    /// is expanded at most once and cycles end.
    /// </summary>
    private void AddDependants(HashSet<ResourceBase> _refs)
    {
      var resources = m_refPatchList.Select(_idProp => _idProp.resource).ToList();
      foreach (ResourceBase resource in resources)
      {
        if (resource != null && _refs.Add(resource))
        {
          resource.AddDependants(_refs);
        }
      }
    }
    
    /// <summary>
    /// Redirects every reference property that currently holds _from so it holds _to instead. The
    /// assignment goes through the property's setter, found by name on the runtime type. Both
    /// resources must be non-null and of the same runtime type. A missing property is skipped, and
    /// an exception from a setter is written to the console without stopping the loop. The method
    /// returns true if at least one property was assigned.
    /// </summary>
    public virtual bool ChangeReferences(ResourceBase _from, ResourceBase _to)
    {
      if (_from == null || _to == null || _from.GetType() != _to.GetType())
      {
        return false;
      }

      bool changed = false;
      // The list is copied first because the setter may edit m_refPatchList, as
      // UpdateResourceReference does.
      foreach (SIdRefProp idprop in m_refPatchList.ToList())
      {
        if (idprop.resource == _from)
        {
          try
          {
            PropertyInfo property = GetType().GetProperty(idprop.propertyName);
            if (null != property)
            {
              property.SetValue(this, _to);
              changed = true;
            }
          }
          catch(Exception e)
          {
            Console.WriteLine( "ChangeReference exception: {0}", e.Message );
          }
        }
      }
      
      return changed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T adapter<T>() where T : ResourceAdapter
    {
      // Returns null when there is no adapter or when the adapter is not a T.
      return mAdapter as T;
    }
    
    public int sortOrder { get; set; } = 0;
    
    [DataMember]
    [InspectableIgnore]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCLibrary.GMSCSymbolicLink(typeof(FolderSymbolicLink))]
    public ResourceBase parent
    {
      get => this.GetValue(mParent);
      set
      {
        // While Active, making a resource its own parent breaks into the debugger and the
        // assignment is ignored. In other states the self check is not applied.
        if (ResourceState.Active == State
            && value == this)
        {
          Debugger.Break();
          return;
        }
        ResourceBase prevParent = mParent;
        // Assigning the same parent to an active resource does nothing. During loading (Created or
        // Deserialising) the assignment always proceeds.
        if (ResourceState.Active == State
            && mParent == value)
          return;
  
        this.SetValueAndThrowChange(value, ref mParent);
        // UpdateParent returns early unless this resource is Active. It runs before the State is
        // inherited below, so a Created resource attached here gets no parent watchers or parent
        // reference from this assignment.
        UpdateParent(prevParent);
        
        // Outside loading and conversion, a child attached to a parent that has a project takes
        // the parent's State. For example, a Created resource added to an Active folder becomes
        // Active. The parent then drops references that share its hosted file or belong to another
        // project.
        if (!ProjectInfo.IsLoading && !ProjectInfo.Converting)
        {
          if (mParent?.project != null)
          {
            State = mParent.State;
          }
  
          mParent?.RemoveBadReferences();
        }
      }
    }
    
    public bool HasConfigValues => ConfigValues != null && ConfigValues.Any();
    
    /// <summary>
    /// The outer key is a config name and the inner key is a property name. Each value is the JSON
    /// text of the property value with one pair of surrounding quotes removed. Values of the
    /// resource's own base config live in the normal fields, not here.
    /// </summary>
    [DataMember]
    public Dictionary<string, Dictionary<string, string>> ConfigValues;

    [InspectableIgnore]
    public string config
    {
      get
      {
        if ( string.IsNullOrWhiteSpace( mConfig ) )
        {
          mConfig = this.project != null ? this.project.configs.name : string.Empty;
        }
        return this.GetValue( mConfig );
      }
      internal set { this.SetValueAndThrowChange( value, ref mConfig ); }
    }
    private string mConfig = string.Empty;
    [InspectableIgnore] 
    public GMProject project
    {
      // Falls back to the parent's project, so resources inside a folder resolve their project
      // through the chain of parents.
      get { return this.GetValue( mProject ?? parent?.project ); }
      set
      {
        SetValueAndThrowChange( value, ref mProject );
        // Clearing the project sends the resource back to Created, which suppresses events.
        // Setting a project promotes only Created to Active, so a resource that is Deserialising
        // or Undoing keeps its state.
        if ( mProject == null )
        {
          State = ResourceState.Created;
        }
        else
        {
          if ( string.IsNullOrEmpty( config ) )
          {
            config = mProject.configs.name;
          }
          if ( ResourceState.Created == State )
          {
            State = ResourceState.Active;
          }
        }
      }
    }
    
    /// <summary>
    /// The setter ignores its value, so Owner always stays the parent.
    /// </summary>
    [InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get { return parent; } set { } }
    
    /// <summary>
    /// Only Active switches to Undoing, and the call is passed up the parent chain so ancestors
    /// change state too. PostUndo restores Active only if the state is still Undoing. Redo below
    /// follows the same pattern with Redoing.
    /// </summary>
    public virtual void PreUndo()
    {
      if ( State == ResourceState.Active )
      {
        State = ResourceState.Undoing;
      }
      Owner?.PreUndo();
    }

    public virtual object Undo()
    {
      return this;
    }

    public virtual void PostUndo()
    {
      if ( State == ResourceState.Undoing )
      {
        State = ResourceState.Active;
      }
      Owner?.PostUndo();
    }
        
    public virtual void PreRedo()
    {
      if ( State == ResourceState.Active )
      {
        State = ResourceState.Redoing;
      }
      Owner?.PreRedo();
    }

    public virtual object Redo()
    {
      return this;
    }

    public virtual void PostRedo()
    {
      if ( State == ResourceState.Redoing )
      {
        State = ResourceState.Active;
      }
      Owner?.PostRedo();
    }

    /// <summary>
    /// Null commands and commands made while undo is suppressed are dropped. Otherwise each command
    /// is passed to the parent until it reaches the root resource. The root records it with the
    /// project only when Active, not loading, and attached to a project.
    /// </summary>
    public virtual void StoreUndoCommand( IUndoCommand _command )
    {
      if ( _command == null ) return;
      if ( UndoSuppressed ) return;
      if ( Owner != null )
      {
        Owner.StoreUndoCommand( _command );
      }
      else if ( ResourceState.Active == State && !ProjectInfo.IsLoading && project != null )
      {
        project.StoreUndoCommand( _command );
      }
    }
    
    /// <summary>
    /// Follows Json.NET's ShouldSerialize naming rule. The parent link is written when the parent
    /// is a folder, or when it is the project, except for audio groups, texture groups and included
    /// files.
    /// </summary>
    public virtual bool ShouldSerializeparent()
    {
      return parent is GMFolder || ( parent is GMProject && ! ( this is GMAudioGroup || this is GMTextureGroup || this is GMIncludedFile ) );
    }

    public virtual bool ShouldSerializeConfigValues()
    {
      return ConfigValues != null;
    }

    /// <summary>
    /// Writes the field directly. This bypasses Rename, the watcher, change notification and undo.
    /// </summary>
    public void SetName(string _name) => mName = _name;

    /// <summary>
    /// In the base class, GetPath(null) is at least ".yy", so this returns true unless a subclass
    /// overrides GetPath.
    /// </summary>
    public virtual bool NameMustBeUnique()
    {
      return !string.IsNullOrEmpty( GetPath( null ) );
    }
    
    public virtual bool ReferencedByName()
    {
      return NameMustBeUnique();
    }

    protected string mName = string.Empty;

    [InspectableIgnore]
    public string path => FindPathFor(this);
    
    internal static string FindPathFor(IResourcePathSource pathSource)
    {
      return FileIO.ResourceReferencePath( FileIO.PathCombine( pathSource.GetDirectory(), pathSource.GetPath() ) );
    }
    
    string IResourcePathSource.GetPath()
    {
      return GetPath();
    }
    
    /// <summary>
    /// By operator precedence this is _name ?? (name + ".yy"). A supplied name is returned without
    /// the extension: GetPath("x") gives "x", and GetPath() with name "a" gives "a.yy".
    /// </summary>
    public virtual string GetPath(string _name = null)
    {
      return _name ?? name + ".yy";
    }

    string IResourcePathSource.GetDirectory()
    {
      return GetDirectory();
    }

    /// <summary>
    /// The base returns the supplied name, or an empty string for null. RenameResourceDirectory and
    /// RenameResourceFile depend on subclasses mapping a name to its folder.
    /// </summary>
    public virtual string GetDirectory(string _name = null)
    {
      return _name ?? string.Empty;
    }

    /// <summary>
    /// Gives the file that physically holds this resource. A resource with its own path reports
    /// that path; one without reports the file of its nearest ancestor that has one. Equal hosted
    /// paths identify references within a single file in AddReference,
    /// UpdateResourceReferenceInternal, RemoveBadReferences and HookIdRefDeleteCallback.
    /// </summary>
    public virtual string GetHostedFilePath()
    {
      if ( !string.IsNullOrWhiteSpace( GetPath( null ) ) )
      {
        return FileIO.ResourceReferencePath( path );
      }
      if ( parent != null )
      {
        return FileIO.ResourceReferencePath( parent.GetHostedFilePath() );
      }
      return string.Empty;
    }
    
    /// <summary>
    /// Uses the same test as NameMustBeUnique. It decides whether Rename moves a folder and whether
    /// Delete removes one.
    /// </summary>
    public virtual bool HasOwnDirectory()
    {
      return !string.IsNullOrEmpty( GetPath( null ) );
    }

    /// <summary>
    /// Holds one entry per referencing property, pairing the target resource with the property
    /// name. Entries are added during loading, or when the target lives in a different hosted file.
    /// PostDeserialise, GetDependentResources, ChangeReferences and Delete read this list.
    /// </summary>
    internal List<SIdRefProp> m_refPatchList = new List<SIdRefProp>();
    /// <summary>
    /// Delete fills this list with the references it nulls out; Restore assigns them back and then
    /// clears it.
    /// </summary>
    private readonly List<SIdRefProp> mRestorableIds = new List<SIdRefProp>();

    internal class SIdRefProp
    {
      public ResourceBase resource;
      public string propertyName;

      public SIdRefProp( ResourceBase _res, string _propertyName )
      {
        resource = _res;
        propertyName = _propertyName;
      }
    }
    
    [DataMember]
    [InspectableIgnore] 
    public List<string> tags
    {
      get { return this.GetValue( mTags ); }
      // Unlike the other setters, this one uses the always-throw change call.
      set { Changeable.SetValueAndAlwaysThrowChangeIn( value, ref mTags, this, nameof(tags), true ); }
    }
    private List<string> mTags = new List<string>();
    /// <summary>
    /// Leaves the tag list out of the JSON when it is empty.
    /// </summary>
    public bool ShouldSerializetags() => tags.Any();

    /// <summary>
    /// The reverse direction of m_refPatchList: it lists resources that point at this one, plus
    /// children added by UpdateParent. It has no DataMember or JsonProperty, so under the class's
    /// DataContract Json.NET does not write it, and it is rebuilt after loading.
    /// </summary>
    public ResourceList<ResourceBase> references
    {
      get { return this.GetValue( mReferences ); }
      private set { Changeable.SetValueAndThrowChangeIn( value, ref mReferences, this, nameof(references), true ); }
    }
    private ResourceList<ResourceBase> mReferences = new ResourceList<ResourceBase>();

    [InspectableIgnore]
    public bool isDirty
    {
      // Starts true, so a new resource counts as unsaved until Save or Load clears the flag.
      // SetDirty also marks every ancestor.
      get;
      internal set;
    } = true;

    [InspectableIgnore]
    public List<string> modifiedFiles = new List<string>();

    /// <summary>
    /// Rejects self and null references. During loading or conversion a reference is added with no
    /// duplicate or same-file check and no change notification; PostDeserialise checks Contains
    /// before calling for that reason. Otherwise duplicates are rejected, and so are resources in
    /// the same hosted file, such as a sub-resource stored in this resource's own file. An accepted
    /// reference marks the resource dirty.
    /// </summary>
    public virtual bool AddReference( ResourceBase _ref )
    {
      if ( this == _ref ) return false;
      if ( _ref == null ) return false;
      if ( ProjectInfo.IsLoading || ProjectInfo.Converting )
      {
        references.Add( _ref );
        return true;
      }
      if ( references.Contains( _ref ) ) return false;
      if (_ref.GetHostedFilePath() == GetHostedFilePath())
      {
        return false;
      }
      references.Add( _ref );
      Throw_Change(nameof(references), _setDirty:true);
      return true;
    }

    public virtual bool RemoveReference( ResourceBase _ref )
    {
      // The change is raised only when something was actually removed.
      bool removed = references.Remove( _ref );
      if ( removed ) Throw_Change(nameof(references), _setDirty:true);
      return removed;
    }

    public bool AddTag( string _tag )
    {
      // List.Contains uses ordinal string equality, so tags that differ only in letter case are
      // both kept.
      if ( tags.Contains( _tag ) ) return false;
      tags.Add( _tag );
      Throw_Change(nameof(tags), _setDirty:true);
      return true;
    }

    public bool RemoveTag( string _tag )
    {
      bool removed = tags.Remove( _tag );
      if ( removed ) Throw_Change(nameof(tags), _setDirty:true);
      return removed;
    }

    public virtual bool HandlesFile( string _platformSafeFile )
    {
      // The base GetDirectory() returns an empty string, and StartsWith("") is true for any path.
      // The base version therefore claims every file; only subclasses with a real directory narrow
      // the match.
      return path == _platformSafeFile || _platformSafeFile.StartsWith( GetDirectory() );
    }
    
    /// <summary>
    /// Runs after a resource is read. It sets the project (promoting Created to Active), calls the
    /// adapter, replays m_refPatchList so each target lists this resource and carries a delete
    /// hook, adopts orphans under the project, checks the version, and sets up owners. The order
    /// matters: the hooks and AddReference calls rely on the State set by the project assignment.
    /// </summary>
    public virtual void PostDeserialise( GMProject _project )
    {
      project = _project;

      mAdapter?.PostDeserialise(_project);

      if (m_refPatchList != null)
        foreach ( SIdRefProp idprop in m_refPatchList )
        {
          ResourceBase resRef = idprop.resource;
          if ( resRef != null )
          {
            // AddReference skips its duplicate check while loading, so the check is made here
            // instead.
            if ( !resRef.references.Contains( this ) )
            {
              resRef.AddReference( this );
            }
            
            // Deleted references are only cleared if a delete event is registered when the reference is loaded
            if( !IdRefProperties.ContainsKey( idprop.propertyName ) )
              this.HookIdRefDeleteCallback( null, resRef, idprop.propertyName );
          }
        }
  
        // add to the project's lost resources if no organising resource was found
      if ( parent == null
           && this != _project
           && !(this is GMFolder)
           && !(this is GMIncludedFile)
           && !(this is GMOptionsBase)
           && !(this is GMTextureGroup)
           && !(this is GMAudioGroup)
          )
      {
        // An orphan is recorded by name and moved under the project through the parent setter,
        // which also updates the parent's watchers and references.
        _project.LostResources.Add( name );
        parent = _project;
      }
      
      // A version mismatch marks this resource and its ancestors dirty, so the next save writes
      // the current format.
      if ( loadedVersion != version )
      {
        SetDirty();
        mAdapter?.PostUpgrade();
      }
      
      // This virtual hook is empty here. It also runs from the constructor.
      SetIChangeableOwners();
    }

    /// <summary>
    /// Recurses into the sub-resources of containers, each of which gets the same project, and then
    /// prunes references that are in the same file or in a different project.
    /// </summary>
    public virtual void PostImport(GMProject _project)
    {
      project = _project;
    
      mAdapter?.PostImport(_project);

      if (this is IResourceContainer container && container.ContainsSubResources())
      {
        foreach (var r in container.GetResources(ContainerSorting.None))
        {
          r.PostImport(_project);
        }
      }

      RemoveBadReferences();
    }

    protected virtual void SetIChangeableOwners()
    {
    }

    /// <summary>
    /// Json.NET honours these DataContract callbacks. They switch State around reading and writing
    /// through the isSerialising and isDeserialising setters.
    /// </summary>
    [OnSerializing]
    void OnSerialising(StreamingContext context)
    {
      isSerialising = true;
    }
    
    [OnSerialized]
    void OnSerialised(StreamingContext context)
    {
      isSerialising = false;
    }
    
    [OnDeserializing]
    void OnDeserialising(StreamingContext context)
    {
      isDeserialising = true;
    }
    
    [OnDeserialized]
    void OnDeserialised(StreamingContext context)
    {
      isDeserialising = false;
    }

    /// <summary>
    /// Write-only. The State is set before Throw_Change, so the notification for true is swallowed
    /// by EventsSuppressed (Deserialising); only the switch back to Active reaches watchers. During
    /// a project load, the end state is Created, and PostDeserialise promotes it later.
    /// </summary>
    protected bool isDeserialising
    {
      set
      {
        if (value)
        {
          State = ResourceState.Deserialising;
        }
        else if (ProjectInfo.IsLoading)
        {
          State = ResourceState.Created;
        }
        else
        {
          State = project != null ? ResourceState.Active : ResourceState.Created;
        }
        Throw_Change(nameof(isDeserialising), this, false);
      }
    }

    /// <summary>
    /// Works like isDeserialising: the start notification is suppressed by the Serialising state,
    /// and the end one fires once the State is Active again.
    /// </summary>
    protected bool isSerialising
    {
      set
      {
        if (value)
        {
          State = ResourceState.Serialising;
        }
        else
        {
          State = project != null ? ResourceState.Active : ResourceState.Created;
        }

        Throw_Change(nameof(isSerialising), this, false);
      }
    }

    /// <summary>
    /// Moves the serialisation watchers and the child reference from the old parent to the new one.
    /// It does nothing unless Active, or when the parent did not change.
    /// </summary>
    protected virtual void UpdateParent(ResourceBase _oldParent)
    {
      if (ResourceState.Active != State)
        return;
      if (ReferenceEquals(parent, _oldParent))
        return;
      if (_oldParent != null)
      {
        _oldParent.StopWatchingForChange(OnParentSerialisationChange, nameof(isSerialising));
        _oldParent.StopWatchingForChange(OnParentSerialisationChange, nameof(isDeserialising));
        _oldParent.RemoveReference(this);
      }

      if (parent != null)
      {
        parent.StartWatchingForChange(OnParentSerialisationChange, nameof(isSerialising));
        parent.StartWatchingForChange(OnParentSerialisationChange, nameof(isDeserialising));
        parent.AddReference(this);
      }
    }

    /// <summary>
    /// Copies the parent's serialising or deserialising state to this child. The property names
    /// must match those registered in UpdateParent.
    /// </summary>
    void OnParentSerialisationChange( object _sender, string _property )
    {
      if (parent == _sender && _property == nameof(isDeserialising))
      {
        isDeserialising = ResourceState.Deserialising == parent.State;
      }
      else if (parent == _sender && _property == nameof(isSerialising))
      {
        isSerialising = ResourceState.Serialising == parent.State;
      }
    }
    
    public virtual string Serialise()
    {
      return JsonConvert.SerializeObject( this, JSONSerialiseInfo.DefaultSettings );
    }

    /// <summary>
    /// Returns a new object built from the text; this instance is not changed.
    /// </summary>
    public virtual object Deserialise( string _object)
    {
      return JsonConvert.DeserializeObject<ResourceBase>( _object, JSONSerialiseInfo.DefaultSettings );
    }
    
    /// <summary>
    /// Fills this instance from JSON text. The shared settings' StreamingContext temporarily
    /// carries this object and is put back in the finally block, even when parsing throws. A parse
    /// error is shown to the user and the method returns false.
    /// </summary>
    public virtual bool Populate( string _object)
    {
      try
      {
        StreamingContext context = JSONSerialiseInfo.DefaultSettings.Context;
        JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, (object) this);
        try
        {
          JsonConvert.PopulateObject( _object, this, JSONSerialiseInfo.DefaultSettings );
        }
        finally
        {
          JSONSerialiseInfo.DefaultSettings.Context = context;
        }
        return true;
      }
      catch(System.Exception except)
      {
        MessageIO.ShowError( except.Message );
      }
      return false;
    }

    /// <summary>
    /// Only reparses the text and writes it again with the default settings; the version is not
    /// consulted.
    /// </summary>
    public virtual string Upgrade( string _object)
    {
      return JsonConvert.SerializeObject( JObject.Parse( _object ), JSONSerialiseInfo.DefaultSettings );
    }
    
    /// <summary>
    /// Compares strings exactly, so any difference in whitespace or property order counts as a
    /// mismatch.
    /// </summary>
    public virtual bool Verify( string _object)
    {
      return Serialise() == _object;
    }

    /// <summary>
    /// Copies the resource through JSON. In the intermediate dictionary, parent, project and name
    /// are set to null and State to Created; the indexer adds any of these keys that are missing.
    /// PreparePatchup and PatchReferences bracket the deserialisation, as they do in Refresh. With
    /// _deferPostDuplicate set to true, the caller must call PostDuplicate itself.
    /// </summary>
    public virtual ResourceBase Duplicate(bool _deferPostDuplicate = false)
    {
      Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>( JsonConvert.SerializeObject( this, JSONSerialiseInfo.DefaultSettings ) );
      dict[ "parent" ] = null;
      dict[ "project" ] = null;
      dict[ "name" ] = null;
      dict[ "State" ] = nameof( ResourceState.Created );

      string src = JsonConvert.SerializeObject( dict, JSONSerialiseInfo.DefaultSettings );
      ProjectInfo.Current?.PreparePatchup();
      ResourceBase result = JsonConvert.DeserializeObject<ResourceBase>( src, JSONSerialiseInfo.DefaultSettings );
      ProjectInfo.Current?.PatchReferences();
      if(_deferPostDuplicate==false)
      {
        result.PostDuplicate(this);
      }
      return result;
    }

    public virtual void PostDuplicate(ResourceBase _from)
    {
      mAdapter?.PostDuplicate(_from);
    }
    
    /// <summary>
    /// Moves the folder in two steps, each a copy followed by a delete of the source, so the source
    /// and final paths never have to exist at the same time. With the base GetDirectory, renaming
    /// "a" to "b" goes a → b.new → b, and then the file b/a.yy goes to b/b.new and then to b/b.yy.
    /// A missing source folder returns true. The return value reflects only the two folder copies.
    /// </summary>
    protected virtual bool RenameResourceDirectory( string _current, string _newName )
    {
      if ( string.IsNullOrWhiteSpace( _current ) || string.IsNullOrWhiteSpace( _newName ) ) return false;
      string projectDir = FileIO.FolderName( ProjectInfo.GetProjectPath( project ) );
      string originalEntryPath = FileIO.PathCombine( projectDir, GetDirectory( _current ) );
      string intermediateEntryPath = FileIO.PathCombine( projectDir, GetDirectory( _newName + ".new" ) );
      string newEntryPath = FileIO.PathCombine( projectDir, GetDirectory( _newName ) );
      string intermediateYyPath = FileIO.PathCombine( newEntryPath, _current + ".yy" );
      string incrementalYyPath = FileIO.PathCombine( newEntryPath, _newName + ".new" );
      string newYyPath = FileIO.PathCombine( newEntryPath, _newName + ".yy" );
      // copy over resource to new directory
      if ( FileIO.CheckFolderExists( originalEntryPath ) )
      {
        if ( FileIO.CopyFolder( originalEntryPath, intermediateEntryPath ) )
        {
          FileIO.DeleteFolder( originalEntryPath );
          // If this copy fails, the original folder is already deleted, and the content remains
          // only in the intermediate ".new" folder.
          if ( FileIO.CopyFolder( intermediateEntryPath, newEntryPath ) )
          {
            FileIO.DeleteFolder( intermediateEntryPath );
            // ensure the old .yy has been deleted, too
            if ( newYyPath != intermediateYyPath && FileIO.CheckFileExists( intermediateYyPath ) )
            {
              if ( FileIO.CopyFile( intermediateYyPath, incrementalYyPath ) )
              {
                FileIO.DeleteFile( intermediateYyPath );
                if ( FileIO.CopyFile( incrementalYyPath, newYyPath ) )
                {
                  FileIO.DeleteFile( incrementalYyPath );
                }
              }
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Renames one file inside the folder of _resName, going through "&lt;current&gt;.new" with
    /// copy-then-delete steps. A missing source file returns true.
    /// </summary>
    public virtual bool RenameResourceFile(string _resName, string _current, string _newName)
    {
      if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
        return false;
      var projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
      var original = FileIO.PathCombine(projectDir, GetDirectory(_resName), _current);
      var intermediate = FileIO.PathCombine(projectDir, GetDirectory(_resName), _current + ".new");
      var newFile = FileIO.PathCombine(projectDir, GetDirectory(_resName), _newName);

      if (FileIO.CheckFileExists(original))
      {
        if (FileIO.CopyFile(original, intermediate))
        {
          FileIO.DeleteFile(original);
          if (FileIO.CopyFile(intermediate, newFile))
          {
            FileIO.DeleteFile(intermediate);
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Validation and disk work happen only for an active resource in a project that is not
    /// read-only. A null project makes the comparison false, so in every other case this returns
    /// true and the setter just stores the value, as during loading. A rejected name skips the
    /// lookup update and the dirty marking, and returns false.
    /// </summary>
    protected virtual bool Rename( string _newName )
    {
      bool toRename = true;
      if ( IsActive && project?.isReadOnly == false)
      {
        if ( _newName == name )
        {
          return false;
        }
        if ( name != null && ( (SerialiseInfo.GetMetaData( GetType().Name ) as ResourceMetaData)?.nameValidator?.Invoke(
               this, _newName, true ) == false) )
        {
          toRename = false;
        }
        else
        {
          if ( HasOwnDirectory() )
          {
            // An empty current name has no folder to move.
            if ( !string.IsNullOrWhiteSpace( name ) )
            {
              if ( !RenameResourceDirectory( name, _newName ) )
              {
                return false;
              }
            }
          }
          project?.UpdateResourceNameLookup( this, name, _newName );
        }
        if ( toRename )
        {
          // Each referring resource is marked dirty, so it is saved again after the rename.
          foreach (var reference in references)
          {
            reference.SetDirty();
          }
          FileIO.RequestProjectSave();
        }
      }
      return toRename;
    }
    
    /// <summary>
    /// Unlike Duplicate, this keeps parent and name and calls PostDeserialise with the current
    /// project, so the copy becomes Active and registers its references immediately.
    /// </summary>
    public T Duplicate<T>() where T : ResourceBase
    {
      T dupe = JsonConvert.DeserializeObject<T>(
        JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings), JSONSerialiseInfo.DefaultSettings );
      dupe.PostDeserialise( project );
      return dupe;
    }

    public event DeleteEventCallback OnDestroyed;
    public event DeleteEventCallback OnDisposed;
    public event DeleteEventCallback OnDeleted;
    public event RestoreEventCallback OnRestored;
    public event RefreshEventCallback OnRefreshed;
    public event RefreshPendingCallback OnPendingRefresh;

    [InspectableIgnore]
    public bool isModified
    {
      get { return needsRefresh || hasDisappearedFromDisk; }
    }

    [InspectableIgnore]
    public bool needsRefresh
    {
      // Subclasses can ignore modifications by overriding isInterestedInModifications. Setting
      // true fires the pending-refresh event on this resource and on the project every time;
      // setting false clears modifiedFiles.
      get => mNeedsRefresh;
      internal set
      {
        if ( !isInterestedInModifications( ) ) return;
        mNeedsRefresh = value;
        if (value)
        {
          // we do want this multiple times if multiple changes happen
          OnPendingRefresh?.Invoke(this);
          // The project != this check keeps the project from firing its own event twice.
          if (project != null && project != this)
          {
            project.OnPendingRefresh?.Invoke(this);
          }
        }
        else
        {
          modifiedFiles.Clear( );
        }
      }
    }

    protected virtual bool isInterestedInModifications()
    {
      return true;
    }
    
    [InspectableIgnore]
    public bool hasDisappearedFromDisk
    {
      get => mHasDisappearedFromDisk;
      internal set
      {
        if ( !isInterestedInDeletions( ) ) return;
        mHasDisappearedFromDisk = value;
        if ( value )
        {
          OnPendingRefresh?.Invoke(this);
          project?.OnPendingRefresh?.Invoke(this);
        }
        else
        {
          modifiedFiles.Clear( );
        }
      }
    }

    protected virtual bool isInterestedInDeletions()
    {
      return true;
    }

    /// <summary>
    /// Marks the chain of parents dirty as well, so a change inside a folder also marks the folder
    /// and the project. ClearDirty affects only this resource.
    /// </summary>
    internal void SetDirty( )
    {
      isDirty = true;
      parent?.SetDirty();
    }

    internal void ClearDirty( )
    {
      isDirty = false;
    }

    /// <summary>
    /// Reloads from disk only when the hosted file is in modifiedFiles, compared
    /// case-insensitively. It fills this object in place and then reruns PostDeserialise with the
    /// project captured before the reload. Afterwards it always raises a wildcard change without
    /// dirtying, refreshes the adapter, fires refresh events on this resource and the project, and
    /// resets needsRefresh, which also clears modifiedFiles.
    /// </summary>
    public virtual void Refresh()
    {
      // Without a project, and when this is not the project itself, the relative path is used as
      // it stands.
      string projectPath = "" ;
      if( project != null)
      {
        projectPath = FileIO.FolderName( ProjectInfo.GetProjectPath( project ) );
      }
      else if( this is GMProject)
      {
        projectPath = FileIO.FolderName( ProjectInfo.GetProjectPath( this as GMProject ) );
      }
      string hostedFile = GetHostedFilePath();
      if( modifiedFiles.Contains(hostedFile, StringComparer.OrdinalIgnoreCase ) )
      {
        GMProject prevProj = this.project;
        ProjectInfo.Current?.PreparePatchup();
        ResourceBase.DeserialiseInto<ResourceBase>( FileIO.PathCombine(projectPath, path), this);
        ProjectInfo.Current?.PatchReferences();
        PostDeserialise( prevProj );
      }
      Throw_Change( Changeable.Wildcard, null, false );
      adapter<ResourceAdapter>()?.Refresh();
      Throw_Refresh( this );
      project?.Throw_Refresh( this );
      needsRefresh = false;
    }

    protected void Throw_Refresh( ResourceBase _sender )
    {
      OnRefreshed?.Invoke( _sender );
    }

    protected Dictionary<string, List<ChangedEventCallback>> WatchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    public void StartWatchingForChange( ChangedEventCallback _callback, string _property = null )
    {
      Changeable.StartWatchingForChangeIn( WatchedProperties, _callback, _property );
    }

    public void StopWatchingForChange( ChangedEventCallback _callback, string _property = null )
    {
      Changeable.StopWatchingForChangeIn( WatchedProperties, _callback, _property );
    }

    /// <summary>
    /// HookIdRefDeleteCallback subscribes to this event, so deleting a resource nulls the matching
    /// properties on resources that point at it.
    /// </summary>
    public virtual void Throw_Delete()
    {
      OnDeleted?.Invoke(this);
    }
    
    protected virtual void Throw_Dispose()
    {
      OnDisposed?.Invoke(this);
    }
    
    protected virtual void Throw_Destroy()
    {
      OnDestroyed?.Invoke(this);
    }
    
    protected virtual void Throw_Restore(object _userdata = null)
    {
      OnRestored?.Invoke(this, _userdata);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool SetValueAndThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null )
    {
      return Changeable.SetValueAndThrowChangeIn( _value, ref _toSet, this, _property, true );
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetValueAndThrowChangeNoDirty<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null )
    {
      Changeable.SetValueAndThrowChangeIn( _value, ref _toSet, this, _property, false );
    }

    /// <summary>
    /// Moves a change callback from the old referenced resource to the new one. In the Destroyed
    /// state it only unhooks the old one, because the new one is watched only while Active. Nothing
    /// happens during conversion or in any other state.
    /// </summary>
    protected void SetReferencedResourceListener(ResourceBase oldRes, ResourceBase newRes, ChangedEventCallback _callback, string _watchedProp = null)
    {
      if ((ResourceState.Active == State || ResourceState.Destroyed == State) && 
          !ProjectInfo.Converting && oldRes != newRes)
      {
        if (oldRes != null)
        {
          oldRes.StopWatchingForChange(_callback, _watchedProp);
        }
        if (newRes != null && ResourceState.Active == State)
        {
          newRes.StartWatchingForChange(_callback, _watchedProp);
        }
      }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
    {
      Changeable.SetValueAndAlwaysThrowChangeIn(_value, ref _toSet, this, _property, true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetConfigValueAndThrowChange<T>( T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null )
    {
      string c = project?.config;
      if ( c == null || c == config || string.Empty == c )
      {
        if ( ( _toSet == null && _value != null ) || ( _toSet != null && !_toSet.Equals( _value ) ) )
        {
          StoreUndoCommand( PropertyUndoCommand<T>.Create( _toSet, _value, this, _property ) );
          _toSet = _value;
          Throw_Change( _property);
        }
      }
      else
      {
        if ( ConfigValues == null ) ConfigValues = new Dictionary<string, Dictionary<string, string>>();
        string cfg = c;
        if ( !ConfigValues.TryGetValue( cfg, out Dictionary<string, string> config ) ) config = new Dictionary<string, string>();
        string temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() );
        // One pair of enclosing quotes is removed, so the string "abc" is stored as abc and the
        // number 5 as 5.
        if ( temp.Length >= 2 && temp.StartsWith( "\"" ) && temp.EndsWith( "\"" ) ) temp = temp.Substring( 1, temp.Length - 2 );
        // When the current config has no override yet, the walk goes up the parent chain, stopping
        // before the base config. If an ancestor already holds the same text, nothing is stored,
        // unless _relativePath is set. For example, with Default ← Release ← Beta, setting a value
        // in Beta that equals Release's override returns here.
        if ( !config.ContainsKey( _property ) )
        {
          while ( cfg != project?.configs?.name )
          {
            if ( ConfigValues.TryGetValue( cfg, out Dictionary<string, string> configvals ) && configvals.TryGetValue( _property, out string orig ) )
            {
              // Trim('"') removes every leading and trailing quote, where the earlier Substring
              // removed one from each end.
              temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() ).Trim( '"' );
              if ( orig == temp && !_relativePath ) return;
              break;
            }
            cfg = project?.GetConfigParent( cfg );
          }
        }

        if ( string.IsNullOrWhiteSpace( temp ) )
        {
          temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() ).Trim( '"' );
        }
            
        StoreUndoCommand( PropertyUndoCommand<T>.Create( _toSet, _value, this, _property ) );
        config[ _property ] = temp;
        // This key equals c, the current config.
        ConfigValues[ project?.config ] = config;
        Throw_Change( _property );
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetConfigValueAndAlwaysThrowChange<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null )
    {
      string c = project?.config;
      if ( c == null || c == config || string.Empty == c )
      {
        StoreUndoCommand( PropertyUndoCommand<T>.Create( _toSet, _value, this, _property ) );
        _toSet = _value;
        Throw_Change( _property);
      }
      else
      {
        if ( ConfigValues == null ) ConfigValues = new Dictionary<string, Dictionary<string, string>>();
        string cfg = c;
        if ( !ConfigValues.TryGetValue( cfg, out Dictionary<string, string> config ) ) config = new Dictionary<string, string>();
        string temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() );
        if ( temp.Length >= 2 && temp.StartsWith( "\"" ) && temp.EndsWith( "\"" ) ) temp = temp.Substring( 1, temp.Length - 2 );
        if ( !config.ContainsKey( _property ) )
        {
          while ( cfg != project.configs.name )
          {
            if ( ConfigValues.TryGetValue( cfg, out Dictionary<string, string> configvals ) && configvals.TryGetValue( _property, out string orig ) )
            {
              temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() ).Trim( '"' );
              if ( orig == temp ) return;
              break;
            }
            cfg = project.GetConfigParent( cfg );
          }
        }

        if ( string.IsNullOrWhiteSpace( temp ) )
        {
          temp = JsonConvert.SerializeObject( _value, new ResourceLinkConverter() ).Trim( '"' );
        }
            
        StoreUndoCommand( PropertyUndoCommand<T>.Create( _toSet, _value, this, _property ) );
        config[ _property ] = temp;
        ConfigValues[ project?.config ] = config;
        Throw_Change( _property );
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetConfigValue<T>( T _value, [CallerMemberName] string _property = null )
    {
      if ( ConfigValues != null && ResourceState.Active == State )
      {
        string cfg = project?.config;
        if ( cfg == config || string.Empty == cfg )
        {
          return _value;
        }
        // try to find setting in current config first, then look through the config hierarchy until we get to the project's base config
        if ( !ConfigValues.TryGetValue( cfg, out Dictionary<string, string> cfgValues ) )
        {
          while ( cfg != project.configs.name )
          {
            if ( ConfigValues.TryGetValue( cfg, out cfgValues ) )
            {
              break;
            }
            cfg = project.GetConfigParent( cfg );
          }
        }

        string temp = null;
        bool found = cfgValues != null && cfgValues.TryGetValue( _property, out temp );
        // For example, with current Beta having no dictionary, Release having one without the
        // property, and base Default: the first loop stops at Release, the lookup fails, and this
        // loop checks Release again and then reaches Default and ends. Nothing is found, so the
        // field value is returned.
        while ( !found && cfg != project.configs.name )
        {
          found = ConfigValues.TryGetValue( cfg, out cfgValues ) && cfgValues.TryGetValue( _property, out temp );
          if ( !found )
          {
            cfg = project.GetConfigParent( cfg );
          }
        }

        if ( found )
        {
          // Resource values are stored as a link object with name and path, and are resolved
          // through the project. If either part is blank, or the token has no values (such as
          // null), the result is default.
          if ( typeof(T).IsAssignableTo( typeof(ResourceBase) ) )
          {
            JToken jo = JToken.Parse( temp );
            if ( !jo.HasValues ) return default;
            string targetResourceName = jo.Value<string>("name");
            string targetResourcePath = jo.Value<string>("path");
            if ( ! string.IsNullOrWhiteSpace( targetResourceName ) && ! string.IsNullOrWhiteSpace( targetResourcePath ) )
            {
              return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget() { name = targetResourceName, path = targetResourcePath } );
            }
            else
            {
              return default;
            }
          }

          // The text is wrapped in a one-property JSON object and converted by Json.NET. For
          // example, property "speed" with text 4 becomes {"speed" : "4"}, which Value<int> turns
          // into 4.
          return JToken.Parse( "{\"" + _property + "\" : \"" + temp + "\"}" ).Value<T>( _property );
        }
      }
      return _value;
    }
    
    /// <summary>
    /// Removes all overrides for the deleted config. It sets isDirty directly and raises no change
    /// notification.
    /// </summary>
    internal virtual bool ConfigDeleted( string _configName )
    {
      bool found = false;
      if ( ConfigValues != null && ConfigValues.TryGetValue( _configName, out Dictionary<string, string> config ) )
      {
        ConfigValues.Remove( _configName );
        isDirty = true;
        found = true;
      }
      return found;
    }

    /// <summary>
    /// Moves the overrides to the new key, replacing any entry already under that name.
    /// </summary>
    internal virtual bool ConfigRenamed( string _oldName, string _newName )
    {
      bool found = false;
      if ( ConfigValues != null && ConfigValues.TryGetValue( _oldName, out Dictionary<string, string> config ) )
      {
        ConfigValues.Remove( _oldName );
        ConfigValues[ _newName ] = config;
        isDirty = true;
        found = true;
      }
      return found;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetValue<T>( T _value, [CallerMemberName] string _property = null )
    {
      return _value;
    }

    /// <summary>
    /// In a suppressed state the whole call is dropped, including the dirty flag. Otherwise local
    /// watchers are notified, and the same property and originating object are passed to the
    /// parent, so ancestors see a child's change with _object set to the child.
    /// </summary>
    public void Throw_Change( [CallerMemberName] string _property = null, object _object = null, bool _setDirty = true )
    {
      if ( EventsSuppressed )
      {
        return;
      }
      if ( _setDirty ) isDirty = true;
      if ( _object == null ) _object = this;
      Changeable.ThrowChangeIn( WatchedProperties, _property, _object );
      Owner?.Throw_Change( _property, _object, _setDirty );
    }

    /// <summary>
    /// The getter combines the manual flag with the lifecycle and project conditions. Setting it to
    /// false therefore does not lift suppression while Created, loading, saving and so on.
    /// </summary>
    public bool EventsSuppressed
    {
      get
      {
        return State == ResourceState.Created ||
               ResourceState.Deserialising == State ||
               ResourceState.Serialising == State ||
               ResourceState.Destroyed == State ||
               ProjectInfo.IsLoading ||
               ProjectInfo.Converting ||
               ( project != null && project.isSaving ) || mSuppress;
      }
      set { mSuppress = value; }
    }
    private bool mSuppress = false;

    public bool UndoSuppressed { get; set; } = false;

    /// <summary>
    /// Keeps at most one delete callback per property name, so when the property is pointed
    /// elsewhere the hook on the old target can be removed.
    /// </summary>
    private readonly Dictionary<String, DeleteEventCallback> IdRefProperties = new Dictionary<string, DeleteEventCallback>();
  
    /// <summary>
    /// Unsubscribes the known callback from the old target, then subscribes a new one to the new
    /// target's OnDeleted. With a null resCurr, as in PostDeserialise, nothing is unsubscribed.
    /// </summary>
    private void HookIdRefDeleteCallback(ResourceBase resCurr, ResourceBase resNew, String _propertyName)
    {

      if(resCurr != null && IdRefProperties.TryGetValue(_propertyName, out DeleteEventCallback callback))
      {
        resCurr.OnDeleted -= callback;
        IdRefProperties.Remove(_propertyName);
      }

        if (resNew != null)
        {
          // If loaded via a Room, the resource will have the same GetHostedFilePath and shouldn't do this
          bool sameHostedfilePath = resNew.GetHostedFilePath() == this.GetHostedFilePath();
          if (!sameHostedfilePath)
          {
            void OnResDeleted(object _res)
            {
              // On deletion, the named property is set to null through its setter, found by
              // reflection on the runtime type.
              var t = GetType();
              var p = t?.GetProperty(_propertyName);
              p?.SetValue(this, null);
            }

            DeleteEventCallback _callback = (DeleteEventCallback) OnResDeleted;
            resNew.OnDeleted += _callback;
            IdRefProperties[_propertyName] = _callback;
          }
        }
    }

    /// <summary>
    /// Does the bookkeeping for a reference change but leaves assigning the field to the caller. It
    /// returns false when the value is identical. The old target always loses this resource from
    /// its references. Registration with the new target and the delete hook happen only while
    /// Active; otherwise PostDeserialise does that later from m_refPatchList.
    /// </summary>
    private bool UpdateResourceReferenceInternal<T>(T _value, ref T _toSet, string _propertyName) where T : ResourceBase
    {
      // Identical - skip
      if ( _toSet == _value ) return false;
      
      // Remove as reference for previous value
      _toSet?.RemoveReference( this );
      
      // Remove from patch list
      T prevValue = _toSet;
      // Only the patch entry of this property pointing at the previous value is removed, so each
      // assignment keeps one entry per referencing property.
      int idx = m_refPatchList.FindIndex( _idProp => _idProp.resource == prevValue && _idProp.propertyName == _propertyName );
      if ( idx >= 0)
      {
        m_refPatchList.RemoveAt( idx );
      }

      if ( State == ResourceState.Active)
      {
        // Add to referenced resource (unless it's the same, so no added references to self)
        _value?.AddReference( this);
        
        // If watching for delete event then stop watching
        ResourceBase resCurr = (ResourceBase)_toSet;
        ResourceBase resNew = (ResourceBase)_value;
        this.HookIdRefDeleteCallback(resCurr, resNew, _propertyName);

      }

      // Add manually to patch list that consists of target and reference
      if ( ( ProjectInfo.IsLoading ) || ( ( _value != null ) && ( GetHostedFilePath() != _value.GetHostedFilePath() ) ) )
      {
        // Don't need to find if it's not - just add, later calls will get it
        m_refPatchList.Add( new SIdRefProp( _value, _propertyName ) );
      }

      return true;
    }

    /// <summary>
    /// The bookkeeping runs before the assignment, so m_refPatchList and the targets are up to date
    /// when change watchers are called.
    /// </summary>
    internal void UpdateResourceReference<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null ) where T : ResourceBase
    {
      if(UpdateResourceReferenceInternal( _value, ref _toSet, _property))
      {
        SetValueAndThrowChange( _value, ref _toSet, _property);
      }
    }

    /// <summary>
    /// The config path stores only a link text in ConfigValues and does not touch m_refPatchList or
    /// references.
    /// </summary>
    protected void UpdateConfigResourceReference<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null ) where T : ResourceBase
    {
      SetConfigValueAndThrowChange( _value, ref _toSet, false, _property);
    }

    /// <summary>
    /// Switching to Destroyed first suppresses change events. Each patched reference property is
    /// then nulled through its setter, with the entry kept for Restore. Those setters remove
    /// entries from m_refPatchList, which is why the loop works on a copy. OnDeleted fires next, so
    /// referring resources clear their properties. Finally the resource folder is deleted for
    /// resources other than the project in a writable project.
    /// </summary>
    public virtual void Delete()
    {
      mAdapter?.PreDelete();
          
      State = ResourceState.Destroyed;

      project?.RemoveResourceNameLookup( this );

      if ( m_refPatchList.Any( ) )
      {
        foreach ( SIdRefProp idProp in m_refPatchList.ToList( ) )
        {
          mRestorableIds.Add( idProp );

          PropertyInfo property = GetType( ).GetProperty( idProp.propertyName );
          if(null != property)
          {
            property.SetValue( this, null );
          }
        }
      }

      mAdapter?.Deleted( );
      Throw_Delete( );

      if ( !( this is GMProject ) )
      {
        if ( project != null && ! project.isReadOnly )
        {
          if ( HasOwnDirectory( ) )
          {
            string projectDir = FileIO.FolderName( ProjectInfo.GetProjectPath( project ) );
            string directory = FileIO.PathCombine( projectDir, GetDirectory( null ) );
            // Deletion is skipped when the combined path is the project folder itself.
            if ( FileIO.CheckFolderExists( directory ) && directory != projectDir )
            {
              bool res = FileIO.DeleteFolder( directory );
              MessageIO.ShowDebugInfo( "deleted resource folder: " + directory + " :" + res );
            }
            FileIO.RequestProjectSave( );
          }
        }
      }
    }

    /// <summary>
    /// Assigns the saved references again through their setters, which re-register with the targets
    /// while Active, and then clears the saved list.
    /// </summary>
    public virtual void Restore()
    {
      State = project != null ? ResourceState.Active : ResourceState.Created;
      project?.AddResourceNameLookup( this );

      if ( mRestorableIds.Any( ) )
      {
        foreach ( SIdRefProp idProp in mRestorableIds.ToList( ) )
        {
          PropertyInfo property = GetType( ).GetProperty( idProp.propertyName );
          if(property != null)
            property.SetValue( this, idProp.resource );
        }
      }
      mRestorableIds.Clear( );

      mAdapter?.Restored( );
      Throw_Restore( );
    }
    
    public delegate void OnLoadSaveSuccess( ResourceBase _sender );
    public delegate void OnLoadSaveFailed( ResourceBase _sender );
    public delegate void OnLoadSaveUpdate( ResourceBase _sender, float _updatePercentage );

    /// <summary>
    /// The base ignores _path, reports 100% progress and success at once, and then marks the
    /// resource clean.
    /// </summary>
    public virtual void Load( string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed )
    {
      _onUpdate?.Invoke( this, 1.0f );

      _onSuccess?.Invoke( this );

      isDirty = false;
      needsRefresh = false;
    }

    /// <summary>
    /// The adapter does the writing. Clearing hasDisappearedFromDisk also clears modifiedFiles for
    /// resources that track deletions.
    /// </summary>
    public virtual void Save( OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed )
    {
      mAdapter?.Save( _onUpdate );
      _onUpdate?.Invoke( this, 1.0f );
      _onSuccess?.Invoke( this );

      isDirty = false;
      hasDisappearedFromDisk = false;
    }

    /// <summary>
    /// A blank file gives null. Any exception breaks into the debugger, is written to the console
    /// with the text read so far, and gives null.
    /// </summary>
    public static T Deserialise<T>( string _path ) where T : ResourceBase
    {
      string text = "";
      try
      {
        text = FileIO.ReadTextFile( _path );
        T obj = null;
        if (!string.IsNullOrWhiteSpace( text) )
        {
          obj = JsonConvert.DeserializeObject<T>( text, JSONSerialiseInfo.DefaultSettings );
        }
        return obj;
      }
      catch (System.Exception except)
      {
        Debugger.Break();
        Console.WriteLine( "Do not recognise this to load: " + text + except.Message + except.StackTrace + except.InnerException?.Message + except.InnerException?.StackTrace );
      }
      return null;
    }

    /// <summary>
    /// Populates an existing object, passing it through the StreamingContext as Populate does.
    /// Blank text leaves the object unchanged and returns it; an exception returns null.
    /// </summary>
    public static T DeserialiseInto<T>( string _path, T _object ) where T : ResourceBase
    {
      string text = "";
      try
      {
        text = FileIO.ReadTextFile( _path );
        var context = JSONSerialiseInfo.DefaultSettings.Context;
        JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, (object) _object);
        try
        {
          if(!string.IsNullOrWhiteSpace( text ) )
          {
            JsonConvert.PopulateObject( text, _object, JSONSerialiseInfo.DefaultSettings );
          }
        }
        finally
        {
          JSONSerialiseInfo.DefaultSettings.Context = context;
        }
        return _object;
      }
      catch (System.Exception except)
      {
        Debugger.Break();
        Console.WriteLine( "Do not recognise this to load: " + text + except.Message);
      }
      return null;
    }
    
    /// <summary>
    /// Only a top-level JSON object gives a dictionary; any other JSON value gives null. Nested
    /// objects and arrays remain Json.NET tokens.
    /// </summary>
    public static Dictionary<string, object> DeserialiseToDictionary( string _path)
    {
      string text = "";
      try
      {
        text = FileIO.ReadTextFile( _path );
        object obj = null;
        if (!string.IsNullOrWhiteSpace( text))
        {
          obj = JsonConvert.DeserializeObject( text, JSONSerialiseInfo.DefaultSettings );
        }
        return (obj as JObject)?.ToObject<Dictionary<string, object>>( );
      }
      catch (System.Exception except)
      {
        Debugger.Break();
        Console.WriteLine( "Error deserialising json: " + _path +except.Message + except.StackTrace + except.InnerException?.Message + except.InnerException?.StackTrace );
      }

      return null;
    }

    public virtual void AddedToProject(GMProject _project)
    {
      mAdapter?.AddedToProject(_project);
    }

    /// <summary>
    /// Drops references to resources in this resource's own hosted file or in a different project.
    /// The copy lets RemoveReference edit the list during the loop.
    /// </summary>
    protected void RemoveBadReferences()
    {
      var cref = references.Where( c => c.GetHostedFilePath() == GetHostedFilePath() || c.project != project ).ToList( );
      foreach ( ResourceBase b in cref )
      {
        RemoveReference( b );
      }
    }
    
    public virtual List<string> GetAllFilePaths()
    {
      return new List<string>(){path};
    }

    public virtual void Finalise()
    {
      mAdapter?.Finalise();
    }

    private ResourceAdapter mAdapter;
    private ResourceBase mParent;
    private GMProject mProject;

    private bool mNeedsRefresh;
    private bool mHasDisappearedFromDisk;

    /// <summary>
    /// The adapter comes from metadata keyed by the runtime type name, and is null when none
    /// exists. The virtual SetIChangeableOwners runs before any derived constructor body, so an
    /// override sees only field initialisers.
    /// </summary>
    public ResourceBase()
    {
      mAdapter = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.CreateAdapter(this);
      SetIChangeableOwners();
    }
  }
}
