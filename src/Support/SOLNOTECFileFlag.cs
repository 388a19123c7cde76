using System;
using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Watches one flag file by polling it every pollSeconds; onChanged gets the new state when
    /// the file appears or disappears. Start checks at once, so a file present at Start raises
    /// onChanged(true).
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public static double pollSeconds = 1;

        private readonly string folder, name;
        private readonly object sync = new object();
        private SOLNOTECTimer timer;
        private volatile bool set;

        public SOLNOTECFileFlag(string folder, string name)
        {
            this.folder = folder ?? string.Empty;
            this.name = name ?? string.Empty;
        }

        public bool isSet { get { return set; } }

        public void Start()
        {
            lock (sync)
            {
                if (timer != null) return;
                timer = new SOLNOTECTimer(Check, pollSeconds, true, false);
            }
            Check();
        }

        private void Check()
        {
            bool now, changed;
            lock (sync)
            {
                // An empty name names no file, so the flag stays off.
                now = name != string.Empty && SOLNOTECFile.Exists(folder, name);
                changed = now != set;
                set = now;
            }
            if (!changed) return;
            try { onChanged?.Invoke(now); }
            catch (Exception e) { onException?.Invoke("SOLNOTECFileFlag " + Path.Combine(folder, name), e); }
        }

        public void Dispose()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
