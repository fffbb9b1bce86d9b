using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Core.Utils;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC.Sequences
{
	/// <summary>
	/// The tag that links a track to another (read by GMBaseTrack_Model, beside
	/// DisableTag and InvisibleTag).
	/// </summary>
	[DataContract]
	public class LinkTag : ITag
	{
		[DataMember(Name = "destination")]
		public Guid DestinationId { get; set; }

		public string LocalisedName => ("Tag_Link_Name");

		public string LocalisedDescription => ("Tag_Link_Description");

		public string Icon => "Alice/icon_link.png";

		public bool Vectorized => false;

		public int UniqueTagTypeId => (int)eBuiltinTag.Link;

		public ITag DeepClone()
		{
			return new LinkTag { DestinationId = DestinationId };
		}

		public bool CanApplyToMultiselection(IEnumerable<GMBaseTrack_Controller> _tracks)
		{
			return false;
		}

		public void BeginEdit(IWindowInterface _interface, GMBaseTrack_Controller[] _tracks, EmptyCallback setupComplete)
		{
			setupComplete();
		}
	}

	/// <summary>
	/// Names of the built-in tracks (read by GMBaseTrack_Model): a track named
	/// "x" or "rotation" is the built-in one of that name, matched without case and underscores.
	/// </summary>
	public static class TrackNames
	{
		static string Plain(string _name) => _name.Replace("_", "").ToLowerInvariant();

		public static eBuiltinTrack GetBuiltinTrackFromName(string _name)
		{
			if (!string.IsNullOrEmpty(_name))
			{
				foreach (eBuiltinTrack track in Enum.GetValues(typeof(eBuiltinTrack)))
				{
					if (track != eBuiltinTrack.UserDefined && Plain(track.ToString()) == Plain(_name))
						return track;
				}
			}
			return eBuiltinTrack.UserDefined;
		}

		/// <summary>The language key of a built-in track's name ("Track_Rotation").</summary>
		public static string GetLocalisedTrackName(eBuiltinTrack _track)
		{
			return "Track_" + _track.ToString().Trim('_');
		}
	}

	/// <summary>
	/// Turns a plain value into the keyframe data that holds it (called by GMBaseTrack_Model):
	/// numbers become RealKeyframe, and so on; false when no keyframe kind holds it.
	/// </summary>
	public static class SequenceExtensionManager
	{
		public static bool TryMakeKeyframe(object _value, out IKeyframeData _keyframe)
		{
			switch (_value)
			{
				case IKeyframeData data: _keyframe = data; break;
				case bool b: _keyframe = new BoolKeyframe(b); break;
				case float f: _keyframe = new RealKeyframe(f); break;
				case double d: _keyframe = new RealKeyframe((float)d); break;
				case int i: _keyframe = new RealKeyframe(i); break;
				case string s: _keyframe = new StringKeyframe(s); break;
				case Guid g: _keyframe = new GuidKeyframe(g); break;
				case Colour c: _keyframe = new ColorKeyframe(c); break;
				default: _keyframe = null; break;
			}
			return _keyframe != null;
		}
	}
}
