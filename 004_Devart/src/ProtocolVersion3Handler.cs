/*
 * Speaks the version 3 PostgreSQL frontend/backend protocol for a connection: it frames outgoing
 * messages, parses server replies and runs password and SCRAM-SHA-256 authentication. Statements
 * go through the extended query flow: Parse and Describe on prepare, then Bind and Execute on the
 * unnamed portal, with Flush to fetch rows batch by batch or Sync to end the cycle. Replies are
 * read in the base class's Sync loop, which dispatches each message type to ProcessMessage and the
 * Read* overrides here. Those overrides fill the current command's fields, rows and parameter
 * descriptors, so SetCurrentCommand must point at the right command before the reply is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Devart.Data.PostgreSql;

internal class ProtocolVersion3Handler : PgSqlProtocol
{
	public ProtocolVersion3Handler(PgSqlInnerConnection connection) : base(connection)
	{
	}

	public override ProtocolVersion GetProtocolVersion()
	{
		return ProtocolVersion.Ver30;
	}

	/// <summary>
	/// Sends Parse and Describe under the prefixed statement name, then a waiting Sync so the
	/// parameter and row descriptions are read before state becomes Prepared. On failure it tries
	/// to close the half-made statement, ignores any error from that cleanup, and rethrows the
	/// original exception.
	/// </summary>
	public override void PrepareStatement(Command command)
	{
		this.ChangeState(MessageType.Preparing, command);
		try
		{
			this.SendParseAndDescribe(GetPreparedStatementName(command.GetStatementName()), command.GetCommandText());
			this.SendSync(true);
		}
		catch (Exception)
		{
			try
			{
				this.UnprepareCommand(command);
			}
			catch
			{
			}

			throw;
		}
		this.ChangeState(MessageType.Prepared, null);
	}

	/// <summary>
	/// Errors are swallowed, so releasing a statement never throws; under the legacy protocol
	/// nothing is sent.
	/// </summary>
	public override void ReleaseStatement(Command command)
	{
		try
		{
			if (!this.UsesLegacyProtocol())
			{
				this.UnprepareCommand(command);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Asks the unnamed portal for up to fetchSize more rows, using 100 when the command's size is
	/// 0, and ends with Flush rather than Sync so the portal stays open between batches.
	/// </summary>
	public override void FetchNextBatch(Command command)
	{
		this.ChangeState(MessageType.Executing, command);
		int fetchSize = command.GetFetchSize();
		if (fetchSize == 0)
		{
			fetchSize = 100;
		}
		this.SendExecute(GetPortalName(command.GetStatementName()), fetchSize);
		this.FlushAndWait();
		this.SetCurrentCommand(command);
		// Any state other than fetching, executing or a suspended portal means the portal ended,
		// so no rows remain.
		if (this.State() != MessageType.Fetching && this.State() != MessageType.Executing && this.State() != MessageType.PortalSuspended)
		{
			this.CurrentCommand().SetHasMoreRows(false);
			if (command.GetAutoUnprepare())
			{
				this.UnprepareCommand(command);
			}
			else
			{
				this.SendSync(true);
			}
		}
	}

	/// <summary>
	/// A fetchSize of 0 is sent as is only when all rows are fetched at once, and an Execute row
	/// limit of 0 means no limit; otherwise 0 becomes 100, so the server suspends the portal after
	/// 100 rows.
	/// </summary>
	public override void BindAndExecute(Command command)
	{
		this.ChangeState(MessageType.Executing, command);
		int fetchSize = command.GetFetchSize();
		byte[][] values = command.GetParameterValues();
		if (!command.GetFetchAll() && fetchSize == 0)
		{
			fetchSize = 100;
		}
		this.SendBind(command, values);
		this.SendExecute("", fetchSize);
		// Fetch-all ends the cycle at once with Close plus Sync or a bare Sync, and the rows are
		// read during that Sync.
		if (command.GetFetchAll())
		{
			if (command.GetAutoUnprepare())
			{
				this.UnprepareCommand(command);
			}
			else
			{
				this.SendSync(true);
			}
		}
		else
		{
			// In batch mode only a Flush is sent, so the portal stays open for FetchNextBatch; a
			// command that already completed with zero rows is closed straight away if it
			// auto-unprepares.
			this.FlushAndWait();
			this.SetCurrentCommand(command);
			if (command.GetIsCompleted() && command.GetRowCount() == 0 && command.GetAutoUnprepare())
			{
				this.UnprepareCommand(command);
			}
		}
	}

	/// <summary>
	/// Returns false instead of throwing only when throwOnError is false; any failure from writing,
	/// flushing or waiting counts.
	/// </summary>
	public override bool RequestSync(bool wait, bool throwOnError)
	{
		try
		{
			this.SendSync(wait);
			return true;
		}
		catch
		{
			if (throwOnError)
			{
				throw;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// If Sync cannot be sent or answered, the connection's internals are closed, because the
	/// protocol position is then unknown.
	/// </summary>
	public override void SendSyncOrAbort()
	{
		try
		{
			this.SendSync(true);
		}
		catch
		{
			if (this.Connection() != null)
			{
				this.Connection().CloseInternals();
			}
		}
	}

	/// <summary>
	/// Writes Sync and flushes; with wait set it reads replies through the base Sync loop until the
	/// server answers.
	/// </summary>
	public void SendSync(bool wait)
	{
		this.WriteSyncMessage();
		this.Flush();
		if (wait)
		{
			this.Sync(false);
		}
	}

	/// <summary>
	/// Closes the prepared statement after the base cleanup. UnprepareCommand empties the statement
	/// name once Close succeeds, so later calls in the notice loop send nothing for that command.
	/// </summary>
	public override void Finish(Command command)
	{
		base.Finish(command);
		if (!this.UsesLegacyProtocol())
		{
			try
			{
				this.UnprepareCommand(command);
			}
			catch
			{
			}
		}
		// The notices list is locked while it is walked and cleared, since other code can touch
		// it; each entry gives one more unprepare attempt unless the command is kept prepared.
		lock (notices)
		{
			foreach (object notice in notices)
			{
				string text = (string)notice;
				try
				{
					if (!command.GetKeepPrepared())
					{
						this.UnprepareCommand(command);
					}
				}
				catch
				{
				}
			}
			notices.Clear();
		}
		SetCurrentCommand(null);
	}

	/// <summary>
	/// Every statement uses the unnamed portal, whatever name is passed in.
	/// </summary>
	private string GetPortalName(string statementName)
	{
		return "";
	}

	/// <summary>
	/// Builds a FunctionCall message: the function OID, one argument format code of 1 (binary) for
	/// all arguments, the argument count, each argument as a length and bytes or -1 for null, and a
	/// binary result format. offsets and lengths, when given, choose a slice of each argument
	/// array; for example offset 2 and length 3 send bytes 2 to 4.
	/// </summary>
	internal override int CallFunction(int functionOid, byte[][] arguments, int[] offsets, int[] lengths, byte[] buffer, int offset)
	{
		this.BeginMessage('F');
		this.GetTransport().WriteInt32(functionOid);
		this.GetTransport().WriteInt16((short)1);
		this.GetTransport().WriteInt16((short)1);
		this.GetTransport().WriteInt16((short)arguments.Length);
		for (int i = 0; i < arguments.Length; i++)
		{
			if (arguments[i] == null)
			{
				this.GetTransport().WriteInt32(-1);
			}
			else
			{
				int argumentOffset = 0;
				int argumentLength = arguments[i].Length;
				if (offsets != null)
				{
					argumentOffset = offsets[i];
				}
				if (lengths != null)
				{
					argumentLength = lengths[i];
				}
				this.GetTransport().WriteInt32(argumentLength);
				this.GetTransport().WriteBytes(arguments[i], argumentOffset, argumentLength);
			}
		}
		this.GetTransport().WriteInt16((short)1);
		this.EndMessage();
		this.FlushAndWait();
		// The first integer read is skipped; the second is the result length, and its bytes are
		// copied into buffer at offset only when it is positive, so 0 and -1 return without
		// reading data.
		this.GetTransport().ReadInt32();
		int resultLength = this.GetTransport().ReadInt32();
		if (resultLength > 0)
			this.GetTransport().ReadBytes(buffer, offset, resultLength);
		this.Sync(true);
		return resultLength;
	}

	protected override void SendCleartextPassword(string password)
	{
		this.BeginMessage('p');
		this.GetTransport().WriteString(password);
		this.EndMessage();
		this.Flush();
	}

	/// <summary>
	/// Reads the two salt characters that follow in the authentication request before sending the
	/// crypt() hash of the password with that salt.
	/// </summary>
	protected override void SendCryptPassword(string password)
	{
		byte[] salt = new byte[2];
		salt[0] = (byte)this.GetTransport().ReadChar();
		salt[1] = (byte)this.GetTransport().ReadChar();
		this.BeginMessage('p');
		this.GetTransport().WriteString(CryptHelper.Crypt(Encoding.ASCII.GetString(salt, 0, 2), password));
		this.EndMessage();
		this.Flush();
	}

	/// <summary>
	/// Reads the four salt bytes from the request; unlike the other password senders, no
	/// BeginMessage or EndMessage is used, so the bytes from ComputeMd5Password are written right
	/// after the 'p' type byte.
	/// </summary>
	protected override void SendMd5Password(string user, string password)
	{
		byte[] salt = new byte[4];
		salt[0] = (byte)this.GetTransport().ReadChar();
		salt[1] = (byte)this.GetTransport().ReadChar();
		salt[2] = (byte)this.GetTransport().ReadChar();
		salt[3] = (byte)this.GetTransport().ReadChar();
		byte[] value = this.ComputeMd5Password(user, password, salt);
		this.GetTransport().WriteChar('p');
		this.GetTransport().WriteBytes(value);
		this.Flush();
	}

	protected override void SendSaslResponse(byte[] data)
	{
		this.BeginMessage('p');
		this.GetTransport().WriteBytes(data);
		this.EndMessage();
		this.Flush();
	}

	/// <summary>
	/// Uses only SCRAM-SHA-256; a server that offers only the PLUS variant gets an exception
	/// listing the mechanisms it offered.
	/// </summary>
	protected override void SelectSaslMechanism(List<string> mechanisms, string user, string password)
	{
		bool offersScramSha256 = mechanisms.Contains("SCRAM-SHA-256");
		bool offersScramSha256Plus = mechanisms.Contains("SCRAM-SHA-256-PLUS");
		if (!offersScramSha256)
		{
			throw new PgSqlException("Not supported mechanisms: " + string.Join(", ", mechanisms.ToArray()));
		}
		string text = "SCRAM-SHA-256";
		// The client-first message keeps an empty user name and a fresh nonce; the same bytes are
		// reused later as the start of the auth message.
		byte[] bytes = Encoding.ASCII.GetBytes("n=,r=" + CreateClientNonce());
		this.BeginMessage('p');
		this.GetTransport().WriteBytes(Encoding.ASCII.GetBytes(text));
		this.GetTransport().WriteBytes(new byte[4]);
		this.GetTransport().WriteBytes(Encoding.ASCII.GetBytes(" n,,"));
		this.GetTransport().WriteBytes(bytes);
		this.EndMessage();
		this.Flush();
		char code;
		// Zero bytes before the reply are skipped, and an 'E' reply is turned into an exception
		// with the server's error.
		do
		{
			code = this.GetTransport().ReadChar();
			if (code == 'E')
			{
				throw new PgSqlException(this.ReadError(code));
			}
		}
		while (code == '\0');
		int length = this.ReadMessageLength();
		// Only authentication subtype 11 is accepted here; the rest of the message, its length
		// less the length word and subtype, is the server-first text.
		if (this.GetTransport().ReadInt32() != 11)
		{
			throw new PgSqlException(PgSqlResources.GetString("Unexpected_Auth_Method"));
		}
		byte[] serverFirst = this.GetTransport().ReadBytes(length - 8);
		string serverFirstText = this.GetTransport().GetEncoding().GetString(serverFirst);
		// The server-first text must have at least three comma-separated parts: the nonce, the
		// base64 salt and the iteration count, each read after its two-character prefix such as
		// "r=".
		if (serverFirstText.Split(new char[]
		{
			','
		}).Length < 3)
		{
			throw new PgSqlException(PgSqlResources.GetString("Unexpected_Server_Response"));
		}
		string value = serverFirstText.Split(new char[]
		{
			','
		})[0].Substring(2);
		string salt = serverFirstText.Split(new char[]
		{
			','
		})[1].Substring(2);
		string iterations = serverFirstText.Split(new char[]
		{
			','
		})[2].Substring(2);
		if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(salt) || string.IsNullOrEmpty(iterations))
		{
			throw new PgSqlException(PgSqlResources.GetString("Unexpected_Server_Response"));
		}
		byte[] serverNonceBytes = this.GetTransport().GetEncoding().GetBytes(value);
		// The salted password is a 32-byte PBKDF2-HMAC-SHA256 key from the password, the decoded
		// salt and the iteration count.
		byte[] saltedPassword = this.DeriveKey(32, this.GetTransport().GetEncoding().GetBytes(password), Convert.FromBase64String(salt), int.Parse(iterations));
		byte[] clientKey;
		using (HMACSHA256 hmacsha = new HMACSHA256(saltedPassword))
		{
			clientKey = hmacsha.ComputeHash(Encoding.ASCII.GetBytes("Client Key"));
		}
		byte[] storedKey;
		using (SHA256 sha = SHA256.Create())
		{
			storedKey = sha.ComputeHash(clientKey);
		}
		byte[] clientFinalPrefix = Encoding.ASCII.GetBytes(",c=biws,r=");
		// The auth message is client-first-bare, a comma (byte 44), server-first, then the
		// client-final text without the proof, matching the proof text sent below.
		byte[] authMessage = new byte[bytes.Length + 1 + serverFirst.Length + clientFinalPrefix.Length + serverNonceBytes.Length];
		bytes.CopyTo(authMessage, 0);
		authMessage[bytes.Length] = 44;
		serverFirst.CopyTo(authMessage, bytes.Length + 1);
		clientFinalPrefix.CopyTo(authMessage, bytes.Length + 1 + serverFirst.Length);
		serverNonceBytes.CopyTo(authMessage, bytes.Length + 1 + serverFirst.Length + clientFinalPrefix.Length);
		byte[] clientSignature;
		using (HMACSHA256 hmacsha2 = new HMACSHA256(storedKey))
		{
			clientSignature = hmacsha2.ComputeHash(authMessage);
		}
		// XOR of the client key with the client signature gives the proof; clientKey is
		// overwritten in place and holds the proof from here on.
		for (int i = 0; i < 32; i++)
		{
			clientKey[i] ^= clientSignature[i];
		}
		this.BeginMessage('p');
		this.GetTransport().WriteBytes(Encoding.ASCII.GetBytes("c=biws,r="));
		this.GetTransport().WriteBytes(serverNonceBytes);
		this.GetTransport().WriteBytes(Encoding.ASCII.GetBytes(",p="));
		this.GetTransport().WriteBytes(this.GetTransport().GetEncoding().GetBytes(Convert.ToBase64String(clientKey)));
		this.EndMessage();
		this.Flush();
		do
		{
			code = this.GetTransport().ReadChar();
			if (code == 'E')
			{
				throw new PgSqlException(this.ReadError(code));
			}
		}
		while (code == '\0');
		length = this.ReadMessageLength();
		// Subtype 12 carries the server's final message, which must equal "v=" plus the base64
		// server signature, an HMAC of the same auth message keyed by the server key; any other
		// text fails authentication.
		if (this.GetTransport().ReadInt32() != 12)
		{
			throw new PgSqlException(PgSqlResources.GetString("Unexpected_Auth_Method"));
		}
		byte[] serverFinal = this.GetTransport().ReadBytes(length - 8);
		byte[] buffer;
		using (HMACSHA256 hmacsha3 = new HMACSHA256(saltedPassword))
		{
			buffer = hmacsha3.ComputeHash(Encoding.ASCII.GetBytes("Server Key"));
		}
		byte[] serverSignature;
		using (HMACSHA256 hmacsha4 = new HMACSHA256(buffer))
		{
			serverSignature = hmacsha4.ComputeHash(authMessage);
		}
		if (this.GetTransport().GetEncoding().GetString(serverFinal) != "v=" + Convert.ToBase64String(serverSignature))
		{
			throw new PgSqlException("Authentication failed.");
		}
	}

	/// <summary>
	/// Returns 12 random bytes as 24 lowercase hex characters.
	/// </summary>
	private static string CreateClientNonce()
	{
		byte[] data = new byte[12];
		using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
		{
			rng.GetBytes(data);
		}
		StringBuilder sb = new StringBuilder(data.Length * 2);
		foreach (byte b in data)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// PBKDF2 with HMAC-SHA256 keyed by the password. With keyLength 32 and a 32-byte hash,
	/// blockCount is 1, so one block is made. Each block starts as HMAC of the salt plus its
	/// 1-based index in big-endian order, and every further iteration's HMAC is XORed into it.
	/// </summary>
	private byte[] DeriveKey(int keyLength, byte[] password, byte[] salt, int iterations)
	{
		byte[] result;
		using (HMACSHA256 hmacsha = new HMACSHA256(password))
		{
			int hashLength = hmacsha.HashSize / 8;
			if ((hmacsha.HashSize & 7) != 0)
			{
				hashLength++;
			}
			int blockCount = keyLength / hashLength;
			if ((long)keyLength > 4294967295L * (long)hashLength || keyLength < 0)
			{
				throw new ArgumentOutOfRangeException("dklen");
			}
			if (keyLength % hashLength != 0)
			{
				blockCount++;
			}
			byte[] saltAndIndex = new byte[salt.Length + 4];
			Buffer.BlockCopy(salt, 0, saltAndIndex, 0, salt.Length);
			using (MemoryStream memoryStream = new MemoryStream())
			{
				for (int i = 0; i < blockCount; i++)
				{
					saltAndIndex[salt.Length] = (byte)((i + 1 >> 24) & 255);
					saltAndIndex[salt.Length + 1] = (byte)((i + 1 >> 16) & 255);
					saltAndIndex[salt.Length + 2] = (byte)((i + 1 >> 8) & 255);
					saltAndIndex[salt.Length + 3] = (byte)(i + 1 & 255);
					byte[] iteratedHash = hmacsha.ComputeHash(saltAndIndex);
					Array.Clear(saltAndIndex, salt.Length, 4);
					// block is the same array as the first hash; later hashes go into new arrays,
					// so XORing into block does not change the value being chained.
					byte[] block = iteratedHash;
					for (int j = 1; j < iterations; j++)
					{
						iteratedHash = hmacsha.ComputeHash(iteratedHash);
						for (int k = 0; k < block.Length; k++)
						{
							block[k] ^= iteratedHash[k];
						}
					}
					memoryStream.Write(block, 0, block.Length);
					Array.Clear(iteratedHash, 0, iteratedHash.Length);
					Array.Clear(block, 0, block.Length);
				}
				// Only the first keyLength bytes of the joined blocks are kept; the stream and
				// work buffers are then zeroed so no key material remains in them.
				byte[] key = new byte[keyLength];
				memoryStream.Position = 0L;
				memoryStream.Read(key, 0, keyLength);
				memoryStream.Position = 0L;
				long position = 0L;
				while (position < memoryStream.Length)
				{
					memoryStream.WriteByte(0);
					position += 1L;
				}
				Array.Clear(saltAndIndex, 0, saltAndIndex.Length);
				result = key;
			}
		}
		return result;
	}

	/// <summary>
	/// Writes the type byte before the transport starts its message, so the type byte is not
	/// counted in the message length.
	/// </summary>
	protected override void BeginMessage(char type)
	{
		this.GetTransport().WriteChar(type);
		this.GetTransport().BeginMessage();
	}

	protected override void EndMessage()
	{
		this.GetTransport().EndMessage();
	}

	/// <summary>
	/// A startup message has no type byte: it holds the protocol version code, name/value pairs for
	/// user and database, and a closing zero byte.
	/// </summary>
	protected override void SendStartupMessage(string database, string user)
	{
		this.GetTransport().BeginMessage();
		this.GetTransport().WriteInt32(196608);
		this.GetTransport().WriteString("user");
		this.GetTransport().WriteString(user);
		this.GetTransport().WriteString("database");
		this.GetTransport().WriteString(database);
		this.GetTransport().WriteChar('\0');
		this.GetTransport().EndMessage();
		this.Flush();
	}

	protected override bool ProcessMessage(char type, bool readAll, bool raiseErrors)
	{
		switch (type)
		{
		// Once the base class has handled CommandComplete, a command that fetches in batches gets
		// state Ready and false is returned, the same as for a completed portal below.
		case 'C':
			bool result = base.ProcessMessage(type, readAll, raiseErrors);
			if (this.UsesLegacyProtocol())
			{
				return result;
			}
			if (this.CurrentCommand() != null && !this.CurrentCommand().GetFetchAll())
			{
				this.ChangeState(MessageType.Ready, this.CurrentCommand());
				return false;
			}
			return result;
		// A PortalSuspended message returns false in the extended protocol after the base class
		// handles it, since the portal may be fetched again.
		case 's':
			if (this.UsesLegacyProtocol())
			{
				return base.ProcessMessage(type, readAll, raiseErrors);
			}
			base.ProcessMessage(type, readAll, raiseErrors);
			return false;
		case 'I':
			// EmptyQueryResponse stands for CommandComplete: reading goes on to ReadyForQuery,
			// except while a portal is fetched batch by batch without Sync.
			this.GetTransport().ReadInt32();
			return this.CurrentCommand() == null || this.CurrentCommand().GetFetchAll() || this.CurrentCommand().UsesSimpleQuery();
		// For these types only the length word is read here; the base class reads the body.
		case 'K':
		case 'S':
			this.GetTransport().ReadInt32();
			return base.ProcessMessage(type, readAll, raiseErrors);
		// ReadyForQuery carries a length and a one-byte transaction status, both read and dropped
		// before the command is marked ready.
		case 'Z':
			this.GetTransport().ReadInt32();
			this.GetTransport().ReadChar();
			if (this.CurrentCommand() != null)
			{
				this.CurrentCommand().SetReady(true);
			}
			return base.ProcessMessage(type, readAll, raiseErrors);
		case 't':
			this.ReadParameterDescription();
			return true;
		case 'G':
			this.ReadCopyInResponse();
			return base.ProcessMessage(type, readAll, raiseErrors);
		// Parse, Bind and Close completion messages carry only a length, so reading it is all that
		// is needed.
		case '2':
			this.GetTransport().ReadInt32();
			return true;
		case '3':
			this.GetTransport().ReadInt32();
			return true;
		case '1':
			this.GetTransport().ReadInt32();
			return true;
		default:
			return base.ProcessMessage(type, readAll, raiseErrors);
		}
	}

	protected override int ReadMessageLength()
	{
		return this.GetTransport().ReadInt32();
	}

	/// <summary>
	/// Reads the sender's process ID, channel and payload, in that order, and passes them to the
	/// connection's notification event.
	/// </summary>
	protected override void HandleNotification()
	{
		this.ReadMessageLength();
		int processId = this.GetTransport().ReadInt32();
		string channel = this.GetTransport().ReadString();
		string payload = this.GetTransport().ReadString();
		this.Connection().RaiseNotification(processId, channel, payload);
	}

	/// <summary>
	/// rowLength leaves out the length word and the two-byte column count; for example a length of
	/// 30 gives 24 bytes of values.
	/// </summary>
	protected override bool ReadDataRow(bool readAll)
	{
		if (this.CurrentCommand() == null || this.GetTransport() == null)
		{
			return false;
		}
		int rowLength = this.ReadMessageLength() - 6;
		this.GetTransport().ReadInt16();
		// When rows are skipped, the values are not read: columnsLeft and the pending-row flag
		// record that they still wait on the transport.
		if (this.CurrentCommand() != null && this.CurrentCommand().GetSkipRows())
		{
			this.columnsLeft = this.CurrentCommand().GetFieldCount();
			this.CurrentCommand().SetPendingRow(true);
			return false;
		}
		if (this.CurrentCommand() != null && this.CurrentCommand().GetRawMode())
		{
			byte[] row = this.GetTransport().ReadBytes(rowLength);
			this.CurrentCommand().AddRawRow(row, this.CurrentCommand().GetFieldCount(), this.CurrentCommand().GetRows());
		}
		else if (this.CurrentCommand() != null)
		{
			for (int i = 0; i < this.CurrentCommand().GetFieldCount(); i++)
			{
				int valueLength = this.GetTransport().ReadInt32();
				byte[] value = null;
				if (valueLength == -1)
				{
					if (this.CurrentCommand() != null && this.CurrentCommand().GetRows() != null)
					{
						this.CurrentCommand().GetRows().Add(value);
					}
				}
				else
				{
					value = this.GetTransport().ReadBytes(valueLength);
					if (this.CurrentCommand() != null && this.CurrentCommand().GetRows() != null)
					{
						this.CurrentCommand().GetRows().Add(value);
					}
				}
			}
		}
		return true;
	}

	protected override void ReadRowDescription()
	{
		int length = this.ReadMessageLength();
		if (this.CurrentCommand() == null)
		{
			this.GetTransport().ReadBytes(length - 4);
			return;
		}
		// The null mask has one bit per field rounded up to whole bytes, e.g. 10 fields take 2
		// bytes, and a new row list is started for each description.
		this.CurrentCommand().SetFieldCount((int)this.GetTransport().ReadInt16());
		this.CurrentCommand().SetFields(new FieldDescriptor[this.CurrentCommand().GetFieldCount()]);
		this.CurrentCommand().SetNullMask(new byte[(this.CurrentCommand().GetFieldCount() + 7) / 8]);
		this.CurrentCommand().SetRows(new ArrayList());
		int unnamedColumnCount = 0;
		for (int i = 0; i < this.CurrentCommand().GetFieldCount(); i++)
		{
			FieldDescriptor field = new FieldDescriptor();
			field.Name = this.GetTransport().ReadString();
			// Repeated "?column?" names become "?column0?", "?column1?" and so on in order, so
			// every unnamed column gets a distinct name.
			if (field.Name == "?column?")
			{
				field.Name = string.Format("?column{0}?", unnamedColumnCount);
				unnamedColumnCount++;
			}
			field.TableOid = this.GetTransport().ReadInt32();
			field.ColumnNumber = this.GetTransport().ReadInt16();
			field.TypeOid = this.GetTransport().ReadInt32();
			field.TypeSize = this.GetTransport().ReadInt16();
			field.TypeModifier = this.GetTransport().ReadInt32();
			field.FormatCode = this.GetTransport().ReadInt16();
			// Columns whose type OID matches the connection's geometry or geography OID get DbType
			// 17, not a TypeMapper result.
			if (this.Connection() != null && (this.Connection().GeometryOid == field.TypeOid || this.Connection().GeographyOid == field.TypeOid))
			{
				field.DbType = 17;
			}
			else
			{
				field.DbType = (int)TypeMapper.GetDbType(field.TypeOid, true);
			}
			// Unless server formats are used, each column is marked text (0) or binary (1) by its
			// type; SendBind asks for results in these formats.
			if (!this.UsesLegacyProtocol() && !this.Connection().GetUseServerFormats())
			{
				field.FormatCode = (short)(TypeMapper.IsTextType(field.DbType) ? 0 : 1);
			}
			this.CurrentCommand().GetFields()[i] = field;
		}
	}

	/// <summary>
	/// Simple query path: the whole text is sent in one Query message, with no parse or bind steps.
	/// </summary>
	protected override void SendCommand(Command command)
	{
		this.ChangeState(MessageType.Executing, command);
		this.BeginMessage('Q');
		this.GetTransport().WriteString(command.GetCommandText());
		this.EndMessage();
		this.Flush();
	}

	protected override PgSqlError ReadError(char type)
	{
		string message = string.Empty;
		string severity = PgSqlLocalization.ServerMessageSeverityError;
		// When the length word has this value, the error is read as one plain string with the
		// shown text put in front and split once at the first colon, e.g. "FATAL: no access" gives
		// severity "FATAL" and message "no access".
		if (this.ReadMessageLength() == 1178686529)
		{
			string[] parts = ("FATA" + this.GetTransport().ReadString()).Split(new char[]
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
			return new PgSqlError(severity, message);
		}
		string code = string.Empty;
		string detail = string.Empty;
		string hint = string.Empty;
		int position = 0;
		string where = string.Empty;
		string file = string.Empty;
		int line = 0;
		string routine = string.Empty;
		string internalPosition = string.Empty;
		string internalQuery = string.Empty;
		string columnName = string.Empty;
		string dataTypeName = string.Empty;
		string schemaName = string.Empty;
		string tableName = string.Empty;
		string constraintName = string.Empty;
		// Each field is a one-byte code and a string, and a zero code ends the list; unknown codes
		// are read and ignored.
		while (true)
		{
			char fieldType = this.GetTransport().ReadChar();
			if (fieldType == '\0')
			{
				break;
			}
			string value = this.GetTransport().ReadString();
			switch (fieldType)
			{
			case 'S':
				severity = value;
				break;
			case 'C':
				code = value;
				break;
			case 'M':
				message = value;
				break;
			case 'D':
				detail = value;
				break;
			case 'H':
				hint = value;
				break;
			case 'P':
				position = int.Parse(value);
				break;
			case 'W':
				where = value;
				break;
			case 'F':
				file = value;
				break;
			case 'L':
				line = int.Parse(value);
				break;
			case 'R':
				routine = value;
				break;
			case 'c':
				columnName = value;
				break;
			case 'd':
				dataTypeName = value;
				break;
			case 'n':
				constraintName = value;
				break;
			case 'p':
				internalPosition = value;
				break;
			case 'q':
				internalQuery = value;
				break;
			case 's':
				schemaName = value;
				break;
			case 't':
				tableName = value;
				break;
			}
		}
		// With error position adjustment on, positions of 15 or more are moved back by 15, e.g. 20
		// becomes 5.
		if (this.CurrentCommand() != null && this.CurrentCommand().GetAdjustErrorPosition() && position >= 15)
		{
			position -= 15;
		}
		return new PgSqlError(severity, code, message, detail, hint, position, where, file, line, routine, internalPosition, internalQuery, schemaName, tableName, columnName, dataTypeName, constraintName, (this.CurrentCommand() != null) ? this.CurrentCommand().GetCommandText() : string.Empty);
	}

	protected override int ReadValueLength()
	{
		return this.GetTransport().ReadInt32();
	}

	/// <summary>
	/// Flush makes the server send what it has so far without ending the query cycle, and
	/// Sync(false) then reads those replies.
	/// </summary>
	private void FlushAndWait()
	{
		this.SendFlush();
		this.Flush();
		this.Sync(false);
	}

	/// <summary>
	/// Nothing is sent for a command without a statement name; after Close and Sync the name is
	/// cleared, so repeated calls do nothing.
	/// </summary>
	private void UnprepareCommand(Command command)
	{
		if (!string.IsNullOrEmpty(command.GetStatementName()))
		{
			this.SendCloseStatement(GetPreparedStatementName(command.GetStatementName()));
			this.SendSync(true);
			command.SetStatementName(string.Empty);
		}
	}

	/// <summary>
	/// When every field is binary, or there are no fields, one code of 1 covers all columns;
	/// otherwise a count and a code per field are sent.
	/// </summary>
	private void SendFormatCodes(FieldDescriptor[] fields)
	{
		bool allBinary = true;
		if (fields != null)
		{
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].FormatCode == 0)
				{
					allBinary = false;
					break;
				}
			}
		}
		if (allBinary)
		{
			this.GetTransport().WriteInt16((short)1);
			this.GetTransport().WriteInt16((short)1);
			return;
		}
		if (fields == null)
		{
			throw new PgSqlException("Error: SendFormatCodes");
		}
		this.GetTransport().WriteInt16((short)fields.Length);
		for (int i = 0; i < fields.Length; i++)
		{
			this.GetTransport().WriteInt16(fields[i].FormatCode);
		}
	}

	/// <summary>
	/// Reads and discards the overall format byte and per-column format codes of a CopyInResponse.
	/// </summary>
	private void ReadCopyInResponse()
	{
		this.ReadMessageLength();
		this.GetTransport().ReadChar();
		int columnCount = this.GetTransport().ReadInt16();
		short[] formatCodes = new short[columnCount];
		for (int i = 0; i < columnCount; i++)
		{
			formatCodes[i] = this.GetTransport().ReadInt16();
		}
	}

	/// <summary>
	/// Fills the current command's parameter descriptors from a ParameterDescription, mapping
	/// geometry and geography OIDs to DbType 17 and, outside the legacy protocol, picking text or
	/// binary by type.
	/// </summary>
	private void ReadParameterDescription()
	{
		int length = this.ReadMessageLength();
		if (this.CurrentCommand() == null)
		{
			this.GetTransport().ReadBytes(length - 4);
			return;
		}
		this.CurrentCommand().SetParameterCount((int)this.GetTransport().ReadInt16());
		this.CurrentCommand().SetParameterFields(new FieldDescriptor[this.CurrentCommand().GetParameterCount()]);
		for (int i = 0; i < this.CurrentCommand().GetParameterCount(); i++)
		{
			this.CurrentCommand().GetParameterFields()[i] = new FieldDescriptor();
			int typeOid = this.GetTransport().ReadInt32();
			this.CurrentCommand().GetParameterFields()[i].TypeOid = typeOid;
			if (this.Connection() != null && (this.Connection().GeometryOid == typeOid || this.Connection().GeographyOid == typeOid))
			{
				this.CurrentCommand().GetParameterFields()[i].DbType = 17;
			}
			else
			{
				this.CurrentCommand().GetParameterFields()[i].DbType = (int)TypeMapper.GetDbType(typeOid, true);
			}
			if (!this.UsesLegacyProtocol())
			{
				this.CurrentCommand().GetParameterFields()[i].FormatCode = (short)(TypeMapper.IsTextType(this.CurrentCommand().GetParameterFields()[i].DbType) ? 0 : 1);
			}
		}
	}

	/// <summary>
	/// Server-side names are the command's statement name with the "PRSTMT" prefix, e.g. "5"
	/// becomes "PRSTMT5".
	/// </summary>
	private string GetPreparedStatementName(string statementName)
	{
		return "PRSTMT" + statementName;
	}

	/// <summary>
	/// Flush and Sync have no body, so only the type byte and a length of 4 are written.
	/// </summary>
	private void SendFlush()
	{
		this.GetTransport().WriteChar('H');
		this.GetTransport().WriteInt32(4);
	}

	private void WriteSyncMessage()
	{
		this.GetTransport().WriteChar('S');
		this.GetTransport().WriteInt32(4);
	}

	private void SendCloseStatement(string statementName)
	{
		this.BeginMessage('C');
		this.GetTransport().WriteChar('S');
		this.GetTransport().WriteString(statementName);
		this.EndMessage();
	}

	/// <summary>
	/// Parse with zero declared parameter types lets the server infer them; Describe on the
	/// statement returns its parameter and row descriptions.
	/// </summary>
	private void SendParseAndDescribe(string statementName, string commandText)
	{
		this.BeginMessage('P');
		this.GetTransport().WriteString(statementName);
		this.GetTransport().WriteString(commandText);
		this.GetTransport().WriteInt16((short)0);
		this.EndMessage();
		this.BeginMessage('D');
		this.GetTransport().WriteChar('S');
		this.GetTransport().WriteString(statementName);
		this.EndMessage();
	}

	/// <summary>
	/// Parameter formats come from the current command's parameter descriptors and result formats
	/// from its row fields, so SetCurrentCommand must hold this command before Bind is built.
	/// </summary>
	private void SendBind(Command command, byte[][] values)
	{
		int valueCount = (values == null) ? 0 : values.Length;
		this.BeginMessage('B');
		this.GetTransport().WriteString(this.GetPortalName(command.GetStatementName()));
		this.GetTransport().WriteString(this.GetPreparedStatementName(command.GetStatementName()));
		this.SendFormatCodes(this.CurrentCommand().GetParameterFields());
		this.GetTransport().WriteInt16((short)valueCount);
		for (int i = 0; i < valueCount; i++)
		{
			byte[] value = values[i];
			if (value != null)
			{
				this.GetTransport().WriteInt32(value.Length);
				this.GetTransport().WriteBytes(value);
			}
			else
			{
				this.GetTransport().WriteInt32(-1);
			}
		}
		this.SendFormatCodes(this.CurrentCommand().GetFields());
		this.EndMessage();
	}

	private void SendExecute(string portalName, int maxRows)
	{
		this.BeginMessage('E');
		this.GetTransport().WriteString(portalName);
		this.GetTransport().WriteInt32(maxRows);
		this.EndMessage();
	}
}
