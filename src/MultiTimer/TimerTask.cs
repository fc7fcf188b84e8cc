/*
 * Describes one job for MultiTimer: its delays, priority, repeat behavior, attached data and the
 * callback to run. Perform counts the run and invokes the handlers, while the scheduler decides
 * when Perform is called and whether the task is scheduled again.
 */
using System;
using System.Text;

namespace Alvotor.Utilities.MultiTimer
{
    /// <summary>
    /// Time is the high priority: it sorts before Normal.
    /// </summary>
    public enum TaskPriority
    {
        Time,
        Normal
    }

    /// <summary>
    /// Never drops the task after one attempt. With Repeat, the next run is due
    /// SubsequentDelayInMSec after the callback returns. With RepeatFixedRate, it is due that delay
    /// after the run is dispatched, before the callback executes.
    /// </summary>
    public enum RepeatBehavior
    {
        Never,
        Repeat,
        RepeatFixedRate
    }

    public class TimerTask
    {
        #region Declarations

        protected string _name = "TimerTask";
        protected int _firstDelayInMSec;
        protected int _subsequentDelayInMSec = 1000;
        private TaskPriority _priority = TaskPriority.Normal;
        protected RepeatBehavior _repeat;
        protected bool _suspended;
        protected long _occurred;
        protected long _occurredTotal;
        protected object _data;

        #endregion Declarations

        #region Constructors

        /// <summary>
        /// Negative delays become 0 through the property setters. A null name becomes empty, and
        /// names are trimmed. With the default subsequent delay of 0, a repeating task is due again
        /// at once and runs on every scheduler pass.
        /// </summary>
        public TimerTask(int firstDelayInMSec, int subsequentDelayInMSec = 0, RepeatBehavior repeatBehavior = RepeatBehavior.Never, CallbackDelegate callback = null, string name = "TimerTask", TaskPriority priority = TaskPriority.Normal, object data = null)
        {
            this.FirstDelayInMSec = firstDelayInMSec;
            this.SubsequentDelayInMSec = subsequentDelayInMSec;
            this.Repeat = repeatBehavior;

            if (callback != null)
            {
                this.OnCallback += callback;
            }

            if (name == null)
            {
                name = "";
            }

            this._name = name.Trim();

            this.Priority = priority;

            this._data = data;
        }

        /// <summary>
        /// Fractional milliseconds are truncated, so a delay of 1.9 ms becomes 1; otherwise it
        /// matches the int constructor.
        /// </summary>
        public TimerTask(TimeSpan firstDelay, TimeSpan subsequentDelay, RepeatBehavior repeatBehavior = RepeatBehavior.Never, CallbackDelegate callback = null, string name = "TimerTask", TaskPriority priority = TaskPriority.Normal, object data = null)
        {
            this.FirstDelayInMSec = (int)firstDelay.TotalMilliseconds;
            this.SubsequentDelayInMSec = (int)subsequentDelay.TotalMilliseconds;
            this.Repeat = repeatBehavior;

            if (callback != null)
            {
                this.OnCallback += callback;
            }

            if (name == null)
            {
                name = "";
            }

            this._name = name.Trim();

            this.Priority = priority;

            this._data = data;
        }

        #endregion Constructors

        /// <summary>
        /// Fixed at construction; MultiTimer.Find compares against it.
        /// </summary>
        public string Name { get { return this._name; } }

        #region Timing

        /// <summary>
        /// Both setters clamp negatives to 0, so setting -5 stores 0.
        /// </summary>
        public int FirstDelayInMSec { get { return this._firstDelayInMSec; } set { this._firstDelayInMSec = value; if (this._firstDelayInMSec < 0) { this._firstDelayInMSec = 0; } } }
        public int SubsequentDelayInMSec { get { return this._subsequentDelayInMSec; } set { this._subsequentDelayInMSec = value; if (this._subsequentDelayInMSec < 0) { this._subsequentDelayInMSec = 0; } } }

        #endregion Timing

        #region Behaviour

        public TaskPriority Priority { get { return this._priority; } set { this._priority = value; } }

        public RepeatBehavior Repeat { get { return this._repeat; } set { this._repeat = value; } }

        /// <summary>
        /// A suspended task will not be performed. Use this to mark a task that shouldn't run.
        /// </summary>
        public bool Suspended { get { return this._suspended; } set { this._suspended = value; } }

        /// <summary>
        /// Number of times a repeating task has already occurred. This value is reset when the task is scheduled anew.
        /// </summary>
        public long Occurred { get { return this._occurred; } }
        /// <summary>
        /// Zeroes Occurred only; MultiTimer calls it whenever the task is scheduled with its first
        /// delay.
        /// </summary>
        public void Reset() { this._occurred = 0; }

        /// <summary>
        /// The total number of times the task has occurred.
        /// </summary>
        public long OccurredTotal { get { return this._occurredTotal; } }

        #endregion Behaviour

        #region Contents

        public object Data { get { return this._data; } set { this._data = value; } }

        #endregion Contents

        #region Event -- Callback

        public delegate void CallbackDelegate(TimerTask task);

        protected object _eventLocker = new object();
        protected CallbackDelegate _onCallback;

        /// <summary>
        /// Removing null clears every handler; MultiTimer.Stop uses this.
        /// </summary>
        public event CallbackDelegate OnCallback
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onCallback += value;
                }
            }

            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onCallback = null;
                    }
                    else
                    {
                        this._onCallback -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the handlers under the lock and invokes them outside it on the caller's thread,
        /// which for MultiTimer is a pool thread.
        /// </summary>
        protected virtual void PerformCallback(TimerTask task)
        {
            CallbackDelegate callBack;
            lock (this._eventLocker) { callBack = this._onCallback; }
            if (callBack != null) { callBack(task); }
        }

        #endregion Event -- Callback

        /// <summary>
        /// Both counters rise before the handlers run, even when there are none, so a handler sees
        /// a count that includes the current run.
        /// </summary>
        public void Perform() { this._occurred++; this._occurredTotal++; PerformCallback(this); }

        #region ToString

        /// <summary>
        /// A Time-priority task named poll with delays 0 and 500, set to Repeat and carrying data,
        /// gives: TimerTask "poll"* (Delay First = 0, Subseq = 500 | Repeat | Data).
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("TimerTask \"");
            sb.Append(this.Name);
            sb.Append("\"");

            if (this.Priority == TaskPriority.Time)
            {
                sb.Append("*");
            }

            sb.Append(" (Delay First = ");
            sb.Append(this.FirstDelayInMSec);
            sb.Append(", Subseq = ");
            sb.Append(this.SubsequentDelayInMSec);
            sb.Append(" | ");
            sb.Append(this.Repeat);

            if (this.Data != null)
            {
                sb.Append(" | Data");
            }

            sb.Append(")");

            return sb.ToString();
        }

        #endregion ToString
    }
}
