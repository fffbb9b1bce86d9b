/*
 * Models an animation curve resource made of channels of curve points. A curve is either stored on
 * its own under animcurves or embedded in a track, and that choice changes how it is named,
 * renamed and duplicated. Property setters go through Changeable so that edits raise change
 * notifications. After deserialising, curves on rotation or orientation tracks have their channels
 * padded to equal point counts, and then each channel is reparented and post-deserialised. Upgrade
 * rewrites older JSON by copying the first channel's function up onto the curve.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// A resource representing an animation curve
	/// </summary>
	[DataContract]
	[InspectableClass]
	public class GMAnimCurve : ResourceBase
	{
		private eAnimCurveType mFunction;

		#region Properties

		/// <summary>
		/// Whether this object is embedded within another resource
		/// </summary>
		public bool IsEmbedded
		{
			get
			{
				// While the project is loading, parents may not be wired yet, so every curve
				// counts as standalone.
				if ( ProjectInfo.IsLoading )
					return false;

				return parent is GMBaseTrack;
			}
		}

		// Getter for DNAdaptor
		public GMAnimCurveChannel GetChannel( int _chanIndex )
		{
			// An index out of range gives null instead of throwing.
			if ( _chanIndex >= 0 && _chanIndex < channels.Count ) {
				return channels[ _chanIndex ];
			}

			return null;
		}

		[DataMember]
		[Inspectable( "AnimCurve_CurveType", Category = "Inspector_Category_Properties", Order = 100 )]
		public eAnimCurveType function
		{
			get
			{
				return Changeable.GetValue( mFunction );
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn( value, ref mFunction, this, "function", true );
			}
		}

		[DataMember]
		[Inspectable( "", null, eFieldType.CUSTOM, Category = "Inspector_Category_Channels", CustomLayout = "Inspector_AnimCurve_Channels", AllowCoalesce = false, Order = 200 )]
		public ResourceList<GMAnimCurveChannel> channels
		{
			get
			{
				return Changeable.GetValue( mChannels );
			}
			set
			{
				Changeable.SetValueAndAlwaysThrowChangeIn( value, ref mChannels, this, "channels", true );
			}
		}
		private ResourceList<GMAnimCurveChannel> mChannels = new ResourceList<GMAnimCurveChannel>();
		#endregion

		public GMAnimCurve()
		{
			version = new SerialiseVersion( 1, 2 );
		}

		public override string GetPath( string _name = null )
		{
			// An embedded curve has no file of its own; a standalone curve named "walk" maps to
			// "walk.yy".
			return IsEmbedded ? ( string.Empty ) : ( ( _name ?? name ?? string.Empty ) + ".yy" );
		}

		public override string GetDirectory( string _name = null )
		{
			return FileIO.PathCombine( "animcurves", _name ?? name ?? string.Empty );
		}

		protected override bool Rename( string _newName )
		{
			// Returning true without calling base leaves the name unchanged for read-only active
			// projects and for embedded curves.
			if ( IsActive && project?.isReadOnly == true )
				return true;

			if ( IsEmbedded )
				return true;

			return base.Rename( _newName );
		}

		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise( _project );

			// An animcurve embedded within a rotation or orientation track
			// must have the same number of points on each of its channels.
			if ( Owner is GMRealTrack track ) {
				// Rotation, Euler, Quaternion and Orientation tracks need padding; custom channel
				// tracks are left as they are.
				bool iWantToFindOthers = false;
				{
					switch ( track.builtinName ) {
						case eBuiltinTrack.Rotation:
							{
								iWantToFindOthers = true;
							}
							break;
						case eBuiltinTrack.Euler:
						case eBuiltinTrack.Quaternion:
						case eBuiltinTrack.Orientation:
							{
								iWantToFindOthers  =true;
							}
							break;
						default: // Any custom channel curve track
							{
								iWantToFindOthers  =false;
							}
							break;
					}
				}

				if ( iWantToFindOthers ) {
					// templateCount ends as the longest channel's point count; channels with 3, 5
					// and 4 points give 5.
					int templateCount = 0;
					foreach ( var chan in channels ) {
						if (templateCount < chan.points.Count ) {
							templateCount = chan.points.Count;
						}
					}

					foreach ( var chan in channels ) {
						// Shorter channels are filled with (0,0) points, so the example above ends
						// with every channel at 5.
						while ( chan.points.Count < templateCount ) {
							chan.points.Add( new CurvePoint(0,0) );
						}
					}
				}
			}
			// This runs after the padding, so each channel is post-deserialised with its final
			// point list.
			foreach ( GMAnimCurveChannel channel in channels ) {
				channel.parent = this;
				channel.PostDeserialise( _project );
			}
			RemoveBadReferences();
		}

		protected override void SetIChangeableOwners()
		{
			if ( channels != null ) {
				channels.Owner = this;
			}
		}

		public void AddChannel( GMAnimCurveChannel _channel, int _insertIndex = -1 )
		{
			_channel.parent = this;
			// A negative or too-large index appends; with 2 channels, index 5 appends and index 1
			// inserts before the second.
			if ( _insertIndex < 0 || _insertIndex > channels.Count ) {
				channels.Add( _channel );
			} else {
				channels.Insert( _insertIndex, _channel );
			}
			Throw_Change( nameof( channels ) );
		}

		public bool DeleteChannel( GMAnimCurveChannel _channel )
		{
			// Delete and the change notification run only when the channel was actually in the
			// list.
			bool ret = channels.Remove( _channel );
			if ( ret ) {
				_channel.Delete();
				Throw_Change( nameof( channels ) );
			}
			return ret;
		}

		public override ResourceBase Duplicate( bool _deferPostDuplicate = false )
		{
			// PostDuplicate is deferred so that an embedded copy can get its parent and channel
			// parents fixed before it runs.
			var original = base.Duplicate( deferPostDuplicate:true );
			if ( !IsEmbedded ) {
				if ( !_deferPostDuplicate ) {
					original.PostDuplicate( this );
				}
				return original;
			}

			GMAnimCurve dup = original as GMAnimCurve;
			// An embedded copy shares the source's parent track, and its channels are repointed to
			// the copy.
			dup.parent = parent;

			foreach ( var chan in dup.channels ) {
				chan.parent = dup;
			}

			if ( !_deferPostDuplicate ) {
				original.PostDuplicate( this );
			}

			RemoveBadReferences();
			return original;
		}

		public override string Upgrade( string _object )
		{
			JObject ss = JObject.Parse( _object );

			// Before 1.1, function was stored per channel, so the first channel's value becomes
			// the curve's function.
			if (loadedVersion < "1.1") {
				var channels = ss[ "channels" ] as JArray;
				if (channels != null && channels.Count > 0) {
					var ogFn = channels[0]["function"];
					if (ogFn != null) {
						ss.Add("function", ogFn);
					}
				}
			}

			// The version is bumped to 1.2 before resourceVersion is written, so the output JSON
			// records the new version.
			version = new SerialiseVersion(1, 2);
			ss[ "resourceVersion" ] = resourceVersion.ToString();

			return JsonConvert.SerializeObject( ss, JSONSerialiseInfo.DefaultSettings );
		}
	}
}
