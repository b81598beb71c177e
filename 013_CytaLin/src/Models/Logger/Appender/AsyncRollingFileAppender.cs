/*
 * Moves file writing off the logging thread. Append filters each event and enqueues it under
 * _lockObject, while a background task started in the constructor dequeues events and passes them
 * to RollingFileAppender.Append. When the queue is empty, the task polls it every 10 ms. OnClose
 * waits for the queue to empty, sets _onClosing so the task ends and signals _manualResetEvent,
 * and only then lets the base class close the file.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Core;

namespace CytaLin.Models.Logger.Appender
{
	class AsyncRollingFileAppender : RollingFileAppender
	{
		private readonly Queue<LoggingEvent> _pendingTasks;
		private readonly ManualResetEvent _manualResetEvent;
		private readonly object _lockObject = new object();

		private bool _onClosing;
		private Task _loggingTask;

		public AsyncRollingFileAppender()
		{
			_pendingTasks = new Queue<LoggingEvent>();
			_manualResetEvent = new ManualResetEvent(false);

			Start();
		}

		/// <summary>
		/// Flush pending log items on the queue
		/// </summary>
		/// <returns></returns>
		public Task Flush()
		{
			// Completes when the queue is empty, meaning every event has been dequeued; the last
			// one may still be inside base.Append.
			return Task.Run(FlushQueue);
		}

		protected override void Append(LoggingEvent[] loggingEvents)
		{
			foreach (var loggingEvent in loggingEvents)
			{
				Append(loggingEvent);
			}
		}

		protected override void Append(LoggingEvent loggingEvent)
		{
			if (FilterEvent(loggingEvent))
			{
				Enqueue(loggingEvent);
			}
		}

		protected override void OnClose()
		{
			FlushQueue();

			_onClosing = true;
			// Waits at most ten seconds for LogMessages to finish and signal; base.OnClose runs
			// either way.
			_manualResetEvent.WaitOne(System.TimeSpan.FromSeconds(10));

			base.OnClose();
		}

		private void FlushQueue()
		{
			// Hold on until queue is empty
			while (_pendingTasks.Count > 0)
			{
				continue;
			}
		}

		private void Start()
		{
			if (!_onClosing)
			{
				_loggingTask = GetLogMessagesThread();
				_loggingTask.Start();
			}

		}

		private Task GetLogMessagesThread()
		{
			return new Task(LogMessages);
		}

		private void LogMessages()
		{
			while (!_onClosing)
			{
				LoggingEvent loggingEvent;
				// On closing, this loop breaks with loggingEvent null, which the check below
				// skips.
				while (!DeQueue(out loggingEvent))
				{
					Thread.Sleep(10);

					if (_onClosing)
					{
						break;
					}

				}
				if (loggingEvent != null)
				{
					base.Append(loggingEvent);
				}
			}

			_manualResetEvent.Set();
		}

		private void Enqueue(LoggingEvent loggingEvent)
		{
			lock (_lockObject)
			{
				_pendingTasks.Enqueue(loggingEvent);
			}
		}

		private bool DeQueue(out LoggingEvent loggingEvent)
		{
			lock (_lockObject)
			{
				if (_pendingTasks.Count > 0)
				{
					loggingEvent = _pendingTasks.Dequeue();
					return true;
				}

				loggingEvent = null;
				return false;
			}

		}

	}
}
