/*
 * Runs timed callbacks on the thread pool from one background scheduling thread. Registered tasks
 * live in _tasks, and each pending run is an entry in _tbd keyed by the millisecond, measured on
 * _stopwatch, at which it falls due. The scheduling thread wakes every resolution interval and
 * takes the due entries off _tbd under _locker. It then sorts them by priority and queues them to
 * ThreadPoolCallback, which raises the pre- and post-perform events, performs the task and then
 * reschedules or drops it according to its repeat behavior. Add accepts tasks only after Start or
 * Resume. Suspend halts the thread and empties the schedule, and Stop also drops the tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Alvotor.Logging;
using Alvotor.Utilities.Machine;
using System.Timers;

namespace Alvotor.Utilities.MultiTimer
{
    public class MultiTimer : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Time base for every _tbd key: milliseconds since the last Start or Resume, both of which
        /// reset it to zero, so keys from before a restart would be meaningless and Suspend
        /// discards them.
        /// </summary>
        private Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Guards _tasks and _tbd, and is the monitor the scheduling thread waits on when nothing
        /// is pending.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// Every registered task, whether or not a run is pending; ScheduleNew and ScheduleExisting
        /// refuse any task not in this list.
        /// </summary>
        private List<TimerTask> _tasks = new List<TimerTask>();
        /// <summary>
        /// Pending runs keyed by due time in ms. SortedList keeps keys ascending and unique, so two
        /// runs due in the same ms are spread by bumping the later one's key: two tasks due at 5000
        /// get keys 5000 and 5001.
        /// </summary>
        private SortedList<long, TimerTask> _tbd = new SortedList<long, TimerTask>();
        protected string _name = "";
        /// <summary>
        /// Interval the scheduling thread sleeps between passes, so a run fires up to about one
        /// interval after its key. The setter keeps it at 10 or more.
        /// </summary>
        private int _resolutionInMSec = 100;

        #endregion Declarations

        #region Constructors

        /// <summary>
        /// Construction leaves the timer inactive, so Add refuses tasks until Start is called. The
        /// resolution default here is 1000 ms.
        /// </summary>
        public MultiTimer(int resolutionInMSec = 1000, string name = "")
        {
            this.ResolutionInMSec = resolutionInMSec;
            this.Name = name;

            _logSource = new LogMessageSource("MultiTimer", this.FullName);
        }

        #endregion Constructors

        public string Name
        {
            get { return this._name; }

            // Null or empty becomes "", and other values are trimmed; the log source is rebuilt so
            // later messages carry the new name.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this._name = "";
                }
                else
                {
                    this._name = value.Trim();
                }

                _logSource = new LogMessageSource("MultiTimer", this.FullName);
            }
        }

        private string FullName
        {
            get
            {
                // A name of poll gives MultiTimer "poll", and an unnamed timer gives just
                // MultiTimer. This string also names the scheduling thread.
                if (this.Name != "")
                {
                    return "MultiTimer \"" + this.Name + "\"";
                }

                return "MultiTimer";
            }
        }

        #region Resolution

        public int ResolutionInMSec
        {
            get { return this._resolutionInMSec; }
            // Values below 10 become 10, so setting 3 stores 10. While active, Suspend then Resume
            // restarts the thread with the new interval, which also clears the schedule and
            // requeues every task with its subsequent delay counted from now.
            set
            {
                this._resolutionInMSec = value;

                if (this._resolutionInMSec < 10)
                {
                    this._resolutionInMSec = 10;
                }

                if (this.Active)
                {
                    Suspend();
                    Resume();
                }
            }
        }

        #endregion Resolution

        #region Event -- Pre-Perform

        /// <summary>
        /// Handlers may set perform to false to skip the run; with several handlers the same ref
        /// variable is passed along, so each sees what the previous one left.
        /// </summary>
        public delegate void PrePerformDelegate(TimerTask task, ref bool perform);

        protected object _eventLocker = new object();
        protected PrePerformDelegate _onPrePerform;

        public event PrePerformDelegate OnPrePerform
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onPrePerform += value;
                }
            }

            // Removing null drops every handler at once; Dispose relies on this.
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onPrePerform = null;
                    }
                    else
                    {
                        this._onPrePerform -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the delegate under the lock and invokes it outside, so a handler can subscribe or
        /// unsubscribe without blocking on _eventLocker. Returns perform as the handlers left it;
        /// with no handlers it comes back unchanged.
        /// </summary>
        protected virtual bool NotifyOnPrePerform(TimerTask task, ref bool perform)
        {
            PrePerformDelegate d;

            lock (this._eventLocker)
            {
                d = this._onPrePerform;
            }

            if (d != null)
            {
                d.Invoke(task, ref perform);
            }

            return perform;
        }

        #endregion Event -- Pre-Perform

        #region Event -- Post-Perform

        public delegate void PostPerformDelegate(TimerTask task, bool performed);

        protected PostPerformDelegate _onPostPerform;

        public event PostPerformDelegate OnPostPerform
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onPostPerform += value;
                }
            }

            // As with OnPrePerform, removing null clears all handlers.
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onPostPerform = null;
                    }
                    else
                    {
                        this._onPostPerform -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Called on the same pool thread as the run, with whether the task was actually performed.
        /// </summary>
        protected virtual void NotifyOnPostPerform(TimerTask task, bool performed)
        {
            PostPerformDelegate d;

            lock (this._eventLocker)
            {
                d = this._onPostPerform;
            }

            if (d != null)
            {
                d.Invoke(task, performed);
            }
        }

        #endregion Event -- Post-Perform

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("MultiTimer", "MultiTimer");
        public LogLevel _logFilter = LogLevel.Warning;

        public LogMessageSource LogSource { get { return this._logSource; } set { this._logSource = value; } }
        public LogLevel LogFilter { get { return this._logFilter; } set { this._logFilter = value; } }

        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            // Messages whose level compares below LogFilter never reach Logger, so with the
            // default filter only Warning and above are logged.
            if (level < _logFilter) { return; }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion Logging

        #region Scheduling

        /// <summary>
        /// Queues a task's first run FirstDelayInMSec after the current stopwatch time and zeroes
        /// its Occurred count. A task missing from _tasks is logged as an error and left
        /// unscheduled. Called at elapsed 2000 with a 500 ms first delay, the key is 2500, or 2501
        /// if 2500 is taken.
        /// </summary>
        private void ScheduleNew(TimerTask task)
        {
            if (task == null)
            {
                return;
            }

            lock (_locker)
            {
                task.Reset();

                long timeToRun = this._stopwatch.ElapsedMilliseconds + task.FirstDelayInMSec;
                while (this._tbd.ContainsKey(timeToRun))
                {
                    timeToRun++;
                }

                if (this._tasks.Contains(task))
                {
                    this._tbd.Add(timeToRun, task);
                }
                else
                {
                    Log("Unable to schedule new task (" + task + ") because it's not in the task list!", LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Queues the next run SubsequentDelayInMSec after now and keeps Occurred. Used by Resume
        /// and after each repeating run. A task taken out by Remove or Clear while its callback was
        /// running is not requeued.
        /// </summary>
        private void ScheduleExisting(TimerTask task)
        {
            if (task == null)
            {
                return;
            }

            lock (_locker)
            {
                long timeToRun = this._stopwatch.ElapsedMilliseconds + task.SubsequentDelayInMSec;
                while (this._tbd.ContainsKey(timeToRun))
                {
                    timeToRun++;
                }

                if (this._tasks.Contains(task))
                {
                    this._tbd.Add(timeToRun, task);
                }
                else // When you stop the timer, the task will be cleared from the task list.
                {
                    Log("Unable to schedule existing task (" + task + ") because it's no longer in the task list.", LogLevel.Warning);
                }
            }
        }

        #endregion Scheduling

        #region Tasks

        /// <summary>
        /// Registers the task and schedules its first run. Returns null without adding for a null
        /// task or while the timer is inactive. Adding the same task twice lists it twice and gives
        /// it two pending runs.
        /// </summary>
        public TimerTask Add(TimerTask task)
        {
            if (task == null) return null;

            if (this.Active == false)
            {
                Log("Cannot add task (" + task + ") because the timer is NOT running!", LogLevel.Warning);
                return null;
            }

            lock (_locker)
            {
                this._tasks.Add(task);
            }

            this.ScheduleNew(task);

            Log("Added task " + task, LogLevel.Info);

            return task;
        }

        /// <summary>
        /// Builds a new list of every registered task whose Name matches, case-insensitively by
        /// default; a null or empty name yields an empty list. The tasks in it are the live
        /// instances.
        /// </summary>
        public List<TimerTask> Find(string taskName, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            var tasks = new List<TimerTask>();

            if (string.IsNullOrEmpty(taskName)) return tasks;

            lock (_locker)
            {
                foreach (var t in this._tasks)
                {
                    if (t.Name.Equals(taskName, stringComparison))
                    {
                        tasks.Add(t);
                    }
                }
            }

            return tasks;
        }

        /// <summary>
        /// Moves the task's pending run to the current stopwatch time, so the next scheduling pass
        /// after that ms picks it up. Returns false when the task has no pending run, for example
        /// while its callback is still executing or after a Never task has fired. Only one entry is
        /// moved, the one with the latest key.
        /// </summary>
        public bool PerformASAP(TimerTask task)
        {
            if (task == null) return false;

            lock (_locker)
            {
                // Scans from the highest key; the loop returns right after changing _tbd, so the
                // altered key order is never walked.
                for (var i = this._tbd.Keys.Count - 1; i >= 0; i--)
                {
                    long key = this._tbd.Keys[i];
                    TimerTask t = null;
                    if (!this._tbd.TryGetValue(key, out t)) continue;
                    if (task != t) continue;

                    this._tbd.Remove(key);

                    long timeToRun = this._stopwatch.ElapsedMilliseconds;
                    while (this._tbd.ContainsKey(timeToRun))
                    {
                        timeToRun++;
                    }

                    this._tbd.Add(timeToRun, task);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unregisters the task and deletes all its pending runs. A run already handed to the
        /// thread pool still executes, but ScheduleExisting then refuses to requeue it. If the task
        /// was added twice, only one list entry is removed.
        /// </summary>
        public void Remove(TimerTask task)
        {
            if (task == null)
            {
                return;
            }

            lock (_locker)
            {
                if (this._tasks.Remove(task))
                {
                    Log("Removed task (" + task + ")", LogLevel.Info);
                }

                // Walking backward means that removing an entry shifts only indexes already
                // visited.
                for (var i = this._tbd.Keys.Count - 1; i >= 0; i--)
                {
                    long key = this._tbd.Keys[i];
                    TimerTask t = null;
                    if (!this._tbd.TryGetValue(key, out t)) continue;

                    if (task == t)
                    {
                        this._tbd.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Drops tasks whose Repeat is Repeat or RepeatFixedRate, together with their pending runs;
        /// Never tasks stay and still fire once.
        /// </summary>
        public void RemoveAllRepeatingTasks()
        {
            lock (_locker)
            {
                for (var i = this._tasks.Count - 1; i >= 0; i--)
                {
                    TimerTask t = this._tasks[i];

                    if ((t.Repeat != RepeatBehavior.Repeat) &&
                         (t.Repeat != RepeatBehavior.RepeatFixedRate)) continue;

                    if (this._tasks.Remove(t))
                    {
                        Log("Removed repeating task (" + t + ")", LogLevel.Info);
                    }

                    for (var j = this._tbd.Keys.Count - 1; j >= 0; j--)
                    {
                        long key = this._tbd.Keys[j];
                        TimerTask s = null;
                        if (!this._tbd.TryGetValue(key, out s)) continue;

                        if (t == s)
                        {
                            this._tbd.Remove(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Stop, this leaves the thread running and the tasks' callbacks attached, so the
        /// timer stays active and accepts new tasks.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                this._tasks.Clear();
                this._tbd.Clear();
                Log("Cleared all tasks", LogLevel.Info);
            }
        }

        /// <summary>
        /// Counts registered tasks, including Never tasks whose single run has not happened yet.
        /// </summary>
        public int Count()
        {
            return this._tasks.Count();
        }

        #endregion Tasks

        #region Manage thread

        /// <summary>
        /// _thread is the current scheduling thread. _running backs Active and is volatile because
        /// the scheduling thread and callers read and write it from different threads.
        /// </summary>
        private Thread _thread;
        private volatile bool _running;

        /// <summary>
        /// The thread runs in the background, so it does not keep the process alive on exit.
        /// </summary>
        private Thread StartThread(string name)
        {
            var thread = new Thread(this.PerformTasks) { Name = name, IsBackground = true };
            // Set before the thread starts, so Add takes tasks as soon as Start or Resume returns.
            this._running = true;
            thread.Start();
            Log("Started...", LogLevel.Info);

            return thread;
        }

        /// <summary>
        /// Begins afresh. It stops any current thread, zeroes the stopwatch, schedules every
        /// registered task with its first delay and a reset Occurred count, then starts a new
        /// thread. Calling it on a running timer therefore restarts every task's timing.
        /// </summary>
        public void Start()
        {
            Suspend();

            this._stopwatch.Reset();
            this._stopwatch.Start();

            lock (_locker)
            {
                foreach (var t in this._tasks)
                {
                    ScheduleNew(t);
                }
            }

            this._thread = StartThread(this.FullName);
        }

        /// <summary>
        /// Like Start, but every registered task gets its subsequent delay and keeps its Occurred
        /// count. The stopwatch restarts at zero, so time already waited is not credited: a task
        /// with a 5 s subsequent delay that was 4 s from running when suspended runs 5 s after
        /// Resume.
        /// </summary>
        public void Resume()
        {
            Suspend();

            this._stopwatch.Reset();
            this._stopwatch.Start();

            lock (_locker)
            {
                foreach (var t in this._tasks)
                {
                    ScheduleExisting(t);
                }
            }

            this._thread = StartThread(this.FullName);
        }

        /// <summary>
        /// _running is set by Start and Resume before the scheduling thread begins. Setting Active to
        /// false calls Stop, which drops all tasks.
        /// </summary>
        public bool Active { get { return this._running; } set { if (value) { Start(); } else { Stop(); } } }

        /// <summary>
        /// Interrupt makes the thread throw at its next blocking call, ending its loop; a pass
        /// already past the lock may still queue the tasks it collected. Callbacks on pool threads
        /// are not waited for. The schedule is cleared because its keys belong to the stopwatch
        /// epoch that Start or Resume will reset, and _tasks is kept for Resume.
        /// </summary>
        public void Suspend()
        {
            if (this._thread != null)
            {
                this._thread.Interrupt();
                this._thread = null;
            }

            this._running = false;

            this._stopwatch.Stop();

            lock (_locker) { this._tbd.Clear(); }
        }

        /// <summary>
        /// Suspends, then strips every task's callbacks (removing null clears them) and forgets all
        /// tasks, so a later Resume has nothing to schedule.
        /// </summary>
        public void Stop()
        {
            Suspend();

            lock (_locker)
            {
                foreach (var t in this._tasks)
                {
                    t.OnCallback -= null;
                }

                this._tasks.Clear();
            }
        }

        #endregion Manage thread

        /// <summary>
        /// Scheduling loop. Each pass takes every due entry from the front of _tbd under the lock.
        /// Outside the lock it sorts them so Time priority comes before Normal, logs a summary and
        /// queues each one to the thread pool. It sleeps one resolution between passes and leaves
        /// only through an exception, such as the one Suspend's Interrupt raises.
        /// </summary>
        private void PerformTasks()
        {
            try
            {
                Log("Running...", LogLevel.Info);

                while (true)
                {
                    if (Platform.GetOS() != OS.Windows)
                    {
                        Log("Linux SUX!!!", LogLevel.Critical);
                    }

                    var toPerform = new List<TimerTask>();

                    lock (this._locker)
                    {
                        // Nothing is pending, so the thread waits up to one resolution and checks
                        // again.
                        if (this._tbd.Keys.Count == 0)
                        {
                            // Waiting releases the locker, so Add, Remove and Find go on meanwhile.
                            Monitor.Wait(this._locker, this._resolutionInMSec);
                            continue;
                        }

                        // A run is due only if its key is strictly less than this snapshot, so an
                        // entry keyed at exactly now waits for a later pass.
                        long elapsedTime = this._stopwatch.ElapsedMilliseconds; // in case another task starts in another thread before we get 0 tasks

                        var i = 0;
                        // Keys are ascending, so due entries are always at index 0: removing one
                        // shifts the next into place, and the first key not yet due means none
                        // after it are due either.
                        while (i < this._tbd.Keys.Count)
                        {
                            long timeToRun = this._tbd.Keys[i];

                            if (timeToRun < elapsedTime)
                            {
                                TimerTask task = null;
                                if (this._tbd.TryGetValue(timeToRun, out task))
                                {
                                    this._tbd.Remove(timeToRun);
                                    toPerform.Add(task);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                            else
                            {
                                i = this._tbd.Keys.Count; // there's nothing left to run...bail.
                            }
                        }
                    }

                    if (toPerform.Count <= 0)
                    {
                        Thread.Sleep(this._resolutionInMSec);
                    }
                    else
                    {
                        int highPriorityCount = 0;
                        foreach (var t in toPerform)
                        {
                            if (t.Priority == TaskPriority.Time)
                            {
                                highPriorityCount++;
                            }
                        }

                        // Time is declared first in TaskPriority, so it has the lower value and
                        // Time tasks are queued first.
                        toPerform.Sort((TimerTask t1, TimerTask t2) => t1.Priority.CompareTo(t2.Priority));

                        // Three tasks, one of them Time priority, log "About to perform 3 tasks, 1
                        // high priority."
                        var sb = new StringBuilder();
                        sb.Append("About to perform ");
                        sb.Append(toPerform.Count);

                        if (toPerform.Count > 1)
                        {
                            sb.Append(" tasks");
                        }
                        else
                        {
                            sb.Append(" task");
                        }

                        if (highPriorityCount <= 0)
                        {
                            sb.Append(".");
                        }
                        else
                        {
                            sb.Append(", ");
                            sb.Append(highPriorityCount);
                            sb.Append(" high priority.");
                        }

                        Log(sb.ToString(), LogLevel.Info);

                        foreach (var t in toPerform)
                        {
                            var workerThreads = 0;
                            var completionPortThreads = 0;
                            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);

                            // Zero free worker threads means the item will wait in the pool queue;
                            // this is only logged, and the task is queued regardless.
                            if (workerThreads == 0)
                            {
                                if (t.Priority == TaskPriority.Time)
                                {
                                    Log("High priority task (" + t + ") delayed in queue!", LogLevel.Error);
                                }

                                if (t.Priority == TaskPriority.Normal)
                                {
                                    Log("Normal priority task (" + t + ") delayed in queue.", LogLevel.Warning);
                                }
                            }

                            ThreadPool.QueueUserWorkItem(this.ThreadPoolCallback, t);
                        }

                        // The sleep follows queuing too, so a pass happens at most once per
                        // resolution.
                        Thread.Sleep(this._resolutionInMSec);
                    }
                }
            }
            catch (Exception) { Log("Stopped", LogLevel.Info); }

            // Reached after the interrupt from Suspend or any other exception. The thread then
            // ends, and clears the flag only if no restart has replaced it with a new thread.
            if (this._thread == Thread.CurrentThread)
            {
                this._running = false;
            }
        }

        /// <summary>
        /// Runs one task on a pool thread. perform starts as the inverse of Suspended, and the
        /// event handlers and then PrePerformance may change it. RepeatFixedRate tasks are
        /// rescheduled before the callback, so their period counts from dispatch however long the
        /// callback takes. Repeat tasks are rescheduled only after the post-perform notifications,
        /// so their delay counts from completion. Both are rescheduled even when perform is false.
        /// </summary>
        private void ThreadPoolCallback(object obj)
        {
            if (obj == null)
            {
                return;
            }

            var task = (TimerTask)obj;
            var perform = !task.Suspended;

            NotifyOnPrePerform(task, ref perform);
            PrePerformance(task, ref perform); // can be overridden for custom behavior

            if (task.Repeat == RepeatBehavior.RepeatFixedRate)
            {
                ScheduleExisting(task);
            }

            if (perform)
            {
                Log("Performing task (" + task + ")", LogLevel.Info);
                task.Perform();
            }

            PostPerformance(task, perform); // can be overridden for custom behavior
            NotifyOnPostPerform(task, perform);

            // Never tasks leave _tasks after one attempt, even a skipped one; RepeatFixedRate was
            // already rescheduled above.
            switch (task.Repeat)
            {
                case RepeatBehavior.Repeat:
                    ScheduleExisting(task); // default repeat behavior
                    break;

                case RepeatBehavior.Never:
                    lock (this._locker) { this._tasks.Remove(task); } // kill it
                    break;
            }
        }

        /// <summary>
        /// Overridable hooks. The pre hook runs after OnPrePerform and can still veto or allow the
        /// run through perform; the post hook runs before OnPostPerform.
        /// </summary>
        protected virtual void PrePerformance(TimerTask task, ref bool perform) { }
        protected virtual void PostPerformance(TimerTask task, bool performed) { }

        #region Dispose

        /// <summary>
        /// Clears all handlers of both events, then stops, which also clears every task's
        /// callbacks.
        /// </summary>
        public void Dispose()
        {
            OnPrePerform -= null;
            OnPostPerform -= null;

            Stop();
        }

        #endregion Dispose
    }
}
