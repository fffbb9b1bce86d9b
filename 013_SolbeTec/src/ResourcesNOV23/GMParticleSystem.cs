using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>Resource: ParticleSystem.</summary>
	[DataContract]
	[InspectableClass]
	public class GMParticleSystem : ResourceBase, IResourceContainer, ICanvasSettings
	{
		/// <summary>Event name thrown when a preset is applied to an emitter.</summary>
		public const string PresetAppliedEvent = "PresetApplied";

		/// <summary>
		/// Emitters are owned by this system; PostDeserialise sets each one's parent back to this
		/// object, and the link and preset methods reject emitters whose parent is anything else.
		/// </summary>
		private ResourceList<GMPSEmitter> mEmitters = new ResourceList<GMPSEmitter>();
		private bool mShowBackdrop = true;
		private string mBackdropImagePath = "";
		private float mBackdropImageOpacity = 0.5f;
		private int mBackdropWidth = 1366;
		private int mBackdropHeight = 768;

		/// <summary>
		/// A null argument falls back to the resource's own name, then to an empty string, so the
		/// result is always a path under "particles".
		/// </summary>
		public override string GetDirectory(string _name = null) => FileIO.PathCombine("particles", _name ?? name ?? string.Empty);

		/// <summary>Origin X.</summary>
		[DataMember]
		[Inspectable("Inspector_Origin", Order = 10, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X")]
		public int xorigin
		{
			get => Changeable.GetValue(mOriginX);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginX, this, nameof(xorigin), true);
		}
		private int mOriginX;

		/// <summary>Origin Y.</summary>
		[DataMember]
		[Inspectable("Inspector_Origin", Order = 20, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y")]
		public int yorigin
		{
			get => Changeable.GetValue(mOriginY);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginY, this, nameof(yorigin), true);
		}
		private int mOriginY;

		/// <summary>Draw order.</summary>
		[DataMember]
		[Inspectable("PSys_DrawOrder", Order = 30, Category = "Inspector_Category_Properties")]
		public ePSysDrawOrder drawOrder
		{
			get => Changeable.GetValue(mDrawOrder);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mDrawOrder, this, nameof(drawOrder), true);
		}
		private ePSysDrawOrder mDrawOrder;

		/// <summary>Particle Emitters.</summary>
		[DataMember]
		public ResourceList<GMPSEmitter> emitters
		{
			get => GetValue(mEmitters);
			// Unlike the other setters, this one raises a change even when the same list instance
			// is assigned again.
			set => SetValueAndAlwaysThrowChange(value, ref mEmitters);
		}

		/// <summary>Show backdrop in canvas.</summary>
		[DataMember]
		[Inspectable("SequenceCanvas_BackdropEnabled", Order = 40, Category = "Inspector_Category_CanvasFrame")]
		public bool showBackdrop
		{
			get => GetValue(mShowBackdrop);
			set => SetValueAndThrowChange(value, ref mShowBackdrop);
		}

		/// <summary>Backdrop image visibility.</summary>
		[DataMember]
		[Inspectable("Inspector_BackdropImage", Order = 90, Category = "Inspector_Category_CanvasFrame")]
		public bool showBackdropImage
		{
			get => GetValue(mShowBackdropImage);
			set => SetValueAndThrowChange(value, ref mShowBackdropImage);
		}
		private bool mShowBackdropImage;

		/// <summary>Backdrop image path.</summary>
		[DataMember]
		[Inspectable(CustomLayout = "Inspector_ImageFileBrowser", Order = 100, Category = "Inspector_Category_CanvasFrame")]
		public string backdropImagePath
		{
			get => GetValue(mBackdropImagePath);
			set => SetValueAndThrowChange(value, ref mBackdropImagePath);
		}

		/// <summary>Backdrop image opacity.</summary>
		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_Opacity", Order = 110, Category = "Inspector_Category_CanvasFrame", MinRange = 0.0f, MaxRange = 1.0f, StepIncrement = 0.1f)]
		public float backdropImageOpacity
		{
			get => GetValue(mBackdropImageOpacity);
			set => SetValueAndThrowChange(value, ref mBackdropImageOpacity);
		}

		/// <summary>Backdrop width.</summary>
		[DataMember]
		[InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Order = 50, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Width", AutoExpand = true, LowerBound = 1.0f)]
		public int backdropWidth
		{
			get => GetValue(mBackdropWidth);
			set => SetValueAndThrowChange(value, ref mBackdropWidth);
		}

		/// <summary>Backdrop height.</summary>
		[DataMember]
		[InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Order = 60, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Height", AutoExpand = true, LowerBound = 1.0f)]
		public int backdropHeight
		{
			get => GetValue(mBackdropHeight);
			set => SetValueAndThrowChange(value, ref mBackdropHeight);
		}

		/// <summary>Backdrop X offset.</summary>
		[DataMember]
		[Inspectable("Inspector_Offset", Order = 120, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X")]
		public float backdropXOffset
		{
			get => GetValue(mBackdropXOffset);
			set => SetValueAndThrowChange(value, ref mBackdropXOffset);
		}
		private float mBackdropXOffset;

		/// <summary>Backdrop Y offset.</summary>
		[DataMember]
		[Inspectable("Inspector_Offset", Order = 130, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y")]
		public float backdropYOffset
		{
			get => GetValue(mBackdropYOffset);
			set => SetValueAndThrowChange(value, ref mBackdropYOffset);
		}
		private float mBackdropYOffset;

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Make sure all my emitters have their parent set, and post-deserialise them
			foreach (GMPSEmitter em in mEmitters)
			{
				if (em == null)
					continue;
				// Parent is set before the emitter's own PostDeserialise, so that step already
				// sees its owning system.
				em.parent = this;
				em.PostDeserialise(_project);
			}

			// Drop any null entries from the emitter list
			if (mEmitters.Any(_em => _em == null))
			{
				// Walking backwards keeps the indices still to be visited valid while entries are
				// removed.
				for (int i = mEmitters.Count - 1; i >= 0; --i)
				{
					if (mEmitters[i] == null)
						mEmitters.RemoveAt(i);
				}
			}

			// Runs last, after the emitters are deserialised and the null entries have been
			// dropped.
			RemoveBadReferences();
		}

		/// <summary>Sets flags for <see cref="IChangeable.Owner"/> on all children.</summary>
		protected override void SetIChangeableOwners()
		{
			// The getter is used here, and the list may be null, for example when it was assigned
			// null through the setter.
			if (emitters != null)
				emitters.Owner = this;
		}

		/// <summary>
		/// Adds a new emitter with the specified name to the list of emitters. The emitter is inserted at the specified zero-based index.
		/// </summary>
		/// <param name="_name">The name of the new emitter.</param>
		/// <param name="_insertIndex">The zero-based index at which the emitter should be inserted.</param>
		public GMPSEmitter AddEmitter(string _name, int _insertIndex)
		{
			var emitter = new GMPSEmitter() { name = _name, parent = this };
			// The index is clamped to 0..Count, so with 3 emitters an index of 7 appends at 3 and
			// an index of -2 inserts at 0.
			_insertIndex = Math.Min(_insertIndex, emitters.Count);
			_insertIndex = Math.Max(_insertIndex, 0);

			// Add the prepared emitter to the list
			emitters.Insert(_insertIndex, emitter);
			Throw_Change(nameof(emitters), null);

			return emitter;
		}

		/// <summary>
		/// Adds an existing emitter to the list of emitters, and attaches it to this particle system.
		/// </summary>
		/// <param name="_emitter">The existing emitter.</param>
		/// <param name="_insertIndex">The zero-based index at which the emitter should be inserted.</param>
		public bool AddEmitter(GMPSEmitter _emitter, int _insertIndex)
		{
			// An unnamed emitter is refused before its parent is changed, so a failed call leaves
			// the emitter untouched.
			if (string.IsNullOrEmpty(_emitter.name))
				return false;

			_emitter.parent = this;
			_insertIndex = Math.Min(_insertIndex, emitters.Count);
			_insertIndex = Math.Max(_insertIndex, 0);

			emitters.Insert(_insertIndex, _emitter);
			Throw_Change(nameof(emitters), null);
			return true;
		}

		/// <summary>
		/// Removes the specified emitter from the list of emitters.
		/// </summary>
		/// <param name="_emitter">The emitter.</param>
		/// <param name="_delete">Specifies whether to remove (delete) the emitter from the overall project. Defaults to true.</param>
		public bool RemoveEmitter(GMPSEmitter _emitter, bool _delete = true)
		{
			// The emitter is deleted only when it was actually in this list; on a false return
			// nothing is deleted and no change is raised.
			if (emitters.Remove(_emitter))
			{
				if (_delete)
					_emitter.Delete();
				Throw_Change(nameof(emitters), null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Links one of this particle system's emitters to the library emitter with the given name, creating that library emitter if it does not exist yet.
		/// </summary>
		/// <param name="_emitter">The emitter to link.</param>
		/// <param name="_presetName">The name of the library emitter.</param>
		public bool LinkEmitter(GMPSEmitter _emitter, string _presetName)
		{
			if (_emitter == null)
				return false;

			// If it's already linked, then we return false (linking should only be allowed on unlinked emitters)
			if (_emitter.IsLinkedEmitter)
				return false;

			// We should only link emitters from this particle system
			if (_emitter.parent != this)
				return false;

			// Fetch the project
			GMProject project = this.project;

			// Look for an existing resource with the specified name
			GMPSEmitter resource = project.LibraryEmitters.Find(_em => _em.name == _presetName);

			// The edits below are made with undo suppressed, and suppression is turned off again
			// after the try/catch even when an exception is caught. Note that the method still
			// returns true when an exception was caught.
			ProjectInfo.Current.UndoSuppressed = true;

			try
			{
				// The resource already exists, it's just a linked reference -> copy properties only
				if (resource != null)
					resource.CopyFrom(_emitter, false);

				// The resource doesn't exist, so we clone it, and add it manually
				else
				{
					// With no library emitter of this name yet, a copy of the emitter becomes the
					// new library resource, is registered with the project and its storage, and is
					// then post-deserialised.
					resource = _emitter.Duplicate(false) as GMPSEmitter;
					resource.name = _presetName;

					project.AddResource(resource);
					project.AddResourceToStorage(resource, true);

					resource.PostDeserialise(project);
				}

				// The emitter takes the library name and drops any preset name, so afterwards it
				// is identified by the link alone.
				_emitter.linkedEmitter = resource;
				_emitter.name = _presetName;
				_emitter.GMPresetName = null;
			}
			catch (Exception x)
			{
				MessageIO.ShowDebugInfo("GMParticleSystem.LinkEmitter exception: " + x.Message);
			}

			ProjectInfo.Current.UndoSuppressed = false;
			return true;
		}

		/// <summary>
		/// Decouples one of this particle system's emitters from its linked library emitter, copying the linked properties into it.
		/// </summary>
		/// <param name="_emitter">The emitter to unlink.</param>
		public bool UnlinkEmitter(GMPSEmitter _emitter)
		{
			// The emitter must belong to this system and currently be linked; otherwise nothing
			// changes.
			if (_emitter == null || _emitter.parent != this || _emitter.linkedEmitter == null)
				return false;

			ProjectInfo.Current.UndoSuppressed = true;
			GMPSEmitter linked = _emitter.linkedEmitter;

			// The link is cleared before the copy, so the emitter receives the linked values while
			// no longer being linked.
			_emitter.linkedEmitter = null;
			_emitter.CopyFrom(linked, true);

			ProjectInfo.Current.UndoSuppressed = false;
			return true;
		}

		// Returns false if either emitter is missing or the destination emitter does not belong to this particle system
		public bool ApplyPresetEmitter(GMPSEmitter _destEmitter, GMPSEmitter _presetEmitter)
		{
			if (_destEmitter == null || _presetEmitter == null)
				return false;

			if (_destEmitter.parent != this)
				return false;

			ProjectInfo.Current.UndoSuppressed = true;

			// Copy from the preset to the emitter
			_destEmitter.CopyFrom(_presetEmitter, false);

			// Link only if the preset emitter is a real resource inside the project
			if (_presetEmitter.parent == ProjectInfo.Current)
				_destEmitter.linkedEmitter = _presetEmitter;

			// Set preset or custom name
			_destEmitter.GMPresetName = _presetEmitter.IsGMPreset ? _presetEmitter.name : null;
			// The name is set after the preset name, so both reflect the preset that was applied.
			_destEmitter.name = _presetEmitter.name;

			// This change is raised under the preset-applied event name rather than a property
			// name.
			Throw_Change(PresetAppliedEvent, null, false);
			ProjectInfo.Current.UndoSuppressed = false;
			return true;
		}

		/// <summary>
		/// Reorder this <see cref="GMParticleSystem"/>'s emitters to the listed order. The contents of the list and emitters must match.
		/// </summary>
		/// <param name="_newOrder">List of emitters in the new order.<para/>Must contain the same emitters as the pre-existing <see cref="emitters"/> collection.</param>
		/// <returns>Whether <see cref="emitters"/> was set. If the emitter contents do not match, <see langword="false"/>.</returns>
		public bool ReorderEmitters(List<GMPSEmitter> _newOrder)
		{
			// The check compares sets and counts, so a list with duplicates, such as [A,A,B]
			// against the current emitters {A,B}, is rejected.
			var newSet = new HashSet<GMPSEmitter>(_newOrder);
			if (_newOrder.Count != mEmitters.Count || !newSet.SetEquals(emitters))
				return false;

			// The existing list is filled in place, so its instance and owner stay the same.
			for (int i = 0; i < mEmitters.Count; i++)
				mEmitters[i] = _newOrder[i];

			Throw_Change(nameof(emitters));
			return true;
		}

		/// <summary>
		/// Gets the bounding box of everything in this particle system (including emitter bounding boxes).
		/// </summary>
		/// <param name="x0">Out value of the left-most x-coordinate.</param>
		/// <param name="y0">Out value of the up-most y-coordinate.</param>
		/// <param name="x1">Out value of the right-most x-coordinate.</param>
		/// <param name="y1">Out value of the below-most y-coordinate.</param>
		/// <inheritdoc cref="GMPSEmitter.GetBounds(out float, out float, out float, out float)"/>
		public void GetBounds(out float x0, out float y0, out float x1, out float y1, float _minSize = 0f)
		{
			// The box starts at the origin, so the origin is always inside it, even when there are
			// no emitters.
			x0 = x1 = xorigin; y0 = y1 = yorigin;
			float ex0, ey0, ex1, ey1;

			// Find out the right-most, left-most, etc.
			foreach (GMPSEmitter em in emitters)
			{
				em.GetBounds(out ex0, out ey0, out ex1, out ey1);
				x0 = Math.Min(x0, ex0); y0 = Math.Min(y0, ey0);
				x1 = Math.Max(x1, ex1); y1 = Math.Max(y1, ey1);
			}

			// Cap to the minimum size
			if (_minSize > 0)
			{
				// If the box is smaller than the minimum, it is widened evenly on both sides. For
				// example, a width of 20 with a minimum size of 100 gives xDif 80, so 40 is added
				// to each side.
				var xDif = _minSize - (x1 - x0);
				var yDif = _minSize - (y1 - y0);
				if (xDif > 0)
				{
					x0 = x0 - xDif * 0.5f;
					x1 = x1 + xDif * 0.5f;
				}
				if (yDif > 0)
				{
					y0 = y0 - yDif * 0.5f;
					y1 = y1 + yDif * 0.5f;
				}
			}
		}

		#region Project Interface

		/// <summary>Returns false.</summary>
		public bool ContainsChildren() => false;

		/// <summary>Returns true.</summary>
		public bool ContainsSubResources() => true;

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			var list = new List<ResourceBase>();
			foreach (var em in mEmitters)
				list.Add(em);
			// The caller's sort decides the order; _recursive is not used because emitters have no
			// children.
			return _sort(list);
		}

		/// <summary>
		/// Emitters cannot be added or removed through the container interface; AddEmitter and
		/// RemoveEmitter are used instead.
		/// </summary>
		public bool AddResource(ResourceBase _res) => false;
		public bool RemoveResource(ResourceBase _res) => false;

		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// An empty or whitespace path matches anything; any other path must be this system's
			// own hosted file.
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
			{
				_res = null;
				return false;
			}

			// The system's own name is checked before its emitters, so an emitter with the same
			// name is never returned.
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}

			// Look for an emitter with that name
			GMPSEmitter emitter = mEmitters.Find(x => x.name == _resourceName);
			if (emitter != null)
			{
				_res = emitter;
				return true;
			}

			_res = null;
			return false;
		}

		#endregion
	}
}
