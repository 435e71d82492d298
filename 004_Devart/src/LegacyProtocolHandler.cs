/*
 * Implements the protocol-2.0 side of PgSqlProtocol: a fixed-size startup packet, password
 * replies, queries sent as one 'Q' message, and parsing of row descriptions, null-bitmap data
 * rows, errors and notifications in their 2.0 layouts. ReadRowDescription sets up the field list,
 * null bitmap and row list on CurrentCommand, and ReadDataRow and ReadPacketHeader then read them,
 * so a description must come before its rows. The extended-query entry points and SASL selection
 * throw. ProcessResponse tests the link by running SELECT 1.
 */
using Devart.Data.PostgreSql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

internal class LegacyProtocolHandler : PgSqlProtocol
{
	/// <summary>
	/// Per-column null marks for the current row, true where the column's bitmap bit is clear;
	/// filled by the first branch of ReadDataRow and read by ReadPacketHeader.
	/// </summary>
	private bool[] nullFlags;

	public LegacyProtocolHandler(PgSqlInnerConnection connection) : base(connection)
	{
	}

	public override ProtocolVersion GetProtocolVersion()
	{
		return ProtocolVersion.Ver20;
	}

	public override void BeginQuery(Command command)
	{
		throw new NotSupportedException("Supported in 3.0 protocol only");
	}

	public override void EndQuery(Command command)
	{
		throw new NotSupportedException("Supported in 3.0 protocol only");
	}

	public override void CompleteQuery(Command command)
	{
		throw new NotSupportedException("Supported in 3.0 protocol only");
	}

	public override void AbortQuery(Command command)
	{
		throw new NotSupportedException("Supported in 3.0 protocol only");
	}

	/// <summary>
	/// Returns true when a SELECT 1 round trip through Execute succeeds; on any exception it
	/// rethrows only if throwOnError is set, and otherwise returns false.
	/// </summary>
	public override bool ProcessResponse(bool option, bool throwOnError)
	{
		bool result;
		try
		{
			this.Execute(new Command(this, "SELECT 1", true), true, false, option);
			result = true;
		}
		catch
		{
			if (throwOnError)
			{
				throw;
			}
			result = false;
		}
		return result;
	}

	public override void Finish(Command command)
	{
		base.Finish(command);
		// Clears the current command after the base class has finished it, so CurrentCommand stays
		// null until another command is set.
		this.SetCurrentCommand(null);
	}

	internal override int ReadBatch(int functionId, byte[][] arguments, int[] offsets, int[] lengths, byte[] buffer, int bufferOffset)
	{
		// Hands the transport, in order, 'F', a space, the function id, the argument count and,
		// for each argument, either -1 for null or its length followed by its bytes, then flushes
		// and syncs.
		this.GetTransport().g('F');
		this.GetTransport().g(" ");
		this.GetTransport().i(functionId);
		this.GetTransport().i(arguments.Length);
		for (int j = 0; j < arguments.Length; j++)
		{
			if (arguments[j] == null)
			{
				this.GetTransport().i(-1);
			}
			else
			{
				int offset = 0;
				int length = arguments[j].Length;
				// offsets and lengths are optional; when either is null, each argument uses offset
				// 0 or its full length, so a 10-byte argument with no arrays gives offset 0,
				// length 10.
				if (offsets != null)
				{
					offset = offsets[j];
				}
				if (lengths != null)
				{
					length = lengths[j];
				}
				this.GetTransport().i(length);
				this.GetTransport().j(arguments[j], offset, length);
			}
		}
		this.Flush();
		this.Sync(true);
		int resultLength = 0;
		bool reading = true;
		// Reply tags are read until '0'. A 'G' tag takes resultLength from i() and passes buffer,
		// bufferOffset and that length to i(...); any other tag throws. Only the last 'G' length
		// is returned, and 0 if none came.
		while (reading)
		{
			char c = this.GetTransport().k();
			if (c != '0')
			{
				if (c != 'G')
				{
					throw new PgSqlException(PgSqlResources.a("Unexpected_Server_Response"));
				}
				resultLength = this.GetTransport().i();
				this.GetTransport().i(buffer, bufferOffset, resultLength);
			}
			else
			{
				reading = false;
			}
		}
		this.Sync(true);
		return resultLength;
	}

	protected override void SendCleartextPassword(string password)
	{
		// The length word is 4 plus the password length plus 1, so a 6-character password gives
		// 11.
		this.GetTransport().i(4 + password.Length + 1);
		this.GetTransport().g(password);
		this.Flush();
	}

	protected override void SendMd5Password(string password)
	{
		// Two salt bytes are read before the reply is built; they become a 2-character ASCII
		// string, are passed with the password to CryptHelper.a, and the result is sent under the
		// same length rule as the cleartext reply.
		byte[] salt = new byte[]
		{
			(byte)this.GetTransport().k(),
			(byte)this.GetTransport().k()
		};
		string text = Encoding.ASCII.GetString(salt, 0, 2);
		text = CryptHelper.a(text, password);
		this.GetTransport().i(4 + text.Length + 1);
		this.GetTransport().g(text);
		this.Flush();
	}

	protected override void SendMd5Authentication(string user, string password)
	{
		// Four salt bytes are read first and passed with user and password to ComputeMd5Password;
		// the hash is handed to h with no length word in front.
		byte[] salt = new byte[]
		{
			(byte)this.GetTransport().k(),
			(byte)this.GetTransport().k(),
			(byte)this.GetTransport().k(),
			(byte)this.GetTransport().k()
		};
		byte[] hash = base.ComputeMd5Password(user, password, salt);
		this.GetTransport().h(hash);
		this.Flush();
	}

	protected override void SendSaslResponse(byte[] data)
	{
		// Unlike the password replies, this length word is 4 plus the data length, with no extra
		// byte.
		this.GetTransport().i(4 + data.Length);
		this.GetTransport().h(data);
		this.Flush();
	}

	protected override void SelectSaslMechanism(List<string> mechanisms, string user, string password)
	{
		// SASL mechanism selection always fails here with Auth_Method_NotSupported.
		throw new PgSqlException(PgSqlResources.a("Auth_Method_NotSupported"));
	}

	protected override void SendStartupMessage(string database, string user)
	{
		// 296 is the packet total: 4 for the length, 4 for the version word 131072 (2 << 16), then
		// fields of 64, 32, 64, 64 and 64 characters. Database and user fill the first two, and
		// the last three stay empty.
		this.GetTransport().i(296);
		this.GetTransport().i(131072);
		this.GetTransport().g(database, 64);
		this.GetTransport().g(user, 32);
		this.GetTransport().g("", 64);
		this.GetTransport().g("", 64);
		this.GetTransport().g("", 64);
		this.Flush();
	}

	protected override bool ProcessMessage(char messageType, bool option1, bool option2)
	{
		// 'I' calls j() and returns false, 'P' calls m() and returns true, and every other type
		// falls through to the base handler.
		if (messageType != 'I')
		{
			if (messageType == 'P')
			{
				this.GetTransport().m();
				return true;
			}
		}
		else
		{
			this.GetTransport().j();
			return false;
		}
		return base.ProcessMessage(messageType, option1, option2);
	}

	protected override int ReadMessageLength()
	{
		// Always returns 0; no length is read from the transport here.
		return 0;
	}

	protected override void HandleNotification()
	{
		// This message gives only a process id and a condition, so string.Empty is passed as the
		// extra message.
		int processId = this.GetTransport().i();
		string condition = this.GetTransport().m();
		this.Connection.j(processId, condition, string.Empty);
	}

	protected override bool ReadDataRow(bool skipValues)
	{
		// az() holds one bit per column, most significant bit first, and a clear bit means null.
		// For example, with 3 columns and first byte 0xA0, columns 1 and 3 have data and column 2
		// is null.
		this.GetTransport().g(this.CurrentCommand.az());
		int mask = 128;
		int byteIndex = 0;
		// When @as() is true, only the null flags are stored and packetsLeft is set to the column
		// count. It returns false and leaves the values for ReadPacketHeader.
		if (this.CurrentCommand.@as())
		{
			this.packetsLeft = this.CurrentCommand.ae();
			this.nullFlags = new bool[this.CurrentCommand.ae()];
			for (int i = 0; i < this.CurrentCommand.ae(); i++)
			{
				this.nullFlags[i] = ((this.CurrentCommand.az()[byteIndex] & mask) == 0);
				mask >>= 1;
				if (mask == 0)
				{
					byteIndex++;
					mask = 128;
				}
			}
			return false;
		}
		for (int j = 0; j < this.CurrentCommand.ae(); j++)
		{
			bool isNull = (this.CurrentCommand.az()[byteIndex] & mask) == 0;
			mask >>= 1;
			if (mask == 0)
			{
				byteIndex++;
				mask = 128;
			}
			if (isNull)
			{
				this.CurrentCommand.ay().Add(null);
			}
			else
			{
				// The length word includes its own 4 bytes, so 4 is subtracted and negatives clamp
				// to 0. The bytes are taken even when skipValues drops them, which keeps the
				// stream position right for the next column.
				int length = this.GetTransport().i() - 4;
				if (length < 0)
				{
					length = 0;
				}
				byte[] value = this.GetTransport().h(length);
				if (!skipValues)
				{
					this.CurrentCommand.ay().Add(value);
				}
			}
		}
		return true;
	}

	protected override void ReadRowDescription()
	{
		int fieldCount = this.GetTransport().j();
		FieldDescriptor[] fields = new FieldDescriptor[fieldCount];
		int columnNumber = 1;
		for (int i = 0; i < fieldCount; i++)
		{
			FieldDescriptor field = new FieldDescriptor();
			field.a = this.GetTransport().m();
			// Unnamed expressions all arrive as ?column?, so each one is numbered in order to keep
			// names distinct; two of them give ?column1? and ?column2?.
			if (field.a == "?column?")
			{
				field.a = string.Format("?column{0}?", columnNumber);
				columnNumber++;
			}
			field.e = this.GetTransport().i();
			field.f = this.GetTransport().j();
			field.g = this.GetTransport().i();
			// A type id equal to the connection's at() or au() is forced to type code 17; every
			// other type id is mapped through TypeMapper.b.
			if (this.Connection != null && (this.Connection.at() == field.e || this.Connection.au() == field.e))
			{
				field.d = 17;
			}
			else
			{
				field.d = (int)TypeMapper.b(field.e, true);
			}
			fields[i] = field;
		}
		this.CurrentCommand.w(fieldCount);
		this.CurrentCommand.u(fields);
		// (fieldCount + 7) / 8 rounds up to whole bytes, so 9 columns need 2 bitmap bytes.
		this.CurrentCommand.u(new byte[(fieldCount + 7) / 8]);
		this.CurrentCommand.u(new ArrayList());
	}

	protected override void SendCommand(Command command)
	{
		this.ChangeState(MessageType.i, command);
		this.GetTransport().g('Q');
		this.GetTransport().g(command.ag());
		this.Flush();
	}

	protected override PgSqlError ReadError(char messageType)
	{
		string severity = PgSqlLocalization.ServerMessageSeverityError;
		string message = this.GetTransport().m();
		// Splits at the first colon only, so "ERROR:  x: y" gives severity ERROR and message "x:
		// y". With no colon, the whole trimmed text is the message and the localized error
		// severity is kept.
		string[] parts = message.Split(new char[]
		{
			':'
		}, 2);
		if (parts.Length == 2)
		{
			severity = parts[0].Trim();
			message = parts[1].Trim();
		}
		else
		{
			message = parts[0].Trim();
		}
		if (this.CurrentCommand != null && this.CurrentCommand.a0())
		{
			// When a0() is true, a trailing "at character N" with N of at least 15 is lowered by
			// 15, so "at character 20" becomes "at character 5". If any text follows the number,
			// TryParse fails and the message is left as it is.
			int index = message.IndexOf("at character ");
			int position;
			if (index > 0 && int.TryParse(message.Substring(index + 13), out position) && position >= 15)
			{
				position -= 15;
				message = message.Substring(0, index + 13) + position;
			}
		}
		return new PgSqlError(severity, message);
	}

	protected override int ReadPacketHeader()
	{
		int length;
		// ae() - packetsLeft picks the next column's flag. A null column returns -1 without
		// reading; any other returns its length word minus 4, clamped at 0.
		if (this.nullFlags[this.CurrentCommand.ae() - this.packetsLeft])
		{
			length = -1;
		}
		else
		{
			length = this.GetTransport().i() - 4;
			if (length < 0)
			{
				length = 0;
			}
		}
		return length;
	}
}
