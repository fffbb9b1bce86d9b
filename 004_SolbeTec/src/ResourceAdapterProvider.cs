/*
 * Pairs each platform options resource type with the adapter type that wraps it, through
 * IProvideResourceAdapters. Each pair lists the resource type first and the adapter type second.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

public class ResourceAdapterProvider : IProvideResourceAdapters
{
	#region IProvideResourceAdapters Members

	/// <summary>
	/// Builds a fresh list on every call, so a caller may change what it receives without affecting
	/// later calls.
	/// </summary>
	public IEnumerable<Tuple<Type, Type>> ProvidedResourceAdapters()
	{
		// The Switch 2 adapter is written with its full name because it is declared in
		// Build.Resources, which this file does not import.
		return new List<Tuple<Type, Type>>
		{
			new Tuple<Type,Type>( typeof( GMAndroidOptions ), typeof( GMAndroidOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMAmazonFireOptions ), typeof( GMAmazonFireOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMHtml5Options ), typeof( GMHtml5OptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMiOSOptions ), typeof( GMiOSOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMLinuxOptions ), typeof( GMLinuxOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMMacOptions ), typeof( GMMacOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMMainOptions ), typeof( GMMainOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMPS4Options ), typeof( GMPS4OptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMPS5Options ), typeof( GMPS5OptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMSwitchOptions ), typeof( GMSwitchOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMSwitch2Options ), typeof( Build.Resources.GMSwitch2OptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMtvOSOptions ), typeof( GMtvOSOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMWindowsOptions ), typeof( GMWindowsOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMXboxSeriesXSOptions ), typeof( GMXboxSeriesXSOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMWasmOptions ), typeof( GMWasmOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof(GMOperaGXOptions ), typeof( GMOperaGXOptionsAdapter ) ),
			new Tuple<Type,Type>( typeof( GMRedditOptions ), typeof( GMRedditOptionsAdapter ) ),
		};
	}

	#endregion
}
