/*
 * Contract for taking a per-profile lock that hands back a disposable handle.
 */
using System;

namespace SyncManager.Application;

public interface IProfileLockProvider
{
    /// <summary>
    /// The nullable return allows the attempt to produce no handle.
    /// </summary>
    IDisposable? TryAcquire(int profileId);
}
