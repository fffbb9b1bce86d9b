/*
 * Defines two keyframe types that hold lists of event name strings. MessageEventKeyframe uses a
 * plain List. MomentsEventKeyframe uses a ResourceList whose Owner is set to the keyframe in
 * PostDeserialise. Both serialise through Json.NET with the shared default settings and forward
 * undo, redo and change notifications to an optional Owner. Clone copies the list, so adding or
 * removing names on a clone leaves the source alone. GetResource returns null for both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class MessageEventKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			// Reports the runtime type name; loaded values are dropped by the empty setter.
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		/// <summary>
		/// Json.NET's ShouldSerialize convention applies here, so TypeTag is left out of downgraded
		/// output.
		/// </summary>
		public bool ShouldSerializeTypeTag()
		{
			return !JSONSerialiseInfo.Downgrade;
		}

		[DataMember]
		public string resourceVersion
		{
			get
			{
				// Current saves write "2.0"; downgraded ones write the private version, 1.0.
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		/// <summary>
		/// May be null. Clone keeps a null list null instead of creating an empty one.
		/// </summary>
		[DataMember]
		public List<string> Events { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		public MessageEventKeyframe()
		{
		}

		#region Implementing I Keyframe

		public IKeyframeData Clone()
		{
			// Builds a new list of the same strings, so list edits on either keyframe do not
			// affect the other.
			return new MessageEventKeyframe
			{
				Events = (this.Events == null ? null : new List<string>(this.Events))
			};
		}

		public void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
		}

		public ResourceBase GetResource()
		{
			return null;
		}

		#endregion   // Implementing I Keyframe

		#region Serialising

		public virtual string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public virtual object Deserialise(string _object)
		{
			// This is the untyped overload, so the result type depends on the default settings.
			return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public virtual bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				// On error the message is shown and false is returned; properties read before the
				// error keep their new values.
				MessageIO.ShowError(ex.Message);
				return false;
			}
		}

		public virtual string Upgrade(string _object)
		{
			// Normalises formatting only; no fields are renamed for this type.
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public virtual bool Verify(string _object)
		{
			string serialised = Serialise();
			// Compares a fresh serialisation with _object using ordinal string equality.
			return _object == serialised;
		}

		#endregion   // Serialising

		#region Implementing I Changeable

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			// These hooks hold no undo state of their own. Pre and Post calls go to Owner when
			// there is one, and Undo and Redo just return this.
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
			if (_cmd == null)
			{
				// A null command is dropped here, and any command is dropped when Owner is null.
				return;
			}
			Owner?.StoreUndoCommand(_cmd);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// _property defaults to the caller's name. Local watchers hear about the change before
			// the Owner does.
			if (_object == null)
			{
				_object = this;
			}
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			// Callbacks are kept in this keyframe's own watchedProperties map through the
			// Changeable helpers.
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		#endregion   // Implementing I Changeable
	}
	
	[DataContract]
	public class MomentsEventKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		public bool ShouldSerializeTypeTag()
		{
			return !JSONSerialiseInfo.Downgrade;
		}

		[DataMember]
		public string resourceVersion
		{
			get
			{
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		/// <summary>
		/// A ResourceList so that, once PostDeserialise has run, the list's Owner is this keyframe.
		/// </summary>
		[DataMember]
		public ResourceList<string> Events { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		public MomentsEventKeyframe()
		{
		}

		#region Implementing I Keyframe

		/// <summary>
		/// Returns a MomentsEventKeyframe with the names copied into a list that it owns.
		/// </summary>
		public IKeyframeData Clone()
		{
			MomentsEventKeyframe clone = new MomentsEventKeyframe { Events = (this.Events == null ? null : new ResourceList<string>(this.Events)) };
			// PostDeserialise ignores both of its arguments, so nulls are fine. It points the new
			// list's Owner at the clone rather than at this keyframe.
			clone.PostDeserialise(null, null);
			return clone;
		}

		public void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
			// Runs after loading and from Clone, and does nothing when Events is null.
			if (Events != null)
			{
				Events.Owner = this;
			}
		}

		public ResourceBase GetResource()
		{
			return null;
		}
		#endregion   // Implementing I Keyframe

		#region Serialising

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			// Untyped overload; the type of the returned object comes from the default settings.
			return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				// Failure is reported to the user and signalled by returning false.
				MessageIO.ShowError(ex.Message);
				return false;
			}
		}

		public string Upgrade(string _object)
		{
			// Re-serialises parsed JSON unchanged apart from layout.
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string serialised = Serialise();
			// Any textual difference, including whitespace, yields false.
			return _object == serialised;
		}

		#endregion   // Serialising

		#region Implementing I Changeable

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
			// Null commands stop here; others go to Owner when one is set.
			if (_cmd == null)
			{
				return;
			}
			Owner?.StoreUndoCommand(_cmd);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// A null _object is replaced by this, then watchers and the Owner are notified in that
			// order.
			if (_object == null)
			{
				_object = this;
			}
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			// Stores the callback under the property name in watchedProperties.
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		#endregion   // Implementing I Changeable
	}
}
