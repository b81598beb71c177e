namespace DrabeRex.Model.Helper
{
    using System.Threading;

    /// <summary>
    /// Handles the mutex for local upload
    /// </summary>
    internal class UploadMutex
    {
        /// <summary>
        /// The local upload mutex guid
        /// </summary>
        private static readonly string _localUploadMutex = "WlzFsuOvTDgPpsof";

        /// <summary>
        /// Local mutex
        /// </summary>
        private static Mutex _mutex = null;

        /// <summary>
        /// Tells if the mutex is acquired
        /// </summary>
        private static bool _acquired = false;

        /// <summary>
        /// Try to register as a unique upload process. If already registered this method returns false
        /// </summary>
        /// <returns>true if unique upload, false otherwise</returns>
        public static bool Register()
        {            
            // Stays false whenever a mutex with this name already exists, i.e. another process is
            // uploading.
            bool register = false;
            // try to open an existing mutex
            try
            {
                // If opening succeeds another holder exists; the handle is closed at once since
                // only its existence matters.
                Mutex existing = Mutex.OpenExisting(_localUploadMutex);
                existing.Dispose();
            }
            catch (System.Exception)
            {
                // no running instances ...create a new unique one
                _mutex = new Mutex(false, _localUploadMutex);
                // acquire the mutex - only one app will ac 
                _acquired = _mutex.WaitOne();
                // Reached only when opening fails, which is taken to mean no other uploader;
                // WaitOne blocks until ownership is granted.
                register = true;
            }
            return register;
        }

        /// <summary>
        /// Release registered upload process
        /// </summary>
        public static void Unregister()
        {
            // Release has to run on the thread that acquired the mutex, or ReleaseMutex throws.
            if (_acquired)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
                _acquired = false;
            }
        }
    }
}
