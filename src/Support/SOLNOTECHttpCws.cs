using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    // Embedded HTTP listener: the path of each request goes to onUrl, a request body is queued
    // to a PCQueue worker and handed to onReceived there.
    public class SOLNOTECHttpCws : IDisposable
    {
        public Action<string> onConsole, onUrl;
        public Action<string, Exception> onException;
        public Action<string> onReceived;
        public Action onDuplicate;

        private readonly object sync = new object();
        private HttpListener listener;
        private PCQueue<string> queue;
        private Thread receiverThread;
        private bool removeCrlf;
        private int readTimeout = 10;

        public bool RemoveCRLF { get { return removeCrlf; } set { removeCrlf = value; } }
        public int ReadTimeout { get { return readTimeout; } set { readTimeout = value; } }

        public bool IsSupported => HttpListener.IsSupported;
        /// <summary>
        /// The field is read once into a local, so an UnLink that nulls it concurrently cannot
        /// cause a null dereference between the check and the IsListening call.
        /// </summary>
        public bool IsListening { get { var l = listener; try { return l != null && l.IsListening; } catch { return false; } } }

        // Start listening on `url` with a fresh HttpListener/queue/thread, replacing any existing
        // ones. A prefix that is already registered is reported through onDuplicate; any other
        // failure goes to onException.
        public bool Link(string url)
        {
            onConsole?.Invoke(ap.le(995102069) + url);
            // Any previous listener, queue and receiver thread are torn down first, so a repeated
            // Link never leaves two receivers running.
            UnLink();
            HttpListener ls = null; PCQueue<string> q = null;
            try
            {
                ls = new HttpListener();
                ls.Prefixes.Add(url);
                ls.Start();
                onConsole?.Invoke(ap.le(995102057) + url);
                q = new PCQueue<string>(ap.le(995101960), ThreadPriority.Normal, 100);
                q.onDequeued += Process;
                q.onException += (mess, e) => onConsole?.Invoke(mess + ap.le(995193666) + e.Message);
                // The receiver is given ls and q directly rather than reading the fields, so it
                // keeps its own listener and queue after UnLink nulls the fields.
                Thread th = new Thread(() => Receiver(ls, q)) { IsBackground = true, Name = ap.le(995102004) + url };
                // Fields are published only after Start succeeded; on failure they stay null and
                // Cleanup disposes the partial objects instead.
                lock (sync) { listener = ls; queue = q; receiverThread = th; }
                // The thread is started after publication so a concurrent UnLink can always find
                // it and join it.
                th.Start();
                return true;
            }
            catch (HttpListenerException e)
            {
                Cleanup(ls, q);
                if (IsSlotConflict(e))
                {
                    onConsole?.Invoke(string.Format(ap.le(995101992), url, e.ErrorCode, e.Message));
                    onDuplicate?.Invoke();
                }
                else
                    onException?.Invoke(ap.le(995102203), e);
                return false;
            }
            catch (Exception e)
            {
                Cleanup(ls, q);
                onException?.Invoke(ap.le(995102203), e);
                return false;
            }
        }

        // A "prefix already registered" conflict (ERROR_ALREADY_EXISTS 183 / ERROR_SHARING_VIOLATION 32,
        // or a matching message text).
        private static bool IsSlotConflict(HttpListenerException e)
        {
            if (e.ErrorCode == 183 || e.ErrorCode == 32) return true;
            string m = e.Message ?? string.Empty;
            return m.IndexOf(ap.le(995102184), StringComparison.OrdinalIgnoreCase) >= 0
                || m.IndexOf(ap.le(995102106), StringComparison.OrdinalIgnoreCase) >= 0
                || m.IndexOf(ap.le(995102085), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Abort and dispose a listener/queue that never reached service (failed Link attempt).
        private static void Cleanup(HttpListener ls, PCQueue<string> q)
        {
            try { if (ls != null && ls.IsListening) ls.Stop(); } catch { }
            try { ls?.Close(); } catch { }
            try { q?.Dispose(); } catch { }
        }

        public void Dispose() { UnLink(); }

        // Stop and close the listener (unblocks GetContext), wait briefly for the receiver to end,
        // then dispose the queue.
        public void UnLink()
        {
            HttpListener ls; PCQueue<string> q; Thread th;
            // The fields are swapped out under the lock, so when UnLink runs twice only one call
            // gets the objects and the other returns early.
            lock (sync) { ls = listener; q = queue; th = receiverThread; listener = null; queue = null; receiverThread = null; }
            if (ls == null && q == null && th == null) return;
            try
            {
                onConsole?.Invoke(ap.le(995102142));
                try { if (ls != null && ls.IsListening) ls.Stop(); } catch { }
                try { ls?.Close(); } catch { }
                // Bounded join of the receiver thread.
                if (th != null && th != Thread.CurrentThread && !th.Join(TimeSpan.FromSeconds(3)))
                    onConsole?.Invoke(ap.le(995160657));
                // The queue is disposed only after the join, so normally the receiver has stopped
                // enqueuing. The CurrentThread check above avoids a self-join when UnLink runs on
                // the receiver thread.
                q?.Dispose();
            }
            catch (Exception e) { onException?.Invoke(ap.le(995102142), e); }
        }

        private void Process(string cmd)
        {
            // Handler exceptions are reported here instead of being passed back to the queue.
            try { onReceived?.Invoke(cmd); }
            catch (Exception e) { onException?.Invoke(ap.le(995160678), e); }
        }

        private void Receiver(HttpListener ls, PCQueue<string> q)
        {
            onConsole?.Invoke(ap.le(995160605));
            while (ls.IsListening)
            {
                HttpListenerContext ctx = null;
                try
                {
                    ctx = ls.GetContext();
                    var url = ctx.Request.RawUrl ?? ap.le(995194172);
                    if (url != ap.le(995160638))
                    {
                        var cm = url.StartsWith(ap.le(995194172)) ? url.Substring(1) : url;
                        // A faulting onUrl handler is reported on its own, so the body is still
                        // read and the response stays 200.
                        try { onUrl?.Invoke(cm); } catch (Exception e) { onException?.Invoke(ap.le(995160787), e); }
                    }
                    if (ctx.Request.HasEntityBody)
                    {
                        // A ReadTimeout of zero or below falls back to 10 seconds.
                        int ts = ReadTimeout > 0 ? ReadTimeout : 10;
                        var sr = new StreamReader(ctx.Request.InputStream,
                            ctx.Request.ContentEncoding ?? Encoding.UTF8);
                        // The read is asynchronous so the Wait below can bound it; a blocking read
                        // could stall the single receiver thread indefinitely.
                        var rd = sr.ReadToEndAsync();
                        // Read capped by ReadTimeout; on a slow or dead source abort the exchange
                        // rather than let a partial body stall the receiver.
                        if (!rd.Wait(TimeSpan.FromSeconds(ts)))
                        {
                            onConsole?.Invoke(string.Format(ap.le(995160775), ts));
                            // Observe the abandoned read's exception so a late fault stays handled.
                            rd.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                            try { ctx.Response.Abort(); } catch { }
                            // The continue skips the 200 status, but the finally block still runs
                            // and closes the aborted response inside its own try.
                            continue;
                        }
                        var data = rd.GetAwaiter().GetResult();
                        sr.Dispose();
                        // Each CR and LF becomes a space, so "a\r\nb" turns into "a  b" and the
                        // length is unchanged.
                        if (RemoveCRLF) data = data.Replace('\n', ' ').Replace('\r', ' ');
                        onConsole?.Invoke(ap.le(995160706) + data + ap.le(995195794));
                        // A body that TryEnqueue refuses is dropped with only a console line; the
                        // client still gets 200.
                        if (!q.TryEnqueue(data))
                            onConsole?.Invoke(ap.le(995160761));
                    }
                    // Every request that completes without an exception gets 200, with or without
                    // a body.
                    ctx.Response.StatusCode = 200;
                    ctx.Response.StatusDescription = ap.le(995203112);
                }
                // Listener closed mid-GetContext on a graceful UnLink — expected, not an error.
                catch (HttpListenerException) when (!ls.IsListening) { break; }
                catch (InvalidOperationException) when (!ls.IsListening) { break; }
                catch (ObjectDisposedException) when (!ls.IsListening) { break; }
                catch (Exception e) // genuine error while still listening
                {
                    onException?.Invoke(ap.le(995160911), e);
                    // A failing GetContext backs off 250 ms so a persistent fault does not spin
                    // the loop.
                    if (ctx == null) Thread.Sleep(250);
                    else { try { ctx.Response.StatusCode = 500; } catch { } }
                }
                finally { if (ctx != null) { try { ctx.Response.Close(); } catch { } } }
            }
            onConsole?.Invoke(ap.le(995160930));
        }
    }
}
