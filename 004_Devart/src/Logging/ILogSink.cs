/*
 * Callback contract for byte ranges, coded data, typed messages, errors, and finish, reset and
 * flush signals.
 */
using System;

namespace Logging
{
	internal interface ILogSink
	{
		void Update(byte[] buffer, int offset, int count);

		void Append(int code, byte[] data);

		void Finish();

		void Reset();

		void OnError(Exception exception, string message);

		void Flush();

		void WriteMessage(byte type, byte[] buffer, int offset, int count);
	}
}
