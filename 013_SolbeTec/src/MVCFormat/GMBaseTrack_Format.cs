/*
 * Exposes a track model to two kinds of caller: a controller and a read-only view. The
 * controller's setters change the model only while it is unlocked, and its other methods forward
 * straight to the model. The view only reads model values. Both hold the model in m_pObject and
 * recover it through objectModel, so neither keeps state of its own. Child tracks are stored on
 * the model as model objects. Each read turns them into a fresh list of controllers or views, and
 * the controller's tracks setter turns controllers back into models by looking up each id in the
 * model manager.
 */
using System;
using System.Collections.Generic;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [SolbeTec.Inspector.Inspectable ( "GMBaseTrack" )]
    public class GMBaseTrack_Controller : ControllerBase
    {
        private GMBaseTrack_Model objectModel { get { return m_pObject as GMBaseTrack_Model; } }
        internal override Type ModelType { get { return typeof ( GMBaseTrack_Model ); } }
        public GMBaseTrack_View view { get { return m_pObject.view as GMBaseTrack_View; } }

        /// <summary>
        /// parent returns this same instance typed as the base class, and parentType reports that
        /// base type, so callers can reach base-level members without a cast.
        /// </summary>
        public Type parentType { get { return typeof ( ControllerBase ); } }
        public ControllerBase parent { get { return this; } }

        [SolbeTec.Inspector.Inspectable ( "name" , "Inspector_Tooltip_name" )]
        public string name
        {
            get { return objectModel.name; }
            // An assignment made while the model is locked is dropped without error, so the setter
            // gives the caller no sign of whether the name changed.
            set { if ( objectModel.locked == false ) objectModel.name = value; }
        }

        [SolbeTec.Inspector.Inspectable ( "tracks" , "Inspector_Tooltip_tracks" )]
        public List<GMBaseTrack_Controller> tracks
        {
            get
            {
              // A null list on the model stays null here rather than becoming empty, so callers
              // must tell "no list" apart from "no children".
              if ( objectModel.tracks == null ) return null;
              // A new list is built on every read, so adding to or removing from it does not
              // change the model; assign a whole list back through the setter instead.
              List<GMBaseTrack_Controller>  l = new List<GMBaseTrack_Controller>( );
                 // Null entries in the model list are skipped, so the result can be shorter than
                 // the stored list and its indexes need not match the model's.
                 foreach ( var i in objectModel.tracks ) if ( i != null ) l.Add ( i.controller );
                return l;
            }
            set {
                if ( objectModel.locked == false )
                {
                    // Assigning null clears the stored list to null rather than emptying it.
                    if ( value == null ) { objectModel.tracks = null; }
                    else
                    {
                        List<GMBaseTrack_Model> l = new List<GMBaseTrack_Model> ( );
                    // Each controller is resolved back to its model by its id through the model
                    // manager, so the model stores model objects, in the order the given list has
                    // them.
                    foreach ( var i in value ) l.Add ( m_pObject.ModelManager.FindObject< GMBaseTrack_Model> ( i.id ) );
                    objectModel.tracks = l;
                    }
               }
            }
        }

        public GMBaseTrack_Controller ( GMBaseTrack_Model _model ) : base ( _model ) { }

        /// <summary>
        /// The base clone is cast to this type, so the call throws InvalidCastException if the base
        /// produces any other controller type.
        /// </summary>
        public new GMBaseTrack_Controller Clone ( ) { return (GMBaseTrack_Controller) base.Clone ( ); }
        public void addOwnedResources ( IEnumerable < Guid > _ids ) { objectModel.addOwnedResources ( _ids ); }
        public bool isChildOf ( GMBaseTrack_Controller _track ) { return objectModel.isChildOf ( _track ); }
        public bool removeTrack ( GMBaseTrack_Controller _track ) { return objectModel.removeTrack ( _track ); }
        public void ChildTrackChanged ( object sender , string property ) { objectModel.ChildTrackChanged ( sender , property ); }
        public int  indexOf ( GMBaseTrack_Controller _track ) { return objectModel.indexOf ( _track ); }
        public GMSequence_Controller  getParentSequence ( ) { return objectModel.getParentSequence ( ); }
        /// <summary>
        /// These forwarding methods are virtual so that a track type can replace them; the
        /// real-value controller later in this document overrides several of them.
        /// </summary>
        public virtual CanvasItem getCanvasItem ( SequenceCanvas canvas , SolbeTec.MVC.Sequences.IKeyframe keyframe ) { return objectModel.getCanvasItem ( canvas , keyframe ); }
        public virtual SequenceDopeSheetKey getDopeSheetKey ( SequenceDopeSheet dopesheet , SolbeTec.MVC.Sequences.IKeyframe keyframe ) { return objectModel.getDopeSheetKey ( dopesheet , keyframe ); }
        public virtual bool supportsKeyframe ( Type _keyframeType ) { return objectModel.supportsKeyframe ( _keyframeType ); }
        public virtual SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore ( ) { return objectModel.getKeyframeStore ( ); }
        public virtual SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore ( ) { return objectModel.createEmptyKeyframeStore ( ); }
        public virtual void setKeyframeStore ( SolbeTec.MVC.Sequences.IKeyframeStore _store ) { objectModel.setKeyframeStore ( _store ); }
        public void setKeyframe ( float _key , int _channel , object _value , bool _stretch , float _length , bool _disabled ) { objectModel.setKeyframe ( _key , _channel , _value , _stretch , _length , _disabled ); }

        public bool hasTag ( int _id ) { return objectModel.hasTag ( _id ); }
        public SolbeTec.MVC.Sequences.ITag getTag ( int _id ) { return objectModel.getTag ( _id ); }
        public bool addTag ( SolbeTec.MVC.Sequences.ITag _tag ) { return objectModel.addTag ( _tag ); }
        public void setTag ( SolbeTec.MVC.Sequences.ITag _tag ) { objectModel.setTag ( _tag ); }
        public bool removeTag ( int _id ) { return objectModel.removeTag ( _id ); }
        public virtual object getValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValue ( _channel , _key , _length , _default ); }
        public virtual object getValueWithoutBaseValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValueWithoutBaseValue ( _channel , _key , _length , _default ); }
        public T evalValue< T>( int _channel , float _key , float _length , T _default ) { return objectModel.evalValue< T>( _channel , _key , _length , _default ); }
        public T evalValueWithoutBaseValue< T>( int _channel , float _key , float _length , object _default ) { return objectModel.evalValueWithoutBaseValue< T>( _channel , _key , _length , _default ); }
   }
    /// <summary>
    /// Read-only counterpart of the controller over the same model; nothing here writes, so no lock
    /// checks are needed.
    /// </summary>
    public class GMBaseTrack_View : ViewBase
    {
        private GMBaseTrack_Model objectModel { get { return m_pObject as GMBaseTrack_Model; } }
        internal override Type ModelType { get { return typeof ( GMBaseTrack_Model ); } }

        public Type parentType { get { return typeof ( ViewBase ); } }
        public ViewBase parent { get { return this; } }

        public List < IModelAccess > ownedResourceModels
        {
            get
            {
              // Owned resource models are returned as their views, typed as IModelAccess, skipping
              // null entries; a null list on the model yields null.
              if ( objectModel.ownedResourceModels == null ) return null;
              List < IModelAccess >  l = new List < IModelAccess>( );
                 foreach ( var i in objectModel.ownedResourceModels ) if ( i != null ) l.Add ( i.view );
                 return l;
            }
        }
        public string displayName { get { return objectModel.displayName; } }
        public string name { get { return objectModel.name; } }
        public int nameHashCode { get { return objectModel.nameHashCode; } }
        public  SolbeTec.MVC.Sequences.eBuiltinTrack builtinName { get { return objectModel.builtinName; } }
        public  SolbeTec.MVC.Sequences.eTrackTraits traits { get { return objectModel.traits; } }
        public  SolbeTec.MVC.Sequences.eInterpolationMode interpolation { get { return objectModel.interpolation; } }
        public List < SolbeTec.MVC.Sequences.ITag> tags
        {
            get
            {
              if ( objectModel.tags == null ) return null;
              // The tags are copied into a new list, so the caller can change that list without
              // touching the model, but the tag objects are the same references the model holds.
              List < SolbeTec.MVC.Sequences.ITag >  l = new List < SolbeTec.MVC.Sequences.ITag >( objectModel.tags );
                 return l;
            }
        }
        public bool allowChildren { get { return objectModel.allowChildren; } }
        public bool allowParameters { get { return objectModel.allowParameters; } }
        public bool allowReorder { get { return objectModel.allowReorder; } }
        /// <summary>
        /// Unlike the other accessors, this hands out the parent's controller, not its view, so a
        /// holder of the view can reach the parent's setters.
        /// </summary>
        public GMBaseTrack_Controller parentTrack { get { return objectModel.parentTrack; } }
        public List < GMBaseTrack_View > tracks
        {
            get
            {
              if ( objectModel.tracks == null ) return null;
              List < GMBaseTrack_View >  l = new List < GMBaseTrack_View>( );
                 // This is the same projection as the controller's tracks, except each non-null
                 // child is returned as its view.
                 foreach ( var i in objectModel.tracks ) if ( i != null ) l.Add ( i.view );
                 return l;
            }
        }
        public List < GMEvent_View > events
        {
            get
            {
              if ( objectModel.events == null ) return null;
              List < GMEvent_View >  l = new List < GMEvent_View>( );
                 foreach ( var i in objectModel.events ) if ( i != null ) l.Add ( i.view );
                 return l;
            }
        }
        public bool hasCanvasElement { get { return objectModel.hasCanvasElement; } }
        public bool isCanvasElementPersistent { get { return objectModel.isCanvasElementPersistent; } }
        public bool isCanvasElementActive { get { return objectModel.isCanvasElementActive; } }

        public GMBaseTrack_View ( GMBaseTrack_Model _model ) : base ( _model ) { }

        public new GMBaseTrack_View Clone ( ) { return (GMBaseTrack_View) base.Clone ( ); }
        /// <summary>
        /// These call the same model methods as the controller's value methods, so a view and a
        /// controller over one model return the same values.
        /// </summary>
        public virtual object getValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValue ( _channel , _key , _length , _default ); }
        public virtual object getValueWithoutBaseValue ( int _channel , float _key , float _length , object _default ) { return objectModel.getValueWithoutBaseValue ( _channel , _key , _length , _default ); }
        public T evalValue< T>( int _channel , float _key , float _length , T _default ) { return objectModel.evalValue< T>( _channel , _key , _length , _default ); }
        public T evalValueWithoutBaseValue< T>( int _channel , float _key , float _length , object _default ) { return objectModel.evalValueWithoutBaseValue< T>( _channel , _key , _length , _default ); }
   }
}
