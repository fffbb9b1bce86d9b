/*
 * A position inherited from Point plus two tangent handles, 0 and 1, each stored as a horizontal
 * and vertical offset from that position. The offsets are data-contract serialised through
 * properties that pass every read and write through Changeable. cptH and cptV turn an offset into
 * an absolute control-point coordinate.
 */
using static SolbeTec.ResourcesLTS22.SerialiseMap;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class CurvePoint : Point
    {
        /// <summary>
        /// Offsets relative to the point: th is horizontal and tv is vertical, and the suffix 0 or
        /// 1 selects the handle.
        /// </summary>
        protected float m_th0;
        protected float m_th1;
        protected float m_tv0;
        protected float m_tv1;

        [System.Runtime.Serialization.DataMember]
        public float th0
        {
            get
            {
                return Changeable.GetValue(m_th0);
            }
            set
            {
                // The field is passed by reference with this instance and the property name, so
                // Changeable can both write it and know which property changed; the other three
                // setters follow the same pattern.
                Changeable.SetValueAndThrowChangeIn(value, ref m_th0, this, "th0", true);
            }
        }
        [System.Runtime.Serialization.DataMember]
        public float th1
        {
            get
            {
                return Changeable.GetValue(m_th1);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref m_th1, this, "th1", true);
            }
        }
        [System.Runtime.Serialization.DataMember]
        public float tv0
        {
            get
            {
                return Changeable.GetValue(m_tv0);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref m_tv0, this, "tv0", true);
            }
        }
        [System.Runtime.Serialization.DataMember]
        public float tv1
        {
            get
            {
                return Changeable.GetValue(m_tv1);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref m_tv1, this, "tv1", true);
            }
        }

        /// <summary>
        /// Adds the offset to the position, with index 0 picking th0 and any other index picking
        /// th1. For example, x 5 with th1 -1 gives cptH(1) = 4.
        /// </summary>
        public float cptH(int _tangentIndex)
        {
            return mX + (0 == _tangentIndex ? m_th0 : m_th1);
        }

        public float cptV(int _tangentIndex)
        {
            return mY + (0 == _tangentIndex ? m_tv0 : m_tv1);
        }

        /// <summary>
        /// Resets to the same defaults as the (x, y) constructor: handle 0 one unit right, handle 1
        /// one unit left, both level.
        /// </summary>
        public void InitialiseTangents()
        {
            m_th0 = 1.0f;
            m_tv0 = 0.0f;
            m_th1 = -1.0f;
            m_tv1 = 0.0f;
        }

        /// <summary>
        /// All four offsets stay at zero here, so both handles sit on the point itself.
        /// </summary>
        public CurvePoint()
        {
        }

        public CurvePoint(float _x, float _y) : base(_x, _y)
        {
            m_th0 = 1.0f;
            m_tv0 = 0.0f;
            m_th1 = -1.0f;
            m_tv1 = 0.0f;
        }

        public CurvePoint(float _x, float _y, float _th0, float _tv0, float _th1, float _tv1) : base(_x, _y)
        {
            m_th0 = _th0;
            m_tv0 = _tv0;
            m_th1 = _th1;
            m_tv1 = _tv1;
        }
        public CurvePoint(CurvePoint _pt) : base(_pt.x, _pt.y)
        {
            m_th0 = _pt.th0;
            m_tv0 = _pt.tv0;
            m_th1 = _pt.th1;
            m_tv1 = _pt.tv1;
        }

        /// <summary>
        /// Takes the offsets from _pt but the position from _x and _y; because the offsets are
        /// relative, the copied handles keep their shape around the new position.
        /// </summary>
        public CurvePoint(CurvePoint _pt, float _x, float _y) : base(_x, _y)
        {
            m_th0 = _pt.th0;
            m_tv0 = _pt.tv0;
            m_th1 = _pt.th1;
            m_tv1 = _pt.tv1;
        }
    }
}
