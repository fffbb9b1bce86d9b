/*
 * A room view made of a view rectangle, a viewport rectangle, borders, speeds and a followed
 * object, each read from another view while inherit is set and inheritedSettings is present.
 * Instead of a shared base class it implements IChangeable itself, keeping per-property watchers
 * in a dictionary and passing every change, undo and redo step on to its Owner. Writing any
 * inheritable property breaks inheritance, which first copies the inherited values into the local
 * fields, so the view keeps the same settings apart from the one being written.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using static SolbeTec.ResourcesAUG23.GMObject;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMRView : IChangeable
	{
		bool mInherit = false;

		/// <summary>
		/// The view whose values the getters return while inherit is true; setters only check that
		/// it is set, not whether inherit is on.
		/// </summary>
		public GMRView inheritedSettings;

		/// <summary>
		/// Maps a property name to the callbacks watching it; filled by StartWatchingForChange and
		/// read by Throw_Change.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		private bool mVisible = false;
		private int mXView = 0;
		private int mYView = 0;
		private int mWView = 0;
		private int mHView = 0;
		private int mXPort = 0;
		private int mYPort = 0;
		private int mWPort = 0;
		private int mHPort = 0;
		/// <summary>
		/// Borders default to 32 and the speeds below to -1; a new view starts invisible with
		/// zero-sized rectangles.
		/// </summary>
		private int mHBorder = 32;
		private int mVBorder = 32;
		private int mHSpeed = -1;
		private int mVSpeed = -1;
		private GMObject mObjectRes = null;

		[DataMember]
		public bool inherit
		{
			get { return this.mInherit; }
			set
			{
				// Stores and raises a change even when the value is the same, without copying
				// anything; the copy happens in BreakInheritance.
				mInherit = value;
				Throw_Change(); // NB: Again, blanket OOS should not be an issue as changing inherit from false to true can still overwrite local changes.
			}
		}

		public GMRoom parentRoom
		{
			get
			{
				// Null when Owner is not a GMRoom or that room has no parent.
				return (Owner as GMRoom)?.parentRoom;
			}
		}

		[DataMember]
		[CanInherit]
		public bool visible
		{
			// Every getter follows this rule: inherit plus a non-null inheritedSettings reads the
			// other view's property, which may itself defer further along a chain; otherwise the
			// local field is returned.
			get { return (inherit && inheritedSettings != null ? inheritedSettings.visible : this.mVisible); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable(Category = nameof(Inspector_Category_View))]
		public int xview
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.xview : this.mXView); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mXView, this);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable(Category = nameof(Inspector_Category_View))]
		public int yview
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.yview : this.mYView); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mYView, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = nameof(Inspector_Category_View))]
		public int wview
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.wview : this.mWView); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mWView, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = nameof(Inspector_Category_View))]
		public int hview
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.hview : this.mHView); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mHView, this);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable(Category = nameof(Inspector_Category_Viewport))]
		public int xport
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.xport : this.mXPort); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mXPort, this);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable(Category = nameof(Inspector_Category_Viewport))]
		public int yport
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.yport : this.mYPort); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mYPort, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = nameof(Inspector_Category_Viewport))]
		public int wport
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.wport : this.mWPort); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mWPort, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = nameof(Inspector_Category_Viewport))]
		public int hport
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.hport : this.mHPort); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mHPort, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0)]
		public int hborder
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.hborder : this.mHBorder); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mHBorder, this);
			}
		}

		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0)]
		public int vborder
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.vborder : this.mVBorder); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mVBorder, this);
			}
		}

		[DataMember]
		[CanInherit]
		public int hspeed
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.hspeed : this.mHSpeed); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mHSpeed, this);
			}
		}

		[DataMember]
		[CanInherit]
		public int vspeed
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.vspeed : this.mVSpeed); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				Changeable.SetValueAndThrowChangeIn(value, ref mVSpeed, this);
			}
		}

		[DataMember]
		[CanInherit]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[SymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
		public GMObject objectId
		{
			get { return (inherit && inheritedSettings != null ? inheritedSettings.objectId : this.mObjectRes); }
			set
			{
				if (inheritedSettings != null) { BreakInheritance(); }
				// SetResource receives OnObjectUpdate as its callback, then the value is stored
				// and raised through SetValueAndThrowChangeIn, and the extra Throw_Change raises
				// objectId once more under the caller's member name.
				Changeable.SetResource(ref mObjectRes, value, OnObjectUpdate);
				Changeable.SetValueAndThrowChangeIn(value, ref mObjectRes, this);
				Throw_Change();
			}
		}

		private void OnObjectUpdate(object _sender, string _property)
		{
			// Only a rename or path change of the followed object marks the owning room dirty;
			// other properties, and an Owner that is not a room, are ignored.
			if(nameof(GMObject.name) == _property || nameof(ResourceBase.path) == _property)
				(Owner as GMRoom)?.SetDirty();
		}

		// If the view inherits from a version elsewhere then we need to separate them if the view is changed.
		internal void BreakInheritance()
		{
			// inherit is captured before it is cleared, since the copy must only run when the view
			// was inheriting; on a view that was not inheriting, this only raises the inherit
			// change.
			var shouldUpdateInheritance = inherit;
			inherit = false;
			if (shouldUpdateInheritance) { UpdateInheritance(); }
		}

		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				// Copies each CanInherit property from inheritedSettings through its setter. Each
				// setter calls BreakInheritance again, but inherit is already false, so no further
				// copy starts, and the value read is the other view's effective one.
				foreach (var prop in GetType().GetProperties())
				{
					if (prop.IsDefined(typeof(CanInheritAttribute)))
					{
						prop.SetValue(this, prop.GetValue(inheritedSettings));
					}
				}
			}
			// Raised whether or not anything was copied.
			Throw_Change(nameof(inherit));    // Use base Throw_Change() to ensure signal goes out.
		}

		#region IChangeable
		[UndoDisable]
		[InspectableIgnore]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		/// <summary>
		/// Undo and Redo return the view itself; the Pre and Post steps around them only forward to
		/// Owner.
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

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			// A null command is dropped here rather than passed to Owner.
			if (_cmd == null) return;
			Owner?.StoreUndoCommand(_cmd);
		}

		//
		// Using local throw change to avoid polluting the rest of the code with olod inheritance api
		//
		public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// A null object defaults to this view; watchers of the property here are notified
			// first, then the same change goes to Owner with the caller's dirty flag.
			if (_object == null) { _object = this; }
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
		#endregion
	}
}
