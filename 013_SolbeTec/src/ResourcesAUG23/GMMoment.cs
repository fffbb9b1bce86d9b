/*
 * Pairs an int moment with the event attached to it. It has no metadata path of its own, takes its
 * directory from its parent, and passes loading and deletion on to that event.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMMoment : ResourceBase
    {
        private int mMoment;
        [DataMember]
        public int moment
        {
            get { return GetValue(mMoment); }
            set { SetValueAndThrowChange(value, ref mMoment); }
        }

        private GMEvent mEvnt;
        [DataMember]
        public GMEvent evnt
        {
            get { return GetValue(mEvnt); }
            set { SetValueAndThrowChange(value, ref mEvnt); }
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override string GetDirectory(string _name = null)
        {
            // Yields null when the moment has no parent.
            return parent?.GetDirectory(_name);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The event is attached to this moment before its own PostDeserialise runs, and
            // RemoveBadReferences runs after both.
            evnt.parent = this;
            evnt.PostDeserialise(_project);
            RemoveBadReferences();
        }

        public override void Delete()
        {
            evnt?.Delete();
            base.Delete();
        }
    }
}
