using SyncManager.Core.Paths;

namespace SyncManager.Application;

/// <summary>
/// Named system-wide lock per profile id, namespaced by the storage scope, so the app and
/// the CLI sharing one scope cannot execute the same profile concurrently.
/// </summary>
public sealed class ProfileLockProvider : IProfileLockProvider
{
    private readonly string _scopeHash;

    /// <summary>
    /// The scope is upper-cased before hashing so scopes differing only in case share locks; only
    /// the first 16 hex chars are kept for the name.
    /// </summary>
    public ProfileLockProvider(string scope)
        => _scopeHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(scope.ToUpperInvariant()))).Substring(0, 16);

    public IDisposable? TryAcquire(int profileId)
    {
        // The Local\ prefix limits the named semaphore to the current session.
        var name = $@"Local\SyncManager.{_scopeHash}.Profile.{profileId}";
        var semaphore = new Semaphore(1, 1, name);
        // Zero timeout: never waits; a held lock means the caller gets null at once.
        if (!semaphore.WaitOne(0))
        {
            semaphore.Dispose();
            return null;
        }

        return new Releaser(semaphore);
    }

    private sealed class Releaser : IDisposable
    {
        private Semaphore? _semaphore;

        public Releaser(Semaphore semaphore) => _semaphore = semaphore;

        public void Dispose()
        {
            // Exchange makes Dispose idempotent, so a double dispose never releases the semaphore
            // twice.
            var s = Interlocked.Exchange(ref _semaphore, null);
            if (s is null) return;
            s.Release();
            s.Dispose();
        }
    }
}
