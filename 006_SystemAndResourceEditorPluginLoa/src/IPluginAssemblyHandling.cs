/*
 * Finds plugin entry points and command modules in an already loaded assembly by reflection.
 * FindIPluginsInAssembly creates one instance of each exported concrete class that implements
 * IPlugin. If anything throws, it queues an Error on CorePlugins.ErrorQueue and returns an empty
 * list instead of rethrowing. FindIModuleContainersInAssembly picks exported concrete classes that
 * carry the Module attribute. It pairs each one with the PluginFunction-tagged methods that
 * FindPluginCommandsInModule collects. The plugin loaders call both methods and cache what they
 * return.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CorePlugins;
using CorePlugins.Attributes;
using CorePlugins.ErrorHandling;
using Module = CorePlugins.Attributes.Module;

#endregion

namespace SystemAndResourceEditorPluginLoader;

internal class IPluginAssemblyHandling
{
  /// <summary>
  /// Activator.CreateInstance uses the parameterless constructor, so a matching type without one
  /// throws into the general catch. When any instance fails, the instances already created are
  /// dropped and the result is empty.
  /// </summary>
  internal static List<IPlugin> FindIPluginsInAssembly(Assembly assembly)
  {
    var foundPlugins = new List<IPlugin>();

    try
    {
      // GetExportedTypes returns only public types. The IsClass and IsAbstract checks leave out
      // interfaces and abstract bases, which cannot be instantiated.
      foreach (var type in assembly.GetExportedTypes().Where(p =>
                 typeof(IPlugin).IsAssignableFrom(p) &&
                 p.IsClass &&
                 !p.IsAbstract))
      {
        var pluginUnityObject = (IPlugin?)Activator.CreateInstance(type);

        if (pluginUnityObject is not null)
          foundPlugins.Add(pluginUnityObject);
      }
    }
    catch (ReflectionTypeLoadException ex)
    {
      // A ReflectionTypeLoadException holds one loader exception per type that failed to load.
      // Each one is written out, followed by a blank line, so the queued message lists every
      // cause.
      var sb = new StringBuilder();

      sb.AppendLine($"{nameof(ReflectionTypeLoadException)} thrown loading assembly {assembly.FullName}");

      foreach (var exSub in ex.LoaderExceptions)
      {
        sb.AppendLine($"{exSub}");
        // The property pattern matches only a FileNotFoundException whose FusionLog is non-null
        // and non-empty, so no empty log section is written.
        if (exSub is FileNotFoundException { FusionLog: { Length: > 0 } } exFileNotFound)
        {
          sb.AppendLine("Fusion Log:");
          sb.AppendLine(exFileNotFound.FusionLog);
        }

        sb.AppendLine();
      }

      var error = new Error(sb.ToString());
      // The error is queued instead of thrown so the calling loader keeps running. The loaders
      // then see the empty list.
      CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);

      // Return empty list on load failure
      return new List<IPlugin>();
    }
    catch (Exception ex)
    {
      // The general catch records only the exception message, plus the fusion log when present,
      // not the stack trace.
      var sb = new StringBuilder();

      sb.AppendLine(
        $"Exception thrown while loading assembly: {assembly.FullName} - {ex.Message}");


      if (ex is FileNotFoundException { FusionLog: { Length: > 0 } } exFileNotFound)
      {
        sb.AppendLine("Fusion Log:");
        sb.AppendLine(exFileNotFound.FusionLog);
      }

      var error = new Error(sb.ToString());

      CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);

      // Return empty list on load failure
      return new List<IPlugin>();
    }

    return foundPlugins;
  }

  /// <summary>
  /// This method has no try/catch, so a reflection failure here reaches the loader that called it.
  /// </summary>
  internal static List<PluginCommandContainer> FindIModuleContainersInAssembly(Assembly assembly)
  {
    var foundModuleContainers = new List<PluginCommandContainer>();


    foreach (var iModuleType in assembly.GetExportedTypes().Where(p =>
               Attribute.GetCustomAttribute(p, typeof(Module)) is not null &&
               p.IsClass &&
               !p.IsAbstract))
    {
      var methods = FindPluginCommandsInModule(iModuleType);
      // The attribute is read again here only to store it. The filter above already guaranteed
      // that it exists.
      var iModuleAttribute = (Module?)Attribute.GetCustomAttribute(iModuleType, typeof(Module));

      foundModuleContainers.Add(new PluginCommandContainer
      {
        ModuleAttribute = iModuleAttribute,
        ModuleType = iModuleType,
        Commands = methods
      });
    }


    return foundModuleContainers;
  }

  /// <summary>
  /// GetMethods returns public methods, including inherited and static ones. Each tagged method
  /// becomes exactly one PluginCommand, paired with its attribute instance.
  /// </summary>
  private static List<PluginCommand> FindPluginCommandsInModule(Type moduleType)
  {
    var pluginCommands = new List<PluginCommand>();

    var toArray = moduleType
      .GetTypeInfo()
      .GetMethods()
      .Where(m => m.GetCustomAttribute(typeof(PluginFunction)) is not null)
      .ToArray();

    foreach (var method in toArray)
    {
      var function = method.GetCustomAttribute<PluginFunction>();

      if (function is null)
        throw new Exception("function is null");

      pluginCommands.Add(new PluginCommand
      {
        Function = function,
        Method = method
      });
    }

    return pluginCommands;
  }
}
