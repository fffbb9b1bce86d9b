/*
 * Collects live memory and frame-rate statistics from the debugger into capped per-graph sample
 * histories and draws them as a scrollable, zoomable chart with tag markers and a hover readout.
 * The static side (BeginTracking, StatsUpdated_Static, StopTracking) owns the sample lists, the
 * tag list and the shared per-graph maxima that every point normalizes against. Each view instance
 * subscribes StatsUpdated_GUI to refresh its labels and panel width. It builds its scroll panel
 * and vertex builders once its layout is created, then renders only the visible slice of each list
 * on each client render. Mouse handlers map the cursor back to a sample index to open the tag
 * popup or pick the hovered value, which RenderGraphs and RenderGraphInformation then draw; while
 * tracking is stopped the history is null and most handlers return early.
 */
using Core.CoreOS.Localisation.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.TextEditor;
using TextureManager = SolbeTec.Graphics.TextureManager;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    public class Debugger_GraphView : GUIBase, IGadget, IDebugView
    {
        /// <summary>
        /// A SampledFps sample that also carries the individual per-frame values gathered during
        /// one tick. RenderBarGraph draws them as thin bars inside the sample's horizontal step,
        /// and GetGraphPointAtPos can pick one of them out for the hover readout.
        /// </summary>
        class GraphPointBatch : GraphPoint
        {
            public List<float> BatchValues;
            /// <summary>
            /// Scales each batch value by the reciprocal of the shared maximum for the redirected
            /// graph and clamps it to [0.001, 0.999]. For example, a maximum of 60 and a value of
            /// 30 give 0.5. A maximum of 0 turns every value into 0.001. A new list is built on
            /// every read.
            /// </summary>
            public List<float> BatchNormalized {
                get {
                    float _max = HighestValues[m_redirType];
                    float _imax = _max != 0 ? 1 / _max : 0;

                    return BatchValues.Select(_val => {
                        return MathHelper.Clamp(_max == 0 ? 0 : (_val * _imax), 0.001f, 0.999f);
                    }).ToList();
                }
            }

            /// <summary>
            /// The base constructor records _value into the maxima first, and the batch maximum
            /// below may then raise it. Enumerable.Max throws on an empty sequence, so the batch
            /// must hold at least one value.
            /// </summary>
            public GraphPointBatch(eGraph _graphType, float _value, List<float> _batchValues) : base(_graphType, _value) {
                BatchValues = _batchValues;

                float _intermediateMax = _batchValues.Max();
                // The test compares the largest batch value against the stored highest and stores
                // it. The scale therefore follows the spikes inside a tick
                // rather than the averaged sample.
                if (!HighestValues.ContainsKey(_graphType) || _intermediateMax > HighestValues[_graphType]) {
                    HighestValues[_graphType] = _intermediateMax;
                }
            }
        }

        /// <summary>
        /// One sample of one graph. Normalized divides by a static per-graph maximum that all
        /// points share. When a new peak arrives, every older point reports a smaller value on the
        /// next render, which rescales the whole chart vertically.
        /// </summary>
        class GraphPoint
        {
            /// <summary>
            /// Averages and game Fps borrow the scale of another graph so they plot against the
            /// same vertical range. A point whose graph appears here never updates the maxima or
            /// minima.
            /// </summary>
            private static IDictionary<eGraph, eGraph> HighLowRedirection = new Dictionary<eGraph, eGraph>() {
                { eGraph.MemoryAverage, eGraph.Memory },
                { eGraph.SampledFpsAverage, eGraph.SampledFps },
                { eGraph.Fps, eGraph.SampledFps }
            };

            /// <summary>
            /// Only graphs without a redirection write these entries. Normalized on a redirected
            /// point expects its target to have an entry already. StatsUpdated_Static ensures this
            /// by creating the Memory and SampledFps points before the points that redirect to them
            /// within the same tick.
            /// </summary>
            protected static IDictionary<eGraph, float> HighestValues = new Dictionary<eGraph, float>();
            protected static IDictionary<eGraph, float> LowestValues = new Dictionary<eGraph, float>();

            public readonly eGraph GraphType;
            /// <summary>
            /// The graph whose maximum this point is scaled against: the redirection target, or
            /// GraphType itself when no redirection exists.
            /// </summary>
            protected readonly eGraph m_redirType;
            public readonly float Value;

            /// <summary>
            /// Divides by the current maximum of the redirected graph and keeps the result off the
            /// exact edges. For example, a value of 50 against a maximum of 200 gives 0.25, drawn a
            /// quarter of the way up. A maximum of 0 yields the 0.001 floor.
            /// </summary>
            public float Normalized {
                get {
                    return MathHelper.Clamp(HighestValues[m_redirType] == 0 ? 0 : Value / HighestValues[m_redirType], 0.001f, 0.999f);
                }
            }

            public GraphPoint(eGraph _graphType, float _value) {
                GraphType = _graphType;
                Value = _value;

                eGraph _redirect;
                // A redirected point returns here, so it cannot widen the scale of the graph it
                // borrows.
                if (HighLowRedirection.TryGetValue(_graphType, out _redirect)) {
                    m_redirType = _redirect;
                    return;
                }

                m_redirType = _graphType;

                if (!HighestValues.ContainsKey(_graphType) || _value > HighestValues[_graphType]) {
                    HighestValues[_graphType] = _value;
                }

                if (!LowestValues.ContainsKey(_graphType) || _value < LowestValues[_graphType]) {
                    LowestValues[_graphType] = _value;
                }
            }

            /// <summary>
            /// Called from StopTracking. Starting new dictionaries lets the next session build its
            /// scale from its own samples only.
            /// </summary>
            public static void Reset() {
                HighestValues = new Dictionary<eGraph, float>();
                LowestValues = new Dictionary<eGraph, float>();
            }

            public override string ToString() {
                return "[" + GraphType.ToString() + ", " + Normalized.ToString() + "] (GraphPoint)";
            }
        }

        // ===

        private const int IGNORE_INITIAL_TICKS = 5;

        /// <summary>
        /// MouseMoveGraph compares this with a squared distance, so the popup closes once the
        /// cursor is more than 20 pixels from where it opened.
        /// </summary>
        private const int TOOLTIP_MOUSE_DISTANCE_TO_DEACTIVATE = 400;

        /// <summary>
        /// Zoom limits in DPI pixels. ZoomGraph multiplies them by DPIPixelToScreenConversion
        /// before clamping m_convertedXstep.
        /// </summary>
        private const int MIN_XSTEP = 1;
        private const int MAX_XSTEP = 32;

        /// <summary>
        /// Minimum hit tolerance for DistanceToGraphPoint. It is used when the horizontal step is
        /// narrower than this, so thin zoom levels stay clickable.
        /// </summary>
        private const int POINT_LINE_DEVIATION = 10;
        private const int MAX_LINE_DISTANCE = 20;

        /// <summary>
        /// Radius and segment count of the circle that marks the hovered point.
        /// </summary>
        private const int POINT_HIGHLIGHT_RADIUS = 2;
        private const int POINT_HIGHLIGHT_SMOOTHNESS = 16;

        /// <summary>
        /// Per-list cap. Once any list reaches it, StatsUpdated_Static drops the oldest entry of
        /// every list before appending, so the lists never exceed it.
        /// </summary>
        private const int MAX_SAMPLE_COUNT = 8192;

        /// <summary>
        /// Counts ignored ticks up to IGNORE_INITIAL_TICKS and then stays there. It is also the
        /// offset that keeps tag tick numbers counting the ignored ticks.
        /// </summary>
        private static int m_ignoreTickCount;

        /// <summary>
        /// Tick number (Item1) of the tag whose popup is open, or -1 when no popup is open.
        /// </summary>
        private int m_activeTagName = -1;

        /// <summary>
        /// Shared scratch points for hit testing. m_line is built over these two objects once, so
        /// writing their coordinates in DistanceToGraphPoint moves the line without allocating.
        /// </summary>
        private static ipoint m_pStart;
        private static ipoint m_pEnd;
        private static iline m_line;

        /// <summary>
        /// A line list rebuilt in every RenderGraphs pass. It holds the vertical marker below each
        /// drawn tag and the vertical line through the hovered point.
        /// </summary>
        private PrimitiveBuilder<VertexFormatXYC> m_lineOverlayBuffer = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.PT_LINELIST, 256, "GraphOverlay");

        private string m_hoverStr;

        private static FontTTF m_font;

        /// <summary>
        /// Graphs are drawn in this order. It can be replaced through the RenderOrder style
        /// property.
        /// </summary>
        private eGraph[] m_renderOrder = { eGraph.SampledFps, eGraph.MemoryAverage, eGraph.Memory, eGraph.SampledFpsAverage, eGraph.Fps };
        /// <summary>
        /// Hit-test order for line graphs. A later graph replaces the current pick only when it is
        /// strictly closer, so on equal distance the earlier one in this list wins.
        /// </summary>
        private eGraph[] m_processOrder = { eGraph.Fps, eGraph.Memory, eGraph.MemoryAverage, eGraph.SampledFpsAverage, eGraph.SampledFps };
        /// <summary>
        /// One builder per graph type, shared by every graph of that type. RenderGraphs ends and
        /// resets it after each graph, so graphs never mix vertices.
        /// </summary>
        private IDictionary<eGraphType, PrimitiveBuilder<VertexFormatXYC>> m_builders = new Dictionary<eGraphType, PrimitiveBuilder<VertexFormatXYC>>();

        /// <summary>
        /// Draw style per graph. Only Memory and SampledFps can be changed through style
        /// properties. Hit testing and rendering both branch on these values.
        /// </summary>
        private IDictionary<eGraph, eGraphType> m_graphTypes = new Dictionary<eGraph, eGraphType>() {
            { eGraph.Memory, eGraphType.Line },
            { eGraph.SampledFps, eGraphType.Bar },
            { eGraph.MemoryAverage, eGraphType.Line },
            { eGraph.SampledFpsAverage, eGraphType.Line },
            { eGraph.Fps, eGraphType.Line }
        };

        private ScrollPanel m_scrollparent;
        private IDictionary<eGraph, Label> m_graphLabels = new Dictionary<eGraph, Label>();

        [CSS("tooltip_color")]
        public Colour TooltipColor { get; set; }

        [CSS("tooltip_text_color")]
        public Colour TooltipTextColor { get; set; }

        /// <summary>
        /// Colours per graph. The colour style properties below read and write this dictionary
        /// directly, and labels, lines and hover markers all take their colour from it.
        /// </summary>
        private IDictionary<eGraph, Colour> m_graphColors = new Dictionary<eGraph, Colour>() {
            { eGraph.Memory, new SolbeTec.Core.Utils.Colour(0xFF00EE00) },
            { eGraph.SampledFps, new SolbeTec.Core.Utils.Colour(0x80FFFF00) },
            { eGraph.MemoryAverage, new SolbeTec.Core.Utils.Colour(0xFF40E1EC) },
            { eGraph.SampledFpsAverage, new SolbeTec.Core.Utils.Colour(0xFF4040EC) },
            { eGraph.Fps, new SolbeTec.Core.Utils.Colour(0xFFFFFF00) }
        };

        [CSS("memory_color")]
        public Colour MemoryColor {
            get {
                return m_graphColors[eGraph.Memory];
            }
            set {
                m_graphColors[eGraph.Memory] = value;
            }
        }

        [CSS("fps_color")]
        public Colour SampledFpsColor {
            get {
                return m_graphColors[eGraph.SampledFps];
            }
            set {
                m_graphColors[eGraph.SampledFps] = value;
            }
        }

        [CSS("actual_fps_color")]
        public Colour FpsColor {
            get {
                return m_graphColors[eGraph.Fps];
            }
            set {
                m_graphColors[eGraph.Fps] = value;
            }
        }

        [CSS("memory_avg_color")]
        public Colour MemoryAvgColor {
            get {
                return m_graphColors[eGraph.MemoryAverage];
            }
            set {
                m_graphColors[eGraph.MemoryAverage] = value;
            }
        }

        [CSS("fps_avg_color")]
        public Colour SampledFpsAvgColor {
            get {
                return m_graphColors[eGraph.SampledFpsAverage];
            }
            set {
                m_graphColors[eGraph.SampledFpsAverage] = value;
            }
        }

        /// <summary>
        /// The int is cast to eGraphType without a check. RenderGraphs looks up a builder by type,
        /// and builders are created only in Callback_LayoutCreated for the types in use at that
        /// moment.
        /// </summary>
        [CSS("memory_graph_type")]
        public int MemoryGraphType {
            get {
                return (int)m_graphTypes[eGraph.Memory];
            }
            set {
                m_graphTypes[eGraph.Memory] = (eGraphType)value;
            }
        }

        [CSS("fps_graph_type")]
        public int FpsGraphType {
            get {
                return (int)m_graphTypes[eGraph.SampledFps];
            }
            set {
                m_graphTypes[eGraph.SampledFps] = (eGraphType)value;
            }
        }

        /// <summary>
        /// Localisation keys for the hover text. Each key receives the formatted value as its
        /// single argument.
        /// </summary>
        private IDictionary<eGraph, string> m_graphText = new Dictionary<eGraph, string>() {
            { eGraph.Memory, "Debugger_Graph_Mem" },
            { eGraph.SampledFps, "Debugger_Graph_Fps" },
            { eGraph.MemoryAverage, "Debugger_Graph_MemAvg" },
            { eGraph.SampledFpsAverage, "Debugger_Graph_FpsAvg" },
            { eGraph.Fps, "Debugger_Graph_GameFps" }
        };

        /// <summary>
        /// Static sample history, one list per eGraph. It is null whenever tracking is stopped.
        /// Each counted tick appends exactly one point to every list, so all lists keep the same
        /// length.
        /// </summary>
        private static IDictionary<eGraph, IList<GraphPoint>> m_graphData;

        private GUIBase m_graphPanel;

        /// <summary>
        /// Item1 is the zero-based number of the stats tick on which the tags arrived, counting the
        /// ignored initial ticks. Item2 holds the tags from that tick. Entries are kept in arrival
        /// order.
        /// </summary>
        private static IList<Tuple<int, DebugTag[]>> m_tagNamesForTick;
        private TextureRef m_tagIcon;
        private string m_tagIconPath;

        /// <summary>
        /// The value is above zero while the horizontal scroll sits away from 0. UpdateGraphWidth
        /// then compensates the scroll so the view does not drift as samples are added.
        /// </summary>
        private int m_freezeScroll;
        private float m_preHorScrollValue;
        private ipoint m_tagTooltipScreenPos;

        /// <summary>
        /// The point under the cursor and the panel x where its marker line is drawn. Both are
        /// cleared when the cursor leaves the graph.
        /// </summary>
        private GraphPoint m_hoverPoint;
        private float m_hoverPointX;

        /// <summary>
        /// The screen-pixel distance between neighbouring samples. The XStep setter sets it, and
        /// ZoomGraph changes it without touching m_xStep.
        /// </summary>
        private float m_convertedXstep;
        private GUIMeasurement m_xStep;
        /// <summary>
        /// An empty array, a null value, or a length of eGraph.Count (5) or more restores the
        /// default order. Only 1 to 4 entries are kept as given. Values are cast to eGraph without
        /// validation, and RenderGraphs indexes the history and type tables with them.
        /// </summary>
        [CSS("graph_render_order")]
        public int[] RenderOrder {
            get { return m_renderOrder.Select(_g => (int)_g).ToArray(); }
            set {
                // Default
                if (value == null || value.Length == 0 || value.Length >= (int)eGraph.Count) {
                    m_renderOrder = new eGraph[] {
                        eGraph.SampledFps,
                        eGraph.Memory,
                        eGraph.SampledFpsAverage, eGraph.MemoryAverage,
                        eGraph.Fps
                    };
                    return;
                }

                m_renderOrder = value.Select(_v => (eGraph)_v).ToArray();
            }
        }

        /// <summary>
        /// A null value falls back to 6 screen pixels. Otherwise the measurement is resolved
        /// against the content width at the time of assignment, so it is not recalculated when the
        /// gadget later resizes.
        /// </summary>
        [CSS("xstep", "the horizontal pixel step between each point")]
        public GUIMeasurement XStep {
            get { return m_xStep; }
            set {
                m_xStep = value;
                if (value == null) {
                    m_convertedXstep = 6;
                    return;
                }
                m_convertedXstep = GUILayout.CalculateValue(DPIPixelToScreenConversion, value, RelativeContentRect.w, 0f, 1f);
            }
        }
        [CSS("tag_width")]
        public GUIMeasurement TagWidth { get; set; }
        [CSS("tag_height")]
        public GUIMeasurement TagHeight { get; set; }

        /// <summary>
        /// Assigning the current path does nothing. Assigning a new path disposes the previous
        /// texture before loading the replacement, so only one icon texture is held at a time.
        /// </summary>
        [CSS("tag_icon")]
        public string TagIcon {
            get { return m_tagIconPath; }
            set {
                if (m_tagIconPath == value) {
                    return;
                }

                m_tagIconPath = value;
                if (m_tagIcon != null) {
                    m_tagIcon.Dispose();
                }
                m_tagIcon = TextureManager.Load(ResolveGUIPath(value));
            }
        }

        /// <summary>
        /// Tag marker colours per tag type, chosen by GetTagColor.
        /// </summary>
        [CSS("color_user_event")]
        public Colour Colour_eTagUserEvent { get; set; }
        [CSS("color_game_event")]
        public Colour Colour_eTagGameEvent { get; set; }
        [CSS("color_graphics_event")]
        public Colour Colour_eTagGraphicsEvent { get; set; }

        private GraphView_TagPopupWindow m_tagTagPopupWindow;

        /// <summary>
        /// Enumerable.Average throws on an empty sequence, so an empty list returns 0 instead. This
        /// matters straight after BeginTracking, before the ignore ticks have passed.
        /// </summary>
        private static float SafeAverage(ICollection<GraphPoint> _list, Func<GraphPoint, float> _delegate) {
            if (_list.Count == 0) {
                return 0;
            }

            return _list.Average(_delegate);
        }

        /// <summary>
        /// Averages only the newest _samples entries. For example, with 5 points and _samples 2,
        /// Skip(3) leaves the last two. A list shorter than _samples is averaged whole.
        /// </summary>
        private static float SafeAverageSample(IList<GraphPoint> _list, int _samples, Func<GraphPoint, float> _delegate) {
            if (_list.Count == 0) {
                return 0;
            }

            return _list.Skip(Math.Max(_list.Count - _samples, 0)).Average(_delegate);
        }

        /// <summary>
        /// Subscribes the label updater and sets the default step and tooltip colours before the
        /// layout is applied. AddLayout and LayoutCreated then run Callback_LayoutCreated, which
        /// depends on those values. The font is static and is reassigned by every new instance.
        /// </summary>
        public Debugger_GraphView() {
            m_tagTagPopupWindow = new GraphView_TagPopupWindow(this);
            DebuggerManager.OnStatsUpdated.DoEveryTime(StatsUpdated_GUI);

            XStep = GUIMeasurement.DpiPixels(15);

            TooltipColor = new Colour(0x86000000);
            TooltipTextColor = Colour.White;

            StyleName = "debugger_graph_view";
            OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID(typeof(Debugger_GraphView).Name)), null);
            LayoutCreated();

            m_font = FontManager.GetFont(IDE.DefaultFont, IDE.DefaultFontSize, IDE.DefaultFontStyle, IDE.DefaultFontStyleAA, IDE.DefaultFontStyleName, true);
        }

        /// <summary>
        /// Restarts tracking from nothing. The popup is closed and replaced, the static history and
        /// maxima are discarded and recreated, the panel width shrinks to the new empty data, and
        /// every label reads 0 until the next stats arrive.
        /// </summary>
        public void Reset() {
            m_ignoreTickCount = 0;
            m_tagTagPopupWindow.Close();

            m_tagTagPopupWindow = new GraphView_TagPopupWindow(this);

            StopTracking();
            BeginTracking();

            UpdateGraphWidth();
            foreach (var _l in m_graphLabels.Values) {
                _l.LocalisationArguments = new[] { "0" };
            }
        }

        /// <summary>
        /// Creates an empty list for every graph before subscribing. This ensures
        /// StatsUpdated_Static never sees a missing key.
        /// </summary>
        public static void BeginTracking() {
            m_graphData = new Dictionary<eGraph, IList<GraphPoint>>();
            m_tagNamesForTick = new List<Tuple<int, DebugTag[]>>();

            for (int _i = 0; _i < (int)eGraph.Count; _i++) {
                m_graphData[(eGraph)_i] = new List<GraphPoint>(1024);
            }

            DebuggerManager.OnStatsUpdated.DoEveryTime(StatsUpdated_Static);
            m_ignoreTickCount = 0;

            // Get stats ASAP since there's a disconnect between the stats actually updating and the amount of time this view has been active
            StatsUpdated_Static(DebuggerManager.GetStats());
        }

        /// <summary>
        /// Drops the history and the shared scale and detaches the static handler. After this,
        /// every handler that checks m_graphData returns early until BeginTracking runs again.
        /// </summary>
        public static void StopTracking() {
            m_graphData = null;
            m_tagNamesForTick = null;

            GraphPoint.Reset();

            DebuggerManager.OnStatsUpdated.Remove(StatsUpdated_Static);
        }

        /// <summary>
        /// The first IGNORE_INITIAL_TICKS calls only count up. From the sixth call on, each call
        /// appends one Memory, SampledFps and Fps point and then the two averages derived from
        /// them. Tags are recorded on every call, ignored ones included.
        /// </summary>
        private static void StatsUpdated_Static(TargetStats _stats) {

            if (m_graphData == null) {
                return;
            }

            // Just ignore the first certain X ticks because they're probably going to look ridiculous
            if (m_ignoreTickCount >= IGNORE_INITIAL_TICKS) {
                // === Update Graph Data ===

                GraphPoint _memoryPoint = new GraphPoint(eGraph.Memory, _stats.MemUsed);
                // Creating this point can raise the shared SampledFps maximum to the largest
                // per-frame value of the tick, not only the averaged rate.
                GraphPointBatch _fpsBatchPoint = new GraphPointBatch(eGraph.SampledFps, _stats.SampledFps, _stats.FpsPerTick);

                GraphPoint _gameFps = new GraphPoint(eGraph.Fps, _stats.Fps);

                // The check runs before the append, so a full list of 8192 becomes 8191 and then
                // 8192 again.
                if (m_graphData.Values.Max(_l => _l.Count) >= MAX_SAMPLE_COUNT) {
                    /* Instead of doing calculations for graph offsets, just shift everything back by one point
                     * to make things a lot easier to handle */

                    for (int _tagIndex = 0; _tagIndex < m_tagNamesForTick.Count; _tagIndex++) {
                        // Each tag moves one tick left along with the data. For example, a tag at
                        // tick 0 is removed, and one at tick 7 becomes tick 6. The index is
                        // decremented after a removal so the following entry is not skipped.
                        Tuple<int, DebugTag[]> _tagTuple = m_tagNamesForTick[_tagIndex];
                        if (_tagTuple.Item1 - 1 < 0) {
                            m_tagNamesForTick.RemoveAt(_tagIndex--);
                            continue;
                        }

                        m_tagNamesForTick[_tagIndex] = new Tuple<int, DebugTag[]>(_tagTuple.Item1 - 1, _tagTuple.Item2);
                    }

                    // We don't want to mess with anything above Count
                    foreach (eGraph _id in Enum.GetValues(typeof(eGraph))) {
                        // Enum.GetValues returns the members in value order, so Count comes last
                        // and every real graph has been trimmed before the loop stops.
                        if (_id == eGraph.Count) {
                            break;
                        }

                        m_graphData[_id].RemoveAt(0);
                    }
                }

                // Adds the stats to the buffers
                m_graphData[eGraph.Memory].Add(_memoryPoint);
                m_graphData[eGraph.SampledFps].Add(_fpsBatchPoint);
                m_graphData[eGraph.Fps].Add(_gameFps);

                // The memory average covers the whole history. The sampled FPS average covers only
                // the last two samples, so it follows recent changes closely. Both are created
                // after the points they read, which keeps their redirected maxima in place.
                GraphPoint _rollingMemAvg = new GraphPoint(eGraph.MemoryAverage, SafeAverage(m_graphData[eGraph.Memory], _p => _p.Value));
                GraphPoint _rollingFpsAvg = new GraphPoint(eGraph.SampledFpsAverage, SafeAverageSample(m_graphData[eGraph.SampledFps], 2, _p => _p.Value));
                
                m_graphData[eGraph.MemoryAverage].Add(_rollingMemAvg);
                m_graphData[eGraph.SampledFpsAverage].Add(_rollingFpsAvg);

            }
            // Increment just once
            else {
                // The counter stops at IGNORE_INITIAL_TICKS, so it is a fixed offset from here on.
                m_ignoreTickCount++;
            }

            // Initial ticks might send weird tags + we want these to get removed as points shift back
            if (_stats.TagNames != null && _stats.TagNames.Length != 0) {
                // Account for ignore ticks
                int _ignoreMod = m_ignoreTickCount - 1;
                // Caps the tag list in the same way as the sample lists. The ignore offset is
                // counted so the limit matches the tick numbering.
                if (m_tagNamesForTick.Count + _ignoreMod >= MAX_SAMPLE_COUNT) {
                    m_tagNamesForTick.RemoveAt(0);
                }

                // Tick number equals the number of stored samples plus the ignore offset. During
                // the ignored ticks it counts 0 to 4. On the sixth call the memory list holds 1
                // point and the offset is 4, giving tick 5.
                m_tagNamesForTick.Add(new Tuple<int, DebugTag[]>(m_graphData[eGraph.Memory].Count + _ignoreMod, _stats.TagNames));
            }
        }

        /// <summary>
        /// Runs once the layout exists. It finds the scroll panel, hooks all mouse and scroll
        /// handlers to it, adds the graph panel as its scrolled child, styles the labels, creates
        /// builders for the graph types in use, and attaches the render callbacks.
        /// </summary>
        private void Callback_LayoutCreated() {
            GUIBase _graphHelp = FindGadget("graph_help");
            if (_graphHelp != null) {
                _graphHelp.ToolTipLocalisationCaption = (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac) ? "Debugger_Graph_Help_Mac" : "Debugger_Graph_Help";
            }

            m_scrollparent = FindGadget<ScrollPanel>("scrollparent");
            // The wheel only zooms while the pan zoom hotkey is held. Otherwise ZoomGraph returns
            // false and the panel handles the wheel itself.
            m_scrollparent.OnMouseWheel.DoEveryTime(ZoomGraph);
            m_scrollparent.ScrollPanelFlags = eScrollPanelFlags.SPF_RightAlignData | eScrollPanelFlags.SPF_ENABLE_HORIZ | eScrollPanelFlags.SPF_ENABLE_MOUSEDRAG;
            m_scrollparent.OnMouseOver.DoEveryTime(MouseOverGraph);
            m_scrollparent.OnMouseMove.DoEveryTime(MouseMoveGraph);
            m_scrollparent.OnLeave.DoEveryTime(MouseLeaveGraph);
            m_scrollparent.OnScroll.DoEveryTime(ScrollParent_Scroll);

            // The graph panel's width follows the sample count through UpdateGraphWidth. It does
            // not handle mouse events, so hovering and dragging reach the scroll panel.
            m_graphPanel = new GUIBase();
            m_graphPanel.Width = GUIMeasurement.NativePixels(0);
            m_graphPanel.Right = GUIMeasurement.DpiPixels(1);
            m_graphPanel.Top = GUIMeasurement.DpiPixels(1);
            m_graphPanel.Bottom = GUIMeasurement.DpiPixels(1);
            m_graphPanel.HandleMouseEvents = false;

            m_scrollparent.AddChildGadget(m_graphPanel);

            foreach (eGraph _g in m_renderOrder) {
                // == Label ==
                Label _label = FindGadget<Label>("label_" + _g.ToString());
                if (_label != null) {
                    m_graphLabels[_g] = _label;
                    // Labels copy the graph colour with full alpha, so a translucent graph colour
                    // still gives readable text.
                    _label.ContentColour = new Colour(m_graphColors[_g]) { alphaf = 1.0f };
                    _label.LocalisationArguments = new[] { "0" };
                }

                // == Builders ==
                ePrimType _ePrimType = ePrimType.PT_LINELIST;
                // Line graphs emit two vertices per segment, so they use a line list. Bars emit
                // six vertices per bar, two triangles, so they use a triangle list.
                eGraphType _graphType = m_graphTypes[_g];
                switch (_graphType) {
                    case eGraphType.Line:
                        _ePrimType = ePrimType.PT_LINELIST;
                        break;

                    case eGraphType.Bar:
                        _ePrimType = ePrimType.PT_TRILIST;
                        break;
                    default:
                        break;
                }

                // Builders are keyed by type, so graphs sharing a type reuse a single buffer.
                if (!m_builders.ContainsKey(_graphType)) {
                    m_builders[_graphType] = new PrimitiveBuilder<VertexFormatXYC>(_ePrimType, 512 * 3, "Debugger Graph View");
                }
            }

            // The graphs render inside the scrolled panel. The hover tooltip renders after the
            // scroll panel, so it stays at a fixed spot while scrolling.
            m_graphPanel.OnClientRender.DoEveryTime(RenderGraphs);
            m_scrollparent.OnPostRender.DoEveryTime(RenderGraphInformation);
            // Fills the labels and width straight away instead of waiting for the next stats tick.
            StatsUpdated_GUI(DebuggerManager.GetStats());
        }

        /// <summary>
        /// Counts only transitions. Leaving 0 increments the counter and returning to 0 decrements
        /// it, so repeated scrolling at a non-zero value leaves m_freezeScroll unchanged.
        /// </summary>
        private void ScrollParent_Scroll(eGUIDirection _scrolldirection, float _scrollvalue) {
            if (_scrolldirection == eGUIDirection.Horizontal) {
                if (m_preHorScrollValue == 0 && _scrollvalue != 0) {
                    m_freezeScroll++;
                }
                else if (m_preHorScrollValue != 0 && _scrollvalue == 0) {
                    m_freezeScroll--;
                }

                m_preHorScrollValue = _scrollvalue;
            }
        }

        /// <summary>
        /// Refreshes panel width and label values on each stats tick. The two average labels are
        /// computed over the whole stored history, unlike the SampledFpsAverage graph, which uses
        /// only the last two samples.
        /// </summary>
        private void StatsUpdated_GUI(TargetStats _stats) {
            if (m_graphData == null) {
                return;
            }

            UpdateGraphWidth();

            if (m_graphLabels.ContainsKey(eGraph.Memory)) {
                m_graphLabels[eGraph.Memory].LocalisationArguments = new[] {
                    DebuggerHelpers.PrettyBytes(_stats.MemUsed, 2) + " MB"
                };
            }

            if (m_graphLabels.ContainsKey(eGraph.SampledFps)) {
                m_graphLabels[eGraph.SampledFps].LocalisationArguments = new[] {
                   _stats.SampledFps.ToString("0")
                };
            }

            if (m_graphLabels.ContainsKey(eGraph.MemoryAverage)) {
                m_graphLabels[eGraph.MemoryAverage].LocalisationArguments = new[] {
                    DebuggerHelpers.PrettyBytes(SafeAverage(m_graphData[eGraph.Memory], _p => _p.Value), 2) + " MB"
                };
            }

            if (m_graphLabels.ContainsKey(eGraph.SampledFpsAverage)) {
                m_graphLabels[eGraph.SampledFpsAverage].LocalisationArguments = new[] {
                    SafeAverage(m_graphData[eGraph.SampledFps], _p => _p.Value).ToString("0")
                };
            }
        }

        /// <summary>
        /// The width is the longest list times the step. For example, 100 samples at 15 pixels
        /// gives 1500 pixels. With no panel or no data, the width is cleared so layout falls back
        /// to its default.
        /// </summary>
        private void UpdateGraphWidth() {
            if (m_graphPanel == null || m_graphData == null) {
                if (m_graphPanel != null) {
                    m_graphPanel.Width = null;
                }

                return;
            }

            m_graphPanel.RequireRender = true;
            float _max = m_graphData.Values.Max(_l => _l.Count);
            float _newSize = _max * m_convertedXstep;
            m_graphPanel.Width = new GUIMeasurement(_newSize, eGUIMeasurementMode.PIXELS);

            // Runs after the next layout pass so the new width is already applied. The scroll
            // handler is detached during the programmatic scroll, so the adjustment cannot change
            // the freeze counter.
            m_scrollparent.OnLayoutUpdate.DoOnce((_upd, _rect, _clip) => {
                if (m_freezeScroll > 0) {
                    m_scrollparent.OnScroll.Remove(ScrollParent_Scroll);
                    // The added term is (max - 1) * step - max * step, which is minus one step.
                    // With a 15-pixel step the scroll value drops by 15, so the visible samples
                    // stay put while the user has scrolled away.
                    m_scrollparent.Scroll(eGUIDirection.Horizontal, m_scrollparent.HorizontalScrollValue + ((_max - 1) * m_convertedXstep - _newSize));
                    m_scrollparent.OnScroll.DoEveryTime(ScrollParent_Scroll);
                    RequireRender = true;
                }
            });
        }

        /// <summary>
        /// Translates the cursor into graph panel space. It first tests the tag markers, opening
        /// the popup and returning on a hit. Otherwise it looks for the nearest graph point and
        /// builds its localised hover text.
        /// </summary>
        private void MouseOverGraph(float _mousex, float _mousey, eMouseButtons _buttons) {
            if (m_graphData == null) {
                return;
            }

            // Converts the cursor first into the scroll panel's child space, which includes the
            // scroll offset, and then to the graph panel origin. The positions then match the x =
            // (index + 1) * step layout that RenderGraphs uses.
            m_scrollparent.Layout.ConvertRelativePositionToChildSpace(_mousex, _mousey, out _mousex, out _mousey);
            m_graphPanel.Layout.ConvertRelativePositionToGadgetOrigin(_mousex, _mousey, out _mousex, out _mousey);

            point _mousePoint = new point(_mousex, _mousey);

            // Check the icon hover first also its easier to handle the fact we immediately return
            {
                float _scale = DPIPixelToScreenConversion;
                // Tag sizes are resolved the same way as in RenderGraphs, so the hit area matches
                // the drawn marker.
                float _tagWidth = GUILayout.CalculateValue(_scale, TagWidth, 0f, RelativeContentRect.w, 1);
                float _tagHeight = GUILayout.CalculateValue(_scale, TagHeight, 0f, RelativeContentRect.h, 1);

                // Loop over tags
                foreach (Tuple<int, DebugTag[]> _tag in m_tagNamesForTick) {
                    // The marker is centred on (tick + 1) * step and runs from the top edge down
                    // by the tag height.
                    rect _tagRect = new rect(m_convertedXstep * (_tag.Item1 + 1) - _tagWidth / 2, 0, _tagWidth, _tagHeight, true);
                    if (!_tagRect.Contains(_mousePoint)) {
                        continue;
                    }

                    ActivateTagToolTip(_tag);
                    // The popup's opening screen position is kept so MouseMoveGraph can measure
                    // how far the cursor has moved away from it.
                    m_tagTooltipScreenPos = new ipoint(WindowManager.MouseX, WindowManager.MouseY);
                    return;
                }
            }

            // === Do Actual Graph PointCollision Detection ===
            GraphPoint _cachePoint = m_hoverPoint;
            // GetGraphPointAtPos sets m_hoverPoint to null before searching. On a miss,
            // m_hoverPoint is null, and the else branch compares it with the previous pick.
            if (GetGraphPointAtPos(_mousePoint.x, _mousePoint.y, out m_hoverPoint, out m_hoverPointX)) {
                RequireRender = true;

                switch (m_hoverPoint.GraphType) {
                    case eGraph.Memory:
                    case eGraph.MemoryAverage:
                        m_hoverStr = DebuggerHelpers.PrettyBytes(m_hoverPoint.Value, 2) + " MB";
                        break;

                    case eGraph.SampledFps:
                    case eGraph.SampledFpsAverage:
                    case eGraph.Fps:
                        m_hoverStr = m_hoverPoint.Value.ToString("0");
                        break;

                    default:
                        m_hoverStr = m_hoverPoint.Value.ToString(ms_floatingpointFormat);
                        break;
                }

                // Wraps the formatted value in the localised caption for the hovered graph.
                m_hoverStr = Language.GetString(m_graphText[m_hoverPoint.GraphType], new object[] { m_hoverStr });
            }
            else {
                // A redraw is requested only when a highlight was shown before. This avoids
                // repainting on every move over empty space.
                RequireRender = m_hoverPoint != _cachePoint;

                m_hoverStr = null;
            }
        }

        /// <summary>
        /// Acts only while a tag popup is open and no button is held. The popup stays open while
        /// the cursor is still, inside the popup, or within 20 pixels of where it opened.
        /// </summary>
        private void MouseMoveGraph(float _mousex, float _mousey, eMouseButtons _buttons) {
            if (_buttons != eMouseButtons.kMouseButtonNone || m_activeTagName == -1) {
                return;
            }

            if (m_tagTooltipScreenPos == null) {
                DeactivateTagToolTip();
                return;
            }

            point _mousePoint = new point(WindowManager.MouseX, WindowManager.MouseY);
            if ((point)m_tagTooltipScreenPos == _mousePoint) {
                return;
            }

            if (m_tagTagPopupWindow.AbsoluteMouseInputRect.Contains(_mousePoint)) {
                return;
            }

            if ((_mousePoint).DistanceSquared((point)m_tagTooltipScreenPos) > TOOLTIP_MOUSE_DISTANCE_TO_DEACTIVATE) {
                DeactivateTagToolTip();
                return;
            }
        }

        /// <summary>
        /// Clears the hover state, redrawing only when a highlight was visible.
        /// </summary>
        private void MouseLeaveGraph(float _mousex, float _mousey, eMouseButtons _buttons) {
            if (m_hoverPoint != null) {
                RequireRender = true;
            }
            m_hoverPoint = null;
            m_hoverStr = null;
        }

        /// <summary>
        /// Hovering the same tag again does nothing, so the popup is not rebuilt on every
        /// mouse-over event. A different tag closes the old popup first.
        /// </summary>
        private void ActivateTagToolTip(Tuple<int, DebugTag[]> _tagPair) {
            if (m_activeTagName == _tagPair.Item1) {
                return;
            }

            DeactivateTagToolTip();

            m_activeTagName = _tagPair.Item1;
            m_tagTagPopupWindow.SetTags(m_activeTagName, _tagPair.Item2);
            float _tagHeight = GUILayout.CalculateValue(DPIPixelToScreenConversion, TagHeight, 0f, m_graphPanel.RelativeContentRect.h, 1);
            // The popup opens below the cursor by one tag height, so it does not cover the marker
            // being hovered.
            m_tagTagPopupWindow.ActivateAt(new point(WindowManager.MouseX, WindowManager.MouseY + _tagHeight));
        }

        /// <summary>
        /// Also clears the stored screen position. MouseMoveGraph treats a null position as a
        /// reason to close.
        /// </summary>
        private void DeactivateTagToolTip() {
            if (m_activeTagName == -1) {
                return;
            }

            m_tagTagPopupWindow.DeactivatePopup();
            m_activeTagName = -1;
            m_tagTooltipScreenPos = null;
        }

        /// <summary>
        /// Finds the graph point nearest the cursor. Line graphs are tested first, against the
        /// segment starting at the nearer sample. If none is hit, it falls back to the individual
        /// per-frame value of the SampledFps bar under the cursor. _pointX is the panel x where the
        /// hover marker is drawn.
        /// </summary>
        private bool GetGraphPointAtPos(float _mousex, float _mousey, out GraphPoint _point, out float _pointX) {
            // Cache rather than creating lots of garbage
            if (m_line == null) {
                m_pStart = new ipoint();
                m_pEnd = new ipoint();
                m_line = new iline(m_pStart, m_pEnd);
            }

            _pointX = 0;
            _point = null;

            float _graphHeight = m_graphPanel.RelativeContentRect.h;
            // Point k is drawn at (k + 1) * step, so subtracting one step puts sample k at x = k *
            // step. A cursor left of the first sample matches nothing.
            _mousex -= m_convertedXstep;
            if (_mousex < 0) {
                return false;
            }
            float _mouseXStepped = _mousex / m_convertedXstep;
            int _mouseStepInt = (int)_mouseXStepped;
            ipoint _checkPoint = new ipoint(_mousex, _mousey);

            float _pointDist = float.MaxValue;

            // Check above/below
            int _current = _mouseStepInt;
            int _next = _mouseStepInt + 1;
            // Picks the nearer sample as the segment start. With a 10-pixel step, a shifted x of
            // 37 gives 3.7, so the segment is 4 to 5. At 3.4 the segment stays 3 to 4.
            if (_mouseXStepped - _mouseStepInt > 0.5f) {
                _current = _next;
                _next++;
            }

            ipoint _graphInfo = new ipoint(m_convertedXstep * _current, _graphHeight);
            // Uses the unshifted panel x of sample _current. For example, with a 10-pixel step and
            // _current 4, x is 5 * 10 = 50, the same value RenderGraphs uses.
            _pointX = m_convertedXstep * _next;
            foreach (eGraph _g in m_processOrder) {
                eGraphType _type = m_graphTypes[_g];
                if (_type != eGraphType.Line) {
                    continue;
                }

                IList<GraphPoint> _gData = m_graphData[_g];
                float _checkDist;
                // Segments beyond the data are skipped, as are misses and hits no closer than the
                // best found so far.
                if (_next >= _gData.Count || _current >= _gData.Count || !DistanceToGraphPoint(_checkPoint, _graphInfo, _type, _gData[_current], _gData[_next], out _checkDist) || _checkDist >= _pointDist) {
                    continue;
                }

                _pointDist = _checkDist;
                _point = _gData[_current];
            }

            if (_point != null) {
                return true;
            }

            // The bar for sample k spans the same step as the shifted cursor, so the truncated
            // index selects it without rounding.
            IList<GraphPoint> _sampleFpsData = m_graphData[eGraph.SampledFps];
            if (_mouseStepInt < _sampleFpsData.Count) {
                GraphPointBatch _batchPoint = _sampleFpsData[_mouseStepInt] as GraphPointBatch;

                // The fractional position inside the step picks the per-frame value. For example,
                // a fraction of 0.5 over 8 values gives index 4. The fraction is below 1, so the
                // index stays under the count.
                int _batchStep = (int)((_mouseXStepped - _mouseStepInt) * _batchPoint.BatchValues.Count);
                if (_batchStep >= 0 && _batchStep <= _batchPoint.BatchValues.Count) {
                    // A temporary point lets the hover text and marker use one value from the
                    // batch. Its value is at most the batch maximum recorded when the batch was
                    // created.
                    _point = new GraphPoint(eGraph.SampledFps, _batchPoint.BatchValues[_batchStep]);

                    float _batchDistInt = (float)_batchStep / _batchPoint.BatchValues.Count;
                    // The marker sits at the start of that value's slice. For example, index 4 of
                    // 8 in sample 3 with a 10-pixel step gives (0.5 + 3 + 1) * 10 = 45.
                    _pointX = ((_batchDistInt) + _mouseStepInt + 1) * m_convertedXstep;
                }
            }

            return _point != null;
        }

        /// <summary>
        /// Rebuilds the shared scratch line in shifted panel space and measures the cursor's
        /// distance to it. The y axis is inverted: a height of 200 and a normalized value of 0.25
        /// give y = 150. Bars become a vertical line at the sample, and line graphs become the
        /// segment to the next sample.
        /// </summary>
        private bool DistanceToGraphPoint(ipoint _checkPoint, ipoint _graphXAndHeight, eGraphType _graph, GraphPoint _current, GraphPoint _next, out float _dist) {
            if (_graph == eGraphType.Bar) {
                m_pStart.x = _graphXAndHeight.x;
                m_pStart.y = (int)(_graphXAndHeight.y - _graphXAndHeight.y * _current.Normalized);
                m_pEnd.x = _graphXAndHeight.x;
                m_pEnd.y = _graphXAndHeight.y;
            }
            else {
                m_pStart.x = _graphXAndHeight.x;
                m_pStart.y = (int)(_graphXAndHeight.y - _graphXAndHeight.y * _current.Normalized);
                m_pEnd.x = (int)(_graphXAndHeight.x + m_convertedXstep);
                m_pEnd.y = (int)(_graphXAndHeight.y - _graphXAndHeight.y * _next.Normalized);
            }

            m_line.Calculate();

            // The accepted distance is the wider of the step and POINT_LINE_DEVIATION. With a
            // 6-pixel step, anything within 10 pixels counts as a hit.
            return m_line.IntersectsWith(_checkPoint, out _dist, m_convertedXstep < POINT_LINE_DEVIATION ? POINT_LINE_DEVIATION : m_convertedXstep);
        }

        /// <summary>
        /// Each wheel notch changes the step by a quarter of the delta, clamped to 1 to 32 DPI
        /// pixels. Returning true marks the wheel event as consumed, so the panel does not also
        /// scroll.
        /// </summary>
        private bool ZoomGraph(float _wheeldelta, float _wheelvalue, float _wheelDeltaX, float _wheelValueX, eMouseButtons _buttons) {
            if (Hotkey.IsPressed("Pan Area Zoom")) {
                m_convertedXstep += _wheeldelta * 0.25f;
                if (m_convertedXstep < MIN_XSTEP * DPIPixelToScreenConversion) {
                    m_convertedXstep = MIN_XSTEP * DPIPixelToScreenConversion;
                }

                if (m_convertedXstep > MAX_XSTEP * DPIPixelToScreenConversion) {
                    m_convertedXstep = MAX_XSTEP * DPIPixelToScreenConversion;
                }

                UpdateGraphWidth();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws only the samples inside the visible window. Each graph goes through its type's
        /// builder, then the tag markers, their guide lines and the hover line and circle go
        /// through the overlay buffer.
        /// </summary>
        private void RenderGraphs(TimeSpan _deltatime, rect _contentarea) {

            if (m_graphData == null) {
                return;
            }

            m_lineOverlayBuffer.Reset();

            rect _graphRect = new rect(_contentarea.x, _contentarea.y, _contentarea.w, _contentarea.h, true);
            rect _viewRect = m_scrollparent.RelativeContentRect;

            // Each step is m_xStep so we can only view the window's width divided by m_xStep.
            int _viewWindow = (int)((_viewRect.w) / m_convertedXstep) + 1;
            // We always have to start one behind in the loop for line calculation purposes;
            int _searchStart = Math.Max((int)((_graphRect.w - _viewRect.w + m_scrollparent.HorizontalScrollValue) / m_convertedXstep) - 1, 0);
            // For example, with a 1500-pixel graph, a 300-pixel view, scroll 0 and a 15-pixel
            // step: the start is 1200 / 15 - 1 = 79, the window is 300 / 15 + 1 = 21, and the end
            // is 101.
            int _searchEnd = _searchStart + _viewWindow + 1;

            foreach (eGraph _g in m_renderOrder) {
                IList<GraphPoint> _gData = m_graphData[_g];
                eGraphType _graphType = m_graphTypes[_g];
                PrimitiveBuilder<VertexFormatXYC> _builder = m_builders[_graphType];
                Colour _col = m_graphColors[_g];

                // The first segment begins at the x of sample _searchStart, because each sample k
                // sits at (k + 1) * step.
                float _curX = ((_searchStart + 1) * m_convertedXstep);
                float _yPos = _graphRect.h;

                switch (_graphType) {
                    case eGraphType.Line:
                    default: {
                            // Each segment joins the previous sample to the current one, so the
                            // loop starts one past _searchStart.
                            for (int _index = _searchStart + 1; _index < Math.Min(_searchEnd, _gData.Count); _index++) {
                                GraphPoint _prePoint = _gData[_index - 1];
                                GraphPoint _curPoint = _gData[_index];

                                RenderLineGraph(_builder, ref _curX, _yPos, _col, m_convertedXstep, _prePoint.Normalized, _curPoint.Normalized);
                            }
                        }
                        break;

                    case eGraphType.Bar: {
                            // Bars need no predecessor, so they start at _searchStart itself and
                            // share the same starting x.
                            for (int _index = _searchStart; _index < Math.Min(_searchEnd, _gData.Count); _index++) {
                                GraphPointBatch _batchPoint = _gData[_index] as GraphPointBatch;
                                RenderBarGraph(_builder, ref _curX, _yPos, _col, m_convertedXstep, _batchPoint);
                            }
                        }
                        break;
                }

                // Submits this graph's vertices and empties the shared builder for the next graph
                // of the same type.
                _builder.End();
                _builder.Reset();
            }

            float _scale = DPIPixelToScreenConversion;
            float _tagWidth = GUILayout.CalculateValue(_scale, TagWidth, 0f, _contentarea.w, 1);
            float _tagHeight = GUILayout.CalculateValue(_scale, TagHeight, 0f, _contentarea.h, 1);


            if (m_tagNamesForTick.Count > 0) {
                // Starting far to the left guarantees the first tag is drawn. Later tags within
                // three quarters of a tag width of the last drawn one are skipped, so crowded
                // markers do not overlap.
                int _lastX = -100;
                float _maxStepDist = _tagWidth * 0.75f;
                foreach (Tuple<int, DebugTag[]> _p in m_tagNamesForTick) {
                    int _x = (int)(m_convertedXstep * (_p.Item1 + 1));
                    if (_x - _lastX <= _maxStepDist) {
                        continue;
                    }

                    // The marker is coloured by the first tag of the tick. Ticks are stored only
                    // when they carry at least one tag.
                    Colour _col = GetTagColor(_p.Item2[0]);

                    int _halfTagWidth = (int)(_tagWidth / 2);
                    int _realX = _x - _halfTagWidth;

                    if (m_tagIcon != null) {
                        Scene.DrawTexturedQuadRegion(m_tagIcon, new rect(_realX, 0, _tagWidth, _tagHeight, true), new rect(0, 0, m_tagIcon.width, m_tagIcon.height, false), _col);
                    } else {
                        Scene.DrawQuad(_realX, 0f, _tagWidth, _tagHeight, _col);
                    }

                    // A vertical guide from the bottom of the marker down to the bottom of the
                    // graph.
                    m_lineOverlayBuffer.AddXYC(_x, _tagHeight, _col);
                    m_lineOverlayBuffer.AddXYC(_x, _contentarea.h, _col);

                    _lastX = _x;
                }
            }

            if(m_hoverPoint != null) {
                // If a tag marker sits on the hovered sample's tick, the hover line starts below
                // the marker instead of over it.
                float _realPoint = m_tagNamesForTick.Any(_t => _t.Item1 == (int)(m_hoverPointX / m_convertedXstep) - 1) ? _tagHeight : 0;
                float _tagY = _contentarea.h - (_contentarea.h * m_hoverPoint.Normalized);

                Colour _lineColour = m_graphColors[m_hoverPoint.GraphType];
                m_lineOverlayBuffer.AddXYC(m_hoverPointX, _realPoint, _lineColour);
                m_lineOverlayBuffer.AddXYC(m_hoverPointX, _contentarea.h, _lineColour);

                Scene.DrawEllipse(m_hoverPointX, _tagY,
                    POINT_HIGHLIGHT_RADIUS, POINT_HIGHLIGHT_RADIUS, POINT_HIGHLIGHT_SMOOTHNESS,
                    _lineColour);
            }
            m_lineOverlayBuffer.End();
        }

        /// <summary>
        /// Draws the hover text in a padded box near the top-right of the scroll panel. This runs
        /// after the panel renders, so the box is not scrolled.
        /// </summary>
        private void RenderGraphInformation(TimeSpan _deltatime, rect _contentarea) {
            if (m_hoverPoint == null) {
                return;
            }

            FontTTFforDPI _font = m_font.FontForCurrentDPI();

            float _toolTipHeight = _font.FontHeight + 4;
            float _toolTipWidth = _font.GetWidth(m_hoverStr) + 4;
            // Measures the text with the DPI-specific font so the box fits. Four pixels are kept
            // from the right edge.
            float _toolTipX = _contentarea.w - _toolTipWidth - 4;
            float _toolTipY = _contentarea.y + 4;

            Scene.DrawQuad(_toolTipX, _toolTipY, _toolTipWidth + 4, _toolTipHeight + 4, TooltipColor);
            TextRenderer.DrawText(m_hoverStr, _toolTipX + 4, _toolTipY + 4, _font, eFontAlign.fnAlignTop, eFontAlign.fnAlignLeft, TooltipTextColor);
        }

        // ===
        // === Line Chart Drawing ===
        // ===
        private static void RenderLineGraph(PrimitiveBuilder<VertexFormatXYC> _b, ref float x, float y, Colour col, float x_step, float _pre, float _cur) {
            // Adds one segment, from the previous value at x to the current value one step right,
            // and advances x for the next call.
            _b.AddXYC(x, y - y * _pre, col);
            x += x_step;
            _b.AddXYC(x, y - y * _cur, col);
        }

        /// <summary>
        /// Draws one tick's per-frame values as adjacent bars filling a single step. A null batch
        /// only advances x, so later samples stay aligned.
        /// </summary>
        private static void RenderBarGraph(PrimitiveBuilder<VertexFormatXYC> _b, ref float _x, float _y0, Colour col, float _x_step, GraphPointBatch _batch) {
            if (_batch == null) {
                _x += _x_step;
                return;
            }

            List<float> _bVal = _batch.BatchNormalized;
            float _curX = _x;
            
            // Thins the values to about one per pixel of step. For example, 60 values in a
            // 15-pixel step give every 4th value, 15 bars, each 1 pixel wide. In a 64-pixel step
            // all 60 are drawn, each about 1.07 pixels wide.
            int _batchStep = Math.Max((int)(_bVal.Count / _x_step), 1);
            int _batchAmount = (int)Math.Ceiling((float)_bVal.Count / _batchStep);

            float _x_batchstep = _x_step / _batchAmount;

            for (int _index = 0; _index < _bVal.Count; _index += _batchStep) {
                float _batchValue = _bVal[_index];

                float _batchY = _y0 - _y0 * _batchValue;
                float _nextX = _curX + _x_batchstep;

                // Two triangles per bar: top-left, bottom-left and top-right, then top-right,
                // bottom-left and bottom-right, matching the triangle-list builder.
                _b.AddXYC(_curX, _batchY, col);
                _b.AddXYC(_curX, _y0, col);

                _b.AddXYC(_nextX, _batchY, col);
                _b.AddXYC(_nextX, _batchY, col);

                _b.AddXYC(_curX, _y0, col);
                _b.AddXYC(_nextX, _y0, col);

                _curX = _nextX;
            }

            _x = _x + _x_step;
        }

        /// <summary>
        /// Produces a filled area between two samples as two triangles reaching down to the
        /// baseline, in the same vertex layout a triangle-list builder expects.
        /// </summary>
        private static void RenderTriGraph(PrimitiveBuilder<VertexFormatXYC> _b, ref float x, float y, Colour col, float x_step, float _pre, float _cur) {
            // Pre style
            _b.AddXYC(x, y - y * _pre, col);
            _b.AddXYC(x, y, col);
            x += x_step;
            _b.AddXYC(x, y - y * _cur, col);
            _b.AddXYC(x, y - y * _cur, col);
            _b.AddXYC(x - x_step, y, col);
            _b.AddXYC(x, y, col);
        }

        /// <summary>
        /// Unknown tag types fall back to white, so every tag gets a visible marker.
        /// </summary>
        public Colour GetTagColor(DebugTag _tag) {

            switch (_tag.Type) {
                case eTagNameType.eTagUserEvent:
                    return Colour_eTagUserEvent;
                case eTagNameType.eTagGameEvent:
                    return Colour_eTagGameEvent;
                case eTagNameType.eTagGraphicsEvent:
                    return Colour_eTagGraphicsEvent;
                default:
                    return Colour.White;
            }
        }

        /// <summary>
        /// Releases the GPU buffers, the popup and the icon, and detaches the per-instance stats
        /// handler. The static history and its handler stay registered until StopTracking is
        /// called.
        /// </summary>
        public override void Destroy() {
            m_lineOverlayBuffer.Free();

            m_tagTagPopupWindow.Destroy();
            if (m_tagIcon != null) {
                m_tagIcon.Dispose();
            }

            foreach (KeyValuePair<eGraphType, PrimitiveBuilder<VertexFormatXYC>> _p in m_builders) {
                _p.Value.Free();
            }

            DebuggerManager.OnStatsUpdated.Remove(StatsUpdated_GUI);

            base.Destroy();
        }

        #region IGadget

        /// <summary>
        /// Loading, layout and saving go through the shared LayoutManager helpers. These read and
        /// write the CSS-attributed properties of this gadget.
        /// </summary>
        public void Load(XmlElement _node) {
            LayoutManager.BasicLoad<Debugger_GraphView>(this, _node);
        }

        public void AddLayout(XmlElement _node, LayoutInstanceID _instance) {
            LayoutManager.BasicAddLayout<Debugger_GraphView>(this, _node, _instance);
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument) {
            return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
        }

        #endregion

        /// <summary>
        /// Value order matters. BeginTracking loops up to Count, the trimming loop stops at it, and
        /// RenderOrder uses it as a length limit. Count is a sentinel, not a graph.
        /// </summary>
        private enum eGraph : byte
        {
            SampledFps,
            Memory,
            SampledFpsAverage,
            MemoryAverage,
            Fps,
            Count
        }

        /// <summary>
        /// Decides the primitive type used for drawing, whether hit testing treats the graph as a
        /// line, and which builder the graph shares.
        /// </summary>
        private enum eGraphType
        {
            Line,
            Bar
        }
    }
}
