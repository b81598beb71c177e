/*
 * Loads an assembly from a directory and file name joined with Path.Combine; Assembly.LoadFrom
 * throws if the file cannot be loaded.
 */
#region Using directives

using System;
using System.Reflection;

#endregion

namespace NordaZa.DynamicAssembly
{
  public class AssemblyLoader
  {
    #region Public methods

    public Assembly LoadAssembly(string assemblyDirectory, string assemblyFilename)
    {
      return Assembly.LoadFrom(System.IO.Path.Combine(assemblyDirectory, assemblyFilename));
    }

    #endregion
  }
}
