/*
 * Watches for USB devices by polling DeviceHelper on a background thread and turning the
 * differences between snapshots into events. StartListener starts one runner thread under a lock.
 * StopListener cancels the shared token source and blocks, checking once a second, until that
 * thread ends; Dispose calls StopListener. The runner remembers the devices it has reported,
 * matching by SerialNumber when it is non-empty and by AccumulatedSerial otherwise. Each change
 * raises one device event, then one drive event per partition, all on the runner thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalnoRex.Helpers;
using TalnoRex.Helpers.Usb;
using MinoDor;

namespace SyncManager.Helper
{
    public class UsbDeviceListener : IDisposable
    {
        /// <summary>
        /// Replaced when a start follows a stop. Cancelling it is what ends the runner
        /// loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        private CancellationToken CancellationToken;
        /// <summary>
        /// Non-null once a listener has been started; StartListener does nothing while it is set,
        /// so a second start never creates a second thread.
        /// </summary>
        private Thread RunnerThread;
        /// <summary>
        /// The runner reads this on every wait, so it is changed only in StartListener before the
        /// thread starts.
        /// </summary>
        private int IntervalInMilliseconds = 5000;
        /// <summary>
        /// Serializes start and stop, so a start cannot slip in while a stop is waiting for the
        /// thread.
        /// </summary>
        private readonly object startstoplock = new object();

        /// <summary>
        /// The first argument is SerialNumber, or AccumulatedSerial when SerialNumber is null or
        /// empty.
        /// </summary>
        public delegate void UsbDeviceAddedArgs(string serialNumber, List<USBDevicePartition> device);

        public event UsbDeviceAddedArgs UsbDeviceAdded;

        public event UsbDeviceAddedArgs UsbDeviceRemoved;

        public delegate void DriveAddedArgs(USBDevicePartition partition);

        /// <summary>
        /// Raised once per partition, in list order, right after the matching device event.
        /// </summary>
        public event DriveAddedArgs DriveAdded;

        public event DriveAddedArgs DriveRemoved;

        public void Dispose()
        {
            StopListener();
        }

        public void StartListener(int IntervalInMilliseconds = 5000)
        {
            lock (startstoplock)
            {
                if (RunnerThread == null)
                {
                    this.IntervalInMilliseconds = IntervalInMilliseconds;
                    // Zero or negative intervals fall back to 5000 ms; otherwise the wait loop
                    // would never sleep and polling would spin.
                    if(this.IntervalInMilliseconds <= 0)
                    {
                        this.IntervalInMilliseconds = 5000;
                    }
                    // A cancelled source cannot be reset, so one left cancelled by a stop is
                    // replaced; otherwise the new runner would see cancellation and exit at once.
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        CancellationTokenSource = new CancellationTokenSource();
                    }
                    CancellationToken = CancellationTokenSource.Token;
                    RunnerThread = new Thread(Runner)
                    {
                        IsBackground = true
                    };
                    // The token is passed as the thread's object argument and unboxed in Runner.
                    RunnerThread.Start(CancellationToken);
                }
            }
        }

        /// <summary>
        /// Returns true even when no thread was running, and false only if an exception is thrown.
        /// The lock is held during the wait, so a concurrent StartListener blocks until the old
        /// thread has ended.
        /// </summary>
        public bool StopListener()
        {
            try
            {
                lock (startstoplock)
                {
                    CancellationTokenSource.Cancel();
                    if (RunnerThread != null && RunnerThread.IsAlive)
                    {
                        while (RunnerThread != null && RunnerThread.IsAlive)
                        {
                            Thread.Sleep(1000);
                        }
                        RunnerThread = null;
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The remembered list starts empty, so on the first poll every attached device is reported
        /// as added.
        /// </summary>
        private void Runner(object token)
        {
            CancellationToken ct = (CancellationToken)token;
            List<USBDevice> lastDevices = new List<USBDevice>();
            int i = 0;
            while (!ct.IsCancellationRequested)
            {
                // A null result skips both comparisons and leaves the remembered list unchanged
                // until the next poll.
                List<USBDevice> currentDrives = DeviceHelper.GetUSBDevices(AbstractApplication.Log);
                if (currentDrives != null)
                {
                    List<USBDevice> NewDevices = new List<USBDevice>();
                    foreach (USBDevice cd in currentDrives)
                    {
                        bool exists = false;
                        foreach (USBDevice ld in lastDevices)
                        {
                            // A device with a serial is matched only by serial, and one without
                            // only by AccumulatedSerial; the removal pass below uses the same
                            // rule.
                            if (!string.IsNullOrEmpty(cd.SerialNumber))
                            {
                                if (!cd.SerialNumber.Equals(ld.SerialNumber))
                                {
                                    continue;
                                }
                                else
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (cd.AccumulatedSerial.Equals(ld.AccumulatedSerial))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        if (!exists)
                        {
                            NewDevices.Add(cd);
                            if (!string.IsNullOrEmpty(cd.SerialNumber))
                            {
                                UsbDeviceAdded?.Invoke(cd.SerialNumber, cd.Partitions);
                            }
                            else
                            {
                                UsbDeviceAdded?.Invoke(cd.AccumulatedSerial, cd.Partitions);
                            }
                            foreach (USBDevicePartition part in cd.Partitions)
                            {
                                DriveAdded?.Invoke(part);
                            }
                        }
                    }
                    // Appended only after the scan, so devices found in the same poll are not
                    // compared with each other.
                    lastDevices.AddRange(NewDevices);
                    NewDevices.Clear();


                    List<USBDevice> RemovedDevices = new List<USBDevice>();
                    foreach (USBDevice ld in lastDevices)
                    {
                        bool exists = false;
                        foreach (USBDevice cd in currentDrives)
                        {
                            if (!string.IsNullOrEmpty(ld.SerialNumber))
                            {
                                if (!ld.SerialNumber.Equals(cd.SerialNumber))
                                {
                                    continue;
                                }
                                else
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (ld.AccumulatedSerial.Equals(cd.AccumulatedSerial))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        if (!exists)
                        {
                            RemovedDevices.Add(ld);
                            if (!string.IsNullOrEmpty(ld.SerialNumber))
                            {
                                UsbDeviceRemoved?.Invoke(ld.SerialNumber, ld.Partitions);
                            }
                            else
                            {
                                UsbDeviceRemoved?.Invoke(ld.AccumulatedSerial, ld.Partitions);
                            }
                            foreach (USBDevicePartition part in ld.Partitions)
                            {
                                DriveRemoved?.Invoke(part);
                            }
                        }
                    }
                    // Dropped after the loop because lastDevices is being enumerated above and
                    // cannot be changed inside that foreach.
                    foreach (USBDevice rd in RemovedDevices)
                    {
                        lastDevices.Remove(rd);
                    }
                    RemovedDevices.Clear();

                }
                currentDrives?.Clear();
                // Waits in one-second steps, so a stop is noticed within about a second. For 5000
                // ms, i runs from 0 to 4000, giving five sleeps. For 2500 ms, i takes 0, 1000 and
                // 2000, so the wait rounds up to three seconds.
                for (; i < IntervalInMilliseconds; i += 1000)
                {
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                i = 0;
            }
        }

    }
}
