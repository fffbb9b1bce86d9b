/*
 * Holds a room's physics values, which either come from its own fields or are read through from
 * another room's physics settings. While inheritPhysicsSettings is true and an inherited room is
 * set, each [CanInherit] getter returns the inherited room's value; any setter first breaks
 * inheritance. Changes go to local watchers and then up through Owner, and the undo hooks forward
 * to Owner as well.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Attributes;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMRoomPhysicsSettings : IChangeable
	{
		#region Data

		private GMRoom mInheritedRoom = null;

		public GMRoom inheritedRoom
		{
			get { return Changeable.GetValue(mInheritedRoom); }
			set
			{
				// Passes OnInheritedRoomChange as the callback, so changes reported for the
				// inherited room mark the owning room dirty.
				Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
				Throw_Change();
			}
		}

		private void OnInheritedRoomChange(object _sender, string _property)
		{
			(Owner as GMRoom)?.SetDirty();
		}

		/// <summary>
		/// Null when no inherited room is set, so the getters fall back to the local fields.
		/// </summary>
		private GMRoomPhysicsSettings inheritedSettings => inheritedRoom?.physicsSettings;

		private bool mInheritPhysicsSettings = false;

		[DataMember]
		public bool inheritPhysicsSettings
		{
			get { return Changeable.GetValue(mInheritPhysicsSettings); }
			set
			{
				// The copy runs while the flag still holds its old value. If it was false, the
				// BreakInheritance call in each copied property's setter does nothing.
				if (value)
					UpdateInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mInheritPhysicsSettings, this, nameof(inheritPhysicsSettings));
			}
		}

		private bool mPhysicsWorld = false;
		/// <summary>
		/// Does this room have a physics world?
		/// </summary>
		[DataMember]
		[CanInherit]
		public bool PhysicsWorld
		{
			get
			{
				if (inheritPhysicsSettings && inheritedSettings != null)
					return inheritedSettings.PhysicsWorld;
				return Changeable.GetValue(mPhysicsWorld);
			}
			set
			{
				// Any direct write breaks inheritance whenever an inherited room exists, including
				// the writes made by UpdateInheritance while it copies values.
				if (inheritedSettings != null)
					BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorld, this, nameof(PhysicsWorld));
			}
		}

		private float mPhysicsWorldGravityX = 0.0f;
		/// <summary>
		/// x component of physics world gravity
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldGravityX
		{
			get
			{
				if (inheritPhysicsSettings && inheritedSettings != null)
					return inheritedSettings.PhysicsWorldGravityX;
				return Changeable.GetValue(mPhysicsWorldGravityX);
			}
			set
			{
				if (inheritedSettings != null)
					BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityX, this, nameof(PhysicsWorldGravityX));
			}
		}

		private float mPhysicsWorldGravityY = 10.0f;
		/// <summary>
		/// y component of physics world gravity
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldGravityY
		{
			get
			{
				if (inheritPhysicsSettings && inheritedSettings != null)
					return inheritedSettings.PhysicsWorldGravityY;
				return Changeable.GetValue(mPhysicsWorldGravityY);
			}
			set
			{
				if (inheritedSettings != null)
					BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityY, this, nameof(PhysicsWorldGravityY));
			}
		}

		private float mPhysicsWorldPixToMetres = 0.1f;
		/// <summary>
		/// Pixels per meter in the physics simulation.
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldPixToMetres
		{
			get
			{
				if (inheritPhysicsSettings && inheritedSettings != null)
					return inheritedSettings.PhysicsWorldPixToMetres;
				return Changeable.GetValue(mPhysicsWorldPixToMetres);
			}
			set
			{
				if (inheritedSettings != null)
					BreakInheritance();
				Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldPixToMetres, this, nameof(PhysicsWorldPixToMetres));
			}
		}

		/// <summary>
		/// Clears the flag and, only if it had been set, copies the inherited values into the local
		/// fields. For example, a parent has gravity Y 5 and the child has local 10 while
		/// inheriting, so the getter shows 5. After this call the local field holds 5, and the room
		/// keeps showing the values it had.
		/// </summary>
		internal void BreakInheritance()
		{
			var ip = inheritPhysicsSettings;
			inheritPhysicsSettings = false;
			if (ip)
				UpdateInheritance();
		}

		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				// Reflection picks the four public [CanInherit] properties. Each value is read
				// from the inherited settings and written through the matching setter.
				foreach (var prop in GetType().GetProperties())
				{
					if (prop.IsDefined(typeof(CanInheritAttribute)))
					{
						prop.SetValue(this, prop.GetValue(inheritedSettings));
					}
				}
			}
			// Thrown even when there is no inherited room and nothing was copied.
			Throw_Change(nameof(inheritPhysicsSettings));
		}

		#endregion

		#region IChangeable Interface
		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		#region Change and Undo

		bool IChangeable.EventsSuppressed { get; set; }


		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		object IChangeable.Undo()
		{
			// Undo and Redo hand back this object itself. The surrounding Pre and Post hooks only
			// forward to Owner.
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
			if (_cmd == null)
				return;
			Owner?.StoreUndoCommand(_cmd);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// Defaults the reported object to this instance. The same property name and object are
			// then passed to the owner, so a room sees changes to its settings.
			if (_object == null)
				_object = this;
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		#endregion Change and Undo

		#region Watch

		/// <summary>
		/// Maps a property name to the callbacks registered for it through StartWatchingForChange.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
		#endregion Watch

		#endregion IChangeable Interface
	}
}
