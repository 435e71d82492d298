/*
 * Pairs a channel name with an alert handler and an error handler, for use as a Hashtable key. Two
 * subscriptions are equal when both the channel and the alert handler match; the error handler
 * plays no part in equality or hashing.
 */
using Devart.Common;
using Devart.Data.PostgreSql;
using System;

internal class ListenerSubscription
{
	private string channel;

	private PgSqlAlerterAlertEventHandler alertHandler;

	private PgSqlAlerterErrorEventHandler errorHandler;

	public ListenerSubscription(string channel, PgSqlAlerterAlertEventHandler alertHandler, PgSqlAlerterErrorEventHandler errorHandler)
	{
		this.channel = channel;
		this.alertHandler = alertHandler;
		this.errorHandler = errorHandler;
	}

	public string Channel
	{
		get
		{
			return this.channel;
		}
	}

	public PgSqlAlerterAlertEventHandler AlertHandler
	{
		get
		{
			return this.alertHandler;
		}
	}

	public PgSqlAlerterErrorEventHandler ErrorHandler
	{
		get
		{
			return this.errorHandler;
		}
	}

	/// <summary>
	/// The hash XORs the channel and alert handler hashes, or uses whichever one is non-null. Under
	/// Mono only the channel hash is used, and entries that compare equal still share it because
	/// they share a channel.
	/// </summary>
	public override int GetHashCode()
	{
		if (this.Channel == null && this.AlertHandler == null && this.ErrorHandler == null)
		{
			return 0;
		}
		if (this.Channel == null)
		{
			return this.AlertHandler.GetHashCode();
		}
		if (this.AlertHandler == null)
		{
			return this.Channel.GetHashCode();
		}
		int hash = this.Channel.GetHashCode();
		if (!Utils.MonoDetected)
		{
			hash ^= this.AlertHandler.GetHashCode();
		}
		return hash;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		ListenerSubscription other = obj as ListenerSubscription;
		return other != null && this.Matches(other);
	}

	private bool Matches(ListenerSubscription other)
	{
		// A null on one side only never matches, for the channel and for the handler alike.
		if ((this.Channel == null && other.Channel != null) || (this.Channel != null && other.Channel == null))
		{
			return false;
		}
		if ((this.AlertHandler == null && other.AlertHandler != null) || (this.AlertHandler != null && other.AlertHandler == null))
		{
			return false;
		}
		if (this.Channel == null && other.Channel == null)
		{
			return object.Equals(this.AlertHandler, other.AlertHandler);
		}
		// Channels compare with the invariant culture, which is case-sensitive, so "Jobs" and
		// "jobs" are different subscriptions.
		StringComparison stringComparison = StringComparison.InvariantCulture;
		if (this.AlertHandler == null && other.AlertHandler == null)
		{
			return string.Compare(this.Channel, other.Channel, stringComparison) == 0;
		}
		return string.Compare(this.Channel, other.Channel, stringComparison) == 0 && this.AlertHandler.Equals(other.AlertHandler);
	}
}
