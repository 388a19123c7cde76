using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Polls at a fixed interval and, after failures, backs off - doubling the
    /// interval with each consecutive failure up to backoffMaximum - until a poll
    /// succeeds again. Low-priority polls run on a worker queue shared per scope,
    /// so a slow poll can't stack more polls behind it.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public Action onTimedout;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// This is per thread. New instances take their scope from it (see scope), and fire() sets
        /// it during onTimedout, so pollers created inside a poll callback share that poll's scope.
        /// </summary>
        [ThreadStatic] public static object ambient;
        private SOLNOTECTimer timer;
        /// <summary>
        /// Bumped on every cancel. A timer callback carrying an older number is ignored, so a
        /// cancelled timer that still fires does not poll.
        /// </summary>
        private int generation;
        private int delay;                     // base delay in seconds
        private int consecutive;               // consecutive failures
        private volatile bool scheduled;
        private int interval;                     // interval of the scheduled timer
        /// <summary>
        /// Only Interlocked.Exchange claims it, so at most one poll is queued or running per
        /// instance.
        /// </summary>
        private int armed;                     // 1 while a poll is queued or running
        private int retry;                     // a forced poll arrived while one was running
        public int backoffMaximum = 300;
        public bool lowPriority = true;
        public int minimum = 30;
        /// <summary>
        /// Captured when the instance is constructed, from the constructing thread's ambient.
        /// </summary>
        public object scope = ambient;
        private readonly object gate = new object();
        // lowPriority - onTimedout runs on the scope's worker queue instead of the timer thread.
        // scope - which queue a lowPriority poll goes on; defaults to ambient.
        // stuckSeconds - how long a worker can stay busy before its queue is replaced.
        public static int stuckSeconds = 300;
        private static readonly object sync = new object();
        private static readonly object empty = new object(); // key for released or null scopes
        private sealed class ScopeQueue { public PCQueue<Action> queue; public int occupied, since; }

        private static readonly Dictionary<object, ScopeQueue> byScope = new Dictionary<object, ScopeQueue>();
        /// <summary>
        /// Weak keys, so marking a scope released does not keep it alive.
        /// </summary>
        private static readonly ConditionalWeakTable<object, object> dead = new ConditionalWeakTable<object, object>();

        /// <summary>The key a scope's queue is stored under: released or null scopes share the empty key.</summary>
        private static object resolve(object value) => value != null && !dead.TryGetValue(value, out _) ? value : empty;

        /// <summary>Start polling every seconds (at least minimum); seconds &lt;= 0 stops the base interval but keeps retrying while failures are pending.</summary>
        public void Start(int seconds)
        {
            onConsole?.Invoke(string.Format("Start({0})", seconds));
            // For example, with minimum 30, Start(10) polls every 30 s. Zero or negative is left
            // as is and means no base interval.
            if (seconds > 0 && seconds < minimum) seconds = minimum;
            lock (gate)
            {
                // Stopping the base interval while failures are pending keeps the failure count
                // and goes on retrying at the backoff interval instead of going quiet.
                bool tickling = scheduled && seconds <= 0 && consecutive > 0;
                delay = seconds;
                scheduled = true;
                if (!tickling) consecutive = 0;
                // For a non-positive interval with no retrying, reschedule(0) only cancels the
                // timer.
                reschedule(tickling ? retryDelay() : seconds);
            }
        }

        /// <summary>Cancel the timer. A running onTimedout finishes.</summary>
        public void Stop()
        {
            onConsole?.Invoke("Stop()");
            lock (gate)
            {
                scheduled = false;
                cancelTimer();
            }
            Volatile.Write(ref retry, 0);
        }

        public void Dispose()
        {
            onConsole?.Invoke("Dispose()");
            Stop();
        }

        /// <summary>Poll right away and restart the current interval.</summary>
        public void PollNow()
        {
            onConsole?.Invoke("PollNow()");
            lock (gate)
            {
                // Does nothing when not started. Restarting the timer here keeps it from firing
                // right after the immediate poll.
                if (!scheduled) return;
                reschedule(interval);
            }
            // The forced poll runs on the thread pool, so the caller never waits for onTimedout.
            ThreadPool.QueueUserWorkItem(pollNowCallback);
        }

        /// <summary>The queue (and its worker thread) for this poll's scope, created on first use.</summary>
        private static ScopeQueue queueFor(object scope)
        {
            // Re-entrant: enqueue and reapStuck already hold sync when they call this.
            lock (sync)
            {
                var key = resolve(scope);
                ScopeQueue value;

                if (byScope.TryGetValue(key, out value)) return value;

                value = new ScopeQueue();

                var wasAmbient = ambient;

                // While the queue is constructed, ambient is the scope being created (null for the
                // released or null key). It is restored even if construction throws.
                ambient = key == empty ? null : scope;
                try { value.queue = new PCQueue<Action>("Polling", ThreadPriority.BelowNormal, 1000); }
                finally { ambient = wasAmbient; }
                value.queue.onDequeued = action =>
                {
                    // since is written before occupied, so reapStuck never sees occupied set
                    // together with a stale start time.
                    Volatile.Write(ref value.since, Environment.TickCount);
                    Volatile.Write(ref value.occupied, 1);
                    try { action(); }
                    finally { Volatile.Write(ref value.occupied, 0); }
                };
                byScope[key] = value;
                return value;
            }
        }

        private static bool enqueue(object scope, Action action)
        {
            lock (sync)
            {
                return queueFor(scope).queue.TryEnqueue(action);
            }
        }

        /// <summary>Marks the scope as released and stops its queue; a later poll on it uses the shared queue of released scopes.</summary>
        public static void release(object scope)
        {
            if (scope == null) return;
            lock (sync)
            {
                object existing;

                // Marking the scope dead first makes resolve() send any later poll on it to the
                // shared empty key.
                if (!dead.TryGetValue(scope, out existing)) dead.Add(scope, empty);

                if (!byScope.TryGetValue(scope, out var value)) return;

                byScope.Remove(scope);

                value.queue.Stop(false);
            }
        }

        /// <summary>Busy for longer than stuckSeconds - replace the queue, moving its waiting items onto a fresh one.</summary>
        private static bool reapStuck(object scope)
        {
            ScopeQueue value = null;

            lock (sync)
            {
                var key = resolve(scope);

                if (!byScope.TryGetValue(key, out value) || Volatile.Read(ref value.occupied) == 0) return false;
                // The int subtraction stays correct across the TickCount wrap. With the default of
                // 300 s, a worker busy for 300000 ms or more is replaced.
                if ((Environment.TickCount - Volatile.Read(ref value.since)) / 1000 < stuckSeconds) return false;

                byScope.Remove(key);

                // A fresh queue is created under the same key and the waiting actions move to it.
                // The action still running stays on the old worker.
                var replacement = queueFor(scope);

                while (value.queue.TryTake(out var action)) replacement.queue.TryEnqueue(action);

                value.queue.Stop(false);

                return true;
            }
        }

        /// <summary>Note a poll failure.</summary>
        public void Failed()
        {
            onConsole?.Invoke("Failed()");
            lock (gate)
            {
                // The cap keeps the count small; backoffMaximum limits the interval long before 16
                // doublings.
                if (consecutive < 16) consecutive++;
                adjournPending();
            }
        }

        /// <summary>Note a poll success; the interval reverts.</summary>
        public void Succeeded()
        {
            onConsole?.Invoke("Succeeded()");
            lock (gate)
            {
                consecutive = 0;
                adjournPending();
            }
        }

        /// <summary>Recompute the interval and reschedule when it changed.</summary>
        private void adjournPending()
        {
            onConsole?.Invoke(string.Format("adjournPending() consecutive: {0}", consecutive));
            if (!scheduled) return;
            var delay = retryDelay();
            // Skipping an unchanged interval keeps repeated failures at the maximum from
            // restarting the timer each time.
            if (delay == interval) return;
            onConsole?.Invoke(string.Format("adjournPending() delay: {0}", delay));
            reschedule(delay);
        }

        /// <summary>The interval for the current failure count; 0 when nothing is to be scheduled.</summary>
        private int retryDelay()
        {
            onConsole?.Invoke("retryDelay()");
            var failures = consecutive;
            var noBase = delay <= 0;
            // Worked example with delay 30 and backoffMaximum 300, for failures 0 to 5: 30, 30,
            // 60, 120, 240, 300. The first failure does not double the interval. A delay above
            // backoffMaximum never grows.
            if (noBase && failures == 0) return 0;

            var initial = noBase ? minimum : delay;
            var maximum = Math.Max(initial, backoffMaximum);

            var backoff = initial;

            for (var increment = 1; increment < failures && backoff < maximum; backoff = Math.Min(maximum, backoff * 2), increment++) ;
            return backoff;
        }

        /// <summary>Cancels the current timer and, for delay &gt; 0, starts a new one.</summary>
        private int reschedule(int delay)
        {
            onConsole?.Invoke(string.Format("reschedule({0})", delay));
            cancelTimer();
            interval = delay;
            if (delay <= 0) return generation;
            var number = generation;
            timer = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(delegate { onInterval(number); }), delay, true, false);
            return number;
        }

        private void cancelTimer()
        {
            generation++;
            timer?.Dispose();
            timer = null;
        }

        private void onInterval(int number)
        {
            // Drops ticks from a timer that was replaced or cancelled after it was created.
            if (number != Volatile.Read(ref generation)) return;
            arm(false);
        }

        /// <summary>Runs onTimedout on the scope's queue (or directly when lowPriority is off); only one poll is armed at a time.</summary>
        private void arm(bool force)
        {
            if (!scheduled) return;
            // A stuck queue is replaced before this poll is queued, so this poll does not wait
            // behind it.
            if (lowPriority && reapStuck(scope)) onException?.Invoke("Polling", new TimeoutException(string.Format("queue reaped after {0} s", stuckSeconds)));
            while (true)
            {
                if (Interlocked.Exchange(ref armed, 1) == 1)
                {
                    if (force)
                    {
                        Volatile.Write(ref retry, 1);
                        // The running poll may have cleared armed and checked retry between the
                        // exchange and the write. If so, take retry back and arm again here, so
                        // the forced poll is not lost.
                        if (Volatile.Read(ref armed) == 0 && Interlocked.Exchange(ref retry, 0) == 1) continue;
                    }
                    onConsole?.Invoke(string.Format("arm({0}) busy", force));
                    return;
                }
                // With lowPriority off, onTimedout runs on the calling thread: the timer thread or
                // the pool thread.
                if (!lowPriority) { fire(); return; }
                if (enqueue(scope, new Action(fire))) return;
                // A refused enqueue skips a timer poll. A force that arrived meanwhile is honoured
                // after armed is cleared. A forced poll instead runs inline.
                if (!force && Volatile.Read(ref retry) == 0) { onConsole?.Invoke("arm() skipped"); Volatile.Write(ref armed, 0); if (Interlocked.Exchange(ref retry, 0) == 1) arm(true); return; }
                onConsole?.Invoke("arm() forced");
                fire();
                return;
            }
        }

        private void fire()
        {
            var wasAmbient = ambient;
            ambient = scope;
            try
            {
                // Stop may have come in while this poll was queued.
                if (!scheduled) return;
                onConsole?.Invoke("fire() onTimedout");
                onTimedout?.Invoke();
            }
            catch (Exception ex) { onException?.Invoke("HKJ poll callback", ex); }
            finally { ambient = wasAmbient; Volatile.Write(ref armed, 0); }
            // armed is cleared in the finally block above, so this forced re-arm can claim it.
            if (Interlocked.Exchange(ref retry, 0) == 1) arm(true);
        }

        private void pollNowCallback(object state)
        {
            arm(true);
        }
    }
}
