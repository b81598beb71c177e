// Example: VelneRa's autostart inventory. Usage: VelneRaExample.exe [entry name]
// Lists the programs started at logon (registry Run keys, startup folders, scheduled tasks) with
// their status and rating page; with a name, deactivates that entry and activates it again.
using System;
using System.Linq;
using VelneRa;
using VelneRa.Enums;
using VelneRa.Rating;

namespace VelneRaExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var result = new VelneRaController().GetAutostartEntries(true);
            foreach (var entry in result.Items)
                Console.WriteLine($"{entry.Name} [{entry.Location}, {entry.AutorunType}, {entry.Status}] {entry.PathWithParameter}\n  {RatingHelper.GetUrlForAutostartShowUserComments("en", entry.Name)}");
            foreach (var error in result.Errors)
                Console.WriteLine("Not listed: " + error.Message);

            var chosen = args.Length > 0 ? result.Items.FirstOrDefault(e => e.Name == args[0]) : null;
            if (chosen == null)
                return;
            chosen.ChangeStatus(Status.Deactivated);
            Console.WriteLine(chosen.Name + " deactivated: " + chosen.Status);
            chosen.ChangeStatus(Status.Activated);
            Console.WriteLine(chosen.Name + " activated again: " + chosen.Status);
        }
    }
}
