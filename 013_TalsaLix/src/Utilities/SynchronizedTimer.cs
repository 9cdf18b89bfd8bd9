using System;
using System.Threading;

namespace TalsaLix.Utilities
{
    /// <summary>
    /// A periodic timer whose Elapsed is raised on SyncContext (the UI thread, set by the showbar),
    /// since its handlers touch PowerPoint and WPF; without a context it is raised on the timer's
    /// thread. Start on a running timer changes nothing.
    /// </summary>
    internal class SynchronizedTimer
    {
        public static SynchronizationContext SyncContext;

        private readonly System.Timers.Timer timer;

        public event EventHandler Elapsed;

        public SynchronizedTimer(double interval)
        {
            timer = new System.Timers.Timer(interval) { AutoReset = true };
            timer.Elapsed += Timer_Elapsed;
        }

        public double Interval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public void Start()
        {
            timer.Enabled = true;
        }

        public void Stop()
        {
            timer.Enabled = false;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SynchronizationContext context = SyncContext;
            if (context != null)
            {
                context.Post(_ => Raise(), null);
            }
            else
            {
                Raise();
            }
        }

        private void Raise()
        {
            if (timer.Enabled)
            {
                Elapsed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
