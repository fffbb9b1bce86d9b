/*
 * Models a room resource: its views, a tree of layers, creation-code files, the instance creation
 * order and three settings objects, with optional inheritance from a parent room. Each property
 * reads and writes through Changeable, so edits raise change notifications that travel up the
 * Owner links set in SetIChangeableOwners. Picking a new parent while active first bakes in the
 * values inherited from the old parent. It then points the settings and views at the new parent,
 * moves a listener onto the parent's layers and turns the inherit flags on through InheritFrom.
 * Layer inheritance is kept by UpdateInheritedLayers, which merges the parent's layers in by name,
 * and InheritanceLayersDiffer decides when the child's list no longer matches the parent's. The
 * class also acts as a container for its layers and as a source of code documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [InspectableClass]
    [DataContract]
    public partial class GMRoom : ResourceBase, IResourceContainer, IProvideText
    {
        private bool mIsDnd = false;
        private float mVolume = 1;
        private ResourceList<GMRView> mViews = new ResourceList<GMRView>();
        private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();
        private GMRoom mParentRoom = null;
        private bool mInheritLayers = false;
        private string mCreationCodeFile = "";
        private bool mInheritCode = false;
        private ResourceList<GMRInstance> mInstanceCreationOrder = new ResourceList<GMRInstance>();
        private bool mInheritCreationOrder = false;
        private GMSequence mSequence = null;
        /// <summary>
        /// Set while UpdateInheritedLayers rebuilds the list, so ShouldBreakLayerInheritance
        /// returns false and the layers setter that the rebuild calls does not treat the rebuild as
        /// an edit that breaks inheritance.
        /// </summary>
        private bool m_updatingInheritedLayers = false;
        
        private GMRoomSettings mRoomSettings = new GMRoomSettings();
        private GMRoomViewSettings mViewSettings = new GMRoomViewSettings();
        private GMRoomPhysicsSettings mPhysicsSettings = new GMRoomPhysicsSettings();

        [DataMember]
        public bool isDnd
        {
            get { return Changeable.GetValue(mIsDnd); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mIsDnd, this, nameof(isDnd), true); }
        }

        [DataMember]
        public float volume
        {
            get { return Changeable.GetValue(mVolume); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mVolume, this, nameof(volume), true); }
        }
        
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink))]
        public GMRoom parentRoom
        {
            get { return Changeable.GetValue(mParentRoom); }
            set
            {
                GMRoom previousInheritedRoom = mParentRoom;
                // True only for a real change of parent made outside project loading or
                // conversion; loading just restores the reference, with no baking of values and no
                // re-inheriting.
                bool currentlyInheriting = (value != mParentRoom) && !ProjectInfo.IsLoading && !ProjectInfo.Converting;
                if (currentlyInheriting && (mParentRoom != null))
                {
                    // RemoveInheritance must run while mParentRoom still holds the old parent,
                    // because each BreakInheritance reads the inherited values through that link
                    // before it is cleared.
                    if (State == ResourceState.Active || State == ResourceState.Destroyed)
                    {
                        //We have to either switch off inheritance or break it before we change parents (as we remove our stuff from it here)
                        RemoveInheritance();
                    }
                }

                this.UpdateResourceReference(value, ref mParentRoom, nameof(parentRoom));
                // With a null parent this does nothing, so the links cleared above stay cleared.
                UpdateInheritance();

                // Moves the layers listener from the previous parent to the new one, so
                // ParentRoomLayersChanged runs when the parent's layers change.
                SetReferencedResourceListener(previousInheritedRoom, mParentRoom, ParentRoomLayersChanged, nameof(layers));

                if (currentlyInheriting && State == ResourceState.Active) //When new room added we want to inherit the layers
                {
                    inheritLayers = false; //setting true first won't call onChange as m_inheritLayers == value (true)
                    // InheritFrom sets inheritLayers back to true, which now differs from the
                    // stored false and so triggers the layer merge.
                    if (mParentRoom != null) InheritFrom(mParentRoom);
                }
            }
        }

        /// <summary>
        /// Acts only while this room is active and inheriting layers. A GMRoom sender means the
        /// parent's top-level list changed. A GMRLayer sender means one parent layer changed, and
        /// only the child layer linked to it is re-synced.
        /// </summary>
        private void ParentRoomLayersChanged(object _sender, string _property)
        {
            if (inheritLayers && IsActive)
            {
                GMRoom sender = _sender as GMRoom;
                if (sender != null)
                {
                    //Are we no longer inheriting all the parent layers - switch off inheritance
                    if (ShouldBreakLayerInheritance())
                    {
                        // Re-runs the merge with the current flag, which is true here, and leaves
                        // each layer's inheritLayerSettings alone, so the local list is brought
                        // back in line with the parent's new list.
                        UpdateInheritedLayers(mInheritLayers, false);
                    }
                }
                else
                {
                    GMRLayer layerSender = _sender as GMRLayer;
                    if (layerSender != null)
                    {
                        GMRLayer childLayer = null;
                        // Walks this room's own layer tree through mLayers for the layer whose
                        // inheritedLayer is the changed parent layer, and the first match ends the
                        // walk.
                        TraverseLayers(_layer => //Traverse just the parent's layers
                        {
                            if (_layer.inheritedLayer == layerSender)
                            {
                                childLayer = _layer;
                                return false; //We want to break the traversal
                            }
                            return true; //We haven't found the childLayer which is a child of this parent layer, so continue traversing the parent layer tree
                        });

                        // Only a child that inherits sub-layers and whose sub-layers no longer
                        // match its source is rebuilt.
                        if (childLayer != null && childLayer.isInheritingSubLayers && childLayer.ShouldBreakLayerInheritance())
                        {
                            childLayer.UpdateInheritedLayers(true, false); //Set the child layers sublayers
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Hands each top-level layer to its own TraverseLayers and stops at the first one that
        /// returns false; as the callback above shows, _func returns false to end the walk early.
        /// </summary>
        internal void TraverseLayers(Func<GMRLayer, bool> _func)
        {
            if (mLayers != null)
            {
                foreach (GMRLayer childLayer in mLayers)
                {
                  if (!childLayer.TraverseLayers(_func)) return;
                }
            }
        }

        [DataMember]
        [Inspectable(DisplayName = "", Category = "RoomProperties_Views", Order = 250, IgnoreDatabinding = true, AllowCoalesce = false, CustomLayout = "Inspector_RoomViewList")]
        public ResourceList<GMRView> views
        {
            get { return Changeable.GetValue(mViews); }
            set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mViews, this, nameof(views), true); }
        }

        [DataMember]
        public ResourceList<GMRLayer> layers
        {
            get { return Changeable.GetValue(mLayers); }
            set
            {
                if (value != null)
                {
                    // Every incoming layer is pointed at this room before the list is stored and
                    // the change is raised.
                    foreach (GMRLayer _layer in value)
                    {
                        _layer.parent = this;
                    }
                }
                    
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mLayers, this, nameof(layers), true);
                if ((ResourceState.Active == State) && inheritLayers) //We need to be active, as during load, for instance, all layers are added to each other and inheritLayers would not be switched off
                {
                    // If the new list breaks the parent pattern, turning inheritLayers off runs
                    // UpdateInheritedLayers(false, true), which unlinks the name-matched layers.
                    if (ShouldBreakLayerInheritance())
                    {
                        inheritLayers = false;
                    }
                }
            }
        }
        
        [DataMember]
        public bool inheritLayers
        {
            get { return Changeable.GetValue(mInheritLayers); }
            set
            {
                bool current = mInheritLayers;
                Changeable.SetValueAndThrowChangeIn(value, ref mInheritLayers, this, nameof(inheritLayers), true);

                // Assigning the same value again does nothing here. The merge is skipped during
                // loading because PostDeserialise runs it.
                if (!ProjectInfo.IsLoading && (mInheritLayers != current))
                {
                    UpdateInheritedLayers(value, true);
                }
            }
        }

        [DataMember]
        public string creationCodeFile
        {
            get
            {
                // With inheritCode on and a parent set, the parent's value is returned, and it may
                // in turn come from its own parent; the local field is ignored in that case.
                return ((inheritCode == false) || (parentRoom == null)) ? Changeable.GetValue(mCreationCodeFile) : parentRoom.creationCodeFile;
            }

            set
            {
                // The value is normalised with ResourceReferencePath before it is stored.
                Changeable.SetValueAndThrowChangeIn(FileIO.ResourceReferencePath(value), ref mCreationCodeFile, this, nameof(creationCodeFile), true);
            }
        }

        [DataMember]
        [Inspectable(DisplayName = "", Category = "RoomProperties_Settings", Order = 150, IgnoreDatabinding = true, AllowNullInCollection = false, CustomLayout = "Inspector_RoomCCButton", AllowCoalesce = false)]
        public bool inheritCode
        {
            get { return Changeable.GetValue(mInheritCode); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mInheritCode, this, nameof(inheritCode), true); }
        }
        
        IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
        {
            get
            {
                // The capacity is only an estimate, one room-code link plus one per creation-order
                // entry; the loop adds links for instances from the whole layer tree that have
                // creation code.
                List<DocumentLink> links = new List<DocumentLink>(1 + instanceCreationOrder.Count)
                {
                    new DocumentLink(this, FileIO.ResourceReferencePath(FileIO.PathCombine(GetDirectory(), GetCreationCodePath())), 
                        "DocumentWindow2_Title_RoomCreationCode", null, isDnd, 
                        "[\"asset_type_icon_font\", \"AT_icon_room\"]")
                };

                foreach (GMRInstance _inst in AllInstances())
                {
                    if (_inst.hasCreationCode)
                    {
                        string path = FileIO.ResourceReferencePath(FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(_inst)));
                        // The title joins the object and instance names, for example obj_a :
                        // inst_1; a missing object gives " : inst_1", since null concatenates as
                        // empty.
                        links.Add(new DocumentLink(_inst, path, 
                            "DocumentWindow2_Title_RoomInstanceCreationCode", _inst.ObjectResource?.name + " : " + _inst.name,
                            _inst.isDnd, "[\"asset_type_icon_font\", \"AT_icon_objects\"]"));
                    }
                }

                return links;
            }
        }

        string IProvideText.CreateNewDocumentCommand => "gmroom_create_new_document";
        string IProvideText.DeleteDocumentCommand => "gmroom_delete_document";
        string IProvideText.DocumentContextMenuCommand => null;
        string IProvideText.DocumentLinksSourceProperty => nameof(instanceCreationOrder);
        
        [DataMember]
        [UndoDisable]
        [CanInherit]
        [JsonConverter(typeof(ResourceLinkListConverter<GMRInstance>))]
        [GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
        public ResourceList<GMRInstance> instanceCreationOrder
        {
            get { return Changeable.GetValue(mInstanceCreationOrder); }
            set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mInstanceCreationOrder, this, nameof(instanceCreationOrder), true); }
        }

        [DataMember]
        public bool inheritCreationOrder
        {
            get { return Changeable.GetValue(mInheritCreationOrder); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mInheritCreationOrder, this, nameof(inheritCreationOrder), true); }
        }

        [DataMember]
        [InspectableIgnore]
        [CanInherit]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink))]
        public GMSequence sequenceId
        {
            get { return Changeable.GetValue(mSequence); }
            set
            {
                this.UpdateResourceReference(value, ref mSequence, nameof(sequenceId));
            }
        }

        [DataMember]
        public GMRoomSettings roomSettings
        {
            get { return Changeable.GetValue(mRoomSettings); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mRoomSettings, this, nameof(roomSettings), true); }
        }

        [DataMember]
        public GMRoomViewSettings viewSettings
        {
            get { return Changeable.GetValue(mViewSettings); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mViewSettings, this, nameof(viewSettings), true); }
        }
        
        [DataMember]
        public GMRoomPhysicsSettings physicsSettings
        {
            get { return Changeable.GetValue(mPhysicsSettings); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsSettings, this, nameof(physicsSettings), true); }
        }
        /// <summary>
        /// True only for the duration of InheritFrom.
        /// </summary>
        public bool ProcessingInheritFrom { get; private set; }
        
        /// <summary>
        /// Makes this room inherit everything from _parentRoom. inheritLayers is set before the
        /// layer loop so that layers the merge copies from the parent also get InheritAll. Setting
        /// the physics flag copies the parent's values at once.
        /// </summary>
        private void InheritFrom(GMRoom _parentRoom)
        {
            GMRoom parentRoom = _parentRoom;
            if (parentRoom == null) return;
            ProcessingInheritFrom = true;
            inheritCode = true;
            inheritCreationOrder = true;
            inheritLayers = true;
            UpdateInheritance();
            foreach (GMRLayer l in layers) l.InheritAll(true);
            foreach (GMRView v in views) v.inherit = true;
            roomSettings.inheritRoomSettings = true;
            viewSettings.inheritViewSettings = true;
            physicsSettings.inheritPhysicsSettings = true;
            ProcessingInheritFrom = false;
        }

        /// <summary>
        /// Merges the parent's layers into this room by name. Example: parent [A, B] and child [X,
        /// A]. A is matched and linked, B is copied in as B', and the local X goes in front, giving
        /// [X, A, B']. With _inherit false, matched layers are unlinked and parent-only layers are
        /// not copied. _inheritLayerSettings controls whether each layer's inheritLayerSettings
        /// flag is also written.
        /// </summary>
        private void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
        {
            GMRoom parentRoom = this.parentRoom;
            if (parentRoom == null) return;
            m_updatingInheritedLayers = true;


            ResourceList<GMRLayer> newLayers = new ResourceList<GMRLayer>();

            //Get parentRoom layers
            ResourceList<GMRLayer> layersInherit = new ResourceList<GMRLayer>(parentRoom.layers.ToList());

            //Get the target room layers
            ResourceList<GMRLayer> layersRemaining = new ResourceList<GMRLayer>(layers.ToList());

            //Now parse the layers and adjust the inheritance relationship for existing layers, or recreate the room/instance layers
            foreach (GMRLayer iLayer in layersInherit)
            {
                // Matching uses the first layer of that name, so a second local layer of the same
                // name stays in layersRemaining and becomes a local layer.
                GMRLayer existingLayer = layersRemaining.Find(_x => _x.name == iLayer.name);
                if (existingLayer != null)
                {
                    existingLayer.inheritedLayer = _inherit ? iLayer : null;
                    if (_inheritLayerSettings) existingLayer.inheritLayerSettings = _inherit;
                    layersRemaining.Remove(existingLayer);

                    // Layers that inherit sub-layers run the same merge one level down.
                    if (existingLayer.inheritSubLayers) existingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                }
                else
                {
                    // Parent layers are not copied in when inheritance is off
                    if (!_inherit)
                        continue;
                    // A parent layer with no local counterpart is duplicated into this room and
                    // linked back to its source.
                    existingLayer = iLayer.Duplicate(true) as GMRLayer;
                    existingLayer.name = iLayer.name;
                    existingLayer.parent = this;
                    existingLayer.inheritedLayer = iLayer;
                    existingLayer.OwnerRoom = this;
                    existingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings); //inheritAll as false should clear any asset layers or instance layers
                    // During loading this is skipped because the room's PostDeserialise calls
                    // PostDeserialise on every layer after the merge.
                    if (!ProjectInfo.IsLoading)
                    {
                        existingLayer.PostDeserialise(project); //Didn't get called with Duplicate
                        existingLayer.inheritLayerSettings = _inherit;
                    }
                }

                newLayers.Add(existingLayer);
            }

            //Now add the remaining local layers on the front, keeping their current order
            for (int c = layersRemaining.Count - 1; c >= 0; c--)
            {
                // Walking backwards while inserting at index 0 keeps the local layers in their old
                // relative order, ahead of the inherited block that InheritanceLayersDiffer
                // expects at the end.
                GMRLayer layer = layersRemaining[c];
                layer.inheritLayerSettings = false;
                newLayers.Insert(0, layer);
            }

            // This goes through the layers setter and raises the change, and because the flag is
            // still set the setter's break check returns false.
            layers = newLayers;
            m_updatingInheritedLayers = false;
        }

        //No need for _parentRoom as it's passed by ParentRoomLayersChange-> Where we set the event listener for this method we set parentRoom.layers
        //So we can only be using the children's parentRoom, so whatever we are currently set as
        internal bool ShouldBreakLayerInheritance()
        {
            if (m_updatingInheritedLayers) return false; //Don't switch off inheritance when we are updating the inheritance, it is performed programatically
            GMRoom parentRoom = this.parentRoom;
            if (parentRoom == null) return false;
            return InheritanceLayersDiffer(parentRoom.layers, layers);
        }

        /// <summary>
        /// Matches only if all local layers come first, followed by a block of inherited layers
        /// that is exactly as long as the parent's list and in the parent's order. Example with
        /// parent [P1, P2]: child [L, C1→P1, C2→P2] gives offset 1, length 2, all positions match,
        /// so false. Child [C1→P1, L, C2→P2] gives a length of 3 against 2, so true. A parent with
        /// no layers and a child with only local layers gives false.
        /// </summary>
        internal static bool InheritanceLayersDiffer(ResourceList<GMRLayer> _parentLayers, ResourceList<GMRLayer> _childLayers)
        {
            int childCount = _childLayers.Count;
            int parentCount = _parentLayers.Count;

            //If we have any inherited layer before a local layer, always switch off inheritance - You cant add new layers
            //after the parent was added e.g. newchildLayer, parentLayer, [childPrivateLayer] then childInheritedLayer -> Break Inheritance
            int offsetCount = -1;
            for (int l = 0; l < childCount; l++)
            {
                GMRLayer childLayer = _childLayers[l];
                if (childLayer.inheritedLayer == null)
                {
                    if (offsetCount >= 0) return true; //A local layer exists after an inherited layer, so break inheritance
                }
                else
                {
                    if (offsetCount < 0)
                    {
                        offsetCount = l;
                        // The first inherited layer fixes the offset, and the layers from there to
                        // the end must match the parent's count.
                        if (parentCount != (childCount - offsetCount))
                        {
                            return true;
                        }
                    }

                    int parentIndex = l - offsetCount;
                    // Each inherited layer must point at the parent layer in the same position of
                    // the block.
                    if ((parentIndex >= 0) && (parentIndex < _parentLayers.Count) && (_parentLayers[parentIndex] != childLayer.inheritedLayer))
                    {
                        return true;
                    }
                }
            }

            if ((offsetCount < 0) && (parentCount > 0)) return true; //No inherited layers although the parent has layers

            return false;
        }

        public override string GetPath(string _name = null)
        {
            // A null _name falls back to the room's name and then to empty, so a room with no name
            // gives just ".yy".
            return (_name ?? name ?? string.Empty) + ".yy";
        }

        public override string GetDirectory(string _name = null)
        {
            // For example, a room named rm_start gives rooms joined with rm_start by
            // FileIO.PathCombine.
            return FileIO.PathCombine("rooms", _name ?? name ?? string.Empty);
        }

        public string GetCreationCodePath(string _name = null)
        {
            // While code is inherited, the name comes from the end of the parent chain, which
            // returns RoomCreationCode.gml; callers join it to this room's own directory.
            if (inheritCode && parentRoom != null)
            {
                return parentRoom?.GetCreationCodePath(_name);
            }
            return "RoomCreationCode.gml";
        }

        public string GetInstanceCreationCodePath(GMRInstance _inst, string _roomName = null)
        {
            if (inheritCode && parentRoom != null)
            {
                // Follows the parent chain the same way and ends in the instance's own
                // GetCodePath.
                return parentRoom?.GetInstanceCreationCodePath(_inst, _roomName);
            }
            return _inst.GetCodePath();
        }

        public override List<string> GetAllFilePaths()
        {
            List<string> files = new List<string> { path }; //The *.yy asset file
            // creationCodeFile may come from the parent when code is inherited; a blank value
            // leaves the room code file out of the list.
            if (!string.IsNullOrWhiteSpace(creationCodeFile))
            {
                files.Add(FileIO.PathCombine(GetDirectory(), GetCreationCodePath()));
            }

            // Instance files are taken from the creation-order field itself, not from the layer
            // tree that DocumentLinks walks.
            foreach (GMRInstance _inst in mInstanceCreationOrder)
            {
                if (_inst.hasCreationCode)
                {
                    files.Add(FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(_inst)));
                }
            }
            
            return files;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // The merge runs before the layer loop so that the layers it copies in are also given
            // parent, owner and PostDeserialise below. false keeps each layer's settings flag as
            // it was loaded.
            if (inheritLayers)
            {
                UpdateInheritedLayers(inheritLayers, false);
            }
            
            foreach (GMRLayer layer in layers)
            {
                layer.parent = this;
                layer.OwnerRoom = this;
                layer.PostDeserialise(_project);
            }
            
            // Settings and views are linked to the parent only after the layers are ready, and
            // then stale references are dropped.
            UpdateInheritance();
            RemoveBadReferences();
        }

        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // Post-duplicate work is held back so the copy can be renamed first.
            ResourceBase _res = base.Duplicate(true);
            GMRoom _duplicate = _res as GMRoom;
            GMProject res = project;
            IEnumerable<GMRInstance> instances = _duplicate.AllInstances();
            // Each copied asset and instance gets a name that is free in the project. For example,
            // inst_a tries inst_a_1 and then further numbered suffixes until FindResourceByName
            // returns null.
            foreach (GMRItem obj in _duplicate.AllAssets().Concat(instances)) //Must rename instances after assets as they will not have changed names
            {
                int i = 1;
                string baseName = $"{obj.name}_";
                string newName = $"{baseName}{i}";
                // Without a project the lookup gives null, so the first candidate is taken.
                while (res?.FindResourceByName(newName) != null)
                {
                    newName = $"{baseName}{i++}";
                }

                obj.name = newName;
            }
            
            if (!_deferPostDuplicate)
            {
                // This runs only when the caller did not ask to defer it.
                _res.PostDuplicate(this);
            }
            
            return _res;
        }

        public IEnumerable<GMRInstance> AllInstances()
        {
            // AllLayers is evaluated at the call, while the instances are read lazily when the
            // result is enumerated.
            return AllLayers().Select(_layer => _layer as GMRInstanceLayer).Where(_layer => _layer != null).SelectMany(_layer => _layer.instances);
        }

        public IEnumerable<GMRItem> AllAssets()
        {
            return AllLayers().Select(_layer => _layer as GMRAssetLayer).Where(_layer => _layer != null).SelectMany(_layer => _layer.assets);
        }

        public List<GMRLayer> AllLayers()
        {
            return RetrieveAllSubLayers(layers);
        }

        /// <summary>
        /// Flattens the tree in pre-order, with each layer before its sub-layers; for example
        /// [A[A1], B] gives A, A1, B.
        /// </summary>
        private static List<GMRLayer> RetrieveAllSubLayers(IReadOnlyList<GMRLayer> _layers)
        {
            List<GMRLayer> allLocalLayers = new List<GMRLayer>();

            foreach (GMRLayer l in _layers)
            {
                allLocalLayers.Add(l);
                allLocalLayers.AddRange(RetrieveAllSubLayers(l.layers));
            }

            return allLocalLayers;
        }

        #region IChangeable Overrides

        /// <summary>
        /// Sets the Owner chain that Throw_Change and undo calls climb: the settings and both lists
        /// belong to the room, and each view belongs to the views list.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (roomSettings != null) roomSettings.Owner = this;
            if (viewSettings != null) viewSettings.Owner = this;
            if (physicsSettings != null) physicsSettings.Owner = this;
            
            if (layers != null)
            {
                layers.Owner = this;
                //Layers set themselves as the owner on PostDeserialise
            }
            
            if (views != null)
            {
                views.Owner = this;
                foreach(GMRView view in views) view.Owner = views;
            }

            if (instanceCreationOrder != null) instanceCreationOrder.Owner = this;
        }

        #endregion

        #region Inheritance

        private void UpdateInheritance()
        {
            if (parentRoom != null)
            {
                roomSettings.inheritedRoom = parentRoom;
                viewSettings.inheritedRoom = parentRoom;
                physicsSettings.inheritedRoom = parentRoom;
                
                // Views are paired with the parent's views by index, so the parent needs at least
                // as many views as this room.
                for (int v = 0; v < views.Count; v++)
                {
                    views[v].inheritedSettings = parentRoom.views[v];
                }
            }
        }

        /// <summary>
        /// Each BreakInheritance runs before its link is cleared, because it copies the inherited
        /// values through that link. inheritLayers is left unchanged here.
        /// </summary>
        private void RemoveInheritance()
        {
            //If we are breaking the chain then we want to save off any inherited values into this room
            roomSettings.BreakInheritance();
            roomSettings.inheritedRoom = null;
            viewSettings.BreakInheritance();
            viewSettings.inheritedRoom = null;
            physicsSettings.BreakInheritance();
            physicsSettings.inheritedRoom = null;

            for (int v = 0; v < views.Count; v++)
            {
                views[v].BreakInheritance();
                views[v].inheritedSettings = null;
            }

            foreach (GMRLayer l in layers)
            {
                // Each layer drops its own inheritance in turn.
                l.RemoveInheritance();
            }
            
            inheritCode = false;
            inheritCreationOrder = false;
        }
        #endregion

        #region IResourceContainer

        public override void Delete()
        {
            // The room is deleted first and then each top-level layer.
            base.Delete();
            foreach (GMRLayer layer in layers)
            {
                layer.Delete();
            }
        }

        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Lists the top-level layers, each followed, when recursive, by that layer's own resources
        /// in unsorted order; _sort runs once over the whole list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new List<ResourceBase>();
            foreach (GMRLayer layer in layers)
            {
                resources.Add(layer);
                if (_recursive)
                {
                    resources.AddRange(layer.GetResources(ContainerSorting.None, _recursive));
                }
            }
            return _sort(resources);
        }

        public bool AddResource(ResourceBase _res)
        {
            if (_res == this) return false;
            // The room itself and anything already parented here are rejected.
            if (_res.parent == this) return false;

            GMRLayer layer = _res as GMRLayer;
            if (layer != null)
            {
                // While loading, the Contains check is skipped, so the same layer can be added
                // again.
                if (ProjectInfo.IsLoading || !layers.Contains(layer))
                {
                    layers.Add(layer);
                    return true;
                }
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            GMRLayer layer = _res as GMRLayer;
            // Only layers can be removed; any other resource gives false.
            return layer != null && layers.Remove(layer);
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A non-blank path must equal this room's hosted file path, while a blank path matches
            // any.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            foreach (GMRLayer layer in layers)
            {
                if (_resourceName == layer.name)
                {
                    _res = layer;
                    return true;
                }

                // The search is depth-first: a layer's subtree is searched before the next
                // top-level layer's name is compared.
                if (_recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                {
                    return true;
                }
            }

            _res = null;
            return false;
        }

        #endregion
    }
}
