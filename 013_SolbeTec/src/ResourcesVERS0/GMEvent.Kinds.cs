namespace SolbeTec.Resources
{
	public partial class GMEvent
	{
		/// <summary>
		/// The kinds of event (an event's eventType), by number (the
		/// debugger matches collision events with the other object).
		/// </summary>
		public enum eventtype
		{
			Collision = 4,
		}

		/// <summary>The event's short localised name (as ResourcesHelper gives it).</summary>
		public string GetLocalisedShortName() => ResourcesHelper.GetLocalisedShortName(this);
	}
}
