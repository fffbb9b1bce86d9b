/*
 * Builds the fixed set of type registrations that this provider hands out through
 * IProvideResources, as one list of SerialiseMetaData entries. Entries made with
 * ResourceMetaData.Create carry a boolean flag, an icon path, a label key such as
 * ResourceTree_Sprites or RT_Unknown, and an optional converter. Entries made with
 * SerialiseMetaData.Create carry only a type, or a name string plus a type argument, and an
 * optional converter. The method fills most of the list with a collection initializer. It then
 * appends the folder entry, which needs a name validator set after creation, followed by the
 * remaining resource, modifier, keyframe and undo-command types. Nothing is kept between calls,
 * because each call starts from an empty local list.
 */
namespace SolbeTec.ResourcesNOV23
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Holds no fields and no constructor logic, so the result of ProvidedResources depends only on
    /// what the Create factories return for these hard-coded arguments.
    /// </summary>
    public class ResourceProviderNOV23 : IProvideResources
    {
        /// <summary>
        /// Returns the entries in the order they were added. Nothing here sorts, filters or checks
        /// for duplicates, so registering a type twice would produce two entries; how a consumer
        /// treats that is decided outside this method. ResourceMetaData results go into a
        /// List&lt;SerialiseMetaData&gt; both in the initializer and through list.Add, so that type
        /// must convert implicitly to SerialiseMetaData.
        /// </summary>
        public IEnumerable<SerialiseMetaData> ProvidedResources()
        {
            // The initializer holds every entry whose arguments need no later setup. ResourceBase
            // and DummyResource get empty icon and label strings, while types such as extension
            // constants and functions, room layers and items, sprite frames and images, and
            // sequence tracks get icon_default.png with RT_Unknown. The flag is not tied to the
            // label. GMParticleSystem has it true with the default icon and RT_Unknown, whereas
            // GMOptionsBase and all platform options types share the options icon and
            // ResourceTree_Options with the flag false. ResourceLinkTarget and GMProject are the
            // only initializer entries given converters.
            List<SerialiseMetaData> list = new List<SerialiseMetaData>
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
                ResourceMetaData.Create(false, typeof(GMAIChatContent), "ResourceIcons/icon_default.png", "RT_Unknown", null)
            };
            // GMFolder is created outside the initializer because its entry must be held in a
            // variable so that nameValidator can be assigned before it is added. It is also the
            // only entry whose icon path starts with ListViewExplorer rather than ResourceIcons.
            ResourceMetaData resMD = ResourceMetaData.Create(false, typeof(GMFolder), "ListViewExplorer/folder_icon.png", "RT_Unknown", null);
            // Wraps CoreValidation.FolderNameValidator in the ValidateResourceName delegate type.
            // No other entry in this method has nameValidator assigned, so every other entry keeps
            // whatever value Create gives it.
            resMD.nameValidator = new ValidateResourceName(CoreValidation.FolderNameValidator);
            // Because it is appended only after the initializer finishes, the folder entry sits
            // between the initializer's last entry and GMIncludedFile in the returned sequence.
            list.Add(resMD);

            // GMIncludedFile keeps the flag false yet has its own icon and the
            // ResourceTree_IncludedFiles label. This is another case where the flag and the label
            // vary independently.
            list.Add(ResourceMetaData.Create(false, typeof(GMIncludedFile), "ResourceIcons/icon_RT_datafile.png", "ResourceTree_IncludedFiles", null));
            // GMNotes, GMScript, GMShader and GMSound follow the same pattern as the flagged kinds
            // in the initializer: the flag is true, and each has a type-specific icon and a
            // ResourceTree_ label.
            list.Add(ResourceMetaData.Create(true, typeof(GMNotes), "ResourceIcons/icon_RT_notes.png", "ResourceTree_Notes", null));
            list.Add(ResourceMetaData.Create(true, typeof(GMScript), "ResourceIcons/icon_RT_script.png", "ResourceTree_Scripts", null));
            list.Add(ResourceMetaData.Create(true, typeof(GMShader), "ResourceIcons/icon_RT_shader.png", "ResourceTree_Shaders", null));
            list.Add(ResourceMetaData.Create(true, typeof(GMSound), "ResourceIcons/icon_RT_sound.png", "ResourceTree_Sounds", null));
            // GMEvent uses icon_default.png and RT_Unknown, matching the non-flagged part types in
            // the initializer.
            list.Add(ResourceMetaData.Create(false, typeof(GMEvent), "ResourceIcons/icon_default.png", "RT_Unknown", null));
            // The four modifier types are plain serialisation entries with no icon, label or
            // converter, added through the Type overload.
            list.Add(SerialiseMetaData.Create(typeof(DisableModifier), null));
            list.Add(SerialiseMetaData.Create(typeof(LinkModifier), null));
            list.Add(SerialiseMetaData.Create(typeof(InvisibleModifier), null));
            list.Add(SerialiseMetaData.Create(typeof(LockedModifier), null));
            // Keyframe payload types, registered on their own. The same fourteen payloads recur in
            // the same order as Keyframe<T> and then as KeyframeStore<T> below. A new payload type
            // therefore currently appears in three places in this method, and the three blocks
            // must be edited together to keep them aligned.
            list.Add(SerialiseMetaData.Create(typeof(AudioKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AnimCurveKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AssetInstanceKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AssetParticleSystemKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AssetSequenceKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AssetSpriteKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(BoolKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(ColourKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(MessageEventKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(MomentsEventKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(RealKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(StringKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(SpriteFrameKeyframe), null));
            list.Add(SerialiseMetaData.Create(typeof(AssetTextKeyframe), null));
            // Closed generic forms use the Create<T> overload with an explicit name string in C#
            // generic syntax, for example "Keyframe<BoolKeyframe>" for Keyframe<BoolKeyframe>.
            // Nothing here derives the string from T, so renaming a payload type means editing
            // both the type argument and the string by hand.
            list.Add(SerialiseMetaData.Create<Keyframe<AudioKeyframe>>("Keyframe<AudioKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AnimCurveKeyframe>>("Keyframe<AnimCurveKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AssetInstanceKeyframe>>("Keyframe<AssetInstanceKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AssetParticleSystemKeyframe>>("Keyframe<AssetParticleSystemKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AssetSequenceKeyframe>>("Keyframe<AssetSequenceKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AssetSpriteKeyframe>>("Keyframe<AssetSpriteKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<BoolKeyframe>>("Keyframe<BoolKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<ColourKeyframe>>("Keyframe<ColourKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<MessageEventKeyframe>>("Keyframe<MessageEventKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<MomentsEventKeyframe>>("Keyframe<MomentsEventKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<RealKeyframe>>("Keyframe<RealKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<StringKeyframe>>("Keyframe<StringKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<SpriteFrameKeyframe>>("Keyframe<SpriteFrameKeyframe>", null));
            list.Add(SerialiseMetaData.Create<Keyframe<AssetTextKeyframe>>("Keyframe<AssetTextKeyframe>", null));
            // KeyframeStore<T> closed forms follow the same naming pattern and the same payload
            // order as the Keyframe<T> block just above.
            list.Add(SerialiseMetaData.Create<KeyframeStore<AudioKeyframe>>("KeyframeStore<AudioKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AnimCurveKeyframe>>("KeyframeStore<AnimCurveKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AssetInstanceKeyframe>>("KeyframeStore<AssetInstanceKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AssetParticleSystemKeyframe>>("KeyframeStore<AssetParticleSystemKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AssetSequenceKeyframe>>("KeyframeStore<AssetSequenceKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AssetSpriteKeyframe>>("KeyframeStore<AssetSpriteKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<BoolKeyframe>>("KeyframeStore<BoolKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<ColourKeyframe>>("KeyframeStore<ColourKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<MessageEventKeyframe>>("KeyframeStore<MessageEventKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<MomentsEventKeyframe>>("KeyframeStore<MomentsEventKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<RealKeyframe>>("KeyframeStore<RealKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<StringKeyframe>>("KeyframeStore<StringKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<SpriteFrameKeyframe>>("KeyframeStore<SpriteFrameKeyframe>", null));
            list.Add(SerialiseMetaData.Create<KeyframeStore<AssetTextKeyframe>>("KeyframeStore<AssetTextKeyframe>", null));
            // The open generic definitions Keyframe<> and KeyframeStore<> are registered after all
            // their closed forms. They go through the Type overload rather than Create<T> because
            // an open generic type cannot be used as a type argument in C#.
            list.Add(SerialiseMetaData.Create(typeof(Keyframe<>), null));
            list.Add(SerialiseMetaData.Create(typeof(KeyframeStore<>), null));
            // IUndoCommand is the third and last entry with a converter, alongside
            // ResourceLinkTarget and GMProject in the initializer. Every concrete undo command
            // registered below passes null for its converter.
            list.Add(SerialiseMetaData.Create(typeof(IUndoCommand), new UndoConverter()));
            // MultiUndoRedoCommand is the only undo command registered as a non-generic type.
            list.Add(SerialiseMetaData.Create(typeof(MultiUndoRedoCommand), null));
            // The property and list undo commands are registered only as open definitions with one
            // type parameter. Unlike the keyframe types, no closed forms of these commands are
            // listed anywhere in this method.
            list.Add(SerialiseMetaData.Create(typeof(PropertyUndoCommand<>), null));
            list.Add(SerialiseMetaData.Create(typeof(ListAddUndoCommand<>), null));
            list.Add(SerialiseMetaData.Create(typeof(ListRemoveUndoCommand<>), null));
            list.Add(SerialiseMetaData.Create(typeof(ListSetUndoCommand<>), null));
            list.Add(SerialiseMetaData.Create(typeof(ListClearUndoCommand<>), null));
            // The dictionary undo commands take two type parameters, which is why the typeof
            // expressions use the <,> form for the open definitions.
            list.Add(SerialiseMetaData.Create(typeof(DictionaryAddUndoCommand<,>), null));
            list.Add(SerialiseMetaData.Create(typeof(DictionaryRemoveUndoCommand<,>), null));
            list.Add(SerialiseMetaData.Create(typeof(DictionarySetUndoCommand<,>), null));
            list.Add(SerialiseMetaData.Create(typeof(DictionaryClearUndoCommand<,>), null));
            // Hands back the concrete List typed as IEnumerable. Each call allocates a new list
            // and new ResourceLinkConverter, ProjectConverter and UndoConverter instances, so no
            // list or converter object is shared between the results of separate calls.
            return list;
        }
    }
}
