/*
 * Builds, on each call, one flat list of serialisation metadata that pairs every AUG23 model type
 * with its settings. Top-level assets and their sub-objects go through ResourceMetaData.Create,
 * which also carries a flag, an icon path and a name key. Plain data, modifier, keyframe and undo
 * types go through SerialiseMetaData.Create, which takes only the type and an optional converter.
 * The folder entry is built first because it needs a field set after creation. It is then placed
 * into the list among the others.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using SolbeTec.ResourcesAUG23;

// ReSharper disable RedundantStringFormatCall
// ReSharper disable RedundantOverriddenMember

using ResourceMetaData = SolbeTec.ResourcesAUG23.ResourceMetaData;

/// <summary>
/// Supplies the serialisation and validation metadata for the AUG23 resource model in one place. A
/// new asset, keyframe or undo type has to be added to the list below, or it gets no entry here at
/// all. All the types come from SolbeTec.ResourcesAUG23, and ResourceMetaData is aliased to that
/// namespace, so every entry describes the AUG23 types.
/// </summary>
public class ResourceProviderAUG23 : IProvideResources
{
    /// <summary>
    /// Provide serialisation and validation metadata about resources and objects used in the project,
    /// including custom converters and definitions used in YYP files.
    /// </summary>
    /// <returns>A reference to metadata instances of various kinds.</returns>
    public IEnumerable<SerialiseMetaData> ProvidedResources()
    {
        // The folder entry is created ahead of the list because a collection initializer element
        // can't also assign a field on the object it creates. The same instance is inserted later
        // as a plain element. Its icon comes from "ListViewExplorer/" rather than the
        // "ResourceIcons/" prefix every other icon here uses. Because it is a local, each call to
        // ProvidedResources produces a new folder entry rather than reusing one.
        ResourceMetaData folderMetaData = ResourceMetaData.Create(false, typeof(GMFolder), "ListViewExplorer/folder_icon.png", "RT_Unknown", null);
        // Of all the entries returned, only the folder entry gets a name validator here. Every
        // other entry keeps whatever nameValidator ResourceMetaData.Create leaves it with. To give
        // another type its own validator, build it the same way before the list and insert the
        // variable.
        folderMetaData.nameValidator = CoreValidation.FolderNameValidator;

        // The first Create argument does not follow the tree key. GMIncludedFile and all the
        // options types pass false despite a "ResourceTree_" key, while GMParticleSystem passes
        // true with "RT_Unknown". Only three entries pass a converter: ResourceLinkConverter,
        // ProjectConverter and UndoConverter; the rest pass null. Each of the 14 keyframe payload
        // types appears three times: as itself, as Keyframe<T> and as KeyframeStore<T>, each time
        // in the same order. The closed generics take an explicit name string written in C#
        // generic spelling. The open definitions Keyframe<> and KeyframeStore<> are registered as
        // well, as are the undo command definitions with one or two type parameters.
        return new List<SerialiseMetaData>
        {
            ResourceMetaData.Create(false, typeof(ResourceBase), "", "", null),

            SerialiseMetaData.Create(typeof(IdReference), null),
            SerialiseMetaData.Create(typeof(ResourceLinkTarget), new ResourceLinkConverter()),
            ResourceMetaData.Create(false, typeof(DummyResource), "", "", null),
            ResourceMetaData.Create(false, typeof(GMProject), "ResourceIcons/ResourceTree_Folder.png", "RT_Unknown", new ProjectConverter()),
            ResourceMetaData.Create(true, typeof(GMExtension), "ResourceIcons/icon_RT_Extensions.png", "ResourceTree_Extensions", null),
            ResourceMetaData.Create(false, typeof(GMExtensionConstant), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMExtensionFile), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMExtensionFrameworkEntry), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMExtensionFunction), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMProxyFile), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMExtensionOption), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMFont), "ResourceIcons/icon_RT_font.png", "ResourceTree_Fonts", null),
            ResourceMetaData.Create(true, typeof(GMObject), "ResourceIcons/icon_object.png", "ResourceTree_Objects", null),
            ResourceMetaData.Create(false, typeof(GMObjectProperty), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMOverriddenProperty), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMOptionsBase), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMAmazonFireOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMAndroidOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMHtml5Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMiOSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMLinuxOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMMacOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMMainOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMPS4Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMPS5Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMSwitchOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMtvOSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMWindowsOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMXboxSeriesXSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMWasmOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(false, typeof(GMOperaGXOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options", null),
            ResourceMetaData.Create(true, typeof(GMPath), "ResourceIcons/icon_RT_path.png", "ResourceTree_Paths", null),
            ResourceMetaData.Create(true, typeof(GMRoom), "ResourceIcons/icon_RT_room.png", "ResourceTree_Rooms", null),
            ResourceMetaData.Create(false, typeof(GMRAssetLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRBackgroundLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRGraphic), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRInstance), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRInstanceLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRItem), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRPathLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRSpriteGraphic), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRSequenceGraphic), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRParticleSystem), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRTileLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMREffectLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMSprite), "ResourceIcons/icon_RT_sprite.png", "ResourceTree_Sprites", null),
            ResourceMetaData.Create(false, typeof(GMImageFolderLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMImageLayer), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMSpriteBitmap), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMSpriteFrame), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMSpriteImage), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            SerialiseMetaData.Create(typeof(GMNineSliceData), null),
            ResourceMetaData.Create(true, typeof(GMAnimCurve), "ResourceIcons/icon_default.png", "ResourceTree_AnimCurve", null),
            ResourceMetaData.Create(false, typeof(GMAnimCurveChannel), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMSequence), "ResourceIcons/icon_default.png", "ResourceTree_Sequences", null),
            //Tracks & Componenet Tracks
            ResourceMetaData.Create(false, typeof(GMAudioEmitter), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMBaseTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMClipMask_Mask), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMClipMask_Subject), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMClipMaskTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMComponentTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMGroupTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMBoolTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMColourTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMParameterTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMRealTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMStringTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMAudioTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMCodeTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMGraphicTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMInstanceTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMParticleTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMResourceTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMSequenceTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMSpriteFramesTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMTextTrack), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMTileSet), "ResourceIcons/icon_tileset.png", "ResourceTree_Tilesets", null),
            ResourceMetaData.Create(false, typeof(GMAutoTileSet), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMTileAnimation), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMBaseGroup), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMAudioGroup), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMTextureGroup), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMTimeline), "ResourceIcons/icon_RT_timeline.png", "ResourceTree_Timelines", null),
            ResourceMetaData.Create(false, typeof(GMMoment), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(true, typeof(GMParticleSystem), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMPSEmitter), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMAIChat), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            ResourceMetaData.Create(false, typeof(GMAIChatContent), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            folderMetaData,
            ResourceMetaData.Create(false, typeof(GMIncludedFile), "ResourceIcons/icon_RT_datafile.png", "ResourceTree_IncludedFiles", null),
            ResourceMetaData.Create(true, typeof(GMNotes), "ResourceIcons/icon_RT_notes.png", "ResourceTree_Notes", null),
            ResourceMetaData.Create(true, typeof(GMScript), "ResourceIcons/icon_RT_script.png", "ResourceTree_Scripts", null),
            ResourceMetaData.Create(true, typeof(GMShader), "ResourceIcons/icon_RT_shader.png", "ResourceTree_Shaders", null),
            ResourceMetaData.Create(true, typeof(GMSound), "ResourceIcons/icon_RT_sound.png", "ResourceTree_Sounds", null),
            ResourceMetaData.Create(false, typeof(GMEvent), "ResourceIcons/icon_default.png", "RT_Unknown", null),
            SerialiseMetaData.Create(typeof(DisableModifier), null),
            SerialiseMetaData.Create(typeof(LinkModifier), null),
            SerialiseMetaData.Create(typeof(InvisibleModifier), null),
            SerialiseMetaData.Create(typeof(LockedModifier), null),
            SerialiseMetaData.Create(typeof(AudioKeyframe), null),
            SerialiseMetaData.Create(typeof(AnimCurveKeyframe), null),
            SerialiseMetaData.Create(typeof(AssetInstanceKeyframe), null),
            SerialiseMetaData.Create(typeof(AssetParticleSystemKeyframe), null),
            SerialiseMetaData.Create(typeof(AssetSequenceKeyframe), null),
            SerialiseMetaData.Create(typeof(AssetSpriteKeyframe), null),
            SerialiseMetaData.Create(typeof(BoolKeyframe), null),
            SerialiseMetaData.Create(typeof(ColourKeyframe), null),
            SerialiseMetaData.Create(typeof(MessageEventKeyframe), null),
            SerialiseMetaData.Create(typeof(MomentsEventKeyframe), null),
            SerialiseMetaData.Create(typeof(RealKeyframe), null),
            SerialiseMetaData.Create(typeof(StringKeyframe), null),
            SerialiseMetaData.Create(typeof(SpriteFrameKeyframe), null),
            SerialiseMetaData.Create(typeof(AssetTextKeyframe), null),
            SerialiseMetaData.Create<Keyframe<AudioKeyframe>>("Keyframe<AudioKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AnimCurveKeyframe>>("Keyframe<AnimCurveKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AssetInstanceKeyframe>>("Keyframe<AssetInstanceKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AssetParticleSystemKeyframe>>("Keyframe<AssetParticleSystemKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AssetSequenceKeyframe>>("Keyframe<AssetSequenceKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AssetSpriteKeyframe>>("Keyframe<AssetSpriteKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<BoolKeyframe>>("Keyframe<BoolKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<ColourKeyframe>>("Keyframe<ColourKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<MessageEventKeyframe>>("Keyframe<MessageEventKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<MomentsEventKeyframe>>("Keyframe<MomentsEventKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<RealKeyframe>>("Keyframe<RealKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<StringKeyframe>>("Keyframe<StringKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<SpriteFrameKeyframe>>("Keyframe<SpriteFrameKeyframe>", null),
            SerialiseMetaData.Create<Keyframe<AssetTextKeyframe>>("Keyframe<AssetTextKeyframe>", null),
            //Keyframe stores
            SerialiseMetaData.Create<KeyframeStore<AudioKeyframe>>("KeyframeStore<AudioKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AnimCurveKeyframe>>("KeyframeStore<AnimCurveKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AssetInstanceKeyframe>>("KeyframeStore<AssetInstanceKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AssetParticleSystemKeyframe>>("KeyframeStore<AssetParticleSystemKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AssetSequenceKeyframe>>("KeyframeStore<AssetSequenceKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AssetSpriteKeyframe>>("KeyframeStore<AssetSpriteKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<BoolKeyframe>>("KeyframeStore<BoolKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<ColourKeyframe>>("KeyframeStore<ColourKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<MessageEventKeyframe>>("KeyframeStore<MessageEventKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<MomentsEventKeyframe>>("KeyframeStore<MomentsEventKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<RealKeyframe>>("KeyframeStore<RealKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<StringKeyframe>>("KeyframeStore<StringKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<SpriteFrameKeyframe>>("KeyframeStore<SpriteFrameKeyframe>", null),
            SerialiseMetaData.Create<KeyframeStore<AssetTextKeyframe>>("KeyframeStore<AssetTextKeyframe>", null),
            SerialiseMetaData.Create(typeof(Keyframe<>), null),
            SerialiseMetaData.Create(typeof(KeyframeStore<>), null),

            SerialiseMetaData.Create(typeof(IUndoCommand), new UndoConverter()),
            SerialiseMetaData.Create(typeof(MultiUndoRedoCommand), null),
            SerialiseMetaData.Create(typeof(PropertyUndoCommand<>), null),
            SerialiseMetaData.Create(typeof(ListAddUndoCommand<>), null),
            SerialiseMetaData.Create(typeof(ListRemoveUndoCommand<>), null),
            SerialiseMetaData.Create(typeof(ListSetUndoCommand<>), null),
            SerialiseMetaData.Create(typeof(ListClearUndoCommand<>), null),
            SerialiseMetaData.Create(typeof(DictionaryAddUndoCommand<,>), null),
            SerialiseMetaData.Create(typeof(DictionaryRemoveUndoCommand<,>), null),
            SerialiseMetaData.Create(typeof(DictionarySetUndoCommand<,>), null),
            SerialiseMetaData.Create(typeof(DictionaryClearUndoCommand<,>), null),
        };
    }
}
