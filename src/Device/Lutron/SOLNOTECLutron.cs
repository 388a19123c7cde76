/*
 * Fetches an XML device database over HTTP, builds shade and group objects from it, then keeps a
 * Telnet-style TCP session logged in and tracks shade and group levels from the session's reports.
 * Link must run first, because it loads the database that every later lookup by integration ID
 * depends on. Received bytes go through OnRx, which strips Telnet negotiation, decodes UTF-8 and
 * splits the text into lines on RxQueue. ProcessRx then runs the login stages and sends ~OUTPUT
 * and ~DEVICE reports to the shade and group objects. Outgoing commands go through sendTx and
 * TxQueue and are written only once LoginStage is 3. A group's level either comes from its own
 * ~DEVICE report or is averaged from its members by a timer-driven Refresh; Locker guards the
 * shared maps and sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.Lutron {
    public class SOLNOTECLutron : SOLNOTECBaseActions {
        /// <summary>
        /// Set by UpdateGroup and replaced on every call, so a burst of group updates ends in a
        /// single Refresh. Refresh and StopRefresh dispose it and set it to null.
        /// </summary>
        private SOLNOTECTimer Refresher;
        /// <summary>
        /// Gates WriteDebug and OnDebugDevice, so connection-level chatter reaches onConsole only
        /// while testing.
        /// </summary>
        private bool Testing;

        /// <summary>
        /// 0 means not logged in, 1 means the username was sent, 2 means the password was sent and
        /// 3 means logged in. ProcessRx writes it on the Rx queue's thread, and OnTxDequeued and
        /// the heartbeat read it elsewhere.
        /// </summary>
        private volatile int LoginStage;
        /// <summary>
        /// Counts the login: prompts seen on this connection. OnLocalConnected resets it, and the
        /// fifth prompt gives up through OnLoginFail.
        /// </summary>
        private int LoginAttempts;

        /// <summary>
        /// Guards ShadesById, GroupsById, PendingQuery, ReportingGroups and Refresher.
        /// </summary>
        private readonly object Locker=new object();
        /// <summary>
        /// Its callbacks are wired in the constructor. Every connect, disconnect and received
        /// packet enters this class through them.
        /// </summary>
        private readonly SOLNOTECTcp Comm=new SOLNOTECTcp {autoReconnect=true};
        /// <summary>
        /// Holds complete received lines so that ProcessRx runs off the socket callback, one line
        /// at a time and in arrival order.
        /// </summary>
        private readonly PCQueue<string> RxQueue=new PCQueue<string>($"{nameof(Lutron)}Rx", ThreadPriority.Normal, 100);
        private readonly PCQueue<string> TxQueue=new PCQueue<string>($"{nameof(Lutron)}Tx", ThreadPriority.Normal, 2000);
        /// <summary>
        /// Keyed by IntegrationID. Entries are reused when CheckDatabase runs again and are only
        /// marked unlisted, never removed.
        /// </summary>
        private readonly Dictionary<int,LutronShade> ShadesById=new Dictionary<int,LutronShade>();
        private readonly Dictionary<int,LutronShade> GroupsById=new Dictionary<int,LutronShade>();
        /// <summary>
        /// IDs of groups waiting for the next Refresh. Refresh takes and clears the whole set in
        /// one locked step.
        /// </summary>
        private readonly HashSet<int> PendingQuery=new HashSet<int>();
        /// <summary>
        /// Groups that have sent their own ~DEVICE lift report. Refresh leaves their level alone
        /// instead of overwriting it with the members' average.
        /// </summary>
        private readonly HashSet<int> ReportingGroups=new HashSet<int>();
        private string hostIP=string.Empty;
        private string username=string.Empty;
        private string password=string.Empty;
        /// <summary>
        /// Holds unterminated text between OnRx calls, so a line split across two packets is joined
        /// before it is queued.
        /// </summary>
        private string pPartialLine=string.Empty;
        /// <summary>
        /// A stateful decoder, so that a multi-byte UTF-8 character split across two packets still
        /// decodes. A new decoder is made on each connect.
        /// </summary>
        private Decoder pTelnetDecoder=Encoding.UTF8.GetDecoder();

        /// <summary>
        /// A line that contains either prompt counts as proof of a completed login.
        /// </summary>
        private static readonly string[] Prompts={"GNET>", "QNET>"};
        /// <summary>
        /// Only DeviceType elements whose DeviceType attribute is in this set become shades during
        /// CheckDatabase.
        /// </summary>
        private static readonly HashSet<string> DeviceTypes=new HashSet<string> {"SERENA_SHADE", "SERENA_TILT_ONLY", "SERENA_VERTICAL_TILT_ONLY", "FIXED_SHADE_GROUP", "CONTROLLABLE_SHADE_GROUP"};
        /// <summary>
        /// Returns a copy taken under Locker, so callers can enumerate it while the Rx thread
        /// changes the dictionary.
        /// </summary>
        public List<LutronShade> Shades {
            get {
                lock (Locker)
                    return ShadesById.Values.ToList();
            }
        }

        public List<LutronShade> Groups {
            get {
                lock (Locker)
                    return GroupsById.Values.ToList();
            }
        }

        /// <summary>
        /// A combined snapshot, shades first and then groups. It is used where both kinds get the
        /// same treatment.
        /// </summary>
        private List<LutronShade> ShadesAndGroups {
            get {
                lock (Locker)
                    return ShadesById.Values.Concat(GroupsById.Values).ToList();
            }
        }

        public bool isLoggedIn => LoginStage==3;
        /// <summary>
        /// Action numbers used in #OUTPUT commands. cLevel, cTilt and cLiftTilt are also the
        /// actions ProcOut accepts in ~OUTPUT reports.
        /// </summary>
        public const int cLevel=1;
        public const int cRaise=2;
        public const int cLower=3;
        public const int cStop=4;
        public const int cTilt=9;

        public const int cLiftTilt=10;
        public const int cTiltStop=13;
        public const int cGroupTilt=14;
        public const int cGroupLiftTilt=15;
        public const int cGroupTiltStop=18;
        public const string cDatabase= "DbXmlInfo.xml";

        /// <summary>
        /// Wires the transport and queue callbacks. The Comm heartbeat calls OnLoginPoll, which
        /// sends #PING only while logged in.
        /// </summary>
        public SOLNOTECLutron() {
            Comm.onConsole=WriteDebug;
            Comm.onException=WriteException;
            Comm.onInvalidAddress=OnInvalidAddress;
            Comm.onConnected= OnLocalConnected;
            Comm.onReconnected=OnReconnected;
            Comm.onDisconnected=OnDisconnected;
            Comm.onRx=OnRx;
            Comm.heartbeatInterval=30;
            Comm.heartbeatTimeout=5;
            Comm.onHeartbeat=OnLoginPoll;
            RxQueue.onDequeued=ProcessRx;
            TxQueue.onDequeued=OnTxDequeued;
        }

        /// <summary>
        /// Setting LoginStage to 0 first makes OnTxDequeued drop any commands still queued. The
        /// refresh timer is stopped before the queues are disposed, because Refresh enqueues onto
        /// TxQueue.
        /// </summary>
        public override void Dispose() {
            onConsole?.Invoke("Dispose");
            LoginStage=0;
            Comm.UnLink();
            StopRefresh();
            Comm.Dispose();
            RxQueue.Dispose();
            TxQueue.Dispose();
            base.Dispose();
        }

        public void setTesting(bool testing) {
            onConsole?.Invoke($"Set Testing {testing}");
            Testing=testing;
        }

        /// <summary>
        /// Loads the database, publishes every listed shade and group through onAdd between onBegin
        /// and onEnd, and only then connects; the default port is 23. It returns false when the
        /// database can't be fetched or parsed, or when an exception occurs. Otherwise it returns
        /// true after starting the connection: the result of Comm.Link is only logged, and later
        /// connection state arrives through the Comm callbacks.
        /// </summary>
        public bool Link(string host,int port,string username,string password,bool testing=false) {
            onConsole?.Invoke($"Link {host} {port} {username}");
            onBegin?.Invoke();
            Testing=testing;
            try {
                string ip=(host??string.Empty).Trim();
                // On failure everything already known is still marked offline, so the UI does not
                // show stale online entries.
                if (!CheckDatabase(ip)) {
                    OnLocalDisconnected();
                    return false;
                }

                hostIP = ip;
                this.username=username??string.Empty;
                this.password=password??string.Empty;
                // Marks every shade and group offline before connecting. They go online again as
                // level reports arrive.
                OnLocalDisconnected();
                // Entries left unlisted by this parse stay in the dictionaries but are not
                // announced.
                foreach (LutronShade s in ShadesAndGroups.Where(f => f.isListed))
                    onAdd?.Invoke(s);

                onEnd?.Invoke();
                bool success=Comm.Link(hostIP,port<=0? 23: port,false);
                onConsole?.Invoke($"Link {success}");
                return true;
            }
            catch (Exception ex) {
                onException?.Invoke("",ex);
            }

            return false;
        }

        #region database parsing
        /// <summary>
        /// The HTTP phase raises onInvalidIP only when nothing answered at all; an HTTP failure or
        /// an empty body only raises onError. The XML phase first adds devices found directly under
        /// a Device element and then those reached through a Zone. After that it builds one group
        /// per Zone and finally marks each known entry as listed or not for this database.
        /// </summary>
        private bool CheckDatabase(string ipString) {
            onConsole?.Invoke("LutronShades CheckDatabase "+ipString);
            SOLNOTECHttp xC=new SOLNOTECHttp(false,true);
            string answer;
            try {
                xC.onConsole=OnDebugDevice;
                xC.onException=OnDebugDevice;
                xC.Link($"http://{ipString}",60,"P");
                xC.AddDefaultHeader("Authorization","Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("lutron:integration")));
                answer=xC.getString("/DbXmlInfo.xml",1);
                // No answer points at the address itself. A reply with a bad status is reported
                // below without onInvalidIP.
                if (!xC.Answered) {
                    onError?.Invoke($"Lutron {ipString} no database, Answered {xC.NoAnswerReason}");
                    onInvalidIP?.Invoke();
                    return false;
                }

                if (!xC.Succeeded || string.IsNullOrWhiteSpace(answer)) {
                    onError?.Invoke($"Lutron {ipString} no database, Succeeded {xC.Status}");
                    return false;
                }
            }
            finally {
                ((IDisposable) xC).Dispose();
            }

            try {
                //parse the file
                XmlDocument database=new XmlDocument();
                // LoadXml throws on a byte order mark or whitespace before the XML declaration, so
                // these are trimmed first.
                database.LoadXml(answer.TrimStart('\uFEFF',' ','\r','\n','\t'));
                HashSet<int> foundShades=new HashSet<int>();
                // Devices reached through a Zone are deferred. The directly placed devices then
                // claim their IDs first, and AddDatabaseInformation ignores a later duplicate ID.
                List<KeyValuePair<XmlElement, string>> areaLessZones=new List<KeyValuePair<XmlElement, string>>();
                // Counts the skipped elements, but is only used in the summary log line.
                int badEntries=0;
                foreach (XmlElement xmlElement in database.GetElementsByTagName("DeviceType")) {
                    if(DeviceTypes.Contains(xmlElement.GetAttribute("DeviceType"))) {
                        string area=AreaName(xmlElement, "Device");
                        if(area!=null)
                            AddDatabaseInformation(xmlElement,area,foundShades); 
                        else if(xmlElement.ParentNode?.ParentNode is XmlElement parent && parent.Name=="Zone" && (xmlElement.ParentNode as XmlElement)?.Name=="Device") {
                            string per=AreaName(parent,"Area");
                            if(per!=null)
                                areaLessZones.Add(new KeyValuePair<XmlElement, string>(xmlElement,per));
                            else
                                badEntries++;
                        }
                        else
                            badEntries++;
                    }
                }

                foreach (KeyValuePair<XmlElement, string> pair in areaLessZones)
                    AddDatabaseInformation(pair.Key, pair.Value, foundShades);

                HashSet<int> foundGroups=new HashSet<int>();
                // Every Zone with a resolvable area and an integer IntegrationID becomes a group.
                // Its members are the distinct IntegrationIDs of its OutputGroupRef descendants.
                foreach (XmlElement xmlElement in database.GetElementsByTagName("Zone")) {
                    string area=AreaName(xmlElement,"Area");
                    if(area==null||!int.TryParse(xmlElement.GetAttribute("IntegrationID"), out int id)) {
                        badEntries++;
                        continue;
                    }

                    List<int> nested=new List<int>();
                    foreach (object element in xmlElement.GetElementsByTagName("OutputGroupRef")) {
                        if(int.TryParse(((XmlElement) element).GetAttribute("IntegrationID"),out int result)&&!nested.Contains(result))
                            nested.Add(result);
                    }

                    List<LutronShade> members;
                    bool allTilt;
                    bool allNoTilt;
                    lock (Locker) {
                        // Members are limited to shades found in this parse. GetShade indexes the
                        // dictionary directly, so the ContainsKey check keeps it from throwing.
                        members=nested.Where(f => foundShades.Contains(f) && ShadesById.ContainsKey(f)).Select(GetShade).ToList();
                        // With no members both flags are false. With members 4 and 7 both blinds,
                        // allTilt is true and allNoTilt is false; with one blind and one plain
                        // shade both are false.
                        allTilt=members.Count>0 && members.All(f => f.isBlind);
                        allNoTilt=members.Count>0 && members.All(f => !f.isBlind);
                        if(!GroupsById.TryGetValue(id, out LutronShade group)) {
                            group=new LutronShade(this,id,true);
                            GroupsById[id]=group;
                        }

                        group.onConsole=onConsole;
                        group.onException=onException;
                        // The group overload takes (isListed, isBlindOutput): allNoTilt stands in for
                        // isListed until setIsListed below, so only a group whose members all tilt is a blind group.
                        group.InitInformation(xmlElement.GetAttribute("Name"),area,nested,allNoTilt,allTilt);
                    }
                    foundGroups.Add(id);
                }

                // Entries missing from this database stay in the dictionaries. setIsListed is
                // told whether each id was found this time.
                lock (Locker) {
                    foreach (LutronShade sr in ShadesById.Values)
                        sr.setIsListed(foundShades.Contains(sr.IntegrationID));
                    foreach (LutronShade sr in GroupsById.Values)
                        sr.setIsListed(foundGroups.Contains(sr.IntegrationID));
                }

                // The counts are of unique shade IDs, group IDs and skipped elements.
                onConsole?.Invoke($"Lutron Database Parsed VI {foundShades.Count} G {foundGroups.Count} B {badEntries}");
                return true;
            }
            catch (Exception ex) {
                onException?.Invoke($"Exception Check Database Lutron",ex);
                onError?.Invoke($"Lutron {ipString} Bad Database {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Creates the shade if it is new, or refreshes the name, area and type of the existing
        /// one. It returns false without changes for a non-integer ID or an ID already taken in
        /// this parse.
        /// </summary>
        private bool AddDatabaseInformation(XmlElement xmlElement,string area,HashSet<int> foundShades) {
            onConsole?.Invoke($"LutronShades AddDatabaseInformation {xmlElement.GetAttribute("IntegrationID")} {area}");
            if(!int.TryParse(xmlElement.GetAttribute("IntegrationID"),out int res)) return false;
            if(foundShades.Contains(res)) return false;
            lock (Locker) {
                if(!ShadesById.TryGetValue(res, out LutronShade shade)) {
                    shade=new LutronShade(this,res,false);
                    ShadesById[res]=shade;
                }

                shade.onConsole=onConsole;
                shade.onException=onException;
                shade.InitInformation(xmlElement.GetAttribute("Name"),area,xmlElement.GetAttribute("DeviceType"));
            }

            foundShades.Add(res);
            return true;
        }

        /// <summary>
        /// Returns the grandparent's Name attribute when the parent is named tag and the
        /// grandparent is named Areas, and null otherwise. A missing Name attribute gives an empty
        /// string, which still counts as found.
        /// </summary>
        private string AreaName(XmlElement element,string tag) {
            onConsole?.Invoke($"LutronShades Parantage {element.Name} {tag}");
            XmlElement par=element.ParentNode as XmlElement;
            XmlElement par2=par?.ParentNode as XmlElement;
            if(par==null || par.Name!=tag || par2==null || par2.Name!="Areas") return null;
            return par2.GetAttribute("Name") ?? string.Empty;
        }
        #endregion

        /// <summary>
        /// Also pushes the callback to every shade and group that exists now. Ones created later
        /// get onConsole when CheckDatabase builds them.
        /// </summary>
        public void setConsole(Action<string> console) {
            onConsole=console;
            foreach (LutronShade sh in ShadesAndGroups)
                sh.onConsole=console;
        }

        #region Inputs and Outputs:
        /// <summary>
        /// Resets all per-connection state, so that half a line, stale login progress or commands
        /// from the previous session are not carried into the new one.
        /// </summary>
        private void OnLocalConnected() {
            onConsole?.Invoke("ControlLAN OnLocalConnected");
            LoginStage=0;
            LoginAttempts=0;
            pPartialLine=string.Empty;
            pTelnetDecoder=Encoding.UTF8.GetDecoder();
            RxQueue.Clear();
            TxQueue.Clear();
        }

        /// <summary>
        /// Runs only after LoginStage is 3, so these commands pass OnTxDequeued. refresh then
        /// queries every listed shade and group.
        /// </summary>
        private void OnLoginSuccess() {
            onConsole?.Invoke("ControlLAN OnLoginSuccess");
            sendTx("#MONITORING,3,1");
            sendTx("#PROMPT,0");
            refresh();
        }

        /// <summary>
        /// Calls onUpdate only for entries whose online state actually changed. Stopping the
        /// refresh also clears ReportingGroups.
        /// </summary>
        private void OnLocalDisconnected() {
            onConsole?.Invoke("ControlLAN OnLocalDisconnected");
            LoginStage=0;
            StopRefresh();
            foreach (LutronShade sh in ShadesAndGroups) {
                if(sh.OnlineTracking(false))
                    onUpdate?.Invoke(sh);
            }
        }

        private void OnLoginPoll() {
            onConsole?.Invoke($"OnLoginPoll {LoginStage}");
            if (LoginStage==3)
                sendTx("#PING"); 
        }

        /// <summary>
        /// Drops the connection and marks everything offline. The stored credentials stay in place.
        /// </summary>
        private void OnLoginFail() {
            onConsole?.Invoke("LutronShades OnLoginFail");
            onError?.Invoke($"Lutron {hostIP} Login Credential failed {username}");
            onInvalidLogin?.Invoke();
            Comm.UnLink();
            OnLocalDisconnected();
        } 

        /// <summary>
        /// Probes credentials on its own short-lived client without touching the main session. It
        /// returns true when a prompt follows the password and false when another login: prompt
        /// appears. It returns null when the connection fails, an expected prompt doesn't arrive
        /// within 5 seconds, no verdict comes within 5 seconds, or an exception is thrown.
        /// </summary>
        public bool? checkLogin(string host,int port,string username,string password) {
            onConsole?.Invoke($"Lutron checkLogin {host} {port} {username}");
            StringBuilder pCollectLogin=new StringBuilder();
            using (AutoResetEvent RxFlag=new AutoResetEvent(false))
            using (SOLNOTECTcp xC=new SOLNOTECTcp {autoReconnect=false}) {
                xC.onConsole=f => WriteDebug("Lutron Login Info "+f);
                xC.onException=(f, f2) => WriteException("Lutron Login Info "+f,f2);
                // Telnet negotiation is refused and stripped before the text is collected. Set
                // wakes any wait in CheckCapture or the verdict loop.
                xC.onRx=f => {
                    if(f==null || f.Length==0)
                        return;
                    byte[] data=FilterTelnetControls(xC,f);
                    lock (pCollectLogin)
                        pCollectLogin.Append(Encoding.UTF8.GetString(data));
                    RxFlag.Set();
                };
                try {
                    if(!xC.Link((host??string.Empty).Trim(),port<=0? 23: port,true))
                        return null;
                    // CheckCapture removes the text up to the end of the match, so the login:
                    // check at the verdict stage only sees a new prompt and not the first one.
                    if(!CheckCapture(pCollectLogin,RxFlag,"login:"))
                        return null;
                    xC.TxAppend(username??string.Empty,"\r\n");
                    if(!CheckCapture(pCollectLogin,RxFlag,"password:"))
                        return null;
                    xC.TxAppend(password??string.Empty,"\r\n");
                    DateTime stop=DateTime.UtcNow.AddSeconds(5);
                    while (DateTime.UtcNow<stop) {
                        StringBuilder buffer=new StringBuilder();
                        lock (pCollectLogin)
                            buffer.Append(pCollectLogin.ToString());
                        // Prompts are checked before login:, so a buffer holding both counts as
                        // success.
                        if(Prompts.Any(prompt=>buffer.ToString().Contains(prompt)))
                            return true;
                        if(buffer.ToString().Contains("login:"))
                            return false;
                        // Wakes as soon as more data arrives, or polls again after 250 ms.
                        RxFlag.WaitOne(250);
                    }
                }
                catch (Exception ex) {
                    onException?.Invoke("Lutron checkLogin",ex);
                }
                finally {
                    xC.UnLink();
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the capture without regard to case and, on a match, removes everything up to
        /// the end of it. Example: "Welcome\r\nlogin: " matches "login:" at 9, so 15 characters are
        /// removed and " " remains. The search gives up after 5 seconds.
        /// </summary>
        private bool CheckCapture(StringBuilder capture,AutoResetEvent RxFlag,string finder) {
            onConsole?.Invoke($"LutronShades CheckCapture {finder}");
            DateTime stop=DateTime.UtcNow.AddSeconds(5);
            while (DateTime.UtcNow<stop) {
                lock (capture) {
                    int result=capture.ToString().IndexOf(finder,StringComparison.OrdinalIgnoreCase);
                    if(result>=0) {
                        capture.Remove(0,result+finder.Length);
                        return true;
                    }
                }
                RxFlag.WaitOne(250);
            }

            return false;
        }

        /// <summary>
        /// A shade's own level is not changed here; it changes when the ~OUTPUT report comes back.
        /// A group also gets a level query and a scheduled Refresh.
        /// </summary>
        internal void setLevel(LutronShade sh,int newLift) {
            onConsole?.Invoke($"LutronShades setLevel {sh.Name} {newLift}");
            sendTx($"#OUTPUT,{GroupSpecification(sh)},{sh.IntegrationID},{cLevel},{newLift}");
            if (sh.isGroup)
                UpdateGroup(sh);
        }

        /// <summary>
        /// request is sent as the action number itself, for example cRaise, cLower or cStop, with
        /// no value.
        /// </summary>
        internal void setMotorized(LutronShade sh,int request) {
            onConsole?.Invoke($"LutronShades UpdateShadeRaise {sh.Name} {request}");
            sendTx($"#OUTPUT,{GroupSpecification(sh)},{sh.IntegrationID},{request}");
            if (sh.isGroup)
                UpdateGroup(sh);
        }
        
        /// <summary>
        /// Unlike level, the tilt is stored locally at once and reported through onUpdate without
        /// waiting for a reply.
        /// </summary>
        internal void setTilt(LutronShade sh,int newTilt) {
            onConsole?.Invoke($"LutronShades UpdateBlindTilt {sh.Name} {newTilt}");
            sendTx($"#OUTPUT,{GroupSpecification(sh)},{sh.IntegrationID},{(sh.isGroup? cGroupTilt : cTilt)},{newTilt}");
            if(sh.UpdateTilt(newTilt)) 
                onUpdate?.Invoke(sh);
        }

        /// <summary>
        /// For a single shade a tilt query follows the stop, so the tilt where it stopped is
        /// reported back.
        /// </summary>
        internal void stopTilt(LutronShade sh) {
            onConsole?.Invoke($"LutronShades setLevel {sh.Name}");
            sendTx($"#OUTPUT,{GroupSpecification(sh)},{sh.IntegrationID},{(sh.isGroup? cGroupTiltStop : cTiltStop)}");
            if(!sh.isGroup)
                sendTx($"#OUTPUT,{sh.IntegrationID},{cTilt}");
        }

        private static string GroupSpecification(LutronShade sh) {
            if(!sh.isGroup)
                return "2";
            return "11";
        }

        /// <summary>
        /// Each call adds the group to PendingQuery and recreates the timer, so several calls close
        /// together end in one Refresh covering all of them. ProcOut passes sendLevel false because
        /// it is reacting to a report rather than to a command.
        /// </summary>
        private void UpdateGroup(LutronShade sh,bool sendLevel=true) {
            onConsole?.Invoke($"LutronShades Update Group {sh.Name} Level {sendLevel}");
            if(sendLevel)
                sendTx($"#OUTPUT,{sh.IntegrationID},{cLevel}");
            lock (Locker) {
                PendingQuery.Add(sh.IntegrationID);
                Refresher?.Dispose();
                Refresher=new SOLNOTECTimer(Refresh,2,false,false);
            }
        }

        /// <summary>
        /// Takes and clears PendingQuery under the lock, then works without it. IDs that are no
        /// longer groups are dropped. Each listed group gets a level query. Groups that have not
        /// reported for themselves get the average of their members' lifts: members at 20, 40 and
        /// 90 give 50. A group with no matching shades is marked online but keeps its lift.
        /// </summary>
        private void Refresh() {
            onConsole?.Invoke($"LutronShades Refresher {LoginStage}");
            List<LutronShade> update;
            lock (Locker) {
                Refresher?.Dispose();
                Refresher=null;
                update=PendingQuery.Where(HasGroup).Select(GetGroup).ToList();
                PendingQuery.Clear();
            }

            if(LoginStage!=3)
                return;
            foreach (LutronShade group in update.Where(f => f.isListed)) {
                sendTx($"#OUTPUT,{group.IntegrationID},{cLevel}"); 
                // The lock only covers the lookup; continue skips the averaging for groups that
                // report their own level.
                lock (Locker) {
                    if(ReportingGroups.Contains(group.IntegrationID))
                        continue;
                }
                List<double> lifts=Shades.Where(f => group.Members.Contains(f.IntegrationID)).Select(f => f.Lift).ToList();
                onConsole?.Invoke($"LutronShades Refresher Group {group.Name} {lifts.Count}");
                bool onlineChanged=group.OnlineTracking(true);
                bool liftChanged = lifts.Count > 0 && group.UpdateLift(lifts.Average());
                if(onlineChanged || liftChanged)
                    onUpdate?.Invoke(group);
            }
        }

        /// <summary>
        /// Clearing ReportingGroups means that after a reconnect, groups fall back to averaging
        /// until they send a ~DEVICE lift report again.
        /// </summary>
        private void StopRefresh() {
            onConsole?.Invoke("LutronShades StopRefresh");
            lock (Locker) {
                Refresher?.Dispose();
                Refresher=null;
                PendingQuery.Clear();
                ReportingGroups.Clear();
            }
        }

        /// <summary>
        /// Does nothing until logged in. Blinds also get a tilt query, and the groups go through
        /// UpdateGroup, so their averages follow one Refresh.
        /// </summary>
        public void refresh() {
            onConsole?.Invoke($"LutronShades refresh {LoginStage}");
            if(LoginStage!=3)
                return;
            foreach (LutronShade blind in Shades.Where(f => f.isListed)) {
                sendTx($"#OUTPUT,{blind.IntegrationID},{cLevel}");
                if(blind.isBlind)
                    sendTx($"#OUTPUT,{blind.IntegrationID},{cTilt}");
            }

            foreach (LutronShade group in Groups.Where(f => f.isListed))
                UpdateGroup(group);
        }

        /// <summary>
        /// If TryEnqueue refuses, the command is lost and only logged.
        /// </summary>
        public void sendTx(string command) {
            onConsole?.Invoke("LutronShades EnqueTx "+command);
            if(!TxQueue.TryEnqueue(command))
                onConsole?.Invoke($"TX Queue Command Lost {command}");
        }

        /// <summary>
        /// Commands dequeued before login are discarded rather than held. This is why the login
        /// replies go through SendLogin instead.
        /// </summary>
        private void OnTxDequeued(string command) {
            onConsole?.Invoke("LutronShade Send > "+command);
            try {
                if(LoginStage!=3)
                    return;
                Comm.TxAppend(command,"\r\n");
            }
            catch (Exception ex) {
                onException?.Invoke("LutronShades Enque", ex);
            }
        }
        
        /// <summary>
        /// Writes straight to Comm, bypassing TxQueue and its stage check, because the credentials
        /// must go out while LoginStage is still 0 to 2.
        /// </summary>
        private void SendLogin(string command) {
            onConsole?.Invoke("LutronShades SendLogin");
            try {
                Comm.TxAppend(command,"\r\n");
            }
            catch (Exception ex) {
                onException?.Invoke("LutronShades Login", ex);
            }
        }

        /// <summary>
        /// Example: with pPartialLine empty, a packet "~OUTPUT,5,1,50.00\r\n~OUT" queues
        /// "~OUTPUT,5,1,50.00" (EnqueueRx trims the \r) and keeps "~OUT" for the next packet. Login
        /// prompts and command prompts don't end in a newline, so a tail that ends with login: or
        /// password:, or that contains a prompt, is queued right away. Any other tail longer than
        /// 512 characters is dropped.
        /// </summary>
        private void OnRx(byte[] bytes) {
            onConsole?.Invoke($"Lutron OnRx {bytes?.Length}");
            if(bytes==null || bytes.Length==0) return;

            bytes = FilterTelnetControls(Comm, bytes);

            if(bytes.Length==0) return;

            // GetCharCount and GetChars on the same stateful decoder hold back a trailing
            // incomplete UTF-8 sequence until the next packet completes it.
            char[] text=new char[pTelnetDecoder.GetCharCount(bytes, 0, bytes.Length)];
            int actual=pTelnetDecoder.GetChars(bytes,0,bytes.Length,text,0);
            string packet=pPartialLine+new string(text,0,actual);
            pPartialLine=string.Empty;
            int lastTerminal=packet.LastIndexOf('\n');
            string partial=packet.Substring(lastTerminal+1);
            if(lastTerminal>=0)
                foreach (string good in packet.Substring(0,lastTerminal).Split('\n'))
                    EnqueueRx(good);
            string process = partial.Trim();
            if(process.Length==0) return;
            if(process.EndsWith("login:",StringComparison.OrdinalIgnoreCase) || process.EndsWith("password:",StringComparison.OrdinalIgnoreCase) || Prompts.Any(process.Contains)) 
                EnqueueRx(process);
            else if(partial.Length<=512) 
                pPartialLine=partial;
            else onConsole?.Invoke($"Lutron Rx Bad Buffer Chars {partial.Length}");
        }

        private void EnqueueRx(string command) {
            onConsole?.Invoke("LutronShades Recv RX Message "+command);
            string reply = command.Trim();
            if (reply.Length==0)
                return;
            RxQueue.Enqueue(reply);
        }

        /// <summary>
        /// Handles the Telnet standard's control sequences. 255 255 is a literal 255 byte, and a
        /// block from 250 to 255 240 is skipped. A request introduced by 253 is refused with 252,
        /// and one introduced by 251 is refused with 254; 252 and 254 get no reply. Input without
        /// any 255 byte is returned as the same array.
        /// </summary>
        private byte[] FilterTelnetControls(SOLNOTECTcp client,byte[] input) {
            onConsole?.Invoke($"LutronShades FilterTelnetControls {input.Length}");
            if(Array.IndexOf(input,(byte) 255)<0)
                return input;
            List<byte> filtered=new List<byte>(input.Length);
            List<byte> respond=new List<byte>();
            for (int i=0; i<input.Length; i++) {
                if (input[i]!=255 || i+1>=input.Length) {
                    if(input[i]!=255)
                        filtered.Add(input[i]);
                    continue;
                }

                byte control=input[++i];
                if(control==255) {
                    filtered.Add(255);
                }
                else if(control==250) {
                    // Stops with i on the 255 of the closing 255 240 pair, and the i++ below moves
                    // it to the 240. Without a closing pair, the rest of the buffer is skipped.
                    for (; i+1<input.Length && (input[i]!=255 || input[i+1]!=240); i++) { }
                    i++;
                }
                else if(control>=251 && control<=254 && i+1<input.Length) {
                    byte option=input[++i];
                    if(control==253)
                        respond.AddRange(new byte[] {255,252,option}); 
                    if(control==251)
                        respond.AddRange(new byte[] {255,254,option});
                }
            }

            // Each refusal is three bytes, and all of them are sent in one write back to the
            // client that received them.
            if(respond.Count>0) {
                byte[] refuse=respond.ToArray();
                onConsole?.Invoke($"LutronShades refuse {refuse.Length/3}");
                client.Tx(refuse);
            }

            return filtered.ToArray();
        }

        /// <summary>
        /// Strips one or more leading prompts, so "QNET&gt; QNET&gt; ~OUTPUT,..." becomes
        /// "~OUTPUT,...". It then answers the login prompts, detects a completed login and passes
        /// reports on to ProcOut or ProcDevice.
        /// </summary>
        private void ProcessRx(string command) {
            onConsole?.Invoke("LutronShade Proc RX "+command);
            try {
                string line=command.Trim();
                bool sawPrompt=false;
                string prompt;
                while((prompt=Prompts.FirstOrDefault(line.StartsWith))!=null) {
                    line=line.Substring(prompt.Length).Trim();
                    sawPrompt=true;
                }
                if(line.EndsWith("login:",StringComparison.OrdinalIgnoreCase)) {
                    // A login: prompt after the password was sent (stage 2) means the credentials
                    // were rejected. Because || short-circuits, LoginAttempts only counts prompts
                    // seen outside stage 2, and the fifth one fails.
                    if(LoginStage==2 || ++LoginAttempts>4)
                        OnLoginFail();
                    else {
                        LoginStage=1;
                        SendLogin(username);
                    }

                    return;
                }

                if(line.EndsWith("password:",StringComparison.OrdinalIgnoreCase)) {
                    LoginStage=2;
                    SendLogin(password);
                    return;
                }

                // A prompt counts whether it was stripped from the start of the line or appears
                // anywhere inside it.
                if(sawPrompt || Prompts.Any(line.Contains)) {
                    if(LoginStage!=3) {
                        // Stage 3 must be set before OnLoginSuccess, because OnTxDequeued drops
                        // every command while the stage is not 3. Success runs once per
                        // connection.
                        LoginStage=3;
                        OnLoginSuccess();
                    }
                }

                // Dispatch goes on after the login check, so a line holding a prompt followed by a
                // report is still handled.
                if (line.StartsWith("~OUTPUT"))
                    ProcOut(line);
                else if (line.StartsWith("~DEVICE"))
                    ProcDevice(line);
                else if (line.StartsWith("~SYSTEM"))
                    onConsole?.Invoke($"LutronShades ProcRx System Skipped {line}");
            }
            catch (ThreadAbortException) {

            }
            catch (Exception ex) {
                onException?.Invoke("LutronShade ProcRx",ex);
            }
        }

        /// <summary>
        /// Parses "~OUTPUT,id,action,value[,tilt]", using -1 to mean no value. "~OUTPUT,12,1,75"
        /// gives lift 75, "~OUTPUT,12,9,30" gives tilt 30 only, and "~OUTPUT,12,10,75,30" gives
        /// both. Other actions, unknown IDs and malformed numbers are ignored.
        /// </summary>
        private void ProcOut(string line) {
            onConsole?.Invoke("LutronShades ProcOut "+line);
            string[] sections = line.Split(',');
            if (sections.Length < 4 || !int.TryParse(sections[1],out int id) || !int.TryParse(sections[2],out int action) || !double.TryParse(sections[3],NumberStyles.Float,CultureInfo.InvariantCulture,out double lift))
                return;
            double tilt=-1;
            if (action == cTilt) {
                tilt=lift;
                lift=-1;
            }
            else if (action == cLiftTilt) {
                if (sections.Length < 5 || !double.TryParse(sections[4],NumberStyles.Float,CultureInfo.InvariantCulture,out tilt))
                    return;
            }
            else if (action != cLevel)
                return;
            LutronShade sh;
            lock (Locker) 
                ShadesById.TryGetValue(id, out sh);
            if(sh==null)
                return;
            // Only a lift report marks the shade online, and tilt is applied only to blinds.
            bool onlineChanged=lift>=0 && sh.OnlineTracking(true);
            bool liftChanged=lift>=0 && sh.UpdateLift(lift);
            bool tiltChanged=tilt>=0 && sh.isBlind && sh.UpdateTilt(tilt);
            if(onlineChanged || liftChanged || tiltChanged)
                onUpdate?.Invoke(sh);
            // Only a change in lift makes groups recalculate. A group with an empty member list
            // matches every shade.
            if(!liftChanged)
                return;
            foreach (LutronShade group in Groups.Where(f => f.isListed && (f.Members.Count==0 || f.Members.Contains(id)))) 
                UpdateGroup(group,false);
        }

        /// <summary>
        /// These match cLevel, cGroupTilt and cGroupLiftTilt, the action numbers of ~DEVICE group
        /// reports.
        /// </summary>
        private const int GroupLevel=1;
        private const int GroupTilt=14;
        private const int GroupLiftTilt=15;
        /// <summary>
        /// Handles ~DEVICE reports for groups the same way ProcOut handles shades. A lift report
        /// also adds the group to ReportingGroups, so that Refresh stops replacing its reported
        /// level with the members' average.
        /// </summary>
        private void ProcDevice(string line) {
            onConsole?.Invoke("LutronShades ProcDevice "+line);
            string[] sections=line.Split(',');
            if(sections.Length<4 || !int.TryParse(sections[1],out int id) || 
               !int.TryParse(sections[2],out int action) || 
               (action!=GroupLevel && action!=GroupTilt && action!=GroupLiftTilt) || 
               !double.TryParse(sections[3],NumberStyles.Float,CultureInfo.InvariantCulture,out double lift))
                return;
            double tilt=-1;
            if (action == GroupTilt) {
                tilt=lift;
                lift=-1;
            }
            else if (action == GroupLiftTilt) {
                if (sections.Length < 5 || !double.TryParse(sections[4],NumberStyles.Float,CultureInfo.InvariantCulture,out tilt))
                    return;
            }

            LutronShade sh;
            lock (Locker) {
                GroupsById.TryGetValue(id, out sh);
                if(sh!=null && lift>=0)
                    ReportingGroups.Add(id);
            }

            if(sh==null)
                return;
            bool onlineChanged=lift>=0 && sh.OnlineTracking(true);
            bool liftChanged=lift>=0 && sh.UpdateLift(lift);
            bool tiltChanged=tilt>=0 && sh.isBlind && sh.UpdateTilt(tilt);
            if(onlineChanged || liftChanged || tiltChanged)
                onUpdate?.Invoke(sh);
        }
        #endregion

        /// <summary>
        /// Receives the transport's console output, so the connection details are shown only while
        /// Testing is on.
        /// </summary>
        private void WriteDebug(string command) {
            if(Testing)
                onConsole?.Invoke(command);
        }

        private void WriteException(string command,Exception ex) {
            onException?.Invoke(command,ex);
        }

        /// <summary>
        /// Reports an unusable host address both to the console and through onInvalidIP.
        /// </summary>
        private void OnInvalidAddress(Exception ex) {
            onConsole?.Invoke("LutronShades Invalid IP "+ex.Message);
            onInvalidIP?.Invoke();
        }

        private void OnReconnected() {
            onConsole?.Invoke("TELNET RECONNECTED");
        }

        /// <summary>
        /// Marks everything offline and stops the refresh. Login starts again from stage 0 when the
        /// next login prompt arrives.
        /// </summary>
        private void OnDisconnected() {
            onConsole?.Invoke("TELNET DISCONNECTED");
            OnLocalDisconnected();
        }

        /// <summary>
        /// Used by the HTTP client in CheckDatabase. Its console output is shown only while
        /// testing, and its exceptions are always passed on.
        /// </summary>
        private void OnDebugDevice(string command) {
            if(Testing)
                onConsole?.Invoke(command);
        }

        private void OnDebugDevice(string command,Exception ex) {
            onException?.Invoke(command,ex);
        }

        #region Helper
        /// <summary>
        /// Used inside Locker-held queries. GetShade and GetGroup throw for an unknown ID, so the
        /// queries check the key first.
        /// </summary>
        private LutronShade GetShade(int id) => ShadesById[id];
        private bool HasGroup(int id) => GroupsById.ContainsKey(id);
        private LutronShade GetGroup(int id) => GroupsById[id];
        #endregion
    }
}
