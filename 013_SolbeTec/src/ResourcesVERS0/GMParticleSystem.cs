using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    [InspectableClass]
    public class GMParticleSystem :
        ResourceBase,
        IResourceContainer,
        ICanvasSettings
    {
        public const string PresetAppliedEvent = "PresetApplied";

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("particles", _name ?? name ?? string.Empty);
        }

        #region 'Root' Properties

        private int mOriginX;

        [DataMember]
        [Inspectable("Inspector_Origin",
            FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties",
            Order = 10)]
        public int xorigin
        {
            get { return Changeable.GetValue(mOriginX); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mOriginX, this, nameof(xorigin), true); }
        }

        private int mOriginY;

        [DataMember]
        [Inspectable("Inspector_Origin",
            FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties",
            Order = 20)]
        public int yorigin
        {
            get { return Changeable.GetValue(mOriginY); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mOriginY, this, nameof(yorigin), true); }
        }

        private ePSysDrawOrder mDrawOrder;

        [DataMember]
        [Inspectable("PSys_DrawOrder",
            Category = "Inspector_Category_Properties",
            Order = 30)]
        public ePSysDrawOrder drawOrder
        {
            get { return Changeable.GetValue(mDrawOrder); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mDrawOrder, this, nameof(drawOrder), true); }
        }

        #endregion

        #region Emitter Properties

        private ResourceList<GMPSEmitter> mEmitters = new ResourceList<GMPSEmitter>();

        [DataMember]
        public ResourceList<GMPSEmitter> emitters
        {
            get { return this.GetValue(mEmitters, nameof(emitters)); }
            set { this.SetValueAndAlwaysThrowChange(value, ref mEmitters, nameof(emitters)); }
        }

        #endregion

        #region Canvas Settings Properties (ICanvasSettings implementation)

        private bool mShowBackdrop = true;

        [DataMember]
        [Inspectable("SequenceCanvas_BackdropEnabled",
            CustomLayout = "Inspector_Boolean_FW",
            Category = "Inspector_Category_CanvasFrame",
            Order = 40)]
        public bool showBackdrop
        {
            get { return this.GetValue(mShowBackdrop, nameof(showBackdrop)); }
            set { this.SetValueAndThrowChange(value, ref mShowBackdrop, nameof(showBackdrop)); }
        }

        private bool mShowBackdropImage = false;

        [DataMember]
        [Inspectable("SequenceCanvas_BackdropImageRefEnabled",
            CustomLayout = "Inspector_Boolean_FW",
            Category = "Inspector_Category_CanvasFrame",
            Order = 90)]
        public bool showBackdropImage
        {
            get { return this.GetValue(mShowBackdropImage, nameof(showBackdropImage)); }
            set { this.SetValueAndThrowChange(value, ref mShowBackdropImage, nameof(showBackdropImage)); }
        }

        private string mBackdropImagePath = "";

        [DataMember]
        [Inspectable("Inspector_BackdropImage",
            Category = "Inspector_Category_CanvasFrame",
            CustomLayout = "Inspector_ImageFileBrowser",
            Order = 100)]
        public string backdropImagePath
        {
            get { return this.GetValue(mBackdropImagePath, nameof(backdropImagePath)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropImagePath, nameof(backdropImagePath)); }
        }

        private float mBackdropImageOpacity = 0.5f;

        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_Opacity",
            Category = "Inspector_Category_CanvasFrame",
            MinRange = 0.0f, MaxRange = 1.0f, StepIncrement = 0.1f,
            Order = 110)]
        public float backdropImageOpacity
        {
            get { return this.GetValue(mBackdropImageOpacity, nameof(backdropImageOpacity)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropImageOpacity, nameof(backdropImageOpacity)); }
        }

        private int mBackdropWidth = 1366;

        [DataMember]
        [InspectableLowerBound(
            FieldName = "Inspector_Field_Width",
            LocalisedName = "Inspector_BackdropSize",
            Category = "Inspector_Category_CanvasFrame",
            LowerBound = 1, AutoExpand = true,
            Order = 50)]
        public int backdropWidth
        {
            get { return this.GetValue(mBackdropWidth, nameof(backdropWidth)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropWidth, nameof(backdropWidth)); }
        }

        private int mBackdropHeight = 768;

        [DataMember]
        [InspectableLowerBound(
            FieldName = "Inspector_Field_Height",
            LocalisedName = "Inspector_BackdropSize",
            Category = "Inspector_Category_CanvasFrame",
            LowerBound = 1, AutoExpand = true,
            Order = 60)]
        public int backdropHeight
        {
            get { return this.GetValue(mBackdropHeight, nameof(backdropHeight)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropHeight, nameof(backdropHeight)); }
        }

        private float mBackdropXOffset = 0;

        [DataMember]
        [Inspectable("Inspector_Offset",
            FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_CanvasFrame",
            Order = 120)]
        public float backdropXOffset
        {
            get { return this.GetValue(mBackdropXOffset, nameof(backdropXOffset)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropXOffset, nameof(backdropXOffset)); }
        }

        private float mBackdropYOffset = 0;

        [DataMember]
        [Inspectable("Inspector_Offset",
            FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_CanvasFrame",
            Order = 130)]
        public float backdropYOffset
        {
            get { return this.GetValue(mBackdropYOffset, nameof(backdropYOffset)); }
            set { this.SetValueAndThrowChange(value, ref mBackdropYOffset, nameof(backdropYOffset)); }
        }

        #endregion

        #region Serialisation

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Entries can be null after deserialisation; they are stripped back to front so
            // RemoveAt does not shift indices still to be visited. This runs before the loop
            // below, so that loop sees only emitters.
            if (mEmitters.Any((GMPSEmitter _em) => (_em == null)))
            {
                for (int i = mEmitters.Count - 1; i >= 0; --i)
                {
                    if (mEmitters[i] == null)
                        mEmitters.RemoveAt(i);
                }
            }

            // Post deserialise emitters
            foreach (GMPSEmitter emitter in mEmitters)
            {
                emitter.parent = this;
                emitter.PostDeserialise(_project);
            }

            // Runs after the emitters have their parent set and are post-deserialised, so link
            // checks see fully restored emitters.
            RemoveBadReferences(); // In case of bad library links
        }

        protected override void SetIChangeableOwners()
        {
            // Setup owner for emitter list
            if (emitters != null)
                emitters.Owner = this;
        }

        #endregion Serialisation

        #region Emitters Hierarchy

        /// <summary>
        /// Creates a new instance of <see cref="GMPSEmitter"/> and adds it to this <see cref="GMParticleSystem"/>'s
        /// list of emitters.
        /// </summary>
        /// <param name="_name">Name for the new emitter.</param>
        /// <param name="_insertIndex">Index at which the new emitter will be inserted at within
        /// <see cref="emitters"/> list.</param>
        /// <returns><see cref="GMPSEmitter"/> instance.</returns>
        public GMPSEmitter AddEmitter(string _name, int _insertIndex)
        {
            GMPSEmitter emitter = new GMPSEmitter();
            emitter.name = _name;
            emitter.parent = this;

            // Clamps the index into [0, Count], so any out-of-range value appends or prepends
            // instead of throwing. Example: with 3 emitters, 7 becomes 3 and -2 becomes 0.
            _insertIndex = Math.Min(_insertIndex, emitters.Count);
            _insertIndex = Math.Max(_insertIndex, 0);

            emitters.Insert(_insertIndex, emitter);
            // Raised with undo suppressed; undo does not record adding the emitter.
            Throw_Change(nameof(emitters), null, true); // suppress undo

            return emitter;
        }

        /// <summary>
        /// Adds the provided <see cref="GMPSEmitter"/> to this <see cref="GMParticleSystem"/>'s
        /// list of emitters.
        /// </summary>
        /// <param name="_emitter">Emitter instance to add.</param>
        /// <param name="_insertIndex">Index at which the provided will be inserted at within
        /// <see cref="emitters"/> list.</param>
        /// <returns><see langword="true"/> if successful, otherwise <see langword="false"/></returns>
        public bool AddEmitter(GMPSEmitter _emitter, int _insertIndex)
        {
            // An emitter with no name is refused. Emitters are looked up by name in GetResource
            // and LinkEmitter.
            if (string.IsNullOrEmpty(_emitter.name))
                return false;

            _emitter.parent = this;

            // Same clamping as the other overload: the index ends up in [0, Count].
            _insertIndex = Math.Min(_insertIndex, emitters.Count);
            _insertIndex = Math.Max(_insertIndex, 0);

            emitters.Insert(_insertIndex, _emitter);
            Throw_Change(nameof(emitters), null, true); // suppress undo
            return true;
        }


        /// <summary>
        /// Removes the provided <see cref="GMPSEmitter"/> from this <see cref="GMParticleSystem"/>'s
        /// list of emitters.
        /// </summary>
        /// <param name="_emitter">Emitter instance to be removed.</param>
        /// <param name="_delete">If <see langword="true"/>, emitter will be cleaned up and released
        /// for garbage collection.</param>
        /// <returns><see langword="true"/> if successful, otherwise <see langword="false"/></returns>
        public bool RemoveEmitter(GMPSEmitter _emitter, bool _delete = true)
        {
            // Nothing is deleted or raised when the emitter is not in the list.
            if (!emitters.Remove(_emitter))
                return false;

            // Pass false when the emitter will be reinserted elsewhere and must stay usable.
            if (_delete)
                _emitter.Delete();

            Throw_Change(nameof(emitters), null, true); // suppress undo
            return true;
        }

        /// <summary>
        /// Changes the provided emitter to a linked emitter which means that it will be linked to a 'preset' library
        /// emitter.<br/>
        /// If library emitter for the provided preset name does not exist, a copy of the provided emitter will be made,
        /// renamed to the preset name and added to the library.
        /// </summary>
        /// <param name="_emitter">Emitter to be changed to a linked one.</param>
        /// <param name="_presetName">Name of preset to link this emitter to.</param>
        /// <returns><see langword="true"/> if successful, otherwise <see langword="false"/></returns>
        public bool LinkEmitter(GMPSEmitter _emitter, string _presetName)
        {
            if (_emitter == null)
                return false;

            // Make sure it's not already a linked emitter
            if (_emitter.IsLinkedEmitter)
                return false;

            // Setting preset on a different
            // project emitter instance?
            if (_emitter.parent != this)
                return false;

            // The library is searched by exact name; an existing preset with that name is
            // overwritten with this emitter's settings, not replaced.
            GMProject proj = project;

            GMPSEmitter libraryEmitter = proj.LibraryEmitters.Find((GMPSEmitter _em) => (_em.name == _presetName));
            // Undo stays suppressed for the whole link, including the library copy, and is cleared
            // after the try block even when an exception is caught.
            ProjectInfo.Current.UndoSuppressed = true;

            try
            {
                // Do we need to make a new one ?
                if (libraryEmitter != null)
                    libraryEmitter.CopyFrom(_emitter);
                else
                {
                    // Clone emitter
                    libraryEmitter = _emitter.Duplicate() as GMPSEmitter;
                    libraryEmitter.name = _presetName;

                    // The clone is registered with the project and its storage before
                    // PostDeserialise, so it is hosted before it is treated as loaded.
                    proj.AddResource(libraryEmitter);
                    proj.AddResourceToStorage(libraryEmitter, true);
                    libraryEmitter.PostDeserialise(proj);
                }

                // The emitter takes the preset's name and drops any built-in preset name, since it
                // now follows the library emitter.
                _emitter.linkedEmitter = libraryEmitter;
                _emitter.name = _presetName;
                _emitter.GMPresetName = null;
            }
            catch (Exception ex)
            {
                // A failure is only reported; the method still returns true, and the emitter may
                // be left partly linked.
                MessageIO.ShowDebugInfo("GMParticleSystem.LinkEmitter exception: " + ex.Message);
            }

            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }

        public bool UnlinkEmitter(GMPSEmitter _emitter)
        {
            if (_emitter == null)
                return false;

            // Setting preset on a different
            // project emitter instance?
            if (_emitter.parent != this)
                return false;

            // Make sure it's a linked emitter
            if (_emitter.linkedEmitter == null)
                return false;

            ProjectInfo.Current.UndoSuppressed = true;

            // Unlink by copy
            GMPSEmitter libraryEmitter = _emitter.linkedEmitter;
            // The link is cleared before the copy so CopyFrom works on an unlinked emitter and the
            // emitter keeps its own copy of the library settings.
            _emitter.linkedEmitter = null;
            _emitter.CopyFrom(libraryEmitter, true);

            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }

        /// <summary>
        /// Copies _presetEmitter over the _destEmitter and sets <c>_destEmitter.name</c> to
        /// <c>_presetEmitter.name</c>. <br/>
        /// <c>_destEmitter</c> is linked to <c>_presetEmitter</c> only if <c>_presetEmitter</c> is in the
        /// project library.
        /// </summary>
        /// <param name="_destEmitter">Emitter to be overwritten.</param>
        /// <param name="_presetEmitter">Emitter to be copied over the <c>_destEmitter</c>.</param>
        public bool ApplyPresetEmitter(GMPSEmitter _destEmitter, GMPSEmitter _presetEmitter)
        {
            if (_destEmitter == null || _presetEmitter == null)
                return false;

            // Setting preset on a different
            // project emitter instance?
            if (_destEmitter.parent != this)
                return false;

            ProjectInfo.Current.UndoSuppressed = true;

            _destEmitter.CopyFrom(_presetEmitter);

            // A link is made only when the preset is owned by the project library; other presets
            // are copied without a link.
            if (_presetEmitter.parent == ProjectInfo.Current)
                _destEmitter.linkedEmitter = _presetEmitter;

            // A built-in preset keeps its name in GMPresetName; any other preset clears it.
            _destEmitter.GMPresetName = _presetEmitter.IsGMPreset ? _presetEmitter.name : null;
            _destEmitter.name = _presetEmitter.name;

            // Raised with undo not suppressed, unlike the emitter list changes, so listeners see
            // the apply as its own event.
            Throw_Change(PresetAppliedEvent, null, false);

            ProjectInfo.Current.UndoSuppressed = false;
            return true;
        }


        /// <summary>
        /// Reorder emitters to match the provided list.
        /// </summary>
        /// <param name="_newOrder">A list containing the same set of emitters in the desired order.</param>
        public bool ReorderEmitters(List<GMPSEmitter> _newOrder)
        {
            // Make sure the lists contain identical sets of emitters:
            HashSet<GMPSEmitter> newEmitterSet = new HashSet<GMPSEmitter>(_newOrder);

            // SetEquals ignores order and duplicates, so the counts are compared too; a list that
            // repeats an emitter is refused.
            if (_newOrder.Count != mEmitters.Count || !newEmitterSet.SetEquals(this.emitters))
                return false;

            // Reorder list:
            for (int i = 0; i < mEmitters.Count; ++i)
                mEmitters[i] = _newOrder[i];

            Throw_Change ("emitters", null, true); // suppress undo
            return true;
        }

        #endregion

        #region Others

        /// <summary>
        /// Starts from the origin, so the bounds always include it even with no emitters. Each
        /// emitter widens the box.
        /// </summary>
        public void GetBounds(out float x0, out float y0,
                              out float x1, out float y1,
                              float _minSize = 0)
        {
            float l, t, r, b;

            x0 = x1 = xorigin;
            y0 = y1 = yorigin;

            foreach (GMPSEmitter emitter in this.emitters)
            {
                emitter.GetBounds(out l, out t, out r, out b);
                x0 = Math.Min(x0, l);
                y0 = Math.Min(y0, t);
                x1 = Math.Max(x1, r);
                y1 = Math.Max(y1, b);
            }

            // Each axis shorter than _minSize is grown evenly about its centre. Example: x0=10,
            // x1=30, _minSize=40 gives xDiff=20, so x0=0 and x1=40.
            if (_minSize > 0)
            {
                // Respect min size requirement
                float xDiff = _minSize - (x1 - x0);
                float yDiff = _minSize - (y1 - y0);

                if (xDiff > 0)
                {
                    x0 -= xDiff * 0.5f;
                    x1 += xDiff * 0.5f;
                }

                if (yDiff > 0)
                {
                    y0 -= yDiff * 0.5f;
                    y1 += yDiff * 0.5f;
                }
            }
        }

        #endregion

        #region IResourceContainer Implementation

        /// <summary>
        /// Emitters are exposed as sub-resources, not children, and this container does not accept
        /// adding or removing through AddResource or RemoveResource.
        /// </summary>
        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources(
            ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resourceList = new List<ResourceBase>();

            // Add emitters:
            foreach (GMPSEmitter emitter in mEmitters)
                resourceList.Add(emitter);

            // _sort must not be null; it receives a new list, so it may reorder it without
            // touching mEmitters.
            return _sort(resourceList);
        }

        public bool AddResource(ResourceBase _res)
        {
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            return false;
        }

        /// <summary>
        /// An empty or whitespace path matches any file; otherwise it must equal this resource's
        /// hosted file path.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath,
            bool _recursive, out ResourceBase _res)
        {
            // Wrong file?
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            // Try this resource first:
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            // Find in emitters:
            GMPSEmitter emitter = mEmitters.Find((GMPSEmitter x) => { return x.name == _resourceName; });

            if (emitter != null)
            {
                _res = emitter;
                return true;
            }

            // Not found:
            _res = null;
            return false;
        }

        #endregion
    }

    /// <summary>
    /// An attribute used to denote a property as a parameter to the Property Linker.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkedPropertyAttribute: Attribute
    {
        public LinkedPropertyAttribute()
        {

        }
    }
}
