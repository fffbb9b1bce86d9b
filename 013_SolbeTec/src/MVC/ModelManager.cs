/*
 * Keeps two tables: a fixed map from definition names to model classes, filled once by the
 * constructor, and the live set of model instances keyed by Guid. New models are made by name
 * through reflection, with the new id and this manager passed ahead of the caller's arguments, and
 * then stored in the live set. Models restored from storage come in through RegisterObject or
 * ReregisterObject instead. Lookups, release and CloseProject act only on the live set, so the
 * name map stays the same for the manager's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.MVC
{
    //
    //	This is the implementation of the IModelManager interface, the class that controls
    //	the MVC business portion of the system.
    //

    public class ModelManager : IModelManager
    {
        /// <summary>
        /// The name map is filled before anything else can use the manager. A repeated name in the
        /// table would make construction throw DuplicateMVCDefinitionException.
        /// </summary>
        public ModelManager()
        {
            RegisterMVCObjects();
        }

        //
        //	Registered model types, keyed by their definition name.
        //
        private Dictionary<string, Type> m_modelDefinitions = new Dictionary<string, Type>();

        //
        //	This is the data storage for all models.  This is the interface's job.  Try to not think of what
        //	happens under the hood.
        //
        private Dictionary<Guid, ModelBase> m_models = new Dictionary<Guid, ModelBase>();

        /// <summary>
        /// Drops every live model but keeps the name map, so the same manager can go on creating
        /// models by name without registering types again.
        /// </summary>
        internal void CloseProject()
        {
            m_models.Clear();
        }

        /// <summary>
        /// A name already mapped to a non-null type is rejected with
        /// DuplicateMVCDefinitionException rather than overwritten.
        /// </summary>
        private void RegisterMVCObject( string _name, Type _modelDef )
        {
            Type curType;
            if ( m_modelDefinitions.TryGetValue( _name, out curType ) && curType != null )
                throw new DuplicateMVCDefinitionException();

            m_modelDefinitions.Add( _name, _modelDef );
        }

        //	Called internally when a model manager should make use of a model in the case where
        //	it has been saved to disk and must be restored.
        public void RegisterObject( ModelBase _model )
        {
            // Dictionary.Add throws ArgumentException if a model with this id is already live;
            // ReregisterObject is the path that replaces an entry instead.
            m_models.Add( _model.id, _model );
            // The back-reference is set only after the add succeeds, so a duplicate id leaves the
            // model's ModelManager as it was.
            _model.ModelManager = this;
        }

        //	Called internally when a model manager should make use of a model in the case where
        //	it has been saved to disk and must be restored.
        internal void ReregisterObject( ModelBase _model )
        {
            ModelBase curModel;
            // The old instance is told about its replacement before the entry is overwritten,
            // while the table still maps the id to the old model.
            if ( m_models.TryGetValue( _model.id, out curModel ) )
            {
                //  The old model is replaced.  Notify the old model that this is occuring.
                curModel.Throw_OnReplaced( _model );
            }

            // The indexer either adds or overwrites, so this works whether or not the id was live
            // before.
            m_models[_model.id] = _model;
            _model.ModelManager = this;
        }

        //	Creates an instance of the model type registered under the given name, using the
        //	supplied id, and registers it with this manager.
        internal object CreateObject( Guid _id, string _name, Type _type, params object[] _args )
        {
            Type curType;
            if ( m_modelDefinitions.TryGetValue( _name, out curType ) && curType != null )
            {
                //	create all the objects required to be sent through to the constructor
                object[] args = new object[_args.Length + 2];
                args[0] = _id;
                args[1] = this;
                _args.CopyTo( args, 2 );

                //	Use a bit of reflection to create an instance of the desired type to return
                ModelBase retVal = ( ModelBase )Activator.CreateInstance( curType, args );
                // The model is stored only after construction succeeds, so a throwing constructor
                // leaves nothing in the live set. Add throws if the id is already live.
                m_models.Add( _id, retVal );
                return retVal;
            }
            // Reached when the name is unknown or mapped to null; nothing is created or stored.
            return null;
        }

        //
        //	Creates an object of an appropriate type.
        //
        public T CreateObject<T>( string _name, params object[] _args ) where T : ModelBase
        {
            // Each call gets a fresh Guid. The "as T" cast yields null both for an unknown name
            // and for a registered class that is not a T.
            return CreateObject( Guid.NewGuid(), _name, typeof( T ), _args ) as T;
        }

        public T CreateUndoableObject<T>( string _name, params object[] _args ) where T : ModelBase
        {
            // Takes exactly the same path as CreateObject<T>, with a fresh id and the same null
            // cases; nothing extra is recorded here.
            return CreateObject<T>( _name, _args );
        }

        //
        //	Removes an object from the model manager.  There's no need to keep it if the objects
        //	have been deleted.
        //
        public bool ReleaseObject( Guid _modelID )
        {
            // Returns false when the id was not live. Only the table entry is removed, and the
            // model's ModelManager back-reference is left untouched.
            return m_models.Remove( _modelID );
        }

        //
        //	Finds an object in the system, typed as you desire, which could also be null if it's not present.
        //
        public T FindObject<T>( Guid _modelID ) where T : ModelBase
        {
            ModelBase foundModel;
            m_models.TryGetValue( _modelID, out foundModel );
            // TryGetValue leaves foundModel null on a miss, and "as T" also turns a model of
            // another type into null, so the result alone cannot tell these two cases apart.
            return foundModel as T;
        }

        public bool IsObjectRegistered( Guid _modelID )
        {
            ModelBase foundModel;
            m_models.TryGetValue( _modelID, out foundModel );
            // True for any live entry whatever its type, so it can separate a missing id from a
            // FindObject<T> type mismatch.
            return foundModel != null;
        }

        /// <summary>
        /// Fixed table of definition names, the strings that CreateObject&lt;T&gt; callers pass,
        /// each mapped to the class constructed for it. Names must be unique across the list. Order
        /// has no effect on lookup, since entries go into a dictionary.
        /// </summary>
        private void RegisterMVCObjects()
        {
            RegisterMVCObject( "GMPoint", typeof( SolbeTec.MVCFormat.GMPoint_Model ) );
            RegisterMVCObject( "GMArgument", typeof( SolbeTec.MVCFormat.GMArgument_Model ) );
            RegisterMVCObject( "GMAction", typeof( SolbeTec.MVCFormat.GMAction_Model ) );
            RegisterMVCObject( "GMAudioGroup", typeof( SolbeTec.MVCFormat.GMAudioGroup_Model ) );
            RegisterMVCObject( "GMBaseGroup", typeof( SolbeTec.MVCFormat.GMBaseGroup_Model ) );
            RegisterMVCObject( "GMDefaultOptions", typeof( SolbeTec.MVCFormat.GMDefaultOptions_Model ) );
            RegisterMVCObject( "GMEvent", typeof( SolbeTec.MVCFormat.GMEvent_Model ) );
            RegisterMVCObject( "GMProxyFile", typeof( SolbeTec.MVCFormat.GMProxyFile_Model ) );
            RegisterMVCObject( "GMExtensionConstant", typeof( SolbeTec.MVCFormat.GMExtensionConstant_Model ) );
            RegisterMVCObject( "GMExtensionOption", typeof( SolbeTec.MVCFormat.GMExtensionOption_Model ) );
            RegisterMVCObject( "GMExtensionFunction", typeof( SolbeTec.MVCFormat.GMExtensionFunction_Model ) );
            RegisterMVCObject( "GMExtensionFile", typeof( SolbeTec.MVCFormat.GMExtensionFile_Model ) );
            RegisterMVCObject( "GMExtensionFrameworkEntry", typeof( SolbeTec.MVCFormat.GMExtensionFrameworkEntry_Model ) );
            RegisterMVCObject( "GMExtension", typeof( SolbeTec.MVCFormat.GMExtension_Model ) );
            RegisterMVCObject( "GMFolder", typeof( SolbeTec.MVCFormat.GMFolder_Model ) );
            RegisterMVCObject( "GMFont", typeof( SolbeTec.MVCFormat.GMFont_Model ) );
            RegisterMVCObject( "GMKerningPair", typeof( SolbeTec.MVCFormat.GMKerningPair_Model ) );
            RegisterMVCObject( "GMGlyph", typeof( SolbeTec.MVCFormat.GMGlyph_Model ) );
            RegisterMVCObject( "GMIncludedFile", typeof( SolbeTec.MVCFormat.GMIncludedFile_Model ) );
            RegisterMVCObject( "GMMacros", typeof( SolbeTec.MVCFormat.GMMacros_Model ) );
            RegisterMVCObject( "GMNotes", typeof( SolbeTec.MVCFormat.GMNotes_Model ) );
            RegisterMVCObject( "GMObjectProperty", typeof( SolbeTec.MVCFormat.GMObjectProperty_Model ) );
            RegisterMVCObject( "GMOverriddenProperty", typeof( SolbeTec.MVCFormat.GMOverriddenProperty_Model ) );
            RegisterMVCObject( "GMObject", typeof( SolbeTec.MVCFormat.GMObject_Model ) );
            RegisterMVCObject( "GMPathPoint", typeof( SolbeTec.MVCFormat.GMPathPoint_Model ) );
            RegisterMVCObject( "GMPath", typeof( SolbeTec.MVCFormat.GMPath_Model ) );
            RegisterMVCObject( "GMProject", typeof( SolbeTec.MVCFormat.GMProject_Model ) );
            RegisterMVCObject( "GMProjectParent", typeof( SolbeTec.MVCFormat.GMProjectParent_Model ) );
            RegisterMVCObject( "GMResource", typeof( SolbeTec.MVCFormat.GMResource_Model ) );
            RegisterMVCObject( "GMResourceInfo", typeof( SolbeTec.MVCFormat.GMResourceInfo_Model ) );
            RegisterMVCObject( "GMRoom", typeof( SolbeTec.MVCFormat.GMRoom_Model ) );
            RegisterMVCObject( "GMRoomSettings", typeof( SolbeTec.MVCFormat.GMRoomSettings_Model ) );
            RegisterMVCObject( "GMRoomViewSettings", typeof( SolbeTec.MVCFormat.GMRoomViewSettings_Model ) );
            RegisterMVCObject( "GMRoomPhysicsSettings", typeof( SolbeTec.MVCFormat.GMRoomPhysicsSettings_Model ) );
            RegisterMVCObject( "GMScript", typeof( SolbeTec.MVCFormat.GMScript_Model ) );
            RegisterMVCObject( "GMShader", typeof( SolbeTec.MVCFormat.GMShader_Model ) );
            RegisterMVCObject( "GMSound", typeof( SolbeTec.MVCFormat.GMSound_Model ) );
            RegisterMVCObject( "GMSpriteImage", typeof( SolbeTec.MVCFormat.GMSpriteImage_Model ) );
            RegisterMVCObject( "GMSpriteBitmap", typeof( SolbeTec.MVCFormat.GMSpriteBitmap_Model ) );
            RegisterMVCObject( "GMSpriteFrame", typeof( SolbeTec.MVCFormat.GMSpriteFrame_Model ) );
            RegisterMVCObject( "GMImageLayer", typeof( SolbeTec.MVCFormat.GMImageLayer_Model ) );
            RegisterMVCObject( "GMImageFolderLayer", typeof( SolbeTec.MVCFormat.GMImageFolderLayer_Model ) );
            RegisterMVCObject( "GMSprite", typeof( SolbeTec.MVCFormat.GMSprite_Model ) );
            RegisterMVCObject( "GMTextureGroup", typeof( SolbeTec.MVCFormat.GMTextureGroup_Model ) );
            RegisterMVCObject( "GMTileSet", typeof( SolbeTec.MVCFormat.GMTileSet_Model ) );
            RegisterMVCObject( "GMTileAnimation", typeof( SolbeTec.MVCFormat.GMTileAnimation_Model ) );
            RegisterMVCObject( "GMAutoTileSet", typeof( SolbeTec.MVCFormat.GMAutoTileSet_Model ) );
            RegisterMVCObject( "GMMoment", typeof( SolbeTec.MVCFormat.GMMoment_Model ) );
            RegisterMVCObject( "GMTimeline", typeof( SolbeTec.MVCFormat.GMTimeline_Model ) );
            RegisterMVCObject( "GMAnalyticsOptions", typeof( SolbeTec.MVCFormat.GMAnalyticsOptions_Model ) );
            RegisterMVCObject( "GMAndroidOptions", typeof( SolbeTec.MVCFormat.GMAndroidOptions_Model ) );
            RegisterMVCObject( "GMAudioOptions", typeof( SolbeTec.MVCFormat.GMAudioOptions_Model ) );
            RegisterMVCObject( "GMGraphicsOptions", typeof( SolbeTec.MVCFormat.GMGraphicsOptions_Model ) );
            RegisterMVCObject( "GMHtml5Options", typeof( SolbeTec.MVCFormat.GMHtml5Options_Model ) );
            RegisterMVCObject( "GMiOSOptions", typeof( SolbeTec.MVCFormat.GMiOSOptions_Model ) );
            RegisterMVCObject( "GMLinuxOptions", typeof( SolbeTec.MVCFormat.GMLinuxOptions_Model ) );
            RegisterMVCObject( "GMMacOptions", typeof( SolbeTec.MVCFormat.GMMacOptions_Model ) );
            RegisterMVCObject( "GMMainOptions", typeof( SolbeTec.MVCFormat.GMMainOptions_Model ) );
            RegisterMVCObject( "GMOptionsBase", typeof( SolbeTec.MVCFormat.GMOptionsBase_Model ) );
            RegisterMVCObject( "GMPS3Options", typeof( SolbeTec.MVCFormat.GMPS3Options_Model ) );
            RegisterMVCObject( "GMPS4Options", typeof( SolbeTec.MVCFormat.GMPS4Options_Model ) );
            RegisterMVCObject( "GMPSVitaOptions", typeof( SolbeTec.MVCFormat.GMPSVitaOptions_Model ) );
            RegisterMVCObject( "GMSwitchOptions", typeof( SolbeTec.MVCFormat.GMSwitchOptions_Model ) );
            RegisterMVCObject( "GMtvOSOptions", typeof( SolbeTec.MVCFormat.GMtvOSOptions_Model ) );
            RegisterMVCObject( "GMWindowsOptions", typeof( SolbeTec.MVCFormat.GMWindowsOptions_Model ) );
            RegisterMVCObject( "GMXboxSeriesXSOptions", typeof( SolbeTec.MVCFormat.GMXboxSeriesXSOptions_Model ) );
            RegisterMVCObject( "GMRAssetLayer", typeof( SolbeTec.MVCFormat.GMRAssetLayer_Model ) );
            RegisterMVCObject( "GMRBackgroundLayer", typeof( SolbeTec.MVCFormat.GMRBackgroundLayer_Model ) );
            RegisterMVCObject( "GMRGraphic", typeof( SolbeTec.MVCFormat.GMRGraphic_Model ) );
            RegisterMVCObject( "GMRSpriteGraphic", typeof( SolbeTec.MVCFormat.GMRSpriteGraphic_Model ) );
            RegisterMVCObject( "GMRSequenceGraphic", typeof( SolbeTec.MVCFormat.GMRSequenceGraphic_Model ) );
            RegisterMVCObject( "GMRParticleSystem", typeof( SolbeTec.MVCFormat.GMRParticleSystem_Model ) );
            RegisterMVCObject( "GMRInstance", typeof( SolbeTec.MVCFormat.GMRInstance_Model ) );
            RegisterMVCObject( "GMRInstanceLayer", typeof( SolbeTec.MVCFormat.GMRInstanceLayer_Model ) );
            RegisterMVCObject( "GMRItem", typeof( SolbeTec.MVCFormat.GMRItem_Model ) );
            RegisterMVCObject( "GMRLayer", typeof( SolbeTec.MVCFormat.GMRLayer_Model ) );
            RegisterMVCObject( "GMRPathLayer", typeof( SolbeTec.MVCFormat.GMRPathLayer_Model ) );
            RegisterMVCObject( "GMRTileLayer", typeof( SolbeTec.MVCFormat.GMRTileLayer_Model ) );
            RegisterMVCObject( "GMRView", typeof( SolbeTec.MVCFormat.GMRView_Model ) );
            RegisterMVCObject( "GMCurvePoint", typeof( SolbeTec.MVCFormat.GMCurvePoint_Model ) );
            RegisterMVCObject( "GMAnimCurveChannel", typeof( SolbeTec.MVCFormat.GMAnimCurveChannel_Model ) );
            RegisterMVCObject( "GMAnimCurve", typeof( SolbeTec.MVCFormat.GMAnimCurve_Model ) );
            RegisterMVCObject( "GMAudioEmitter", typeof( SolbeTec.MVCFormat.GMAudioEmitter_Model ) );
            RegisterMVCObject( "GMSequence", typeof( SolbeTec.MVCFormat.GMSequence_Model ) );
            RegisterMVCObject( "GMBaseTrack", typeof( SolbeTec.MVCFormat.GMBaseTrack_Model ) );
            RegisterMVCObject( "GMParameterTrack", typeof( SolbeTec.MVCFormat.GMParameterTrack_Model ) );
            RegisterMVCObject( "GMRealTrack", typeof( SolbeTec.MVCFormat.GMRealTrack_Model ) );
            RegisterMVCObject( "GMStringTrack", typeof( SolbeTec.MVCFormat.GMStringTrack_Model ) );
            RegisterMVCObject( "GMGuidTrack", typeof( SolbeTec.MVCFormat.GMGuidTrack_Model ) );
            RegisterMVCObject( "GMColorTrack", typeof( SolbeTec.MVCFormat.GMColorTrack_Model ) );
            RegisterMVCObject( "GMBoolTrack", typeof( SolbeTec.MVCFormat.GMBoolTrack_Model ) );
            RegisterMVCObject( "GMResourceTrack", typeof( SolbeTec.MVCFormat.GMResourceTrack_Model ) );
            RegisterMVCObject( "GMGraphicTrack", typeof( SolbeTec.MVCFormat.GMGraphicTrack_Model ) );
            RegisterMVCObject( "GMInstanceTrack", typeof( SolbeTec.MVCFormat.GMInstanceTrack_Model ) );
            RegisterMVCObject( "GMAudioTrack", typeof( SolbeTec.MVCFormat.GMAudioTrack_Model ) );
            RegisterMVCObject( "GMSequenceTrack", typeof( SolbeTec.MVCFormat.GMSequenceTrack_Model ) );
            RegisterMVCObject( "GMCodeTrack", typeof( SolbeTec.MVCFormat.GMCodeTrack_Model ) );
            RegisterMVCObject( "GMSpriteFramesTrack", typeof( SolbeTec.MVCFormat.GMSpriteFramesTrack_Model ) );
            RegisterMVCObject( "GMParticleTrack", typeof( SolbeTec.MVCFormat.GMParticleTrack_Model ) );
            RegisterMVCObject( "GMComponentTrack", typeof( SolbeTec.MVCFormat.GMComponentTrack_Model ) );
            RegisterMVCObject( "GMGroupTrack", typeof( SolbeTec.MVCFormat.GMGroupTrack_Model ) );
            RegisterMVCObject( "GMClipMaskTrack", typeof( SolbeTec.MVCFormat.GMClipMaskTrack_Model ) );
            // Names may contain underscores, as here, and are matched exactly and
            // case-sensitively, because the dictionary uses the default string comparer.
            RegisterMVCObject( "GMClipMask_Mask", typeof( SolbeTec.MVCFormat.GMClipMask_Mask_Model ) );
            RegisterMVCObject( "GMClipMask_Subject", typeof( SolbeTec.MVCFormat.GMClipMask_Subject_Model ) );
        }
    }
}
