/*
 * Logging contract with five severity methods, each also overloaded with an exception, plus
 * lifecycle members such as Flush, Shutdown and Status, and Lock and Unlock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaLin.Commons.Enumerations;

namespace CytaLin.Commons.Interfaces
{
    /// <summary>
    /// The logger the applications and libraries write to; <see cref="Log"/> implements it.
    /// </summary>
    public interface ICytaLin
    {
        bool IsInitialized { get; }
        bool IsUnlocked { get; }
        string Target { get; }
        /// <summary>
        /// Takes its values from CytaLinStatus, running from NotInitialized to ShutDown.
        /// </summary>
        CytaLinStatus Status { get; }

        Task Flush();
        /// <summary>
        /// The translator's App.OnExit calls this before the base exit handling runs.
        /// </summary>
        void Shutdown();
        void Unlock();
        void Lock();
        List<string> FetchBufferedLogItems();

        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }
}
