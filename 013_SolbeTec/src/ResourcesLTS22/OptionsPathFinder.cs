/*
 * Derives an options resource's file name and folder from its type name.
 */
using System;

namespace SolbeTec.ResourcesLTS22
{
	public sealed class OptionsPathFinder : IResourcePathSource
	{
		readonly Type optionsType;

		internal OptionsPathFinder(Type optionsType)
		{
			this.optionsType = optionsType;
		}

		public string GetPath()
		{
			var optionsName = OptionsName;
			return $"options_{optionsName}.yy";
		}

		public string GetDirectory()
		{
			var optionsName = OptionsName;
			// Goes through FileIO.PathCombine, so the PlatformSafePath hook must be set; for
			// "GMWindowsOptions" this gives "options/windows".
			return FileIO.PathCombine("options", optionsName);
		}

		/// <summary>
		/// Replace strips every "GM" and "Options" anywhere in the name before lowercasing:
		/// "GMWindowsOptions" becomes "windows", so GetPath gives "options_windows.yy".
		/// </summary>
		internal string OptionsName => optionsType.Name.Replace("GM", "").Replace("Options", "").ToLower();
	}
}
