using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	/// <summary>
	/// The GMMoment allows us to make use of moments in a GMS2 timeline. We just store some basic information and the
	/// special code that the IDE has to fire at these different intervals; if it activates an action, then the actions
	/// are also stored here.
	/// </summary>
	[DataContract]
	public class GMMoment : ResourceBase
	{
		private int mMoment;
		private GMEvent mEvnt;

		[DataMember]
		public int moment
		{
			get => GetValue(mMoment);
			set => SetValueAndThrowChange(value, ref mMoment);
		}

		[DataMember]
		public GMEvent evnt
		{
			get => GetValue(mEvnt);
			set => SetValueAndThrowChange(value, ref mEvnt);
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
			// The event's parent must be set before its PostDeserialise runs, because its
			// collision defaults and patch hand-off use the parent. This assumes the event is
			// never null here.
			base.PostDeserialise(_project);
			evnt.parent = this;
			evnt.PostDeserialise(_project);
			RemoveBadReferences();
		}

		public override void Delete()
		{
			// The owned event is deleted first so its own resources are cleaned up before the
			// moment's.
			this.evnt?.Delete();
			base.Delete();
		}
	}
}
