/*
 * Gives read-only access to a GMAnimCurve_Model's function, description, channel list and channel
 * count. Each channel model is mapped to its view when the list is read. Sampling and the three
 * channel-building methods forward straight to the model, so the set* methods replace the model's
 * channels just as they do when called through the controller.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

#pragma warning disable

namespace SolbeTec.MVCFormat
{
    public class GMAnimCurve_View : GMResource_View
    {
        /// <summary>
        /// Casts the shared m_pObject; this is null if the wrapped object is not a
        /// GMAnimCurve_Model.
        /// </summary>
        private new GMAnimCurve_Model objectModel { get { return m_pObject as GMAnimCurve_Model; } }
        internal override Type ModelType { get { return typeof( GMAnimCurve_Model ); } }

        // Parent type and access
        public Type parentType => typeof( GMResource_View );
        public GMResource_View parent => this;

        // Read-only properties
        public bool dontThrowGlobalEvent { get { return objectModel.dontThrowGlobalEvent; } }
        public eAnimCurveType function { get { return objectModel.function; } }
        public string description { get { return objectModel.description; } }
        /// <summary>
        /// Gives null when the model has no list. Otherwise a new list of channel views is built on
        /// each read, skipping null model entries.
        /// </summary>
        public List<GMAnimCurveChannel_View> channels
        {
            get
            {
                if ( objectModel.channels == null )
                    return null;
                List<GMAnimCurveChannel_View> ret = new List<GMAnimCurveChannel_View>();
                foreach(GMAnimCurveChannel_Model m in objectModel.channels)
                {
                    if (m != null) ret.Add(m.view);
                }
                return ret;
            }
        }
        /// <summary>
        /// Computed by the model from the length of its channel list.
        /// </summary>
        public int channelCount { get { return objectModel.channelCount; } }

        // Constructor
        public GMAnimCurve_View( GMAnimCurve_Model _model )
        : base( _model )
        {
        }

        // Cloning
        public new GMAnimCurve_View Clone()
        {
            return (GMAnimCurve_View)base.Clone();
        }

        /// <summary>
        /// Pure pass-through, so an out-of-range channel index throws from the model.
        /// </summary>
        public List<point> computeChannel( int _channel, float _key, float _length )
        {
            return objectModel.computeChannel( _channel, _key, _length  );
        }

        /// <summary>
        /// Changes the model even though this is a view: the whole channel list is replaced.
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
