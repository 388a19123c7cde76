using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// TCP client: connects on its own thread, hands every received packet to onRx and, with
    /// autoReconnect, connects again after the link drops or a connect fails. onConnected runs
    /// on every connection, onReconnected also on each after the first.
    /// The heartbeat: after heartbeatInterval seconds with nothing received onHeartbeat runs (the
    /// owner sends something the other end answers), and when still nothing has arrived
    /// heartbeatTimeout seconds later the link counts as dropped. An interval of 0 turns it off.
    /// </summary>
    public class SOLNOTECTcp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<Exception> onInvalidAddress;
        public Action onConnected;
        public Action onReconnected;
        public Action onDisconnected;
        public Action<byte[]> onRx;
        public Action onHeartbeat;

        public bool autoReconnect { get; set; }
        public int heartbeatInterval { get; set; }
        public int heartbeatTimeout { get; set; } = 5;

        private const int cConnectTimeout = 5000;
        private const int cReconnectDelay = 2000;
        private readonly object sync = new object();
        private readonly object txLock = new object();
        private Socket socket;
        private Thread runner;
        private ManualResetEvent stopped = new ManualResetEvent(false);
        private DateTime lastRx;
        private DateTime heartbeatAt;

        /// <summary>
        /// Starts the link to host:port. With wait the first connect is made before returning
        /// and its result returned; without it the connect runs on the link's thread and true
        /// means the link was started. An address that does not resolve goes to
        /// onInvalidAddress and returns false.
        /// </summary>
        public bool Link(string host, int port, bool wait)
        {
            onConsole?.Invoke(string.Format("SOLNOTECTcp Link {0}:{1} wait {2}", host, port, wait));
            UnLink();
            IPAddress address;
            try
            {
                if (string.IsNullOrWhiteSpace(host))
                    throw new ArgumentException("No address");
                if (!IPAddress.TryParse(host, out address))
                    address = Dns.GetHostAddresses(host)[0];
            }
            catch (Exception ex)
            {
                onInvalidAddress?.Invoke(ex);
                return false;
            }

            IPEndPoint endPoint = new IPEndPoint(address, port);
            ManualResetEvent stop = new ManualResetEvent(false);
            bool first = false;
            lock (sync)
            {
                stopped = stop;
                if (wait)
                    socket = Connect(endPoint);
                first = socket != null;
                if (!first && !autoReconnect && wait)
                    return false;
                runner = new Thread(() => Run(endPoint, stop, first)) { IsBackground = true, Name = "SOLNOTECTcp " + endPoint };
                runner.Start();
            }
            return wait ? first : true;
        }

        /// <summary>
        /// Closes the link and stops reconnecting. onDisconnected is not raised for it.
        /// </summary>
        public void UnLink()
        {
            Thread th;
            lock (sync)
            {
                stopped.Set();
                th = runner;
                runner = null;
                Close();
            }
            if (th != null && th != Thread.CurrentThread)
                th.Join(cConnectTimeout + 1000);
        }

        public void TxAppend(string text, string terminator)
        {
            Tx(Encoding.UTF8.GetBytes((text ?? string.Empty) + (terminator ?? string.Empty)));
        }

        public void Tx(byte[] data)
        {
            Socket s = socket;
            if (s == null || data == null || data.Length == 0)
            {
                onConsole?.Invoke("SOLNOTECTcp Tx not connected");
                return;
            }
            try
            {
                lock (txLock)
                    s.Send(data);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECTcp Tx", ex);
            }
        }

        public void Dispose()
        {
            UnLink();
        }

        private Socket Connect(IPEndPoint endPoint)
        {
            Socket s = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                if (!s.ConnectAsync(endPoint).Wait(cConnectTimeout))
                    throw new TimeoutException("Connect timed out " + endPoint);
                lastRx = DateTime.UtcNow;
                heartbeatAt = DateTime.MinValue;
                onConsole?.Invoke("SOLNOTECTcp Connected " + endPoint);
                return s;
            }
            catch (Exception ex)
            {
                s.Dispose();
                onConsole?.Invoke("SOLNOTECTcp Connect failed " + endPoint + " " + (ex.InnerException ?? ex).Message);
                return null;
            }
        }

        private void Close()
        {
            Socket s = socket;
            socket = null;
            if (s == null)
                return;
            try { s.Shutdown(SocketShutdown.Both); } catch { }
            s.Dispose();
        }

        private void Run(IPEndPoint endPoint, ManualResetEvent stop, bool connected)
        {
            int sessions = 0;
            byte[] buffer = new byte[4096];
            while (!stop.WaitOne(0))
            {
                if (!connected)
                {
                    Socket s = Connect(endPoint);
                    lock (sync)
                    {
                        if (stop.WaitOne(0))
                        {
                            s?.Dispose();
                            return;
                        }
                        socket = s;
                    }
                    connected = s != null;
                }
                if (connected)
                {
                    connected = false;
                    try
                    {
                        onConnected?.Invoke();
                        if (sessions++ > 0)
                            onReconnected?.Invoke();
                        Receive(buffer, stop);
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke("SOLNOTECTcp Run", ex);
                    }
                    lock (sync)
                    {
                        if (stop.WaitOne(0))
                            return;
                        Close();
                    }
                    onDisconnected?.Invoke();
                }
                if (!autoReconnect || stop.WaitOne(cReconnectDelay))
                    break;
            }
        }

        /// <summary>
        /// Reads until the other end closes, the socket fails or the heartbeat goes unanswered.
        /// </summary>
        private void Receive(byte[] buffer, ManualResetEvent stop)
        {
            Socket s = socket;
            while (s != null && !stop.WaitOne(0))
            {
                if (!s.Poll(250000, SelectMode.SelectRead))
                {
                    if (!Heartbeat())
                        return;
                    continue;
                }
                int count;
                try { count = s.Receive(buffer); }
                catch (Exception ex)
                {
                    onConsole?.Invoke("SOLNOTECTcp Receive " + ex.Message);
                    return;
                }
                if (count <= 0)
                    return;
                lastRx = DateTime.UtcNow;
                heartbeatAt = DateTime.MinValue;
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                onRx?.Invoke(data);
            }
        }

        /// <summary>
        /// Returns false when the heartbeat went unanswered.
        /// </summary>
        private bool Heartbeat()
        {
            if (heartbeatInterval <= 0)
                return true;
            DateTime now = DateTime.UtcNow;
            if (heartbeatAt == DateTime.MinValue)
            {
                if ((now - lastRx).TotalSeconds >= heartbeatInterval)
                {
                    heartbeatAt = now;
                    onHeartbeat?.Invoke();
                }
                return true;
            }
            if ((now - heartbeatAt).TotalSeconds < heartbeatTimeout)
                return true;
            onConsole?.Invoke("SOLNOTECTcp Heartbeat unanswered");
            return false;
        }
    }
}
