using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// The configuration of one entity (the platform or one pairing): the steps and items the
    /// host shows (Args.Definition.Items, each a CPLLCIOItem), the values the host applied, and
    /// saved values that survive a restart (a small JSON file per entity, see restore).
    /// </summary>
    public class CPLLCIO
    {
        public const string cStepIP = "IP";
        public const string cStepLogin = "Login";
        public const string cStepDefault = "Settings";
        public const string cAddress = "IP_Address";
        public const string cPort = "IP_Port";
        public const string cUsername = "Username";
        public const string cPassword = "Password";
        public const string cLM = "LM";
        public const string cNativeShades = "NativeShades";
        public const string cAsLight = "hasPower";

        /// <summary>
        /// Milliseconds startLink waits before it runs its action.
        /// </summary>
        public static int startLinkDelay = 15000;

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly object sync = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly HashSet<string> received = new HashSet<string>();
        private readonly Dictionary<string, object> savedDefaults = new Dictionary<string, object>();
        private Dictionary<string, JsonElement> saved = new Dictionary<string, JsonElement>();
        private string savedFolder;
        private string savedFile;
        private string stepCurrent;

        /// <summary>
        /// The IP step is the same in every mode.
        /// </summary>
        public CPLLCIO(bool ipModeRS232, bool ipModeInverted)
        {
            Args = new DataDrivenConfigurationControllerArgs(new ConfigurationDefinition());
        }

        public DataDrivenConfigurationControllerArgs Args { get; private set; }

        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>
        /// True once restore has read the saved values (or found none to read).
        /// </summary>
        public bool isRestored { get; private set; }

        private List<object> items
        {
            get { return Args.Definition.Items; }
        }

        #region Steps and items

        /// <summary>
        /// The IP step with address and port; with a user or password also the Login step with
        /// both. Items added next go into the Login (or IP) step.
        /// </summary>
        public void establishIP(string ip, int port, string username, string password)
        {
            onConsole?.Invoke($"CPLLCIO::establishIP {ip}:{port}@{username}");

            addStep(cStepIP);
            addItem(cAddress, CPLLCIOKind.Text, "IP Address", "Address of the device", ip ?? string.Empty);
            addItem(cPort, CPLLCIOKind.Number, "Port", "Port of the device (1 to 65535)", (long)port);

            if (username != null || password != null)
            {
                addStep(cStepLogin);
                addItem(cUsername, CPLLCIOKind.Text, "Username", "User of the device", username ?? string.Empty);
                addItem(cPassword, CPLLCIOKind.Password, "Password", "Password of the user", password ?? string.Empty);
            }
        }

        /// <summary>
        /// Adds the step, or selects it when it is already there; items added next go into it.
        /// </summary>
        public void addStep(string step)
        {
            onConsole?.Invoke($"CPLLCIO::addStep {step}");

            lock (sync)
            {
                if (!items.OfType<CPLLCIOItem>().Any(a => a.Kind == CPLLCIOKind.Step && a.Id == step))
                {
                    items.Add(new CPLLCIOItem() { Id = step, Step = step, Kind = CPLLCIOKind.Step, Label = step });
                }
                stepCurrent = step;
            }
        }

        /// <summary>
        /// Adds an item to the current step (a step named cStepDefault when none was added), or
        /// replaces the item of that name.
        /// </summary>
        public void addItem(string name, CPLLCIOKind kind, string label, string description, object value)
        {
            onConsole?.Invoke($"CPLLCIO::addItem {name} {kind} = {value}");

            if (stepCurrent == null)
            {
                addStep(cStepDefault);
            }

            lock (sync)
            {
                items.RemoveAll(a => a is CPLLCIOItem i && i.Kind != CPLLCIOKind.Step && i.Id == name);

                // The item goes after the last entry of its step, so the steps keep their order.
                int at = items.FindLastIndex(a => a is CPLLCIOItem i && i.Step == stepCurrent);
                items.Insert(at < 0 ? items.Count : at + 1, new CPLLCIOItem() { Id = name, Step = stepCurrent, Kind = kind, Label = label, Description = description, Default = value });
            }
        }

        public void addLM(string url)
        {
            addItem(cLM, CPLLCIOKind.Link, "Manufacturer", "Manufacturer's site", url ?? string.Empty);
        }

        public void addNativeShades()
        {
            addItem(cNativeShades, CPLLCIOKind.Boolean, "Native Shades", "Show the shades as native shades", true);
        }

        public void addAsLight(bool value)
        {
            addItem(cAsLight, CPLLCIOKind.Boolean, "Power As Light", "Show the power output as a light", value);
        }

        public void addBoolean(string name, string label, string description, bool value, bool p4, bool p5)
        {
            addItem(name, CPLLCIOKind.Boolean, string.IsNullOrEmpty(label) ? name : label, description, value);
        }

        /// <summary>
        /// Closes a definition: adds the Link step (Definitions.Step.RECONNECT) when missing and
        /// gives unlabelled entries their id as label.
        /// </summary>
        public static void fillIn(List<object> items)
        {
            if (!items.OfType<CPLLCIOItem>().Any(a => a.Kind == CPLLCIOKind.Step && a.Id == Definitions.Step.RECONNECT))
            {
                items.Add(new CPLLCIOItem() { Id = Definitions.Step.RECONNECT, Step = Definitions.Step.RECONNECT, Kind = CPLLCIOKind.Step, Label = Definitions.Step.RECONNECT });
            }

            foreach (CPLLCIOItem item in items.OfType<CPLLCIOItem>())
            {
                if (string.IsNullOrEmpty(item.Label))
                {
                    item.Label = item.Id;
                }
            }
        }

        /// <summary>
        /// Clears the steps and items (not the values).
        /// </summary>
        public void clear()
        {
            lock (sync)
            {
                items.Clear();
                stepCurrent = null;
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// Takes the values the host applied; a null value falls back to the item's default.
        /// wasReceived tells the names of this call only.
        /// </summary>
        public void apply(string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"CPLLCIO::apply {stepId} ({values?.Count ?? 0})");

            lock (sync)
            {
                received.Clear();
                if (values == null)
                {
                    return;
                }
                foreach (KeyValuePair<string, DriverEntityValue?> value in values)
                {
                    if (value.Value?.Value == null)
                    {
                        this.values.Remove(value.Key);
                    }
                    else
                    {
                        this.values[value.Key] = value.Value.Value.Value;
                    }
                    received.Add(value.Key);
                }
            }
        }

        public bool wasReceived(string name)
        {
            lock (sync)
            {
                return received.Contains(name);
            }
        }

        private object getValue(string name)
        {
            lock (sync)
            {
                if (values.TryGetValue(name, out object value) && value != null)
                {
                    return value;
                }
                return items.OfType<CPLLCIOItem>().FirstOrDefault(a => a.Kind != CPLLCIOKind.Step && a.Id == name)?.Default;
            }
        }

        public string getString(string name)
        {
            object value = getValue(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 0 when the value is missing or no whole number.
        /// </summary>
        public long getLong(string name)
        {
            try
            {
                object value = getValue(name);
                return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Text counts as true for "true" (any case) and "1"; numbers for anything but 0.
        /// </summary>
        public bool getBool(string name)
        {
            object value = getValue(name);
            if (value is bool b)
            {
                return b;
            }
            if (value is string s)
            {
                return s.Trim() == "1" || string.Equals(s.Trim(), bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
            try
            {
                return value != null && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Saved values

        /// <summary>
        /// Keeps the saved values of the entity id in folder (id.json) and reads those already
        /// there. Without a folder they are kept in memory only.
        /// </summary>
        public void restore(string folder, string id)
        {
            onConsole?.Invoke($"CPLLCIO::restore {folder} {id}");

            lock (sync)
            {
                savedFolder = string.IsNullOrEmpty(folder) ? null : folder;
                string name = new string((string.IsNullOrEmpty(id) ? "entity" : id).Select(a => Path.GetInvalidFileNameChars().Contains(a) ? '_' : a).ToArray());
                savedFile = savedFolder == null ? null : Path.Combine(savedFolder, name + ".json");
                saved = new Dictionary<string, JsonElement>();

                try
                {
                    if (savedFile != null && File.Exists(savedFile))
                    {
                        saved = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(savedFile)) ?? saved;
                    }
                }
                catch (Exception ex)
                {
                    onException?.Invoke($"CPLLCIO::restore {savedFile}", ex);
                }

                isRestored = true;
            }
        }

        /// <summary>
        /// Declares a saved value and the value it has until one is stored.
        /// </summary>
        public void addSaved<T>(string name, T value)
        {
            lock (sync)
            {
                savedDefaults[name] = value;
            }
        }

        /// <summary>
        /// The stored value; else the value addSaved declared; else defaultValue.
        /// </summary>
        public T getSaved<T>(string name, T defaultValue)
        {
            lock (sync)
            {
                if (saved.TryGetValue(name, out JsonElement element))
                {
                    try
                    {
                        return element.Deserialize<T>();
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke($"CPLLCIO::getSaved {name}", ex);
                    }
                }
                if (savedDefaults.TryGetValue(name, out object value) && value is T typed)
                {
                    return typed;
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores the value and writes the entity's file at once; a value equal to the stored one
        /// writes nothing.
        /// </summary>
        public void storeSaved<T>(string name, T value)
        {
            lock (sync)
            {
                JsonElement element = JsonSerializer.SerializeToElement(value);
                if (saved.TryGetValue(name, out JsonElement stored) && stored.GetRawText() == element.GetRawText())
                {
                    return;
                }
                saved[name] = element;

                if (savedFile == null)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(savedFolder);
                    string temp = savedFile + ".tmp";
                    File.WriteAllText(temp, JsonSerializer.Serialize(saved));
                    File.Move(temp, savedFile, true);
                }
                catch (Exception ex)
                {
                    onException?.Invoke($"CPLLCIO::storeSaved {savedFile}", ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the action on a background thread after startLinkDelay: the retry of linking.
        /// </summary>
        public static void startLink(Action action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(startLinkDelay);
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine("CPLLCIO::startLink {0}", ex.Message);
                }
            });
        }
    }
}
