/*
 * Gives a sprite model two faces. GMSprite_Controller has setters that forward to the model only
 * while it is unlocked, and GMSprite_View offers the same properties as getters only, plus two
 * forwarded methods. Both reach the model through m_pObject cast to GMSprite_Model and keep no
 * state of their own. Members typed as lists of models are translated: getters map each model to
 * its controller or view, and controller setters map each controller back to its model by id
 * through the ModelManager. All other members pass values through unchanged.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Editable access to a GMSprite_Model, like the other resource
    /// controllers: every setter is ignored while the model is locked.
    /// </summary>
    public class GMSprite_Controller : GMResource_Controller
    {
        /// <summary>
        /// The as-cast yields null if m_pObject is not a GMSprite_Model; every member below then
        /// throws NullReferenceException rather than returning a default.
        /// </summary>
        private GMSprite_Model objectModel { get { return m_pObject as GMSprite_Model; } }
        internal override Type ModelType { get { return typeof(GMSprite_Model); } }

        /// <summary>
        /// new hides the base view, parentType and parent with sprite-specific types; a caller
        /// holding a GMResource_Controller reference gets the base members instead.
        /// </summary>
        public new GMSprite_View view { get { return m_pObject.view as GMSprite_View; } }
        public new Type parentType { get { return typeof(GMResource_Controller); } }
        public new GMResource_Controller parent { get { return this; } }

        /// <summary>
        /// A locked model ignores every assignment below without an error, so the setter gives the
        /// caller no sign of whether the write happened.
        /// </summary>
        public bool isImporting { get { return objectModel.isImporting; } set { if (!objectModel.locked) objectModel.isImporting = value; } }
        /// <summary>
        /// bboxmode and colkind (int) and bboxMode and collisionKind (enums) are separate model
        /// properties; this class forwards each one on its own and converts nothing between them.
        /// </summary>
        public int bboxmode { get { return objectModel.bboxmode; } set { if (!objectModel.locked) objectModel.bboxmode = value; } }
        public int colkind { get { return objectModel.colkind; } set { if (!objectModel.locked) objectModel.colkind = value; } }
        public bool sepmasks { get { return objectModel.sepmasks; } set { if (!objectModel.locked) objectModel.sepmasks = value; } }
        /// <summary>
        /// The getter builds a new list on every read with List.ConvertAll, so adding to or
        /// removing from it leaves the model untouched, and only assigning a whole list writes
        /// back. A null model list reads as null, and assigning null sets a null model list.
        /// </summary>
        public List<GMImageLayer_Controller> originalLayers { get { return objectModel.originalLayers?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.originalLayers = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMImageLayer_Model>(c.id)); } }
        /// <summary>
        /// The setter resolves each controller's id through this model's ModelManager.FindObject,
        /// so only the id carried by each controller matters, not the controller object itself.
        /// </summary>
        public List<GMSpriteFrame_Controller> originalFrames { get { return objectModel.originalFrames?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.originalFrames = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMSpriteFrame_Model>(c.id)); } }
        public string iconFile { get { return objectModel.iconFile; } set { if (!objectModel.locked) objectModel.iconFile = value; } }
        public eGMSpriteType type { get { return objectModel.type; } set { if (!objectModel.locked) objectModel.type = value; } }
        public string edit_command { get { return objectModel.edit_command; } set { if (!objectModel.locked) objectModel.edit_command = value; } }
        public eOrigin origin { get { return objectModel.origin; } set { if (!objectModel.locked) objectModel.origin = value; } }
        public bool premultiplyAlpha { get { return objectModel.premultiplyAlpha; } set { if (!objectModel.locked) objectModel.premultiplyAlpha = value; } }
        public bool edgeFiltering { get { return objectModel.edgeFiltering; } set { if (!objectModel.locked) objectModel.edgeFiltering = value; } }
        /// <summary>
        /// xorigin and yorigin are forwarded independently of origin and lockOrigin; this class
        /// keeps no link between them.
        /// </summary>
        public int xorigin { get { return objectModel.xorigin; } set { if (!objectModel.locked) objectModel.xorigin = value; } }
        public int yorigin { get { return objectModel.yorigin; } set { if (!objectModel.locked) objectModel.yorigin = value; } }
        public eSpriteColKind collisionKind { get { return objectModel.collisionKind; } set { if (!objectModel.locked) objectModel.collisionKind = value; } }
        public eBboxMode bboxMode { get { return objectModel.bboxMode; } set { if (!objectModel.locked) objectModel.bboxMode = value; } }
        public uint coltolerance { get { return objectModel.coltolerance; } set { if (!objectModel.locked) objectModel.coltolerance = value; } }
        public float swfPrecision { get { return objectModel.swfPrecision; } set { if (!objectModel.locked) objectModel.swfPrecision = value; } }
        public float swfPrecisionPercentage { get { return objectModel.swfPrecisionPercentage; } set { if (!objectModel.locked) objectModel.swfPrecisionPercentage = value; } }
        public int bbox_left { get { return objectModel.bbox_left; } set { if (!objectModel.locked) objectModel.bbox_left = value; } }
        public int bbox_right { get { return objectModel.bbox_right; } set { if (!objectModel.locked) objectModel.bbox_right = value; } }
        public int bbox_top { get { return objectModel.bbox_top; } set { if (!objectModel.locked) objectModel.bbox_top = value; } }
        public int bbox_bottom { get { return objectModel.bbox_bottom; } set { if (!objectModel.locked) objectModel.bbox_bottom = value; } }
        public bool HTile { get { return objectModel.HTile; } set { if (!objectModel.locked) objectModel.HTile = value; } }
        public bool VTile { get { return objectModel.VTile; } set { if (!objectModel.locked) objectModel.VTile = value; } }
        public bool For3D { get { return objectModel.For3D; } set { if (!objectModel.locked) objectModel.For3D = value; } }
        public bool DynamicTexturePage { get { return objectModel.DynamicTexturePage; } set { if (!objectModel.locked) objectModel.DynamicTexturePage = value; } }
        public bool lockOrigin { get { return objectModel.lockOrigin; } set { if (!objectModel.locked) objectModel.lockOrigin = value; } }
        /// <summary>
        /// width and height are forwarded as plain ints, with no check against frames or layers.
        /// </summary>
        public int width { get { return objectModel.width; } set { if (!objectModel.locked) objectModel.width = value; } }
        public int height { get { return objectModel.height; } set { if (!objectModel.locked) objectModel.height = value; } }
        public Guid textureGroupId { get { return objectModel.textureGroupId; } set { if (!objectModel.locked) objectModel.textureGroupId = value; } }
        /// <summary>
        /// Unlike the wrapped lists, these plain lists are passed through without ConvertAll.
        /// </summary>
        public List<string> spineAtlasTextures { get { return objectModel.spineAtlasTextures; } set { if (!objectModel.locked) objectModel.spineAtlasTextures = value; } }
        public List<uint> swatchColours { get { return objectModel.swatchColours; } set { if (!objectModel.locked) objectModel.swatchColours = value; } }
        public int gridX { get { return objectModel.gridX; } set { if (!objectModel.locked) objectModel.gridX = value; } }
        public int gridY { get { return objectModel.gridY; } set { if (!objectModel.locked) objectModel.gridY = value; } }
        public bool hasFrames { get { return objectModel.hasFrames; } set { if (!objectModel.locked) objectModel.hasFrames = value; } }
        /// <summary>
        /// frameCount is a settable value here, kept separate from frames.Count.
        /// </summary>
        public int frameCount { get { return objectModel.frameCount; } set { if (!objectModel.locked) objectModel.frameCount = value; } }
        /// <summary>
        /// frames follows the same pattern as originalFrames: converted on read, looked up by id on
        /// write.
        /// </summary>
        public List<GMSpriteFrame_Controller> frames { get { return objectModel.frames?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.frames = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMSpriteFrame_Model>(c.id)); } }
        /// <summary>
        /// The sequence is passed through as the GMSequence_Model itself, not wrapped in a
        /// controller or view.
        /// </summary>
        public GMSequence_Model sequence { get { return objectModel.sequence; } set { if (!objectModel.locked) objectModel.sequence = value; } }
        public bool frameCountIsLength { get { return objectModel.frameCountIsLength; } set { if (!objectModel.locked) objectModel.frameCountIsLength = value; } }
        public bool userSetLength { get { return objectModel.userSetLength; } set { if (!objectModel.locked) objectModel.userSetLength = value; } }
        public List<GMImageLayer_Controller> layers { get { return objectModel.layers?.ConvertAll(m => m.controller); } set { if (!objectModel.locked) objectModel.layers = value?.ConvertAll(c => m_pObject.ModelManager.FindObject<GMImageLayer_Model>(c.id)); } }
        /// <summary>
        /// flatLayers is already typed as a controller list on the model, so it is passed through
        /// without conversion.
        /// </summary>
        public List<GMImageLayer_Controller> flatLayers { get { return objectModel.flatLayers; } set { if (!objectModel.locked) objectModel.flatLayers = value; } }
        public float sequenceSpeed { get { return objectModel.sequenceSpeed; } set { if (!objectModel.locked) objectModel.sequenceSpeed = value; } }
        public eAnimSpeedType sequencePlaybackSpeedType { get { return objectModel.sequencePlaybackSpeedType; } set { if (!objectModel.locked) objectModel.sequencePlaybackSpeedType = value; } }
        public float sequenceLength { get { return objectModel.sequenceLength; } set { if (!objectModel.locked) objectModel.sequenceLength = value; } }
        public float actualSpeed { get { return objectModel.actualSpeed; } set { if (!objectModel.locked) objectModel.actualSpeed = value; } }
        /// <summary>
        /// LayerCount is forwarded as a settable value; this class does not tie it to layers.Count.
        /// </summary>
        public int LayerCount { get { return objectModel.LayerCount; } set { if (!objectModel.locked) objectModel.LayerCount = value; } }

        public GMSprite_Controller(GMSprite_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if base.Clone returns another type.
        /// </summary>
        public new GMSprite_Controller Clone()
        {
            return (GMSprite_Controller)base.Clone();
        }
    }

    /// <summary>
    /// Read-only mirror of a GMSprite_Model, like the other resource views.
    /// </summary>
    public class GMSprite_View : GMResource_View
    {
        /// <summary>
        /// Same as-cast as the controller: null for a wrong model type, after which each getter
        /// throws.
        /// </summary>
        private GMSprite_Model objectModel { get { return m_pObject as GMSprite_Model; } }
        internal override Type ModelType { get { return typeof(GMSprite_Model); } }

        /// <summary>
        /// These new members hide GMResource_View's, as in the controller.
        /// </summary>
        public new Type parentType { get { return typeof(GMResource_View); } }
        public new GMResource_View parent { get { return this; } }

        /// <summary>
        /// Getters only: this class has no setters, and the matching controller members are the
        /// lock-checked way to write these values.
        /// </summary>
        public bool isImporting { get { return objectModel.isImporting; } }
        public int bboxmode { get { return objectModel.bboxmode; } }
        public int colkind { get { return objectModel.colkind; } }
        public bool sepmasks { get { return objectModel.sepmasks; } }
        /// <summary>
        /// Same ConvertAll mapping as the controller, but to each model's view; a fresh list is
        /// built on every read, and null stays null.
        /// </summary>
        public List<GMImageLayer_View> originalLayers { get { return objectModel.originalLayers?.ConvertAll(m => m.view); } }
        public List<GMSpriteFrame_View> originalFrames { get { return objectModel.originalFrames?.ConvertAll(m => m.view); } }
        public string iconFile { get { return objectModel.iconFile; } }
        public eGMSpriteType type { get { return objectModel.type; } }
        public string edit_command { get { return objectModel.edit_command; } }
        public eOrigin origin { get { return objectModel.origin; } }
        public bool premultiplyAlpha { get { return objectModel.premultiplyAlpha; } }
        public bool edgeFiltering { get { return objectModel.edgeFiltering; } }
        public int xorigin { get { return objectModel.xorigin; } }
        public int yorigin { get { return objectModel.yorigin; } }
        public eSpriteColKind collisionKind { get { return objectModel.collisionKind; } }
        public eBboxMode bboxMode { get { return objectModel.bboxMode; } }
        public uint coltolerance { get { return objectModel.coltolerance; } }
        public float swfPrecision { get { return objectModel.swfPrecision; } }
        public float swfPrecisionPercentage { get { return objectModel.swfPrecisionPercentage; } }
        public int bbox_left { get { return objectModel.bbox_left; } }
        public int bbox_right { get { return objectModel.bbox_right; } }
        public int bbox_top { get { return objectModel.bbox_top; } }
        public int bbox_bottom { get { return objectModel.bbox_bottom; } }
        public bool HTile { get { return objectModel.HTile; } }
        public bool VTile { get { return objectModel.VTile; } }
        public bool For3D { get { return objectModel.For3D; } }
        public bool DynamicTexturePage { get { return objectModel.DynamicTexturePage; } }
        public bool lockOrigin { get { return objectModel.lockOrigin; } }
        public int width { get { return objectModel.width; } }
        public int height { get { return objectModel.height; } }
        public Guid textureGroupId { get { return objectModel.textureGroupId; } }
        public List<string> spineAtlasTextures { get { return objectModel.spineAtlasTextures; } }
        public List<uint> swatchColours { get { return objectModel.swatchColours; } }
        public int gridX { get { return objectModel.gridX; } }
        public int gridY { get { return objectModel.gridY; } }
        public bool hasFrames { get { return objectModel.hasFrames; } }
        public int frameCount { get { return objectModel.frameCount; } }
        public List<GMSpriteFrame_View> frames { get { return objectModel.frames?.ConvertAll(m => m.view); } }
        public GMSequence_Model sequence { get { return objectModel.sequence; } }
        public bool frameCountIsLength { get { return objectModel.frameCountIsLength; } }
        public bool userSetLength { get { return objectModel.userSetLength; } }
        public List<GMImageLayer_View> layers { get { return objectModel.layers?.ConvertAll(m => m.view); } }
        public List<GMImageLayer_Controller> flatLayers { get { return objectModel.flatLayers; } }
        public float sequenceSpeed { get { return objectModel.sequenceSpeed; } }
        public eAnimSpeedType sequencePlaybackSpeedType { get { return objectModel.sequencePlaybackSpeedType; } }
        public float sequenceLength { get { return objectModel.sequenceLength; } }
        public float actualSpeed { get { return objectModel.actualSpeed; } }
        public int LayerCount { get { return objectModel.LayerCount; } }

        /// <summary>
        /// The index goes to the model unchanged; this view does no range check on _frameIndex.
        /// </summary>
        public float GetHeadAtFrameIndex(int _frameIndex) { return objectModel.GetHeadAtFrameIndex(_frameIndex); }
        /// <summary>
        /// Forwarded with no lock check, unlike the controller's setters.
        /// </summary>
        public void ExportStateUpdated() { objectModel.ExportStateUpdated(); }

        /// <summary>
        /// The model goes to the base constructor; this view keeps no field of its own and reads
        /// every value through m_pObject.
        /// </summary>
        public GMSprite_View(GMSprite_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if base.Clone returns another type.
        /// </summary>
        public new GMSprite_View Clone()
        {
            return (GMSprite_View)base.Clone();
        }
    }
}
