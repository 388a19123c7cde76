using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SOLNOTEC.Support
{
    // SOLNOTECLogger
    // Queued logger: messages go to displayMessage and, while the enable flag file exists, to a log file.

    public class SOLNOTECLogger
    {
        public const string cEnableFlag = "EnableLogging.flag"; // file logging on/off flag

        public Action<string> displayMessage;

        private PCQueue<string> msgQ;
        private readonly object sync = new object();
        private SOLNOTECFileFlag flagWatcher;          // watches the enable-flag file; its onChanged calls Reset
        private volatile FileInfo logFile;             // set to null by the logging thread when the file reaches maxFileBytes

        private long written;

        public SOLNOTECLogger()
        {
            // Until Start creates msgQ, Log calls are silently dropped.
            Reset();
        }

        // Queue a line to the worker thread; the only thing called on the caller thread.
        public void Log(string message) => msgQ?.TryEnqueue(message);

        // Start the logging thread (own queue, lowest priority) and the flag watcher — idempotent.
        public void Start()
        {
            lock (sync)
            {
                // A second Start returns here, so a second queue and flag watcher are never
                // created.
                if (msgQ != null) return;
                var q = new PCQueue<string>(ap.le(995160835), ThreadPriority.Lowest, 100);
                q.onDequeued += WriteMessage;
                msgQ = q;
                flagWatcher = new SOLNOTECFileFlag(ap.le(995178628), ap.le(995160844));
                flagWatcher.onChanged = OnFlagChanged;
                flagWatcher.Start();
            }
        }

        // Retire the queue, then the flag watcher, then drop the log file.
        public void Stop()
        {
            lock (sync)
            {
                var q = msgQ; msgQ = null;
                q?.Dispose();
                flagWatcher?.Dispose(); flagWatcher = null;
                logFile = null;
            }
        }

        public static long maxFileBytes = 10 * 1024 * 1024;      // stop writing to the file once a line would reach this
        public static int keepFiles = 3;                         // log files kept, including the new one
        public void Reset()
        {
            try
            {
                if (!isFileLogging) { logFile = null; return; }            // off — the worker writes nothing to the file
                Directory.CreateDirectory(ap.le(995160875)); // safety
                var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                PruneOldLogs(assemblyName);
                // The size count restarts with each new file, so maxFileBytes applies per file.
                written = 0;
                logFile = new FileInfo(string.Format(ap.le(995161075), ap.le(995160875), assemblyName, DateTime.Now));
            }
            catch (Exception) { logFile = null; }
        }

        // True while the enable-flag file exists.
        public static bool isFileLogging { get { try { return File.Exists(ap.le(995160982)); } catch (Exception) { return false; } } }
        // Turns file logging on (creates the flag file) / off (deletes it). True if the attempt worked.
        public static bool setFileLogging(bool on) { try { SOLNOTECFile.SetFlag(ap.le(995178628), ap.le(995160844), on); return true; } catch (Exception) { return false; } }
        // Last-write time of the enable-flag file; null if it doesn't exist.
        public static DateTime? fileLoggingSince
        { get { try { var fi = new FileInfo(ap.le(995160982)); return fi.Exists ? (DateTime?)fi.LastWriteTime : null; } catch (Exception) { return null; } } }

        // Keep only the `keepFiles - 1` newest log files, leaving room for the new one; older ones deleted.
        private static void PruneOldLogs(string assemblyName)
        {
            // Newest is decided by file name order, not by timestamp. With keepFiles = 3, the two
            // highest-named files survive and the new file makes three.
            try { foreach (var f in new DirectoryInfo(ap.le(995160875)).GetFiles(assemblyName + ap.le(995161001)).OrderByDescending(f => f.Name).Skip(Math.Max(keepFiles - 1, 0))) f.Delete(); }
            catch (Exception) { }
        }

        // Logging-thread callback: append to the file (marking and dropping it once over the limit), then display.
        private void WriteMessage(string message)
        {
            var file = logFile;
            if (file != null)
            {
                try
                {
                    // Size is estimated as characters plus 2 for the line ending, not encoded
                    // bytes. With written = 10,485,700 and a 75-char message, 10,485,777 ≥
                    // 10,485,760, so this line carries the limit note and is the last one written.
                    var full = written + message.Length + 2 >= maxFileBytes;
                    using (var w = file.AppendText()) w.WriteLine(full ? string.Format(ap.le(995160148), message, maxFileBytes) : message);
                    written += message.Length + 2;
                    // After this, lines only reach displayMessage until a later Reset assigns a
                    // new file.
                    if (full) logFile = null;       // limit reached — stop writing to this file
                }
                catch (Exception) { }
            }
            // Display happens whether the file write was skipped, failed or succeeded.
            displayMessage?.Invoke(message);
        }

        private void OnFlagChanged(bool on) => Reset();     // Reset() reads the flag itself
    }
}
