using System;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// A pair of events for a bool: Update raises the on event when the value turns true and the
    /// off event when it turns false. The first value after construction or Reset is only
    /// recorded.
    /// </summary>
    public class SOLNOTECChangeEvent
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly SOLNOTECEvent eventOn;
        private readonly SOLNOTECEvent eventOff;
        private bool? last;

        public SOLNOTECChangeEvent(ICPLLCOwner owner, string onId, string onName, string offId, string offName)
        {
            eventOn = new SOLNOTECEvent(owner, onId, onName, true);
            eventOff = new SOLNOTECEvent(owner, offId, offName, true);
        }

        public void Reset()
        {
            onConsole?.Invoke($"SOLNOTECChangeEvent::Reset {eventOn.Id}");
            last = null;
        }

        public void Update(bool value)
        {
            onConsole?.Invoke($"SOLNOTECChangeEvent::Update {eventOn.Id} {last} => {value}");

            bool? was = last;
            last = value;
            if (was == null || was == value)
            {
                return;
            }

            SOLNOTECEvent raise = value ? eventOn : eventOff;
            raise.onConsole = onConsole;
            raise.onException = onException;
            raise.Trigger();
        }
    }
}
