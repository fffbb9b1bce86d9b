namespace SolbeTec.ResourcesLTS22
{
	/// <summary>
	/// Timeline moment: a time value plus the event that runs at it, stored inside the parent's
	/// directory.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class GMMoment : ResourceBase
	{
		#region Serialised Data

		int mMoment;
		[System.Runtime.Serialization.DataMember]
		public int moment
		{
			get { return GetValue(mMoment); }
			set { SetValueAndThrowChange(value, ref mMoment); }
		}

		GMEvent mEvnt;
		[System.Runtime.Serialization.DataMember]
		public GMEvent evnt
		{
			get { return GetValue(mEvnt); }
			set { SetValueAndThrowChange(value, ref mEvnt); }
		}

		#endregion


		// explicitly not using the moment verson here - its important that these pick up where the GMObject leaves off
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}

		// parent path is GMObject which is a folder(directory)
		public override string GetDirectory(string _name = null)
		{
			// Null when there is no parent.
			return parent?.GetDirectory(_name);
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// The event's parent is set before it deserialises so it can resolve its location
			// through this moment.
			evnt.parent = this;
			evnt.PostDeserialise(_project);
			RemoveBadReferences();
		}

		public override void Delete()
		{
			// The event is deleted first, while this moment still exists as its parent.
			evnt?.Delete();
			base.Delete();
		}
	}
}
