/*
 * Represents a timeline moment: a time value and one GMEvent it owns. It has no own path, and its
 * directory comes from its parent. After loading, it makes itself the event's parent before
 * calling the event's PostDeserialise, so that the event's parent-type checks see a GMMoment, and
 * then it removes bad references. Delete removes the event before the moment itself.
 */
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMMoment : ResourceBase
    {
        private int mMoment;
        private GMEvent mEvnt;

        [DataMember]
        public int moment
        {
            get { return GetValue(mMoment, "moment"); }
            set { SetValueAndThrowChange(value, ref mMoment, "moment"); }
        }

        [DataMember]
        public GMEvent evnt
        {
            get { return GetValue(mEvnt, "evnt"); }
            set { SetValueAndThrowChange(value, ref mEvnt, "evnt"); }
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override string GetDirectory(string _name = null)
        {
            return parent?.GetDirectory(_name);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // A loaded moment must have an event; a null evnt throws here, unlike in Delete, which
            // tolerates null.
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
