using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// An Intercom Device
    /// </summary>
    public class SOLNOTECIntercomDevice : SOLNOTECBaseDevice
	{
		private SOLNOTECIntercomCall _call;
		/// <summary>
        /// gets and sets the call
		/// </summary>
		public SOLNOTECIntercomCall call
		{
			get
			{
				return this._call;
			}
			set
			{
				this._call = value;
			}
		}

		private List<SOLNOTECIntercomStation> _stations = new List<SOLNOTECIntercomStation>();
		/// <summary>
        /// gets and sets the stations
		/// </summary>
		public List<SOLNOTECIntercomStation> stations
		{
			get
			{
				return this._stations;
			}
			set
			{
				this._stations = value;
			}
		}


		private bool _hasDial;
		/// <summary>
        /// gets and sets the hasDial
		/// </summary>
		public bool hasDial
		{
			get
			{
				return this._hasDial;
			}
			set
			{
				this._hasDial = value;
			}
		}

        private bool _hasStatus;
        /// <summary>
        /// gets and sets the hasStatus
        /// </summary>
        public bool hasStatus
        {
            get
            {
                return this._hasStatus;
            }
            set
            {
                this._hasStatus = value;
            }
        }

        private SOLNOTECIntercomStatus _status;
		/// <summary>
        /// gets and sets the status
		/// </summary>
		public SOLNOTECIntercomStatus status
		{
			get
			{
				return this._status;
			}
			set
			{
				this._status = value;
			}
		}

		private bool _hasPaging;
		/// <summary>
		/// gets and sets whether the system has paging
		/// </summary>
		public bool hasPaging
		{
			get
			{
				return this._hasPaging;
			}
			set
			{
				this._hasPaging = value;
			}
		}

		private bool _allowPaging;
		/// <summary>
		/// gets and sets whether the system is paging global
		/// </summary>
		public bool allowPaging
		{
			get
			{
				return this._allowPaging;
			}
			set
			{
				this._allowPaging = value;
			}
		}

		private bool _hasMonitoring;
		/// <summary>
		/// gets and sets whether the system has monitoring
		/// </summary>
		public bool hasMonitoring
		{
			get
			{
				return this._hasMonitoring;
			}
			set
			{
				this._hasMonitoring = value;
			}
		}

		private bool _allowMonitoring;
		/// <summary>
		/// gets and sets whether the system is monitoring global
		/// </summary>
		public bool allowMonitoring
		{
			get
			{
				return this._allowMonitoring;
			}
			set
			{
				this._allowMonitoring = value;
			}
		}

		private bool _canMonitor;
		/// <summary>
		/// gets and sets whether this station can monitor
		/// </summary>
		public bool canMonitor
		{
			get
			{
				return this._canMonitor;
			}
			set
			{
				this._canMonitor = value;
			}
		}

		/// <summary>
		/// Set a calling action
		/// </summary>
		/// <param name="id">the call</param>
		/// <param name="action">what should happen</param>
		public virtual void setCall(string id, SOLNOTECIntercomAction action)
		{
			// nop
		}

		/// <summary>
		/// Set the dial - assuming the action is something like "call", or dial pressed etc
		/// </summary>
		/// <param name="number"></param>
		public virtual void setDial(string number)
		{
			// nop
		}

		/// <summary>
		/// Set the status
		/// </summary>
		/// <param name="value">the desired status</param>
		public virtual void setStatus(SOLNOTECIntercomStatus value)
		{
			// nop
		}

		/// <summary>
		/// Set the system allow global paging on/off
		/// </summary>
		/// <param name="on">if true, system allows paging</param>
		public virtual void setAllowPaging(bool on)
		{
			// nop
		}

		/// <summary>
		/// Set the system allow global monitoring on/off
		/// </summary>
		/// <param name="on">if true, system allows monitoring</param>
		public virtual void setAllowMonitoring(bool on)
		{
			// nop
		}

		/// <summary>
		/// Set the station can monitor or not
		/// </summary>
		/// <param name="on">if true, station can monitor</param>
		public virtual void setCanMonitor(bool on)
		{
			// nop
		}

		/// <summary>
		/// Presents the contents of this instance as a single string, e.g. 'Intercom(ID="x", Name="y", ...'
		/// </summary>
		public override string ToString()
		{
			return
				String.Format("Intercom(ID=\"{0}\", Name=\"{1}\", call={2}, status={3}, allowPaging={4}, allowMonitoring={5}, canMonitor={6}, stations.Count={7}, isAvailable={8})", this.ID, this.Name, this.call, this.status, this.allowPaging, this.allowMonitoring, this.canMonitor, this.stations.Count, this.isAvailable);
		}
	}

	/// <summary>
	/// An Intercom Station
	/// </summary>
	public class SOLNOTECIntercomStation
	{
		private string _id = string.Empty;
		/// <summary>
        /// gets and sets the id
		/// </summary>
		public string id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}

		private string _name = string.Empty;
		/// <summary>
        /// gets and sets the name
		/// </summary>
		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		private string _group = string.Empty;
		/// <summary>
        /// gets and sets the group
		/// </summary>
		public string group
		{
			get
			{
				return this._group;
			}
			set
			{
				this._group = value;
			}
		}

		private int _order;
		/// <summary>
        /// gets and sets the order
		/// </summary>
		public int order
		{
			get
			{
				return this._order;
			}
			set
			{
				this._order = value;
			}
		}

		private bool _canPage = true;
		/// <summary>
		/// gets and sets whether the station can page
		/// </summary>
		public bool canPage
		{
			get
			{
				return this._canPage;
			}
			set
			{
				this._canPage = value;
			}
		}

		private bool _canMonitor;
		/// <summary>
		/// gets and sets whether the station can monitor
		/// </summary>
		public bool canMonitor
		{
			get
			{
				return this._canMonitor;
			}
			set
			{
				this._canMonitor = value;
			}
		}

		/// <summary>
		/// Presents the contents of this instance as a single string, e.g. 'SOLNOTECIntercomStation (Id="x", name="y", ...'
		/// </summary>
		public override string ToString()
		{
			return
				String.Format("SOLNOTECIntercomStation(Id=\"{0}\", name=\"{1}\", group=\"{2}\", canPage={3}, canMonitor={4})", this.id, this.name, this.group, this.canPage, this.canMonitor);
		}
	}
}
