/*
 * Models a particle system resource made of an origin, a draw order, canvas backdrop settings and
 * an ordered list of emitters, with data-contract serialisation and inspector attributes on most
 * properties. Property setters go through change-notification helpers, so each edit is reported on
 * this resource. The emitter operations change the list and then raise a change. Linking,
 * unlinking and applying a preset switch undo suppression on around their copying. PostDeserialise
 * has to run after loading so that each emitter gets this system as its parent and null entries
 * are dropped. As a resource container it lists its emitters as sub-resources but refuses direct
 * adds and removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    [InspectableClass]
    public class GMParticleSystem : ResourceBase, IResourceContainer, ICanvasSettings
    {
        public const string PresetAppliedEvent = "PresetApplied";

        public override string GetDirectory(string _name = null)
        {
            // Path is "particles" joined with the given name, or else this resource's name, or
            // else an empty segment.
            return FileIO.PathCombine(new string[] { "particles", _name ?? name ?? string.Empty });
        }

        /// <summary>
        /// Backing list of emitters; several methods below loop over this field directly rather
        /// than through the emitters getter.
        /// </summary>
        private ResourceList<GMPSEmitter> mEmitters = new ResourceList<GMPSEmitter>();

        int mOriginX;
        int mOriginY;
        ePSysDrawOrder mDrawOrder;

        [DataMember][Inspectable("Inspector_Origin", FieldName ="Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 10)]
        public int xorigin
        {
            get => Changeable.GetValue(mOriginX);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginX, this);
        }

        [DataMember][Inspectable("Inspector_Origin", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 20)]
        public int yorigin
        {
            get => Changeable.GetValue(mOriginY);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginY, this);
        }

        [DataMember][Inspectable("PSys_DrawOrder", Category = "Inspector_Category_Properties", Order = 30)]
        public ePSysDrawOrder drawOrder
        {
            get => Changeable.GetValue(mDrawOrder);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mDrawOrder, this);
        }

        [DataMember]
        public ResourceList<GMPSEmitter> emitters
        {
            get => GetValue(mEmitters);
            set => SetValueAndAlwaysThrowChange(value, ref mEmitters);
        }

        private bool mShowBackdrop = true;
        [DataMember][Inspectable("SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40)]
        public bool showBackdrop
        {
            get => GetValue<bool>(mShowBackdrop);
            set => SetValueAndThrowChange(value, ref mShowBackdrop);
        }

        bool mShowBackdropImage;
        [DataMember][Inspectable("Inspector_BackdropImage", Category = "Inspector_Category_CanvasFrame", Order = 90)]
        public bool showBackdropImage
        {
            get => GetValue(mShowBackdropImage);
            set => SetValueAndThrowChange(value, ref mShowBackdropImage);
        }

        private string mBackdropImagePath = "";
        [DataMember][Inspectable(Category = "Inspector_Category_CanvasFrame", CustomLayout = "Inspector_ImageFileBrowser", Order = 100)]
        public string backdropImagePath
        {
            get => GetValue<string>(mBackdropImagePath);
            set => SetValueAndThrowChange<string>(value, ref mBackdropImagePath);
        }

        private float mBackdropImageOpacity = 0.5f;
        /// <summary>
        /// The inspector limits opacity to 0 to 1 in steps of 0.1, and a new system starts at 0.5.
        /// </summary>
        [DataMember][InspectableRange(LocalisedName = "Inspector_Opacity", MinRange = 0.0f, MaxRange = 1.0f, StepIncrement = 0.1f, Category = "Inspector_Category_CanvasFrame", Order = 110)]
        public float backdropImageOpacity
        {
            get => GetValue<float>(mBackdropImageOpacity);
            set => SetValueAndThrowChange<float>(value, ref mBackdropImageOpacity);
        }

        /// <summary>
        /// A new system gets a 1366 by 768 backdrop, and the inspector keeps each side at 1 or
        /// more.
        /// </summary>
        private int mBackdropWidth = 1366;
        [DataMember][InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", LowerBound = 1.0f, AutoExpand = true, FieldName = "Inspector_Field_Width", Category = "Inspector_Category_CanvasFrame", Order = 50)]
        public int backdropWidth
        {
            get => GetValue<int>(mBackdropWidth);
            set => SetValueAndThrowChange(value, ref mBackdropWidth);
        }

        private int mBackdropHeight = 768;
        [DataMember][InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", LowerBound = 1.0f, AutoExpand = true, FieldName = "Inspector_Field_Height", Category = "Inspector_Category_CanvasFrame", Order = 60)]
        public int backdropHeight
        {
            get => GetValue<int>(mBackdropHeight);
            set => SetValueAndThrowChange(value, ref mBackdropHeight);
        }

        float mBackdropXOffset;
        [DataMember][Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X", Order = 120)]
        public float backdropXOffset
        {
            get => GetValue<float>(mBackdropXOffset);
            set => SetValueAndThrowChange(value, ref mBackdropXOffset);
        }

        float mBackdropYOffset;
        [DataMember][Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y", Order = 130)]
        public float backdropYOffset
        {
            get => GetValue<float>(mBackdropYOffset);
            set => SetValueAndThrowChange<float>(value, ref mBackdropYOffset);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Null entries are skipped here. Each emitter gets its parent set before its own
            // PostDeserialise, so that call can already reach this system.
            foreach(GMPSEmitter em in mEmitters)
            {
                if(em == null)
                {
                    continue;
                }
                em.parent = this;
                em.PostDeserialise(_project);
            }
            // Nulls are removed only after the loop above, going backwards so RemoveAt never
            // shifts an index that has not been checked yet.
            if(mEmitters.Any(_em => _em == null))
            {
                for(int i = mEmitters.Count - 1; i >= 0; --i)
                {
                    if(mEmitters[i] == null)
                    {
                        mEmitters.RemoveAt(i);
                    }
                }
            }
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            if(emitters!=null)
            {
                emitters.Owner = this;  // The linking allows Engine Changes to pass through
            }
        }

        public GMPSEmitter AddEmitter(string _name, int _insertIndex)
        {
            GMPSEmitter _newEmitter = new GMPSEmitter();
            _newEmitter.name = _name;
            _newEmitter.parent = this;
            // The insert index is clamped into 0..Count. For example, with 3 emitters an index of
            // 7 becomes 3 (append) and -2 becomes 0.
            _insertIndex = Math.Min(_insertIndex, emitters.Count);
            _insertIndex = Math.Max(_insertIndex, 0);
            emitters.Insert(_insertIndex, _newEmitter);
            Throw_Change(nameof(emitters));
            return _newEmitter;
        }

        public bool AddEmitter(GMPSEmitter _emitter,int _insertIndex)
        {
            // An emitter with a null or empty name is refused without touching the list or its
            // parent.
            if(string.IsNullOrEmpty(_emitter.name))
            {
                return false;
            }
            _emitter.parent = this;
            _insertIndex = Math.Min(_insertIndex, emitters.Count);
            _insertIndex = Math.Max(_insertIndex, 0);
            emitters.Insert(_insertIndex, _emitter);
            Throw_Change(nameof(emitters));
            return true;
        }

        public bool RemoveEmitter(GMPSEmitter _emitter, bool _delete = true)
        {
            // Delete and the change event happen only if the emitter was actually in the list.
            // With _delete false the emitter is just detached, and its parent field is left as it
            // was.
            if(emitters.Remove(_emitter))
            {
                if(_delete)
                {
                    _emitter.Delete();
                }
                Throw_Change(nameof(emitters));
                return true;
            }
            return false;
        }

        public bool LinkEmitter(GMPSEmitter _emitter, string _presetName)
        {
            // Refuses null, already-linked emitters, and emitters whose parent is another system.
            if(_emitter==null || _emitter.IsLinkedEmitter || !ReferenceEquals(_emitter.parent,this))
            {
                return false;
            }
            GMProject project = this.project;
            // When a library emitter with this name already exists, it is overwritten with this
            // emitter's settings. Otherwise a duplicate is registered in the project and storage
            // as a new library emitter.
            GMPSEmitter _presetEmitter = project.LibraryEmitters.Find(_em => _em.name == _presetName);
            // Any exception is only shown as debug info and swallowed, so undo is still turned
            // back on and the method returns true even when linking stopped partway.
            ProjectInfo.Current.UndoSuppressed = true;
            try
            {
                if (_presetEmitter != null)
                {
                    _presetEmitter.CopyFrom(_emitter, false);
                }
                else
                {
                    _presetEmitter = _emitter.Duplicate(false) as GMPSEmitter;
                    _presetEmitter.name = _presetName;
                    project.AddResource(_presetEmitter);
                    project.AddResourceToStorage(_presetEmitter, true);
                    _presetEmitter.PostDeserialise(project);
                }
                _emitter.linkedEmitter = _presetEmitter;
                _emitter.name = _presetName;
                // The emitter takes the preset's name and loses any built-in preset name, since it
                // now follows the library emitter.
                _emitter.GMPresetName = null;
            }
            catch(Exception _exc)
            {
                MessageIO.ShowDebugInfo("GMParticleSystem.LinkEmitter exception: " + _exc.Message);
            }
            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }

        public bool UnlinkEmitter(GMPSEmitter _emitter)
        {
            if(_emitter==null || !ReferenceEquals(_emitter.parent, this) || _emitter.linkedEmitter == null)
            {
                return false;
            }
            ProjectInfo.Current.UndoSuppressed = true;
            GMPSEmitter linkedEmitter = _emitter.linkedEmitter;
            // The link is cleared first, then the formerly linked emitter's values are copied into
            // this emitter, so it keeps those settings as its own.
            _emitter.linkedEmitter = null;
            _emitter.CopyFrom(linkedEmitter, true);
            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }

        public bool ApplyPresetEmitter(GMPSEmitter _destEmitter, GMPSEmitter _presetEmitter)
        {
            if(_destEmitter == null || _presetEmitter == null)
            {
                return false;
            }
            if(!ReferenceEquals(_destEmitter.parent,this))
            {
                return false;
            }
            ProjectInfo.Current.UndoSuppressed = true;
            _destEmitter.CopyFrom(_presetEmitter,false);
            // The copy is always made, but a link is set only when the preset's parent is
            // ProjectInfo.Current. Presets owned by anything else are copied without linking.
            if(ReferenceEquals( _presetEmitter.parent,ProjectInfo.Current))
            {
                _destEmitter.linkedEmitter = _presetEmitter;
            }
            // GMPresetName is recorded only for presets that report IsGMPreset, and is cleared for
            // any other preset.
            _destEmitter.GMPresetName = _presetEmitter.IsGMPreset ? _presetEmitter.name : null;
            _destEmitter.name = _presetEmitter.name;
            // Raises PresetAppliedEvent instead of a change on emitters, because the list itself
            // is unchanged.
            Throw_Change(PresetAppliedEvent, null, false);
            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }

        public bool ReorderEmitters(List<GMPSEmitter> _newOrder)
        {
            // The comparison is by set and count, so a list with duplicates or a different length
            // is refused; the loop below then copies by index from _newOrder.
            HashSet<GMPSEmitter> set = new HashSet<GMPSEmitter>(_newOrder);
            if(_newOrder.Count != mEmitters.Count || !set.SetEquals(emitters))
            {
                return false;
            }
            // Entries are assigned in place, so the list instance and its Owner link stay the
            // same.
            for(int i = 0; i < mEmitters.Count; i++)
            {
                mEmitters[i] = _newOrder[i];
            }
            Throw_Change(nameof(emitters));
            return true;
        }

        public void GetBounds(out float x0, out float y0, out float x1, out float y1, float _minSize = 0f)
        {
            // Bounds start at the origin, so the origin is always inside them, even with no
            // emitters.
            x0 = x1 = (float)xorigin;
            y0 = y1 = (float)yorigin;

            float _x0, _y0, _x1, _y1;
            foreach(GMPSEmitter em in emitters)
            {
                em.GetBounds(out _x0,out _y0, out _x1, out _y1);
                x0 = Math.Min(x0, _x0);
                y0 = Math.Min(y0, _y0);
                x1 = Math.Max(x1, _x1);
                y1 = Math.Max(y1, _y1);
            }

            // Each axis is padded separately and evenly to reach _minSize. For example, with width
            // 40 and _minSize 100, x01 is 60, so x0 drops by 30 and x1 rises by 30. An axis
            // already at least _minSize wide is left alone.
            if(_minSize > 0)
            {
                float x01 = _minSize - (x1 - x0);
                float y01 = _minSize - (y1 - y0);
                if(x01 > 0)
                {
                    x0 = x0 - x01 * 0.5f;
                    x1 = x1 + x01 * 0.5f;
                }
                if(y01 > 0)
                {
                    y0 = y0 - y01 * 0.5f;
                    y1 = y1 + y01 * 0.5f;
                }
            }
        }

        /// <summary>
        /// No children, but ContainsSubResources is true, because the emitters are shown as
        /// sub-resources through GetResources.
        /// </summary>
        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // A new list of the emitters is handed to _sort. _recursive is ignored because
            // emitters add no further level here.
            List<ResourceBase> result = new List<ResourceBase> { };
            foreach(GMPSEmitter em in mEmitters)
            {
                result.Add(em);
            }
            return _sort(result);
        }

        /// <summary>
        /// Adding and removing through the container interface always fails. Emitters change only
        /// through AddEmitter and RemoveEmitter.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A non-blank path must match this system's hosted file path, while a blank or
            // whitespace path skips the check.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            // The system's own name is matched first, then the first emitter with that name.
            if(_resourceName == name)
            {
                _res = this;
                return true;
            }
            GMPSEmitter _em = mEmitters.Find(x => x.name == _resourceName);
            if(_em != null)
            {
                _res = _em;
                return true;
            }
            _res = null;
            return false;
        }
    }
}
