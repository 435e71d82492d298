/*
 * Keeps a cloned connection listening for notifications and passes each one to the alert handlers
 * whose channel matches. Subscriptions are Hashtable keys, and the table is locked for changes and
 * scans. A background thread from StartThread loops: it waits on readyEvent, takes the protocol
 * lock and blocks reading. ListenChannel, UnlistenChannel and Stop reset readyEvent, wake that
 * read with RequestSync on 3.0, and take the same lock to run their command. Removing the last
 * subscription calls Stop.
 */
using Devart.Common;
using Devart.Data.PostgreSql;
using System;
using System.Collections;
using System.Threading;

internal class NotificationListener
{
	private PgSqlConnection connection;

	private Thread thread;

	private bool stopped;

	private PgSqlProtocol protocol;

	/// <summary>
	/// Keys are ListenerSubscription values; every stored value is null.
	/// </summary>
	private Hashtable subscriptions = new Hashtable();

	/// <summary>
	/// Starts signalled. It is reset while a command needs the protocol, so the pump cannot take
	/// the lock straight back, and set again once the command is done.
	/// </summary>
	private ManualResetEvent readyEvent = new ManualResetEvent(true);

	public NotificationListener(PgSqlConnection source)
	{
		// The clone gets no connect timeout and gets the source's password copied explicitly.
		// OnNotification is attached before Open.
		this.connection = (PgSqlConnection)source.Clone();
		this.connection.ConnectionTimeout = 0;
		this.connection.Password = source.Password;
		this.connection.Notification += this.OnNotification;
		this.connection.Open();
		this.protocol = this.connection.GetInnerConnection().Protocol;
	}

	public void Listen(string[] channels, PgSqlAlerterAlertEventHandler alertHandler, PgSqlAlerterErrorEventHandler errorHandler)
	{
		// Stop closed the connection when the last subscription went; it is opened again here.
		if (this.thread == null && this.connection.State == System.Data.ConnectionState.Closed)
		{
			this.connection.Open();
			this.protocol = this.connection.GetInnerConnection().Protocol;
		}
		for (int i = 0; i < channels.Length; i++)
		{
			ListenerSubscription subscription = new ListenerSubscription(channels[i], alertHandler, errorHandler);
			// A subscription with the same channel and alert handler is skipped, so repeating a
			// Listen call sends no extra LISTEN.
			if (!this.subscriptions.ContainsKey(subscription))
			{
				lock (this.subscriptions)
					this.subscriptions.Add(subscription, null);
				this.ListenChannel(subscription.Channel);
			}
		}
		if (this.thread == null)
		{
			this.StartThread();
		}
	}

	public void Unlisten(string[] channels, PgSqlAlerterAlertEventHandler alertHandler, PgSqlAlerterErrorEventHandler errorHandler)
	{
		lock (this.subscriptions)
		{
			for (int i = 0; i < channels.Length; i++)
			{
				ListenerSubscription subscription = new ListenerSubscription(channels[i], alertHandler, errorHandler);
				if (this.subscriptions.ContainsKey(subscription))
				{
					this.subscriptions.Remove(subscription);
					StringComparison stringComparison = StringComparison.InvariantCulture;
					int count = 0;
					// Counts the subscriptions left on the same channel and sends UNLISTEN only
					// when none remain, so two handlers on "jobs" keep it listened until both are
					// removed.
					foreach (object current in this.subscriptions.Keys)
					{
						if (string.Compare(((ListenerSubscription)current).Channel, subscription.Channel, stringComparison) == 0)
						{
							count++;
						}
					}
					if (count < 1)
					{
						this.UnlistenChannel(subscription.Channel);
					}
				}
			}
		}
		if (this.connection.ProtocolVersion == ProtocolVersion.Ver30)
		{
			this.protocol.RequestSync(false);
		}
		// With no subscriptions left the thread is aborted and the connection closed; a later
		// Listen opens it again.
		if (this.subscriptions.Count == 0)
		{
			this.Stop();
		}
	}

	private static string QuoteIdentifier(string name)
	{
		// Doubles embedded double quotes so the name stays inside the quoted identifier, turning
		// a"b into a""b; null is passed through.
		if (name == null)
		{
			return name;
		}
		return name.Replace("\"", "\"\"");
	}

	private void ListenChannel(string channel)
	{
		this.readyEvent.Reset();
		// A running pump holds the lock while it waits; as in UnlistenChannel, a Sync wakes it.
		if (this.thread != null && this.connection.ProtocolVersion == ProtocolVersion.Ver30)
		{
			this.protocol.RequestSync(false);
		}
		Monitor.Enter(this.protocol);
		try
		{
			using (Command command = new Command(this.protocol, string.Format("LISTEN \"{0}\"", QuoteIdentifier(channel)), true, true))
			{
				this.protocol.SetTimeout(0);
				command.Open();
			}
		}
		finally
		{
			Monitor.Exit(this.protocol);
		}
		this.readyEvent.Set();
	}

	private void UnlistenChannel(string channel)
	{
		this.readyEvent.Reset();
		if (this.connection.ProtocolVersion == ProtocolVersion.Ver30)
		{
			this.protocol.RequestSync(false);
		}
		Monitor.Enter(this.protocol);
		try
		{
			using (Command command = new Command(this.protocol, string.Format("UNLISTEN \"{0}\"", QuoteIdentifier(channel)), true, true))
			{
				this.protocol.SetTimeout(0);
				command.Open();
			}
		}
		finally
		{
			Monitor.Exit(this.protocol);
		}
		this.readyEvent.Set();
	}

	private void StartThread()
	{
		// A background thread does not keep the process alive on its own.
		this.stopped = false;
		this.thread = new Thread(new ThreadStart(this.Run));
		this.thread.Name = "Devart_PgSqlAlerter_Notification";
		this.thread.IsBackground = true;
		this.thread.Start();
	}

	internal void Stop()
	{
		this.stopped = true;
		// As in UnlistenChannel: a Sync makes the pump's pending read return, so it leaves its
		// loop and releases the protocol lock.
		this.readyEvent.Reset();
		if (this.thread != null && this.connection.ProtocolVersion == ProtocolVersion.Ver30)
		{
			this.protocol.RequestSync(false);
		}
		Monitor.Enter(this.protocol);
		try
		{
			if (this.thread != null)
			{
				try
				{
					// Thread.Abort throws PlatformNotSupportedException on runtimes without abort
					// support; that exception is swallowed and the reference is dropped anyway.
					this.thread.Abort();
				}
				catch (PlatformNotSupportedException)
				{
				}
				this.thread = null;
			}
			this.connection.Close();
		}
		finally
		{
			Monitor.Exit(this.protocol);
		}
	}

	private void Run()
	{
		// Each pass blocks in RequestSync(true) on 2.0 or in WaitForReady on 3.0 while holding the
		// protocol lock, so any other user of the protocol has to wake it first.
		while (!this.stopped)
		{
			this.readyEvent.WaitOne();
			Monitor.Enter(this.protocol);
			try
			{
				if (this.connection.ProtocolVersion == ProtocolVersion.Ver20)
				{
					this.protocol.RequestSync(true);
				}
				else
				{
					this.protocol.WaitForReady(true, true);
				}
			}
			catch (Exception ex)
			{
				// One shared args object goes to every subscription's error handler in turn. If
				// any of them sets Terminated, Stop runs unless a stop is already under way.
				PgSqlAlerterErrorEventArgs pgSqlAlerterErrorEventArgs = new PgSqlAlerterErrorEventArgs(ex);
				bool terminated = false;
				lock (this.subscriptions)
				{
					foreach (object current in this.subscriptions.Keys)
					{
						((ListenerSubscription)current).ErrorHandler.Invoke(this.connection, pgSqlAlerterErrorEventArgs);
						terminated |= pgSqlAlerterErrorEventArgs.Terminated;
					}
				}
				if (terminated && !this.stopped)
				{
					this.Stop();
				}
			}
			finally
			{
				Monitor.Exit(this.protocol);
			}
		}
	}

	private void OnNotification(object sender, PgSqlNotificationEventArgs e)
	{
		// Under the subscriptions lock, every handler whose channel equals the condition
		// (invariant comparison) is called with the original sender and one shared args object.
		PgSqlAlerterAlertEventArgs pgSqlAlerterAlertEventArgs = new PgSqlAlerterAlertEventArgs(e.Condition, e.AdditionalMessage, e.ProcessId);
		lock (this.subscriptions)
		{
			foreach (object current in this.subscriptions.Keys)
			{
				StringComparison stringComparison = StringComparison.InvariantCulture;
				if (string.Compare(((ListenerSubscription)current).Channel, e.Condition, stringComparison) == 0)
				{
					((ListenerSubscription)current).AlertHandler.Invoke(sender, pgSqlAlerterAlertEventArgs);
				}
			}
		}
	}
}
