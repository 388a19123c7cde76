using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Producer/consumer queue with its own named worker thread: items are handed to onDequeued
    /// one at a time, in order. It holds at most capacity waiting items.
    /// </summary>
    public class PCQueue<T> : IDisposable
    {
        public Action<T> onDequeued;
        public Action<string, Exception> onException;

        private readonly object sync = new object();
        private readonly Queue<T> items = new Queue<T>();
        private readonly Thread worker;
        private readonly string name;
        private readonly int capacity;
        private bool stopped;

        public PCQueue(string name, ThreadPriority priority, int capacity)
        {
            this.name = name;
            this.capacity = Math.Max(1, capacity);
            worker = new Thread(Work) { IsBackground = true, Name = name, Priority = priority };
            worker.Start();
        }

        /// <summary>Queue an item; false when the queue is full or stopped.</summary>
        public bool TryEnqueue(T item)
        {
            lock (sync)
            {
                if (stopped || items.Count >= capacity) return false;
                items.Enqueue(item);
                Monitor.PulseAll(sync);
                return true;
            }
        }

        /// <summary>Queue an item, waiting while the queue is full; dropped once the queue is stopped.</summary>
        public void Enqueue(T item)
        {
            lock (sync)
            {
                while (!stopped && items.Count >= capacity) Monitor.Wait(sync);
                if (stopped) return;
                items.Enqueue(item);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Take the oldest waiting item without handing it to onDequeued.</summary>
        public bool TryTake(out T item)
        {
            lock (sync)
            {
                if (items.Count == 0) { item = default(T); return false; }
                item = items.Dequeue();
                Monitor.PulseAll(sync);
                return true;
            }
        }

        /// <summary>Drop every waiting item.</summary>
        public void Clear()
        {
            lock (sync)
            {
                items.Clear();
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Take no more items; drain lets the worker finish the waiting ones, otherwise they are dropped. Does not wait for the worker.</summary>
        public void Stop(bool drain)
        {
            lock (sync)
            {
                stopped = true;
                if (!drain) items.Clear();
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Stop, let the worker finish the waiting items and wait up to 3 seconds for it.</summary>
        public void Dispose()
        {
            Stop(true);
            if (Thread.CurrentThread != worker) worker.Join(TimeSpan.FromSeconds(3));
        }

        private void Work()
        {
            while (true)
            {
                T item;
                lock (sync)
                {
                    while (items.Count == 0 && !stopped) Monitor.Wait(sync);
                    if (items.Count == 0) return;
                    item = items.Dequeue();
                    Monitor.PulseAll(sync);
                }
                try { onDequeued?.Invoke(item); }
                catch (Exception e) { onException?.Invoke(name, e); }
            }
        }
    }
}
