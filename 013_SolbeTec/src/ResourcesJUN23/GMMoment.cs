/*
 * Models a moment that pairs an integer with an event, with no path of its own and its parent's
 * directory. Loading links the event back to the moment, and deleting a moment deletes its event
 * first.
 */
using System.Runtime.Serialization;
using SolbeTec.ProjectToolLib;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMMoment : ResourceBase
    {
        private int mMoment;
        private GMEvent mEvnt;

        [DataMember]
        public int moment
        {
            get { return GetValue(mMoment); }
            set { SetValueAndThrowChange(value, ref mMoment); }
        }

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
            // Resolves through the parent, giving null when there is none.
            return parent?.GetDirectory(_name);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The event is parented to this moment before its own PostDeserialise runs, and
            // RemoveBadReferences runs last.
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
