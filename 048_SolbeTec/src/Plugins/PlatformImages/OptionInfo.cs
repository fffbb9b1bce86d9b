using System.Reflection;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.PlatformImages;

/// <summary>
/// One image file the generator writes for a platform option (written from its callers): the options' adapter and
/// the option's setter, the file (a reference path under ${options_dir}, in the options' configuration) and the path
/// the option's entry names.
/// </summary>
public class OptionInfo
{
	public ResourceAdapter Adapter { get; set; }
	public MethodInfo Property { get; set; }
	public string Location { get; set; }
	public string LocationForResource { get; set; }
}
