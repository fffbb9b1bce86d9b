/*
 * Holds a keyframe value that links to a single asset through Id. Subclasses narrow the
 * constructor and Clone to one asset type each: sprite, object, sequence or particle system. Once
 * PostDeserialise has stored the parent resource, Id assignments are routed through that parent.
 * PostDeserialise registers the link for patching only when the asset is hosted in a different
 * file from the parent. Serialisation members are virtual and use Json.NET with the shared
 * settings, and change and undo notifications are forwarded to Owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class AssetKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
	{
		private ResourceBase mId = null; // GMSprite, GMObject, GMSequence, GMParticleSystem
		/// <summary>
		/// This is set only by PostDeserialise. Before that it stays null, so the Id setter assigns
		/// the field directly.
		/// </summary>
		private ResourceBase mParent = null;
		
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
			// Downgrade output carries the internal 1.0 version; otherwise the value is a fixed
			// "2.0". The setter ignores input.
			get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }
		
		private SerialiseVersion version = new SerialiseVersion(1, 0);
		
		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public ResourceBase Id
		{
			get
			{
				return mId;
			}
			set
			{
				// With a parent, the parent is passed the backing field by ref and the name "Id",
				// which is the same name PostDeserialise registers.
				if (mParent != null)
				{
					mParent.UpdateResourceReference<ResourceBase>(value, ref mId, "Id");
				}
				else
				{
					mId = value;
				}

			}
		}
		public AssetKeyframe()
		{
		}

		/// <summary>
		/// mParent is still null here, so Id is stored directly.
		/// </summary>
		public AssetKeyframe(ResourceBase _id)
		{
			Id = _id;
		}

		public virtual IKeyframeData Clone()
		{
			// The clone shares the same linked asset but has no parent until it goes through
			// PostDeserialise itself.
			return new AssetKeyframe(Id);
		}

		public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
			mParent = _parent;

			// A null Id is skipped. If the parent and the asset return the same hosted file path,
			// no patch entry is added and no reference is recorded.
			if (Id != null && _parent.GetHostedFilePath() != Id.GetHostedFilePath())
			{
				_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(Id, "Id"));
				Id.AddReference(_parent);
			}
		}

		/// <summary>
		/// Returns the linked asset, or null when none is set.
		/// </summary>
		public ResourceBase GetResource()
		{
			return Id;
		}

		#region Serialisation
		public virtual string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}
		public virtual object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
		}
		public virtual bool Populate(string _object)
		{
			try
			{
				// Failures are shown to the user and reported as false instead of being thrown.
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch(Exception e)
			{
				MessageIO.ShowError(e.Message);
				return false;
			}
		}
		public virtual string Upgrade(string _object)
		{
			// No properties are renamed. The JSON is parsed and written back with the default
			// settings, so malformed input throws from JObject.Parse.
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}
		public virtual bool Verify(string _object)
		{
			// This is an exact string match against a fresh serialisation of the current state.
			string me = this.Serialise();
			return _object == me;
		}
		#endregion
		#region IChangeable
		
		[Inspector.InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			if (Owner != null)
				Owner.PreUndo();
		}

		/// <summary>
		/// Returns this object without restoring any state. Owner handles the work around the undo
		/// and redo steps.
		/// </summary>
		object IChangeable.Undo()
		{
			return this;
		}

		void IChangeable.PostUndo()
		{
			if (Owner != null)
				Owner.PostUndo();
		}

		void IChangeable.PreRedo()
		{
			if (Owner != null)
				Owner.PreRedo();
		}

		object IChangeable.Redo()
		{
			return this;
		}

		void IChangeable.PostRedo()
		{
			if (Owner != null)
				Owner.PostRedo();
		}

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			// Null commands are ignored, and with no Owner every command is discarded.
			if (_cmd == null)
				return;
			if (Owner != null)
				Owner.StoreUndoCommand(_cmd);
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties
		= new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// Local watchers fire before the change bubbles to Owner. When no object is given, this
		/// keyframe is reported as the changed object.
		/// </summary>
		public void Throw_Change
		([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			if (_object == null)
				_object = this;

			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			if (Owner != null)
				Owner.Throw_Change(_property, _object, _setDirty);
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

	[DataContract]
	public class AssetSpriteKeyframe : AssetKeyframe
	{
		public AssetSpriteKeyframe() : base() { }

		public AssetSpriteKeyframe(GMSprite _sprite)
		: base(_sprite) { }
		
		public override IKeyframeData Clone()
		{
			// If Id holds something other than a GMSprite, the cast yields null and the clone has
			// no link.
			return new AssetSpriteKeyframe(Id as GMSprite);
		}
	}

	[DataContract]
	public class AssetInstanceKeyframe : AssetKeyframe
	{
		public AssetInstanceKeyframe() : base() { }

		public AssetInstanceKeyframe(GMObject _object)
		: base(_object) { }

		public override IKeyframeData Clone()
		{
			// A non-GMObject Id becomes a null link in the clone.
			return new AssetInstanceKeyframe(Id as GMObject);
		}
	}

	[DataContract]
	public class AssetSequenceKeyframe : AssetKeyframe
	{
		public AssetSequenceKeyframe() : base() { }

		public AssetSequenceKeyframe(GMSequence _sequence)
		: base(_sequence) { }
		
		public override IKeyframeData Clone()
		{
			// A non-GMSequence Id becomes a null link in the clone.
			return new AssetSequenceKeyframe(Id as GMSequence);
		}
	}

	[DataContract]
	public class AssetParticleSystemKeyframe : AssetKeyframe
	{
		public AssetParticleSystemKeyframe() : base() { }

		public AssetParticleSystemKeyframe(GMParticleSystem _asset)
		: base(_asset) { }
		
		public override IKeyframeData Clone()
		{
			// A non-GMParticleSystem Id becomes a null link in the clone, the same as the other
			// typed subclasses.
			return new AssetParticleSystemKeyframe(Id as GMParticleSystem);
		}
	}
}
