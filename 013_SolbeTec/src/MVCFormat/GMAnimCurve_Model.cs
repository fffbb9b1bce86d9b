/*
 * Stores an animation curve resource: a curve function, a description and a list of channel
 * sub-models, each holding curve points. Property getters and setters go through the config layer
 * (GetConfigProperty/SetConfigProperty). Setters do nothing on locked or deleted models and raise
 * Throw_OnChange. The function and channels setters also raise the global AnimCurveHelper event
 * unless m_dontThrowGlobalEvent is set, and they copy the curve's function onto each channel. The
 * lifecycle overrides (copy, overwrite, delete, destroy, dispose, dirty tracking, registration,
 * config deltas, finalise) each forward to every non-null channel as well as to the base class.
 * computeChannel turns one channel's points into sampled curve points through a cached Curve.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

#pragma warning disable

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMAnimCurve_Model : GMResource_Model
    {
        /// <summary>
        /// The version stamped by the two constructors that build a fresh model; the clone
        /// constructor does not set it.
        /// </summary>
        internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse( "1.0" ); } }

        // Controller access
        public new GMAnimCurve_Controller controller { get { if ( m_controller == null ) CreateController(); return m_controller as GMAnimCurve_Controller; } }

        // View access
        public new GMAnimCurve_View view { get { if ( m_view == null ) CreateView(); return m_view as GMAnimCurve_View; } }

        // Parent type and access
        public Type parentType => typeof( GMResource_Model );
        public GMResource_Model parent => this;

        // Private backing fields
        private Curve m_curve;
        /// <summary>
        /// When true, the function and channels setters and ChannelChanged skip the global event.
        /// The flag is read as a raw field, not through the config layer.
        /// </summary>
        private bool m_dontThrowGlobalEvent;
        private eAnimCurveType m_function	= default;
        private List<GMAnimCurveChannel_Model> m_channels;
        /// <summary>
        /// The same string that setSingleChannel writes, so a new model starts out matching its
        /// default single channel.
        /// </summary>
        private string m_description = "AnimCurveDesc_Single";
        /// <summary>
        /// Written by its setter, Copy and OverwriteWithModel, but the channelCount getter counts
        /// the channel list instead of reading this field.
        /// </summary>
        private int m_channelCount = default;

        // Getter/Setters
        public bool dontThrowGlobalEvent
        {
            // The config layer supplies the value and falls back to the backing field; the cast
            // assumes the stored object is a bool.
            get { return (bool) GetConfigProperty( "dontThrowGlobalEvent", m_dontThrowGlobalEvent ); }
            // Only a real change on an unlocked, undeleted model is stored and reported. Unlike
            // function and channels, this setter raises no global event.
            set { if ( !m_locked && !m_deleted && !ComparePropertyValue( value, dontThrowGlobalEvent ) ) { this.SetConfigProperty( "dontThrowGlobalEvent", value, ref m_dontThrowGlobalEvent ); Throw_OnChange( "dontThrowGlobalEvent" ); } }
        }

        [DataMember]
        public eAnimCurveType function
        {
            get { return (eAnimCurveType) GetConfigProperty( "function", m_function ); }
            // After the value is stored, every channel gets the same function, so channel
            // functions follow the curve; the local event then fires before the global one. For
            // example, switching to CentripetalCatmullRom on a four-channel colour curve rewrites
            // all four channel models.
            set { if ( !m_locked && !m_deleted && !ComparePropertyValue( value, function ) ) { this.SetConfigProperty( "function", value, ref m_function ); if ( m_channels != null ) { for ( int i = 0; i< m_channels.Count; i++ ) { m_channels[i].function = value; } } Throw_OnChange( "function" ); if ( !m_dontThrowGlobalEvent) AnimCurveHelper.OnAnyAnimCurveChanged.Throw(); } }
        }

        [DataMember]
        public string description
        {
            // The value comes through the config layer with the field as fallback; the stored
            // object is cast to string.
            get { return (string) GetConfigProperty( "description", m_description ); }
            // Only a real change on an unlocked, undeleted model is stored and reported, and no
            // global event is raised.
            set { if ( !m_locked && !m_deleted && !ComparePropertyValue( value, description ) ) { this.SetConfigProperty( "description", value, ref m_description ); Throw_OnChange( "description" ); } }
        }

        [DataMember]
        public List<GMAnimCurveChannel_Model> channels
        {
            // The value comes through the config layer with the field as fallback.
            get { return (List<GMAnimCurveChannel_Model>) GetConfigProperty( "channels", m_channels ); }
            // There is no equality check, so assigning even the same list raises both events
            // again. The loop reads the m_channels field and pushes the curve's current function
            // onto each new channel.
            set { if ( !m_locked && !m_deleted ) { this.SetConfigProperty( "channels", value, ref m_channels ); if ( m_channels != null ) { for ( int i = 0; i < m_channels.Count; i++ ) { m_channels[i].function = function; } } Throw_OnChange( "channels" ); if ( !m_dontThrowGlobalEvent) AnimCurveHelper.OnAnyAnimCurveChanged.Throw(); } }
        }

        [DataMember]
        public int channelCount
        {
            // Derived from the channel list, so it gives 0 when the list is null and 4 after
            // setRGBAChannels.
            get { return ( channels == null ) ? 0 : channels.Count; 
            }
            // The value stored here is not what the getter returns; the getter always counts the
            // list.
            set { if ( !m_locked && !m_deleted && !ComparePropertyValue( value, channelCount ) ) { this.SetConfigProperty( "channelCount", value, ref m_channelCount ); Throw_OnChange( "channelCount" ); } }
        }

        // Constructors
        public GMAnimCurve_Model()
        : base()
        {
            m_modelName = "GMAnimCurve";
            m_mvcversion = LatestMVCVersion;
            // The global event is suppressed while the default single channel at 1.0 is built,
            // then turned back on so that later edits notify listeners.
            m_dontThrowGlobalEvent = true;
            setSingleChannel(1.0f);
            m_dontThrowGlobalEvent = false;
        }

        public GMAnimCurve_Model( Guid _id, ModelManager _pModelManager ) 
        : base( _id, _pModelManager )
        {
            m_modelName = "GMAnimCurve";
            m_mvcversion = LatestMVCVersion;
            // Same default-channel setup as the parameterless constructor, with the global event
            // held off during the build.
            m_dontThrowGlobalEvent = true;
            setSingleChannel(1.0f);
            m_dontThrowGlobalEvent = false;
        }

        public GMAnimCurve_Model( Guid _id, ModelManager _pModelManager, GMAnimCurve_Model _cloneModel ) 
        : base( _id, _pModelManager, _cloneModel )
        {
            // Builds no default channel; the channel state comes from the base clone path and
            // Copy.
            m_modelName = "GMAnimCurve";
        }

        // Public Methods
        public override void Copy( ModelBase _copyModel, bool _sendEvents = true )
        {
            // The base state is copied first, and then the fields of this type.
            base.Copy( _copyModel, _sendEvents );

            GMAnimCurve_Model model = _copyModel as GMAnimCurve_Model;
            if ( model != null )
            {
                // Function and description are copied only when they differ, and an event fires
                // only for an actual change when _sendEvents is true.
                if ( m_function != model.m_function ) { m_function = model.m_function; if ( _sendEvents ) Throw_OnChange( "function" ); }
                if ( m_description != model.m_description ) { m_description = model.m_description; if ( _sendEvents ) Throw_OnChange( "description" ); }
                
				// The channel list is always replaced: the source list is copied and each entry is
				// swapped for its Clone(), so this model never shares channel objects with the
				// source. The channels event is raised even when nothing differed.
				m_channels = model.m_channels == null ? null : new List<GMAnimCurveChannel_Model>( model.m_channels );
				if ( m_channels != null ) { var result = new List<GMAnimCurveChannel_Model>(m_channels); for ( int i = 0; i < result.Count; i++ ) m_channels[i] = m_channels[i].Clone(); }
				if ( _sendEvents ) Throw_OnChange( "channels" );


                // Copied and reported only when the stored field values differ.
                if ( m_channelCount != model.m_channelCount ) { m_channelCount = model.m_channelCount; if ( _sendEvents ) Throw_OnChange( "channelCount" ); }
            }
        }

        internal override void OverwriteWithModel( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
        {
            // Works like Copy, but changes are appended to _changeList instead of firing events.
            base.OverwriteWithModel( _copyModel, _changeList );

            GMAnimCurve_Model model = _copyModel as GMAnimCurve_Model;
            if ( model != null )
            {
                if ( m_function != model.m_function ) { m_function = model.m_function; _changeList.Add( new ModelPropertyChange( this, "function" ) ); }
                if ( m_description != model.m_description ) { m_description = model.m_description; _changeList.Add( new ModelPropertyChange( this, "description" ) ); }
                
				// A null source list clears the local list.
				if ( model.m_channels == null ) { m_channels = null; }
				else
				{
					// Merges by id. Channels present on both sides keep their local object and are
					// overwritten recursively, adding their own changes to _changeList. Unknown
					// source channels are taken over by reference, and channels that exist only
					// locally are dropped. For example, local [A,B] and source [B',C] give [B
					// (overwritten from B'), C].
					List<GMAnimCurveChannel_Model> newList = new List<GMAnimCurveChannel_Model>(model.m_channels.Count);
					foreach (GMAnimCurveChannel_Model newModel in model.m_channels)
					{
						// A null local list means no channel can match.
						GMAnimCurveChannel_Model foundModel = m_channels == null ? null : m_channels.Find(_model => _model.id == newModel.id);
						if (foundModel != null)
						{
							foundModel.OverwriteWithModel(newModel, _changeList);
							newList.Add(foundModel);
						}
						else
						{
							newList.Add( newModel );
						}
					}
					m_channels = newList;
				}
				// A channels change is recorded every time, whether or not the list actually
				// differed.
				_changeList.Add( new ModelPropertyChange( this, "channels") );

                if ( m_channelCount != model.m_channelCount ) { m_channelCount = model.m_channelCount; _changeList.Add( new ModelPropertyChange( this, "channelCount" ) ); }
            }
        }


        /// <summary>
        /// Lists the base sub-models first, then each non-null channel followed at once by its own
        /// sub-models, depth-first.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {            
            List<ModelBase> result = base.AllSubMVCModels();
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        result.Add( model );
                        result.AddRange( model.AllSubMVCModels() );
                    }
                }
            }
            return result;
        }

        // Protected Methods
        protected override void CreateController()
        {
            // Called lazily by the controller and view accessors the first time either is read.
            m_controller = CreateAccess( typeof( GMAnimCurve_Controller ) );
        }
        protected override void CreateView()
        {
            m_view = CreateAccess( typeof( GMAnimCurve_View ) );
        }

        // Protected Methods on ChildMVCObjects
        internal override void DeleteMVCObjectReferences()
        {
            // Each channel is deleted before the base class clears its own references.
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        model.Delete();
                    }
                }
            }
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            if ( m_channels != null )
            {
				// Loops over a snapshot so the loop is unaffected if destroying a channel changes
				// m_channels.
				List<GMAnimCurveChannel_Model> clone = new List<GMAnimCurveChannel_Model>(m_channels);
                foreach ( GMAnimCurveChannel_Model model in clone )
                {
                    if ( model != null )
                    {
                        model.Destroy();
                    }
                }
            }
            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            if ( m_channels != null )
            {
				// Loops over a snapshot for the same reason as in DestroyMVCObjectReferences.
				List<GMAnimCurveChannel_Model> clone = new List<GMAnimCurveChannel_Model>(m_channels);
                foreach ( GMAnimCurveChannel_Model model in clone )
                {
                    if ( model != null )
                    {
                        model.Dispose();
                    }
                }
            }
            base.DisposeMVCObjectReferences();
        }

        // Protected Collection Methods
        protected override List<string> CollectionsWithDeltaChanges( string _configName )
        {
            // Only the channels list is checked for delta changes under the named config.
            List<string> result = new List<string>();
            if ( ListHasDeltaChanges<GMAnimCurveChannel_Model>( channels,  _configName ) )
            {
                result.Add( "channels" );
            }
            return result;
        }


        internal override void PushConfig_Collections( string _configName )
        {
            ConfigDelta delta;
            // Channel list changes are restored only when a delta exists for that config; the base
            // class runs in any case.
            if ( ConfigDeltas.TryGetValue( _configName, out delta ) )
            {
                delta.RestoreListChanges( channels, "channels" ); 
            }
            base.PushConfig_Collections( _configName );
        }

        internal override void PopConfig_Collections()
        {
            // Does nothing when the stack is empty. Otherwise the top delta is popped, channel
            // list changes are recorded into it, and it is pushed back, so the stack depth is
            // unchanged when the base runs.
            if ( ConfigStack.Count == 0 ) { return; }
            ConfigDelta delta = ConfigStack.Pop();

            delta.EnumerateListChanges( channels, "channels" ); 

            ConfigStack.Push( delta );
            base.PopConfig_Collections();
        }




        // Protected Config Methods
        protected override void MVCConfigsFunction( System.Reflection.MethodBase _method, object[] _params )
        {
            // Invokes the given method by reflection on each non-null channel. It reads the
            // config-aware channels property, not the m_channels field.
            if ( channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in channels )
                {
                    if ( model != null )
                    {
                        _method.Invoke( model, _params );
                    }
                }
            }
        }


        // Protected Delta Tracking Methods
        protected override void AddSubMVCDeltas( Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas )
        {
            if ( channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in channels )
                {
                    if ( model != null )
                    {
                        // Each channel merges its deltas into the shared dictionary, keyed by
                        // config name and then by model id.
                        model.AbsorbConfigDeltas( _configDeltas );
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first dirty channel, so the base check runs only when no channel is dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null && model.CheckDirty() )
                    {
                        return true;
                    }
                }
            }
            return base.CheckSubMVCDirty();
        }
        /// <summary>
        /// The dirty flag is set on every channel before the base class.
        /// </summary>
        protected override void SetSubMVCDirty( bool _dirty )
        {
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        model.SetDirty( _dirty );
                    }
                }
            }
            base.SetSubMVCDirty( _dirty );
        }

        // Protected Model Management Methods
        public override void RegisterSubMVCModels()
        {
            // Each channel is registered with the ModelManager and then registers its own
            // sub-models, before the base class runs.
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        ModelManager.RegisterObject( model );
                        model.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        // Mirrors RegisterSubMVCModels, using ReregisterObject.
                        ModelManager.ReregisterObject( model );
                        model.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }

        protected override void ClearSubMVCConfigDeltas( string _config )
        {
            // Clears the named config's delta on every channel, read through the config-aware
            // property, before the base class.
            if ( channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in channels )
                {
                    if ( model != null )
                    {
                        model.ClearConfigDelta( _config );
                    }
                }
            }
            base.ClearSubMVCConfigDeltas( _config );
        }

        /// <summary>
        /// Children are finalised before this model.
        /// </summary>
        public override void Finalise()
        {
            if ( m_channels != null )
            {
                foreach ( GMAnimCurveChannel_Model model in m_channels )
                {
                    if ( model != null )
                    {
                        model.Finalise();
                    }
                }
            }
            base.Finalise();
        }

        // Cloning
        public new GMAnimCurve_Model Clone()
        {
            return (GMAnimCurve_Model)base.Clone();
        }


		/// <summary>
		/// Relays a channel change: the global event fires unless suppressed, and a local change is
		/// raised with the property name prefixed, so "points" becomes "channels.points".
		/// </summary>
		public void ChannelChanged( object sender, string property )
		{
            if ( !m_dontThrowGlobalEvent)  AnimCurveHelper.OnAnyAnimCurveChanged.Throw();
			Throw_OnChange( "channels." + property ); // Rethrows as sub model change
		}



        /// <summary>
        /// Reads the raw m_channels field, not the config value. An index below 0 or at or past
        /// Count breaks into the debugger and then throws.
        /// </summary>
        public System.Collections.Generic.List<point> computeChannel( int _channel, float _key, float _length )
        {
            List<GMAnimCurveChannel_Model> list = m_channels;
            if (_channel < 0 || _channel >= list.Count)
            {
                NorraVio.BreakDebugger();
                throw new ArgumentOutOfRangeException("computeChannel argument _channel is out of bounds");
            }
            GMAnimCurveChannel_Model model = list[_channel];

            // A channel without points gives a new empty list and leaves the cached curve
            // untouched.
            if ( model.points == null || model.points.Count == 0 )
                return new List<point>();

            if ( m_curve == null )
                m_curve = new Curve() { ReuseComputeList = true };
            else
                m_curve.Clear();

            // Point x values are mapped into the span starting at _key and lasting _length; values
            // are kept. For example, _key 10, _length 2 and x 0.5 give 11.
            foreach ( GMCurvePoint_Model p in model.points )
                m_curve.AddPoint( new point( _key + p.x*_length, p.value ) );

            // The switch reads the channel's function, not the curve's; any value other than
            // CentripetalCatmullRom is treated as linear.
            switch ( model.function )
            {
                case eAnimCurveType.CentripetalCatmullRom:
                    m_curve.Type = CurveType.CentripetalCatmullRom;
					// A Catmull-Rom segment only runs between its two inner control points, so the
					// first and last points are duplicated to make the curve cover the end
					// segments; 3 points become 5 control points.
					m_curve.ControlPoints.Insert(0, m_curve.ControlPoints[0]);
					m_curve.ControlPoints.Add(m_curve.ControlPoints[m_curve.Count - 1]);
                    break;
                default:
                    m_curve.Type = CurveType.Linear;
                    break;
            }

            // The sample count comes from the channel's iterations setting.
            return m_curve.ComputePoints( model.iterations, true );
        }

        /// <summary>
        /// Each of these set* methods replaces the whole channel list through the channels setter
        /// and sets description through its setter. The new channels are created by
        /// IDE.ModelManager and given the curve's function.
        /// </summary>
        public void setSingleChannel(float _value)
        {
            description = "AnimCurveDesc_Single";
            GMAnimCurveChannel_Model channel = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channel.setSingleValue(_value);
            channel.function = this.function;
            this.channels = new List<GMAnimCurveChannel_Model> { channel };
        }

        public void setDualChannel(float _value1, float _value2)
        {
            // Two independent channels, each holding one constant value, in the order the values
            // are passed.
            description = "AnimCurveDesc_Dual";
            // Add the first channel
            GMAnimCurveChannel_Model channel1 = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channel1.setSingleValue(_value1);
            channel1.function = this.function;
            // Add the second channel
            GMAnimCurveChannel_Model channel2 = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channel2.setSingleValue(_value2);
            channel2.function = this.function;
            this.channels = new List<GMAnimCurveChannel_Model>() {channel1, channel2};
        }

        public void setRGBAChannels(float _r, float _g, float _b, float _a)
        {
            // Four channels in R, G, B, A order, each with its own description string.
            description = "AnimCurveDesc_Color";
            // Add the R channel
            GMAnimCurveChannel_Model channelR = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channelR.description = "AnimCurveChannelDesc_R";
            channelR.function = this.function;
            channelR.setSingleValue(_r);
            // Add the G channel
            GMAnimCurveChannel_Model channelG = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channelG.description = "AnimCurveChannelDesc_G";
            channelG.function = this.function;
            channelG.setSingleValue(_g);
            // Add the B channel
            GMAnimCurveChannel_Model channelB = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channelB.description = "AnimCurveChannelDesc_B";
            channelB.function = this.function;
            channelB.setSingleValue(_b);
            // Add the A channel
            GMAnimCurveChannel_Model channelA = IDE.ModelManager.CreateObject<GMAnimCurveChannel_Model>("GMAnimCurveChannel");
            channelA.description = "AnimCurveChannelDesc_A";
            channelA.setSingleValue(_a);
            // The channels setter then writes this curve's function onto every channel in the
            // list, channelA included.
            this.channels = new List<GMAnimCurveChannel_Model>() {channelR, channelG, channelB, channelA};
        }

    }
}
