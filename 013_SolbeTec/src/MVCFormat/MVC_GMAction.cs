/*
 * Defines one action record as a model, a controller and a view. GMAction_Model holds the scalar
 * fields and a list of child argument models. Reads go through GetConfigProperty, and each
 * accepted write goes through SetConfigProperty and then raises a change notification named after
 * the property. GMAction_Controller and GMAction_View hold no data of their own: they reach the
 * model through m_pObject and forward to it, and their list properties map each non-null argument
 * model to that model's own controller or view. The model passes copying, overwriting,
 * registration, dirty tracking, config deltas, deletion and finalisation down to each non-null
 * argument model in its list, and it creates its controller and view lazily on first access.
 */
namespace SolbeTec.MVCFormat
{
    using SolbeTec.Inspector;
    using SolbeTec.MVC;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using System.Runtime.Serialization;

    //==========================================================
    // GMActionModel 
    // 
    // The model specifies the logic of the MVC architecture.
    // This class defines all logic relating to the actions of 
    // GMObject events.
    //==========================================================
    [DataContract]
    public class GMAction_Model : ModelBase
    {
        /// <summary>
        /// Parses "1.0" again on every access. The first two constructors stamp this value onto new
        /// models; the cloning constructor does not assign m_mvcversion itself.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse( "1.0" ); } }

        public GMAction_Controller controller
        {
            get
            {
                // The controller is created lazily, so the first read of this property allocates
                // it through CreateController and later reads reuse m_controller.
                if ( m_controller == null )
                {
                    CreateController();
                }
                // The `as` cast yields null, not an exception, if whatever CreateAccess produced
                // is not a GMAction_Controller.
                return m_controller as GMAction_Controller;
            }
        }

        public GMAction_View view
        {
            get
            {
                // Same lazy pattern as the controller: CreateView fills m_view on the first read
                // only.
                if ( m_view == null )
                {
                    CreateView();
                }
                return ( m_view as GMAction_View );
            }
        }

        /// <summary>
        /// parentType reports ModelBase, while parent returns this same instance rather than a
        /// separate object.
        /// </summary>
        public Type parentType { get { return typeof( ModelBase ); } }
        public ModelBase parent { get { return ( this ); } }

        [DataMember]
        public int libId
        {
            // The property name and its backing field are passed to GetConfigProperty, and the
            // object it returns is unboxed to int. If that object were of another type, the cast
            // would throw InvalidCastException.
            get { return (int) GetConfigProperty( "libId", m_libId ); }
            set
            {
                // A write is silently ignored when the model is locked or deleted, or when the new
                // value equals the current one. The current value is read through the getter, so
                // the comparison uses the config-resolved value, not the raw field. The change
                // notification fires only when the value is actually stored.
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, libId ) )
                {
                    SetConfigProperty( "libId" , value, ref m_libId );
                    Throw_OnChange( "libId" );
                }
            }
        }

        [DataMember]
        public int actionId
        {
            // Same read path as libId: the config-resolved value is unboxed to int.
            get { return (int) GetConfigProperty( "actionId", m_actionId ); }
            set
            {
                // Same guard as libId, so writing an equal value raises no "actionId"
                // notification.
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, actionId ) )
                {
                    SetConfigProperty( "actionId" , value, ref m_actionId );
                    Throw_OnChange( "actionId" );
                }
            }
        }

        [DataMember]
        public eAction kind
        {
            // The boxed result is cast back to the eAction enum; the guard below compares against
            // this resolved enum value.
            get { return (eAction) GetConfigProperty( "kind", m_kind ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, kind ) )
                {
                    SetConfigProperty( "kind" , value, ref m_kind );
                    Throw_OnChange( "kind" );
                }
            }
        }

        [DataMember]
        public bool userelative
        {
            // The boolean flags each follow the same read, guard, store and notify sequence, keyed
            // by their own property name string.
            get { return (bool) GetConfigProperty( "userelative", m_userelative ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, userelative ) )
                {
                    SetConfigProperty( "userelative" , value, ref m_userelative );
                    Throw_OnChange( "userelative" );
                }
            }
        }

        [DataMember]
        public bool isquestion
        {
            get { return (bool) GetConfigProperty( "isquestion", m_isquestion ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, isquestion ) )
                {
                    SetConfigProperty( "isquestion" , value, ref m_isquestion );
                    Throw_OnChange( "isquestion" );
                }
            }
        }

        [DataMember]
        public bool useapplyto
        {
            get { return (bool) GetConfigProperty( "useapplyto", m_useapplyto ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, useapplyto ) )
                {
                    SetConfigProperty( "useapplyto" , value, ref m_useapplyto );
                    Throw_OnChange( "useapplyto" );
                }
            }
        }

        [DataMember]
        public eExecuteTypes exetype
        {
            // Cast to the eExecuteTypes enum; a value of another boxed type would throw here.
            get { return (eExecuteTypes) GetConfigProperty( "exetype", m_exetype ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, exetype ) )
                {
                    SetConfigProperty( "exetype" , value, ref m_exetype );
                    Throw_OnChange( "exetype" );
                }
            }
        }

        [DataMember]
        public string functionname
        {
            // A reference cast, so a null result comes back as null rather than throwing.
            get { return (string) GetConfigProperty( "functionname", m_functionname ); }
            set
            {
                // For strings the guard means that assigning identical text raises no
                // "functionname" notification.
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, functionname ) )
                {
                    SetConfigProperty( "functionname" , value, ref m_functionname );
                    Throw_OnChange( "functionname" );
                }
            }
        }

        [DataMember]
        public string whoName
        {
            get { return (string) GetConfigProperty( "whoName", m_whoName ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, whoName ) )
                {
                    SetConfigProperty( "whoName" , value, ref m_whoName );
                    Throw_OnChange( "whoName" );
                }
            }
        }

        [DataMember]
        public int who
        {
            // who defaults to -1 in its backing field, so an untouched model reads -1 here unless
            // the config layer supplies another value.
            get { return (int) GetConfigProperty( "who", m_who ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, who ) )
                {
                    SetConfigProperty( "who" , value, ref m_who );
                    Throw_OnChange( "who" );
                }
            }
        }

        [DataMember]
        public bool relative
        {
            get { return (bool) GetConfigProperty( "relative", m_relative ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, relative ) )
                {
                    SetConfigProperty( "relative" , value, ref m_relative );
                    Throw_OnChange( "relative" );
                }
            }
        }

        [DataMember]
        public bool isnot
        {
            get { return (bool) GetConfigProperty( "isnot", m_isnot ); }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, isnot ) )
                {
                    SetConfigProperty( "isnot" , value, ref m_isnot );
                    Throw_OnChange( "isnot" );
                }
            }
        }

        [DataMember]
        public List<GMArgument_Model> arguments
        {
            // The list itself is returned, not a copy, so callers that mutate it change the
            // model's list without going through the setter.
            get { return (List<GMArgument_Model>) GetConfigProperty( "arguments", m_arguments ); }
            set
            {
                // Unlike the scalar setters, there is no equality check, so any write on an
                // unlocked, undeleted model stores the given list reference and always raises an
                // "arguments" notification, even if it is the same list.
                if ( !m_locked && !m_deleted )
                {
                    SetConfigProperty( "arguments" , value, ref m_arguments );
                    Throw_OnChange( "arguments" );
                }
            }
        }

        //==========================================================
        // DATA MEMBERS
        // 
        //==========================================================
        private int m_libId;
        /// <summary>
        /// The backing fields are written directly by Copy and OverwriteWithModel, which bypass the
        /// property setters and their lock checks.
        /// </summary>
        private int m_actionId;
        private eAction m_kind;
        private bool m_userelative = false;
        private bool m_isquestion = false;
        private bool m_useapplyto = false;
        private eExecuteTypes m_exetype;
        private string m_functionname = "";
        private string m_whoName = "";
        /// <summary>
        /// -1 is the starting value of who; the other ints start at 0.
        /// </summary>
        private int m_who = -1;
        private bool m_relative = false;
        private bool m_isnot = false;
        /// <summary>
        /// Null means the model has no argument list at all, which differs from an empty list.
        /// Every method that walks the arguments checks for null first.
        /// </summary>
        private List<GMArgument_Model> m_arguments = null;

        //==========================================================
        // CONSTRUCTORS
        // 
        //==========================================================
        public GMAction_Model()
            : base(  )
        {
            // The parameterless constructor names the model and stamps the latest version after
            // the base constructor has run.
            m_modelName = "GMAction";
            m_mvcversion = LatestMVCVersion;
        }


        /// <summary>
        /// Takes an id and a ModelManager and passes both to the base constructor, then sets the
        /// same name and version as the parameterless constructor.
        /// </summary>
        public GMAction_Model( System.Guid _id, ModelManager _pModelManager )
            : base( _id, _pModelManager )
        {
            m_modelName = "GMAction";
            m_mvcversion = LatestMVCVersion;
        }


        /// <summary>
        /// The cloning constructor passes the source model to the base constructor and only sets
        /// the name here. It leaves m_mvcversion as the base constructor left it, rather than
        /// forcing LatestMVCVersion.
        /// </summary>
        public GMAction_Model( System.Guid _id, ModelManager _pModelManager, GMAction_Model _cloneModel )
            : base( _id, _pModelManager, _cloneModel )
        {
            m_modelName = "GMAction";
        }

        //==========================================================
        // COPY
        // 
        // The function copies all the data within this instance with
        // the other instance. Used during a clone to ensure identical
        // data. The ID will not be copied.
        //==========================================================
        public override void Copy( ModelBase _copyModel, bool _sendEvents = true )
        {
            // The base part is copied first. If _copyModel is not a GMAction_Model, the cast below
            // yields null and only the base data is copied.
            base.Copy( _copyModel, _sendEvents );
		
            GMAction_Model pModel = ( _copyModel as GMAction_Model );
            if( pModel != null )
            {
                // Each field is compared and assigned directly on its backing field, skipping the
                // setters' lock, deleted and config handling. A notification fires only if the
                // value differed and _sendEvents is true.
                if( m_libId != pModel.m_libId )
                {
                    m_libId = pModel.m_libId;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "libId" );
                    }
                }
                if( m_actionId != pModel.m_actionId )
                {
                    m_actionId = pModel.m_actionId;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "actionId" );
                    }
                }
                if( m_kind != pModel.m_kind )
                {
                    m_kind = pModel.m_kind;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "kind" );
                    }
                }
                if( m_userelative != pModel.m_userelative )
                {
                    m_userelative = pModel.m_userelative;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "userelative" );
                    }
                }
                if( m_isquestion != pModel.m_isquestion )
                {
                    m_isquestion = pModel.m_isquestion;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "isquestion" );
                    }
                }
                if( m_useapplyto != pModel.m_useapplyto )
                {
                    m_useapplyto = pModel.m_useapplyto;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "useapplyto" );
                    }
                }
                if( m_exetype != pModel.m_exetype )
                {
                    m_exetype = pModel.m_exetype;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "exetype" );
                    }
                }
                // String != compares text, so an equal string held in a different instance counts
                // as unchanged.
                if( m_functionname != pModel.m_functionname )
                {
                    m_functionname = pModel.m_functionname;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "functionname" );
                    }
                }
                if( m_whoName != pModel.m_whoName )
                {
                    m_whoName = pModel.m_whoName;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "whoName" );
                    }
                }
                if( m_who != pModel.m_who )
                {
                    m_who = pModel.m_who;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "who" );
                    }
                }
                if( m_relative != pModel.m_relative )
                {
                    m_relative = pModel.m_relative;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "relative" );
                    }
                }
                if( m_isnot != pModel.m_isnot )
                {
                    m_isnot = pModel.m_isnot;
                    if ( _sendEvents )
                    {
                        Throw_OnChange( "isnot" );
                    }
                }
                // A new list is built from the source's list, so the two models never share a list
                // instance. A null source list makes this model's list null too.
                m_arguments = ( pModel.m_arguments != null ) ? new List< GMArgument_Model >( pModel.m_arguments ) : null;
                if ( m_arguments != null )
                {
                    // curList is only used for its count; the loop replaces elements in
                    // m_arguments in place, so the length never changes.
                    List< GMArgument_Model > curList = new List< GMArgument_Model >( m_arguments );
                    for( int i = 0; i < curList.Count; ++i )
                    {
                        if ( m_arguments[i] != null )
                        {
                            // Each non-null argument is swapped for its own clone, so the copy
                            // shares no argument models with the source. For example, a source
                            // list [a, null, b] becomes [a', null, b'], where a' and b' are
                            // clones.
                            m_arguments[i] = m_arguments[i].Clone();
                        }
                    }
                }
                // The "arguments" notification is sent whenever _sendEvents is true, whether or
                // not the list contents actually differed.
                if ( _sendEvents )
                {
                    Throw_OnChange( "arguments" );
                }
            }
        }

        //==========================================================
        // OverwriteWithModel
        // 
        // The function overwrites existing properties of the other 
        // instance with ones defined on this model instance. This
        // is a similar function to copy, but allows for additions
        // and deletions of collection properties. Used during 
        // Undo/Redo. The ID will not be changed.
        //==========================================================
        internal override void OverwriteWithModel( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
        {
            // Mirrors Copy but raises no events. Each differing field is written to its backing
            // field and recorded as a ModelPropertyChange in _changeList, so the caller can report
            // all changes together.
            base.OverwriteWithModel( _copyModel, _changeList );
		
            GMAction_Model pModel = ( _copyModel as GMAction_Model );
            if( pModel != null )
            {
                // Only fields whose values differ add an entry, so an identical source contributes
                // no scalar changes.
                if( m_libId != pModel.m_libId )
                {
                    m_libId = pModel.m_libId;
                    _changeList.Add( new ModelPropertyChange( this, "libId" ) );
                }
                if( m_actionId != pModel.m_actionId )
                {
                    m_actionId = pModel.m_actionId;
                    _changeList.Add( new ModelPropertyChange( this, "actionId" ) );
                }
                if( m_kind != pModel.m_kind )
                {
                    m_kind = pModel.m_kind;
                    _changeList.Add( new ModelPropertyChange( this, "kind" ) );
                }
                if( m_userelative != pModel.m_userelative )
                {
                    m_userelative = pModel.m_userelative;
                    _changeList.Add( new ModelPropertyChange( this, "userelative" ) );
                }
                if( m_isquestion != pModel.m_isquestion )
                {
                    m_isquestion = pModel.m_isquestion;
                    _changeList.Add( new ModelPropertyChange( this, "isquestion" ) );
                }
                if( m_useapplyto != pModel.m_useapplyto )
                {
                    m_useapplyto = pModel.m_useapplyto;
                    _changeList.Add( new ModelPropertyChange( this, "useapplyto" ) );
                }
                if( m_exetype != pModel.m_exetype )
                {
                    m_exetype = pModel.m_exetype;
                    _changeList.Add( new ModelPropertyChange( this, "exetype" ) );
                }
                if( m_functionname != pModel.m_functionname )
                {
                    m_functionname = pModel.m_functionname;
                    _changeList.Add( new ModelPropertyChange( this, "functionname" ) );
                }
                if( m_whoName != pModel.m_whoName )
                {
                    m_whoName = pModel.m_whoName;
                    _changeList.Add( new ModelPropertyChange( this, "whoName" ) );
                }
                if( m_who != pModel.m_who )
                {
                    m_who = pModel.m_who;
                    _changeList.Add( new ModelPropertyChange( this, "who" ) );
                }
                if( m_relative != pModel.m_relative )
                {
                    m_relative = pModel.m_relative;
                    _changeList.Add( new ModelPropertyChange( this, "relative" ) );
                }
                if( m_isnot != pModel.m_isnot )
                {
                    m_isnot = pModel.m_isnot;
                    _changeList.Add( new ModelPropertyChange( this, "isnot" ) );
                }
                if ( pModel.m_arguments == null )
                {
                    // A null source list clears this model's list outright; the "arguments" change
                    // is still recorded below.
                    m_arguments = null;
                }
                else
                {
                    // The list is rebuilt in the source's order, with argument models matched by
                    // id. Example: current [A(id1), B(id2)] and source [A'(id1), C(id3)] yield [A
                    // overwritten from A', C]. B is dropped from the list without being deleted
                    // here.
                    List< GMArgument_Model > newArguments = new List< GMArgument_Model >( pModel.m_arguments.Count );
                    foreach ( GMArgument_Model newModel in pModel.m_arguments )
                    {
                        // The existing list is searched for an argument model with the same id;
                        // when m_arguments is null, every source argument counts as new.
                        GMArgument_Model pOldModel = ( m_arguments != null ) ? m_arguments.Find( ( _model ) => { return _model.id == newModel.id; } ) : null;
                        if ( pOldModel != null )
                        {
                            // A matched argument keeps its identity: it is overwritten in place
                            // from the source argument, and its own field changes go into the same
                            // _changeList.
                            pOldModel.OverwriteWithModel( newModel, _changeList );
                            newArguments.Add( pOldModel );
                        }
                        else
                        {
                            // An unmatched argument is added as the source's own instance, not a
                            // clone, so both models then hold that object.
                            newArguments.Add( newModel );
                        }
                    }
                    m_arguments = newArguments;
                }

                // Recorded unconditionally, even when the list is identical or both lists were
                // null.
                _changeList.Add( new ModelPropertyChange( this, "arguments" ) );
            }
        }

        //==========================================================
        // AllSubMVCModels
        // 
        // The model manager uses this function to cache off all found
        // sub MVC-Format models, so it can do some operations faster
        // and without complex searching
        //==========================================================
        public override List<ModelBase> AllSubMVCModels()
        {
            // Starts from the base list and appends each non-null argument followed at once by its
            // own sub-models, giving a depth-first order. Example: arguments [a, b], where a has
            // child x, add a, x, b after the base entries.
            List<ModelBase> pList = base.AllSubMVCModels();
		
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if( pModel != null )
                    {
                        pList.Add( pModel );
                        pList.AddRange( pModel.AllSubMVCModels() );
                    }
                }
            }
			
            return pList;
        }
		
        //==========================================================
        // CREATECONTROLLER
        // 
        // Creates the controller instance for this model
        //==========================================================
        protected override void CreateController()
        {
            // CreateAccess is given the controller type, and its result is stored untyped; the
            // controller property casts it on read.
            m_controller = CreateAccess(typeof(GMAction_Controller));
        }
			
        //==========================================================
        // CREATEVIEW
        // 
        // Creates the view instance for this model
        //==========================================================
        protected override void CreateView()
        {
            // Same mechanism as CreateController, but for the view type; the view property casts
            // the result.
            m_view = CreateAccess(typeof(GMAction_View));
        }
		
        //==========================================================
        // REFERENCE CLEANUP
        // 
        // Functions to handle the cleanup of managed references to
        // and from this model instance against the model manager.
        // eg. Set another model's reference to null or remove
        // a list item etc
        //==========================================================
        internal override void DeleteMVCObjectReferences()
        {
            // Calls Delete on each non-null argument. This walks the live list, unlike the Destroy
            // and Dispose variants below, which walk a snapshot.
            if ( m_arguments != null )
            {
                foreach ( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null )
                    {
                        pModel.Delete();
                    }
                }
            }
            
        }		

        internal override void DestroyMVCObjectReferences()
        {
            if ( m_arguments != null )
            {
                // A List changed during foreach throws InvalidOperationException. Walking a copy
                // lets Destroy take entries out of m_arguments without breaking this loop.
                foreach ( GMArgument_Model pModel in new List<GMArgument_Model>( m_arguments ) )
                {
                    if ( pModel != null )
                    {
                        pModel.Destroy();
                    }
                }
            }
            
        }		

        internal override void DisposeMVCObjectReferences()
        {
            if ( m_arguments != null )
            {
                // Same snapshot approach as DestroyMVCObjectReferences, here calling Dispose on
                // each non-null argument.
                foreach ( GMArgument_Model pModel in new List<GMArgument_Model>( m_arguments ) )
                {
                    if ( pModel != null )
                    {
                        pModel.Dispose();
                    }
                }
            }
            
        }		

        //==========================================================
        // ConfigDelta Functions
        // 
        // The all store the delta information for this model based
        // on the last configuration loaded
        //==========================================================
        protected override List< string > CollectionsWithDeltaChanges( string _configName )
        {
            // Returns ["arguments"] when ListHasDeltaChanges reports changes for that config name,
            // otherwise an empty list. The list is read through the property, so the
            // config-resolved arguments are checked.
            List< string > list = new List<string>();
            if( ListHasDeltaChanges( arguments, _configName ) ) list.Add( "arguments" );
            return list;
        }

        internal override void PushConfig_Collections( string _configName )
        {
            ConfigDelta delta;
            // Only a config name with a stored delta restores list changes; the base push runs
            // either way and always after this collection is handled.
            if ( ConfigDeltas.TryGetValue( _configName, out delta ) )
            {
                delta.RestoreListChanges( arguments, "arguments" );
            }
            base.PushConfig_Collections( _configName );
        }
		
        internal override void PopConfig_Collections()
        {
            // An empty stack returns before anything else, so in that case the base
            // PopConfig_Collections is not called.
            if ( ConfigStack.Count == 0 ) return;

            // The top delta is popped only so EnumerateListChanges can work on it with the
            // arguments list, then pushed straight back. Example: with stack [d1, d2], d2 is
            // handled and the stack ends as [d1, d2] again before the base call.
            ConfigDelta delta = ConfigStack.Pop();
            delta.EnumerateListChanges( arguments, "arguments" );
            ConfigStack.Push( delta );

            base.PopConfig_Collections();
        }

        // MVC Configs
        //=====================
        protected override void MVCConfigsFunction( MethodBase _method, object[] _params )
        {
            // The reflected method is invoked on each non-null argument model with the same
            // parameter array. MethodBase.Invoke wraps any exception thrown by that method in a
            // TargetInvocationException. There is no base call in this override.
            if ( arguments != null )
            {
                foreach ( GMArgument_Model model in arguments )
                {
                    if ( model != null )
                    {
                        _method.Invoke( model, _params );
                    }
                }
            }
        }

        //==========================================================
        // Model management
        // 
        // Functions to help model management, including registering
        // sub models upon demand (as addition references are found).
        // Plus functions for dirty tracking and delta application
        //==========================================================
        protected override void AddSubMVCDeltas( Dictionary< string, Dictionary< System.Guid, ConfigDelta > > _configDeltas )
        {
            // The dictionary is keyed by config name and then by model Guid. Each non-null
            // argument model absorbs it in turn, and this override makes no base call.
            if ( arguments != null )
            {
                foreach ( GMArgument_Model model in arguments )
                {
                    if ( model != null )
                    {
                        model.AbsorbConfigDeltas( _configDeltas );
                    }
                }
            }
        }

        protected override bool CheckSubMVCDirty()
        {
            // Returns true at the first dirty argument without checking the rest; the base check
            // runs only when no argument is dirty. Example: for [clean, dirty, clean], the third
            // is never checked.
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null && pModel.CheckDirty() )
                    {
                        return true;
                    }
                }
            }
            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Pushes the flag to every non-null argument, passing true as the second SetDirty
        /// argument, and then lets the base apply it.
        /// </summary>
        protected override void SetSubMVCDirty( bool _dirty )
        {
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null )
                    {
                        pModel.SetDirty( _dirty, true );
                    }
                }
            }
            base.SetSubMVCDirty( _dirty );
        }

        /// <summary>
        /// Each argument is registered with the ModelManager and then recurses into its own
        /// children before the next argument, so a parent is always registered before its
        /// descendants. The base registration runs last.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null )
                    {
                        ModelManager.RegisterObject( pModel );
                        pModel.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }
		
        /// <summary>
        /// Same order as RegisterSubMVCModels, but using ReregisterObject for each argument before
        /// recursing into it.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null )
                    {
                        ModelManager.ReregisterObject( pModel );
                        pModel.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }
		
        /// <summary>
        /// Clears the named config's delta on each non-null argument, reached through the
        /// config-resolved arguments property rather than m_arguments, and then clears the base
        /// part.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas( string _config )
        {
            if( arguments != null )
            {
                foreach( GMArgument_Model pModel in arguments )
                {
                    if ( pModel != null )
                    {
                        pModel.ClearConfigDelta( _config );
                    }
                }
            }
            base.ClearSubMVCConfigDeltas( _config );
        }

        //==========================================================
        // Finalise
        // 
        // Called on the model after everything has been setup and
        // after another call to register submodels - Last chance
        // to setup housekeeping before finishing this model instance
        //==========================================================
        public override void Finalise()
        {
            // Arguments are finalised before the base Finalise runs on this model.
            if( m_arguments != null )
            {
                foreach( GMArgument_Model pModel in m_arguments )
                {
                    if ( pModel != null )
                    {
                        pModel.Finalise();
                    }
                }
            }
            base.Finalise();
        }
        //==========================================================
        // CLONE
        // 
        // The function creates a duplicate of the data within this 
        // model instance. Used to create quick instances for 
        // comparison, duplication and store
        //==========================================================
        public new GMAction_Model Clone()
        {
            // Hides the base Clone with a typed version. The cast throws InvalidCastException if
            // the base ever returns another type.
            return (GMAction_Model) base.Clone();
        }
    }

    //==========================================================
    // GMActionController 
    // 
    // The controller defines all interaction to and from the user.
    // This class defines all interaction with the user relating to
    // GMObject events.
    //==========================================================
    [InspectableAttribute( "GMAction", null, 1103, IsLocalised = false )]
    public class GMAction_Controller : ControllerBase
    {
        //==========================================================
        // OBJECT MODEL
        // 
        // Access to the model which made this controller
        //==========================================================
        new private GMAction_Model objectModel { get { return m_pObject as GMAction_Model; } }
        /// <summary>
        /// Reports the model type this controller is bound to.
        /// </summary>
        internal override System.Type ModelType { get { return typeof( GMAction_Model ); } }
        /// <summary>
        /// Goes through the owning model's lazily created view, so reading it can create that view.
        /// </summary>
        public new GMAction_View view {  get { return m_pObject.view as GMAction_View; } }
        /// <summary>
        /// As in the model, parent is this same controller instance.
        /// </summary>
        public Type parentType { get { return typeof( ControllerBase ); } }
        public new ControllerBase parent { get { return ( this); } }

        [InspectableAttribute( "libId", "Inspector_Tooltip_libId", 1132, IsLocalised = false )]
        public int libId
        {
            get { return objectModel.libId; }
            // The controller checks the lock before forwarding, and the model setter checks the
            // lock again along with deleted state and equality. Writes on a locked model therefore
            // never reach SetConfigProperty.
            set { if ( !objectModel.locked ) objectModel.libId = value; }

        }

        [InspectableAttribute( "actionId", "Inspector_Tooltip_actionId", 1142, IsLocalised = false )]
        public int actionId
        {
            get { return objectModel.actionId; }
            set { if ( !objectModel.locked ) objectModel.actionId = value; }

        }

        [InspectableAttribute( "kind", "Inspector_Tooltip_kind", 1152, IsLocalised = false )]
        public eAction kind
        {
            get { return objectModel.kind; }
            set { if ( !objectModel.locked ) objectModel.kind = value; }

        }

        [InspectableAttribute( "userelative", "Inspector_Tooltip_userelative", 1162, IsLocalised = false )]
        public bool userelative
        {
            get { return objectModel.userelative; }
            set { if ( !objectModel.locked ) objectModel.userelative = value; }

        }

        [InspectableAttribute( "isquestion", "Inspector_Tooltip_isquestion", 1172, IsLocalised = false )]
        public bool isquestion
        {
            get { return objectModel.isquestion; }
            set { if ( !objectModel.locked ) objectModel.isquestion = value; }

        }

        [InspectableAttribute( "useapplyto", "Inspector_Tooltip_useapplyto", 1182, IsLocalised = false )]
        public bool useapplyto
        {
            get { return objectModel.useapplyto; }
            set { if ( !objectModel.locked ) objectModel.useapplyto = value; }

        }

        [InspectableAttribute( "exetype", "Inspector_Tooltip_exetype", 1192, IsLocalised = false )]
        public eExecuteTypes exetype
        {
            get { return objectModel.exetype; }
            set { if ( !objectModel.locked ) objectModel.exetype = value; }

        }

        [InspectableAttribute( "functionname", "Inspector_Tooltip_functionname", 1202, IsLocalised = false )]
        public string functionname
        {
            get { return objectModel.functionname; }
            set { if ( !objectModel.locked ) objectModel.functionname = value; }

        }

        [InspectableAttribute( "whoName", "Inspector_Tooltip_whoName", 1212, IsLocalised = false )]
        public string whoName
        {
            get { return objectModel.whoName; }
            set { if ( !objectModel.locked ) objectModel.whoName = value; }

        }

        [InspectableAttribute( "who", "Inspector_Tooltip_who", 1222, IsLocalised = false )]
        public int who
        {
            get { return objectModel.who; }
            set { if ( !objectModel.locked ) objectModel.who = value; }

        }

        [InspectableAttribute( "relative", "Inspector_Tooltip_relative", 1232, IsLocalised = false )]
        public bool relative
        {
            get { return objectModel.relative; }
            set { if ( !objectModel.locked ) objectModel.relative = value; }

        }

        [InspectableAttribute( "isnot", "Inspector_Tooltip_isnot", 1242, IsLocalised = false )]
        public bool isnot
        {
            get { return objectModel.isnot; }
            set { if ( !objectModel.locked ) objectModel.isnot = value; }

        }

        [InspectableAttribute( "arguments", "Inspector_Tooltip_arguments", 1252, IsLocalised = false )]
	    public List< GMArgument_Controller > arguments
        {
            get
            {
                // A null model list is passed through as null rather than as an empty list.
                if( objectModel.arguments == null ) return null;
                // A fresh list is built on every read, so adding to or removing from it does not
                // change the model. Example: models [a, null, b] give [a.controller,
                // b.controller], so the count can be smaller than the model list.
                List< GMArgument_Controller > controllerList = new List< GMArgument_Controller >();
                foreach ( GMArgument_Model model in objectModel.arguments )
                {
                    if ( model != null )
                    {
                        controllerList.Add( model.controller );
                    }
                }
                return controllerList;
            }
            set
            {
                // A locked model ignores the assignment entirely, including an assignment of null.
                if ( !objectModel.locked )
                {
                    if ( value == null )
                    {
                        // Assigning null clears the model's list through its setter, which raises
                        // the "arguments" notification.
                        objectModel.arguments = null;
                        return;
                    }
                    List<GMArgument_Model> modelList = new List< GMArgument_Model >();
                    foreach ( GMArgument_Controller controller in value )
                    {
                        // Each controller is turned back into its model by looking up its id in
                        // the owning model's ModelManager. The resulting list keeps the
                        // controllers' order and replaces the model's list through its setter.
                        modelList.Add( m_pObject.ModelManager.FindObject< GMArgument_Model >( controller.id ) );
                    }
                    objectModel.arguments = modelList;
                }
            }
        }
        /// <summary>
        /// Binds the controller to its model through the base constructor; the properties above
        /// read the model back from m_pObject.
        /// </summary>
        public GMAction_Controller( GMAction_Model _model )
            : base( _model )
        {
		} 
		
        public new GMAction_Controller Clone()
        {
            // Typed wrapper over the base Clone; the cast throws if the base returns another type.
            return (GMAction_Controller) base.Clone();
        }
    }
    
    //==========================================================
    // GMActionView 
    // 
    // The view defines all the visuals for the user and game, 
    // based on the model. This class defines all visuals relating 
    // to GMObject events.
    //==========================================================
    public class GMAction_View : ViewBase
    {
        //==========================================================
        // OBJECT MODEL
        // 
        // Access to the model which made this controller
        //==========================================================
        new private GMAction_Model objectModel { get { return m_pObject as GMAction_Model; } }
        /// <summary>
        /// Reports the model type this view is bound to.
        /// </summary>
        internal override System.Type ModelType { get { return typeof( GMAction_Model ); } }
        public Type parentType { get { return typeof( ViewBase ); } }
        public new ViewBase parent { get { return ( this); } }

        /// <summary>
        /// The view only exposes getters that forward to the model's config-resolved values, so
        /// nothing can be written through it.
        /// </summary>
        public int libId { get { return objectModel.libId; } }
        public int actionId { get { return objectModel.actionId; } }
        public eAction kind { get { return objectModel.kind; } }
        public bool userelative { get { return objectModel.userelative; } }
        public bool isquestion { get { return objectModel.isquestion; } }
        public bool useapplyto { get { return objectModel.useapplyto; } }
        public eExecuteTypes exetype { get { return objectModel.exetype; } }
        public string functionname { get { return objectModel.functionname; } }
        public string whoName { get { return objectModel.whoName; } }
        public int who { get { return objectModel.who; } }
        public bool relative { get { return objectModel.relative; } }
        public bool isnot { get { return objectModel.isnot; } }
        public List< GMArgument_View > arguments
        {
            get
            {
                // Mirrors the controller's arguments getter: null passes through, null models are
                // skipped, and a new list of argument views is built on each read.
                if( objectModel.arguments == null ) return null;
                List< GMArgument_View > viewList = new List< GMArgument_View >();
                foreach ( GMArgument_Model model in objectModel.arguments )
                {
                    if ( model != null )
                    {
                        viewList.Add( model.view );
                    }
                }
                return viewList;
            }
        }
        /// <summary>
        /// Binds the view to its model through the base constructor, which supplies m_pObject.
        /// </summary>
        public GMAction_View( GMAction_Model _model )
            : base( _model )
        {
		} 
		
        public new GMAction_View Clone()
        {
            // Typed wrapper over the base Clone, with the same cast behaviour as the model and
            // controller versions.
            return (GMAction_View) base.Clone();
        }

    }
}
