/*
 * Wraps log4net so each message goes, through one shared pattern layout, to a trace appender, an
 * asynchronous rolling file appender and an in-memory queue of recent entries. Startup configures
 * a log4net repository and moves _status from NotInitialized or ShutDown through Restarting to
 * Initialized. The level methods throw in NotInitialized or ShutDown and silently drop messages
 * while Restarting or ShuttingDown; otherwise they filter by _currentLogLevel before calling
 * log4net. Unlock and Lock rebuild everything through Restart with a different file locking model,
 * reusing the settings that StartupInternal saved in the private fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using CytaLin.Commons.Enumerations;
using CytaLin.Models.Logger.Appender;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace CytaLin.Logger
{
	/// <summary>
	/// Wrapper-Class for Log4Net
	/// </summary>
	internal class Log4Net : IAbLogger
	{
		#region Private Fields

		private string _conversionPattern;
		/// <summary>
		/// Defaults used when maximumTargetCount or maximumTargetSize is not positive; once
		/// overwritten, they keep the last positive value for later restarts.
		/// </summary>
		private int _numberOfBackups = 5;
		private string _logFileSize = "1MB";

		private int _bufferedLogItemsCount;

		private ILog _log;
		private string _logFilePath;

		/// <summary>
		/// Level filtering happens here rather than in log4net, whose root level is set to All.
		/// </summary>
		private CytaLinLevel _currentLogLevel;

		private AsyncRollingFileAppender _rollingFileAppender;
		private TraceAppender _traceAppender;
		private Log4NetQueueAppender _queueAppender;

		private CytaLinStatus _status;

		private AppInformation _appInformation;
		private FileAppender.LockingModelBase _lockingModel;

		private object _currentTarget;
		private int _maximumTargetCount;
		private int _maximumTargetSize;

		private bool _isUnlocked;

		#endregion

		#region Properties

		/// <summary>
		/// Passed to log4net as the stack boundary type, so the %class.%method part of each line
		/// names the caller of that type; Log sets it to typeof(Log).
		/// </summary>
		public Type CallingType { get; set; }

		/// <summary>
		/// IsUnlocked - true, if the target is opened in shared mode (through the Unlock method).
		/// </summary>
		public bool IsUnlocked => _isUnlocked;

		public CytaLinStatus Status => _status;

		/// <summary>
		/// True, if the _logger was initialized
		/// </summary>
		public bool IsInitialized => _status != CytaLinStatus.NotInitialized && _status != CytaLinStatus.ShutDown;

		/// <summary>
		/// The target of the logging
		/// </summary>
		public string Target => _logFilePath;

		#endregion

		#region Startup / Shutdown

		/// <summary>
		/// A call while Initialized, Restarting or ShuttingDown returns without doing anything.
		/// Status becomes Restarting before setup, so messages logged during setup are dropped
		/// rather than throwing, and the file is held with an exclusive lock.
		/// </summary>
		public void Startup(AppInformation appInformation, CytaLinLevel cytaLinLevel = CytaLinLevel.Info, object target = null, int bufferedLogItemsCount = 50, int maximumTargetCount = -1, int maximumTargetSize = -1, string loggerName = "Log4Net")
		{
			if (_status != CytaLinStatus.NotInitialized && _status != CytaLinStatus.ShutDown)
				return;

			_isUnlocked = false;
			_status = CytaLinStatus.Restarting;

			StartupInternal(appInformation, new log4net.Appender.FileAppender.ExclusiveLock(), cytaLinLevel, target, bufferedLogItemsCount, maximumTargetCount, maximumTargetSize, loggerName);
		}

		private void StartupInternal(AppInformation appInformation, FileAppender.LockingModelBase lockingModel, CytaLinLevel cytaLinLevel = CytaLinLevel.Info, object target = null, int bufferedLogItemsCount = 50, int maximumTargetCount = -1, int maximumTargetSize = -1, string loggerName = "Log4Net")
		{
			_currentLogLevel = cytaLinLevel;
			_bufferedLogItemsCount = bufferedLogItemsCount;

			_appInformation = appInformation;

			// Example: maximumTargetSize 10 gives "10MB", while -1 keeps the current value ("1MB"
			// on first start); likewise maximumTargetCount 3 gives 3 backups and -1 keeps 5.
			_logFileSize = maximumTargetSize > 0 ? $"{maximumTargetSize}MB" : _logFileSize;
			_numberOfBackups = maximumTargetCount > 0 ? maximumTargetCount : _numberOfBackups;

			_lockingModel = lockingModel;

			_maximumTargetCount = maximumTargetCount;
			_maximumTargetSize = maximumTargetSize;
			_currentTarget = target;

			if (target != null)
			{
				// A target that is not a string leaves _logFilePath null.
				_logFilePath = target as string;
			}
			else
			{
				// Without a target, the file is logfile.log in the application's local data
				// directory, which must already exist; otherwise status returns to NotInitialized
				// so Startup can be tried again.
				var applicationLocalAppFileDataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation);
				if (!Directory.Exists(applicationLocalAppFileDataPath))
				{
					_status = CytaLinStatus.NotInitialized;
					throw new DirectoryNotFoundException(applicationLocalAppFileDataPath);
				}

				_logFilePath = Path.Combine(applicationLocalAppFileDataPath, @"logfile.log");
			}

			Hierarchy hierarchy;
			// The default name uses the shared default repository; any other name reuses the
			// repository of that name, or creates it if it does not exist yet.
			if (loggerName == Log.DEFAULT_LOGGER_NAME)
			{
				hierarchy = (Hierarchy)LogManager.GetRepository();
			}
			else
			{
				// Array.Find returns null when no repository has that name, and a new Hierarchy
				// repository is then created.
				ILoggerRepository existingRepository = Array.Find(LogManager.GetAllRepositories(), r => r.Name == loggerName);
				hierarchy = (Hierarchy)(existingRepository ?? LogManager.CreateRepository(loggerName, typeof(Hierarchy)));
			}

			_conversionPattern = @"%date  [%-5level] [Thread: %thread] (%class.%method) - %message%newline";

			var patternLayout = new PatternLayout {ConversionPattern = _conversionPattern};
			// ActivateOptions must run after ConversionPattern is set for the layout to use it.
			patternLayout.ActivateOptions();

			// create rolling file appender
			_rollingFileAppender = new AsyncRollingFileAppender
			{
				AppendToFile = true,
				File = _logFilePath, // _logger filename
				Layout = patternLayout
			};


			// Rolling options and LockingModel are set before ActivateOptions;
			// PreserveLogFileNameExtension is assigned after it, so whether it takes effect on the
			// file already opened depends on log4net.
			_rollingFileAppender.LockingModel = _lockingModel;
			_rollingFileAppender.MaxSizeRollBackups = _numberOfBackups;
			_rollingFileAppender.MaximumFileSize = _logFileSize;
			_rollingFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
			_rollingFileAppender.StaticLogFileName = true;
			_rollingFileAppender.ActivateOptions();

			_rollingFileAppender.PreserveLogFileNameExtension = true; // By default, Log4net overwrite frameworkLog.log file name to frameworkLog.log.1.log

			// create trace logger
			_traceAppender = new TraceAppender
			{
				Layout = patternLayout
			};

			_queueAppender = new Log4NetQueueAppender(_bufferedLogItemsCount)
			{
				Layout = patternLayout
			};


			// add trace, rolling file and queue appenders
			hierarchy.Root.AddAppender(_traceAppender);
			hierarchy.Root.AddAppender(_rollingFileAppender);
			hierarchy.Root.AddAppender(_queueAppender);

			// The root accepts every level so that the level checks in this class alone decide
			// what is written.
			hierarchy.Root.Level = Level.All;
			hierarchy.Configured = true;

			// get _logger instance
			_log = LogManager.GetLogger(hierarchy.Name, loggerName);

			_status = CytaLinStatus.Initialized;
		}

		/// <summary>
		/// Flush pending tasks
		/// </summary>
		/// <returns></returns>
		public async Task Flush()
		{
			// Requires a prior Startup, since _rollingFileAppender is created there.
			await _rollingFileAppender.Flush();
		}

		public void Shutdown()
		{
			// ShuttingDown makes the level methods return silently while the appenders are being
			// closed.
			_status = CytaLinStatus.ShuttingDown;

			var hierarchy = (Hierarchy)LogManager.GetRepository();
			hierarchy.Root.RemoveAllAppenders();

			if (_rollingFileAppender != null)
			{
				// Closing the async appender drains its pending queue and stops its background
				// task before the file is closed.
				_rollingFileAppender.Close();
				_rollingFileAppender = null;
			}

			if (_queueAppender != null)
			{
				_queueAppender.Close();
				_queueAppender = null;
			}

			// LogManager.Shutdown shuts down every log4net repository, not only the one used here.
			LogManager.Shutdown();

			_status = CytaLinStatus.ShutDown;
		}

		public void Unlock()
		{
			// MinimalLock opens the file only for each write, so other processes can read it in
			// between.
			Restart(new FileAppender.MinimalLock());
			_isUnlocked = true;
		}

		public void Lock()
		{
			Restart(new FileAppender.ExclusiveLock());
			_isUnlocked = false;
		}

		/// <summary>
		/// Only an Initialized logger is restarted; otherwise nothing happens. The old appenders
		/// are closed first so the new file appender can open the same file, and StartupInternal is
		/// called rather than Startup, which always uses an exclusive lock.
		/// </summary>
		private void Restart(FileAppender.LockingModelBase lockingModel)
		{
			// Do not restart when not initialized
			if (!IsLoggerRunning())
				return;

			// Shutdown/Startup
			Shutdown();

			_lockingModel = lockingModel;

			_status = CytaLinStatus.Restarting;
			StartupInternal(_appInformation, _lockingModel, _currentLogLevel, _currentTarget, _bufferedLogItemsCount, _maximumTargetCount, _maximumTargetSize);
		}

		#endregion

		#region Fetch Buffered Log Items

		/// <summary>
		/// Returns an empty list before Startup and after Shutdown, when no queue appender exists.
		/// </summary>
		public List<string> FetchBufferedLogItems()
		{
			var logItems = new List<string>();
			if (_queueAppender != null)
			{
				logItems = _queueAppender.GetBufferedItemsAsStrings();
			}

			return logItems;
		}

		#endregion

		#region Debugging

		public void Debug(object message)
		{
			// The order matters: ThrowExceptionIfNotInitialized throws in NotInitialized and
			// ShutDown, then IsLoggerRunning drops the message while Restarting or ShuttingDown.
			// Log catches these exceptions and rethrows them only when a debugger is attached.
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			Debug(message, null);
		}

		/// <summary>
		/// Example: with _currentLogLevel Info, Info &lt;= Debug is false, so debug messages are
		/// dropped while Info, Warn, Error and Fatal calls pass their checks.
		/// </summary>
		public void Debug(object message, Exception exception)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			// Relies on CytaLinLevel being ordered from Debug up to Fatal, so a lower configured
			// level lets more through.
			if (_currentLogLevel <= CytaLinLevel.Debug)
				_log.Logger.Log(CallingType, Level.Debug, message, exception);
		}

		/// <summary>
		/// message?.Invoke() runs the delegate only once the level check passes, and a null
		/// delegate logs a null message.
		/// </summary>
		public void Debug(Func<object> message, Exception exception = null)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			if (_currentLogLevel <= CytaLinLevel.Debug)
				_log.Logger.Log(CallingType, Level.Debug, message?.Invoke(), exception);
		}


		public void Info(object message)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			Info(message, null);
		}

		public void Info(object message, Exception exception)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			if (_currentLogLevel <= CytaLinLevel.Info)
				_log.Logger.Log(CallingType, Level.Info, message, exception);
		}


		public void Warn(object message)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			Warn(message, null);
		}

		public void Warn(object message, Exception exception)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			if (_currentLogLevel <= CytaLinLevel.Warn)
				_log.Logger.Log(CallingType, Level.Warn, message, exception);
		}


		public void Error(object message)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			Error(message, null);
		}

		public void Error(object message, Exception exception)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			if (_currentLogLevel <= CytaLinLevel.Error)
				_log.Logger.Log(CallingType, Level.Error, message, exception);
		}


		public void Fatal(object message)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			Fatal(message, null);
		}

		public void Fatal(object message, Exception exception)
		{
			ThrowExceptionIfNotInitialized();

			if (!IsLoggerRunning())
				return;

			if (_currentLogLevel <= CytaLinLevel.Fatal)
				_log.Logger.Log(CallingType, Level.Fatal, message, exception);
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Throw Exception if Logger is not running
		/// </summary>
		private void ThrowExceptionIfNotInitialized()
		{
			// Restarting and ShuttingDown are not errors here; the callers drop messages in those
			// states instead.
			if (_status == CytaLinStatus.ShutDown || _status == CytaLinStatus.NotInitialized)
				throw new InvalidOperationException("Logger is not running.");
		}

		public bool IsLoggerRunning()
		{
			return _status == CytaLinStatus.Initialized;
		}
		#endregion

	}
}
