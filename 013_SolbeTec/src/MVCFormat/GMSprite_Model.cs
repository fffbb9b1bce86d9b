/*
 * Holds a sprite resource's settings together with its child frames, image layers and a sequence
 * whose "frames" track has one keyframe per frame. Most properties read through GetConfigProperty
 * and write through SetConfigProperty under their own name, ignore writes while m_locked or
 * m_deleted is set, and then raise Throw_OnChange. SpriteChanged reacts to those change names: it
 * recomputes the origin, re-applies the mask step or calls SyncSequenceToFrames to keep the
 * keyframes in step with the frame list. Copy and OverwriteWithModel take fields from another
 * sprite model, and the lifecycle overrides (register, dirty, config deltas, delete, destroy,
 * dispose, Finalise) pass each call on to the frames, then the sequence, then the layers.
 * FixDeprecatedValues and PatchProperty rebuild frames, layers, texture groups and playback
 * settings from extension data in the OriginalFormat layout; PatchProperty caches static state
 * that PatchCompleted clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections;

using Core.CoreOS.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.GMX;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	//-------------------------------------------------------------------------
	[DataContract]
	public class GMSprite_Model : GMResource_Model
	{
        //---------------------------------------------------------------------
        [DataContract]
        internal class OriginalFormat
		{
			/// <summary>
			/// ParseExtensionData fills OriginalFormat inside FixDeprecatedValues, and each member
			/// is read there only after HasExtensionData has confirmed the key of the same name, so
			/// a missing key leaves its member unused.
			/// </summary>
			[DataMember] internal int xorig { get; set; }
			[DataMember] internal int yorig { get; set; }
			[DataMember] internal bool originLocked { get; set; }
			[DataMember] internal int textureGroup { get; set; }
			/// <summary>
			/// One texture-group index per config: PatchProperty pairs entry i with configs[i] and
			/// falls back to group 0 when the index is past the end of that config's list.
			/// </summary>
			[DataMember] internal List<int> textureGroups { get; set; }
			/// <summary>
			/// Layer tree read in the OriginalFormat layout; FixDeprecatedValues recreates each
			/// folder and leaf as a new layer and keeps a map from new layer id to the id stored
			/// here, so it can find the old per-layer image files.
			/// </summary>
			[DataMember] internal List<GMImageLayer_Model> imageLayers { get; set; }

            /// <summary>
            /// Number of frames FixDeprecatedValues recreates, renaming index-named files to
            /// frame-id names; zero combined with a Spine or SWF type still produces one frame.
            /// </summary>
            [DataMember] internal int frameCount { get; set; }
			/// <summary>
			/// Copied into sequenceSpeed, which writes through to the sequence's playbackSpeed.
			/// </summary>
			[DataMember] internal float playbackSpeed { get; set; }
			[DataMember] internal eAnimSpeedType playbackSpeedType { get; set; }
        }

        //---------------------------------------------------------------------
        internal static SolbeTec.MVC.MVCVersion LatestMVCVersion => SolbeTec.MVC.MVCVersion.Parse("2.0");

        //---------------------------------------------------------------------
        public GMSprite_Controller controller
        {
            // Builds the controller on first access through CreateController; the "as" cast yields
            // null if m_controller holds some other type.
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMSprite_Controller;
            }
        }

        //---------------------------------------------------------------------
        public GMSprite_View view
        {
            // Built lazily like controller, through CreateView on first access.
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMSprite_View;
            }
        }

        //---------------------------------------------------------------------
        public Type parentType => typeof(GMResource_Model);

        //---------------------------------------------------------------------
        public GMResource_Model parent => this;

        //---------------------------------------------------------------------
        bool m_syncing = false;

        //---------------------------------------------------------------------
        bool m_isImporting = false;

        //---------------------------------------------------------------------
        public bool isImporting
        {
            // Not a data member, so it is not serialized; while it is true SpriteChanged returns
            // early, and no origin, mask or sequence updates run.
            get => (bool)GetConfigProperty("isImporting", m_isImporting);

            set
            {
                // This guard recurs in nearly every setter: the write is dropped when the model is
                // locked or deleted, or when ComparePropertyValue finds it equal to the current
                // value, so setting an unchanged value raises no event. This setter raises no
                // Throw_OnChange at all.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, isImporting))
                {
                    SetConfigProperty("isImporting", value, ref m_isImporting);
                }
            }
        }

        //---------------------------------------------------------------------
        int m_bboxmode = 0;

        //---------------------------------------------------------------------
        [DataMember]
        public int bboxmode
        {
            // Serialized integer form of the bounding-box mode; bboxMode gives the enum view over
            // it. Like colkind and sepmasks, it is written without a change event under its own
            // name.
            get => (int)GetConfigProperty("bboxmode", m_bboxmode);

            set
            {
                // Writes from the bboxMode setter land here, and that setter raises "bboxMode"
                // afterwards.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bboxmode))
                {
                    SetConfigProperty("bboxmode", value, ref m_bboxmode);
                }
            }
        }

        //---------------------------------------------------------------------
        private int m_colkind = 1;

        //---------------------------------------------------------------------
        [DataMember]
        public int colkind
        {
            // Serialized collision kind: Finalise reads 0 as a precise kind, with sepmasks
            // choosing per-frame, and casts any other value straight to eSpriteColKind. The
            // collisionKind setter writes it back.
            get => (int)GetConfigProperty("colkind", m_colkind);

			set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, colkind))
                {
                    SetConfigProperty("colkind", value, ref m_colkind);
                }
			}
		}

        //---------------------------------------------------------------------
        bool m_sepmasks = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool sepmasks
        {
            // Only meaningful with colkind 0, where true selects PrecisePerFrame; the
            // collisionKind setter keeps it in step.
            get => (bool)GetConfigProperty("sepmasks", m_sepmasks);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, sepmasks))
                {
                    SetConfigProperty("sepmasks", value, ref m_sepmasks);
                }
            }
        }

        //---------------------------------------------------------------------
        List<GMImageLayer_Model> m_originalLayers = null;

        //---------------------------------------------------------------------
        public List<GMImageLayer_Model> originalLayers
        {
            // Snapshot of the flattened layer list, folders included, taken in Finalise. It is not
            // a data member, and no equality check guards its setter.
            get => (List<GMImageLayer_Model>)GetConfigProperty("originalLayers", m_originalLayers);
            set
            {
                if (!m_locked && !m_deleted)
                {
                    SetConfigProperty("originalLayers", value, ref m_originalLayers);
                }
            }
        }

        //---------------------------------------------------------------------
        List<GMSpriteFrame_Model> m_originalFrames = null;

        //---------------------------------------------------------------------
        public List<GMSpriteFrame_Model> originalFrames
        {
            // Snapshot of the frame list taken in Finalise when frames exist; a new List, so later
            // edits to frames do not change its contents.
            get => (List<GMSpriteFrame_Model>)GetConfigProperty("originalFrames", m_originalFrames);
            set
            {
                if (!m_locked && !m_deleted)
                {
                    SetConfigProperty("originalFrames", value, ref m_originalFrames);
                }
            }
        }

        //---------------------------------------------------------------------
        private string m_iconFile = "";

        //---------------------------------------------------------------------
        public string iconFile
        {
            // Read and written straight from the field rather than through GetConfigProperty, so
            // unlike the other settings it has no per-config value.
            get => m_iconFile;
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, iconFile)
                    && !m_locked && !m_deleted && !ComparePropertyValue(value, iconFile))
                {
                    // The change event is raised only after the field is updated, so listeners
                    // reading iconFile see the new value.
                    m_iconFile = value;
                    Throw_OnChange("iconFile");
                }
            }
        }

        //---------------------------------------------------------------------
        eGMSpriteType m_type = eGMSpriteType.Bitmap;

        //---------------------------------------------------------------------
        [DataMember]
        public eGMSpriteType type
        {
            // The setter below reads type before SetConfigProperty runs, so inside it "type" is
            // still the old value and "value" is the new one.
            get => (eGMSpriteType)GetConfigProperty("type", m_type);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, type))
                {
                    // Leaving a SWF or Spine type deletes the files tied to that type before
                    // switching. Only the first frame's associated files are deleted, all inside
                    // one SourceControlAction. For example, Spine to Bitmap deletes frames[0]'s
                    // json file, its atlas file and every Spine texture page.
                    if (hasFrames)
                    {
                        if (type == eGMSpriteType.SWF 
                            || type == eGMSpriteType.Spine)
						{
                            // delete files
                            var cmd = new SourceControlAction("Sprite editor change type to " + value.ToString());

                            // An SWF sprite deletes only the first path returned for its SWF file.
                            if(type == eGMSpriteType.SWF)
                            {
                                cmd.DeleteFile(frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.SWF)[0]);
							}
                            else if(type == eGMSpriteType.Spine)
                            {
                                cmd.DeleteFile(frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.Json)[0]);
                                cmd.DeleteFile(frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.Atlas)[0]);
                                // A Spine sprite can have several texture pages, and each returned
                                // path is deleted.
                                foreach (var textureFile in frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.SpineTexture))
                                    cmd.DeleteFile(textureFile);
                            }

							// Closes the source-control action that groups the deletions; this
							// happens before the new type is stored.
							cmd.End();
						}
					}

                    // Stores the new type and raises "type", which SpriteChanged answers with
                    // AutoFixMask.
                    SetConfigProperty("type", value, ref m_type);
                    Throw_OnChange("type");
                }
            }
        }

        //---------------------------------------------------------------------
        private string m_edit_command = "";

        //---------------------------------------------------------------------
        public string edit_command
        {
            get => (string)GetConfigProperty("edit_command", m_edit_command);

            set
            {
                if( !m_locked && !m_deleted && !ComparePropertyValue(value, edit_command) )
                {
                    SetConfigProperty("edit_command", value, ref m_edit_command);
                    Throw_OnChange("edit_command");
                }
            }
        }

        //---------------------------------------------------------------------
        eOrigin m_origin = eOrigin.TopLeft;

        //---------------------------------------------------------------------
        [DataMember]
        public eOrigin origin
        {
            // Preset anchor for the origin; UpdateSpriteOrigin derives it from xorigin and
            // yorigin, and SetSpriteOrigin turns it back into coordinates.
            get => (eOrigin)GetConfigProperty("origin", m_origin);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, origin))
                {
                    // Checks the m_lockOrigin field, not the lockOrigin property, which reads the
                    // sequence. Once loaded with that field set, the value is dropped silently,
                    // with no event.
                    if (m_lockOrigin && m_loaded)
                    {
                        return;
                    }

                    SetConfigProperty("origin", value, ref m_origin);
                    Throw_OnChange("origin");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_premultiplyAlpha = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool premultiplyAlpha
        {
            // Plain config-backed flag; the getter and setter follow the common pattern and raise
            // "premultiplyAlpha" on a real change.
            get => (bool)GetConfigProperty("premultiplyAlpha", m_premultiplyAlpha);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, premultiplyAlpha))
                {
                    SetConfigProperty("premultiplyAlpha", value, ref m_premultiplyAlpha);
                    Throw_OnChange("premultiplyAlpha");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_edgeFiltering = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool edgeFiltering
        {
            // Plain config-backed flag, handled the same way as premultiplyAlpha.
            get => (bool)GetConfigProperty("edgeFiltering", m_edgeFiltering);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, edgeFiltering))
                {
                    SetConfigProperty("edgeFiltering", value, ref m_edgeFiltering);
                    Throw_OnChange("edgeFiltering");
                }
            }
        }

        //---------------------------------------------------------------------
        public int xorigin
        {
            // The origin coordinates live on the sequence, not in a config field. This setter
            // raises no event; OnSequenceChanged forwards the sequence's own "xorigin"
            // notification.
            get => sequence.xorigin;
            set
            {
                // The equality check compares against the sequence's current value, so a write
                // equal to it never reaches the sequence.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, xorigin))
                {
                    if (m_lockOrigin && m_loaded)
                    {
                        return;
                    }
                    // Writes straight to the sequence, which must be non-null here.
                    sequence.xorigin = value;
                }
            }
        }

        //---------------------------------------------------------------------
        public int yorigin
        {
            // Mirrors xorigin for the vertical coordinate, with the same lock and equality rules.
            get => sequence.yorigin;
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, yorigin))
                {
                    if (m_lockOrigin && m_loaded)
                    {
                        return;
                    }
                    sequence.yorigin = value;
                }
            }
        }

        //---------------------------------------------------------------------
        eSpriteColKind m_collisionKind = eSpriteColKind.Rectangle;

        //---------------------------------------------------------------------
        public eSpriteColKind collisionKind
        {
            // Editable view of the collision settings. Finalise derives it from colkind and
            // sepmasks, and its setter writes them back, so the two forms stay consistent.
            get => (eSpriteColKind)GetConfigProperty("collisionKind", m_collisionKind);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, collisionKind))
                {
                    // After storing, m_collisionKind (the field passed by ref) is read back to
                    // update the serialized pair. PrecisePerFrame becomes colkind 0 with sepmasks
                    // true; any other kind becomes colkind equal to its enum value with sepmasks
                    // false.
                    SetConfigProperty("collisionKind", value, ref m_collisionKind);
                    // This is the only kind that cannot be stored in colkind alone, because
                    // Precise and PrecisePerFrame both use colkind 0 and sepmasks tells them
                    // apart.
                    if (m_collisionKind == eSpriteColKind.PrecisePerFrame)
                    {
                        colkind = 0;
                        sepmasks = true;
                    }
                    else
                    {
                        colkind = (int)m_collisionKind;
                        sepmasks = false;
                    }
                    Throw_OnChange("collisionKind");
                }
            }
        }

        //---------------------------------------------------------------------
        public eBboxMode bboxMode
        {
            // Enum view of bboxmode; it reads the same config value, so the two never disagree.
            get => (eBboxMode)bboxmode;

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bboxMode))
                {
                    // Goes through the bboxmode setter, which applies the guard again and raises
                    // nothing; "bboxMode" is raised here instead.
                    this.bboxmode = (int)value;
                    Throw_OnChange("bboxMode");
                }
            }
        }

        //---------------------------------------------------------------------
        uint m_coltolerance = 0;

        //---------------------------------------------------------------------
        [DataMember]
        public uint coltolerance
        {
            // Unsigned, so a negative tolerance cannot be stored.
            get => (uint)GetConfigProperty("coltolerance", m_coltolerance);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, coltolerance))
                {
                    SetConfigProperty("coltolerance", value, ref m_coltolerance);
                    Throw_OnChange("coltolerance");
                }
            }
        }

        //---------------------------------------------------------------------
        float	m_swfPrecision = 2.525f;

        //---------------------------------------------------------------------
        [DataMember]
        public float swfPrecision
        {
            // Raw SWF precision (default 2.525); swfPrecisionPercentage shows it as a percentage,
            // and the two run in opposite directions.
            get => (float)GetConfigProperty("swfPrecision", m_swfPrecision);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, swfPrecision))
                {
                    SetConfigProperty("swfPrecision", value, ref m_swfPrecision);
                    Throw_OnChange("swfPrecision");
                }
            }
        }

        //---------------------------------------------------------------------
        public float swfPrecisionPercentage
        {
            // Reads the field directly, not through GetConfigProperty, and maps precision p to 101
            // - (p / 5) * 100. For example, the default 2.525 gives 101 - 50.5 = 50.5, and 0.05
            // gives 100.
            get => 101.0f - ((m_swfPrecision / 5.0f) * 100.0f);
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, swfPrecisionPercentage))
                {
                    // Values below 1 are raised to 1, so 0 or a negative percentage becomes 1.
                    if (value < 1.0f)
                    {
                        value = 1.0f;
                    }
                    // Inverse mapping: 100 gives 5 - 4.95 = 0.05, and 1 gives 5 - 0.0495 = 4.9505.
                    // The write goes through swfPrecision, so that setter's guard and event apply.
                    swfPrecision = 5.0f - (4.95f * (value * 0.01f));
                }
            }
        }

        //---------------------------------------------------------------------
        int m_bbox_left = 0;

        //---------------------------------------------------------------------
        [DataMember]
        public int bbox_left
        {
            // Bounding-box edges are inclusive pixel coordinates: the defaults 0..63 cover a
            // 64-pixel-wide image. Finalise relies on this when it tests right >= width - 1.
            get => (int)GetConfigProperty("bbox_left", m_bbox_left);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bbox_left))
                {
                    SetConfigProperty("bbox_left", value, ref m_bbox_left);
                    Throw_OnChange("bbox_left");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_bbox_right = 63;

        //---------------------------------------------------------------------
        [DataMember]
        public int bbox_right
        {
            // Default 63 matches the default width of 64 minus one.
            get => (int)GetConfigProperty("bbox_right", m_bbox_right);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bbox_right))
                {
                    SetConfigProperty("bbox_right", value, ref m_bbox_right);
                    Throw_OnChange("bbox_right");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_bbox_top = 0;

        //---------------------------------------------------------------------
        [DataMember]
        public int bbox_top
        {
            get => (int)GetConfigProperty("bbox_top", m_bbox_top);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bbox_top))
                {
                    SetConfigProperty("bbox_top", value, ref m_bbox_top);
                    Throw_OnChange("bbox_top");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_bbox_bottom = 63;

        //---------------------------------------------------------------------
        [DataMember]
        public int bbox_bottom
        {
            get => (int)GetConfigProperty("bbox_bottom", m_bbox_bottom);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, bbox_bottom))
                {
                    SetConfigProperty("bbox_bottom", value, ref m_bbox_bottom);
                    Throw_OnChange("bbox_bottom");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_HTile = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool HTile
        {
            // Horizontal tiling flag, stored and reported like the other config-backed booleans.
            get => (bool)GetConfigProperty("HTile", m_HTile);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, HTile))
                {
                    SetConfigProperty("HTile", value, ref m_HTile);
                    Throw_OnChange("HTile");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_VTile = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool VTile
        {
            get => (bool)GetConfigProperty("VTile", m_VTile);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, VTile))
                {
                    SetConfigProperty("VTile", value, ref m_VTile);
                    Throw_OnChange("VTile");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_For3D = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool For3D
        {
            // Config-backed flag, raised as "For3D" on change.
            get => (bool)GetConfigProperty("For3D", m_For3D);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, For3D))
                {
                    SetConfigProperty("For3D", value, ref m_For3D);
                    Throw_OnChange("For3D");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_DynamicTexturePage = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool DynamicTexturePage
        {
            // Config-backed flag, raised as "DynamicTexturePage" on change.
            get => (bool)GetConfigProperty("DynamicTexturePage", m_DynamicTexturePage);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, DynamicTexturePage))
                {
                    SetConfigProperty("DynamicTexturePage", value, ref m_DynamicTexturePage);
                    Throw_OnChange("DynamicTexturePage");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_lockOrigin = false;

        //---------------------------------------------------------------------
        public bool lockOrigin
        {
            // Reads and writes the sequence's lock, not m_lockOrigin, which the origin setters and
            // SetSpriteOrigin test. Change events arrive through OnSequenceChanged as
            // "lockOrigin".
            get => sequence.lockOrigin;
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, lockOrigin))
                {
                    sequence.lockOrigin = value;
                }
            }
        }

        //---------------------------------------------------------------------
        int m_width = 64;

        //---------------------------------------------------------------------
        [DataMember]
        public int width
        {
            // Width in pixels (default 64). A change raises "width", and SpriteChanged then
            // re-applies a non-custom origin preset and calls AutoFixMask.
            get => (int)GetConfigProperty("width", m_width);

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, width))
                {
                    SetConfigProperty("width", value, ref m_width);
                    Throw_OnChange("width");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_height = 64;

        //---------------------------------------------------------------------
        [DataMember]
        public int height
        {
            get => (int)GetConfigProperty("height", m_height);

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, height))
                {
                    SetConfigProperty("height", value, ref m_height);
                    Throw_OnChange("height");
                }
            }
        }

        //---------------------------------------------------------------------
        Guid m_textureGroupId = Guid.Empty;

        //---------------------------------------------------------------------
        [DataMember]
        [Configurable("textureGroupId")]
        public Guid textureGroupId
        {
            // Set per config by FixDeprecatedValues and PatchProperty from texture-group indices,
            // and marked Configurable under the same name.
            get => (Guid)GetConfigProperty("textureGroupId", m_textureGroupId);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, textureGroupId))
                {
                    SetConfigProperty("textureGroupId", value, ref m_textureGroupId);
                    Throw_OnChange("textureGroupId");
                }
            }
        }

        //---------------------------------------------------------------------
        List<string> m_spineAtlasTextures = new List<string> ();

        //---------------------------------------------------------------------
        public List<string> spineAtlasTextures
        {
            // File names only (no directories) of the Spine atlas texture pages; Finalise rebuilds
            // the list for Spine sprites.
            get => (List<string>)GetConfigProperty("spineAtlasTextures", m_spineAtlasTextures);
            set
            {
                if (!m_locked && !m_deleted)
                {
                    SetConfigProperty("spineAtlasTextures", value, ref m_spineAtlasTextures);
                    Throw_OnChange("spineAtlasTextures");
                }
            }
        }

        //---------------------------------------------------------------------
        List<uint> m_swatchColours = null;
        [DataMember]

        //---------------------------------------------------------------------
        public List<uint> swatchColours
        {
            // This setter has no equality check, so any assignment on an unlocked, live model
            // raises "swatchColours", even with the same list.
            get => (List<uint>)GetConfigProperty("swatchColours", m_swatchColours);

            set
            {
                // Copy and OverwriteWithModel bypass this setter and always replace the list with
                // a new List copy.
                if (! m_locked && !m_deleted)
                {
                    SetConfigProperty("swatchColours", value, ref m_swatchColours);
                    Throw_OnChange("swatchColours");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_gridX = 1;

        //---------------------------------------------------------------------
        [DataMember]
        public int gridX
        {
            // Grid spacing, default 1 in each direction.
            get => (int)GetConfigProperty("gridX", m_gridX);

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, gridX))
                {
                    SetConfigProperty("gridX", value, ref m_gridX);
                    Throw_OnChange("gridX");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_gridY = 1;

        //---------------------------------------------------------------------
        [DataMember]
        public int gridY
        {
            get => (int)GetConfigProperty("gridY", m_gridY);

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, gridY))
                {
                    SetConfigProperty("gridY", value, ref m_gridY);
                    Throw_OnChange("gridY");
                }
            }
        }

        //---------------------------------------------------------------------
        public bool hasFrames
        {
            // True only when frames is non-null and has at least one element; the type setter and
            // Finalise use it before touching frames[0].
            get => (frames != null && frames.Any());
            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, hasFrames))
                {
                    SetConfigProperty("hasFrames", value, ref m_hasFrames);
                    Throw_OnChange("hasFrames");
                }
            }
        }
        bool m_hasFrames = false;

        //---------------------------------------------------------------------
        public int frameCount
        {
            // Counted from the current frames list; a null list counts as 0.
            get => frames != null ? frames.Count : 0;

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, frameCount))
                {
                    SetConfigProperty("frameCount", value, ref m_frameCount);
                    Throw_OnChange("frameCount");
                }
            }
        }
        int m_frameCount;

        //---------------------------------------------------------------------
        List<GMSpriteFrame_Model> m_frames = null;

        //---------------------------------------------------------------------
        [DataMember]
        public List<GMSpriteFrame_Model> frames
        {
            // The setter replaces the whole list; callers such as AddFrame edit a list and assign
            // it back, so changes go through here.
            get => (List<GMSpriteFrame_Model>)GetConfigProperty("frames", m_frames);

            set
            {
                if (! m_locked && !m_deleted)
                {
                    // Captured before the replacement, so "frameCount" is raised only when the
                    // count really changes. For example, reordering three frames raises only
                    // "frames", while going from 3 to 4 frames raises both.
                    int oldFrameCount = frameCount;

                    SetConfigProperty("frames", value, ref m_frames);
                    if (m_frames != null)
                    {
                        foreach (GMSpriteFrame_Model frame in m_frames)
                        {
                            // Each frame in the new list is stamped with this sprite's id, so
                            // frames taken from elsewhere now point back here.
                            frame.SpriteId = id;
                        }
                    }

                    Throw_OnChange("frames");
                    // Compared against the new list's count, through frameCount.
                    if (oldFrameCount != frameCount)
                    {
                        Throw_OnChange("frameCount");
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        GMSequence_Model m_sequence = null;

        //---------------------------------------------------------------------
        [DataMember]
        public GMSequence_Model sequence
        {
            // Assigning a sequence links it to this sprite through its spriteId; the setter does
            // no equality check.
            get => (GMSequence_Model)GetConfigProperty("sequence", m_sequence);
            set
            {
                if(!m_locked && !m_deleted)
                {
                    // The outgoing sequence's spriteId is reset to Guid.Empty before the swap, so
                    // it no longer claims this sprite.
                    if (m_sequence != null)
                    {
                        m_sequence.spriteId = Guid.Empty;
                    }

                    SetConfigProperty("sequence", value, ref m_sequence);

                    if (m_sequence != null)
                    {
                        // Runs after SetConfigProperty, so the new sequence is stamped. Copy
                        // depends on this by assigning sequence to itself after cloning.
                        m_sequence.spriteId = id;
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_frameCountIsLength = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool frameCountIsLength
        {
            // When true, the sequence length follows the frames: SyncSequenceToFrames and
            // UpdateSequenceLengthByFrames change the length only while this is set and
            // userSetLength is false.
            get => (bool)GetConfigProperty("frameCountIsLength", m_frameCountIsLength);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, frameCountIsLength))
                {
                    SetConfigProperty("frameCountIsLength", value, ref m_frameCountIsLength);
                    Throw_OnChange("frameCountIsLength");
                }
            }
        }

        //---------------------------------------------------------------------
        bool m_userSetLength = false;

        //---------------------------------------------------------------------
        [DataMember]
        public bool userSetLength
        {
            // Marks a length chosen by hand; while true, the frame-driven length updates leave
            // sequence.length alone.
            get => (bool)GetConfigProperty("userSetLength", m_userSetLength);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, userSetLength))
                {
                    SetConfigProperty("userSetLength", value, ref m_userSetLength);
                    Throw_OnChange("userSetLength");
                }
            }
        }

        //---------------------------------------------------------------------
        List<GMImageLayer_Model> m_layers = null;

        //---------------------------------------------------------------------
        [DataMember]
        public List<GMImageLayer_Model> layers
        {
            // Top-level layers only; folders hold their own children, and GetFlatLayerListModel
            // walks the tree.
            get => (List<GMImageLayer_Model>)GetConfigProperty("layers", m_layers);

            set
            {
                if ( ! m_locked && !m_deleted )
                {
                    SetConfigProperty("layers", value, ref m_layers);

                    // Rebuilds flatLayers and LayerCount and gives every frame an image for any
                    // layer it lacks; it does nothing before the model is loaded.
                    this.UpdateLayerInfo();

                    Throw_OnChange("layers");

                    // Each top-level layer re-raises its hierarchy lock and visibility events, so
                    // views refresh inherited state for the new list.
                    if (value != null)
                    {
                        foreach (GMImageLayer_Model layer in value)
                        {
                            layer.ThrowLayerHierarchyEvents(nameof(GMImageLayer_Model.hierarchyLocked));
                            layer.ThrowLayerHierarchyEvents(nameof(GMImageLayer_Model.hierarchyVisible));
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        List<GMImageLayer_Controller> m_flatLayers = null;

        //---------------------------------------------------------------------
        public List<GMImageLayer_Controller> flatLayers
        {
            // Controllers for the flattened non-folder layers, kept by UpdateLayerInfo; AddFrame
            // walks it to give a new frame one image per layer.
            get => (List<GMImageLayer_Controller>)GetConfigProperty("flatLayers", m_flatLayers);
            set
            {
                if (!m_locked && !m_deleted)
                {
                    SetConfigProperty("flatLayers", value, ref m_flatLayers);
                    Throw_OnChange("flatLayers");
                }
            }
        }

		//---------------------------------------------------------------------
        private float m_sequenceSpeed = 30.0f;

        //---------------------------------------------------------------------
        public float sequenceSpeed
        {
            // Returns 30 when no sequence exists; the setter writes to the sequence with no null
            // check, so it needs one.
            get => sequence == null ? 30 : sequence.playbackSpeed;
            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, sequenceSpeed))
                {
                    // Stored on the sequence, so actualSpeed and the playback type below read the
                    // same value.
                    sequence.playbackSpeed = value;
                    Throw_OnChange("sequenceSpeed");
                }
            }
        }

        //---------------------------------------------------------------------
        public eAnimSpeedType sequencePlaybackSpeedType
        {
            // Defaults to FramesPerSecond when there is no sequence, which matches the 30 returned
            // by sequenceSpeed.
            get => sequence == null ? eAnimSpeedType.FramesPerSecond : sequence.playbackSpeedType;
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, sequencePlaybackSpeedType))
                {
                    sequence.playbackSpeedType = value;
                    Throw_OnChange("sequencePlaybackSpeedType");
                }
            }
        }

        //---------------------------------------------------------------------
        public float sequenceLength
        {
            // Unlike sequenceSpeed, this getter has no null fallback and needs a sequence.
            get => sequence.length;
            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, sequenceLength))
                {
                    sequence.length = value;
                    Throw_OnChange("sequenceLength");
                }
            }
        }

        //---------------------------------------------------------------------
        float m_actualSpeed;

        //---------------------------------------------------------------------
        public float actualSpeed
        {
            // Converts to frames per second: with FramesPerGameFrame the speed is multiplied by
            // the game's frame rate. For example, a speed of 1 at 60 game frames per second gives
            // 60; in FramesPerSecond mode the speed is returned as it is.
            get => sequencePlaybackSpeedType == eAnimSpeedType.FramesPerGameFrame ? sequenceSpeed * ResourceManager.GetGameFramesPerSecond() : sequenceSpeed;

            set
            {
                if (! m_locked && !m_deleted && ! ComparePropertyValue(value, actualSpeed))
                {
                    // Written through the sequence's speed, which the getter reads.
                    sequence.actualSpeed = value;
                    Throw_OnChange("actualSpeed");
                }
            }
        }

        //---------------------------------------------------------------------
        int m_LayerCount;

        //---------------------------------------------------------------------
        public int LayerCount
        {
            // Number of non-folder layers, set by UpdateLayerInfo (0 when there are none).
            get => (int)GetConfigProperty("LayerCount", m_LayerCount);

            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, LayerCount))
                {
                    SetConfigProperty("LayerCount", value, ref m_LayerCount);
                    Throw_OnChange("LayerCount");
                }
            }
        }


        //======================================================================
        public GMSprite_Model()
        {
            // The parameterless and (id, manager) constructors both stamp the latest mvc version
            // and build a default sequence with an empty "frames" track.
            m_modelName = "GMSprite";
            m_mvcversion = LatestMVCVersion;

            // DEFAULT STUFF
            CreateSequence();
        }

        //---------------------------------------------------------------------
        public GMSprite_Model(Guid _id, ModelManager _pModelManager)
        : base(_id, _pModelManager)
        {
            // Same setup as the parameterless constructor, after the base has recorded the id and
            // manager.
            m_modelName = "GMSprite";
            m_mvcversion = LatestMVCVersion;

            // DEFAULT STUFF
            CreateSequence();
        }

        //---------------------------------------------------------------------
        public GMSprite_Model(Guid _id, ModelManager _pModelManager, GMSprite_Model _cloneModel)
        : base(_id, _pModelManager, _cloneModel)
        {
            // Neither sets m_mvcversion nor calls CreateSequence here.
            m_modelName = "GMSprite";
        }

        //---------------------------------------------------------------------
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // The base fields are copied first. Each field below is then assigned straight to its
            // backing field, skipping the property guards, and an event is raised only when the
            // value differed and _sendEvents is true.
            base.Copy(_copyModel, _sendEvents);

            var copyModel = _copyModel as GMSprite_Model;

            if (copyModel != null)
            {
                // The raw mode and its enum view share one value, so both names are raised.
                if (m_bboxmode != copyModel.m_bboxmode)
                {
                    m_bboxmode = copyModel.m_bboxmode;
                    if (_sendEvents)
                    {
                        Throw_OnChange("bboxmode");
                        Throw_OnChange("bboxMode");
                    }
                }

                if (m_colkind != copyModel.m_colkind)
                {
                    m_colkind = copyModel.m_colkind;
                    if (_sendEvents)
                    {
                        Throw_OnChange("colkind");
                    }
                }

                if (m_sepmasks != copyModel.m_sepmasks)
                {
                    m_sepmasks = copyModel.m_sepmasks;
                    if (_sendEvents)
                    {
                        Throw_OnChange("sepmasks");
                    }
                }

                if (m_type != copyModel.m_type)
                {
                    m_type = copyModel.m_type;
                    if (_sendEvents)
                    {
                        Throw_OnChange("type");
                    }
                }

                if (m_origin != copyModel.m_origin)
                {
                    m_origin = copyModel.m_origin;
                    if (_sendEvents)
                    {
                        Throw_OnChange("origin");
                    }
                }

                if (m_premultiplyAlpha != copyModel.m_premultiplyAlpha)
                {
                    m_premultiplyAlpha = copyModel.m_premultiplyAlpha;
                    if (_sendEvents)
                    {
                        Throw_OnChange("premultiplyAlpha");
                    }
                }

                if (m_edgeFiltering != copyModel.m_edgeFiltering)
                {
                    m_edgeFiltering = copyModel.m_edgeFiltering;
                    if (_sendEvents)
                    {
                        Throw_OnChange("edgeFiltering");
                    }
                }

                if (m_collisionKind != copyModel.m_collisionKind)
                {
                    m_collisionKind = copyModel.m_collisionKind;
                    if (_sendEvents)
                    {
                        Throw_OnChange("collisionKind");
                    }
                }

                if (m_coltolerance != copyModel.m_coltolerance)
                {
                    m_coltolerance = copyModel.m_coltolerance;
                    if (_sendEvents)
                    {
                        Throw_OnChange("coltolerance");
                    }
                }

                if (m_swfPrecision != copyModel.m_swfPrecision)
                {
                    m_swfPrecision = copyModel.m_swfPrecision;
                    if (_sendEvents)
                    {
                        // The percentage is derived from the precision, so its listeners are told
                        // as well.
                        Throw_OnChange("swfPrecision");
                        Throw_OnChange("swfPrecisionPercentage");
                    }
                }

                if (m_bbox_left != copyModel.m_bbox_left)
                {
                    m_bbox_left = copyModel.m_bbox_left;
                    if (_sendEvents)
                    {
                        Throw_OnChange("bbox_left");
                    }
                }

                if (m_bbox_right != copyModel.m_bbox_right)
                {
                    m_bbox_right = copyModel.m_bbox_right;
                    if (_sendEvents)
                    {
                        Throw_OnChange("bbox_right");
                    }
                }

                if (m_bbox_top != copyModel.m_bbox_top)
                {
                    m_bbox_top = copyModel.m_bbox_top;
                    if (_sendEvents)
                    {
                        Throw_OnChange("bbox_top");
                    }
                }

                if (m_bbox_bottom != copyModel.m_bbox_bottom)
                {
                    m_bbox_bottom = copyModel.m_bbox_bottom;
                    if (_sendEvents)
                    {
                        Throw_OnChange("bbox_bottom");
                    }
                }

                if (m_HTile != copyModel.m_HTile)
                {
                    m_HTile = copyModel.m_HTile;
                    if (_sendEvents)
                    {
                        Throw_OnChange("HTile");
                    }
                }

                if (m_VTile != copyModel.m_VTile)
                {
                    m_VTile = copyModel.m_VTile;
                    if (_sendEvents)
                    {
                        Throw_OnChange("VTile");
                    }
                }

                if (m_For3D != copyModel.m_For3D)
                {
                    m_For3D = copyModel.m_For3D;
                    if (_sendEvents)
                    {
                        Throw_OnChange("For3D");
                    }
                }

                if (m_DynamicTexturePage != copyModel.m_DynamicTexturePage)
                {
                    m_DynamicTexturePage = copyModel.m_DynamicTexturePage;
                    if (_sendEvents)
                    {
                        Throw_OnChange("DynamicTexturePage");
                    }
                }

                if (m_width != copyModel.m_width)
                {
                    m_width = copyModel.m_width;
                    if (_sendEvents)
                    {
                        Throw_OnChange("width");
                    }
                }

                if (m_height != copyModel.m_height)
                {
                    m_height = copyModel.m_height;
                    if (_sendEvents)
                    {
                        Throw_OnChange("height");
                    }
                }

                if (m_textureGroupId != copyModel.m_textureGroupId)
                {
                    m_textureGroupId = copyModel.m_textureGroupId;
                    if (_sendEvents)
                    {
                        Throw_OnChange("textureGroupId");
                    }
                }

                // Always replaced with a new List copy (or null) and always reported, even when
                // the colours are equal.
                m_swatchColours = copyModel.m_swatchColours != null ? new List<uint>(copyModel.m_swatchColours) : null;
                if (_sendEvents)
                {
                    Throw_OnChange("swatchColours");
                }

                if (m_gridX != copyModel.m_gridX)
                {
                    m_gridX = copyModel.m_gridX;
                    if (_sendEvents)
                    {
                        Throw_OnChange("gridX");
                    }
                }

                if (m_gridY != copyModel.m_gridY)
                {
                    m_gridY = copyModel.m_gridY;
                    if (_sendEvents)
                    {
                        Throw_OnChange("gridY");
                    }
                }

                // The list is copied first, and then each frame is replaced by its Clone, so the
                // two sprites never share a list or a frame object.
                m_frames = copyModel.m_frames != null ? new List<GMSpriteFrame_Model>(copyModel.m_frames) : null;
                if (m_frames != null)
                {
                    List<GMSpriteFrame_Model> originalFrameList = new List<GMSpriteFrame_Model>(m_frames);
                    for (int i = 0; i < originalFrameList.Count; ++i)
                    {
                        // Rewrites slot i in place; the copied list supplies the count only.
                        m_frames[i] = m_frames[i].Clone();
                    }
                }

                if (_sendEvents)
                {
                    Throw_OnChange("frames");
                }

                // Compared by reference: a different sequence object is cloned even when its
                // content matches.
                if (m_sequence != copyModel.m_sequence)
                {
                    m_sequence = copyModel.m_sequence.Clone();
                    // Assigning the property to itself runs the setter, which stamps the cloned
                    // sequence's spriteId with this sprite's id.
                    sequence = sequence;

                    if (_sendEvents)
                    {
                        Throw_OnChange("sequence");
                    }
                }

                if (m_frameCountIsLength != copyModel.m_frameCountIsLength)
                {
                    m_frameCountIsLength = copyModel.m_frameCountIsLength;
                    if (_sendEvents)
                    {
                        Throw_OnChange("frameCountIsLength");
                    }
                }

                if (m_userSetLength != copyModel.m_userSetLength)
                {
                    m_userSetLength = copyModel.m_userSetLength;
                    if (_sendEvents)
                    {
                        Throw_OnChange("userSetLength");
                    }
                }

                // Layers are copied the same way as frames: a new list, with each entry replaced
                // by its own Clone.
                m_layers = copyModel.m_layers != null ? new List<GMImageLayer_Model>(copyModel.m_layers) : null;
                if (m_layers != null)
                {
                    List<GMImageLayer_Model> originalLayerList = new List<GMImageLayer_Model>(m_layers);
                    for (int i = 0; i < originalLayerList.Count; ++i)
                    {
                        m_layers[i] = m_layers[i].Clone();
                    }
                }

                if (_sendEvents)
                {
                    Throw_OnChange("layers");
                }
            }

            // Runs whether or not the source was a sprite model. Keyframe i of the frames track is
            // pointed at frame i of this model's list, so the track refers to this model's frames
            // and not the source's. The track must have no more keyframes than there are frames.
            if (m_frames != null)
            {
                var track = getFramesTrack();
                var keyStore = track.keyframes;

                for (int i = 0; i < keyStore.Keyframes.Count; ++i)
                {
                    // Only the first value of each keyframe carries the frame reference.
                    keyStore.Keyframes[i].GetValue(0).FrameId = m_frames[i].id;
                }
            }

        }

        //---------------------------------------------------------------------
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Mirrors Copy but raises no events: each changed field is recorded as a
            // ModelPropertyChange in _changeList for the caller to raise.
            base.OverwriteWithModel(_copyModel, _changeList);

            var copyModel = _copyModel as GMSprite_Model;

            if (copyModel != null)
            {
                if (m_bboxmode != copyModel.m_bboxmode)
                {
                    m_bboxmode = copyModel.m_bboxmode;
                    // Both names are recorded, as in Copy.
                    _changeList.Add(new ModelPropertyChange(this, "bboxmode"));
                    _changeList.Add(new ModelPropertyChange(this, "bboxMode"));
                }

                if (m_colkind != copyModel.m_colkind)
                {
                    m_colkind = copyModel.m_colkind;
                    _changeList.Add(new ModelPropertyChange(this, "colkind"));
                }

                if (m_sepmasks != copyModel.m_sepmasks)
                {
                    m_sepmasks = copyModel.m_sepmasks;
                    _changeList.Add(new ModelPropertyChange(this, "sepmasks"));
                }

                if (m_type != copyModel.m_type)
                {
                    m_type = copyModel.m_type;
                    _changeList.Add(new ModelPropertyChange(this, "type"));
                }

                if (m_origin != copyModel.m_origin)
                {
                    m_origin = copyModel.m_origin;
                    _changeList.Add(new ModelPropertyChange(this, "origin"));
                }

                if (m_premultiplyAlpha != copyModel.m_premultiplyAlpha)
                {
                    m_premultiplyAlpha = copyModel.m_premultiplyAlpha;
                    _changeList.Add(new ModelPropertyChange(this, "premultiplyAlpha"));
                }

                if (m_edgeFiltering != copyModel.m_edgeFiltering)
                {
                    m_edgeFiltering = copyModel.m_edgeFiltering;
                    _changeList.Add(new ModelPropertyChange(this, "edgeFiltering"));
                }

                if (m_collisionKind != copyModel.m_collisionKind)
                {
                    m_collisionKind = copyModel.m_collisionKind;
                    _changeList.Add(new ModelPropertyChange(this, "collisionKind"));
                }

                if (m_coltolerance != copyModel.m_coltolerance)
                {
                    m_coltolerance = copyModel.m_coltolerance;
                    _changeList.Add(new ModelPropertyChange(this, "coltolerance"));
                }

                if (m_swfPrecision != copyModel.m_swfPrecision)
                {
                    m_swfPrecision = copyModel.m_swfPrecision;
                    _changeList.Add(new ModelPropertyChange(this, "swfPrecision"));
                    _changeList.Add(new ModelPropertyChange(this, "swfPrecisionPercentage"));
                }

                if (m_bbox_left != copyModel.m_bbox_left)
                {
                    m_bbox_left = copyModel.m_bbox_left;
                    _changeList.Add(new ModelPropertyChange(this, "bbox_left"));
                }

                if (m_bbox_right != copyModel.m_bbox_right)
                {
                    m_bbox_right = copyModel.m_bbox_right;
                    _changeList.Add(new ModelPropertyChange(this, "bbox_right"));
                }

                if (m_bbox_top != copyModel.m_bbox_top)
                {
                    m_bbox_top = copyModel.m_bbox_top;
                    _changeList.Add(new ModelPropertyChange(this, "bbox_top"));
                }

                if (m_bbox_bottom != copyModel.m_bbox_bottom)
                {
                    m_bbox_bottom = copyModel.m_bbox_bottom;
                    _changeList.Add(new ModelPropertyChange(this, "bbox_bottom"));
                }

                if (m_HTile != copyModel.m_HTile)
                {
                    m_HTile = copyModel.m_HTile;
                    _changeList.Add(new ModelPropertyChange(this, "HTile"));
                }

                if (m_VTile != copyModel.m_VTile)
                {
                    m_VTile = copyModel.m_VTile;
                    _changeList.Add(new ModelPropertyChange(this, "VTile"));
                }

                if (m_For3D != copyModel.m_For3D)
                {
                    m_For3D = copyModel.m_For3D;
                    _changeList.Add(new ModelPropertyChange(this, "For3D"));
                }

                if (m_DynamicTexturePage != copyModel.m_DynamicTexturePage)
                {
                    m_DynamicTexturePage = copyModel.m_DynamicTexturePage;
                    _changeList.Add(new ModelPropertyChange(this, "DynamicTexturePage"));
                }

                if (m_width != copyModel.m_width)
                {
                    m_width = copyModel.m_width;
                    _changeList.Add(new ModelPropertyChange(this, "width"));
                }

                if (m_height != copyModel.m_height)
                {
                    m_height = copyModel.m_height;
                    _changeList.Add(new ModelPropertyChange(this, "height"));
                }

                if (m_textureGroupId != copyModel.m_textureGroupId)
                {
                    m_textureGroupId = copyModel.m_textureGroupId;
                    _changeList.Add(new ModelPropertyChange(this, "textureGroupId"));
                }

                // Always replaced with a copy and always recorded, whether or not the contents
                // differ.
                m_swatchColours = copyModel.m_swatchColours != null ? new List<uint>(copyModel.m_swatchColours) : null;
                _changeList.Add(new ModelPropertyChange(this, "swatchColours"));

                if (m_gridX != copyModel.m_gridX)
                {
                    m_gridX = copyModel.m_gridX;
                    _changeList.Add(new ModelPropertyChange(this, "gridX"));
                }

                if (m_gridY != copyModel.m_gridY)
                {
                    m_gridY = copyModel.m_gridY;
                    _changeList.Add(new ModelPropertyChange(this, "gridY"));
                }

                // Frames are merged by id rather than cloned: a frame with a matching id is kept
                // and overwritten in place, a new id is taken from the source as it is, and ids
                // missing from the source drop out. For example, this [A, B] with source [B', C]
                // becomes [B (updated from B'), C].
                if (copyModel.m_frames == null)
                    m_frames = null;
                else
                {
                    List<GMSpriteFrame_Model> newFrames = new List<GMSpriteFrame_Model>(copyModel.m_frames.Count);
                    foreach (var newModel in copyModel.m_frames)
                    {
                        // A linear search for each incoming frame; a null current list makes every
                        // incoming frame new.
                        var oldModel = m_frames?.Find(_model => _model.id == newModel.id);
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            newFrames.Add(oldModel);
                        }
                        else
                            newFrames.Add(newModel);
                    }

                    // The new order follows the source list.
                    m_frames = newFrames;
                }

                _changeList.Add(new ModelPropertyChange(this, "frames"));

                // Taken by reference with no clone, unlike Copy, so both models then hold the same
                // sequence object.
                if (m_sequence != copyModel.m_sequence)
                {
                    m_sequence = copyModel.m_sequence;

                    _changeList.Add(new ModelPropertyChange(this, "sequence"));
                }

                if (m_frameCountIsLength != copyModel.m_frameCountIsLength)
                {
                    m_frameCountIsLength = copyModel.m_frameCountIsLength;
                    _changeList.Add(new ModelPropertyChange(this, "frameCountIsLength"));
                }

                if (m_userSetLength != copyModel.m_userSetLength)
                {
                    m_userSetLength = copyModel.m_userSetLength;
                    _changeList.Add(new ModelPropertyChange(this, "userSetLength"));
                }

                // Layers merge by id in the same way as frames.
                if (copyModel.m_layers == null)
                    m_layers = null;
                else
                {
                    List<GMImageLayer_Model> newLayers = new List<GMImageLayer_Model>(copyModel.m_layers.Count);
                    foreach (var newModel in copyModel.m_layers)
                    {
                        var oldModel = m_layers?.Find(_model => _model.id == newModel.id);
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            newLayers.Add(oldModel);
                        }
                        else
                            newLayers.Add(newModel);
                    }

                    m_layers = newLayers;
                }

                // Recorded unconditionally, even when the layer list is unchanged.
                _changeList.Add(new ModelPropertyChange(this, "layers"));
            }
        }
    
        //---------------------------------------------------------------------
        public override List<ModelBase> AllSubMVCModels()
        {
            // Adds children in the order frames, sequence, layers, each followed at once by its
            // own descendants; null frames and layers are skipped.
            List<ModelBase> vReturn = base.AllSubMVCModels();

            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        vReturn.Add(frame);
                        vReturn.AddRange(frame.AllSubMVCModels());
                    }
                }
            }
            if (m_sequence != null)
            {
                vReturn.Add(m_sequence);
                vReturn.AddRange(m_sequence.AllSubMVCModels());
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        vReturn.Add(layer);
                        vReturn.AddRange(layer.AllSubMVCModels());
                    }
                }
            }
            return vReturn;
        }

        //---------------------------------------------------------------------
        protected override void CreateController()
        {
            // CreateAccess builds the controller for this model; the controller property calls
            // this lazily.
            m_controller = CreateAccess(typeof(GMSprite_Controller));
        }

        //---------------------------------------------------------------------
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMSprite_View));
        }


        //---------------------------------------------------------------------
        internal override void DeleteMVCObjectReferences()
        {
            // Children are deleted before the base runs, in the order frames, sequence, layers.
            // This loop walks the live list, while Destroy and Dispose walk copies.
            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        frame.Delete();
                    }
                }
            }
            if (m_sequence != null)
            {
                m_sequence.Delete();
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        layer.Delete();
                    }
                }
            }
            base.DeleteMVCObjectReferences();
        }

        //---------------------------------------------------------------------
        internal override void DestroyMVCObjectReferences()
        {
            // Children are destroyed before the base runs.
            if (m_frames != null)
            {
                // Iterates over a copy, so a child that takes itself out of m_frames while being
                // destroyed does not break the loop.
                foreach (GMSpriteFrame_Model frame in new List<GMSpriteFrame_Model>(m_frames))
                {
                    if (frame != null)
                    {
                        frame.Destroy();
                    }
                }
            }
            if (m_sequence != null)
            {
                m_sequence.Destroy();
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in new List<GMImageLayer_Model>(m_layers))
                {
                    if (layer != null)
                    {
                        layer.Destroy();
                    }
                }
            }
            base.DestroyMVCObjectReferences();
        }

        //---------------------------------------------------------------------
        internal override void DisposeMVCObjectReferences()
        {
            // Same order as Destroy, and it also iterates over copies of the lists.
            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in new List<GMSpriteFrame_Model>(m_frames))
                {
                    if (frame != null)
                    {
                        frame.Dispose();
                    }
                }
            }
            if (m_sequence != null)
            {
                m_sequence.Dispose();
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in new List<GMImageLayer_Model>(m_layers))
                {
                    if (layer != null)
                    {
                        layer.Dispose();
                    }
                }
            }
            base.DisposeMVCObjectReferences();
        }

        //---------------------------------------------------------------------
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            // Only frames and layers are checked for delta changes; the other list properties are
            // not reported here.
            List<string> changedCollections = new List<string>();

            if (ListHasDeltaChanges(frames, _configName))
            {
                changedCollections.Add("frames");
            }
            if (ListHasDeltaChanges(layers, _configName))
            {
                changedCollections.Add("layers");
            }
            return changedCollections;
        }

        //---------------------------------------------------------------------
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta configDelta;
            // Only when a delta exists for the config are the seven list properties brought back
            // to that config's contents, and this happens before the base pushes.
            if (ConfigDeltas.TryGetValue(_configName, out configDelta))
            {
                configDelta.RestoreListChanges(originalLayers, "originalLayers");
                configDelta.RestoreListChanges(originalFrames, "originalFrames");
                configDelta.RestoreListChanges(spineAtlasTextures, "spineAtlasTextures");
                configDelta.RestoreListChanges(swatchColours, "swatchColours");
                configDelta.RestoreListChanges(frames, "frames");
                configDelta.RestoreListChanges(layers, "layers");
                configDelta.RestoreListChanges(flatLayers, "flatLayers");
            }

            base.PushConfig_Collections(_configName);
        }

        //---------------------------------------------------------------------
        internal override void PopConfig_Collections()
        {
            // An empty stack leaves nothing to pop.
            if (ConfigStack.Count == 0)
                return;
            // Remove any change list wraps that aren't present in this config
            ConfigDelta delta = ConfigStack.Pop();
            // Enumerates the top delta's changes against each of the same seven lists.
            delta.EnumerateListChanges(originalLayers, "originalLayers");
            delta.EnumerateListChanges(originalFrames, "originalFrames");
            delta.EnumerateListChanges(spineAtlasTextures, "spineAtlasTextures");
            delta.EnumerateListChanges(swatchColours, "swatchColours");
            delta.EnumerateListChanges(frames, "frames");
            delta.EnumerateListChanges(layers, "layers");
            delta.EnumerateListChanges(flatLayers, "flatLayers");
            // The delta goes back on the stack, so the stack is unchanged when
            // base.PopConfig_Collections runs.
            ConfigStack.Push(delta);
            base.PopConfig_Collections();
        }
        //---------------------------------------------------------------------
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            // Invokes the reflected method on every child through the config-aware getters, not
            // the raw fields, so the children of the active config are the ones reached.
            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in frames)
                {
                    if (frame != null)
                    {
                        _method.Invoke(frame, _params);
                    }
                }
            }

            if (sequence != null)
            {
                _method.Invoke(sequence, _params);
            }

            if (layers != null)
            {
                foreach (GMImageLayer_Model layer in layers)
                {
                    if (layer != null)
                    {
                        _method.Invoke(layer, _params);
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // Each child adds its own config deltas to the shared dictionary, in the usual order
            // of frames, sequence, layers.
            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in frames)
                {
                    if (frame != null)
                    {
                        frame.AbsorbConfigDeltas(_configDeltas);
                    }
                }
            }
            if (sequence != null)
            {
                sequence.AbsorbConfigDeltas(_configDeltas);
            }
            if (layers != null)
            {
                foreach (GMImageLayer_Model layer in layers)
                {
                    if (layer != null)
                    {
                        layer.AbsorbConfigDeltas(_configDeltas);
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        protected override bool CheckSubMVCDirty()
        {
            // Stops at the first dirty child and returns true; the base check runs only when no
            // frame, sequence or layer is dirty.
            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null && frame.CheckDirty())
                    {
                        return true;
                    }
                }
            }
            if (m_sequence != null && m_sequence.CheckDirty())
            {
                return true;
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null && layer.CheckDirty())
                    {
                        return true;
                    }
                }
            }
            return base.CheckSubMVCDirty();
        }

        //---------------------------------------------------------------------
        protected override void SetSubMVCDirty(bool _dirty)
        {
            // Sets the same dirty flag on every child before the base applies it to this model.
            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        frame.SetDirty(_dirty);
                    }
                }
            }
            if (m_sequence != null)
            {
                m_sequence.SetDirty(_dirty);
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        layer.SetDirty(_dirty);
                    }
                }
            }
            base.SetSubMVCDirty(_dirty);
        }

        //---------------------------------------------------------------------
        public override void RegisterSubMVCModels()
        {
            // Frames
            if (m_frames != null)
            {
                // Each child is registered with the ModelManager before its own children, so
                // parents always come before their contents.
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        ModelManager.RegisterObject(frame);
                        frame.RegisterSubMVCModels();
                    }
                }
            }

            // Sequence
            if (m_sequence != null)
            {
                ModelManager.RegisterObject(m_sequence);
                m_sequence.RegisterSubMVCModels();
            }

            // Layers
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        ModelManager.RegisterObject(layer);
                        layer.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }

        //---------------------------------------------------------------------
        internal override void ReregisterSubMVCModels()
        {
            // Frames
            if (m_frames != null)
            {
                // Mirrors RegisterSubMVCModels using ReregisterObject.
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        ModelManager.ReregisterObject(frame);
                        frame.ReregisterSubMVCModels();
                    }
                }
            }

            // Sequence
            if (m_sequence != null)
            {
                ModelManager.ReregisterObject(m_sequence);
                m_sequence.ReregisterSubMVCModels();
            }

            // Layers
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        ModelManager.ReregisterObject(layer);
                        layer.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }

        //---------------------------------------------------------------------
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            // Clears the named config's delta on every child, then on this model through the base.
            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in frames)
                {
                    if (frame != null)
                    {
                        frame.ClearConfigDelta(_config);
                    }
                }
            }
            if (sequence != null)
            {
                sequence.ClearConfigDelta(_config);
            }
            if (layers != null)
            {
                foreach (GMImageLayer_Model layer in layers)
                {
                    if (layer != null)
                    {
                        layer.ClearConfigDelta(_config);
                    }
                }
            }
            base.ClearSubMVCConfigDeltas(_config);
        }

        //---------------------------------------------------------------------
        public override void Finalise()
        {
            //
            // setup editable properties instead of directly saving them
            //
            if (colkind == 0)
            {
                // Builds the editable collision kind from the serialized pair: colkind 0 gives
                // PrecisePerFrame when sepmasks is set and Precise otherwise, and any other
                // colkind is cast straight. The setter then writes the pair back in a consistent
                // form.
                collisionKind = sepmasks ? eSpriteColKind.PrecisePerFrame : eSpriteColKind.Precise;
            }
            else
            {
                collisionKind = (eSpriteColKind)colkind;
            }
            // Sets the enum view from the raw value; the two are already equal, so the setter's
            // equality check makes this a no-op.
            bboxMode = (eBboxMode)bboxmode;

            // Fix up for v2.0.2.23
            if(m_mvcversion is null || m_mvcversion < "1.11")
            {
                //assumed FullImage
                if (bbox_left == 0 && bbox_top == 0 && bbox_right >= width-1 && bbox_bottom >= height-1)
                {
                    // For models saved below mvc version 1.11, the mode is inferred from the
                    // stored box. On a 64x64 sprite, 0,0,63,63 (or larger) means FullImage, while
                    // 0,0,31,63 means Manual.
                    bboxMode = eBboxMode.FullImage;
                }
                else
                {
                    bboxMode = eBboxMode.Manual;
                }
            }

            // Fix up for 2.3 to build ProjectTool sprite sequences
            if (m_mvcversion is null || m_mvcversion < "2.0")
            {
                // Models below mvc version 2.0 get a new sequence whose frames track is built from
                // the frame list.
                CreateSequence();
                frameCountIsLength = true;
                // Starts the length at frameCount - 1. With no frames this is -1, which
                // SyncSequenceToFrames then resets to 0 unless userSetLength is set.
                m_sequence.length = frameCount - 1;
                // Adds a keyframe for each frame; UpdateSequenceLengthByFrames can then extend the
                // length to the end of the last keyframe.
                SyncSequenceToFrames();
                // Classifies the origin coordinates now on the sequence into an origin preset.
                UpdateSpriteOrigin();
            }

            // Fix up for 1.10 to build ProjectTool sprite layers
            if (hasFrames)
            {
                // A new List, so the snapshot keeps the frame order and membership of this moment.
                originalFrames = new List<GMSpriteFrame_Model>(frames);
            }
            if (layers != null)
            {
                // The snapshot includes folders, unlike flatLayers.
                originalLayers = new List<GMImageLayer_Model>(GetFlatLayerListModel(true));
            }

            // Runs even before m_loaded is set, and creates no image files for frames missing a
            // layer image.
            UpdateLayerInfo(false, false);

            // Only the first top-level layer is checked; if its SpriteId is wrong, every layer and
            // folder in the flattened tree is stamped.
            if (layers != null && layers.Count > 0 && layers[0].SpriteId != id)
            {
                var flatLayers = GetFlatLayerListModel(true);

                foreach (GMImageLayer_Model layer in flatLayers)
                {
                    layer.SpriteId = id;
                }
            }

            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in frames)
                {
                    // A frame without a composite image gets one of the sprite's current type.
                    if (frame.compositeImage == null)
                    {
                        frame.CreateCompositeImage(type);
                    }

                    // Only frames stamped with another sprite have their images repointed at this
                    // frame.
                    if (frame.SpriteId != id)
                    {
                        frame.SpriteId = id;

                        var parentFrameId = frame.id;
                        var images = frame.images;
                        if (images != null)
                        {
                            // Images are repointed in order until one already carries this frame's
                            // id; the loop stops there, and later images are left as they are.
                            foreach (GMSpriteImage_Model img in images)
                            {
                                if (img.FrameId == parentFrameId)
                                {
                                    break;
                                }

                                img.FrameId = parentFrameId;
                            }
                        }

                    }
                }
            }

            // Notify all views that these may need updating.
            Throw_OnChange("frames");
            // Raised unconditionally, so views refresh after loading.
            Throw_OnChange("layers");

            // store the spine atlas texture names
            if (hasFrames && type == eGMSpriteType.Spine)
            {
                // The list is rebuilt from the first frame's associated texture pages, keeping
                // only file names.
                spineAtlasTextures = new List<string>();
                var pageImages = ResourceManager.GetAssociatedImagePath(eSpriteAssociatedFile.SpineTexture, this, frames[0].id);
                foreach (var pageImageName in pageImages)
                {
                    spineAtlasTextures.Add(FileAPIPath.GetFileName(pageImageName));
                }
            }

            // Children are finalised after this model's own settings are in place, and the base
            // runs last.
            if (m_frames != null)
            {
                foreach (GMSpriteFrame_Model frame in m_frames)
                {
                    if (frame != null)
                    {
                        frame.Finalise();
                    }
                }
            }
            if (m_sequence != null)
            {
                m_sequence.Finalise();
            }
            if (m_layers != null)
            {
                foreach (GMImageLayer_Model layer in m_layers)
                {
                    if (layer != null)
                    {
                        layer.Finalise();
                    }
                }
            }

            // The base finalise runs after every child has been finalised.
            base.Finalise();
        }

        /// <summary>
        /// Additional work to be done after the project has loaded.
        /// </summary>
        public override void PostImport()
        {
            // Brings the frames track in line with the frame list once import has finished.
            SyncSequenceToFrames();

            base.PostImport();
        }

        //---------------------------------------------------------------------
        public override void FixDeprecatedValues()
        {
            // Uses the first main-options resource; when there is none, graphics stays null and
            // the single textureGroup conversion is skipped.
            var optionsList = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
            var mainOptions = optionsList.Count > 0 ? ResourceManager.RetrieveResource(optionsList[0].id) as GMMainOptions_Model : null;

            var graphics = mainOptions?.graphics_options.controller;

            if (HasExtensionData("textureGroups"))
            {
                // The per-config index list goes through PatchProperty, and only when it has at
                // least one entry.
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                if (data.textureGroups.Count > 0)
                    PatchProperty("textureGroups", data.textureGroups);
            }

            if (HasExtensionData("textureGroup") && graphics != null)
            {
                // Deferred until the inherited configs have been pushed, and run once. It walks
                // every available config and sets textureGroupId in each, then restores the config
                // that was active at the start.
                ResourceManager.OnInheritedConfigPushed.DoOnce(() =>
                {
                    var original = ConfigTree.ActiveConfigName();

                    foreach (var config in ConfigTree.GetAvailableConfigs())
                    {
                        ConfigTree.SetConfig(config);

                        int presetTextureGroupIndex;
                        // Configs other than "default" read their own stored index; -1 means that
                        // config has none and is skipped.
                        if (config != "default")
                        {
                            int deprecatedTextureGroupIndex = ResourceHelper.ReadDeprecatedTextureGroupProperty(id);

                            if (deprecatedTextureGroupIndex == -1)
                                continue;

                            presetTextureGroupIndex = deprecatedTextureGroupIndex;
                        }
                        else
                        {
                            // The "default" config takes its index from the extension data.
                            OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                            presetTextureGroupIndex = data.textureGroup;
                        }

                        // An index past the end of the texture-group list falls back to 0. For
                        // example, index 5 with 3 groups uses group 0.
                        if (graphics.textureGroups.Count <= presetTextureGroupIndex)
                        {
                            // If our saved attempt to retrieve the correct texture group's index failed for some reason (perhaps a messed up data file),
                            // then attempt to get the default texture group id (0) instead.
                            presetTextureGroupIndex = 0;
                        }

                        var group = graphics.textureGroups[presetTextureGroupIndex].view;
                        if (group != null)
                        {
                            this.textureGroupId = group.id;
                        }
                    }
                    // Restores the config that was active before the loop, so callers see no
                    // change of config.
                    ConfigTree.SetConfig(original);
                });
            }

            if (HasExtensionData("frameCount"))
            {
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;

                // Frames are cleared and rebuilt from the count, so each new frame gets a new id.
                frames = null;

                GMResourceInfo_Model resourceInfo = ResourceManager.GetResourceInfo(id);

                // Per-frame layer folders sit in a "layers" directory next to the resource file.
                string layerDir = FileAPIPath.Combine(DefaultMacros.ProjectDir, FileAPIPath.GetDirectoryName(resourceInfo.resourcePath), "layers");

                for (int i = 0; i < data.frameCount; ++i)
                {
                    var frame = AddFrame();

                    // The composite path contains the new frame id; replacing that id with the
                    // index i gives the path the file had before, which is then moved onto the
                    // id-named path.
                    var sourceFilepath = ((GMSpriteBitmap_Controller)frame.GetCompositeImage()).GetFilePath();
                    // Each move is awaited with wait(), so the frame's file is in place before the
                    // next frame is created.
                    FileSystem.MoveFile(sourceFilepath.Replace(frame.id.ToString(), i.ToString()), sourceFilepath).wait();

                    var frameLayers = FileAPIPath.Combine(layerDir, i.ToString());
                    // The "layers/i" folder is moved to "layers/<frame id>" only when the
                    // existence check reports NoError.
                    FileSystem.DirectoryExists(frameLayers, (object data2, object userData) =>
                    {
                        if ((FileError)data2 != FileError.NoError)
                            return;

                        FileSystem.MoveDirectory(frameLayers, FileAPIPath.Combine(layerDir, frame.id.ToString())).wait();
                    }).wait();
                }

                // A Spine or SWF sprite with a zero count still needs one frame to own its files:
                // 0.json and 0.atlas, or 0.swf, are renamed after the new frame's id.
                if (data.frameCount == 0 && (type == eGMSpriteType.Spine || type == eGMSpriteType.SWF))
                {
                    var frame = AddFrame();

                    string path = FileAPIPath.Combine(DefaultMacros.ProjectDir, FileAPIPath.GetDirectoryName(ResourceManager.GetResourceInfo(id).resourcePath));

                    if (type == eGMSpriteType.Spine)
                    {
                        FileSystem.MoveFile(FileAPIPath.Combine(path, "0.json"), FileAPIPath.Combine(path, frame.id.ToString() + ".json")).wait();
                        FileSystem.MoveFile(FileAPIPath.Combine(path, "0.atlas"), FileAPIPath.Combine(path, frame.id.ToString() + ".atlas")).wait();
                    }
                    else if (type == eGMSpriteType.SWF)
                    {
                        FileSystem.MoveFile(FileAPIPath.Combine(path, "0.swf"), FileAPIPath.Combine(path, frame.id.ToString() + ".swf")).wait();
                    }
                }
            }

            if (HasExtensionData("imageLayers"))
            {
                // Rebuilds the old layer tree as new layer models and records each new leaf
                // layer's id against the old one in legacyImageIDs.
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;

                var legacyImageIDs = new Dictionary<Guid, Guid>();

                Action<GMImageFolderLayer_Controller, GMImageFolderLayer_Controller> recurseFolder = null;
                // Declared before being assigned, so the lambda can call itself for nested
                // folders.
                recurseFolder = (_oldFolder, _parent) =>
                {
                    // A null parent puts the folder at the top level, otherwise inside the given
                    // folder; its name is copied even when it has no children.
                    GMImageFolderLayer_Controller folder = _parent == null ? AddLayerFolder() : _parent.AddLayerFolder();

                    folder.name = _oldFolder.name;

                    if (_oldFolder.layers == null)
                        return;

                    foreach (var layer in _oldFolder.layers)
                    {
                        var folderSubLayer = layer as GMImageFolderLayer_Controller;

                        if (folderSubLayer != null)
                        {
                            recurseFolder(folderSubLayer, folder);
                        }
                        else
                        {
                            GMImageLayer_Controller newLayer = folder.AddLayer();

                            newLayer.name = layer.name;

                            // Only leaf layers are mapped, because folders have no images.
                            legacyImageIDs[newLayer.id] = layer.id;
                        }
                    }
                };

                // Each top-level entry becomes a folder (through recurseFolder) or a leaf layer,
                // in its original order.
                for (int i = 0; i < data.imageLayers.Count; ++i)
                {
                    var oldLayer = data.imageLayers[i];
                    var folderLayer = oldLayer as GMImageFolderLayer_Model;
                    if (folderLayer != null)
                    {
                        recurseFolder(folderLayer.controller, null);
                    }
                    else
                    {
                        GMImageLayer_Controller newLayer = AddLayer();

                        newLayer.name = oldLayer.name;

                        legacyImageIDs[newLayer.id] = oldLayer.id;
                    }
                }

                // Gives every frame an image for each new layer, as long as the model is already
                // loaded.
                this.UpdateLayerInfo();

                foreach (GMSpriteFrame_Model frame in frames)
                {
                    string framePath = frame.GetLayerDirectory();

                    // Creates the frame's layer directory when the existence check fails, so the
                    // moves below have a destination.
                    if (FileSystem.DirectoryExists(framePath).wait() != FileError.NoError)
                    {
                        FileSystem.CreateDirectory(framePath).wait();
                    }

                    if (frame.compositeImage == null)
                    {
                        frame.CreateCompositeImage(type);
                    }

                    int imgIndex = 0;
                    // Every image must be a GMSpriteBitmap_Model, or Cast throws. Each bitmap's
                    // LayerId must also be a key in legacyImageIDs, or the indexer throws.
                    foreach (GMSpriteBitmap_Model bitmap in frame.images.Cast<GMSpriteBitmap_Model>())
                    {
                        // Finds the old per-layer file through the old layer id mapped from the
                        // bitmap's new layer.
                        var oldLayerFilePath = frame.GetLayerPath(legacyImageIDs[bitmap.LayerId]);
                        if (FileSystem.FileExists(oldLayerFilePath).wait() == FileError.NoError)
                        {
                            FileSystem.MoveFile(oldLayerFilePath, bitmap.GetFilePath()).wait();
                        }
                        else
                        {
                            // When there is no old file, the first image in the frame gets a copy
                            // of the composite, so the frame's picture survives in one layer.
                            // Every image without an old file has its ImageRef cleared.
                            if (imgIndex == 0)
                            {
                                FileSystem.CopyFile(frame.compositeImage.GetFilePath(), bitmap.GetFilePath());
                            }
                            bitmap.ImageRef = null;
                        }
                        imgIndex += 1;
                    }
                }
            }

            if (HasExtensionData("playbackSpeed"))
            {
				OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                // Written through sequenceSpeed, so the sequence must exist.
                this.sequenceSpeed = data.playbackSpeed;
            }

            if (HasExtensionData("playbackSpeedType"))
            {
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                this.sequencePlaybackSpeedType = data.playbackSpeedType;
            }

			// The origin preset is recomputed once, after either coordinate has been applied.
			bool updateOrigins = false;

            if (HasExtensionData("xorig"))
            {
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                xorigin = data.xorig;
				updateOrigins = true;
            }

            if (HasExtensionData("yorig"))
            {
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                yorigin = data.yorig;
				updateOrigins = true;
			}

            if (updateOrigins)
			{
				// Classifies the restored coordinates into an origin preset.
				UpdateSpriteOrigin();
			}

            if (HasExtensionData("originLocked"))
            {
                OriginalFormat data = ParseExtensionData(typeof(OriginalFormat), this.GetType()) as OriginalFormat;
                // The lock is applied last, after the coordinates and preset are in place.
                this.lockOrigin = data.originLocked;
			}

            base.FixDeprecatedValues();
        }

        //---------------------------------------------------------------------
        public GMSprite_Model Clone()
        {
            // The "as" cast yields null if the base clone is not a sprite model.
            return (base.Clone() as GMSprite_Model);
        }

        //---------------------------------------------------------------------
        public void CreateSequence()
        {
            // Goes through the sequence setter, which stamps the sprite id and detaches any
            // earlier sequence.
            this.sequence = IDE.ms_ModelManager.CreateObject<GMSequence_Model>("GMSequence");
            this.sequence.length = 1.0f;
            this.sequence.playback = eSequencePlayback.Loop;
            // The track is named "frames" because getFramesTrack and GetHeadAtFrameIndex find it
            // by that root name.
            var track = IDE.ms_ModelManager.CreateObject<GMSpriteFramesTrack_Model>("GMSpriteFramesTrack");
            track.name = "frames";

            // The new sequence starts with this single track and no keyframes.
            sequence.tracks = new List<GMBaseTrack_Model>() { track };
        }
        
        //---------------------------------------------------------------------
        public void OnSequenceChanged(object _sender, string _property)
        {
            // Maps sequence notifications onto the sprite's own names: origin and lock keep their
            // names, "length" becomes "sequenceLength", and anything else is raised as "sequence."
            // plus the name.
            if (_property == "xorigin")
            {
                this.Throw_OnChange("xorigin");
            }
            else if (_property == "yorigin")
            {
                this.Throw_OnChange("yorigin");
            } 
            else if (_property == "lockOrigin")
            {
                this.Throw_OnChange("lockOrigin");
            }
            else if (_property == "length")
            {
                this.Throw_OnChange("sequenceLength");
            }
            else
            {
                // For example, a "playbackSpeed" change is raised as "sequence.playbackSpeed".
                this.Throw_OnChange("sequence." + _property);
            }
        }
        
        //---------------------------------------------------------------------
        public void SyncSequenceToFrames()
        {
            // m_syncing blocks re-entry while a sync is running, and both return paths clear it.
            if (m_syncing)
                return;
            m_syncing = true;

            var frameList = m_frames;
            var framesTrack = getFramesTrack();
            var keyStore = framesTrack.keyframes;

            bool cloned = false;
            // Copy-on-write: the first change clones the track's store with CloneForUndoable and
            // edits the clone, which is written back at the end. A sync that changes nothing
            // leaves the track's store untouched.
            Action CloneKeyStore = () =>
            {
                keyStore = framesTrack.keyframes.CloneForUndoable(framesTrack) as KeyframeStore<SpriteFrameKeyframe>;
                cloned = true;
            };

            // With no frames, the track gets a new empty store, and a frame-driven length that the
            // user has not set is reset to 0.
            if (frameList == null || frameList.Count == 0)
            {
                keyStore = new KeyframeStore<SpriteFrameKeyframe>();
                framesTrack.keyframes = keyStore;

                // A length the user set by hand is kept even with no frames.
                if (frameCountIsLength)
                {
                    if(!userSetLength)
                    {
                        m_sequence.length = 0.0f;
                    }
                }
                m_syncing = false;
                return;
            }
            
            // If KeyStore does not contain a frame anymore or it doesnt
            // exist in frameList, remove from KeyStore
            if (keyStore.Keyframes != null)
            {
                // First pass: keyframes whose FrameId matches no frame are removed.
                foreach (var kf in keyStore.Keyframes)
                {
                    if (frameList.All(f => f.id != kf.GetValue(0).FrameId))
                    {
                        if (!cloned)
                        {
                            CloneKeyStore();
                        }
                        // Looked up by id in keyStore, because after cloning that variable holds
                        // the copy, not the store being enumerated.
                        var kfStore = keyStore.Keyframes.Find(_kf => _kf.id == kf.id);
                        keyStore.Remove(kfStore.Key, true);
                    }
                }
            }

            // Second pass: keyframes are matched to frame order; NewFrameIndex is the frame's
            // position in the list.
            int NewFrameIndex = 0;
            foreach (var f in frameList)
            {
                // Looks up the keyframe through the track, which still holds the store from before
                // any clone.
                var kf = framesTrack.findFrameById(f.id);

                // add new frame to the end of the keyStore
                if (kf == null)
                {
                    if (!cloned)
                    {
                        CloneKeyStore();
                    }

                    // A new frame's keyframe starts where the keyframe at the previous index ends,
                    // or at 0 for the first. For example, a previous keyframe at Key 2 with Length
                    // 1 places the new one at 3.
                    float keyframeOffset = 0.0f;
                    if ((NewFrameIndex - 1) != -1 && (NewFrameIndex - 1) < keyStore.Keyframes.Count)
                    {
                        var lastFrame = keyStore.Keyframes[NewFrameIndex - 1];
                        keyframeOffset = lastFrame.Key + lastFrame.Length;
                    }

                    keyStore.Add(keyframeOffset, 0, new SpriteFrameKeyframe(f.id));
                }
                // Match up ordering of keyStore and frameList.
                // Only saves the key info atm.
                else
                {
                    // Finds the keyframe's current position in keyStore by id.
                    int found = keyStore.Keyframes.FindIndex(_kf => _kf.id == kf.id);

                    if (found != -1 && found != NewFrameIndex)
                    {
                        if (!cloned)
                        {
                            CloneKeyStore();
                        }
                        // When the store is shorter than the frame index, the reorder is skipped,
                        // and continue also skips the NewFrameIndex increment.
                        if (keyStore.Keyframes.Count <= NewFrameIndex)
                        {
                            continue;
                        }

                        // sort
                        float tmp = keyStore.Keyframes[found].Key;
                        // The keys are swapped along with the entries, so times stay in frame
                        // order. For example, frames [A,B,C] with keyframes [B@0, A@1, C@2]: at
                        // index 0, A is found at 1, and swapping both gives [A@0, B@1, C@2].
                        keyStore.Keyframes[found].Key = keyStore.Keyframes[NewFrameIndex].Key;
                        keyStore.Keyframes[NewFrameIndex].Key = tmp;

                        // Swap keyframes
                        var swapKF = keyStore.Keyframes[found];
                        keyStore.Keyframes[found] = keyStore.Keyframes[NewFrameIndex];
                        keyStore.Keyframes[NewFrameIndex] = swapKF;
                    }
                }

                NewFrameIndex++;
            }

            // Only a changed store is written back and used to extend the length.
            if (cloned)
            {
                framesTrack.keyframes = keyStore;

                UpdateSequenceLengthByFrames(keyStore);
            }
            m_syncing = false;
        }

        //---------------------------------------------------------------------
        public void UpdateSequenceLengthByFrames(KeyframeStore<SpriteFrameKeyframe> store)
        {
            // Only while the length follows frames and was not set by hand.
            if (frameCountIsLength)
            {
                if (!userSetLength && store.Keyframes.Count > 0)
                {
                    var lastFrame = store.Keyframes[store.Keyframes.Count - 1];
                    // The length only grows, to the end of the last keyframe. For example, length
                    // 3 with the last keyframe at Key 3 and Length 1 becomes 4; a longer length is
                    // left as it is.
                    if (m_sequence.length < lastFrame.Key + lastFrame.Length)
                    {
                        m_sequence.length = lastFrame.Key + lastFrame.Length;
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public void DeletedSprite(object _sender)
        {
            // Removes AutoFixMask_Internal from the project-saving callbacks.
            IDE.OnProjectSaving.Remove(AutoFixMask_Internal);
        }

        //---------------------------------------------------------------------
        public void ProjectClosed()
        {
            IDE.OnProjectSaving.Remove(AutoFixMask_Internal);
            // Removes the saving handler and then this handler itself, so it runs once per
            // subscription.
            IDE.OnProjectClosed.Remove(ProjectClosed);
        }

        //---------------------------------------------------------------------
        public void UpdateLayerInfo(bool _checkLoaded = true, bool _createImages = true)
        {
            // Skipped before loading unless _checkLoaded is false, as in Finalise.
            if (_checkLoaded && !m_loaded)
                return;

            var newLayers = GetFlatLayerList(false);

            // Continues only when there are no layers, or when the first flat layer is already
            // registered with the model manager.
            if (newLayers == null || !newLayers.Any() || IDE.ms_ModelManager.IsObjectRegistered(newLayers[0].id))
            {
                this.flatLayers = newLayers;

                if (newLayers == null)
                {
                    this.LayerCount = 0;
                }
                else
                {
                    this.LayerCount = newLayers.Count;

                    if (frames != null)
                    {
                        // Every layer and every frame is stamped with this sprite's id. Only
                        // missing layer/frame pairs get an image: for example, 2 layers and 3
                        // frames with one image missing lead to one AddLayerImage call.
                        foreach (GMImageLayer_Controller layer in newLayers)
                        {
                            layer.SpriteId = id;

                            foreach (GMSpriteFrame_Model frame in frames)
                            {
                                frame.SpriteId = id;

                                // A frame that already has an image for this layer is skipped.
                                if (frame.images != null && frame.images.Any(_i => _i.LayerId == layer.id))
                                    continue;

                                frame.AddLayerImage(layer.id, _createImages);
                            }
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public List<GMImageLayer_Model> GetFlatLayerListModel(bool _includeFolders)
        {
            // Returns null, not an empty list, when there are no layers, so callers check for
            // null.
            if (this.layers == null || !this.layers.Any())
                return null;

            var flatLayers = new List<GMImageLayer_Model>();

            // Depth-first, each folder before its contents when folders are included. For example,
            // [L1, F{L2, L3}] gives [L1, F, L2, L3] with folders and [L1, L2, L3] without, taking
            // the nested part from GetLayersRecursive.
            foreach (GMImageLayer_Model layer in this.layers)
            {
                var folder = layer as GMImageFolderLayer_Model;
                if (folder != null)
                {
                    if (_includeFolders)
                    {
                        flatLayers.Add(folder);
                    }
                    var subList = folder.GetLayersRecursive(_includeFolders);

                    if (subList != null)
                    {
                        flatLayers.AddRange(subList);
                    }
                }
                else
                {
                    flatLayers.Add(layer);
                }
            }

            return flatLayers;
        }

        //---------------------------------------------------------------------
        bool m_autoMaskPaused = false;

        //---------------------------------------------------------------------
        public void AutoFixMask()
        {
            // While m_autoMaskPaused is true, the call is skipped.
            if (m_autoMaskPaused)
            {
                return;
            }

            AutoFixMask_Internal();
        }

        //---------------------------------------------------------------------
        public void AutoFixMask_Internal()
        {
            _ = bboxMode;
        }

        //---------------------------------------------------------------------
        public void SpriteChanged(object _sender, string _property)
        {
            // Called with the name of a changed property; while importing, nothing happens.
            if (isImporting)
            {
                return;
            }

            switch (_property)
            {
            case "width":
            case "height":
            case "origin":
                // A size or preset change re-applies a non-custom preset to the coordinates; a
                // Custom origin keeps its coordinates.
                if (origin != eOrigin.Custom)
                {
                    // The lock field is cleared around the call so that the guards in
                    // SetSpriteOrigin and the origin setters let it through, and it is restored
                    // after. For example, MiddleCentre at width 32 sets xorigin to 16.
                    var lockRef = m_lockOrigin;
                    m_lockOrigin = false;
                    SetSpriteOrigin(origin);
                    m_lockOrigin = lockRef;
                }

                // A size change also re-runs the mask step; a preset change alone does not.
                if (_property != "origin")
                {
                    AutoFixMask();
                }
                break;
            case "xorigin":
            case "yorigin":
                // Moving a coordinate reclassifies the preset, and it may become Custom.
                UpdateSpriteOrigin();
                break;

            case "frames":
                // A frame-list change runs the mask step and brings the keyframes back in line.
                AutoFixMask();
                SyncSequenceToFrames();
                break;
            case "type":
            case "bboxMode":
            case "layers":
            case "collisionKind":
            case "coltolerance":
                AutoFixMask();
                break;
            }
        }

        //---------------------------------------------------------------------
        public GMSpriteFramesTrack_Controller getFramesTrack()
        {
            // Finds the root track by the name given in CreateSequence; it needs a sequence and
            // assumes that track is a sprite frames track.
            return (GMSpriteFramesTrack_Controller)m_sequence.getRootTrackByName("frames");
        }

        //---------------------------------------------------------------------
        public GMSpriteFrame_Controller ImportProcess_AddFrame()
        {
            // Same as AddFrame except that layer images are added with _createImages false.
            var frameListController = this.controller.frames ?? new List<GMSpriteFrame_Controller>();

			var frameModel = IDE.ModelManager.CreateObject<GMSpriteFrame_Model>("GMSpriteFrame");

            frameModel.CreateCompositeImage(type);
            frameModel.SpriteId = id;
            // The new frame's controller is added to the controller's list, or to a new list when
            // there is none.
            frameListController.Add(frameModel.controller);

            // Add layers
            if (flatLayers != null)
            {
                foreach (GMImageLayer_Controller layer in flatLayers)
                {
                    // One image per flat layer, without creating image files.
                    frameModel.AddLayerImage(layer.id, false);
                }
            }

            frameModel.SetDirty(true, false);

            // The list is assigned back even when it is the same object, so a newly created list
            // is stored too.
            this.controller.frames = frameListController;

            return frameModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageLayer_Controller ImportProcess_AddLayer()
        {
            // Same as AddLayer() except that frame images are added with _createImages false.
            var layerListController = this.controller.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageLayer_Model>("GMImageLayer");

            layerModel.SpriteId = id;
            layerListController.Add(layerModel.controller);

            if (this.frames != null)
            {
                foreach (GMSpriteFrame_Model frame in this.frames)
                {
                    frame.AddLayerImage(layerModel.id, false);
                }
            }

            layerModel.SetDirty(true, false);
            this.controller.layers = layerListController;

            return layerModel.controller;
        }

        /// <summary>
        /// Run property through unique patch method so as to not preemptively alloc memory.
        /// (Every texture group will unnecessarily be alloc'ed by the time its needed.)
        /// </summary>
        internal void PatchProperty(string _property, params object[] _args)
        {
            // Only "textureGroups" is handled; any other name does nothing.
            if (_property == "textureGroups")
            {
                // The config list is cached in a static field and shared by every sprite patched
                // until PatchCompleted clears it.
                if (configs == null)
                    configs = SolbeTec.MVC.ConfigTree.GetAvailableConfigs();

                var textureGroupIndices = (List<int>)_args[0];

                // The map from config index to that config's texture groups is built once, by
                // switching to each config in turn and reading the first main-options resource,
                // and the active config is restored afterwards.
                if (importPatchMap == null)
                {
                    importPatchMap = new Dictionary<int, List<GMTextureGroup_Controller>>();

                    var original = ConfigTree.ActiveConfigName();

                    for (int i = 0; i < textureGroupIndices.Count; ++i)
                    {
                        ConfigTree.SetConfig(configs[i]);

                        // Needs at least one main-options resource; the [0] index throws
                        // otherwise.
                        var tgs = (ResourceManager.RetrieveResource(ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>()[0].id) as GMMainOptions_Model).graphics_options.controller.textureGroups;

                        importPatchMap[i] = tgs;
                    }

                    ConfigTree.SetConfig(original);
                }

                // Entry i applies to configs[i]. Entry 0 is written in whatever config is active,
                // and each other entry is written inside a pushed config.
                for (int i = 0; i < textureGroupIndices.Count; ++i)
                {
                    // Push and pop here pass false.
                    if (i != 0)
                    {
                        PushConfig(configs[i], false);
                    }

                    int idx = textureGroupIndices[i];
                    var tgs = importPatchMap[i];

                    // An out-of-range index falls back to group 0 and is logged under this
                    // sprite's name. For example, indices [2, 7] with four groups in config 1:
                    // config 0 gets group 2, and config 1 gets group 0 plus a log line.
                    if (tgs.Count <= idx)
                    {
                        idx = 0;
                        GMXFile.WriteLocalisedConversionLog("GMXTextureGroup_BadId", name);
                    }

                    this.textureGroupId = tgs[idx].id;

                    if (i != 0)
                    {
                        PopConfig(false);
                    }
                }
            }
        }

        /// <summary>
        /// Call this after import is done to free the patch-map.
        /// </summary>
        internal static void PatchCompleted()
        {
            // Releases the static patch map and config list, so the next import rebuilds them.
            importPatchMap = null;
            configs = null;
        }

        //---------------------------------------------------------------------
        private static IDictionary<int, List<GMTextureGroup_Controller>> importPatchMap = null;

        //---------------------------------------------------------------------
        private static List<string> configs = null;

        //---------------------------------------------------------------------
        public float GetHeadAtFrameIndex(int _frameIndex)
        {
            // Returns -1 for an index outside 0..frameCount-1.
            if (_frameIndex < 0 || _frameIndex >= frameCount)
                return -1;

            Guid frameId = m_frames[_frameIndex].id;
            var kf = this.m_sequence?.getRootTrackByName("frames") as GMSpriteFramesTrack_Controller;
            var keyframes = kf?.keyframes;
            // Finds the frames-track keyframe that refers to the frame at this index.
            var keyframe = keyframes?.Keyframes.FirstOrDefault(kf => frameId == kf.GetValue(0).FrameId);
            if (keyframe == null)
            {
                // Without a keyframe, the index itself is used as the time. For example, index 1
                // with a keyframe at Key 2.5 returns 2.5, and with no keyframe returns 1.
                return _frameIndex;
            }
            return keyframe.Key;
        }

        //---------------------------------------------------------------------
        public List<GMImageLayer_Controller> GetFlatLayerList(bool _includeFolders)
        {
            // The controller form of GetFlatLayerListModel; null passes through.
            var modelList = this.GetFlatLayerListModel(_includeFolders);

            return modelList?.Select(_l => _l.controller).ToList();
        }

        //---------------------------------------------------------------------
        public List<GMImageLayer_Controller> GetFlatLayerList()
        {
            // Same as GetFlatLayerList(false).
            var modelList = this.GetFlatLayerListModel(false);

            return modelList?.Select(_l => _l.controller).ToList();
        }

        //---------------------------------------------------------------------
        public GMImageLayer_Controller AddLayer()
        {
            // Creates a top-level layer and gives each existing frame an image for it. The edited
            // list is then assigned back to controller.layers, so the sprite's layers change
            // through that path.
            var layerListController = this.controller.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageLayer_Model>("GMImageLayer");

            layerModel.SpriteId = id;
            layerListController.Add(layerModel.controller);

            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in this.frames)
                {
                    // Here AddLayerImage uses its default, unlike the ImportProcess variants that
                    // pass false.
                    frame.AddLayerImage(layerModel.id);
                }
            }

            layerModel.SetDirty(true, false);
            // The list is assigned back even when unchanged in identity, so a new list is stored.
            this.controller.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageLayer_Controller AddLayer(int _index)
        {
            var layerListController = this.controller.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageLayer_Model>("GMImageLayer");

            layerModel.SpriteId = id;

            // An index of -1 means append. Any other index must be within 0..Count, or List.Insert
            // throws.
            if (_index == -1)
                _index = layerListController.Count;

            // Inserted at the given position among the top-level layers.
            layerListController.Insert(_index, layerModel.controller);

            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in this.frames)
                {
                    frame.AddLayerImage(layerModel.id);
                }
            }

            layerModel.SetDirty(true, false);
            this.controller.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageLayer_Controller AddLayer(GMImageFolderLayer_Controller _parent)
        {
            // A null parent means a top-level layer.
            if (_parent == null)
                return AddLayer();

            // The layer goes into the folder's own list, which is written back to _parent.layers
            // rather than to the sprite.
            var layerListController = _parent.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageLayer_Model>("GMImageLayer");

            layerModel.SpriteId = id;
            layerListController.Add(layerModel.controller);

            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in this.frames)
                {
                    frame.AddLayerImage(layerModel.id);
                }
            }

            layerModel.SetDirty(true, false);
            _parent.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageLayer_Controller AddLayer(GMImageFolderLayer_Controller _parent, int _index)
        {
            // A null parent falls back to the top-level indexed overload, with the same -1 rule.
            if (_parent == null)
                return AddLayer(_index);

            var layerListController = _parent.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageLayer_Model>("GMImageLayer");

            layerModel.SpriteId = id;

            if (_index == -1)
                _index = layerListController.Count;

            layerListController.Insert(_index, layerModel.controller);

            if (frames != null)
            {
                foreach (GMSpriteFrame_Model frame in this.frames)
                {
                    frame.AddLayerImage(layerModel.id);
                }
            }

            layerModel.SetDirty(true, false);
            _parent.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageFolderLayer_Controller AddLayerFolder()
        {
            // Folders get no per-frame images; only their leaf layers do.
            var layerListController = this.controller.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageFolderLayer_Model>("GMImageFolderLayer");

            layerModel.SpriteId = id;
            layerListController.Add(layerModel.controller);

            layerModel.SetDirty(true, false);
            this.controller.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageFolderLayer_Controller AddLayerFolder(int _index)
        {
            // A folder at an index, where -1 means append.
            var layerListController = this.controller.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageFolderLayer_Model>("GMImageFolderLayer");

            layerModel.SpriteId = id;

            if (_index == -1)
                _index = layerListController.Count;

            layerListController.Insert(_index, layerModel.controller);

            layerModel.SetDirty(true, false);
            this.controller.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageFolderLayer_Controller AddLayerFolder(GMImageFolderLayer_Controller _parent)
        {
            // A null parent means a top-level folder.
            if (_parent == null)
                return AddLayerFolder();

            var layerListController = _parent.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageFolderLayer_Model>("GMImageFolderLayer");

            layerModel.SpriteId = id;
            layerListController.Add(layerModel.controller);

            layerModel.SetDirty(true, false);
            _parent.layers = layerListController;

            return layerModel.controller;
        }

        //---------------------------------------------------------------------
        public GMImageFolderLayer_Controller AddLayerFolder(GMImageFolderLayer_Controller _parent, int _index)
        {
            // Nested folder at an index, or the top-level overload when _parent is null.
            if (_parent == null)
                return AddLayerFolder(_index);

            var layerListController = _parent.layers ?? new List<GMImageLayer_Controller>();

            var layerModel = IDE.ModelManager.CreateObject<GMImageFolderLayer_Model>("GMImageFolderLayer");

            layerModel.SpriteId = id;

            if (_index == -1)
                _index = layerListController.Count;

            layerListController.Insert(_index, layerModel.controller);

            layerModel.SetDirty(true, false);
            _parent.layers = layerListController;

            return layerModel.controller;
        }

        /// <summary>
        /// Creates a frame with a composite image of the current type and one image for each flat
        /// layer, then assigns the extended list back to controller.frames.
        /// </summary>
        public GMSpriteFrame_Controller AddFrame()
        {
            var frameListController = this.controller.frames ?? new List<GMSpriteFrame_Controller>();

            var frameModel = IDE.ModelManager.CreateObject<GMSpriteFrame_Model>("GMSpriteFrame");

            // The composite must exist before layer images are added.
            frameModel.CreateCompositeImage(this.type);
            frameModel.SpriteId = id;            
            frameListController.Add(frameModel.controller);

            // Add layers
            if (flatLayers != null)
            {
                foreach (GMImageLayer_Controller layer in flatLayers)
                {
                    // Walks flatLayers, so folders get no images.
                    frameModel.AddLayerImage(layer.id);
                }
            }

            frameModel.SetDirty(true, false);

            // The assignment goes through controller.frames, so an empty starting list is stored
            // too.
            this.controller.frames = frameListController;
            
            return frameModel.controller;
        }

        //---------------------------------------------------------------------
        public void SetSpriteOrigin(eOrigin _origin)
        {
            // Checks the m_lockOrigin field, which SpriteChanged clears briefly to force a preset.
            if (m_lockOrigin)
                return;

            //set as same. 
            switch (_origin)
            {
                default:
                    break;
                // Custom and any unlisted value fall to default and leave the coordinates
                // unchanged.
                case eOrigin.TopLeft:
                    xorigin = yorigin = 0;
                    break;
                case eOrigin.TopCentre:
                    // The centre uses integer division: width 5 gives 2, and width 64 gives 32.
                    xorigin = width / 2;
                    yorigin = 0;
                    break;
                case eOrigin.TopRight:
                    // Right and bottom use the last pixel, size - 1. For example, MiddleRight on a
                    // 64x48 sprite gives (63, 24).
                    xorigin = width - 1;
                    yorigin = 0;
                    break;
                case eOrigin.MiddleLeft:
                    xorigin = 0;
                    yorigin = height / 2;
                    break;
                case eOrigin.MiddleCentre:
                    xorigin = width / 2;
                    yorigin = height / 2;
                    break;
                case eOrigin.MiddleRight:
                    xorigin = width - 1;
                    yorigin = height / 2;
                    break;
                case eOrigin.BottomLeft:
                    xorigin = 0;
                    yorigin = height - 1;
                    break;
                case eOrigin.BottomCentre:
                    xorigin = width / 2;
                    yorigin = height - 1;
                    break;
                case eOrigin.BottomRight:
                    xorigin = width - 1;
                    yorigin = height - 1;
                    break;
            }
        }

        //---------------------------------------------------------------------
        public void UpdateSpriteOrigin()
        {
            // The inverse of SetSpriteOrigin: it compares the coordinates with the nine preset
            // positions for the current size.
            int xo = xorigin;
            int yo = yorigin;
            int xc = width - 1;
            int yc = height - 1;
            int hxc = width / 2;
            int hyc = height / 2;

            // The first match wins, which matters for tiny sizes. At width 1, left, centre and
            // right all have x = 0, so x 0 and y 0 give TopLeft.
            if (xo == 0 && yo == 0)
            {
                origin = eOrigin.TopLeft;
            }
            else if (xo == hxc && yo == 0)
            {
                origin = eOrigin.TopCentre;
            }
            else if (xo == xc && yo == 0)
            {
                origin = eOrigin.TopRight;
            }
            else if (xo == 0 && yo == hyc)
            {
                origin = eOrigin.MiddleLeft;
            }
            else if (xo == hxc && yo == hyc)
            {
                origin = eOrigin.MiddleCentre;
            }
            else if (xo == xc && yo == hyc)
            {
                origin = eOrigin.MiddleRight;
            }
            else if (xo == 0 && yo == yc)
            {
                origin = eOrigin.BottomLeft;
            }
            else if (xo == hxc && yo == yc)
            {
                origin = eOrigin.BottomCentre;
            }
            else if (xo == xc && yo == yc)
            {
                origin = eOrigin.BottomRight;
            }
            else
            {
                // Anything off the nine points is Custom. For example, (10, 5) on 64x64 is Custom,
                // while (32, 32) is MiddleCentre.
                origin = eOrigin.Custom;
            }
        }

        //---------------------------------------------------------------------
        public void ExportStateUpdated()
        {
            // Raises "sprite_export" so listeners can refresh export state.
            Throw_OnChange("sprite_export");
        }
    }
}
