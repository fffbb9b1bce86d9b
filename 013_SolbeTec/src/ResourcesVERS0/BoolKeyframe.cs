/*
 * Wraps one boolean as keyframe data and serialises it to JSON through Json.NET with the shared
 * default settings. GetResource returns null and PostDeserialise does nothing, so there is nothing
 * to resolve after loading. Changes go first to watchers registered on this keyframe and then up
 * to the optional Owner, which also receives the undo and redo hooks.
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
	public class BoolKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			// Reports the runtime type name. The empty setter lets JSON that carries this field
			// load without error, but the loaded value is discarded.
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		/// <summary>
		/// Json.NET calls this by its ShouldSerialize naming convention, so TypeTag is written only
		/// when not downgrading.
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
				// Normal saves stamp "2.0". Downgraded saves write the private version field,
				// which is 1.0 as initialised.
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		[DataMember]
		public bool Value { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		#region Construction

		public BoolKeyframe()
			: base()
		{
		}

		public BoolKeyframe(bool value)
			: base()
		{
			Value = value;
		}

		#endregion // Construction
		#region Implementing I Keyframe

		public IKeyframeData Clone()
		{
			return new BoolKeyframe(Value);
		}

		#endregion

		public void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
		}

		public ResourceBase GetResource()
		{
			return null;
		}

		#region Serialising

		public virtual string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public virtual object Deserialise(string _object)
		{
			// The non-generic overload returns whatever Json.NET builds under the default
			// settings, not a BoolKeyframe by declared type.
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
				// On bad input the message is shown and false is returned. Properties set before
				// the error keep their new values.
				MessageIO.ShowError(ex.Message);
				return false;
			}
		}

		public virtual string Upgrade(string _object)
		{
			// Parses and re-serialises without renaming anything, so only the layout can change.
			// Malformed JSON throws from JObject.Parse.
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public virtual bool Verify(string _object)
		{
			string serialised = Serialise();
			// Uses ordinal string equality, so the same data with different whitespace or property
			// order still returns false.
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
			if (_cmd == null)
			{
				return;
			}
			Owner?.StoreUndoCommand(_cmd);
		}

		/// <summary>
		/// CallerMemberName fills _property with the caller's name. A null _object becomes this
		/// before local watchers are notified, and then Owner is notified.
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

		#endregion   // Implementing I Changeable
	}
}
