using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using CytaLin.Logger;
using CytaLin.Commons.Enumerations;

namespace CytaLin
{
	/// <summary>
	/// Log
	/// </summary>
	public sealed class Log : ICytaLin
	{
		#region Consts

		public const string DEFAULT_LOGGER_NAME = "Log4Net";

		#endregion

		#region Fields

		private IAbLogger _logger;
		private AppInformation _appInformation;

		#endregion

		#region Properties

		/// <summary>
		/// True, if the _logger was initialized
		/// </summary>
		public bool IsInitialized => _logger != null && _logger.IsInitialized;

		/// <summary>
		/// The target of the logging
		/// </summary>
		public string Target => _logger == null ? string.Empty : _logger.Target;

		/// <summary>
		/// IsUnlocked - true, if the target is opened in shared mode (through the Unlock method).
		/// </summary>
		public bool IsUnlocked => _logger != null && _logger.IsUnlocked;

		public CytaLinStatus Status => _logger == null ? CytaLinStatus.NotInitialized : _logger.Status;

		/// <summary>
		/// The log created last, for code that is not handed a logger.
		/// </summary>
		public static ICytaLin Instance { get; set; }

		#endregion

		#region Plumbing

		/// <summary>
		/// Constructor for logging
		/// </summary>
		/// <param name="appInformation">appInformation for defining the application name, application path, install directory, data directory for logging</param>
		/// <param name="torteTroVersion">TorteTro version</param>
		/// <param name="cytaLinLevel">CytaLin Level</param>
		/// <param name="target">Target for logging</param>
		/// <param name="bufferedLogItemsCount">Amount of items to save in the memory, which can be read through the interface</param>
		/// <param name="loggerName">_logger name</param>
		/// <param name="maximumTargetCount">Maximum number of file rolling for logging</param>
		/// <param name="maximumTargetSize">Maximum size for each file that will be written</param>
		/// <param name="logSystemInformation">Should system information like user, os be logged on initialization?</param>
		/// <param name="logAppInformation">Should app information like processname be logged on initialization?</param>
		public Log(AppInformation appInformation, string torteTroVersion, CytaLinLevel cytaLinLevel = CytaLinLevel.Info, object target = null, int bufferedLogItemsCount = 50, int maximumTargetCount = -1, int maximumTargetSize = -1, string loggerName = DEFAULT_LOGGER_NAME, bool logSystemInformation = true, bool logAppInformation = true)
		{
			// The wrapper is created before the argument check, so an ArgumentException still
			// leaves _logger set on the instance it is thrown from.
			_logger = new Log4Net { CallingType = typeof(Log) };

			// A null appInformation is allowed only with an explicit target, because the default
			// log path is derived from appInformation.
			if (appInformation == null && target == null)
				throw new ArgumentException("Either _appInformation or target must be set to a value.");

			_appInformation = appInformation;

			// Startup may throw DirectoryNotFoundException when no target is given and the app
			// data directory is missing; this is not caught here.
			_logger.Startup(appInformation, cytaLinLevel, target, bufferedLogItemsCount, maximumTargetCount, maximumTargetSize, loggerName);

			if (logSystemInformation)
			{
				// Runs after Startup so these lines go through the configured appenders; each line
				// is filtered by the chosen level, so at Warn or above none of it is written.
				LogSystemInformation();
			}

			if (logAppInformation)
			{
				LogAppInformation(torteTroVersion);
			}

			Instance = this;
		}

		#endregion

		#region Startup / Shutdown

		/// <summary>
		/// Flush pending tasks
		/// </summary>
		/// <returns></returns>
		public Task Flush() => _logger.Flush();

		/// <summary>
		/// Shuts down the _logger and finalizes all logging
		/// </summary>
		public void Shutdown() => _logger.Shutdown();

		/// <summary>
		/// Opens the Log-file in readOnly-mode. Call this if you need to read the Log-file.
		/// </summary>
		public void Unlock() => _logger.Unlock();

		/// <summary>
		/// Locks the Log-file again after call to Unlock. If the Log-file is already locked, nothing happens.
		/// </summary>
		public void Lock() => _logger.Lock();

		#endregion

		#region Debugging

		/// <summary>
		/// All public logging calls swallow failures so logging never breaks the host; the
		/// exception surfaces only when a debugger is attached.
		/// </summary>
		public void Debug(object message)
		{
			try
			{
				_logger.Debug(message);
			}
			catch(Exception ex)
			{
				// Rethrowing with "throw ex" resets the stack trace to this frame.
				if (Debugger.IsAttached) throw ex;
			}
		}

		public void Debug(object message, Exception exception)
		{
			try
			{
				_logger.Debug(message, exception);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}


		public void Info(object message)
		{
			try
			{
				_logger.Info(message);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}

		public void Info(object message, Exception exception)
		{
			try
			{
				_logger.Info(message, exception);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}


		public void Warn(object message)
		{
			try
			{
				_logger.Warn(message);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}

		public void Warn(object message, Exception exception)
		{
			try
			{
				_logger.Warn(message, exception);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}


		public void Error(object message)
		{
			try
			{
				_logger.Error(message);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}

		public void Error(object message, Exception exception)
		{
			try
			{
				_logger.Error(message, exception);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}


		public void Fatal(object message)
		{
			try
			{
				_logger.Fatal(message);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}

		public void Fatal(object message, Exception exception)
		{
			try
			{
				_logger.Fatal(message, exception);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) throw ex;
			}
		}

		#endregion

		#region Systeminformation

		private void LogSystemInformation()
		{
			try
			{
				// User lookup has its own catch so a failure there still lets the runtime and OS
				// lines be logged.
				try
				{
					Info("Logged-In User: " + AlbeLix.Helper.UserHelper.GetLoggedInUserName(false));
					Info("Context-User: " + AlbeLix.Helper.UserHelper.GetUserName(false));
				}
				catch (Exception ex)
				{
					Error("Error while fetching User Information",ex);
				}

				Info("Environment.Is64BitOperatingSystem: " + (Environment.Is64BitOperatingSystem ? "True" : "False"));
				Info("Environment.Is64BitProcess: " + (Environment.Is64BitProcess ? "True" : "False"));
				Info(".NET Runtime: " + Environment.Version);

				Info("OS: " + AlbeLix.Helper.WindowsVersionHelper.VersionString);
			}
			catch (Exception ex)
			{
				try
				{
					// Error itself swallows failures unless a debugger is attached, so this inner
					// catch is reached only in that case.
					Error(ex);
				}
				catch (Exception logException)
				{
					if (Debugger.IsAttached) throw logException;
				}
			}
		}

		#endregion

		#region AppInformation

		private void LogAppInformation(string torteTroVersion)
		{
			// The version line is written even when _appInformation is null, which is why it comes
			// before the null return.
			if (!string.IsNullOrWhiteSpace(torteTroVersion))
				Info("TorteTro-Version: " + torteTroVersion);

			if (_appInformation == null)
				return;

			try
			{
				foreach (var info in GetPropertyInfos(_appInformation))
				{
					Info(info);
				}

				if (_appInformation.AdditionalParameters != null)
				{
					foreach (var additionalParameter in _appInformation.AdditionalParameters)
					{
						Info("AppInformation.AdditionalParameters." + additionalParameter.Key + ": " + additionalParameter.Value);
					}
				}

				// Process.GetCurrentProcess returns a disposable Process object that is not
				// disposed here.
				Info("Process Name: " + Process.GetCurrentProcess().ProcessName.Trim());
				Info("Current Working Directory: " + System.IO.Directory.GetCurrentDirectory());
				Info("App Directory: " + AlbeLix.Helper.ApplicationPathHelper.GetApplicationPath());
			}
			catch (Exception ex)
			{
				try
				{
					Error(ex);
				}
				catch (Exception logException)
				{
					if (Debugger.IsAttached) throw logException;
				}
			}
		}

		/// <summary>
		/// Yields "Type.Property: value" lines; properties whose type comes from outside the core
		/// library (mscorlib) are recursed into and prefixed with the declaring type name, e.g.
		/// "AppInformation.Paths.Data: C:\x".
		/// </summary>
		private IEnumerable<string> GetPropertyInfos(object o, string parent = null)
		{
			var t = o.GetType();
			var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (var prp in props)
			{
				// A null nested value makes o.GetType() throw on recursion; the caller's catch
				// then ends the property dump.
				if (prp.PropertyType.Assembly != typeof(object).Assembly)
				{
					// The parent passed on is only the immediate type name, so deeper nesting
					// keeps one level of prefix, not the full path.
					foreach (var info in GetPropertyInfos(prp.GetValue(o, null), t.Name))
						yield return info;
				}
				else
				{
					// Dictionaries are skipped because their ToString gives only the type name;
					// AdditionalParameters is logged per entry instead.
					if (prp.PropertyType.Name.Equals("Dictionary`2") && prp.PropertyType.Namespace.Equals("System.Collections.Generic"))
					{
						// Ignore Dictionaries
						continue;
					}

					var value = prp.GetValue(o, null);
					var stringValue = value != null ? value.ToString() : "";

					var info = t.Name + "." + prp.Name + ": " + stringValue;
					if (string.IsNullOrWhiteSpace(parent))
						yield return info;
					else
						yield return parent + "." + info;
				}
			}
		}
		#endregion

		#region Fetch Buffered Log Items
		/// <summary>
		/// Returns an empty list when the queue appender is gone, e.g. after Shutdown.
		/// </summary>
		public List<string> FetchBufferedLogItems() => _logger.FetchBufferedLogItems();
		
		#endregion

	}
}
