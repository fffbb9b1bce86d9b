/*
 * Implements a track of real-number keyframes. The model keeps its keyframes in a config-aware
 * store and answers value queries by sampling them into a piecewise curve for each channel.
 * recalculateCurve builds that curve from the enabled keyframes and caches its computed points by
 * channel. interpolateKeys fills the cache on demand, binary-searches the points for the requested
 * position, and returns either that point's value or a linear blend with the next point.
 * clearCache empties the cache and raises a keyframes change unless Me_OnChange is running. The
 * controller forwards to the model and checks the lock in its keyframes setter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Inspector;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMRealTrack_Model : GMParameterTrack_Model
    {
        internal static new MVCVersion LatestMVCVersion => MVCVersion.Parse ( "1.0" );

        public new GMRealTrack_Controller controller
        {
            get { if ( m_controller == null ) CreateController ( ); return m_controller as GMRealTrack_Controller; }
        }
        public new GMRealTrack_View view
        {
            get { if ( m_view == null ) CreateView ( ); return m_view as GMRealTrack_View; }
        }
        public new Type parentType { get { return typeof ( GMParameterTrack_Model ); } }
        public new GMParameterTrack_Model parent { get { return this; } }

        /// <summary>
        /// True only while Me_OnChange runs, so that the clearCache it calls does not raise another
        /// keyframes change.
        /// </summary>
        private bool                              m_dontThrow               = false;

        /// <summary>
        /// A single curve object reused across rebuilds and channels; it is cleared rather than
        /// replaced each time.
        /// </summary>
        private Curve                             m_curve                   = null;
 
        /// <summary>
        /// Computed curve points keyed by channel. recalculateCurve fills an entry and clearCache
        /// empties them all, so each channel is computed once between clears.
        /// </summary>
        private IDictionary < int , IList < point > > m_cachedpoints    = null;

        private KeyframeStore< RealKeyframe >     m_keyframes;
        [DataMember]
        public KeyframeStore<RealKeyframe > keyframes
        {
            // Reads through the config layer, so the value can differ from m_keyframes when a
            // config is pushed; recalculateCurve reads through this property.
            get { return (KeyframeStore<RealKeyframe >) GetConfigProperty( "keyframes" , m_keyframes); }
            // Assigning through the setter raises a keyframes change; a locked or deleted model
            // ignores the assignment.
            set { if ( m_locked == false && m_deleted == false ) { SetConfigProperty("keyframes", value, ref m_keyframes); Throw_OnChange ( "keyframes" ); } }
        }

        public GMRealTrack_Model ( )
        {
            m_modelName = "GMRealTrack";
            m_mvcversion = LatestMVCVersion;
            displayName = "Track_Real";

            // The store is assigned through the property, so construction goes through the config
            // layer and raises a keyframes change.
            keyframes = new KeyframeStore<RealKeyframe >( );
        }
        public GMRealTrack_Model ( Guid _id , ModelManager _pModelManager ) : base ( _id , _pModelManager )
        {
            m_modelName = "GMRealTrack";
            m_mvcversion = LatestMVCVersion;
            displayName = "Track_Real";

            keyframes = new KeyframeStore<RealKeyframe >( );
        }
        public GMRealTrack_Model ( Guid _id , ModelManager _pModelManager , GMRealTrack_Model _cloneModel ) : base ( _id , _pModelManager , _cloneModel )
        {
            // The cloning constructor creates no store and sets no version or display name here.
            m_modelName = "GMRealTrack";
        }

        public override void Copy ( ModelBase _copyModel , bool _sendEvents = true )
        {
            base.Copy ( _copyModel , _sendEvents );
            var l_obj = _copyModel as GMRealTrack_Model;
            if ( l_obj != null )
            {
            // This compares references: if both models already share one store, nothing is copied.
            // Otherwise a new store is built from the source's store and assigned through the
            // setter.
            if ( m_keyframes != l_obj.m_keyframes ) { keyframes = new KeyframeStore<RealKeyframe > ( l_obj.m_keyframes ); if ( _sendEvents ) Throw_OnChange ( "keyframes" ); }
            }
    
               // Runs after every Copy, whatever the source type, using the store as it stands
               // once copying is done.
               GMTracks.PostCloneBaseTrack ( this , getKeyframeStore ( ) );
        }
        internal override void OverwriteWithModel ( ModelBase _copyModel , List < ModelPropertyChange > _changeList )
        {
            base.OverwriteWithModel ( _copyModel , _changeList );
            var l_obj = _copyModel as GMRealTrack_Model;
            if ( l_obj != null )
            {
            // Unlike Copy, this shares the source's store object and writes the field directly, so
            // afterwards both models hold the same store.
            if ( m_keyframes != l_obj.m_keyframes ) { m_keyframes = l_obj.m_keyframes; _changeList.Add ( new ModelPropertyChange ( this , "keyframes" ) ); }
            }
        }
        public override List < ModelBase > AllSubMVCModels ( )
        {
            return base.AllSubMVCModels ( );
        }

        protected override void CreateController ( )
        {
            m_controller = CreateAccess( typeof ( GMRealTrack_Controller ) );
        }
        protected override void CreateView ( )
        {
            m_view = CreateAccess( typeof ( GMRealTrack_View ) );
        }

        internal override void DeleteMVCObjectReferences ( )
        {
            base.DeleteMVCObjectReferences ( );
        }
        internal override void DestroyMVCObjectReferences ( )
        {
            base.DestroyMVCObjectReferences ( );
        }
        internal override void DisposeMVCObjectReferences ( )
        {
            base.DisposeMVCObjectReferences ( );
        }

        internal override void PushConfig_Collections ( string _configName )
        {
            base.PushConfig_Collections ( _configName );
        }
        internal override void PopConfig_Collections ( )
        {
            base.PopConfig_Collections ( );
        }
        protected override void MVCConfigsFunction ( MethodBase _method , object [ ] _params )
        {
        }
        protected override void AddSubMVCDeltas ( Dictionary < string , Dictionary < Guid , ConfigDelta > > _configDeltas )
        {
        }

        public override void Finalise ( )
        {
            base.Finalise ( );
        }
        public new GMRealTrack_Model Clone ( ) { return (GMRealTrack_Model)base.Clone ( ); }


        /// <summary>
        /// Drops the cached points so that the next interpolation rebuilds them, while suppressing
        /// the keyframes change that clearCache would otherwise raise.
        /// </summary>
        public void Me_OnChange( object sender , string property)
        {
            m_dontThrow = true;
            clearCache ( );
            m_dontThrow = false;
        }
        public void recalculateCurve(int _channel , float _length , out bool succeeded)
        {
            KeyframeStore< RealKeyframe > l_keystore = keyframes;
            // With no store, or a store with no keyframes, the rebuild reports failure and leaves
            // the cache as it was.
            if ( l_keystore?.Keyframes == null || l_keystore.Keyframes.Count == 0) { succeeded = false; return; }
            // The curve is created once as linear; later calls clear its points and reuse it.
            if ( m_curve == null ) { m_curve = new Curve() { ReuseComputeList = true , Type = CurveType.Linear }; } else { m_curve.Clear(); }

            foreach (var i in l_keystore.Keyframes)
            {
                if (i.Disabled == true) { continue; }
                RealKeyframe key = i.GetValue(_channel);
                // A keyframe with no value for this channel falls back to its first value, but
                // only if that value is a curve key; otherwise the keyframe is skipped.
                if ( key == null) { key = i.First( ); if ( key == null || key.IsCurveKey == false ) { continue; } }
                if ( key.IsCurveKey)
                {
                    var anim = key.GetController();
                    // A channel beyond the animation's count falls back to 0. With 3 channels,
                    // asking for channel 5 uses 0 and asking for channel 2 uses 2. The second
                    // clamp below changes the index only when the count is 0 or less.
                    var chan = anim.channelCount <= _channel ? 0 : _channel;
                    // A non-stretched key uses its own length; a stretched key takes a length the
                    // store computes from the key position and the _length passed in.
                    float length = !i.Stretch ? i.Length : l_keystore.GetLengthOfStretched ( i.Key , _length );
                    m_curve.AddPoints( anim.computeChannel ( chan < anim.channelCount ? chan : anim.channelCount - 1 , i.Key , length ) , -1 );
                }
                else
                {
                    m_curve.AddPoint(new point(i.Key, key.RealValue), -1);
                    float length = !i.Stretch ? i.Length : l_keystore.GetLengthOfStretched ( i.Key , _length );
                    // A constant key becomes a flat segment: a key at 10 with length 5 adds points
                    // at 10 and 14, so the value holds across the key. A length of 1 or less adds
                    // only the start point.
                    if (length > 1) { m_curve.AddPoint(new point(i.Key + length - 1, key.RealValue), -1); }
                }
            }

            // Created on the first successful rebuild with room for 3 channels, and it grows if
            // more channels are used.
            if ( m_cachedpoints == null ) { m_cachedpoints = new Dictionary < int , IList < point > > (3); }
            // Points are cached by channel only, so a later call for the same channel with a
            // different _length reuses these points until clearCache runs.
            m_cachedpoints[_channel] = m_curve.ComputePoints( 1, false );
            succeeded = true;
        }
        /// <summary>
        /// Empties every channel at once; raising the keyframes change tells listeners that values
        /// may now differ.
        /// </summary>
        public void clearCache ( ) { m_cachedpoints?.Clear ( ); if ( m_dontThrow == false ) { Throw_OnChange ( "keyframes" ); } }
        /// <summary>
        /// Type equality is checked, so a subclass of RealKeyframe is not accepted.
        /// </summary>
        public override bool supportsKeyframe ( Type _keyframeType ) { return _keyframeType == typeof ( RealKeyframe ); }
        public override IKeyframeStore getKeyframeStore ( ) { return keyframes; }
        public override IKeyframeStore createEmptyKeyframeStore ( ) { return new KeyframeStore< RealKeyframe >(); }
        /// <summary>
        /// The cast throws InvalidCastException for a store of any other keyframe type; a null
        /// store passes the cast and is stored as null.
        /// </summary>
        public override void setKeyframeStore ( IKeyframeStore _store ) { keyframes = (KeyframeStore< RealKeyframe >) _store; }
        public float interpolateKeys ( int _channel , float _key , float _length, float _default , bool _onlyIfEnabled )
        {
            // When _onlyIfEnabled is set and the track carries tag 2, the default is returned
            // without looking at the keys.
            if ( _onlyIfEnabled == true && hasTag ( 2 ) == true ) { return _default; }

            // A cache miss for this channel triggers a rebuild; a failed rebuild returns the
            // default.
            if ( m_cachedpoints == null || m_cachedpoints.TryGetValue ( _channel , out IList < point > points ) == false)
            {
                recalculateCurve ( _channel , _length , out bool ok );
                if ( ok == false ) { return _default; }
                points = m_cachedpoints[_channel];
            }
            if ( points == null || points.Count == 0 ) { return _default; }

            int l = 0 , u = points.Count;
            int i = ( l + u ) >> 1;
            // Finds the last point whose x is at most _key, or index 0 if every x is greater. For
            // xs 0, 10, 20 and a key of 15, i goes 1, 2, 1 and stops at 1. A single point gives
            // index 0 without entering the loop.
            while ( i != l ) { if ( points [ i ].x > _key ) { u = i; } else { l = i; } i = ( l + u ) >> 1; }
            switch ( interpolation )
            {
                case eInterpolationMode.None: return points[i].y;
                // Blends toward the next point. With points at x 10 and 20 and a key of 15, the
                // factor is (10-15)/(10-20) = 0.5. At the last point, or before the first one, the
                // point's value is returned unchanged.
                case eInterpolationMode.Linear: if ((i == points.Count - 1) || (i == 0 && points[0].x > _key)) { return points[i].y; } return points[i].y + (points[i + 1].y - points[i].y) * ((points[i].x - _key) / (points[i].x - points[i + 1].x));
            }
            // Interpolation modes other than None and Linear return the default.
            return _default;
        }
        /// <summary>
        /// Real tracks supply no dope-sheet key.
        /// </summary>
        public override SequenceDopeSheetKey getDopeSheetKey ( SequenceDopeSheet dopesheet , IKeyframe keyframe ) { return null; }
        /// <summary>
        /// Both value methods convert the default to float and evaluate with the tag check on, so
        /// they return the same result for the same arguments.
        /// </summary>
        public override object getValue ( int _channel , float _key , float _length, object _default ) { return interpolateKeys ( _channel , _key , _length , (float) Convert.ChangeType ( _default , typeof ( float ) ) , true ); }
        public override object getValueWithoutBaseValue ( int _channel , float _key , float _length, object _default ) { return interpolateKeys ( _channel , _key , _length , (float) Convert.ChangeType ( _default , typeof ( float ) ) , true ); }
    }

    [Inspectable ( "GMRealTrack" )]
    public class GMRealTrack_Controller : GMParameterTrack_Controller
    {
        private GMRealTrack_Model objectModel { get { return m_pObject as GMRealTrack_Model; } }
        internal override Type ModelType { get { return typeof ( GMRealTrack_Model ); } }
        public new GMRealTrack_View view { get { return m_pObject.view as GMRealTrack_View; } }

        public new Type parentType { get { return typeof ( GMParameterTrack_Controller ); } }
        public new GMParameterTrack_Controller parent { get { return this; } }

        [Inspectable ( "keyframes" , "Inspector_Tooltip_keyframes"  )]
        public KeyframeStore<RealKeyframe > keyframes
        {
            get { return objectModel.keyframes; }
            // A locked model ignores the assignment; the model setter also skips a deleted model
            // and raises the keyframes change.
            set { if ( objectModel.locked == false ) objectModel.keyframes = value; }
        }

        public GMRealTrack_Controller ( GMRealTrack_Model _model ) : base ( _model ) { }

        public new GMRealTrack_Controller Clone ( ) { return (GMRealTrack_Controller) base.Clone ( ); }
        /// <summary>
        /// Forces the next interpolation to rebuild its points; unlike Me_OnChange, this path
        /// raises a keyframes change.
        /// </summary>
        public void clearCache ( ) { objectModel.clearCache ( ); }
        public override bool supportsKeyframe ( Type _keyframeType ) { return objectModel.supportsKeyframe ( _keyframeType ); }
        public override IKeyframeStore getKeyframeStore ( ) { return objectModel.getKeyframeStore ( ); }
        public override IKeyframeStore createEmptyKeyframeStore ( ) { return objectModel.createEmptyKeyframeStore ( ); }
        public override void setKeyframeStore ( IKeyframeStore _store ) { objectModel.setKeyframeStore ( _store ); }
        public float interpolateKeys ( int _channel , float _key , float _length , float _default , bool _onlyIfEnabled ) { return objectModel.interpolateKeys ( _channel , _key , _length , _default , _onlyIfEnabled ); }
        public override SequenceDopeSheetKey getDopeSheetKey ( SequenceDopeSheet dopesheet , IKeyframe keyframe ) { return objectModel.getDopeSheetKey ( dopesheet , keyframe ); }
        public override object getValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValue ( _channel , _key , _length , _default ); }
        public override object getValueWithoutBaseValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValueWithoutBaseValue ( _channel , _key , _length , _default ); }
   }
}
