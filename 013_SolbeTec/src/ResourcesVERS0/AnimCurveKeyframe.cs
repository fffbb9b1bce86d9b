/*
 * Holds a keyframe value that points to an animation curve in one of two ways: as a link to a
 * separate curve asset (AnimCurveId) or as a curve stored inline (EmbeddedAnimCurve). AnimCurve
 * returns whichever is in use, preferring the embedded curve. Once a parent track is known, from
 * the constructor or from PostDeserialise, assignments to the link go through that track.
 * PostDeserialise also attaches an embedded curve to the parent and registers the link for
 * reference patching. JSON read, write and legacy upgrade go through Json.NET with the shared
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
	public class AnimCurveKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
	{
		private GMAnimCurve mAnimCurveId = null;
		[DataMember]
		public GMAnimCurve EmbeddedAnimCurve;

		private GMRealTrack mParent = null;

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
			// When Downgrade is set, this reports the internal 1.0 version; otherwise it reports a
			// fixed "2.0". The empty setter lets the value be read back in without storing it.
			get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }
		
		private SerialiseVersion version = new SerialiseVersion(1, 0);
		
		/// <summary>
		/// True when either source is present. For example, it is true for a keyframe that has only
		/// a link and no embedded curve.
		/// </summary>
		public bool IsCurveKey { get { return EmbeddedAnimCurve != null || AnimCurve != null; } }

		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMAnimCurve AnimCurveId
		{
			get
			{
				return mAnimCurveId;
			}
			set
			{
				// With a parent track, the track is passed the backing field by ref together with
				// the property name. Without one, for example after default construction or before
				// PostDeserialise, the field is assigned directly.
				if (mParent != null)
				{
					mParent.UpdateResourceReference<GMAnimCurve>(value, ref mAnimCurveId, "AnimCurveId");
				}
				else
				{
					mAnimCurveId = value;
				}

			}
		}

		public bool ShouldSerializeEmbeddedAnimCurve
		{
			get { return EmbeddedAnimCurve != null; }
		}

		public bool ShouldSerializeAnimCurveId
		{
			get { return AnimCurveId != null; }
		}

		
		public GMAnimCurve AnimCurve
		{
			get
			{
				// If both are set, the embedded curve wins and the link is ignored here.
				if (EmbeddedAnimCurve == null)
					return AnimCurveId;
				return EmbeddedAnimCurve;
			}
		}
		public AnimCurveKeyframe()
		{
		}

		/// <summary>
		/// Create an animcurve keyframe
		/// </summary>
		/// <param name="_animCurve"> AnimCurve </param>
		/// <param name="_embedded"> AnimCurve's ".embedded" flag </param>
		/// <param name="_realTrack">Parent track</param>
		public AnimCurveKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
		{
			// The parent must be stored before AnimCurveId is assigned so that the assignment is
			// routed through the track.
			mParent = _realTrack;

			AnimCurveId = _animCurve;
			// For _embedded = true, the end state is EmbeddedAnimCurve = _animCurve and
			// AnimCurveId = null. For false, it is the link only, with no embedded curve.
			EmbeddedAnimCurve = _embedded ? new GMAnimCurve() : null;
			if (_embedded)
			{
				EmbeddedAnimCurve = _animCurve;
				AnimCurveId = null;
			}
		}

		/// <summary>
		/// mParent stays null here, so both assignments are direct.
		/// </summary>
		protected AnimCurveKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
		{
			AnimCurveId = _animCurve;
			EmbeddedAnimCurve = _curve;
		}

		public virtual IKeyframeData Clone()
		{
			// Keeps the linked asset and duplicates only an embedded curve, so a linked-only
			// keyframe stays linked-only.
			return new AnimCurveKeyframe(AnimCurveId, CloneEmbeddedCurve());
		}

		/// <summary>
		/// Returns null when there is no embedded curve. The "as" cast also yields null if
		/// Duplicate returns some other type.
		/// </summary>
		protected GMAnimCurve CloneEmbeddedCurve()
		{
			if (EmbeddedAnimCurve == null)
				return null;
			return EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
		}

		public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
			// A parent that is not a GMRealTrack leaves mParent null, so later link assignments
			// bypass the track.
			mParent = _parent as GMRealTrack;

			if (EmbeddedAnimCurve != null)
			{
				// The embedded curve is parented to the owning resource, not to this keyframe,
				// before its own post-load step runs.
				EmbeddedAnimCurve.parent = _parent;
				EmbeddedAnimCurve.PostDeserialise(_project);
			}

			if (AnimCurveId != null)
			{
				// The property name matches the one the setter passes, so patching and reference
				// updates refer to the same member.
				_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(AnimCurveId, "AnimCurveId"));
				AnimCurveId.AddReference(_parent);
			}
		}

		/// <summary>
		/// Only the linked asset is reported. A keyframe with only an embedded curve returns null.
		/// </summary>
		public ResourceBase GetResource()
		{
			return AnimCurveId;
		}

		#region Serialisation
		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}
		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
		}
		/// <summary>
		/// Deserialises onto an existing object.
		/// </summary>
		public bool Populate(string _object)
		{
			// Parse or populate errors are shown to the user and reported as false instead of
			// being thrown.
			try
			{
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
			JObject root = JObject.Parse(_object);
			// The rename runs only when no loaded version was recorded and the legacy key exists.
			// For example, {"animcurve":{...}} becomes {"EmbeddedAnimCurve":{...}}.
			if (null == loadedVersion && root.ContainsKey("animcurve"))
			{
				root["EmbeddedAnimCurve"] = root["animcurve"];
				root.Property("animcurve").Remove();
			}
			return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
		}
		public bool Verify(string _object)
		{
			// This is an exact string comparison with a fresh serialisation, so any difference in
			// formatting or property order counts as a mismatch.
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
		/// Undo and Redo return this object unchanged. The surrounding Pre/Post calls only forward
		/// to Owner.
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
			// Null commands are dropped, and without an Owner every command is discarded.
			if (_cmd == null)
				return;
			if (Owner != null)
				Owner.StoreUndoCommand(_cmd);
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties
		= new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// Local watchers are notified first, then the same property name bubbles up to Owner. The
		/// property name defaults to the calling member's name, and the object defaults to this
		/// keyframe.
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
}
