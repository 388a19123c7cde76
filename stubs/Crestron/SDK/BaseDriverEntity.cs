// Stand-in for the Crestron host's entity base (Crestron.DeviceDrivers.SDK.EntityModel): the
// properties, commands and events a driver entity publishes, as the host sees and operates them.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel {

    public class BaseDriverEntity {

        private readonly object sync = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Func<IDictionary<string, DriverEntityValue>, object>> commands = new Dictionary<string, Func<IDictionary<string, DriverEntityValue>, object>>();
        private readonly Dictionary<string, string> events = new Dictionary<string, string>();

        public BaseDriverEntity() {
            PropertyChangeTracker = new BatchPropertyChangeTracker(this);
        }

        /// <summary>Raised for each property whose value the host sees change.</summary>
        public event Action<string, object> PropertyChanged;

        /// <summary>Raised when the entity raises one of its events.</summary>
        public event Action<string> EventRaised;

        /// <summary>Raised when the entity's set of properties, commands or events changed.</summary>
        public event Action DefinitionChanged;

        public BatchPropertyChangeTracker PropertyChangeTracker { get; }

        public void RaiseDefinitionChangedEvent() {
            DefinitionChanged?.Invoke();
        }

        public IReadOnlyList<string> PropertyNames {
            get { lock (sync) return values.Keys.ToList(); }
        }

        public IReadOnlyList<string> CommandNames {
            get { lock (sync) return commands.Keys.ToList(); }
        }

        public IReadOnlyDictionary<string, string> EventNames {
            get { lock (sync) return new Dictionary<string, string>(events); }
        }

        public object GetPropertyValue(string name) {
            lock (sync) return values.TryGetValue(name, out var value) ? value : null;
        }

        public void SetPropertyValue(string name, object value) {
            lock (sync) {
                if (values.TryGetValue(name, out var old) && Equals(old, value)) {
                    return;
                }
                values[name] = value;
            }
            PropertyChangeTracker.Changed(name, value);
        }

        public void RemoveProperty(string name) {
            lock (sync) values.Remove(name);
        }

        public void AddCommand(string name, Func<IDictionary<string, DriverEntityValue>, object> handler) {
            lock (sync) commands[name] = handler;
        }

        public void RemoveCommand(string name) {
            lock (sync) commands.Remove(name);
        }

        /// <summary>
        /// Called by the host to carry out a command; throws when the entity has no such command.
        /// </summary>
        public object ExecuteCommand(string name, IDictionary<string, DriverEntityValue> parameters = null) {
            Func<IDictionary<string, DriverEntityValue>, object> handler;
            lock (sync) {
                if (!commands.TryGetValue(name, out handler)) {
                    throw new KeyNotFoundException($"No command {name}");
                }
            }
            return handler(parameters ?? new Dictionary<string, DriverEntityValue>());
        }

        public void AddEvent(string name, string label) {
            lock (sync) events[name] = label;
        }

        public void RemoveEvent(string name) {
            lock (sync) events.Remove(name);
        }

        public void RaiseEvent(string name) {
            EventRaised?.Invoke(name);
        }

        internal void NotifyPropertyChanged(string name, object value) {
            PropertyChanged?.Invoke(name, value);
        }
    }

    /// <summary>
    /// Holds property change notifications back while a batch is open and sends each changed
    /// property once, with its last value, when the outermost batch closes.
    /// </summary>
    public class BatchPropertyChangeTracker {

        private readonly BaseDriverEntity owner;
        private readonly object sync = new object();
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>();
        private int depth;

        internal BatchPropertyChangeTracker(BaseDriverEntity owner) {
            this.owner = owner;
        }

        /// <summary>
        /// The held changes reach the host whatever the flag: drivers batch with false too (the
        /// thermostat its setpoints and active states), and those changes must still show.
        /// </summary>
        public IDisposable StartBatchedUpdate(bool notify = true) {
            lock (sync) depth++;
            return new Batch(this);
        }

        internal void Changed(string name, object value) {
            lock (sync) {
                if (depth > 0) {
                    pending[name] = value;
                    return;
                }
            }
            owner.NotifyPropertyChanged(name, value);
        }

        private void End() {
            List<KeyValuePair<string, object>> send;
            lock (sync) {
                if (--depth > 0) {
                    return;
                }
                send = pending.ToList();
                pending.Clear();
            }
            foreach (var change in send) {
                owner.NotifyPropertyChanged(change.Key, change.Value);
            }
        }

        private sealed class Batch : IDisposable {
            private BatchPropertyChangeTracker tracker;

            public Batch(BatchPropertyChangeTracker tracker) {
                this.tracker = tracker;
            }

            public void Dispose() {
                tracker?.End();
                tracker = null;
            }
        }
    }
}
