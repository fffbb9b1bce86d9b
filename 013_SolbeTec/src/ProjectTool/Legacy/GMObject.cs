/*
 * Reads a game object resource: basic flags and indexes, per-type lists of events keyed by
 * subtype, and for newer versions physics settings plus a shape polygon. Unsupported versions stop
 * right after the version number, leaving defaults and a null Events. Each event is read by
 * GMEvent from the same stream, so its reading must end exactly where the next subtype integer
 * begins.
 */
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Legacy
{
    /// <summary>
    /// One point of an object's physics shape; the parameterless form lets GMObject set X and Y
    /// after construction.
    /// </summary>
    public class GMPhysicsShapeVertex : GMResource
    {
        #region Properties

        public float X { get; set; }
        public float Y { get; set; }
        #endregion
        #region Methods

        public GMPhysicsShapeVertex() { }

        public GMPhysicsShapeVertex(float x, float y)
        {
            X = x;
            Y = y;
        }
        #endregion
    }

    /// <summary>
    /// Pairs a parsed event with the subtype integer that preceded it in the stream.
    /// </summary>
    public class SubTypeAndEvent
    {
        #region
        public int SubType { get; set; }

        public GMEvent Event { get; set; }
        #endregion
        #region Methods
        public SubTypeAndEvent(int _sub, GMEvent _ev)
        {
            SubType = _sub;
            Event = _ev;
        }
        #endregion
    }

    public class GMObject : GMResource
    {
        #region Properties

        public int SpriteIndex { get; private set; }

        public bool Solid { get; private set; }

        public bool Visible { get; private set; }

        public bool Managed { get; private set; }

        public int Depth { get; private set; }

        public bool Persistent { get; private set; }
        public int Parent { get; private set; }
        public int Mask { get; private set; }

        public IList<GMEvent> EventList { get; private set; }
        public IList<IList<SubTypeAndEvent>> Events { get; private set; }

        public List<GMPhysicsShapeVertex> PhysicsShapeVertices { get; private set; }

        #region Physics
        public bool PhysicsObject { get; private set; }

        public bool PhysicsObjectSensor { get; private set; }

        public int PhysicsObjectShape { get; private set; }

        public float PhysicsObjectDensity { get; private set; }

        public float PhysicsObjectRestitution { get; private set; }

        public int PhysicsObjectGroup { get; private set; }

        public float PhysicsObjectLinearDamping { get; private set; }

        public float PhysicsObjectAngularDamping { get; private set; }

        public float PhysicsObjectFriction { get; private set; }

        public bool PhysicsObjectAwake { get; private set; }

        public bool PhysicsObjectKinematic { get; private set; }
        #endregion

        #endregion

        #region Methods

        private static string[] event2Name = new string[] {
            "Create",
            "Destroy",
            "Alarm",
            "Step",
            "Collision",
            "Keyboard",
            "Mouse",
            "Other",
            "Draw",
            "KeyPress",
            "KeyRelease",
            "Trigger",
            "CleanUp",
            "Gesture"
        };


        public GMObject(GMAssets _a, Stream _stream) {
            PhysicsShapeVertices = new List<GMPhysicsShapeVertex>();

            int ver = StreamHelper.ReadInteger(_stream);
            // Only 400, 430 and anything from 820 up are read; e.g. 810 returns here with every
            // property at its default, Events null and PhysicsShapeVertices empty.
            if ((ver != 400) && (ver != 430) && (ver < 820)) {
                return;
            }
            // Read in basic object data
            SpriteIndex = StreamHelper.ReadInteger(_stream);
            Solid = StreamHelper.ReadBoolean(_stream);
            Visible = StreamHelper.ReadBoolean(_stream);
            Depth = StreamHelper.ReadInteger(_stream);
            Persistent = StreamHelper.ReadBoolean(_stream);
            Parent = StreamHelper.ReadInteger(_stream);
            Mask = StreamHelper.ReadInteger(_stream);

            // Version 400 stores no count and uses 8; 430 and 820 up store it.
            int n = 8;
            if ((ver == 430) || (ver >= 820)) {
                n = StreamHelper.ReadInteger(_stream);
            }

            // The loop below runs with i from 0 to n inclusive, so Events ends up with n + 1
            // lists, 9 for the default 8, one per event type in stream order; the capacity n is
            // only a hint.
            Events = new List<IList<SubTypeAndEvent>>(n);

            // Parse through event data
            for (int i = 0; i <= n; i++)
            {
                List<SubTypeAndEvent> el = new List<SubTypeAndEvent>();
                do {
                    // Each entry begins with a subtype integer; any negative value ends the
                    // current type's list, which can therefore be empty.
                    int es = StreamHelper.ReadInteger(_stream);
                    if (es < 0)
                    {
                        // No more events this type
                        break;
                    }
                    GMEvent e = new GMEvent(_a, _stream);
                    SubTypeAndEvent ste = new SubTypeAndEvent(es, e);
                    el.Add(ste);
                } while (true);
                Events.Add(el);
            }

            // Read physics data
            if (ver >= 820)
            {
                PhysicsObject = StreamHelper.ReadBoolean(_stream);
                PhysicsObjectSensor = StreamHelper.ReadBoolean(_stream);
                PhysicsObjectShape = StreamHelper.ReadInteger(_stream);
                PhysicsObjectDensity = StreamHelper.ReadSingle(_stream);
                PhysicsObjectRestitution = StreamHelper.ReadSingle(_stream);
                PhysicsObjectGroup = StreamHelper.ReadInteger(_stream);
                PhysicsObjectLinearDamping = StreamHelper.ReadSingle(_stream);
                PhysicsObjectAngularDamping = StreamHelper.ReadSingle(_stream);
                // The vertex count comes before the 821 fields but the vertices come after them,
                // so these reads must keep this order.
                int shapePointCount = StreamHelper.ReadInteger(_stream);

                // Only in version 821 and later
                if (ver >= 821)
                {
                    PhysicsObjectFriction = StreamHelper.ReadSingle(_stream);
                    PhysicsObjectAwake = StreamHelper.ReadBoolean(_stream);
                    PhysicsObjectKinematic = StreamHelper.ReadBoolean(_stream);
                }

                // Each vertex is two singles, X then Y; a count of zero or less reads none.
                for(int i=0; i<shapePointCount; i++) {
                    GMPhysicsShapeVertex v = new GMPhysicsShapeVertex();
                    v.X = StreamHelper.ReadSingle(_stream);
                    v.Y = StreamHelper.ReadSingle(_stream);
                    PhysicsShapeVertices.Add(v);
                }
            }
        }
        #endregion
    }
}
