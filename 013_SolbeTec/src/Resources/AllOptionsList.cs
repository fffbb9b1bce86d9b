/*
 * Lists the option modules present at run time and creates any option resources the current
 * project lacks. Modules rescans every loaded assembly for concrete GMOptionsBase subclasses on
 * each read, and AddMissingOptions reads it once to pick the serialisation metadata to
 * instantiate.
 */
namespace SolbeTec.Resources;

public class AllOptionsList : ILicenseModulesSource
{
	public IEnumerable<string> Modules => GetAllOptions();
	
	private List<string> GetAllOptions()
	{
		var _types = new List<Type>();
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] _assemblyTypes;
			try
			{
				_assemblyTypes = assembly.GetTypes();
			}
			catch (System.Reflection.ReflectionTypeLoadException e)
			{
				// When some types fail to load, this keeps the ones that did load.
				_assemblyTypes = e.Types.Where(t => t != null).ToArray();
			}
			var _all_instances = from type in _assemblyTypes
				where type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract
				select type;
			_types.AddRange(_all_instances);
		}

		// Turns type names into module names: GMFooOptions drops its first two characters and then
		// every "Options", which gives Foo.
		return _types
			.Select(x => x.Name)
			.Select(x => x.Remove(0, 2))
			.Select(x => x.Replace("Options", ""))
			.ToList();
	}

	public void AddMissingOptions()
	{
		List<string> options = Modules.ToList();

		var optionsResources 
			= SerialiseInfo.MetaData()
				.Where(_meta => options.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null);
		
		GMProject _project = ProjectInfo.Current;
		
		foreach (SerialiseMetaData md in optionsResources)
		{
			// An option counts as present when a stored option's type name equals md.name,
			// ignoring case.
			GMOptionsBase _optRes = _project.Options.FirstOrDefault(x => x?.GetType().Name.ToLower() == md.name.ToLower());
			var meta = md as ResourceMetaData;
			if (_optRes == null)
			{
				var _resource = meta.createResource();
				if (_resource != null)
					_project.AddResourceToStorage(_resource, false, true);
			}
		}
	}
}
