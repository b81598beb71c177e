// Stand-in for the Windows Task Scheduler's COM object "Schedule.Service" (Task Scheduler 2.0),
// a host service this machine lacks. Only the members SyncManager's TaskSchedulerService calls, late
// bound. Under Mono, Microsoft.VisualBasic.Interaction.CreateObject("Schedule.Service") creates the
// class whose [ProgId] fits from the assemblies beside the program, so a program that needs it
// ships this assembly in its folder. Tasks are kept as their XML under the user's local data
// (TaskScheduler.Stub/<folder>/<name>.xml); the next run is computed from the XML's triggers and
// Run starts the task's Exec action (an .exe through mono off Windows).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace TaskScheduler
{
    [ProgId("Schedule.Service")]
    public class TaskSchedulerClass
    {
        private static readonly string Root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler.Stub");
        private bool _connected;

        public void Connect() => _connected = true;

        public TaskFolder GetFolder(string path)
        {
            if (!_connected) throw new COMException("Not connected.", unchecked((int)0x80070427));
            Directory.CreateDirectory(Root);
            return new TaskFolder(Root).GetFolder(path);
        }
    }

    public class TaskFolder
    {
        private readonly string _dir;

        internal TaskFolder(string dir) => _dir = dir;

        private string Child(string path) => Path.Combine(_dir, path.Trim('\\').Replace('\\', Path.DirectorySeparatorChar));

        public TaskFolder GetFolder(string path) =>
            Directory.Exists(Child(path)) ? new TaskFolder(Child(path)) : throw new DirectoryNotFoundException("Folder not found: " + path);

        public TaskFolder CreateFolder(string path) => new TaskFolder(Directory.CreateDirectory(Child(path)).FullName);

        /// <summary>Fails while the folder still holds tasks, like the Task Scheduler.</summary>
        public void DeleteFolder(string path, int flags) => Directory.Delete(Child(path), false);

        /// <summary>Only TASK_CREATE_OR_UPDATE (6) is used: the task's XML replaces any earlier one.</summary>
        public RegisteredTask RegisterTask(string path, string xml, int flags, object userId, object password, int logonType, object sddl)
        {
            XDocument.Parse(xml);
            File.WriteAllText(Child(path) + ".xml", xml, Encoding.Unicode);
            return GetTask(path);
        }

        public RegisteredTask GetTask(string path) =>
            File.Exists(Child(path) + ".xml") ? new RegisteredTask(Child(path)) : throw new FileNotFoundException("Task not found: " + path);

        public List<RegisteredTask> GetTasks(int flags) =>
            Directory.GetFiles(_dir, "*.xml").Select(f => new RegisteredTask(f.Substring(0, f.Length - 4))).ToList();

        public void DeleteTask(string name, int flags)
        {
            GetTask(name);
            File.Delete(Child(name) + ".xml");
            File.Delete(Child(name) + ".run");
        }
    }

    /// <summary>
    /// The last run is kept beside the task's XML in "&lt;name&gt;.run": start time, result and process id.
    /// Results are the Task Scheduler's: 0x41303 not yet run, 0x41301 running, else the exit code.
    /// </summary>
    public class RegisteredTask
    {
        private const int NotYetRun = 0x41303, Running = 0x41301;
        private static readonly DateTime Never = new DateTime(1899, 12, 30);
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        private readonly string _file;
        private readonly XElement _task;

        internal RegisteredTask(string file)
        {
            _file = file;
            _task = XDocument.Parse(File.ReadAllText(file + ".xml", Encoding.Unicode)).Root;
        }

        public string Name => Path.GetFileName(_file);

        public bool Enabled => (string)_task.Element(Ns + "Settings")?.Element(Ns + "Enabled") != "false";

        /// <summary>TASK_STATE: 1 disabled, 3 ready, 4 running.</summary>
        public int State => !Enabled ? 1 : IsAlive(LastRun().Pid) ? 4 : 3;

        public DateTime LastRunTime => LastRun().Time;

        public int LastTaskResult => LastRun().Result;

        public DateTime NextRunTime
        {
            get
            {
                if (!Enabled) return Never;
                var now = DateTime.Now;
                var next = _task.Element(Ns + "Triggers").Elements()
                    .Where(t => (string)t.Element(Ns + "Enabled") != "false")
                    .Select(t => Next(t, now)).Where(d => d.HasValue).Select(d => d.Value).ToList();
                return next.Count == 0 ? Never : next.Min();
            }
        }

        /// <summary>Starts the Exec action now and records its exit code when it ends.</summary>
        public void Run(object parameters)
        {
            var exec = _task.Element(Ns + "Actions").Element(Ns + "Exec");
            var command = (string)exec.Element(Ns + "Command");
            var arguments = (string)exec.Element(Ns + "Arguments") ?? "";
            var info = Path.DirectorySeparatorChar == '/' && command.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("mono", "\"" + command + "\" " + arguments)
                : new ProcessStartInfo(command, arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = (string)exec.Element(Ns + "WorkingDirectory") ?? "";
            var process = new Process { StartInfo = info, EnableRaisingEvents = true };
            var started = DateTime.Now;
            // The lock keeps the exit code from being overwritten by the "running" record.
            process.Exited += (s, e) => { lock (process) SaveRun(started, process.ExitCode, 0); };
            lock (process)
            {
                process.Start();
                if (!process.HasExited) SaveRun(started, Running, process.Id);
            }
        }

        private void SaveRun(DateTime time, int result, int pid)
        {
            if (File.Exists(_file + ".xml"))
                File.WriteAllText(_file + ".run", string.Join("\n", time.Ticks, result, pid));
        }

        private (DateTime Time, int Result, int Pid) LastRun()
        {
            if (!File.Exists(_file + ".run")) return (Never, NotYetRun, 0);
            var parts = File.ReadAllText(_file + ".run").Split('\n').Select(long.Parse).ToArray();
            return (new DateTime(parts[0]), (int)parts[1], (int)parts[2]);
        }

        private static bool IsAlive(int pid)
        {
            if (pid == 0) return false;
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }

        /// <summary>First time after now the trigger fires; null for a logon trigger or one already past.</summary>
        private static DateTime? Next(XElement trigger, DateTime now)
        {
            var boundary = (string)trigger.Element(Ns + "StartBoundary");
            if (boundary == null) return null;
            var start = DateTime.Parse(boundary, CultureInfo.InvariantCulture);
            var interval = (string)trigger.Element(Ns + "Repetition")?.Element(Ns + "Interval");
            if (trigger.Name == Ns + "TimeTrigger")
            {
                if (start > now || interval == null) return start > now ? start : (DateTime?)null;
                var step = XmlConvert.ToTimeSpan(interval).Ticks;
                return start.AddTicks(((now - start).Ticks / step + 1) * step);
            }
            var byDay = trigger.Element(Ns + "ScheduleByDay");
            var byWeek = trigger.Element(Ns + "ScheduleByWeek");
            var byMonth = trigger.Element(Ns + "ScheduleByMonth");
            for (var day = start.Date; day < start.Date.AddYears(2); day = day.AddDays(1))
            {
                var time = day + start.TimeOfDay;
                if (time <= now) continue;
                var days = (day - start.Date).Days;
                if (byDay != null && days % (int)byDay.Element(Ns + "DaysInterval") == 0) return time;
                if (byWeek != null && byWeek.Element(Ns + "DaysOfWeek").Element(Ns + day.DayOfWeek.ToString()) != null
                    && days / 7 % ((int?)byWeek.Element(Ns + "WeeksInterval") ?? 1) == 0) return time;
                if (byMonth != null
                    && byMonth.Element(Ns + "Months").Element(Ns + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(day.Month)) != null
                    && byMonth.Element(Ns + "DaysOfMonth").Elements(Ns + "Day").Any(d => (string)d == day.Day.ToString(CultureInfo.InvariantCulture)
                        || (string)d == "Last" && day.AddDays(1).Month != day.Month)) return time;
            }
            return null;
        }
    }
}
