/*
 * Subscribes to and sends PostgreSQL notifications for a comma-separated list of channel names.
 * Start passes the OnAlert and OnError handlers to the connection's provider-specific object, and
 * Stop removes them again, so received alerts and errors come back out as this component's Alert
 * and Error events, with the component as sender. Stop also raises Stopped. Signal sends NOTIFY
 * commands over the same connection. While the component is sited or inside BeginInit/EndInit,
 * setting Active only records the wanted state, and EndInit applies it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Devart.Common;

namespace Devart.Data.PostgreSql
{

#region Event Classes

	/// <summary>
	/// Carries one received notification: the channel name, an optional payload and an integer
	/// process id, all fixed at construction.
	/// </summary>
	public class PgSqlAlerterAlertEventArgs : EventArgs
	{
		internal PgSqlAlerterAlertEventArgs(string alertName, string payload, int processId)
		{
			_alertName = alertName;
			_payload = payload;
			_processId = processId;
		}

		private readonly string _alertName;
		public string AlertName
		{
			get { return _alertName; }
		}

		private readonly string _payload;
		public string Payload
		{
			get { return _payload; }
		}

		private int _processId;
		public int ProcessId
		{
			get { return _processId; }
		}
	}

	/// <summary>
	/// Wraps an exception reported while listening; Terminated starts false and any Error handler
	/// can set it.
	/// </summary>
	public class PgSqlAlerterErrorEventArgs : EventArgs
	{
		internal PgSqlAlerterErrorEventArgs(Exception exception)
		{
			_exception = exception;
			_terminated = false;
		}

		private readonly Exception _exception;
		public Exception Exception
		{
			get { return _exception; }
		}

		private bool _terminated;
		public bool Terminated
		{
			get { return _terminated; }
			set { _terminated = value; }
		}
	}

	public class PgSqlAlerterStoppedEventArgs : EventArgs
	{
		internal PgSqlAlerterStoppedEventArgs()
		{
		}
	}

#endregion

	public class PgSqlAlerter : System.ComponentModel.Component, ISupportInitialize
	{
		/// <summary>
		/// Builds the component the normal way and then adds it to the given container.
		/// </summary>
		private PgSqlAlerter(System.ComponentModel.IContainer container)
			: this()
		{
			container.Add(this);
		}

		public PgSqlAlerter()
		{
			AlertNames = string.Empty;
		}

		public PgSqlAlerter(PgSqlConnection connection, string alertNames) : this()
		{
			Connection = connection;
			AlertNames = alertNames;
		}

		private string _alertNames;
		private bool _active;
		private PgSqlConnection _connection;

		private bool _startupActiveState;
		private bool _initializing;
		private bool _alwaysAllowConnectionChange;

		private bool AlertersCanBeStarted()
		{
			return _alwaysAllowConnectionChange || (Connection != null);
		}

		protected override void Dispose(bool disposing)
		{
			Dispose_needAlerterReset(disposing);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Turns listening off on explicit disposal and swallows any exception, so base disposal
		/// still runs.
		/// </summary>
		private void Dispose_needAlerterReset(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Active = false;
				}
				catch
				{
					;
				}
			}
		}
		[
		RefreshProperties(RefreshProperties.Repaint),
		Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		MergableProperty(false),
		Browsable(true),
		Category("Data"),
		TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
		]
		public PgSqlConnection Connection
		{
			get
			{
				return _connection;
			}
			set
			{
				// Assigning the same instance is a no-op, so it does not throw even while active.
				if ((object)value == (object)_connection)
				{
					return;
				}
				// Stop unregisters with the current Connection and AlertNames, so both must stay
				// as they were when Start registered.
				if (_active)
				{
					throw new ArgumentException("Now you can not change connection. You should wait until waiting process is finished.");
				}
				_connection = value;
			}
		}
		#region Properties.Normal

		[
		ResourceKey("PgSqlAlerter_Active"),
		DefaultValue(false),
		]
		public bool Active
		{
			get
			{
				// When sited, this reports the recorded startup state rather than whether
				// listening is actually running.
				if (Site == null)
				{
					return _active;
				}
				else
				{
					return this._startupActiveState;
				}
			}
			set
			{
				// At design time or during initialization, only the wanted state is stored, and
				// nothing is started.
				if (Site != null || _initializing)
				{
					this._startupActiveState = value;
					return;
				}

				if (_active == value)
				{
					return;
				}

				if (!_initializing)
				{
					if (_active)
					{
						Stop();
					}
					else
					{
						Start();
					}
				}
			}
		}

		[ResourceKey("PgSqlAlerter_AlertNames")]
		[DefaultValue("")]
		public string AlertNames
		{
			get
			{
				return _alertNames ?? string.Empty;
			}
			set
			{
				// Null is stored as an empty string, which ConvertNames turns into an empty name
				// list.
				if (value == null)
				{
					value = String.Empty;
				}
				if (_active)
				{
					throw new ArgumentException("Now you can not change alert names. You should wait until waiting process is finished.");
				}
				_alertNames = value;
			}
		}
		#endregion

		public void Start()
		{
			if (Connection == null)
				throw new InvalidOperationException("Connection is null.");
			if (_active)
				throw new InvalidOperationException("Waiting process has been started already.");
			// Unless the filter reports level 2 enabled, the connection is opened and closed once
			// if it is not already open, and then the filter is notified.
			if (!global::Support.LevelFilter.IsEnabled(2))
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
					_connection.Close();
				}
				global::Support.LevelFilter.Notify(2);
			}
			// The flag is set only after registration succeeds, so a failed AddAlerter leaves the
			// alerter inactive.
			Connection.ProviderSpecificConnection.AddAlerter(ConvertNames(AlertNames), OnAlert, OnError);
			_active = true;
		}

		public void Stop()
		{
			if (!_active)
				return;
			// The flag is cleared before RemoveAlerter, so the alerter counts as stopped even if
			// removal throws.
			_active = false;
			Connection.ProviderSpecificConnection.RemoveAlerter(ConvertNames(AlertNames), OnAlert, OnError);
			SignalTermination();
		}

		public void Signal(string alertNames)
		{
			Signal(alertNames, null);
		}

		/// <summary>
		/// Each name becomes its own NOTIFY with a double-quoted identifier. For example, a"b gives
		/// NOTIFY "a""b", and payload it's gives , E'it''s'; backslashes are doubled because E''
		/// strings treat them as escapes.
		/// </summary>
		public void Signal(string alertNames, string payload)
		{
			VerifyConnection();
			string[] alerts = ConvertNames(alertNames);
			for (int i = 0; i < alerts.Length; i++)
			{
				string cmd = string.Format("NOTIFY \"{0}\"", alerts[i].Replace("\"", "\"\""));
				if (payload != null)
					cmd += string.Format(", E'{0}'", payload.Replace("\\", "\\\\").Replace("'", "''"));
				new PgSqlCommand(cmd, Connection).ExecuteNonQuery();
			}
		}

		private void VerifyConnection()
		{
			if (Connection == null)
				throw new InvalidOperationException("Connection is null.");
			// Opens the connection if it is not open, and leaves it open afterwards.
			if (_connection.State != ConnectionState.Open)
				Connection.Open();
		}

		/// <summary>
		/// Splits on commas and drops empty entries without trimming: "a,,b" gives [a, b], while
		/// "a, b" gives [a, " b"]. A null value throws.
		/// </summary>
		private string[] ConvertNames(string names)
		{
			if (names == null)
			{
				throw new ArgumentNullException("AlertNames");
			}
			string[] alerts = names.Split(',');
			List<string> list = new List<string>();
			for (int i = 0; i < alerts.Length; i++)
			{
				if (!string.IsNullOrEmpty(alerts[i]))
				{
					list.Add(alerts[i]);
				}
			}
			return list.ToArray();
		}

#region Events

		protected virtual void OnAlert(object sender, PgSqlAlerterAlertEventArgs e)
		{
			if (Alert != null)
			{
				Alert(this, e);
			}
		}

		protected virtual void OnError(object sender, PgSqlAlerterErrorEventArgs e)
		{
			if (Error != null)
			{
				Error(this, e);
			}
		}

		protected virtual void OnStopped(object sender, PgSqlAlerterStoppedEventArgs e)
		{
			if (Stopped != null)
			{
				Stopped(this, e);
			}
		}

		private void SignalTermination()
		{
			PgSqlAlerterStoppedEventArgs e = new PgSqlAlerterStoppedEventArgs();
			OnStopped(this, e);
		}

		[ResourceKey("PgSqlAlerter_Alert")]
		public event PgSqlAlerterAlertEventHandler Alert;

		[ResourceKey("PgSqlAlerter_Error")]
		public event PgSqlAlerterErrorEventHandler Error;

		[ResourceKey("PgSqlAlerter_Stopped")]
		public event PgSqlAlerterStoppedEventHandler Stopped;
#endregion

		void ISupportInitialize.BeginInit()
		{
			if (_initializing) return;
			_initializing = true;
		}

		/// <summary>
		/// Starts listening only if Active was set true during initialization outside design time;
		/// the finally block clears both flags even if Start throws.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			if (!_initializing) return;
			try
			{
				if (_startupActiveState && (Site == null))
				{
					Start();
				}
			}
			finally
			{
				this._startupActiveState = false;
				this._initializing = false;
			}
		}
	}
}
