/*
 * Holds one room view's camera area, viewport, borders, speeds and followed object, and can mirror
 * another view's values. While inherit is on and inheritedSettings is set, each CanInherit getter
 * reads the other view. Calling any inheritable setter while inheritedSettings exists turns
 * inherit off, and if it was on, first copies every CanInherit property from the other view by
 * reflection. Change notices go to callbacks registered by property name in watchedProperties and
 * then to Owner; undo, redo and command storing are passed on to Owner as well.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMRView : IChangeable
	{
		// non-standard inheritance, this is set to use the inherited view
		private bool mInherit;
		[DataMember]
		public bool inherit
		{
			get => mInherit;
			set
			{
				mInherit = value;
				
				Throw_Change();
			}
		}

		/// <summary>
		/// This is a public field without DataMember, so it is not saved with the view and has to
		/// be set from outside.
		/// </summary>
		public GMRView inheritedSettings;

		/// <summary>
		/// Null when Owner is not a GMRoom.
		/// </summary>
		public GMRoom parentRoom => (Owner as GMRoom)?.parentRoom;
		
		private bool mVisible;
		[DataMember]
		[CanInherit]
		public bool visible
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.visible : mVisible;
			set
			{
				// Any assignment while an inherited view exists breaks inheritance, even if
				// inherit is already off.
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this);
			}
		}

		private int mXView;
		[DataMember]
		[CanInherit]
		[Inspectable(Category = "Inspector_Category_View")]
		public int xview
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.xview : mXView;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mXView, this);
			}
		}
		private int mYView;
		[DataMember]
		[CanInherit]
		[Inspectable(Category = "Inspector_Category_View")]
		public int yview
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.yview : mYView;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mYView, this);
			}
		}

		private int mWView;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
		public int wview
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.wview : mWView;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mWView, this);
			}
		}
		private int mHView;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
		public int hview
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.hview : mHView;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mHView, this);
			}
		}

		private int mXPort;
		[DataMember]
		[CanInherit]
		[Inspectable(Category = "Inspector_Category_Viewport")]
		public int xport
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.xport : mXPort;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mXPort, this);
			}
		}
		private int mYPort;
		[DataMember]
		[CanInherit]
		[Inspectable(Category = "Inspector_Category_Viewport")]
		public int yport
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.yport : mYPort;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mYPort, this);
			}
		}

		private int mWPort;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
		public int wport
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.wport : mWPort;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mWPort, this);
			}
		}
		private int mHPort;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
		public int hport
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.hport : mHPort;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mHPort, this);
			}
		}

		/// <summary>
		/// Both borders start at 32, and both speeds below start at -1.
		/// </summary>
		private int mHBorder = 32;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0)]
		public int hborder
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.hborder : mHBorder;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mHBorder, this);
			}
		}
		private int mVBorder = 32;
		[DataMember]
		[CanInherit]
		[InspectableLowerBound(LowerBound = 0)]
		public int vborder
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.vborder : mVBorder;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mVBorder, this);
			}
		}

		private int mHSpeed = -1;
		[DataMember]
		[CanInherit]
		public int hspeed
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.hspeed : mHSpeed;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mHSpeed, this);
			}
		}
		private int mVSpeed = -1;
		[DataMember]
		[CanInherit]
		public int vspeed
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.vspeed : mVSpeed;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mVSpeed, this);
			}
		}

		private GMObject mObjectRes;
		[DataMember]
		[CanInherit]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
		public GMObject objectId
		{
			get => (inherit && inheritedSettings != null) ? inheritedSettings.objectId : mObjectRes;
			set
			{
				if (inheritedSettings != null) BreakInheritance();
				// OnObjectUpdate is given to Changeable.SetResource together with the field,
				// before the value is stored and the changes are raised.
				Changeable.SetResource(ref mObjectRes, value, OnObjectUpdate);
				Changeable.SetValueAndThrowChangeIn(value, ref mObjectRes, this);
				Throw_Change();
			}
		}
		private void OnObjectUpdate(object _sender, string _property)
		{
			// Renaming or moving the followed object changes the room's saved reference, so only
			// the room that owns this view is marked dirty.
			if ("name" == _property || "path" == _property)
			{
				var pr = Owner as GMRoom;
				if (pr != null) pr.SetDirty();
			}
		}

		// apply the settings of the inherited instance, but still allow changes to this one
		internal void BreakInheritance()
		{
			// Example: with inherit on, setting xview to 10 first turns inherit off, then copies
			// every inheritable value from the other view. The copying setters see inherit already
			// off and copy nothing more, and afterwards xview is stored as 10.
			var oldVal = inherit;
			inherit = false;
			if (oldVal) UpdateInheritance();
		}
		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				// Every public property marked CanInherit is copied through its own setter, so
				// each copy raises its own change.
				var pis = GetType().GetProperties();
				foreach (var pi in pis)
				{
					if (pi.IsDefined(typeof(CanInheritAttribute)))
					{
						pi.SetValue(this, pi.GetValue(inheritedSettings));
					}
				}
			}
			// "inherit" is raised even when there is no inherited view to copy from.
			Throw_Change("inherit");
		}

		#region Changables
		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }
		bool IChangeable.EventsSuppressed { get; set; } = false;

		// anything changing may have a redirect by the layer events above it
		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}
		/// <summary>
		/// Undo and Redo only return the view itself; the Pre and Post hooks pass the call on to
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
			// Null commands are dropped, and with no Owner a command is not stored.
			if (_cmd == null) return;
			Owner?.StoreUndoCommand(_cmd);
		}

		public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// The reporting object defaults to this view; local watchers are told first, then
			// Owner gets the same property name, object and dirty flag.
			if (_object == null) _object = this;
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
		/// <summary>
		/// Keyed by property name; Throw_Change reads this map and StartWatchingForChange and
		/// StopWatchingForChange edit it.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
		#endregion
	}
}
