/*
 * A curve point: a 2D point from the base class plus two tangent offsets, (th0, tv0) and (th1,
 * tv1), stored relative to the point. Each tangent property reads and writes through Changeable
 * and passes its own name. cptH and cptV turn an offset into an absolute control-point coordinate.
 * The constructors take explicit tangents, copy them from another CurvePoint, or set the default
 * pair.
 */
using System.Drawing;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SolbeTec.Resources
{
	[DataContract]
	public class CurvePoint : Point
	{
		protected float m_th0, m_th1;
		protected float m_tv0, m_tv1;


		#region SERIALISED

		[DataMember]
		public float th0
		{
			get { return Changeable.GetValue(m_th0); }
			set { Changeable.SetValueAndThrowChangeIn(value, ref m_th0, this, nameof(th0), true); }
		}
		[DataMember]
		public float th1
		{
			get { return Changeable.GetValue(m_th1); }
			set { Changeable.SetValueAndThrowChangeIn(value, ref m_th1, this, nameof(th1), true); }
		}
		[DataMember]
		public float tv0
		{
			get { return Changeable.GetValue(m_tv0); }
			set { Changeable.SetValueAndThrowChangeIn(value, ref m_tv0, this, nameof(tv0), true); }
		}
		[DataMember]
		public float tv1
		{
			get { return Changeable.GetValue(m_tv1); }
			set { Changeable.SetValueAndThrowChangeIn(value, ref m_tv1, this, nameof(tv1), true); }
		}

		#endregion SERIALISED


		/// <summary>
		/// Index 0 picks the first tangent and any other index picks the second. It reads the
		/// fields directly rather than the properties. Example: a point at x=10 with th0=1 gives
		/// cptH(0)=11.
		/// </summary>
		public float cptH(int _tangentIndex)
		{
			return mX + ((0 == _tangentIndex) ? m_th0 : m_th1);
		}
		public float cptV(int _tangentIndex)
		{
			return mY + ((0 == _tangentIndex) ? m_tv0 : m_tv1);
		}
		
		//for pre-version 2, timelines
		public void InitialiseTangents()
		{
			// These are the same defaults as the (x, y) constructor: a horizontal tangent one unit
			// after the point and one unit before it.
			m_th0 = 1;	m_tv0 = 0;
			m_th1 = -1;	m_tv1 = 0;
		}


		#region CONSTRUCTORS
		/// <summary>
		/// All four tangent offsets are left at 0 here.
		/// </summary>
		public CurvePoint()
			: base()
		{
		}
		public CurvePoint(float _x, float _y)
			: base(_x, _y)
		{
			m_th0 = 1;	m_tv0 = 0;
			m_th1 = -1;	m_tv1 = 0;
		}
		public CurvePoint(float _x, float _y, float _th0, float _tv0, float _th1, float _tv1)
			: base(_x, _y)
		{
			m_th0 = _th0;	m_tv0 = _tv0;
			m_th1 = _th1;	m_tv1 = _tv1;
		}
		public CurvePoint(CurvePoint _pt)
			: base(_pt.x, _pt.y)
		{
			m_th0 = _pt.th0;	m_tv0 = _pt.tv0;
			m_th1 = _pt.th1;	m_tv1 = _pt.tv1;
		}
		public CurvePoint(CurvePoint _pt, float _x, float _y)
			: base(_x, _y)
		{
			m_th0 = _pt.th0;	m_tv0 = _pt.tv0;
			m_th1 = _pt.th1;	m_tv1 = _pt.tv1;
		}
		#endregion CONSTRUCTORS
	}
}
