/*
 * Holds a room's physics flag, gravity and pixel-to-metre ratio, each either stored locally or
 * read through from the inherited room's physics settings while inheritPhysicsSettings is on.
 * Writing any value while an inherited room exists first breaks inheritance. That copies the
 * parent's current values into the local fields through reflection over the CanInherit properties,
 * so the new value lands on a full local copy. Change notifications reach local watchers and then
 * Owner, and undo and redo hooks are forwarded to Owner.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMRoomPhysicsSettings : IChangeable
	{
		/// <summary>
		/// The ID of inherited room
		/// </summary>
		private GMRoom mInheritedRoom;

		public GMRoom inheritedRoom
		{
			get
			{
				return Changeable.GetValue(this.mInheritedRoom);
			}
			set
			{
				// OnInheritedRoomChange is passed as the change callback, so changes reported by
				// the inherited room mark the owning room dirty.
				Changeable.SetResource(ref this.mInheritedRoom, value, OnInheritedRoomChange, null);
				Throw_Change();
			}
		}
		
		private void OnInheritedRoomChange( object _sender, string _property )
		{
			( Owner as GMRoom )?.SetDirty();
		}

		/// <summary>
		/// Null whenever no inherited room is set, which makes every getter fall back to its local
		/// field.
		/// </summary>
		private GMRoomPhysicsSettings inheritedSettings => inheritedRoom?.physicsSettings;

		private bool mInheritPhysicsSettings;

		[DataMember]
		public bool inheritPhysicsSettings
		{
			get
			{
				return Changeable.GetValue( mInheritPhysicsSettings );
			}
			set
			{
				// The copy runs while the flag is still false. The setters it calls then find
				// inheritance already off and skip another copy. Setting the flag first would make
				// each copied setter turn inheritance back off.
				if ( value )
				{
					UpdateInheritance();
				}
				Changeable.SetValueAndThrowChangeIn( value, ref this.mInheritPhysicsSettings, this, "inheritPhysicsSettings", true );
			}
		}

		/// <summary>
		/// The physics world
		/// </summary>
		private bool mPhysicsWorld;
		/// <summary>
		/// The X gravity for the physics world
		/// </summary>
		private float mPhysicsWorldGravityX = 0;
		/// <summary>
		/// The Y gravity for the physics world
		/// </summary>
		private float mPhysicsWorldGravityY = 10f;
		/// <summary>
		/// The pix to meters ratio for the physics world
		/// </summary>
		private float mPhysicsWorldPixToMetres = 0.1f;
		
		/// <summary>
		/// The physics world
		/// </summary>
		[DataMember]
		[CanInherit]
		public bool PhysicsWorld
		{
			get
			{
				if ( inheritPhysicsSettings && inheritedSettings != null )
				{
					return inheritedSettings.PhysicsWorld;
				}
				
				return Changeable.GetValue(this.mPhysicsWorld);
			}
			set
			{
				if ( inheritedSettings != null )
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref this.mPhysicsWorld, this, "PhysicsWorld", true);
			}
		}

		/// <summary>
		/// The X gravity for the physics world
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldGravityX
		{
			get
			{
				if ( inheritPhysicsSettings && inheritedSettings != null )
				{
					return inheritedSettings.PhysicsWorldGravityX;
				}
				
				return Changeable.GetValue(this.mPhysicsWorldGravityX);
			}
			set
			{
				if ( inheritedSettings != null )
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref this.mPhysicsWorldGravityX, this, "PhysicsWorldGravityX", true);
			}
		}

		/// <summary>
		/// The Y gravity for the physics world
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldGravityY
		{
			get
			{
				if ( inheritPhysicsSettings && inheritedSettings != null )
				{
					return inheritedSettings.PhysicsWorldGravityY;
				}
				
				return Changeable.GetValue(this.mPhysicsWorldGravityY);
			}
			set
			{
				if ( inheritedSettings != null )
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref this.mPhysicsWorldGravityY, this, "PhysicsWorldGravityY", true);
			}
		}

		/// <summary>
		/// The pix to meters ratio for the physics world
		/// </summary>
		[DataMember]
		[CanInherit]
		public float PhysicsWorldPixToMetres
		{
			get
			{
				if ( inheritPhysicsSettings && inheritedSettings != null )
				{
					return inheritedSettings.PhysicsWorldPixToMetres;
				}
				
				return Changeable.GetValue(this.mPhysicsWorldPixToMetres);
			}
			set
			{
				if ( inheritedSettings != null )
				{
					BreakInheritance();
				}
				Changeable.SetValueAndThrowChangeIn(value, ref this.mPhysicsWorldPixToMetres, this, "PhysicsWorldPixToMetres", true);
			}
		}

		/// <summary>
		/// The flag is cleared before copying, so the BreakInheritance calls made by the copying
		/// setters see false and don't recurse. The copy only happens if inheritance was on.
		/// </summary>
		internal void BreakInheritance()
		{
			bool oldInherit = inheritPhysicsSettings;
			inheritPhysicsSettings = false;
			if ( oldInherit )
			{
				UpdateInheritance();
			}
		}

		/// <summary>
		/// Reads each CanInherit property's effective value from the parent (which may itself
		/// inherit further up) and writes it through this object's setter. The
		/// inheritPhysicsSettings change is raised even without a parent.
		/// </summary>
		private void UpdateInheritance()
		{
			if ( inheritedSettings != null )
			{
				foreach ( var property in GetType().GetProperties() )
				{
					if ( property.IsDefined(typeof(CanInheritAttribute)) )
					{
						property.SetValue( this, property.GetValue( inheritedSettings ) );
					}
				}
			}
			Throw_Change("inheritPhysicsSettings");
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

		void IChangeable.StoreUndoCommand( IUndoCommand _cmd )
		{
			// Null commands are dropped; all others go to Owner.
			if ( _cmd == null )
			{
				return;
			}
			
			Owner?.StoreUndoCommand(_cmd);
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
			new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// CallerMemberName fills in the calling property, for example "inheritedRoom". The sender
		/// defaults to this; local watchers are notified before the change bubbles to Owner.
		/// </summary>
		public void Throw_Change( [CallerMemberName] string _property = null, object _object = null, bool _setDirty = true )
		{
			if ( _object == null )
			{
				_object = this;
			}
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange( ChangedEventCallback _callback, string _property )
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange( ChangedEventCallback _callback, string _property )
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
	}
}
