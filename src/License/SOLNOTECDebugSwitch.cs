/*
 * Decides whether development mode is on for a module and reports each change through onChanged.
 * The on state combines the constructor's atStart value, two file flags watched in the debug
 * folder, and the last result of the optional alsoOn callback. flagChanged recomputes the state
 * from all sources under a lock and acts only when the result differs from the current one. Start
 * must run after the callbacks are assigned: it reads the driver version, starts both file flags
 * and, only when alsoOn is set, a polling timer that drives recheck. Dispose stops the flags, the
 * timer and the log, and callbacks arriving afterwards do nothing.
 */
namespace SOLNOTEC.License
{
    using System;
    using Crestron.SimplSharp;
    using SOLNOTEC.Support;

    /*
        Development switch: on at start, while the assembly's flag file or the shared flag file
        is present in the debug folder, or while alsoOn says so. Turning on starts the log.
    */
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public Action<string> onConsole;

        /// <summary>
        /// Extra source of the on state, polled after Start. When it is left null, no timer is
        /// created and only the flag files and atStart count.
        /// </summary>
        public Func<bool> alsoOn;

        /// <summary>
        /// With atStart true, the switch starts on and starts the log at once. Because flagChanged
        /// includes atStart, it can never turn off later.
        /// </summary>
        public SOLNOTECDebugSwitch(System.Reflection.Assembly assembly, string module, bool atStart)
        {
            this.assembly = assembly;
            this.module = module;
            this.atStart = atStart;
            setIsOn(atStart);
            if (isOn)
            {
                startLog();
            }
        }

        private bool _isOn = false;
        public bool isOn
        {
            get
            {
                return _isOn;
            }
        }

        private void setIsOn(bool value)
        {
            this._isOn = value;
        }

        private string _driverVersion = "1.0.0.0";
        public string driverVersion
        {
            get
            {
                return _driverVersion;
            }
        }

        private void setDriverVersion(string value)
        {
            this._driverVersion = value;
        }

        /// <summary>
        /// startLog starts this logger each time the switch turns on, and only dispose stops it, so
        /// turning off leaves the log running.
        /// </summary>
        private SOLNOTECLogger _logger = new SOLNOTECLogger();
        public SOLNOTECLogger Logger
        {
            get
            {
                return _logger;
            }
        }
        private void setLogger(SOLNOTECLogger value)
        {
            this._logger = value;
        }

        private System.Reflection.Assembly assembly;
        private string module;
        private bool atStart;
        /// <summary>
        /// Set by dispose so that flag and timer callbacks arriving afterwards are ignored.
        /// </summary>
        private bool stopped = false;

        private void dispose()
        {
            onConsole?.Invoke(string.Format("SOLNOTECDebugSwitch.dispose()"));

            stopped = true;
            polling?.Dispose();
            appFlag?.Dispose();
            allFlag?.Dispose();
            Logger?.Stop();
        }

        public void Dispose()
        {
            dispose();
        }

        private SOLNOTECFileFlag appFlag, allFlag;
        private SOLNOTECPolling polling;
        /// <summary>
        /// The value alsoOn last returned. recheck forwards only a change, and flagChanged reads it
        /// as one of the sources.
        /// </summary>
        private bool last = false;

        private Object syncObject = new object();

        public void Start()
        {
            string app = this.assembly.GetName().Name;

            // driverVersion returns an empty string rather than null when no version is found, so
            // this pattern always matches, and the check below restores the default.
            if (SOLNOTECLicenseFiles.driverVersion(this.assembly) is string dv)
            {
                setDriverVersion(dv);
            }

            if (driverVersion == string.Empty)
            {
                setDriverVersion("1.0.0.0");
            }

            onConsole?.Invoke(string.Format("SOLNOTECDebugSwitch.start() - On while the flag file '{0}' is present", app));

            if (this.atStart)
            {
                CrestronConsole.PrintLine(this.module + " " + driverVersion + " - On: the development flag file");
            }

            appFlag = new SOLNOTECFileFlag(SOLNOTECLicensePaths.cDebug, app);
            allFlag = new SOLNOTECFileFlag(SOLNOTECLicensePaths.cDebug, SOLNOTECLicensePaths.cAll);
            // Both flags share the same handlers, so a change in either triggers a full recompute
            // instead of using that flag's own value.
            foreach (SOLNOTECFileFlag flag in new[] { appFlag, allFlag })
            {
                flag.onException = flagError;
                flag.onChanged = flagChanged;
                flag.Start();
            }
            if (alsoOn == null)
            {
                return;
            }

            polling = new SOLNOTECPolling();
            polling.lowPriority = false;
            polling.onException = pollingError;
            polling.onTimedout = recheck;
            // recheck also runs once right away, so an alsoOn that is already true takes effect
            // without waiting for the first poll.
            polling.Start(30);
            
            recheck();
        }

        private void recheck()
        {
            if (stopped)
            {
                return;
            }
            
            bool now = false;
            try
            {
                // An exception from alsoOn is reported and then counts as false.
                now = alsoOn?.Invoke() ?? false;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECDebugSwitch.recheck", ex);
            }
                
            if (now == last)
            {
                return;
            }
                
            last = now;
            
            flagChanged();
        }
        public void Log(string message) {
        	Logger.Log(message);
        }
        private void flagChanged()
        {
            onConsole?.Invoke(string.Format("SOLNOTECDebugSwitch.flagChanged() - cLogger.displayMessage"));
            if (stopped)
            {
                return;
            }
                
            bool on;
            lock (syncObject)
            {
                 // Any true source keeps the switch on. The flags' isSet is read fresh here, which
                 // is why the bool passed along with a flag change is ignored.
                 on = (this.atStart || last  || (appFlag?.isSet ?? false) || (allFlag?.isSet ?? false));
                if (on == isOn)
                {
                    return;
                }
                CrestronConsole.PrintLine(this.module + " " + driverVersion + " - development " + (on ? "on" : "off"));

                setIsOn(on);
                if ( on ) {
                    startLog();
                }
            }

            // Runs after the lock is released, so onChanged handlers execute without holding
            // syncObject.
            onChanged?.Invoke(on);
        }

        private void startLog() {
            Logger.Start();
            
            // A displayMessage handler assigned beforehand is kept. Only an empty one is given the
            // console printer.
            if ( Logger.displayMessage == null ) {
	            Logger.displayMessage = showMessage;
            }
        }

        private void flagError(string message, Exception exception)
        {
            onException?.Invoke(message, exception);
        }

        private void flagChanged(bool value)
        {
            flagChanged();
        }

        private void pollingError(string why, Exception error)
        {
            onException?.Invoke(why, error);
        }

        private void showMessage(string message)
        {
            CrestronConsole.PrintLine(this.module + " " + message);
        }

     }
}
