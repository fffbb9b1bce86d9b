/*
 * Nine-slice settings for an image: four guide offsets, guide and highlight colours, a highlight
 * style, an on/off flag and a tile mode per slice. Each setter records the change through the
 * shared Changeable helpers and, for most properties, also notifies the owner under a name
 * prefixed with nineslice. The class serialises itself to and from JSON with Json.NET using the
 * shared default settings. Its undo, redo and change events are passed up to whichever IChangeable
 * owns it, so an owner must be set for edits to reach the enclosing resource.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMNineSliceData : IChangeable, IJSONSerialise, ISerialise
	{
		// This enum has to match the version in GS

		public enum eTileMode
		{
			Stretch = 0,
			Repeat = 1,
			Mirror = 2,
			BlankRepeat = 3,
			Hide = 4
		}

		public enum eSlice
		{
			/// <summary>
			/// None sits outside the array range, and NumSlice counts the real slices, sizing the
			/// tileMode array to 5 entries, one for each of Left through Centre.
			/// </summary>
			None = -1,
			Left = 0,
			Top = 1,
			Right = 2,
			Bottom = 3,
			Centre = 4,
			NumSlice = 5
		}

		public enum eHighlightStyle
		{
			// These numbers are the same as ProjectMode.eRoomMode to make it easier to cast between them

			Inverted = 0,
			Overlay = 1,
		}


		/// <summary>
		/// Stored format version 1.0; resourceVersion reports it only in downgrade mode and reports
		/// 2.0 otherwise.
		/// </summary>
		private SerialiseVersion version = new SerialiseVersion( 1, 0 );

		private int mLeft;
		private int mTop;
		private int mRight;
		private int mBottom;
		private uint[] mGuideColour;
		private uint mHighlightColour;
		private eHighlightStyle mHighlightStyle;
		private bool mEnabled;

        private eTileMode[] mTileMode;

        //These propeties must stay as they are or it will break project loader's deserialisation.
		[DataMember]
		public string resourceType { get { return GetType().Name; } set{} }
		[DataMember]
		public string TypeTag { get { return ""; } }
		/// <summary>
		/// This follows Json.NET's ShouldSerialize naming convention: TypeTag is written only when
		/// not downgrading.
		/// </summary>
		public bool ShouldSerializeTypeTag() { return !JSONSerialiseInfo.Downgrade; }
        [DataMember]
        public string resourceVersion { get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; } set{} }
        [DataMember]
        public int left { get { return Changeable.GetValue<int>(mLeft); } set { Changeable.SetValueAndThrowChangeIn<int>(value, ref mLeft, this, "left"); ((IChangeable)this).Owner?.Throw_Change( "ninesliceLeft"); } }
        [DataMember]
        public int top { get { return Changeable.GetValue<int>(mTop); } set { Changeable.SetValueAndThrowChangeIn<int>(value, ref mTop, this, "top"); ((IChangeable)this).Owner?.Throw_Change("ninesliceTop"); } }
        [DataMember]
        public int right { get { return Changeable.GetValue<int>(mRight); } set { Changeable.SetValueAndThrowChangeIn<int>(value, ref mRight, this, "right"); ((IChangeable)this).Owner?.Throw_Change("ninesliceRight"); } }
        [DataMember]
        public int bottom { get { return Changeable.GetValue<int>(mBottom); } set { Changeable.SetValueAndThrowChangeIn<int>(value, ref mBottom, this, "bottom"); ((IChangeable)this).Owner?.Throw_Change("ninesliceBottom"); } }
        /// <summary>
        /// Unlike the other properties, the owner notification here uses the plain name guideColour
        /// without the nineslice prefix.
        /// </summary>
        [DataMember]
        public uint[] guideColour { get { return Changeable.GetValue<uint[]>(mGuideColour); } set { Changeable.SetValueAndThrowChangeIn<uint[]>(value, ref mGuideColour, this, "guideColour");((IChangeable)this).Owner?.Throw_Change("guideColour"); } }
        [DataMember]
        public uint highlightColour { get { return Changeable.GetValue< uint >( mHighlightColour ); } set { Changeable.SetValueAndThrowChangeIn< uint >( value, ref mHighlightColour, this, "highlightColour" ); ((IChangeable)this).Owner?.Throw_Change("ninesliceHighlightColour"); } }
        [DataMember]
        public eHighlightStyle highlightStyle { get { return Changeable.GetValue< eHighlightStyle >( mHighlightStyle ); } set { Changeable.SetValueAndThrowChangeIn< eHighlightStyle >( value, ref mHighlightStyle, this, "highlightStyle" ); ((IChangeable)this).Owner?.Throw_Change("ninesliceHighlightStyle"); } }
        [DataMember]
        public bool enabled { get { return Changeable.GetValue<bool>(mEnabled); } set { Changeable.SetValueAndThrowChangeIn<bool>(value, ref mEnabled, this, "enabled"); ((IChangeable)this).Owner?.Throw_Change("ninesliceEnabled"); } }
        /// <summary>
        /// This setter uses the always-throw variant and sends no separate notification to the
        /// owner.
        /// </summary>
        [DataMember]
        public eTileMode[] tileMode { get { return Changeable.GetValue<eTileMode[]>( mTileMode ); } set { Changeable.SetValueAndAlwaysThrowChangeIn<eTileMode[]>(value, ref mTileMode, this, "tileMode"); } }
        
        public GMNineSliceData()
        {
            // NOTE! These defaults must stay the same as the defaults in the GMImage constructor 
            // otherwise you'll get issues from deserialisation.
            
            // Set guide colour defaults
			this.guideColour = new uint[4];
            // Four entries, all set to the same default colour.
            for (int i = 0; i < 4; ++i) this.guideColour[i] = 0xFFFF00FF; // = 4294902015 in uint
            this.highlightColour = 0x66FF8A00; // = 1728023040
            // Five entries, each defaulting to Stretch because that is the enum's zero value.
            this.tileMode = new eTileMode[(int)eSlice.NumSlice];
        }

        /// <summary>
        /// Maps a side slice to its guide offset; Centre, None and NumSlice have no guide and give
        /// 0.
        /// </summary>
        public int GetGuideValue( eSlice _slice )
        {
            switch ( _slice )
            {
                case eSlice.Left:   { return left;   }
                case eSlice.Right:  { return right;  }
                case eSlice.Top:    { return top;    }
                case eSlice.Bottom: { return bottom; }
                default:            { return 0;      }
            }
        }

        public SerialiseVersion loadedVersion {get; set;}
        /// <summary>
        /// Serialise and Deserialise both use the shared default settings, so any change to those
        /// settings changes the JSON in both directions.
        /// </summary>
        public string Serialise()                                { return JsonConvert.SerializeObject( this, JSONSerialiseInfo.DefaultSettings );  }
        public object Deserialise( string _object )              { return JsonConvert.DeserializeObject<GMNineSliceData>( _object, JSONSerialiseInfo.DefaultSettings ); }

        /// <summary>
        /// Overwrites this instance's properties from the JSON text. A failure is reported through
        /// MessageIO and turns into false rather than an exception.
        /// </summary>
        public bool Populate( string _object )       
        { 
            try
            {
                JsonConvert.PopulateObject( _object, this, JSONSerialiseInfo.DefaultSettings ); 
                return true;
            }
            catch( System.Exception _ex )
            {
                MessageIO.ShowError( _ex.Message );
                return false;   
            }
        }

        /// <summary>
        /// Parses and re-serialises the JSON without changing its content, so only the layout
        /// follows the default settings.
        /// </summary>
        public string Upgrade( string _object )                  { return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);  }
        /// <summary>
        /// True only when this object, serialised now, matches the given text exactly, character
        /// for character.
        /// </summary>
        public bool Verify( string _object )
        { 
            string _converted = Serialise();
            return _object == _converted;
        }

        #region IChangeable

        [IgnoreDataMember]
        [InspectableIgnore]
        [UndoDisable]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// The undo and redo hooks forward to the owner; Undo and Redo return this object itself.
        /// </summary>
        void      IChangeable.PreUndo()                           { if( Owner != null ) Owner.PreUndo(); }
        object    IChangeable.Undo()                              { return this; }
        void      IChangeable.PostUndo()                          { if( Owner != null ) Owner.PostUndo(); }

        void      IChangeable.PreRedo()                           { if( Owner != null ) Owner.PreRedo(); }
        object    IChangeable.Redo()                              { return this; }
        void      IChangeable.PostRedo()                          { if( Owner != null ) Owner.PostRedo(); }

        /// <summary>
        /// A null command is dropped; otherwise the owner stores it, and without an owner it is
        /// discarded.
        /// </summary>
        void      IChangeable.StoreUndoCommand( IUndoCommand _cmd ) { if( _cmd == null ) return; if( Owner != null ) Owner.StoreUndoCommand( _cmd ); }

        private readonly Dictionary< string, List< ChangedEventCallback > > watchedProperties = new Dictionary< string, List< ChangedEventCallback > >();

        /// <summary>
        /// CallerMemberName fills in the property name from the calling member, and the sender
        /// defaults to this object. Local watchers are told first, then the same event goes to the
        /// owner.
        /// </summary>
        public void Throw_Change( [CallerMemberName] string _property = null, object _object = null, bool _setDirty = true )
        {
            if( _object == null ) _object = this;

            Changeable.ThrowChangeIn( watchedProperties, _property, _object );
            if( Owner != null ) Owner.Throw_Change( _property, _object, _setDirty );
        }

        /// <summary>
        /// Watchers are kept per property name in watchedProperties.
        /// </summary>
        void IChangeable.StartWatchingForChange( ChangedEventCallback _callback, string _property = null )
        {
            Changeable.StartWatchingForChangeIn( watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange( ChangedEventCallback _callback, string _property = null )
        {
            Changeable.StopWatchingForChangeIn( watchedProperties, _callback, _property );
        }

        #endregion
    }
}
