/*
 * Reads a path resource: kind, closed flag and precision, then a counted list of points, each
 * built from three doubles read as x, y and speed.
 */
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Legacy
{
    public class GMPath : GMResource
    {
        #region Properties

        public int Kind { get; private set; }

        public bool Closed { get; private set; }

        public int Precision { get; private set; }

        public IList<GMPathPoint> Points { get; private set; }

        #endregion

        #region Methods

        public GMPath(GMAssets _a, Stream _s) {
            // The leading integer only advances the stream; no version is checked, so every path
            // uses this one layout.
            StreamHelper.ReadInteger(_s);
            Kind = StreamHelper.ReadInteger(_s);
            Closed = StreamHelper.ReadBoolean(_s);
            Precision = StreamHelper.ReadInteger(_s);
            Points = new List<GMPathPoint>();
            int count = StreamHelper.ReadInteger(_s);
            for (int n = 0; n < count; n++) {
                double x = StreamHelper.ReadDouble(_s);
                double y = StreamHelper.ReadDouble(_s);
                double speed = StreamHelper.ReadDouble(_s);
                Points.Add(new GMPathPoint(x, y, speed));
            }
        }
        #endregion
    }
}
