/*
 * Started by Autofac through IStartable; Stop is its only other member.
 */
using Autofac;

namespace SyncManager.Interfaces.Services
{
    public interface ITaskbarNotificationIconService : IStartable
    {
        void Stop();
    }
}
