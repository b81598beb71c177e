/*
 * Reads and writes one XML-serialized object of type T to a named file. Load returns null on any
 * failure, such as a missing or unparsable file, so callers can fall back to a fresh object; Save
 * swallows its failures.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

#endregion

namespace Alnetor.Launcher.Update.Configuration
{
  public class ConfigurationManager<T> where T : class
  {
    #region Public methods

    public ConfigurationManager(string configurationFile = "Launcher.cfg")
    {
      ConfigurationFile = configurationFile;
    }
    public string ConfigurationFile { get; set; }

    public void Save(T details)
    {
      var xmlSerializer = new XmlSerializer(typeof (T));
      try
      {
        // A relative file name here resolves against the current working directory, while Load
        // resolves it against the assembly's folder.
        using (TextWriter textWriter = new StreamWriter(ConfigurationFile))
        {
          xmlSerializer.Serialize(textWriter, details);
        }
      }
      catch (Exception)
      {
        // doesn't matter
      }
    }

    public T Load()
    {
      var xmlSerializer = new XmlSerializer(typeof(T));

      try
      {
        // The CodeBase URI is unescaped to get the folder of the executing assembly. An absolute
        // ConfigurationFile is used as is, because Path.Combine keeps a rooted second part.
        var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        using (TextReader textReader = new StreamReader(
          Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)), 
          ConfigurationFile)))
        {
          return xmlSerializer.Deserialize(textReader) as T;
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    #endregion
  }
}
