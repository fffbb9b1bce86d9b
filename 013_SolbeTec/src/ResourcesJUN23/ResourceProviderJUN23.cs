/*
 * Builds the list of registrations that tells the serialisation layer which types this resource
 * format knows: resources and their parts, keyframes, modifiers and undo commands. Each call
 * creates a new list, fills it first through a collection initializer and then through a run of
 * Add calls, and returns it as an IEnumerable. Entries come from three factory forms.
 * ResourceMetaData.Create registers a resource type with an icon path and an optional tree label.
 * SerialiseMetaData.Create(Type) registers a plain serialisable type, and
 * SerialiseMetaData.Create<T>(name) registers a closed generic keyframe type under an explicit
 * name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace SolbeTec.ResourcesJUN23;

/// <summary>
/// Implements IProvideResources and holds no fields, so every call to ProvidedResources is
/// independent and its result depends only on the code below.
/// </summary>
public class ResourceProviderJUN23 : IProvideResources
{
    /// <summary>
    /// Returns a freshly built List&lt;SerialiseMetaData&gt;, since nothing is cached between
    /// calls; a caller that changes the result changes only its own copy. ResourceMetaData entries
    /// share the list with SerialiseMetaData entries, so ResourceMetaData is accepted wherever
    /// SerialiseMetaData is expected. Three entries attach a converter created here with new:
    /// ResourceLinkTarget with ResourceLinkConverter, GMProject with ProjectConverter and, further
    /// down, IUndoCommand with UndoConverter.
    /// </summary>
    public IEnumerable<SerialiseMetaData> ProvidedResources()
    {
        // The initializer groups entries by area: base types (ResourceBase, IdReference,
        // ResourceLinkTarget, DummyResource, GMProject), extensions, fonts and objects,
        // per-platform options, paths, rooms and their layers, sprites and their frames, anim
        // curves, sequences with their tracks, tilesets, groups, timelines, particle systems and
        // AI chat. The leading bool is true only for some entries, such as GMSprite, GMRoom and
        // GMParticleSystem. Part types such as GMRLayer or GMSpriteFrame pass false with the
        // shared default icon and no label. Every options type, including GMOptionsBase, shares
        // one icon and the ResourceTree_Options label. Several tracks, such as GMComponentTrack<>,
        // are registered as open generic definitions.
        List<SerialiseMetaData> typesToRegister = new()
        {
            ResourceMetaData.Create(false, typeof(ResourceBase), "", ""),
            SerialiseMetaData.Create(typeof(IdReference)),
            SerialiseMetaData.Create(typeof(ResourceLinkTarget), new ResourceLinkConverter()),
            ResourceMetaData.Create(false, typeof(DummyResource), "", ""),
            ResourceMetaData.Create(false, typeof(GMProject), "ResourceIcons/ResourceTree_Folder.png", "RT_Unknown", new ProjectConverter()),
            // Extensions ------------------------------------        
            ResourceMetaData.Create(true, typeof(GMExtension), "ResourceIcons/icon_RT_Extensions.png", "ResourceTree_Extensions"),
            ResourceMetaData.Create(false, typeof(GMExtensionConstant), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMExtensionFile), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMExtensionFrameworkEntry), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMExtensionFunction), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMProxyFile), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMExtensionOption), "ResourceIcons/icon_default.png"),
            // Others
            ResourceMetaData.Create(true, typeof(GMFont), "ResourceIcons/icon_RT_font.png", "ResourceTree_Fonts"),
            ResourceMetaData.Create(true, typeof(GMObject), "ResourceIcons/icon_object.png", "ResourceTree_Objects"),
            ResourceMetaData.Create(false, typeof(GMObjectProperty), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMOverriddenProperty), "ResourceIcons/icon_default.png"),
            // Options
            ResourceMetaData.Create(false, typeof(GMOptionsBase), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMAmazonFireOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMAndroidOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMHtml5Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMiOSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMLinuxOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMMacOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMMainOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMPS4Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMPS5Options), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMSwitchOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMtvOSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMWindowsOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMXboxSeriesXSOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMWasmOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(false, typeof(GMOperaGXOptions), "ResourceIcons/icon_RT_options.png", "ResourceTree_Options"),
            ResourceMetaData.Create(true, typeof(GMPath), "ResourceIcons/icon_RT_path.png", "ResourceTree_Paths"),
            ResourceMetaData.Create(true, typeof(GMRoom), "ResourceIcons/icon_RT_room.png", "ResourceTree_Rooms"),
            ResourceMetaData.Create(false, typeof(GMRAssetLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRBackgroundLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRGraphic), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRInstance), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRInstanceLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRItem), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRPathLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRSpriteGraphic), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRSequenceGraphic), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRParticleSystem), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRTileLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMREffectLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(true, typeof(GMSprite), "ResourceIcons/icon_RT_sprite.png", "ResourceTree_Sprites"),
            ResourceMetaData.Create(false, typeof(GMImageFolderLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMImageLayer), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMSpriteBitmap), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMSpriteFrame), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMSpriteImage), "ResourceIcons/icon_default.png"),
            SerialiseMetaData.Create(typeof(GMNineSliceData)),
            // Anim Curves  ---------------------------------------------------------
            ResourceMetaData.Create(true, typeof(GMAnimCurve), "ResourceIcons/icon_default.png", "ResourceTree_AnimCurve"),
            ResourceMetaData.Create(false, typeof(GMAnimCurveChannel), "ResourceIcons/icon_default.png"),
            // Sequences -------------------------------------------------
            ResourceMetaData.Create(true, typeof(GMSequence), "ResourceIcons/icon_default.png", "ResourceTree_Sequences"),
            // Tracks --------------------------------------------
            ResourceMetaData.Create(false, typeof(GMAudioEmitter), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMBaseTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMClipMask_Mask), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMClipMask_Subject), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMClipMaskTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMComponentTrack<>), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMGroupTrack<>), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMBoolTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMColourTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMParameterTrack<>), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMRealTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMStringTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMAudioTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMCodeTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMGraphicTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMInstanceTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMParticleTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMResourceTrack<>), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMSequenceTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMSpriteFramesTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMTextTrack), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(true, typeof(GMTileSet), "ResourceIcons/icon_tileset.png", "ResourceTree_Tilesets"),
            ResourceMetaData.Create(false, typeof(GMAutoTileSet), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMTileAnimation), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMBaseGroup), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMAudioGroup), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(false, typeof(GMTextureGroup), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(true, typeof(GMTimeline), "ResourceIcons/icon_RT_timeline.png", "ResourceTree_Timelines"),
            ResourceMetaData.Create(false, typeof(GMMoment), "ResourceIcons/icon_default.png"),
            ResourceMetaData.Create(true, typeof(GMParticleSystem), "ResourceIcons/icon_default.png", "RT_Unknown"),
            ResourceMetaData.Create(false, typeof(GMPSEmitter), "ResourceIcons/icon_default.png", "RT_Unknown"),
            ResourceMetaData.Create(false, typeof(GMAIChat), "ResourceIcons/icon_default.png", "RT_Unknown"),
            ResourceMetaData.Create(false, typeof(GMAIChatContent), "ResourceIcons/icon_default.png", "RT_Unknown")
        };
        // GMFolder is created outside the initializer because its nameValidator field has to be
        // assigned before the entry is added. The other entries keep whatever Create gives them.
        // Its icon path starts with ListViewExplorer, while every other path in this list starts
        // with ResourceIcons.
        ResourceMetaData folderMeta = ResourceMetaData.Create(false, typeof(GMFolder), "ListViewExplorer/folder_icon.png");
        // Only the folder entry gets CoreValidation.FolderNameValidator here; no other entry in
        // this method has its validator set.
        folderMeta.nameValidator = CoreValidation.FolderNameValidator;
        // The list keeps insertion order, so the folder entry follows GMAIChatContent, the last
        // initializer entry, in the returned sequence.
        typesToRegister.Add(folderMeta);
        // The remaining resources are appended one by one. GMIncludedFile passes false even though
        // it carries a tree label, so the bool cannot be inferred from whether a label is present.
        typesToRegister.Add(ResourceMetaData.Create(false, typeof(GMIncludedFile), "ResourceIcons/icon_RT_datafile.png", "ResourceTree_IncludedFiles"));
        // GMNotes, and likewise GMScript, GMShader and GMSound below, pass true with their own
        // icon and ResourceTree label, matching entries such as GMSprite in the initializer.
        typesToRegister.Add(ResourceMetaData.Create(true, typeof(GMNotes), "ResourceIcons/icon_RT_notes.png", "ResourceTree_Notes"));
        typesToRegister.Add(ResourceMetaData.Create(true, typeof(GMScript), "ResourceIcons/icon_RT_script.png", "ResourceTree_Scripts"));
        typesToRegister.Add(ResourceMetaData.Create(true, typeof(GMShader), "ResourceIcons/icon_RT_shader.png", "ResourceTree_Shaders"));
        typesToRegister.Add(ResourceMetaData.Create(true, typeof(GMSound), "ResourceIcons/icon_RT_sound.png", "ResourceTree_Sounds"));
        // GMEvent gets the default icon and the RT_Unknown label, the same pair used for the
        // particle system and AI chat entries in the initializer.
        typesToRegister.Add(ResourceMetaData.Create(false, typeof(GMEvent), "ResourceIcons/icon_default.png", "RT_Unknown"));
        // Modifiers
        typesToRegister.Add(SerialiseMetaData.Create(typeof(DisableModifier)));
        // The four modifiers, starting with DisableModifier just above, get plain
        // SerialiseMetaData entries with no icon or label, unlike the ResourceMetaData entries
        // before them.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(LinkModifier)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(InvisibleModifier)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(LockedModifier)));
        // Keyframes
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AudioKeyframe)));
        // Fourteen keyframe payload types are registered here, starting with AudioKeyframe just
        // above. Each one reappears below wrapped in Keyframe<T> and again in KeyframeStore<T>, so
        // a new payload type needs a matching entry in all three groups.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AnimCurveKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AssetInstanceKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AssetParticleSystemKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AssetSequenceKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AssetSpriteKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(BoolKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(ColourKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(MessageEventKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(MomentsEventKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(RealKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(StringKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(SpriteFrameKeyframe)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(AssetTextKeyframe)));
        // Closed Keyframe<T> types use the generic Create<T> overload with a name string spelled
        // like the C# type; for example, Keyframe<AudioKeyframe> is registered as
        // "Keyframe<AudioKeyframe>". Nothing here derives that string from the type argument, so
        // the two must be kept in step by hand when a line is copied or renamed.
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AudioKeyframe>>("Keyframe<AudioKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AnimCurveKeyframe>>("Keyframe<AnimCurveKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AssetInstanceKeyframe>>("Keyframe<AssetInstanceKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AssetParticleSystemKeyframe>>("Keyframe<AssetParticleSystemKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AssetSequenceKeyframe>>("Keyframe<AssetSequenceKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AssetSpriteKeyframe>>("Keyframe<AssetSpriteKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<BoolKeyframe>>("Keyframe<BoolKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<ColourKeyframe>>("Keyframe<ColourKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<MessageEventKeyframe>>("Keyframe<MessageEventKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<MomentsEventKeyframe>>("Keyframe<MomentsEventKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<RealKeyframe>>("Keyframe<RealKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<StringKeyframe>>("Keyframe<StringKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<SpriteFrameKeyframe>>("Keyframe<SpriteFrameKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<Keyframe<AssetTextKeyframe>>("Keyframe<AssetTextKeyframe>"));
        // KeyframeStore<T> follows the same pattern, with one entry per payload type in the same
        // order as the Keyframe<T> block and a hand-written name such as
        // "KeyframeStore<RealKeyframe>".
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AudioKeyframe>>("KeyframeStore<AudioKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AnimCurveKeyframe>>("KeyframeStore<AnimCurveKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AssetInstanceKeyframe>>("KeyframeStore<AssetInstanceKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AssetParticleSystemKeyframe>>("KeyframeStore<AssetParticleSystemKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AssetSequenceKeyframe>>("KeyframeStore<AssetSequenceKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AssetSpriteKeyframe>>("KeyframeStore<AssetSpriteKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<BoolKeyframe>>("KeyframeStore<BoolKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<ColourKeyframe>>("KeyframeStore<ColourKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<MessageEventKeyframe>>("KeyframeStore<MessageEventKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<MomentsEventKeyframe>>("KeyframeStore<MomentsEventKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<RealKeyframe>>("KeyframeStore<RealKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<StringKeyframe>>("KeyframeStore<StringKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<SpriteFrameKeyframe>>("KeyframeStore<SpriteFrameKeyframe>"));
        typesToRegister.Add(SerialiseMetaData.Create<KeyframeStore<AssetTextKeyframe>>("KeyframeStore<AssetTextKeyframe>"));
        // The open definitions Keyframe<> and KeyframeStore<> are also registered, through the
        // Type overload with no name string, after all fourteen closed forms of each.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(Keyframe<>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(KeyframeStore<>)));

        // Undo & Redo support   
        typesToRegister.Add(SerialiseMetaData.Create(typeof(IUndoCommand), new UndoConverter()));        
        // IUndoCommand, just above, is the only undo entry with a converter (UndoConverter).
        // MultiUndoRedoCommand and the generic commands after it are registered through the plain
        // Type overload with no converter.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(MultiUndoRedoCommand)));        
        // PropertyUndoCommand<> and the four list commands after it are open generics with one
        // type parameter, and no closed form of any of them is registered by name here.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(PropertyUndoCommand<>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(ListAddUndoCommand<>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(ListRemoveUndoCommand<>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(ListSetUndoCommand<>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(ListClearUndoCommand<>)));
        // The dictionary commands take two type parameters, hence the typeof(X<,>) form. Like the
        // list commands, they come in add, remove, set and clear variants.
        typesToRegister.Add(SerialiseMetaData.Create(typeof(DictionaryAddUndoCommand<,>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(DictionaryRemoveUndoCommand<,>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(DictionarySetUndoCommand<,>)));
        typesToRegister.Add(SerialiseMetaData.Create(typeof(DictionaryClearUndoCommand<,>)));

        // The concrete List is returned through the IEnumerable<SerialiseMetaData> signature, in
        // the order built above: initializer entries, the folder and the remaining resources,
        // modifiers, keyframe payloads, closed and open keyframe wrappers, then undo commands.
        return typesToRegister;
    }
}
