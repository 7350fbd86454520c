using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace LorraRex
{
    /// <summary>
    /// Measures the time since Start and reports it about once a second on the thread that created the clock.
    /// </summary>
    public class Clock
    {
        public delegate void TickHandler(TimeSpan elapsed);
        public event TickHandler Tick;
        DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
        Stopwatch watch = new Stopwatch();

        public Clock()
        {
            timer.Tick += (sender, e) =>
            {
                if (Tick != null) { Tick(watch.Elapsed); }
            };
        }

        public void Start()
        {
            watch.Restart();
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            watch.Stop();
        }
    }
}
