using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace AlbeLix.Commands
{
    public class OpenFileWithDefaultProgramCommand : ICommand
    {
        /// <summary>
        /// Checks if the file exists.
        /// </summary>
        /// <param name="parameter">The file path.</param>
        /// <returns>true if the file exists</returns>
        public bool CanExecute(object parameter)
        {
            // A null parameter gives File.Exists(null), which returns false, so the command is
            // disabled.
            return File.Exists(parameter?.ToString());
        }

        /// <summary>
        /// Opens a file with the default program (like notepad for txt files or the default proram for pdfs)
        /// </summary>
        /// <param name="parameter">File path to the file.</param>
        public void Execute(object parameter)
        {
            // Checked again because Execute can be called without CanExecute; a null parameter
            // throws here.
            if (!File.Exists(parameter.ToString()))
            {
                return;
            }
            try
            {
                // On .NET Framework, Process.Start with a path uses the shell's file association.
                // Failures such as no associated program are swallowed.
                Process.Start(parameter.ToString());
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // WPF requeries on focus and input changes, so the enabled state follows files
                // appearing or vanishing only at those moments.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
