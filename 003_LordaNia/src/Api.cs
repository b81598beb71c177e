using System;
using LordaNia.Model;

namespace LordaNia
{
  public static class Api
  {
    /// <summary>
    /// Liefert für die angegebene Umgebungsvariable mit System.Environment.GetFolderPath(folder) den Ordner-Pfad zurück.
    /// Versucht diesen Namen in der aktuell installierten Sprache zu holen.
    /// Fällt dies fehl, wird der einfache Ordner-Namen aus dem Pfad geholt.
    /// </summary>
    /// <param name="folder">Umgebungsvariable <see cref="Environment.SpecialFolder"/>z</param>
    /// <returns>Ordner-Pfad abhängig von den Rechten des ausführenden Windows-Accounts</returns>
    public static string GetDisplayNameForFolder(Environment.SpecialFolder folder)
    {
      // The display name is resolved by FolderApi from the path alone. It does not follow the
      // language selected in Language.
      return FolderApi.GetDisplayName(Environment.GetFolderPath(folder));
    }
  }
}
