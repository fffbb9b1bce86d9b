/*
 * Holds the editable settings of rooms, room views, particle-system items, path layers and
 * sequence items, each able to take its values from a parent object. Every inheritable property is
 * marked CanInherit. Its getter returns the parent's value while the inherit flag is on and a
 * parent exists. Its setter first turns inheritance off and then stores a local value. Turning
 * inheritance on or off copies the parent's current values into the local fields, so the values on
 * show stay the same. Change notices go first to the object's own watchers and then up through
 * Owner.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.Resources;
using SolbeTec.ResourcesJUN23.FastSerialisation;
namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// Size and persistence of a room. The values come from inheritedRoom's roomSettings while
	/// inheritRoomSettings is on and that room exists.
	/// </summary>
	[DataContract]
	public class GMRoomSettings : IChangeable
	{
		private GMRoom mInheritedRoom;

		private bool mInheritRoomSettings;

		/// <summary>
		/// Local fallback values, used when there is no parent or inheritance is off. The parent is
		/// the inherited room, and the fallback size is 1366 by 768.
		/// </summary>
		private int mWidth = 1366;

		private int mHeight = 768;

		private bool mPersistent;

		/// <summary>
		/// Maps a property name to the callbacks registered for it. StartWatchingForChange and
		/// StopWatchingForChange fill this map, and Throw_Change reads it.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// The setter passes OnInheritedRoomChange to SetResource along with the new room, then
		/// raises a change for this property.
		/// </summary>
		public GMRoom inheritedRoom
		{
			get
			{
				return Changeable.GetValue(mInheritedRoom);
			}
			set
			{
				Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
				Throw_Change("inheritedRoom");
			}
		}

		/// <summary>
		/// Marks the owning room dirty, but only when Owner is a GMRoom. For any other owner this
		/// does nothing.
		/// </summary>
		private void OnInheritedRoomChange(object _sender, string _property)
		{
			(Owner as GMRoom)?.SetDirty();
		}

		/// <summary>
		/// Null when no room is set, and in that case every inheritable getter falls back to its
		/// own field.
		/// </summary>
		private GMRoomSettings inheritedSettings => inheritedRoom?.roomSettings;

		/// <summary>
		/// Turning this on runs UpdateInheritance before the flag is stored. At that point the flag
		/// is still off, so the CanInherit setters copy the parent's values into the local fields
		/// without recursing.
		/// </summary>
		[DataMember]
		public bool inheritRoomSettings
		{
			get
			{
				return Changeable.GetValue(mInheritRoomSettings);
			}
			set
			{
				if (value)
				{
					UpdateInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mInheritRoomSettings, this, "inheritRoomSettings");
			}
		}

		[DataMember]
		[InspectableLowerBound(LowerBound = 1f)]
		[CanInherit]
		public int Width
		{
			get
			{
				// The parent's property is read, not its field. In a chain of rooms, this resolves
				// to the nearest room that does not inherit.
				if (inheritRoomSettings && inheritedSettings != null)
				{
					return inheritedSettings.Width;
				}
				return Changeable.GetValue(mWidth);
			}
			set
			{
				// The test is on the parent alone, not on the flag. While a parent exists, any
				// write turns inheritance off first, and when it is already off this step has no
				// effect.
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mWidth, this, "Width");
			}
		}

		[DataMember]
		[InspectableLowerBound(LowerBound = 1f)]
		[CanInherit]
		public int Height
		{
			get
			{
				if (inheritRoomSettings && inheritedSettings != null)
				{
					return inheritedSettings.Height;
				}
				return Changeable.GetValue(mHeight);
			}
			set
			{
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mHeight, this, "Height");
			}
		}

		[DataMember]
		[CanInherit]
		public bool persistent
		{
			get
			{
				if (inheritRoomSettings && inheritedSettings != null)
				{
					return inheritedSettings.persistent;
				}
				return Changeable.GetValue(mPersistent);
			}
			set
			{
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mPersistent, this, "persistent");
			}
		}

		/// <summary>
		/// The flag is cleared before UpdateInheritance runs. The setters it calls through
		/// reflection call back into this method, find the flag already off and stop there. The
		/// parent's values then end up in the local fields. Example: inherited Width 800 with a
		/// local 1366 becomes a local 800 once inheritance is broken.
		/// </summary>
		internal void BreakInheritance()
		{
			bool flag = inheritRoomSettings;
			inheritRoomSettings = false;
			if (flag)
			{
				UpdateInheritance();
			}
		}

		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				// Public properties marked CanInherit are found by reflection, so a new property
				// takes part in the copy once it has the attribute. Each value is read from the
				// parent's getter, so an inheriting parent supplies its own resolved value.
				PropertyInfo[] properties = GetType().GetProperties();
				foreach (PropertyInfo propertyInfo in properties)
				{
					if (propertyInfo.IsDefined(typeof(CanInheritAttribute)))
					{
						propertyInfo.SetValue(this, propertyInfo.GetValue(inheritedSettings));
					}
				}
			}
			// Raised even when there is no parent, so watchers of the inherit flag always hear
			// when this runs.
			Throw_Change("inheritRoomSettings");
		}

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		/// <summary>
		/// Undo and Redo only return this object. The Pre and Post hooks around them are forwarded
		/// to Owner.
		/// </summary>
		object IChangeable.Undo()
		{
			return this;
		}

		void IChangeable.PostUndo()
		{
			Owner?.PostUndo();
		}

		void IChangeable.PreRedo()
		{
			Owner?.PreRedo();
		}

		object IChangeable.Redo()
		{
			return this;
		}

		void IChangeable.PostRedo()
		{
			Owner?.PostRedo();
		}

		/// <summary>
		/// A null command is dropped. Any other command is stored only if an Owner exists.
		/// </summary>
		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			if (_cmd != null)
			{
				Owner?.StoreUndoCommand(_cmd);
			}
		}

		/// <summary>
		/// Local watchers are told first, then the owner chain. An omitted object defaults to this
		/// instance, and the property name defaults to the calling member's name.
		/// </summary>
		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			if (_object == null)
			{
				_object = this;
			}
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
	}
	/// <summary>
	/// The view-related room flags, with the same inheritance pattern as GMRoomSettings. The parent
	/// here is inheritedRoom's viewSettings, and the flag is inheritViewSettings.
	/// </summary>
	[DataContract]
	public class GMRoomViewSettings : IChangeable
	{
		private GMRoom mInheritedRoom;

		private bool mInheritViewSettings;

		private bool mEnableViews;

		private bool mClearViewBackground;

		/// <summary>
		/// This is the only view flag whose local default is on.
		/// </summary>
		private bool mClearDisplayBuffer = true;

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		public GMRoom inheritedRoom
		{
			get
			{
				return Changeable.GetValue(mInheritedRoom);
			}
			set
			{
				Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
				Throw_Change("inheritedRoom");
			}
		}

		private void OnInheritedRoomChange(object _sender, string _property)
		{
			(Owner as GMRoom)?.SetDirty();
		}

		/// <summary>
		/// Null when no room is set, and then every view flag reads its own field.
		/// </summary>
		private GMRoomViewSettings inheritedSettings => inheritedRoom?.viewSettings;

		[DataMember]
		public bool inheritViewSettings
		{
			get
			{
				return Changeable.GetValue(mInheritViewSettings);
			}
			set
			{
				// The copy runs while the flag is still off, so the parent's values are in the
				// local fields before inheritance turns on.
				if (value)
				{
					UpdateInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mInheritViewSettings, this, "inheritViewSettings");
			}
		}

		[DataMember]
		[CanInherit]
		public bool enableViews
		{
			get
			{
				if (inheritViewSettings && inheritedSettings != null)
				{
					return inheritedSettings.enableViews;
				}
				return Changeable.GetValue(mEnableViews);
			}
			set
			{
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mEnableViews, this, "enableViews");
			}
		}

		[DataMember]
		[CanInherit]
		public bool clearViewBackground
		{
			get
			{
				if (inheritViewSettings && inheritedSettings != null)
				{
					return inheritedSettings.clearViewBackground;
				}
				return Changeable.GetValue(mClearViewBackground);
			}
			set
			{
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mClearViewBackground, this, "clearViewBackground");
			}
		}

		[DataMember]
		[CanInherit]
		public bool clearDisplayBuffer
		{
			get
			{
				if (inheritViewSettings && inheritedSettings != null)
				{
					return inheritedSettings.clearDisplayBuffer;
				}
				return Changeable.GetValue(mClearDisplayBuffer);
			}
			set
			{
				if (inheritedSettings != null)
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref mClearDisplayBuffer, this, "clearDisplayBuffer");
			}
		}

		/// <summary>
		/// Clears the flag before copying, for the same reason as in GMRoomSettings. The setters
		/// called by UpdateInheritance then stop at the cleared flag.
		/// </summary>
		internal void BreakInheritance()
		{
			bool flag = inheritViewSettings;
			inheritViewSettings = false;
			if (flag)
			{
				UpdateInheritance();
			}
		}

		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				PropertyInfo[] properties = GetType().GetProperties();
				foreach (PropertyInfo propertyInfo in properties)
				{
					if (propertyInfo.IsDefined(typeof(CanInheritAttribute)))
					{
						propertyInfo.SetValue(this, propertyInfo.GetValue(inheritedSettings));
					}
				}
			}
			Throw_Change("inheritViewSettings");
		}

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		object IChangeable.Undo()
		{
			return this;
		}

		void IChangeable.PostUndo()
		{
			Owner?.PostUndo();
		}

		void IChangeable.PreRedo()
		{
			Owner?.PreRedo();
		}

		object IChangeable.Redo()
		{
			return this;
		}

		void IChangeable.PostRedo()
		{
			Owner?.PostRedo();
		}

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			if (_cmd != null)
			{
				Owner?.StoreUndoCommand(_cmd);
			}
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			if (_object == null)
			{
				_object = this;
			}
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
	}
	/// <summary>
	/// A particle-system instance placed on an asset layer. Its properties come from inheritedItem
	/// when that is also a GMRParticleSystem and inheritItemSettings is on. The flip flags are not
	/// stored; they are read from the sign of the scale.
	/// </summary>
	[DataContract]
	[InspectableClass]
	public class GMRParticleSystem : GMRItem
	{
		private GMParticleSystem mParticleSystem;

		private float mRotation;

		private uint mColour = uint.MaxValue;

		private float mScaleX = 1f;

		private float mScaleY = 1f;

		/// <summary>
		/// Null when the inherited item is missing or of another type, and then every getter uses
		/// the local fields.
		/// </summary>
		private GMRParticleSystem inheritedPS => inheritedItem as GMRParticleSystem;

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMParticleSystem), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMParticleSystem particleSystemId
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					// Reads the parent's property, so the parent's own inheritance is followed.
					return inheritedPS.particleSystemId;
				}
				return this.GetValue(mParticleSystem, "particleSystemId");
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				DeleteOnNullId(value);
				// The previous system is captured before the reference is replaced, so the
				// listener can move from the old resource to the new one.
				GMParticleSystem old = mParticleSystem;
				this.UpdateResourceReference(value, ref mParticleSystem, "particleSystemId");
				SetReferencedResourceListener(old, mParticleSystem, PSChanged, null);
			}
		}

		/// <summary>
		/// Forwards a change inside the referenced system as "particleSystemId.&lt;property&gt;",
		/// with setDirty false.
		/// </summary>
		private void PSChanged(object _sender, string _property)
		{
			Throw_Change("particleSystemId." + _property, null, false);
		}

		[DataMember]
		[CanInherit]
		[Inspectable("InstanceProperties_Rotation", null, 56, CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 140)]
		public float rotation
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.rotation;
				}
				return this.GetValue(mRotation, "rotation");
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mRotation, "rotation");
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", null, 65, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
		public uint colour
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.colour;
				}
				return this.GetValue(mColour, "colour");
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mColour, "colour");
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 120)]
		public float scaleX
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.scaleX;
				}
				return this.GetValue(mScaleX, "scaleX");
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				float num = mScaleX;
				// A flipX change is raised only when the store succeeds and the sign changes.
				// Example: 1 to -2 gives signs 1 and -1, so it fires, while 2 to 3 does not. Going
				// from 0 to 1 also fires, since Sign(0) is 0.
				if (this.SetValueAndThrowChange(value, ref mScaleX, "scaleX") && System.Math.Sign(num) != System.Math.Sign(mScaleX))
				{
					Throw_Change("flipX");
				}
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999f, MaxRange = 99999f, Order = 130)]
		public float scaleY
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.scaleY;
				}
				return this.GetValue(mScaleY, "scaleY");
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				float num = mScaleY;
				if (this.SetValueAndThrowChange(value, ref mScaleY, "scaleY") && System.Math.Sign(num) != System.Math.Sign(mScaleY))
				{
					Throw_Change("flipY");
				}
			}
		}

		/// <summary>
		/// Not a data member. It is derived from scaleX, so writing it only negates the stored
		/// scale.
		/// </summary>
		public bool flipX
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.flipX;
				}
				return System.Math.Sign(scaleX) < 0;
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				// true maps to -1 and false to 1, compared with the sign of scaleX. Example: with
				// scaleX 2, setting true gives -1 against 1, so scaleX becomes -2. The scaleX
				// setter then raises flipX, and it is raised again here. With scaleX 0 the
				// negation leaves 0, so flipX still reads false.
				if (((!value) ? 1 : (-1)) != System.Math.Sign(scaleX))
				{
					scaleX = 0f - scaleX;
					Throw_Change("flipX");
				}
			}
		}

		public bool flipY
		{
			get
			{
				if (inheritItemSettings && inheritedPS != null)
				{
					return inheritedPS.flipY;
				}
				return System.Math.Sign(scaleY) < 0;
			}
			set
			{
				if (inheritedPS != null)
				{
					BreakInheritance();
				}
				if (((!value) ? 1 : (-1)) != System.Math.Sign(scaleY))
				{
					scaleY = 0f - scaleY;
					Throw_Change("flipY");
				}
			}
		}

		/// <summary>
		/// Does nothing unless the item is Active.
		/// </summary>
		public override void UpdateInheritance()
		{
			if (base.State != ResourceState.Active)
			{
				return;
			}
			base.UpdateInheritance();
			if (inheritedItemId == null)
			{
				// When no inherited item is known yet, looks in the owner layer's inherited layer
				// for an asset with the same name. This happens only when that layer is a
				// GMRAssetLayer, and Find returns null when no name matches.
				inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((GMRItem x) => x.name == name);
			}
			if (inheritedItem != null)
			{
				// A missing owner layer gives null, which GetValueOrDefault treats as false.
				// Inheritance is switched on only when the layer itself inherits its settings.
				bool? flag = OwnerLayer?.inheritLayerSettings;
				if (flag.GetValueOrDefault())
				{
					inheritItemSettings = true;
				}
			}
		}

		/// <summary>
		/// The base restores the object first. The listener is then attached with no old resource
		/// to detach, and this item's pending reference patches are added to the parent's list.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			SetReferencedResourceListener(null, mParticleSystem, PSChanged, null);
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}

		/// <summary>
		/// The argument is read through the getter, so while inheriting it is the parent's system.
		/// </summary>
		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);
			DeleteOnNullId(particleSystemId);
		}
	}
	/// <summary>
	/// A room layer that refers to a path and draws it in a colour. Both come from the inherited
	/// layer while inheritLayerSettings is on and that layer is a GMRPathLayer.
	/// </summary>
	[DataContract]
	public class GMRPathLayer : GMRLayer
	{
		private GMPath mPathRes;

		private uint mColour = 4278190335u;

		private GMRPathLayer inheritedPathLayer => inheritedLayer as GMRPathLayer;

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMPath), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMPath pathId
		{
			get
			{
				if (inheritLayerSettings && inheritedPathLayer != null)
				{
					return inheritedPathLayer.pathId;
				}
				return this.GetValue(mPathRes, "pathId");
			}
			set
			{
				if (inheritedPathLayer != null)
				{
					// Unlike the item classes, this passes setDirty false when it breaks
					// inheritance.
					BreakInheritance(setDirty: false);
				}
				this.UpdateResourceReference(value, ref mPathRes, "pathId");
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", null, 32, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 100)]
		public uint colour
		{
			get
			{
				if (inheritLayerSettings && inheritedPathLayer != null)
				{
					return inheritedPathLayer.colour;
				}
				return this.GetValue(mColour, "colour");
			}
			set
			{
				if (inheritedPathLayer != null)
				{
					BreakInheritance(setDirty: false);
				}
				this.SetValueAndThrowChange(value, ref mColour, "colour");
			}
		}

		/// <summary>
		/// Inheritance is recomputed right after the base restores the layer. The reference patches
		/// are then handed to the parent, and RemoveBadReferences runs last.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			UpdateInheritance();
			parent?.m_refPatchList.AddRange(m_refPatchList);
			RemoveBadReferences();
		}
	}
	/// <summary>
	/// A sequence instance on an asset layer. Its properties follow the same inheritance pattern as
	/// GMRParticleSystem, but it has no flip flags, and a scale change raises only its own
	/// property.
	/// </summary>
	[DataContract]
	public class GMRSequenceGraphic : GMRItem
	{
		private GMSequence mSequence;

		private float mScaleX = 1f;

		private float mScaleY = 1f;

		private float mHeadPosition;

		private float mRotation;

		private float mAnimationSpeed = 1f;

		private uint mColour = uint.MaxValue;

		private GMRSequenceGraphic inheritedSequence => inheritedItem as GMRSequenceGraphic;

		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMSequence), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSequence sequenceId
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.sequenceId;
				}
				return this.GetValue(mSequence, "sequenceId");
			}
			set
			{
				// The old sequence is captured before BreakInheritance runs, so the listener moves
				// from the value held on entry.
				GMSequence old = mSequence;
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				DeleteOnNullId(value);
				this.UpdateResourceReference(value, ref mSequence, "sequenceId");
				SetListener(old);
			}
		}

		/// <summary>
		/// Unlike the particle system, this passes "name" to SetReferencedResourceListener. All
		/// three callers go through this helper.
		/// </summary>
		private void SetListener(GMSequence old)
		{
			SetReferencedResourceListener(old, mSequence, SequenceChanged, "name");
		}

		/// <summary>
		/// Forwards a change inside the sequence as "sequenceId.&lt;property&gt;", with setDirty
		/// false.
		/// </summary>
		private void SequenceChanged(object _sender, string _property)
		{
			Throw_Change("sequenceId." + _property, null, false);
		}

		[DataMember]
		[CanInherit]
		[Inspectable("GraphicProperties_HeadPosition", null, 53, Category = "Inspector_Category_Properties", Order = 200)]
		public float headPosition
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.headPosition;
				}
				return this.GetValue(mHeadPosition, "headPosition");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mHeadPosition, "headPosition");
			}
		}

		[DataMember]
		[CanInherit]
		public float rotation
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.rotation;
				}
				return this.GetValue(mRotation, "rotation");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mRotation, "rotation");
			}
		}

		[DataMember]
		[CanInherit]
		public float scaleX
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.scaleX;
				}
				return this.GetValue(mScaleX, "scaleX");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mScaleX, "scaleX");
			}
		}

		[DataMember]
		[CanInherit]
		public float scaleY
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.scaleY;
				}
				return this.GetValue(mScaleY, "scaleY");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mScaleY, "scaleY");
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = 0f, MaxRange = 99f, Order = 210)]
		public float animationSpeed
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.animationSpeed;
				}
				return this.GetValue(mAnimationSpeed, "animationSpeed");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mAnimationSpeed, "animationSpeed");
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable("RoomProperties_Colour", null, 99, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
		public uint colour
		{
			get
			{
				if (inheritItemSettings && inheritedSequence != null)
				{
					return inheritedSequence.colour;
				}
				return this.GetValue(mColour, "colour");
			}
			set
			{
				if (inheritedSequence != null)
				{
					BreakInheritance();
				}
				this.SetValueAndThrowChange(value, ref mColour, "colour");
			}
		}

		/// <summary>
		/// Same steps as the particle-system version: it runs only when Active, looks for a
		/// same-named asset in the inherited asset layer, and follows the owner layer's inherit
		/// flag.
		/// </summary>
		public override void UpdateInheritance()
		{
			if (base.State != ResourceState.Active)
			{
				return;
			}
			base.UpdateInheritance();
			if (inheritedItemId == null)
			{
				inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((GMRItem x) => x.name == name);
			}
			if (inheritedItem != null)
			{
				bool? flag = OwnerLayer?.inheritLayerSettings;
				if (flag.GetValueOrDefault())
				{
					inheritItemSettings = true;
				}
			}
		}

		/// <summary>
		/// Reference patches go to the parent before the listener is attached. With null as the old
		/// value, nothing is detached.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			parent?.m_refPatchList.AddRange(m_refPatchList);
			SetListener(null);
		}

		/// <summary>
		/// Reads sequenceId through the getter, so an inheriting item passes its parent's sequence.
		/// </summary>
		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);
			DeleteOnNullId(sequenceId);
		}
	}
}
