/*
 * Gathers autostart entries from every source. It runs the folder, registry and task scheduler
 * controllers in that order and merges their items and errors into one Result, passing
 * includeDeactivated on to each.
 */
using System.Collections.Generic;
using VelneRa.Enums;
using VelneRa.Interfaces;
using VelneRa.Models;

namespace VelneRa
{
    public class VelneRaController : IStartupController
    {



        public Result<IAutostartEntry> GetAutostartEntries(bool includeDeactivated = false)
        {
            Result<IAutostartEntry> result = new Result<IAutostartEntry>();

            // New controllers are made on each call. The order of this list sets the order of the
            // merged items.
            List<IStartupController> controllerList = new List<IStartupController>();
            controllerList.Add(new AutostartFolderStartupController());
            controllerList.Add(new RegistryStartupController());
            controllerList.Add(new TaskSchedulerStartupController());

            foreach (IStartupController startupController in controllerList)
            {
                Result<IAutostartEntry> current = startupController.GetAutostartEntries(includeDeactivated);
                if (current.HasItems)
                {
                    result.Items.AddRange(current.Items);
                }

                if (current.HasErrors)
                {
                    result.Errors.AddRange(current.Errors);
                }
            }

            return result;

        }




    }
}
