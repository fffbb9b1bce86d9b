/*
 * Defines the parameter-track level of the track hierarchy: a data-contract model plus a
 * controller and a view that share that one model object. The model reports allowChildren and
 * allowParameters as false whatever is stored. Its copy, overwrite, teardown and config overrides
 * call the base and add only these two flags. Copy and OverwriteWithModel differ in how they
 * report changes: Copy raises change events when asked, and OverwriteWithModel records each change
 * in a list the caller supplies. The controller and view are created lazily, on first access to
 * the model's controller or view property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;

using SolbeTec.Core.Utils;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// KnownType names the static SerializationTypes method, which the data-contract serializer
    /// calls to learn the derived track types it may meet where this type is declared.
    /// </summary>
    [DataContract]
    [KnownType("SerializationTypes")]
    public class GMParameterTrack_Model : GMBaseTrack_Model
    {
        /// <summary>
        /// This hides the base value; the two non-cloning constructors stamp m_mvcversion with it.
        /// </summary>
        internal static new MVCVersion LatestMVCVersion => MVCVersion.Parse ( "1.0" );

        public GMParameterTrack_Controller controller
        {
            // Built on first access and reused after that. Because CreateController is overridden
            // in subclasses, a more derived model creates its own controller type, which still
            // casts to this one.
            get { if ( m_controller == null ) CreateController ( ); return m_controller as GMParameterTrack_Controller; }
        }
        public GMParameterTrack_View view
        {
            get { if ( m_view == null ) CreateView ( ); return m_view as GMParameterTrack_View; }
        }
        public Type parentType { get { return typeof ( GMBaseTrack_Model ); } }
        public GMBaseTrack_Model parent { get { return this; } }

        private bool            m_allowChildren                         = false;
        [DataMember]
        public override bool    allowChildren
        {
            // The getter ignores m_allowChildren and always reports false. The setter compares
            // against this getter, so assigning false does nothing, while assigning true writes
            // the field and raises a change on every assignment.
            get { return false; }
            set
            {
                // Models that are locked or deleted ignore the assignment.
                if ( m_locked == false && m_deleted == false )
                {
                    if ( ComparePropertyValue ( value , allowChildren ) == false )
                    {
                        SetConfigProperty ( "allowChildren" , value , ref m_allowChildren );
                        Throw_OnChange ( "allowChildren" );
                    }
                }
            }
        }

        private bool            m_allowParameters                         = false;
        [DataMember]
        public override bool    allowParameters
        {
            // The same pattern as allowChildren: it always reads false, and only assigning true
            // reaches the stored field.
            get { return false; }
            set
            {
                if ( m_locked == false && m_deleted == false )
                {
                    if ( ComparePropertyValue ( value , allowParameters ) == false )
                    {
                        SetConfigProperty ( "allowParameters" , value , ref m_allowParameters );
                        Throw_OnChange ( "allowParameters" );
                    }
                }
            }
        }

        public GMParameterTrack_Model ( )
        {
            m_modelName = "GMParameterTrack";
            m_mvcversion = LatestMVCVersion;
        }
        public GMParameterTrack_Model ( Guid _id , ModelManager _pModelManager ) : base ( _id , _pModelManager )
        {
            m_modelName = "GMParameterTrack";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// The cloning constructor sets only the model name and does not assign m_mvcversion here.
        /// </summary>
        public GMParameterTrack_Model ( Guid _id , ModelManager _pModelManager , GMParameterTrack_Model _cloneModel ) : base ( _id , _pModelManager , _cloneModel )
        {
            m_modelName = "GMParameterTrack";
        }

        /// <summary>
        /// Base fields are copied first. The two flags are copied only when the source is also a
        /// parameter track, and they are written to the fields directly, bypassing the setters'
        /// locked and deleted checks.
        /// </summary>
        public override void Copy ( ModelBase _copyModel , bool _sendEvents = true )
        {
            base.Copy ( _copyModel , _sendEvents );
            var l_obj = _copyModel as GMParameterTrack_Model;
            if ( l_obj != null )
            {
            if ( m_allowChildren != l_obj.m_allowChildren ) { m_allowChildren = l_obj.m_allowChildren; if ( _sendEvents ) Throw_OnChange ( "allowChildren" ); }
            if ( m_allowParameters != l_obj.m_allowParameters ) { m_allowParameters = l_obj.m_allowParameters; if ( _sendEvents ) Throw_OnChange ( "allowParameters" ); }
            }
        }
        /// <summary>
        /// This makes the same field transfer as Copy but raises no events; each flag that changed
        /// is added to _changeList so the caller can report it.
        /// </summary>
        internal override void OverwriteWithModel ( ModelBase _copyModel , List < ModelPropertyChange > _changeList )
        {
            base.OverwriteWithModel ( _copyModel , _changeList );
            var l_obj = _copyModel as GMParameterTrack_Model;
            if ( l_obj != null )
            {
            if ( m_allowChildren != l_obj.m_allowChildren ) { m_allowChildren = l_obj.m_allowChildren; _changeList.Add ( new ModelPropertyChange ( this , "allowChildren" ) ); }
            if ( m_allowParameters != l_obj.m_allowParameters ) { m_allowParameters = l_obj.m_allowParameters; _changeList.Add ( new ModelPropertyChange ( this , "allowParameters" ) ); }
            }
        }
        /// <summary>
        /// This level owns no sub-models, references or config collections, so these overrides only
        /// pass through to the base.
        /// </summary>
        public override List < ModelBase > AllSubMVCModels ( )
        {
            return base.AllSubMVCModels ( );
        }

        protected override void CreateController ( )
        {
            m_controller = CreateAccess( typeof ( GMParameterTrack_Controller ) );
        }
        protected override void CreateView ( )
        {
            m_view = CreateAccess( typeof ( GMParameterTrack_View ) );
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
        /// <summary>
        /// Empty on purpose at this level: there are no config-dependent calls or sub-model deltas
        /// to add.
        /// </summary>
        protected override void MVCConfigsFunction ( MethodBase _method , object [ ] _params )
        {
        }
        protected override void AddSubMVCDeltas ( Dictionary < string , Dictionary < Guid , ConfigDelta > > _configDeltas )
        {
        }

        public new GMParameterTrack_Model Clone ( ) { return (GMParameterTrack_Model)base.Clone ( ); }
        /// <summary>
        /// These six concrete track types may appear where a parameter track is declared; the
        /// data-contract serializer rejects derived types that are not listed.
        /// </summary>
        public static IEnumerable < Type > SerializationTypes ( ) { return new List < Type > { typeof ( GMRealTrack_Model ) , typeof ( GMStringTrack_Model ) , typeof ( GMResourceTrack_Model ) , typeof ( GMColorTrack_Model ) , typeof ( GMBoolTrack_Model ) , typeof ( GMGuidTrack_Model ) }; }
    }

    [Inspectable ( "GMParameterTrack" )]
    public class GMParameterTrack_Controller : GMBaseTrack_Controller
    {
        private GMParameterTrack_Model objectModel { get { return m_pObject as GMParameterTrack_Model; } }
        internal override Type ModelType { get { return typeof ( GMParameterTrack_Model ); } }
        public new GMParameterTrack_View view { get { return m_pObject.view as GMParameterTrack_View; } }

        public Type parentType { get { return typeof ( GMBaseTrack_Controller ); } }
        public GMBaseTrack_Controller parent { get { return this; } }

        [Inspectable ( "allowChildren" , "Inspector_Tooltip_allowChildren" )]
        public bool allowChildren
        {
            get { return objectModel.allowChildren; }
            // A locked model ignores the assignment here, and the model setter also ignores it on
            // a deleted model. Because the model getter always reads false, reading back after
            // setting true still gives false.
            set { if ( objectModel.locked == false ) objectModel.allowChildren = value; }
         }

        [Inspectable ( "allowParameters" , "Inspector_Tooltip_allowParameters" )]
        public bool allowParameters
        {
            get { return objectModel.allowParameters; }
            set { if ( objectModel.locked == false ) objectModel.allowParameters = value; }
        }

        public GMParameterTrack_Controller ( GMParameterTrack_Model _model ) : base ( _model ) { }

        public new GMParameterTrack_Controller Clone ( ) { return (GMParameterTrack_Controller) base.Clone ( ); }
    }

    /// <summary>
    /// Hides the base view's flag getters with ones that read through the parameter-track model,
    /// which always reports false.
    /// </summary>
    public class GMParameterTrack_View : GMBaseTrack_View
    {
        private GMParameterTrack_Model objectModel { get { return m_pObject as GMParameterTrack_Model; } }
        internal override Type ModelType { get { return typeof ( GMParameterTrack_Model ); } }

        public Type parentType { get { return typeof ( GMBaseTrack_View ); } }
        public GMBaseTrack_View parent { get { return this; } }

        // overrides for allowChildren
        public new bool allowChildren { get { return objectModel.allowChildren; } }

        // overrides for allowParameters
        public new bool allowParameters { get { return objectModel.allowParameters; } }

        public GMParameterTrack_View ( GMParameterTrack_Model _model ) : base ( _model ) { }

        public new GMParameterTrack_View Clone ( ) { return (GMParameterTrack_View) base.Clone ( ); }
   }
}
