/*
 * Holds a feature name, a platform name and an override value.
 */
using System;

namespace SolbeTec.Core.Utils.Preferences
{
	public class ExclusionInfo
	{
		public String Feature;
		public String Platform;
		public String OverrideValue;
	}
}
