using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;
using SolbeTec;
using GMSharedEnums;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
	[InspectableClass]
	[DataContract]
	public class GMParticleSystem : ResourceBase, IResourceContainer, ICanvasSettings
	{
		private ResourceList<GMPSEmitter> mEmitters = new ResourceList<GMPSEmitter>();

		/// <summary>This event is thrown when a preset is applied using one of the preset
		/// application methods (<see cref="ApplyPresetEmitter(GMPSEmitter, GMPSEmitter)"/>).</summary>
		public const string PresetAppliedEvent = "PresetApplied";

		[DataMember]
		[Inspectable("Inspector_Origin", Order = 10, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
		public int xorigin
		{
			get => Changeable.GetValue(mOriginX);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginX, this);
		}
		private int mOriginX;

		[DataMember]
		[Inspectable("Inspector_Origin", Order = 20, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
		public int yorigin
		{
			get => Changeable.GetValue(mOriginY);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mOriginY, this);
		}
		private int mOriginY;

		[DataMember]
		[Inspectable("PSys_DrawOrder", Order = 30, Category = "Inspector_Category_Properties")]
		public ePSysDrawOrder drawOrder
		{
			get => Changeable.GetValue(mDrawOrder);
			set => Changeable.SetValueAndThrowChangeIn(value, ref mDrawOrder, this);
		}
		private ePSysDrawOrder mDrawOrder;

		[DataMember]
		public ResourceList<GMPSEmitter> emitters
		{
			get => GetValue(mEmitters);
			set => SetValueAndAlwaysThrowChange(value, ref mEmitters);
		}

		#region Canvas

		[DataMember]
		[Inspectable("SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40)]
		public bool showBackdrop
		{
			get => GetValue(mShowBackdrop);
			set => SetValueAndThrowChange(value, ref mShowBackdrop);
		}
		/// <summary>
		/// New systems show the backdrop by default.
		/// </summary>
		private bool mShowBackdrop = true;

		[DataMember]
		[Inspectable("Inspector_BackdropImage", Category = "Inspector_Category_CanvasFrame", Order = 90)]
		public bool showBackdropImage
		{
			get => GetValue(mShowBackdropImage);
			set => SetValueAndThrowChange(value, ref mShowBackdropImage);
		}
		private bool mShowBackdropImage;

		[DataMember]
		[Inspectable(CustomLayout = "Inspector_ImageFileBrowser", Category = "Inspector_Category_CanvasFrame", Order = 100)]
		public string backdropImagePath
		{
			get => GetValue(mBackdropImagePath);
			set => SetValueAndThrowChange(value, ref mBackdropImagePath);
		}
		private string mBackdropImagePath = "";

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_Opacity", Category = "Inspector_Category_CanvasFrame", MinRange = 0, MaxRange = 1, Order = 110, StepIncrement = 0.1f)]
		public float backdropImageOpacity
		{
			get => GetValue(mBackdropImageOpacity);
			set => SetValueAndThrowChange(value, ref mBackdropImageOpacity);
		}
		private float mBackdropImageOpacity = 0.5f;

		[DataMember]
		[InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", Order = 50, LowerBound = 1, AutoExpand = true, FieldName = "Inspector_Field_Width")]
		public int backdropWidth
		{
			get => GetValue(mBackdropWidth);
			set => SetValueAndThrowChange(value, ref mBackdropWidth);
		}
		/// <summary>
		/// Backdrop size defaults to 1366 by 768, and the inspector enforces a lower bound of 1.
		/// </summary>
		private int mBackdropWidth = 1366;

		[DataMember]
		[InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", Order = 60, LowerBound = 1, AutoExpand = true, FieldName = "Inspector_Field_Height")]
		public int backdropHeight
		{
			get => GetValue(mBackdropHeight);
			set => SetValueAndThrowChange(value, ref mBackdropHeight);
		}
		private int mBackdropHeight = 768;

		/// <summary>
		/// With no name given, the resource's own name is used, and an empty name if that is null
		/// too.
		/// </summary>
		public override string GetDirectory(string _name = null) => FileIO.PathCombine(new[] { "particles", _name ?? this.name ?? string.Empty });

		[DataMember]
		[Inspectable("Inspector_Offset", Order = 120, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X")]
		public float backdropXOffset
		{
			get => GetValue(mBackdropXOffset);
			set => SetValueAndThrowChange(value, ref mBackdropXOffset);
		}
		private float mBackdropXOffset;

		[DataMember]
		[Inspectable("Inspector_Offset", Order = 130, Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y")]
		public float backdropYOffset
		{
			get => GetValue(mBackdropYOffset);
			set => SetValueAndThrowChange(value, ref mBackdropYOffset);
		}
		private float mBackdropYOffset;

		#endregion Canvas

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Patch up emitter parent references and finish post-deserialisation.
			foreach (GMPSEmitter em in mEmitters)
			{
				if (em == null)
					continue;
				em.parent = this;
				em.PostDeserialise(_project);
			}

			// Remove any null emitters.
			if (mEmitters.Any(_em => _em == null))
				for (int i = mEmitters.Count - 1; i >= 0; i--)
				{
					if (mEmitters[i] == null)
						mEmitters.RemoveAt(i);
				}


			// This runs last, once every emitter has its parent and has been post-deserialised.
			RemoveBadReferences(); // Remove any references to non-existent resources
		}

		protected override void SetIChangeableOwners()
		{
			if (emitters != null)
				emitters.Owner = this;
		}

		/// <summary>Adds an emitter to the particle system.</summary>
		/// <param name="_name">Emitter name.</param>
		/// <param name="_insertIndex">Index in the <see cref="emitters"/> list at which to insert the emitter.</param>
		/// <returns>The new <see cref="GMPSEmitter"/> added.</returns>
		public GMPSEmitter AddEmitter(string _name, int _insertIndex)
		{
			GMPSEmitter em = new GMPSEmitter();
			em.name = _name;
			em.parent = this;
			// The index is clamped into the range 0 to Count, so any value is accepted: -5 inserts
			// at the front and 99 appends to a 3-item list.
			_insertIndex = Math.Min(_insertIndex, emitters.Count);
			_insertIndex = Math.Max(_insertIndex, 0);
			emitters.Insert(_insertIndex, em);
			Throw_Change("emitters", null, true);
			return em;
		}

		/// <summary>Adds an emitter to the particle system.</summary>
		/// <param name="_emitter">Emitter to add. Must have a name.</param>
		/// <param name="_insertIndex">Index in the <see cref="emitters"/> list at which to insert the emitter.</param>
		/// <returns><see langword="true"/> if the emitter was added successfully, or <see langword="false"/> otherwise.</returns>
		public bool AddEmitter(GMPSEmitter _emitter, int _insertIndex)
		{
			// Emitters without a name are rejected, since GetResource looks emitters up by name.
			if (string.IsNullOrEmpty(_emitter.name))
				return false;
			_emitter.parent = this;
			// Same 0 to Count clamp as the other overload.
			_insertIndex = Math.Min(_insertIndex, emitters.Count);
			_insertIndex = Math.Max(_insertIndex, 0);
			emitters.Insert(_insertIndex, _emitter);
			Throw_Change("emitters", null, true);
			return true;
		}

		/// <summary>Removes an emitter from the particle system.</summary>
		/// <param name="_emitter">Emitter to remove.</param>
		/// <param name="_delete">If <see langword="true"/>, the emitter is also deleted.</param>
		/// <returns><see langword="true"/> if the emitter was removed successfully, or <see langword="false"/> otherwise.</returns>
		public bool RemoveEmitter(GMPSEmitter _emitter, bool _delete = true)
		{
			// Delete runs only when the emitter was actually in the list, and no change is raised
			// for an emitter that is not present.
			if (emitters.Remove(_emitter))
			{
				if (_delete)
					_emitter.Delete();
				Throw_Change("emitters", null, true);
				return true;
			}
			return false;
		}

		/// <summary>Links an emitter to an emitter preset. If the preset does not exist, it is created.</summary>
		/// <param name="_emitter">Emitter to link.</param>
		/// <param name="_presetName">The name of the emitter preset. If the preset doesn't exist, it will be created.</param>
		/// <returns>
		///		<see langword="true"/> if the emitter was linked, or <see langword="false"/> otherwise (for
		///		example if it was already linked).
		/// </returns>
		/// <remarks>
		///		This method copies parameters into the preset emitter if the preset already existed, or creates a new linked
		///		emitter if it didn't.
		/// </remarks>
		public bool LinkEmitter(GMPSEmitter _emitter, string _presetName)
		{
			if (_emitter == null)
				return false;
			if (_emitter.IsLinkedEmitter)
				return false;
			if (_emitter.parent != this)
				return false;

			GMProject project = this.project;

			// Look for preset emitter with the given name or create a new one if it doesn't exist.
			GMPSEmitter presetEmitter = project.LibraryEmitters.Find(_em => _em.name == _presetName);

			// Undo is suppressed while the preset is updated or created and the emitter is
			// relinked, so these steps are not recorded one by one.
			ProjectInfo.Current.UndoSuppressed = true;

			// Any exception in here is only shown as debug info; undo suppression is still turned
			// off afterwards and the method still reports true.
			try
			{
				// Update or create the preset.
				if (presetEmitter != null)
					presetEmitter.CopyFrom(_emitter, false);
				else
				{
					presetEmitter = _emitter.Duplicate(false) as GMPSEmitter;
					presetEmitter.name = _presetName;
					// The new preset is registered with the project and its storage before
					// PostDeserialise runs, so that step sees it as a project resource.
					project.AddResource(presetEmitter);
					project.AddResourceToStorage(presetEmitter, true);
					presetEmitter.PostDeserialise(project);
				}

				// Link the emitter.
				_emitter.linkedEmitter = presetEmitter;
				// A linked emitter takes the preset's name, so several emitters linked to one
				// preset share that name.
				_emitter.name = _presetName;
				_emitter.GMPresetName = null; // We don't want a GM preset name now as it's a normal linked emitter.
			}
			catch (Exception ex)
			{
				MessageIO.ShowDebugInfo("GMParticleSystem.LinkEmitter exception: " + ex.Message);
			}

			ProjectInfo.Current.UndoSuppressed = false;

			return true;
		}

		/// <summary>Unlinks an emitter from its preset.</summary>
		/// <param name="_emitter">Emitter to unlink.</param>
		/// <returns>
		///		<see langword="true"/> if the emitter was linked and was unlinked successfully, or <see langword="false"/> otherwise
		///		(for example if it was not already linked to any preset).
		/// </returns>
		/// <remarks>
		///		This method copies the preset parameters into the emitter.
		/// </remarks>
		public bool UnlinkEmitter(GMPSEmitter _emitter)
		{
			// Only emitters owned by this system and currently linked qualify; any other case
			// leaves the emitter untouched and reports false.
			if (_emitter == null || _emitter.parent != this || _emitter.linkedEmitter == null)
				return false;

			ProjectInfo.Current.UndoSuppressed = true;

			// The link is cleared before copying so the emitter stops deferring to the preset and
			// keeps the preset's values as its own.
			GMPSEmitter origEmitter = _emitter.linkedEmitter;
			_emitter.linkedEmitter = null;
			_emitter.CopyFrom(origEmitter, true);

			ProjectInfo.Current.UndoSuppressed = false;

			return true;
		}

		/// <summary>Applies a preset to an emitter. This is similar to <see cref="LinkEmitter(GMPSEmitter, string)"/>, but instead of taking
		/// over an existing emitter with the same type (and creating a new one if it doesn't yet exist), it applies the given reference to
		/// the emitter regardless.</summary>
		/// <param name="_destEmitter">Emitter to apply the preset to.</param>
		/// <param name="_presetEmitter">Preset to apply to the emitter.</param>
		/// <returns>
		///		<see langword="true"/> if the preset was applied successfully, or <see langword="false"/> otherwise (for example if
		///		<paramref name="_presetEmitter"/> or <paramref name="_destEmitter"/> is <see langword="null"/>).
		/// </returns>
		/// <remarks>
		///		This method copies the preset's parameters into the emitter and applies the given preset as a link *if* it's part
		///		of the current project, or as a GM built-in preset name otherwise.
		/// </remarks>
		public bool ApplyPresetEmitter(GMPSEmitter _destEmitter, GMPSEmitter _presetEmitter)
		{
			if (_destEmitter == null || _presetEmitter == null)
				return false;
			if (_destEmitter.parent != this)
				return false;

			ProjectInfo.Current.UndoSuppressed = true;

			_destEmitter.CopyFrom(_presetEmitter, false);
			// Only a preset owned by the current project becomes a link; built-in or shared
			// presets just have their values copied.
			if (_presetEmitter.parent == ProjectInfo.Current) // Is the preset a project resource? (Not a GM built-in or shared preset.)
				_destEmitter.linkedEmitter = _presetEmitter; // Establish the link.
			// The built-in preset name is kept only when the source is a built-in preset, and is
			// cleared otherwise.
			_destEmitter.GMPresetName = _presetEmitter.IsGMPreset ? _presetEmitter.name : null; // Will be null if there isn't a preset for the given linked emitter.
			_destEmitter.name = _presetEmitter.name;

			// Throw change event.
			Throw_Change(PresetAppliedEvent, null, false);

			ProjectInfo.Current.UndoSuppressed = false;

			return true;
		}

		/// <summary>Reorders the <see cref="emitters"/> list to match the given order.</summary>
		/// <param name="_newOrder">The specified order of <see cref="GMPSEmitter"/>s; must have the same contents as the <see cref="emitters"/> list
		///	but in a different order</param>
		/// <returns>
		///		<see langword="true"/> if the order was applied, or <see langword="false"/> otherwise
		///		(e.g. if <paramref name="_newOrder"/> didn't have the same contents as <see cref="emitters"/>).
		/// </returns>
		public bool ReorderEmitters(List<GMPSEmitter> _newOrder)
		{
			// Check the sets are equal (i.e. they contain the same items).
			HashSet<GMPSEmitter> newSet = new HashSet<GMPSEmitter>(_newOrder);
			// SetEquals ignores duplicates, so the counts are compared too; a list that repeats an
			// emitter is refused.
			if (_newOrder.Count != mEmitters.Count || !newSet.SetEquals(emitters))
				return false;

			// Replace entries with the new ones.
			for (int i = 0; i < mEmitters.Count; i++)
				mEmitters[i] = _newOrder[i];

			Throw_Change("emitters", null, true);

			return true;
		}

		/// <summary>Gets the effective bounds for the particle system, which are computed
		/// using the bounds of the emitters therein.</summary>
		///	<param name="x0">Left side of the system (inclusive).</param>
		/// <param name="y0">Top side of the system (inclusive).</param>
		/// <param name="x1">Right side of the system (inclusive).</param>
		/// <param name="y1">Bottom side of the system (inclusive).</param>
		/// <param name="_minSize">Minimum size of the final bounds.</param>
		public void GetBounds(out float x0, out float y0, out float x1, out float y1, float _minSize = 0)
		{
			// Bounds start at the origin, so with no emitters the result is a zero-size box at
			// (xorigin, yorigin), and the origin is always inside the result.
			x0 = x1 = xorigin;
			y0 = y1 = yorigin;
			float curx0, cury0, curx1, cury1;
			foreach (GMPSEmitter em in emitters)
			{
				em.GetBounds(out curx0, out cury0, out curx1, out cury1);
				x0 = Math.Min(x0, curx0);
				y0 = Math.Min(y0, cury0);
				x1 = Math.Max(x1, curx1);
				y1 = Math.Max(y1, cury1);
			}

			// Each axis narrower than _minSize is grown equally on both sides. For example, with
			// _minSize 100 and x from 10 to 50, diffx is 60, giving x from -20 to 80.
			if (_minSize > 0)
			{
				float diffx = _minSize - (x1 - x0);
				float diffy = _minSize - (y1 - y0);

				if (diffx > 0)
				{
					x0 -= diffx * 0.5f;
					x1 += diffx * 0.5f;
				}

				if (diffy > 0)
				{
					y0 -= diffy * 0.5f;
					y1 += diffy * 0.5f;
				}
			}
		}

		#region IResourceContainer methods

		/// <summary>
		/// Emitters are reported as sub-resources rather than children, and direct AddResource and
		/// RemoveResource are refused; use AddEmitter and RemoveEmitter instead.
		/// </summary>
		public bool ContainsChildren() => false;

		public bool ContainsSubResources() => true;

		/// <summary>
		/// The sort delegate receives a fresh list, so reordering it does not affect mEmitters.
		/// _recursive is ignored because emitters have no sub-resources.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> ls = new List<ResourceBase>();
			foreach (GMPSEmitter em in mEmitters)
				ls.Add(em);
			return _sort(ls);
		}

		public bool AddResource(ResourceBase _res) => false;

		public bool RemoveResource(ResourceBase _res) => false;

		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// Find the appropriate resource
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())  // Path of object isn't in prefix so cannot be a child
			{
				_res = null;
				return false;
			}

			// Look for sub-resources
			if (_resourceName == this.name)
			{
				_res = this;
				return true;
			}

			// When names are duplicated, as with linked emitters, the first match in list order is
			// returned.
			GMPSEmitter em = mEmitters.Find(x => x.name == _resourceName);
			if (em != null)
			{
				_res = em;
				return true;
			}

			_res = null;
			return false;
		}
		#endregion IResourceContainer methods
	}
	/// <summary>
	/// Attribute for use with classes that support linking (e.g. emitters).<br/>
	/// If an objects property has this attribute and the linked property is
	/// true then it is linked and write operations performed on the property
	/// will be disallowed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LinkedPropertyAttribute : Attribute
	{
	}
}
