/*
 * Converts one legacy room background entry into a compatibility background layer, or into nothing
 * when every attribute holds its default. A created layer is named from its index and image, given
 * a depth placed far toward the back or front of the range, and appended to the caller's
 * background or foreground list. The image name is handed back through an out parameter for the
 * caller to resolve.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMX
{
    class GMXRBackgroundLayer
    {
        /// <summary>
        /// Returns the layer that was created, or null when none was needed; _backgroundRef is set
        /// on both paths.
        /// </summary>
        internal static GMRBackgroundLayer_Model ReadFromXmlNode(XmlNode _n, int _index, GMRoom_View _room, List<GMRLayer_Model> _backlayers, List<GMRLayer_Model> _foreLayers, out string _backgroundRef)
        {
            _backgroundRef = _n.Attributes["name"].Value;
            // The placeholder "<undefined>" is normalized to null, so an entry with no image is
            // treated like one with no name.
            if (_backgroundRef.Equals("<undefined>"))
            {
                _backgroundRef = null;
            }
            bool foreground = GMXHelper.GetBoolean(_n.Attributes["foreground"].Value);
            bool visible = GMXHelper.GetBoolean(_n.Attributes["visible"].Value);
            int x = Convert.ToInt32(_n.Attributes["x"].Value);
            int y = Convert.ToInt32(_n.Attributes["y"].Value);
            bool htiled = GMXHelper.GetBoolean(_n.Attributes["htiled"].Value);
            bool vtiled = GMXHelper.GetBoolean(_n.Attributes["vtiled"].Value);
            int hspeed = Convert.ToInt32(_n.Attributes["hspeed"].Value);
            int vspeed = Convert.ToInt32(_n.Attributes["vspeed"].Value);
            bool stretch = GMXHelper.GetBoolean(_n.Attributes["stretch"].Value);

            // A layer is built only if something differs from the defaults: no image, background,
            // invisible, zero offset, tiled both ways, zero speed, and not stretched.
            if (!string.IsNullOrEmpty(_backgroundRef) || foreground || visible ||
                x != 0 || y != 0 || !htiled || !vtiled || hspeed != 0 || vspeed != 0 || stretch)
            {
                GMRBackgroundLayer_Model layer = IDE.ModelManager.CreateObject<GMRBackgroundLayer_Model>("GMRBackgroundLayer", _room);
                bool isFore = foreground;

                if (!string.IsNullOrEmpty(_backgroundRef))
                {
                    // For example, the background at index 1 with image "bg_sky" is named
                    // "Compatibility_Background_1_bg_sky".
                    layer.name = "Compatibility_" + (isFore ? "Foreground_" : "Background_") + _index.ToString() + "_" + _backgroundRef;
                }
                else
                {
                    layer.name = "Compatibility_" + (isFore ? "Foreground_" : "Background_") + _index.ToString();
                }
                layer.visible = visible;
                layer.x = x;
                layer.y = y;
                layer.htiled = htiled;
                layer.vtiled = vtiled;
                layer.hspeed = hspeed;
                layer.vspeed = vspeed;

                // transparent by default
                if (string.IsNullOrEmpty(_backgroundRef))
                {
                    // Only layers without an image get a fully transparent colour.
                    layer.colour = new Colour(0, 0, 0, 0);
                }

                layer.stretch = stretch;

                // We don't know what depth this would be in GMS1, but if we
                // were to make a guess, we'd assume it would be somewhere
                // the IDE would categorise as a background/foreground
                if (isFore)
                {
                    layer.depth = -2147482000;
                }
                else
                {
                    layer.depth = 2147483600;
                }
                // Each index moves the layer 100 nearer the front; for example, background index 0
                // gives 2147483500 and foreground index 2 gives -2147482300.
                layer.depth -= 100 * (_index + 1);

                // The depth is marked user-defined so the computed value is kept.
                layer.userdefined_depth = true;

                if (isFore)
                {
                    // The layer goes into the list that matches its foreground flag, so the caller
                    // gets the two kinds already separated.
                    _foreLayers.Add(layer);
                }
                else
                {
                    _backlayers.Add(layer);
                }

                return layer;
            }
            else
            {
                return null;
            }
        }
    }
}
