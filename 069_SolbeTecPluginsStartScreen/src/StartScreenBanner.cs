/*
 * Shows a horizontally scrolling, wrapping strip of banner images, with a fade between the
 * outgoing and the incoming slide. AddSlide appends an image, a link and an optional button,
 * counting textures that are still loading. Start runs once that count is zero: it registers Tick
 * on the window manager's process event and selects slide 0 after the next layout. LayoutUpdated
 * sizes each slide to the content height, and Tick switches between a pause of SlideFrameTimeMs
 * and a scroll of m_slideoffset toward the next slide. RenderClient draws outward from the current
 * slide in both directions, and a click opens the link of the slide under the mouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;

using Newtonsoft.Json;

using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;

namespace SolbeTec.Plugins.StartScreen
{
    public sealed class StartScreenBanner : ScrollPanel
    {
        /// <summary>
        /// Slides that are not fading are drawn at this opacity, and fading slides never drop below
        /// it.
        /// </summary>
        private const float MIN_ALPHA = 0.5f;
        /// <summary>
        /// Alpha gained per millisecond; a full fade from 0 to 1 takes about 1667 ms, and the
        /// scroll step uses ten times this rate.
        /// </summary>
        private const float FADE_SPEED = 0.0006f;

        /// <summary>
        /// Only non-null buttons from AddSlide are kept, so a button's index matches its slide only
        /// when every slide was added with one.
        /// </summary>
        private readonly List<StartScreenSlideButton> m_buttons = new List<StartScreenSlideButton>();
        /// <summary>
        /// Total width of the loaded slides' rects, used to wrap m_slideoffset.
        /// </summary>
        private float m_slidewidthsum = 0;
        private bool m_left_to_right = false;
        /// <summary>
        /// Horizontal shift added to the strip while it scrolls; it is reset to 0 when a slide
        /// arrives at the centre.
        /// </summary>
        private float m_slideoffset = 0;
        /// <summary>
        /// Rect of the slide at the centre when the current scroll began; Tick's step size depends
        /// on its distance from the centre.
        /// </summary>
        private rect m_slerpStart;

        /// <summary>
        /// Index of the slide drawn with the outgoing alpha, 1 - m_alpha.
        /// </summary>
        private int m_fadeOut;
        /// <summary>
        /// Index of the slide drawn with the incoming alpha, m_alpha.
        /// </summary>
        private int m_fadeIn;
        /// <summary>
        /// The current slide, which RenderClient places at the centre of the content area.
        /// </summary>
        private int m_index = 0;
        /// <summary>
        /// The slide the next scroll moves to; after each selection it is the following index,
        /// wrapping to 0.
        /// </summary>
        private int m_next = 0;
        /// <summary>
        /// Index of the slide currently nearest the centre. It starts at the first slide, the one
        /// Start selects.
        /// </summary>
        private int m_over = 0;
        
        /// <summary>
        /// A value above 0 means Tick is pausing, and it counts up in milliseconds from 1; 0 means
        /// Tick is scrolling.
        /// </summary>
        private int m_pauseTimer = 1;
        /// <summary>
        /// Fade progress from 0 to 1, raised by Tick and read by RenderClient.
        /// </summary>
        private float m_alpha = 1f;

        /// <summary>
        /// m_textures, m_images and m_links are appended together, so index i is the same slide in
        /// all three.
        /// </summary>
        private List<TextureRef> m_textures = new List<TextureRef>();
        private readonly List<string> m_images = new List<string>();
        private readonly List<string> m_links = new List<string>();
        /// <summary>
        /// Rebuilt in LayoutUpdated; its length can lag behind m_textures until the next layout.
        /// </summary>
        private rect[] m_slidedimensions = new rect[0];

        /// <summary>
        /// how long we wait for showing the inactive slides
        /// </summary>
        [CSS("slide_wait_ms", "The time to wait in milliseconds before moving to next slide", eCSSMode.None)]
        public int SlideFrameTimeMs { get; set; }

        private string m_defaultImage;
        /// <summary>
        /// A default image resource that can be shown when no cached images are stored locally.
        /// This may be used when there is no internet connection for example.
        /// </summary>
        [CSS("default_image", "The default image to show if no cached images or offline", eCSSMode.None)]
        public string DefaultImage
        {
            get
            {
                return m_defaultImage;
            }
            set
            {
                // The path is resolved through GUIStyle. The old default texture is disposed
                // before the new one loads, so only one is held.
                m_defaultImage = GUIStyle.ResolveGUIPath(value);
                m_default?.Dispose();
                m_default = TextureManager.Load(m_defaultImage, 0);
            }
        }

        /// <summary>
        /// Constuctor for our GUIBase object
        /// </summary>
        public StartScreenBanner()
        {
            // Default of 4000 ms; a CSS value set later overrides it.
            SlideFrameTimeMs = 4000;
            StyleName = "sp_banner";
            OnClientRender.DoEveryTime(RenderClient);
            OnMouseDown.DoEveryTime(MouseClick);
            OnLayoutUpdate.DoEveryTime(LayoutUpdated);
            // This local is captured by the three handlers below, so they share one cursor id for
            // the banner.
            int cursorId = -1;
            OnEnter.DoEveryTime((_, _, _) => {
                // The pointer appears only once at least one slide exists, because a click does
                // nothing before then.
                if (cursorId != -1 || m_textures.Count == 0) return;
                if (StartScreenModule.Ide is null) return;
                cursorId = StartScreenModule.Ide.WindowManager.AddCursor("Pointer");
            });
            OnLeave.DoEveryTime((_, _, _) => {
                if (cursorId == -1) return;
                if (StartScreenModule.Ide is null) return;
                StartScreenModule.Ide.WindowManager.RemoveCursor(cursorId);
                cursorId = -1;
            });
            OnDestroyed.DoEveryTime((_) => {
                if (cursorId == -1) return;
                if (StartScreenModule.Ide is null) return;
                StartScreenModule.Ide.WindowManager.RemoveCursor(cursorId);
                cursorId = -1;
            });
        }

        /// <summary>
        /// Moves to a new slide by selecting the slide button, instead of using indexes.
        /// </summary>
        public void MoveTo(StartScreenSlideButton _button)
        {
            // A timer of 0 sends Tick straight into the scroll phase and skips the pause.
            m_pauseTimer = 0;
            m_next = m_buttons.IndexOf(_button);

            if (m_next != m_index)
            {
                m_fadeOut = m_index;
                m_fadeIn = m_next;

                // Reverses the fade so the outgoing slide keeps its current opacity. For example,
                // if the current slide had reached 0.8, alpha becomes 0.2 and that slide is still
                // drawn at 1 - 0.2 = 0.8.
                m_alpha = 1f - m_alpha;
            }
           
            SetDirection();
            // The scroll starts from the slide now nearest the centre, which may differ from
            // m_index if a scroll was already under way.
            m_slerpStart = m_slidedimensions[m_over];
        }

        /// <summary>
        /// Internal login that sets up the required variables to switch slides correctly
        /// </summary>
        private void Select(int _index)
        {
            // An index that has no layout rect yet is ignored, which is why Start delays Select(0)
            // until a layout update.
            if (m_slidedimensions == null || m_slidedimensions.Length <= _index) return;

            m_fadeOut = m_index;
            m_index = _index;
            if (m_index < 0)
            {
                m_index = 0;
            }
            // Wraps after the last image: with 3 images, selecting 2 gives m_next = 0.
            m_next = m_index + 1;
            if (m_next >= m_images.Count)
            {
                m_next = 0;
            }

            SetDirection();
            // The newly selected slide takes the incoming alpha, and the previous m_index, saved
            // above, takes the outgoing one.
            m_fadeIn = m_index;
            m_slerpStart = m_slidedimensions[m_index];
        }

        /// <summary>
        /// Chooses a forward or reverse direction based on the fastest route to the target slide
        /// </summary>
        private void SetDirection()
        {
            if (m_images == null) return;

            // When the target is already the centre slide, the direction is simply flipped instead
            // of measured.
            if (m_next == m_over)
            {
                m_left_to_right = !m_left_to_right;
            }
            else
            {
                int dist_right = 0;
                int dist_left = 0;
                int i = m_over;
                // Counts forward steps from m_over to m_next with wrap-around. With 5 images, over
                // = 1 and next = 4 give dist_right = 3.
                while (i != m_next)
                {
                    i++;
                    dist_right++;
                    if (i == m_images.Count)
                    {
                        i = 0;
                    }

                }

                // A neighbour one step to the right always scrolls right, without counting the
                // leftward distance.
                if (dist_right <= 1)
                {
                    m_left_to_right = true;
                }
                else
                {
                    i = m_over;
                    while (i != m_next)
                    {
                        i--;
                        dist_left++;
                        if (i < 0)
                        {
                            i = m_images.Count - 1;
                        }
                    }

                    // Continuing the example, the leftward route 1→0→4 gives dist_left = 2, so
                    // m_left_to_right becomes false. A tie goes to the rightward route. True makes
                    // Tick decrease m_slideoffset.
                    m_left_to_right = (dist_right <= dist_left);
                }
            }
        }

        private void Tick(TimeSpan _delta)
        {
            try
            {
                // Does nothing until Start has run with at least one button and one texture.
                if (m_buttons == null || m_buttons.Any() is false || m_index == -1 || m_textures == null || m_textures.Count == 0) return;

                var previousAlpha = m_alpha;

                // Example: a 16 ms frame adds 0.0096 alpha, clamped at 1 on the next line.
                m_alpha += FADE_SPEED * _delta.Milliseconds;
                m_alpha = m_alpha > 1f ? 1f : m_alpha;
                // Asks for a redraw only while the alpha is still changing.
                RequireRender = Math.Abs(previousAlpha - m_alpha) > float.Epsilon;

                // With a single slide the fade still completes, but the banner never pauses or
                // scrolls.
                if (m_textures.Count == 1) return;

                if (m_pauseTimer > 0)
                {
                    m_pauseTimer += _delta.Milliseconds;

                    // At the end of the pause, the next slide's button is marked current and alpha
                    // restarts at 0. Setting the timer to 0 switches Tick to scrolling.
                    if (m_pauseTimer >= SlideFrameTimeMs)
                    {
                        if (m_buttons.Count > m_next && m_buttons[m_next] != null)
                        {
                            m_buttons[m_next].MakeCurrent();
                        }

                        m_fadeOut = m_index;
                        m_fadeIn = m_next;
                        m_pauseTimer = 0;
                        m_alpha = 0;
                    }
                }
                else
                {
                    if (m_slidedimensions == null || m_slidedimensions.Length <= m_index) return;

                    RequireRender = true;
                    float centre = RelativeContentRect.left + (RelativeContentRect.w / 2);
                    var s0 = m_slerpStart;
                    var s1 = m_slidedimensions[m_next];
                    double d0 = MathHelper.Distance(centre, 0, s0.x + s0.w * 0.5f, 0);
                    double d1 = MathHelper.Distance(centre, 0, s1.x + s1.w * 0.5f, 0);

                    // The step is the smaller of the two centre distances plus 16, scaled by
                    // min(1, 0.006 × ms). For example, with a smaller distance of 100 and a 16 ms
                    // frame, the step is 116 × 0.096 ≈ 11.1 units.
                    float move = (float)Math.Min(d0, d1) + 16;

                    move *= (float)Math.Min(1, (FADE_SPEED * 10) * _delta.Milliseconds);

                    // Once the target is within one step, it becomes the centre slide, the offset
                    // resets and the pause timer starts again from 1.
                    if (d1 <= move)
                    {
                        m_over = m_next;
                        Select(m_next);
                        m_slideoffset = 0;
                        m_pauseTimer = 1;
                    }
                    else
                    {
                        if (m_left_to_right)
                        {
                            m_slideoffset -= move;
                        }
                        else
                        {
                            m_slideoffset += move;
                        }

                        // Keeps the offset within one strip width in either direction so it does
                        // not grow without limit as the banner wraps.
                        if (m_slideoffset > m_slidewidthsum)
                        {
                            m_slideoffset %= m_slidewidthsum;
                        }
                        else if (m_slideoffset < -m_slidewidthsum)
                        {
                            // shouldn't get here, unless moving in large increments
                            while (m_slideoffset < -m_slidewidthsum)
                            {
                                m_slideoffset += m_slidewidthsum;
                            }
                        }

                        // Finds the slide whose midpoint is closest to the centre and stores it in
                        // m_over; an exact hit ends the search early.
                        float dist = float.MaxValue;
                        for (int i = 0; i < m_slidedimensions.Length; i++)
                        {
                            rect r = m_slidedimensions[i];
                            float midpoint = r.x + (r.w / 2);
                            float newdist = Math.Abs(midpoint - centre);
                            if (newdist < dist)
                            {
                                m_over = i;
                                if (newdist == 0)
                                {
                                    break;
                                }
                                dist = newdist;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged instead of thrown, and the Tick registration stays in place
                // for later frames.
                NorraVio.PrintException("StartPageBanner Tick failed", e, "Tick", "D:\\a\\SolbeTec\\SolbeTec\\SolbeTec\\IDE\\Plugins\\StartScreen\\Carousel\\StartScreenBanner.cs", 224);
            }
        }
                
        /// <summary>
        /// Adds a new slide to the Banner
        /// </summary>
        /// <param name="_image">Resource of the new slide</param>
        /// <param name="_link">Where does the banner go if the slide is clicked</param>
        /// <param name="_slideButton">Optional button for the slide</param>
        public void AddSlide(string _image, string _link, StartScreenSlideButton _slideButton)
        {
            // Images and links are always appended as a pair; the button is appended only when one
            // is given.
            m_images.Add(_image);
            m_links.Add(_link);

            if (_slideButton != null)
                m_buttons.Add(_slideButton);

            TextureRef texture = TextureManager.Load(_image);

            // Each texture not yet loaded counts as pending. When the last pending load completes
            // after Start was requested, Start runs again from the load callback.
            if (!texture.IsLoaded)
            {
                m_slideLoads++;

                texture.GetActualTexture().Filter = RendererTextureFlags.None;

                texture.GetActualTexture().ImageRef.OnLoad.DoOnce((loaded) => 
                {
                    m_slideLoads--;

                    if (m_slideLoads == 0 && m_startQueued)
                    {
                        Start();
                    }
                });
            }

            m_textures.Add(texture);

            // Marks the layout dirty so LayoutUpdated rebuilds the rects with the new slide.
            DirtyLayout();
        }

        /// <summary>
        /// Number of slide textures whose load has not completed yet.
        /// </summary>
        private int m_slideLoads = 0;
        /// <summary>
        /// Set when Start is called while loads are pending, so the last load can start the banner.
        /// </summary>
        private bool m_startQueued = false;
        
        /// <summary>
        /// Call after all slides have been added.<br></br><br></br>
        /// This will trigger a tween to the first image loaded if the carousel was just initialised.
        /// </summary>
        public void Start()
        {
            // A banner that is already destroyed has its textures disposed, so it never starts.
            if (Destroyed) return;

            if (m_slideLoads == 0)
            {
                if (m_textures == null || m_textures.Count == 0) return;

                DirtyLayout();

                // Removes any earlier registration, so calling Start again leaves only one Tick
                // running.
                m_registration_Tick?.Remove();
                m_registration_Tick = WindowManager.OnProcess.DoEveryTime(Tick);

                // Select needs rects for the textures, which exist only after a layout update, so
                // selection waits for the next one.
                OnLayoutUpdate.DoOnce((_, _, _) =>
                {
                    Select(0);

                    if (m_buttons.Any())
                        m_buttons[0].MakeCurrent();

                    // Begins the first pause.
                    m_pauseTimer = 1;
                });
            }
            else
            {
                m_startQueued = true;
            }
        }

        /// <summary>
        /// Opens the link of the clicked slide
        /// </summary>
        private void MouseClick(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            try
            {
                // Defaults to the first link. With several slides, the last slide whose rect
                // contains the point decides the link.
                string link = m_links.FirstOrDefault();
                if (m_links.Count > 1 && m_slidedimensions != null)
                {
                    for(int i = 0; i < Math.Min(m_links.Count, m_slidedimensions.Length); i++)
                    {
                        if (m_slidedimensions[i].Contains(_mousex, _mousey))
                        {
                            link = m_links[i];
                        }
                    }
                }
                
                // Only well-formed absolute URIs are opened. The click is sent to analytics first,
                // and macros in the link are expanded before the browser opens.
                if (!string.IsNullOrEmpty(link) && Uri.IsWellFormedUriString(link, UriKind.Absolute))
                {
                    StartScreenModule.Analytics_SendMarketingClick("banner", string.Empty, link);
                    IDE.OpenBrowser(MacroExpansion.Expand(link));
                }
            }
            catch
            {
                // Any exception while opening the link is logged and not passed on to the GUI.
                Log.WriteLine(eLog.Error, "Start Page: Opening link failed.");
            }
        }

        private void LayoutUpdated(bool _updated, rect _contentarea, rect _cliparea)
        {
            if (m_textures == null)
            {
                return;
            }

            // The rects and the width sum are rebuilt from scratch on each layout pass.
            m_slidedimensions = new rect[m_textures.Count];
            m_slidewidthsum = 0;

            for (int i = 0; i < m_textures.Count; ++i)
            {
                var texref = m_textures[i];

                // Textures that are still loading get their raw size and add nothing to the width
                // sum.
                if (texref.IsLoaded is false)
                {
                    m_slidedimensions[i] = new rect(0, 0, texref.width, texref.height, true);
                    continue;
                }

                // Scale from texture height to content height. With content height 300 and a
                // 800×400 texture, ratio = 0.75, tween = 0.125 and gap = 50, giving y = -25, w =
                // 700, h = 350. A ratio of 1 or more gives tween = 0, so only the width scales.
                float ratio = _contentarea.h / texref.height;
                if (Math.Abs(ratio - (int)ratio) > float.Epsilon)
                {
                    float tween = MathHelper.Clamp(1 - ratio, 0, 1) * 0.5f;
                    float gap = texref.height * tween;
                    m_slidedimensions[i] = new rect(
                        0,
                        (int)-(gap * 0.5f),
                        (int)(texref.width * (ratio + tween)),
                        (int)(_contentarea.h + gap),
                        true
                    );
                }
                else
                {
                    // When the ratio is a whole number, the slide fills the full content rect.
                    m_slidedimensions[i] = new rect(0, 0, _contentarea.w, _contentarea.h, true);
                }

                m_slidewidthsum += m_slidedimensions[i].w;
            }
        }

        private void RenderSingleSlide(TextureRef _tex, rect _contentArea)
        {
            // Nothing is drawn without a texture, or with a zero or negative size on either side.
            if (_tex.GetActualTexture() is null || _tex.width <= 0 || _tex.height <= 0 || _contentArea.w <= 0 || _contentArea.h <= 0) return;

            float texWidthScreenScaled = _tex.width * DPIPixelToScreenConversion;

            // A narrower image is centred: with a content width of 1000 and a scaled width of 800,
            // xOffset is 100 on each side.
            if (texWidthScreenScaled <= _contentArea.w)
            {
                float xOffset = (_contentArea.w - texWidthScreenScaled) * 0.5f;

                Graphics.Scene.DrawTexturedQuadRegion(_tex,
                    new rect(xOffset, 0, _contentArea.right - xOffset, _contentArea.bottom),
                    new rect(0, 0, _tex.width, _tex.height));
            }
            else
            {
                // A wider image is cropped equally on both sides; the excess in screen units is
                // converted back to texture pixels.
                float xOffsetPixel = (texWidthScreenScaled - _contentArea.w) * 0.5f * ScreenToDPIPixelConversion;

                var sourceRect = new rect(xOffsetPixel, 0, _tex.width - xOffsetPixel, _tex.height);

                Graphics.Scene.DrawTexturedQuadRegion(_tex, _contentArea, sourceRect);
            }
        }

        private void RenderClient(TimeSpan _deltatime, rect _contentarea)
        {
            if (m_textures == null)
                return;

            // One texture is drawn as a static, fitted image, with no strip, fade or offset.
            if (m_textures.Count == 1)
            {
                if(m_textures[0] != null)
                    RenderSingleSlide(m_textures[0], _contentarea);

                return;
            }

            if (m_default != null)
            {
                // While any texture is still loading, or the rects do not match the texture count,
                // the default image is drawn and the layout is rebuilt from this frame's content
                // area.
                if (m_textures.Any(t => t.IsLoaded is false) || m_slidedimensions.Length != m_textures.Count)
                {
                    Graphics.Scene.DrawTexturedQuadRegion(m_default, _contentarea, new rect(0, 0, m_default.width, m_default.height));
                    LayoutUpdated(true, _contentarea, null);
                }
            }

            if (m_textures.Count > 0)
            {
                bool fadeInUsed = false;
                bool fadeOutUsed = false;

                // Each call is made in drawing order. The used flags make sure only the first
                // drawn copy of the fade-in and fade-out slides gets their fading alpha, even when
                // the wrap draws a slide twice; every other slide gets MIN_ALPHA.
                Func<int, Colour> getNextcolour = (_i) =>
                {
                    if (!fadeInUsed && m_fadeIn == _i)
                    {
                        fadeInUsed = true;
                        return new Colour(1f, 1f, 1f, Math.Max(MIN_ALPHA, m_alpha));
                    }

                    if (!fadeOutUsed && m_fadeOut == _i)
                    {
                        fadeOutUsed = true;
                        return new Colour(1f, 1f, 1f, Math.Max(MIN_ALPHA, 1 - m_alpha));
                    }

                    return new Colour(1f, 1f, 1f, MIN_ALPHA);
                };

                // Left edge that centres the current slide, shifted by the scroll offset.
                int pos = (int)(m_slideoffset + (_contentarea.w - m_slidedimensions[m_index].w) * 0.5f);

                // Starts at the slide before the current one; an index of -1 wraps to the last
                // slide on the first pass of the loop.
                int loc = Math.Min(m_textures.Count - 1, m_index - 1);
            
                while (true)
                {
                    if (loc < 0) loc = m_textures.Count - 1;
                
                    var texref = m_textures[loc];
                    rect c = m_slidedimensions[loc];
                    pos -= (int)c.w;
                    c.x = pos;
                
                    // Stops drawing leftward once a slide ends at or before the content area's
                    // left edge.
                    if (c.right <= _contentarea.left)
                        break;

                    Graphics.Scene.DrawTexturedQuadRegion(texref, c, new rect(0, 0, texref.width, texref.height), getNextcolour(loc));

                    loc--;
                }

                pos = (int)(m_slideoffset + (_contentarea.w - m_slidedimensions[m_index].w) * 0.5f);

                // Draws rightward from the current slide, wrapping to 0, until a slide's right end
                // passes the content area's right edge.
                loc = Math.Max(0, m_index);
                while (true)
                {
                    if (loc >= m_textures.Count) loc = 0;

                    var texref = m_textures[loc];
                    rect c = m_slidedimensions[loc];

                    c.x = pos;
                    pos += (int)c.w;

                    // After the width is added, pos is the slide's right end, so slides lying
                    // wholly left of the area are skipped.
                    if (pos >= _contentarea.left)
                    {
                        Graphics.Scene.DrawTexturedQuadRegion(texref, c, new rect(0, 0, texref.width, texref.height), getNextcolour(loc));
                    }
                    if (pos > _contentarea.right)
                        break;

                    loc++;
                }
            }
        }

        private TextureRef m_default;
        private SystemWeakEventRegistration<ProcessEvent> m_registration_Tick;
        
        /// <summary>
        /// Disposed textures are set to null so the null guards in Tick, LayoutUpdated and
        /// RenderClient return early. The Tick registration is removed before the base Destroy.
        /// </summary>
        public override void Destroy()
        {
            if (m_textures != null)
            {
                foreach (var t in m_textures)
                {
                    t.Dispose();
                }
                m_textures = null;
            }

            if (m_default != null)
            {
                m_default.Dispose();
                m_default = null;
            }

            m_registration_Tick?.Remove();
            
            base.Destroy();
        }
    }
}
