// Stands in for the GUI toolkit's line between two whole-number points (SolbeTec.Core.Utils.iline): it keeps the
// points it was made with (moved by its user), and measures a point's distance to the segment between them.
namespace SolbeTec.Core.Utils
{
    public class iline
    {
        private ipoint m_start, m_end;
        private float m_dx, m_dy, m_lengthSquared;

        public iline(ipoint _start, ipoint _end)
        {
            m_start = _start;
            m_end = _end;
        }

        /// <summary>Takes the points' current places.</summary>
        public void Calculate()
        {
            m_dx = m_end.x - m_start.x;
            m_dy = m_end.y - m_start.y;
            m_lengthSquared = m_dx * m_dx + m_dy * m_dy;
        }

        /// <summary>True when the point lies within the distance of the segment; _dist is its distance.</summary>
        public bool IntersectsWith(ipoint _point, out float _dist, float _maxDistance)
        {
            float t = m_lengthSquared == 0 ? 0 : System.Math.Clamp(((_point.x - m_start.x) * m_dx + (_point.y - m_start.y) * m_dy) / m_lengthSquared, 0, 1);
            float dx = _point.x - (m_start.x + t * m_dx), dy = _point.y - (m_start.y + t * m_dy);
            _dist = (float)System.Math.Sqrt(dx * dx + dy * dy);
            return _dist <= _maxDistance;
        }
    }
}
