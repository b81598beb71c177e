using System;
using AlbeLix.Models;
using WelraLor;

namespace WelraLor.Example
{
    /// <summary>
    /// Starts a program with the current user's logon through the registry Run key:
    /// "WelraLor.Example.exe PATH" adds the entry, "WelraLor.Example.exe PATH remove" removes it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = new AppInformation { AppId = 1, AppName = "Example", CompanyName = "Example" };
            var entry = AutostartEntryFactory.GetAutostartRegistryEntry(app, "Example", args[0]);
            if (args.Length > 1 && args[1] == "remove")
                entry.DeleteEntry();
            else
                entry.CreateEntry();
            Console.WriteLine("autostart enabled: " + entry.IsAutostartEnabled);
        }
    }
}
