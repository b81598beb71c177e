/*
 * Keeps a list of logical disk value objects in step with WMI and raises PropertyChanged whenever
 * the list is replaced. Start runs a full Win32_LogicalDisk query through Update, then starts two
 * InternalMonitor instances, one for creation events and one for deletion events, each looping on
 * its own BackgroundWorker. A creation event appends one entry to a copy of the list, while a
 * deletion event reruns the full query. Every change assigns a new ArrayList, so handlers run on
 * worker threads as well as on the thread that called Start.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Management;
using DorvoTia.Model;
using DorvoTia.Util;

namespace DorvoTia.ModelView
{
	public class LogicalDiskMonitor : INotifyPropertyChanged
	{
		private const string InstanceCreationEvent = "__InstanceCreationEvent";
		private const string InstanceModificationEvent = "__InstanceModificationEvent";
		private const string InstanceOperationEvent = "__InstanceOperationEvent";

		private const string InstanceDeletionEvent = "__InstanceDeletionEvent";

		private readonly System.Collections.Generic.List<InternalMonitor> _monitors;
		private bool _monitoring;

		public static void PrintMom(ManagementBaseObject managementBaseObject, ManagementBaseObject old = null)
		{
			foreach (PropertyData prop in managementBaseObject.Properties)
			{
				if (old == null)
				{
					if (managementBaseObject.GetPropertyValue(prop.Name) == null) continue;
				}
				else if (object.Equals(managementBaseObject.GetPropertyValue(prop.Name),
					old.GetPropertyValue(prop.Name))) continue;
			}
		}

		public LogicalDiskMonitor(bool initiateAsync = true)
		{
			_monitors = new System.Collections.Generic.List<InternalMonitor>
			{
				new InternalMonitor(this, InstanceCreationEvent),
				new InternalMonitor(this, InstanceDeletionEvent),
			};
		}

		private static LogicalDiskVo CreateLogicalDiskVo(ManagementBaseObject disk)
		{
			return LogicalDiskHelper.CreateLogicalDiskVo(disk);
		}


		/// <summary>
		/// Rebuilds the whole list from a fresh query, dropping disks for which CreateLogicalDiskVo
		/// returns null.
		/// </summary>
		private void Update()
		{
			var logicalDisks = new ArrayList();
			foreach (ManagementBaseObject disk in GetLogicalDisks())
			{
				var logicalDiskVo = CreateLogicalDiskVo(disk);
				if (logicalDiskVo != null)
				{
					logicalDisks.Add(logicalDiskVo);
				}
			}
			LogicalDisks = logicalDisks;
		}

		public void Start()
		{
			if (_monitoring) return;

			// Update runs first so LogicalDisks is non-null before any creation event copies it.
			Update();

			_monitoring = true;

			foreach (InternalMonitor monitor in _monitors)
			{
				monitor.Start();
			}
		}

		/// <summary>
		/// Only requests cancellation; a worker blocked in WaitForNextEvent stops after its next
		/// event arrives.
		/// </summary>
		public void Stop()
		{
			if (!_monitoring) return;

			_monitoring = false;

			foreach (InternalMonitor monitor in _monitors)
			{
				monitor.Stop();
			}
		}

		private static ManagementObjectCollection GetLogicalDisks()
		{
			var sc = new ManagementScope(@"root\CIMV2");
			var wmiSearch = new ManagementObjectSearcher(sc, new WqlObjectQuery("SELECT * FROM Win32_LogicalDisk"));
			return wmiSearch.Get();
		}

		private ArrayList _logicalDisks;
		public ArrayList LogicalDisks
		{
			get { return _logicalDisks; }
			internal set
			{
				// ArrayList compares by reference here, so each new list raises the event even
				// when its contents are the same.
				if (object.Equals(value, _logicalDisks)) return;
				_logicalDisks = value;
				OnPropertyChanged("LogicalDisks");
			}
		}

		/// <summary>
		/// Runs one WMI event watcher on its own BackgroundWorker; _monitoring says whether it
		/// should be running, and the worker may still be busy after Stop.
		/// </summary>
		private class InternalMonitor
		{
			private readonly BackgroundWorker _worker;
			private readonly ManagementEventWatcher _watcher;
			private bool _monitoring;
			private readonly LogicalDiskMonitor _parent;
			private readonly string _eventName;

			public InternalMonitor(LogicalDiskMonitor logicalDiskMonitor, string eventName)
			{
				_eventName = eventName;
				_parent = logicalDiskMonitor;
				_worker = new BackgroundWorker();
				_worker.WorkerSupportsCancellation = true;
				_worker.WorkerReportsProgress = true;
				_worker.DoWork += WorkerOnDoWork;
				_worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
				_worker.Disposed += WorkerOnDisposed;
				var scope = new ManagementScope(@"root\CIMV2");
				// The query polls every 3 seconds for the given event class on Win32_LogicalDisk
				// instances.
				var wmiEvent = new WqlEventQuery(eventName, new TimeSpan(0, 0, 3),
					"TargetInstance ISA 'Win32_LogicalDisk'");
				_watcher = new ManagementEventWatcher(scope, wmiEvent);
			}

			private void WorkerOnDisposed(object sender, EventArgs eventArgs)
			{
			}

			private void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
			{
				// Started again while the cancelled worker still waited for its last event.
				lock (_worker)
					if (runWorkerCompletedEventArgs.Cancelled && _monitoring && !_worker.IsBusy) _worker.RunWorkerAsync();
			}

			public void Start()
			{
				// Guards against a second RunWorkerAsync, which throws while the worker is busy. A
				// worker still busy after Stop is started again when it completes.
				if (_monitoring) return;
				_monitoring = true;
				lock (_worker)
					if (!_worker.IsBusy) _worker.RunWorkerAsync();
			}

			public void Stop()
			{
				if (!_monitoring) return;
				_monitoring = false;

				if (_worker.IsBusy)
				{
					_worker.CancelAsync();
				}
			}

			private void WorkerOnDoWork(object sender, DoWorkEventArgs e)
			{
				// Cancellation is checked only between events, because WaitForNextEvent blocks
				// until one arrives.
				while (true)
				{
					if (_worker.CancellationPending)
					{
						e.Cancel = true;
						_watcher.Stop();
						break;
					}
					ManagementBaseObject wmiEvent = _watcher.WaitForNextEvent();
					if (wmiEvent == null) continue;
					{
						if (_eventName == InstanceCreationEvent)
						{

							var disk = wmiEvent.GetPropertyValue("TargetInstance") as ManagementBaseObject;
							// Copies the list instead of adding in place so the setter sees a new
							// reference and raises PropertyChanged.
							var logicalDisks = new ArrayList(_parent.LogicalDisks);
							var logicalDiskVo = CreateLogicalDiskVo(disk);
							if (logicalDiskVo != null)
							{
								logicalDisks.Add(logicalDiskVo);
							}
							_parent.LogicalDisks = logicalDisks;
						}
						else if (_eventName == InstanceDeletionEvent)
						{
							// A deletion is handled by a full requery rather than by removing one
							// entry.
							_parent.Update();
						}
					}
				}
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copies the handler first so a subscriber removed on another thread between the check
			// and the call cannot cause a call on null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
