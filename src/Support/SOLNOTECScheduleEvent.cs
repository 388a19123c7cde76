using System;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A named event and the time it is to be triggered.
    /// </summary>
    public class SOLNOTECScheduleEvent
    {
        /// <summary>The event's name</summary>
        public string name;

        /// <summary>When it will be triggered</summary>
        public DateTime datetime;
    }
}
