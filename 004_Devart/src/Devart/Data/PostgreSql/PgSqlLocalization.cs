/*
 * Holds the severity words the server uses in its messages, set once in the static constructor,
 * and a session time zone name with its offset cached beside it. GetUtcOffset returns that cached
 * offset while a zone name is set, and otherwise the local machine's offset for the given date.
 */
using System;

namespace Devart.Data.PostgreSql
{
	// Provides various backend resource strings and messages for localization.
	public static class PgSqlLocalization
	{
		private static string timeZone;

		/// <summary>
		/// Stays zero while no zone name is set; it is recomputed only when TimeZone changes.
		/// </summary>
		private static TimeSpan timeZoneOffset;

		public static string ServerMessageSeverityError;

		public static string ServerMessageSeverityFatal;

		public static string ServerMessageSeverityPanic;

		public static string ServerMessageSeverityWarning;

		public static string ServerMessageSeverityNotice;

		public static string ServerMessageSeverityDebug;

		public static string ServerMessageSeverityInfo;

		public static string ServerMessageSeverityLog;

		static PgSqlLocalization()
		{
			//Server's messages severity
			ServerMessageSeverityError = "ERROR";
			ServerMessageSeverityFatal = "FATAL";
			ServerMessageSeverityPanic = "PANIC";
			ServerMessageSeverityWarning = "WARNING";
			ServerMessageSeverityNotice = "NOTICE";
			ServerMessageSeverityDebug = "DEBUG";
			ServerMessageSeverityInfo = "INFO";
			ServerMessageSeverityLog = "LOG";

			timeZone = string.Empty;
			timeZoneOffset = TimeSpan.Zero;
		}

		//Gets or sets the time zone of the current session.
		public static string TimeZone
		{
			get
			{
				return timeZone;
			}
			set
			{
				// Assigning the same name again skips the lookup; a null or empty name resets the
				// offset to zero.
				if (timeZone != value)
				{
					if(string.IsNullOrEmpty(value))
					{
						timeZoneOffset = TimeSpan.Zero;
					}
					else
					{
						// The lookup result is used as a count of seconds, so 3600 becomes
						// 01:00:00.
						timeZoneOffset = new TimeSpan(0, 0, PgSqlTimeStamp.GetTimeZoneOffset(value));
					}
					timeZone = value;
				}
			}
		}

		internal static TimeSpan GetUtcOffset(DateTime dateTime)
		{
			if (!string.IsNullOrEmpty(timeZone))
			{
				return timeZoneOffset;
			}
			// Moving dates two days in from either end keeps the UTC equivalent in range, so the
			// DateTimeOffset constructor does not throw when applying the local offset.
			if (dateTime < (DateTime.MinValue.AddDays(2.0)))
			{
				dateTime = DateTime.MinValue.AddDays(2.0);
			}
			if (dateTime > (DateTime.MaxValue.AddDays(-2.0)))
			{
				dateTime = DateTime.MaxValue.AddDays(-2.0);
			}
			// The local zone's offset for that date, so daylight saving time is taken into
			// account.
			return new DateTimeOffset(dateTime).Offset;
		}
	}
}
