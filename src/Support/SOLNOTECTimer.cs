using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls back once after interval, or every interval when repeat is set. The interval is in
    /// seconds, or in milliseconds when milliseconds is set. Dispose stops it.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();

        private readonly onElapsed callback;
        private readonly Timer timer;

        public SOLNOTECTimer(onElapsed callback, double interval, bool repeat, bool milliseconds)
        {
            this.callback = callback;
            var due = milliseconds ? TimeSpan.FromMilliseconds(interval) : TimeSpan.FromSeconds(interval);
            timer = new Timer(Elapsed, null, due, repeat ? due : Timeout.InfiniteTimeSpan);
        }

        private void Elapsed(object state)
        {
            // A fault in the callback must not end the process from the timer thread.
            try { callback?.Invoke(); }
            catch (Exception) { }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
