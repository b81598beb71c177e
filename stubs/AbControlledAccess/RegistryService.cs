// Stand-in for the maker's library AbControlledAccess, which lets executables write to folders
// under Windows Defender's controlled folder access. The stand-in changes nothing; it logs the
// executables it was asked to allow. Only the called members.
using System.Collections.Generic;
using AbControlledAccess.Services.Interfaces;
using CytaLin.Commons.Interfaces;

namespace AbControlledAccess.Services.Interfaces
{
    public interface IControlledAccessService
    {
        void AllowAccessToControlledFolders(IList<string> executables);
    }
}

namespace AbControlledAccess.Services
{
    public class RegistryService : IControlledAccessService
    {
        private readonly ICytaLin _logger;

        public RegistryService(ICytaLin logger)
        {
            _logger = logger;
        }

        public void AllowAccessToControlledFolders(IList<string> executables)
        {
            foreach (var executable in executables)
                _logger?.Info("Controlled folder access not changed (stand-in) for " + executable);
        }
    }
}
