using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// A property of an effect
	/// </summary>
	[DataContract]
	public class GMEffectProp : IChangeable
	{
		#region Serialised Properties

		/// <summary>
		/// The type of effect property.
		/// </summary>
		[DataMember]
		public eEffectPropType type
		{
			get { return Changeable.GetValue( mType ); }
			set { Changeable.SetValueAndThrowChangeIn( value, ref mType, this, "type", true ); }
		}
		private eEffectPropType mType;

		/// <summary>
		/// The name of the effect property.
		/// </summary>
		[DataMember]
		public string name
		{
			get { return Changeable.GetValue( mName ); }
			set { Changeable.SetValueAndThrowChangeIn( value, ref mName, this, "name", true ); }
		}
		private string mName;

		/// <summary>
		/// The value of the effect property.
		/// </summary>
		[DataMember]
		public string value
		{
			get { return Changeable.GetValue( mValue ); }
			set
			{
				// The property's owner is the collection holding it, and that collection's owner
				// is the layer.
				GMRLayer l = Owner?.Owner as GMRLayer;
				// Editing a value while the layer inherits its settings breaks the link, so that
				// the edit is not hidden by the parent's value.
				if( l != null && l.inheritedLayer != null && l.inheritLayerSettings )
					l.BreakInheritance( true );
				Changeable.SetValueAndThrowChangeIn( value, ref mValue, this, "value", true );
			}
		}
		private string mValue;

		/// <summary>
		/// Copies the value straight into the field, so no inheritance is broken and no undo
		/// command is stored, but a change is still raised.
		/// </summary>
		internal void CopyValue( GMEffectProp _prop )
		{
			if( _prop != null )
			{
				mValue = _prop.value;
				Throw_Change( "value", null, true );
			}
		}

		#endregion //Serialised Properties
		
		#region Life Cycle

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GMEffectProp()
		{
		}

		/// <summary>
		/// Constructs a property from its parts
		/// </summary>
		/// <param name="_type">The type of the property</param>
		/// <param name="_name">The name of the property</param>
		/// <param name="_value">The value of the property</param>
		public GMEffectProp( eEffectPropType _type, string _name, string _value )
		{
			// The constructors write the fields directly, so building a property raises no change
			// and stores no undo.
			this.mType = _type;
			this.mName = _name;
			this.mValue = _value;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="_other">The GMEffectProp to copy from</param>
		public GMEffectProp( GMEffectProp _other )
		{
			this.mType = _other.mType;
			this.mName = _other.mName;
			this.mValue = _other.mValue;
		}

		#endregion //Life Cycle

		#region IChangeable Implementation
		
		/// <summary>
		/// Owner is not serialised and must be set again by the containing collection after
		/// loading.
		/// </summary>
		[SolbeTec.Inspector23.InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }
		/// <summary>
		/// Indicates that an undo event is about to occur (for pre-store)
		/// </summary>
		void IChangeable.PreUndo() { if( Owner != null ) Owner.PreUndo(); }
		/// <summary>
		/// Indicates an undo event (for store reference)
		/// </summary>
		object IChangeable.Undo() { return this; }
		/// <summary>
		/// Indicates that an undo event is complete (for post-store)
		/// </summary>
		void IChangeable.PostUndo() { if( Owner != null ) Owner.PostUndo(); }

		/// <summary>
		/// Indicates that a redo event is about to occur (for pre-store)
		/// </summary>
		void IChangeable.PreRedo() { if( Owner != null ) Owner.PreRedo(); }
		/// <summary>
		/// Indicates a redo event (for store reference)
		/// </summary>
		object IChangeable.Redo() { return this; }
		/// <summary>
		/// Indicates that a redo event is complete (for post-store)
		/// </summary>
		void IChangeable.PostRedo() { if( Owner != null ) Owner.PostRedo(); }

		/// <summary>
		/// Indicates that an undo command should be stored in the parent container
		/// </summary>
		/// <param name="_cmd">The command to store</param>
		void IChangeable.StoreUndoCommand( IUndoCommand _cmd )
		{
			// A null command is ignored, and so is any command when there is no owner, so nothing
			// is recorded for an unowned property.
			if( _cmd == null )
				return;

			if( Owner != null )
				Owner.StoreUndoCommand( _cmd );
		}

		public void Throw_Change( [System.Runtime.CompilerServices.CallerMemberName] String _property = null, Object _object = null, bool _setDirty = true )
		{
			// Listeners on this property are notified first, then the change propagates up through
			// the owners with its dirty flag kept.
			if( _object == null )
				_object = this;
			Changeable.ThrowChangeIn( this.watchedProperties, _property, _object );
			if( Owner != null )
				Owner.Throw_Change( _property, _object, _setDirty );
		}
		private readonly Dictionary<String, List<ChangedEventCallback>> watchedProperties = new Dictionary<String,List<ChangedEventCallback>>();
		void IChangeable.StartWatchingForChange( ChangedEventCallback _callback, String _property ) { Changeable.StartWatchingForChangeIn( this.watchedProperties, _callback, _property ); }
		void IChangeable.StopWatchingForChange(  ChangedEventCallback _callback, String _property ) { Changeable.StopWatchingForChangeIn(  this.watchedProperties, _callback, _property ); }
		
		#endregion //IChangeable Implementation
	}



	/// <summary>
	/// An effects layer
	/// </summary>
	[DataContract]
	public class GMREffectLayer : GMRLayer, IResourceContainer
	{
		/// <summary>
		/// Sets up the object after deserialisation.
		/// </summary>
		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise( _project );

			UpdateInheritance();

			// Patch back id references
			parent?.m_refPatchList.AddRange( m_refPatchList );

			// Remove any bad elements.
			RemoveBadReferences();
		}
	}
}
