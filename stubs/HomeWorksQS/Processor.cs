// Stand-in for the Lutron HomeWorks QS processor: serves a database file over HTTP on port 80
// (GET /DbXmlInfo.xml, Basic auth lutron:integration) and the telnet integration session (login:,
// password:, GNET> prompt) on a given port of a given address, keeping the level and tilt of each
// shade output and shade group of the database and reporting them as ~OUTPUT and ~DEVICE.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Lutron.HomeWorksQS {

    public class Processor : IDisposable {

        /// <summary>Every command line received after login, in order.</summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public Action<string> onLog;
        /// <summary>How many HTTP requests arrived.</summary>
        public int HttpRequests;

        private readonly string database, user, password;
        private readonly IPAddress address;
        private readonly int telnetPort;
        private readonly object sync = new object();
        private readonly Dictionary<int, int> level = new Dictionary<int, int>();
        private readonly Dictionary<int, int> tilt = new Dictionary<int, int>();
        private readonly Dictionary<int, int> moving = new Dictionary<int, int>();
        private readonly Dictionary<int, List<int>> groups = new Dictionary<int, List<int>>();
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener http, telnet;
        private Timer motion;
        private volatile bool ended;

        private class Session {
            public TcpClient client;
            public bool loggedIn, prompt = true;
        }

        public Processor(string databaseFile, string address, int telnetPort, string user, string password) {
            database = databaseFile;
            this.address = IPAddress.Parse(address);
            this.telnetPort = telnetPort;
            this.user = user;
            this.password = password;
            LoadDatabase();
        }

        public static void Main(string[] args) {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample", "DbXmlInfo.xml");
            using (Processor p = new Processor(file, args.Length > 1 ? args[1] : "127.0.0.2", args.Length > 2 ? int.Parse(args[2]) : 23,
                       args.Length > 3 ? args[3] : "lutron", args.Length > 4 ? args[4] : "integration")) {
                p.onLog = Console.WriteLine;
                p.Start();
                Console.WriteLine($"HomeWorks QS stand-in: http://{p.address}:80/DbXmlInfo.xml, telnet {p.address}:{p.telnetPort}, {p.level.Count} outputs, {p.groups.Count} groups");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start() {
            http = new TcpListener(address, 80);
            http.Start();
            telnet = new TcpListener(address, telnetPort);
            telnet.Start();
            new Thread(() => Accept(http, ServeHttp)) { IsBackground = true }.Start();
            new Thread(() => Accept(telnet, ServeTelnet)) { IsBackground = true }.Start();
            motion = new Timer(_ => Move(), null, 100, 100);
        }

        /// <summary>Closes every telnet session, as when the processor drops its connections.</summary>
        public void DropSessions() {
            lock (sync) {
                foreach (Session s in sessions)
                    s.client.Close();
                sessions.Clear();
            }
        }

        public void Dispose() {
            ended = true;
            motion?.Dispose();
            http?.Stop();
            telnet?.Stop();
            DropSessions();
        }

        /// <summary>
        /// Outputs are the DeviceType elements with an IntegrationID, groups the Zones with
        /// OutputGroupRef members. A database that does not parse gives none.
        /// </summary>
        private void LoadDatabase() {
            XmlDocument doc = new XmlDocument();
            try { doc.LoadXml(File.ReadAllText(database).TrimStart('\uFEFF', ' ', '\r', '\n', '\t')); }
            catch (Exception ex) { onLog?.Invoke("Database not loaded: " + ex.Message); return; }
            foreach (XmlElement e in doc.GetElementsByTagName("DeviceType"))
                if (int.TryParse(e.GetAttribute("IntegrationID"), out int id)) {
                    level[id] = 0;
                    tilt[id] = 0;
                }
            foreach (XmlElement z in doc.GetElementsByTagName("Zone"))
                if (int.TryParse(z.GetAttribute("IntegrationID"), out int id))
                    groups[id] = z.GetElementsByTagName("OutputGroupRef").Cast<XmlElement>()
                        .Select(r => int.TryParse(r.GetAttribute("IntegrationID"), out int m) ? m : -1).Where(level.ContainsKey).ToList();
        }

        private void Accept(TcpListener listener, Action<TcpClient> serve) {
            while (!ended) {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => { try { serve(client); } catch { } finally { client.Close(); } }) { IsBackground = true }.Start();
            }
        }

        private void ServeHttp(TcpClient client) {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string request = reader.ReadLine() ?? string.Empty;
            Interlocked.Increment(ref HttpRequests);
            bool authorized = false;
            for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                authorized |= line.Equals("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("lutron:integration")), StringComparison.OrdinalIgnoreCase);
            onLog?.Invoke($"HTTP {request} authorized {authorized}");
            string status = "404 Not Found";
            byte[] body = new byte[0];
            if (!authorized)
                status = "401 Unauthorized";
            else if (request.StartsWith("GET /DbXmlInfo.xml ")) {
                status = "200 OK";
                body = File.ReadAllBytes(database);
            }
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: text/xml\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private void ServeTelnet(TcpClient client) {
            Session session = new Session { client = client };
            lock (sync)
                sessions.Add(session);
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            try {
                while (!session.loggedIn) {
                    Send(session, "login: ");
                    string name = reader.ReadLine();
                    Send(session, "password: ");
                    string pass = reader.ReadLine();
                    if (name == null || pass == null)
                        return;
                    session.loggedIn = name == user && pass == password;
                    onLog?.Invoke($"Login {name} {(session.loggedIn ? "accepted" : "refused")}");
                    if (!session.loggedIn)
                        Send(session, "\r\n");
                }
                Send(session, "\r\nGNET> ");
                for (string line; (line = reader.ReadLine()) != null;) {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    Received.Enqueue(line);
                    onLog?.Invoke("< " + line);
                    Command(session, line);
                    if (session.prompt)
                        Send(session, "GNET> ");
                }
            }
            finally {
                lock (sync)
                    sessions.Remove(session);
            }
        }

        /// <summary>
        /// #OUTPUT,2,id,action[,value] sets an output and #OUTPUT,11,id,action[,value] a group, and
        /// #OUTPUT,id,action queries, as SOLNOTECLutron sends them. Actions: 1 level, 2 raise,
        /// 3 lower, 4 stop, 9/14 tilt, 13/18 stop tilt (the second of each pair for groups).
        /// </summary>
        private void Command(Session session, string line) {
            // Any other line gets no reply here, nor does an ID that is not in the database. A
            // HomeWorks QS processor answers such lines with ~ERROR.
            string[] f = line.Split(',');
            if (f[0] == "#PROMPT" && f.Length > 1)
                session.prompt = f[1] != "0";
            else if (f[0] == "#PING")
                Send(session, "~PING\r\n");
            else if (f[0] == "#OUTPUT" && f.Length == 3 && int.TryParse(f[1], out int qid) && int.TryParse(f[2], out int qaction))
                Query(qid, qaction);
            else if (f[0] == "#OUTPUT" && f.Length >= 4 && (f[1] == "2" || f[1] == "11"))
                Set(f[1] == "11", int.Parse(f[2]), int.Parse(f[3]), f.Skip(4).Select(double.Parse).ToArray());
        }

        private void Query(int id, int action) {
            lock (sync) {
                if (level.ContainsKey(id))
                    Report(id, action == 9 ? 9 : 1);
                else if (groups.ContainsKey(id))
                    ReportGroup(id, 1);
            }
        }

        private void Set(bool group, int id, int action, double[] values) {
            lock (sync) {
                List<int> outputs = group ? (groups.TryGetValue(id, out List<int> m) ? m : new List<int>()) : level.ContainsKey(id) ? new List<int> { id } : new List<int>();
                int value = values.Length > 0 ? Clamp(values[0]) : -1;
                foreach (int o in outputs) {
                    if (action == 2 || action == 3)
                        moving[o] = action == 2 ? 5 : -5;
                    else if (action == 4 || action == 1)
                        moving.Remove(o);
                    if (action == 1 && value >= 0)
                        level[o] = value;
                    if ((action == 9 || action == 14) && value >= 0)
                        tilt[o] = value;
                    if (action != 2 && action != 3)
                        Report(o, action == 9 || action == 14 || action == 13 || action == 18 ? 9 : 1);
                }
                if (group && groups.ContainsKey(id) && action != 2 && action != 3)
                    ReportGroup(id, action == 14 || action == 18 ? 14 : 1);
            }
        }

        /// <summary>Raising and lowering outputs move 5 a tick until they reach an end or stop.</summary>
        private void Move() {
            lock (sync) {
                foreach (int o in moving.Keys.ToList()) {
                    level[o] = Clamp(level[o] + moving[o]);
                    if (level[o] == 0 || level[o] == 100)
                        moving.Remove(o);
                    Report(o, 1);
                }
            }
        }

        private void Report(int id, int action) {
            Broadcast($"~OUTPUT,{id},{action},{(action == 9 ? tilt[id] : level[id])}");
        }

        /// <summary>A group's level and tilt are those of its members on average.</summary>
        private void ReportGroup(int id, int action) {
            List<int> m = groups[id];
            int value = action == 14 ? (m.Count == 0 ? 0 : (int)Math.Round(m.Average(o => tilt[o]))) : GroupLevel(id);
            Broadcast($"~DEVICE,{id},{action},{value}");
        }

        private int GroupLevel(int id) {
            return groups.TryGetValue(id, out List<int> m) && m.Count > 0 ? (int)Math.Round(m.Average(o => level[o])) : -1;
        }

        private void Broadcast(string report) {
            onLog?.Invoke("> " + report);
            foreach (Session s in sessions.Where(s => s.loggedIn).ToList())
                Send(s, report + "\r\n");
        }

        private static int Clamp(double value) {
            return (int)Math.Round(Math.Max(0, Math.Min(100, value)));
        }

        private static void Send(Session session, string text) {
            try {
                byte[] data = Encoding.UTF8.GetBytes(text);
                lock (session)
                    session.client.GetStream().Write(data, 0, data.Length);
            }
            catch { }
        }
    }
}
