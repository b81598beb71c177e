/*
 * Contract for a logger backend. Startup configures it with level, target, buffer size, rolling
 * limits and repository name. The level methods write messages, Unlock and Lock change how the
 * target file is held, FetchBufferedLogItems returns recent formatted entries, and Shutdown ends
 * it. Log holds one of these, created as a Log4Net, and forwards its calls to it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlbeLix.Models;
using CytaLin.Commons.Enumerations;

namespace CytaLin.Commons.Interfaces
{
    interface IAbLogger
    {
        string Target { get; }
        Type CallingType { get; set; }

        CytaLinStatus Status { get; }
        bool IsUnlocked { get; }
        bool IsInitialized { get; }

        void Startup(AppInformation appInformation, CytaLinLevel cytaLinLevel = CytaLinLevel.Info, object target = null, int bufferedLogItemsCount = 50, int maximumTargetCount = -1, int maximumTargetSize = -1, string loggerName = "Log4Net");
        void Shutdown();
		void Unlock();
		void Lock();

		List<string> FetchBufferedLogItems();

		void Debug(object message);
		void Debug(object message, Exception exception);
		/// <summary>
		/// The Func overload defers building the message; Log4Net invokes it only after the Debug
		/// level check passes.
		/// </summary>
		void Debug(Func<object> message, Exception exception = null);

		void Info(object message);
		void Info(object message, Exception exception);

		void Warn(object message);
		void Warn(object message, Exception exception);

		void Error(object message);
		void Error(object message, Exception exception);

		void Fatal(object message);
		void Fatal(object message, Exception exception);

		Task Flush();
    }
}
