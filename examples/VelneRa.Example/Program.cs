using System;
using VelneRa;
using VelneRa.Interfaces;

namespace VelneRa.Example
{
    /// <summary>
    /// Lists all autostart entries (startup folders, registry, Task Scheduler), deactivated ones too,
    /// and the sources that could not be read.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var result = new VelneRaController().GetAutostartEntries(true);
            foreach (IAutostartEntry entry in result.Items)
                Console.WriteLine($"{entry.Location,-13} {entry.Status,-11} {entry.Name}: {entry.PathWithParameter}");
            foreach (Exception error in result.Errors)
                Console.WriteLine("not readable: " + error.Message);
        }
    }
}
