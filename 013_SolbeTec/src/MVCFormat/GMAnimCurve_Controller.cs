/*
 * Wraps a GMAnimCurve_Model for the inspector, so that edits to an animation curve's function,
 * description and channel list reach the model only while it is unlocked. Values are read from and
 * written to the model held in m_pObject. The channel list is converted in both directions: model
 * channels become their controllers on read, and controllers are looked up by id in the
 * ModelManager on write. The channel-building and sampling methods pass straight through to the
 * model, which raises the change events.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

#pragma warning disable

namespace SolbeTec.MVCFormat
{
    [Inspectable( "GMAnimCurve", null, IsLocalised=false )]
    public class GMAnimCurve_Controller : GMResource_Controller
    {
        /// <summary>
        /// Casts the shared m_pObject; this is null if the wrapped object is not a
        /// GMAnimCurve_Model.
        /// </summary>
        private new GMAnimCurve_Model objectModel { get { return m_pObject as GMAnimCurve_Model; } }
        internal override Type ModelType { get { return typeof( GMAnimCurve_Model ); } }

        // View access
        public new GMAnimCurve_View view { get { return m_pObject.view as GMAnimCurve_View; } }

        // Parent type and access
        public Type parentType => typeof( GMResource_Controller );
        public GMResource_Controller parent => this;

        // Getters/Setters
        [Inspectable( "dontThrowGlobalEvent", "Inspector_Tooltip_dontThrowGlobalEvent", IsLocalised=false )]
        public bool dontThrowGlobalEvent
        {
                            get { return objectModel.dontThrowGlobalEvent; }
                        // A write while the model is locked is dropped without any error, and the
                        // model setter repeats the lock check and also ignores deleted models.
                        set { if ( !objectModel.locked ) objectModel.dontThrowGlobalEvent = value; }
        }

        [Inspectable( "function", "Inspector_Tooltip_function", IsLocalised=false )]
        public eAnimCurveType function
        {
                            get { return objectModel.function; }
                        set { if ( !objectModel.locked ) objectModel.function = value; }
        }

        [Inspectable( "description", "Inspector_Tooltip_description", IsLocalised=false )]
        public string description
        {
                            get { return objectModel.description; }
                        set { if ( !objectModel.locked ) objectModel.description = value; }
        }

        [Inspectable( "channels", "Inspector_Tooltip_channels", IsLocalised=false )]
        public List<GMAnimCurveChannel_Controller> channels
        {
            get
            {
                // Gives null rather than an empty list when the model has no channel list, so
                // callers must handle both.
                if ( objectModel.channels == null )
                    return null;
                // A new list is built on each read and null model entries are skipped. Editing the
                // returned list changes nothing until it is assigned back through the setter.
                List<GMAnimCurveChannel_Controller> ret = new List<GMAnimCurveChannel_Controller>();
                foreach(GMAnimCurveChannel_Model m in objectModel.channels)
                {
                    if (m != null) ret.Add(m.controller);
                }
                return ret;
            }
            set
            {
                if ( !objectModel.locked )
                {
                    if (value == null) { objectModel.channels = null; return; }
                    List<GMAnimCurveChannel_Model> ret = new List<GMAnimCurveChannel_Model>();
                    foreach (GMAnimCurveChannel_Controller c in value)
                    {
                        // Each controller is resolved back to its model by id. The new list
                        // replaces the model's list as a whole, and the model setter then copies
                        // the curve's function onto every channel.
                        ret.Add(m_pObject.ModelManager.FindObject<GMAnimCurveChannel_Model>(c.id));
                    }
                    objectModel.channels = ret;
                }
            }
        }

        /// <summary>
        /// Read-only here; the model works the value out from the length of its channel list.
        /// </summary>
        [Inspectable( "channelCount", "Inspector_Tooltip_channelCount", IsLocalised=false )]
        public int channelCount
        {
                            get { return objectModel.channelCount; }
        }

        // Constructor
        public GMAnimCurve_Controller( GMAnimCurve_Model _model )
        : base( _model )
        {
        }

        // Cloning
        public new GMAnimCurve_Controller Clone()
        {
            return (GMAnimCurve_Controller)base.Clone();
        }

        /// <summary>
        /// Pure pass-through, so an out-of-range channel index throws ArgumentOutOfRangeException
        /// from the model.
        /// </summary>
        public List<point> computeChannel( int _channel, float _key, float _length )
        {
            return objectModel.computeChannel( _channel, _key, _length  );
        }

        /// <summary>
        /// Replaces the model's whole channel list with one new channel; the two- and four-channel
        /// variants below do the same.
        /// </summary>
        public void setSingleChannel(float _value)
        {
            objectModel.setSingleChannel(_value);
        }

        public void setDualChannel(float _value1, float _value2)
        {
            objectModel.setDualChannel(_value1, _value2);
        }

        public void setRGBAChannels(float _r, float _g, float _b, float _a)
        {
            objectModel.setRGBAChannels(_r, _g, _b, _a);
        }

    }
}
