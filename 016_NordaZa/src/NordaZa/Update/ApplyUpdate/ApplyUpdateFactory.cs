/*
 * Builds the list of apply-update plugins from one source assembly. The first match wins: an
 * assembly named in ApplyUpdate.cfg in the download folder, then NordaZa.UpdateRoutines.dll in the
 * download folder, then the same DLL in the program folder. Every concrete type implementing
 * IApplyUpdate is created through its parameterless constructor and given the configuration
 * through Init. Load or creation failures are swallowed, so the caller may get an empty or partial
 * list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NordaZa.UpdateRoutines.Plugin.Base.ApplyUpdate;
using NordaZa.UpdateRoutines.Plugin.Base.Configuration;
using Alnetor.Launcher.Update.Configuration;

#endregion

namespace NordaZa.Update.ApplyUpdate
{
  public class ApplyUpdateFactory
  {
		private const string CustomizedApplyUpdateConfigFile = "ApplyUpdate.cfg";
    private const string NordaZaUpdateroutinesDll = "NordaZa.UpdateRoutines.dll";

    public List<IApplyUpdate> Create(UpdateConfiguration configuration)
    {
      var result = new List<IApplyUpdate>();
      // check if the customized update config file exits
      var customizedConfigFile = new FileInfo(Path.Combine(configuration.DownloadFolder, CustomizedApplyUpdateConfigFile));
      // Once the config file exists, the DLL fallbacks are skipped even if the file cannot be
      // parsed, and the list stays empty.
      if (customizedConfigFile.Exists)
      {
        // load custom configuration
        var configurationManager = new ConfigurationManager<CustomisedUpdateRoutine>(Path.Combine(configuration.DownloadFolder, CustomizedApplyUpdateConfigFile));
        var customApplyConfig = configurationManager.Load();
        if (customApplyConfig != null)
        {
          // No folder is passed, so the assembly is taken from DownloadFolder. A null
          // ApplyUpdateAssembly makes Path.Combine throw, which the catch turns into no plugins.
          AddApplyUpdateFromAssembly(configuration, customApplyConfig.ApplyUpdateAssembly, result);
        }
      }
      // check if in downloaded files a new NordaZa.UpdateRoutines.dll is there!
      else if (File.Exists(Path.Combine(configuration.DownloadFolder, NordaZaUpdateroutinesDll)))
      {
        // A freshly downloaded routines DLL is preferred over the installed one.
        AddApplyUpdateFromAssembly(configuration, NordaZaUpdateroutinesDll, result, configuration.DownloadFolder);
      }
      else if (File.Exists(Path.Combine(configuration.ProgramFolder, NordaZaUpdateroutinesDll)))
      {
        AddApplyUpdateFromAssembly(configuration, NordaZaUpdateroutinesDll, result, configuration.ProgramFolder);
      }

      return result;
    }

    private void AddApplyUpdateFromAssembly(UpdateConfiguration configuration, string assemblyName, List<IApplyUpdate> result, string folder = null)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(folder))
        {
          folder = configuration.DownloadFolder;
        }
        var assembly = Assembly.LoadFrom(Path.Combine(folder, assemblyName));
        var interfaceToFind = typeof(IApplyUpdate);

        // GetTypes throws ReflectionTypeLoadException when any type cannot load, and the catch
        // then leaves this assembly contributing nothing.
        var customTypes = assembly.GetTypes()
            .Where(p => interfaceToFind.IsAssignableFrom(p) && !p.IsInterface && !p.IsAbstract).ToArray();

        AddApplyUpdatePlugin(result, configuration, customTypes);
      }
      catch (Exception)
      {
        // doesn't matter
      }
    }

    private void AddApplyUpdatePlugin(List<IApplyUpdate> list, UpdateConfiguration configuration, params Type[] types)
    {
      foreach (var type in types)
      {
        // A throwing constructor or Init ends the loop, keeping the items already added.
        var item = (IApplyUpdate)Activator.CreateInstance(type);
        item.Init(configuration);
        list.Add(item);
      }
    }
  }
}
