using System;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// An event of the owner's entity, kept in owner.Events under its id. Trigger raises it to
    /// the host (EventRaised).
    /// </summary>
    public class SOLNOTECEvent
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly ICPLLCOwner owner;

        public SOLNOTECEvent(ICPLLCOwner owner, string id, string name, bool isListed)
        {
            this.owner = owner;
            Id = id;

            owner.Events[id] = this;
            owner.Entity.AddEvent(id, name);
        }

        public string Id { get; private set; }

        public void Trigger()
        {
            onConsole?.Invoke($"SOLNOTECEvent::Trigger {Id}");

            try
            {
                owner.Entity.RaiseEvent(Id);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"SOLNOTECEvent::Trigger {Id}", ex);
            }
        }

        /// <summary>
        /// Removes the event from the owner and its entity; an unknown id is ignored.
        /// </summary>
        public static void Remove(ICPLLCOwner owner, string id)
        {
            owner.Events.Remove(id);
            owner.Entity.RemoveEvent(id);
        }
    }
}
