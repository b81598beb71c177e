/*
 * Main window and exit control; as an Autofac IStartable, it is started when the container is
 * built.
 */
using Autofac;

namespace SyncManager.Interfaces.Services
{
    public interface IApplicationLifecycleService : IStartable
    {
        void ForceExit();
        void CloseMainWindow();
        void ShowMainWindow();
        void HideMainWindow(bool showInTaskbar);
        bool CanExitApplication();
    }
}
