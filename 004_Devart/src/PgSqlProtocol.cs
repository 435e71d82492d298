/*
 * Implements the client side of the PostgreSQL wire protocol that is shared by the concrete
 * protocol versions, with the version-specific framing left to abstract members. Connect opens a
 * PgSqlTransport (plain, SSL or SSH), then runs startup and authentication and retries under other
 * SSL choices when the server rejects the attempt. ReadUntilReady is the central read loop: it
 * reads one type byte at a time and hands it to ProcessMessage until a message ends the exchange.
 * Along the way it stores the backend key for Cancel, queues notices and the first error, and
 * tracks the current command through ChangeState. Row values are then consumed column by column
 * through the columnsLeft and columnBytesLeft counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;

internal abstract class PgSqlProtocol
{
    /// <summary>
    /// Created by Connect and replaced on each retry, so later calls always go through the
    /// transport that last authenticated; null before Connect.
    /// </summary>
    private PgSqlTransport transport;
    private PgSqlInnerConnection connection;
    /// <summary>
    /// Guarded by a lock on itself in AddNotice.
    /// </summary>
    protected System.Collections.ArrayList notices = new System.Collections.ArrayList(); // server notice messages
    private MessageType state;
    /// <summary>
    /// The error from an 'E' message, held until the read loop ends so that the rest of the
    /// server's reply is still consumed before it is thrown.
    /// </summary>
    private Devart.Data.PostgreSql.PgSqlException pendingError;
    /// <summary>
    /// Notices that arrive while the owner is reading; ReadUntilReady raises them in one batch and
    /// then clears the collection.
    /// </summary>
    private Devart.Data.PostgreSql.PgSqlErrorCollection pendingNotices = new Devart.Data.PostgreSql.PgSqlErrorCollection();
    /// <summary>
    /// Set by ChangeState on Executing, Fetching and ReadyForQuery; ProcessMessage uses it to
    /// record row counts, suspension and cancellation.
    /// </summary>
    private Command currentCommand;
    /// <summary>
    /// processId and secretKey come from the server's 'K' message and are sent back by Cancel to
    /// identify this session.
    /// </summary>
    private int processId;
    private int secretKey;
    /// <summary>
    /// Host, port and the option objects are kept from Connect so that Cancel can open a second
    /// connection to the same server.
    /// </summary>
    private string host;
    private int port;
    private Devart.Data.PostgreSql.SslOptions sslOptions;
    private Devart.Data.PostgreSql.SshOptions sshOptions;
    private Devart.Common.ProxyOptions proxyOptions;
    private ProxyConfig sshPromptCallback;
    private ConnectionKind sshHostKeyCallback;
    protected const int ChunkSize = 131072;
    protected const int MaxChunkSize = 196608;
    /// <summary>
    /// Bytes still unread in the current column value; ReadBytes, SkipBytes and SkipColumnRest
    /// count it down.
    /// </summary>
    private int columnBytesLeft;
    /// <summary>
    /// Column values still to come in the current row; ReadNextColumnLength returns -2 once it
    /// reaches zero.
    /// </summary>
    protected int columnsLeft;

    public PgSqlProtocol(PgSqlInnerConnection connection)
    {
        this.connection = connection;
    }

    public virtual Devart.Data.PostgreSql.ProtocolVersion GetProtocolVersion()
    {
        return Devart.Data.PostgreSql.ProtocolVersion.Undefined;
    }

    public PgSqlInnerConnection Connection()
    {
        return connection;
    }

    public Command CurrentCommand()
    {
        return currentCommand;
    }

    public void SetCurrentCommand(Command command)
    {
        currentCommand = command;
    }

    /// <summary>
    /// When a command is set, its own choice wins; otherwise only a protocol reporting Ver20 counts
    /// as legacy, and the base GetProtocolVersion reports Undefined.
    /// </summary>
    public bool UsesLegacyProtocol()
    {
        if (CurrentCommand() != null)
            return CurrentCommand().UsesLegacyProtocol();
        else
        {
            return GetProtocolVersion() == Devart.Data.PostgreSql.ProtocolVersion.Ver20;
        }
    }

    public MessageType State()
    {
        return state;
    }

    public void SetState(MessageType value)
    {
        state = value;
    }

    /// <summary>
    /// The transport keeps milliseconds and this works in whole seconds, so 15500 ms reads as 15;
    /// with no transport yet it returns 0.
    /// </summary>
    public int GetTimeout()
    {
        if (GetTransport() == null)
            return 0;
        else

            return GetTransport().GetTimeout() / 1000;
    }

    /// <summary>
    /// Before Connect there is no transport and the value is dropped.
    /// </summary>
    public void SetTimeout(int seconds)
    {
        if (GetTransport() != null)
            GetTransport().SetTimeout(seconds * 1000);
    }

    public PgSqlTransport GetTransport()
    {
        return transport;
    }

    public abstract void PrepareStatement(Command command);
    public abstract void ReleaseStatement(Command command);
    public abstract void FetchNextBatch(Command command);
    public abstract void BindAndExecute(Command command);
    public abstract bool RequestSync(bool wait, bool noFlush);

    /// <summary>
    /// Before Connect, and so before any encoding is set on a transport, the default from
    /// EncodingHelper is used.
    /// </summary>
    public Encoding GetEncoding()
    {
        if (transport != null)
            return transport.GetEncoding();
        else
        {
            return EncodingHelper.DefaultEncoding();
        }
    }

    public bool RequestSync(bool wait)
    {
        return RequestSync(wait, false);
    }

    public virtual void SendSyncOrAbort()
    {
    }

    /// <summary>
    /// Up to three attempts are made, each on a new transport followed by startup and
    /// authentication; only a PgSqlException starts another try.
    /// </summary>
    public void Connect(string host, int port, int timeout, string database, string user, string password, bool integratedSecurity, Devart.Data.PostgreSql.SslOptions sslOptions, Devart.Data.PostgreSql.SshOptions sshOptions, Devart.Common.ProxyOptions proxyOptions, int keepAlive, bool forceIPv4, Encoding encoding)
    {
        this.host = host;
        this.port = port;
        this.sshOptions = sshOptions;
        this.sslOptions = sslOptions;
        this.proxyOptions = proxyOptions;
        // SSH takes precedence over SSL; SSL is asked for only under Require or Prefer, so Allow
        // first tries an unencrypted connection.
        if (sshOptions != null)
        {
            transport = new PgSqlTransport(host, port, timeout, null, sshOptions, GetSshPromptCallback(), GetSshHostKeyCallback(), proxyOptions, keepAlive, forceIPv4);
        }
        else if (sslOptions.SslMode == Devart.Data.PostgreSql.SslMode.Require || sslOptions.SslMode == Devart.Data.PostgreSql.SslMode.Prefer)
        {
            transport = new PgSqlTransport(host, port, timeout, sslOptions, null, null, null, proxyOptions, keepAlive, forceIPv4);
        }
        else
        {
            transport = new PgSqlTransport(host, port, timeout, null, null, null, null, proxyOptions, keepAlive, forceIPv4);
        }
        SendStartupMessage(database, user);
        try
        {
            Authenticate(user, password, integratedSecurity);
        }
        catch (Exception ex)
        {
            // The first failure retries with the same transport choice; in the plain case the
            // transport is built with the default encoding.
            try
            {
                if (ex is Devart.Data.PostgreSql.PgSqlException)
                {
                    if (sshOptions != null)
                    {
                        transport = new PgSqlTransport(host, port, timeout, null, sshOptions, GetSshPromptCallback(), GetSshHostKeyCallback(), proxyOptions, keepAlive, forceIPv4);
                    }
                    else if (sslOptions.SslMode == Devart.Data.PostgreSql.SslMode.Require || sslOptions.SslMode == Devart.Data.PostgreSql.SslMode.Prefer)
                    {
                        transport = new PgSqlTransport(host, port, timeout, sslOptions, null, null, null, proxyOptions, keepAlive, forceIPv4);
                    }
                    else
                    {
                        transport = new PgSqlTransport(host, port, EncodingHelper.DefaultEncoding(), timeout, null, null, null, null, proxyOptions, keepAlive, forceIPv4);
                    }
                    SendStartupMessage(database, user);
                    Authenticate(user, password, integratedSecurity);
                }
                else
                {
                    // A failure that is not a PgSqlException is rethrown and skips the retries,
                    // since the catch below only takes PgSqlException.
                    throw;
                }
            }
            catch (Devart.Data.PostgreSql.PgSqlException retryError)
            {
                // After the second failure the SSL mode picks a fallback: Allow now tries SSL,
                // Prefer now tries without SSL, and any other mode except Disable ends with an
                // SSL-specific error.
                if (sshOptions == null && sslOptions.SslMode != Devart.Data.PostgreSql.SslMode.Disable)
                {
                    switch (sslOptions.SslMode)
                    {
                        case Devart.Data.PostgreSql.SslMode.Allow:
                            {
                                transport = new PgSqlTransport(host, port, timeout, sslOptions, null, null, null, proxyOptions, keepAlive, forceIPv4);
                                try
                                {
                                    SendStartupMessage(database, user);
                                    Authenticate(user, password, integratedSecurity);
                                }
                                catch (Devart.Data.PostgreSql.PgSqlException sslError)
                                {
                                    // A failure under Allow is wrapped to show it happened with
                                    // SSL on, keeping the server's error as the inner exception.
                                    throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("AuthenticationFailedInSslMode"), sslError);
                                }
                            }

                            break;
                        case Devart.Data.PostgreSql.SslMode.Prefer:
                            {
                                transport = new PgSqlTransport(host, port, timeout, null, null, null, null, proxyOptions, keepAlive, forceIPv4);
                                SendStartupMessage(database, user);
                                Authenticate(user, password, integratedSecurity);
                            }

                            break;
                        default:
                            {
                                throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("AuthenticationFailedInSslMode"), retryError);
                            }
                    }
                }
                else
                {
                    // With SSH, or with SSL disabled, the second error goes to the caller
                    // unchanged.
                    throw;
                }
            }
        }

        // Authentication has ended by this point; if the state is not Authenticated, the session
        // startup that follows is skipped.
        GetTransport().Reset();
        if (State() != MessageType.Authenticated)
            return;
        GetTransport().SetEncoding(encoding);
        // With stop message 'K' and whileMatches false, messages are read until BackendKeyData has
        // been processed or a message such as 'Z' ends the loop.
        ReadUntilReady(false, false, 'K', false);
        // If ReadyForQuery did not arrive, a second loop reads at least one more message and keeps
        // reading while the messages are notices.
        if (State() != MessageType.ReadyForQuery)
            ReadUntilReady(false, false, 'N', true);
    }

    public void Terminate()
    {
        // Terminate message: type 'X' and a length of 4, which counts only the length field
        // itself.
        GetTransport().WriteChar('X');
        GetTransport().WriteInt32(4);
        Flush();
    }

    /// <summary>
    /// Loops over authentication messages until the server sends code 0; every step that sends a
    /// reply goes back to the top to read the server's answer.
    /// </summary>
    public void Authenticate(string user, string password, bool integratedSecurity)
    {
        char key;
        int authCode = 0;
        ChangeState(MessageType.Authenticating, null);
        SspiNegotiator negotiator = null;
        // Each pass must begin with 'R'; an 'E' is turned into an exception with the server's
        // error, and any other byte means the stream is out of step.
        do
        {
            key = GetTransport().ReadChar();
            if (key == 'E')
            {
                throw new Devart.Data.PostgreSql.PgSqlException(ReadError(key));
            }
            if (key != 'R')
            {
                throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("Unexpected_Server_Response"));
            }
            {
                int length = ReadMessageLength();
                authCode = GetTransport().ReadInt32();
                switch (authCode)
                {
                    case 0:
                        {
                            ChangeState(MessageType.Authenticated, null);
                            break;
                        }

                    case 3:
                        {
                            SendCleartextPassword(password);
                            break;
                        }

                    case 4:
                        {
                            SendCryptPassword(password);
                            break;
                        }

                    case 5:
                        {
                            SendMd5Password(user, password);
                            break;
                        }

                    // Codes 7 and 9 start a GSS or SSPI exchange; code 7 targets the host name
                    // given to Connect and code 9 the resolved remote IP address, and the flag
                    // passed to the negotiator records which one it is.
                    case 7:
                    case 9:
                        {
                            if (integratedSecurity)
                            {
                                string server = null;
                                if (authCode == 7)
                                    server = host;
                                else
                                    server = GetTransport().GetRemoteEndPoint().Address.ToString();
                                negotiator = new SspiNegotiator(server, "POSTGRES", authCode == 7);
                                SendSaslResponse(negotiator.GetToken(null));
                            }
                            else
                            {
                                throw new Devart.Data.PostgreSql.PgSqlException("To use SSPI authentication for connection, set IntegratedSecurity in connection string to True.");
                            }

                            break;
                        }

                    // Continue step of the same exchange: the length field counts itself and the
                    // four-byte code, so a length of 40 leaves a 32-byte server token.
                    case 8:
                        {
                            if (negotiator != null)
                            {
                                int tokenSize = length - 8;
                                byte[] token = GetTransport().ReadBytes(tokenSize);
                                byte[] reply = negotiator.GetToken(token);
                                // An empty reply means the negotiator has nothing to send; the
                                // loop still reads the server's next message.
                                if (reply.Length == 0)
                                    break;
                                SendSaslResponse(reply);
                            }
                            else
                            {
                                throw new System.InvalidOperationException("AuthenticationGSSContinue");
                            }

                            break;
                        }

                    // Code 10 lists SASL mechanisms as a run of null-terminated names ending in an
                    // empty string; the subclass chooses one and runs its exchange.
                    case 10:
                        {
                            string mechanism = null;
                            List<string> mechanisms = new List<string>();
                            while ((mechanism = GetTransport().ReadString()) != "")
                            {
                                mechanisms.Add(mechanism);
                            }

                            SelectSaslMechanism(mechanisms, user, password);
                            break;
                        }

                    // Codes 1, 2 and 6 are known protocol methods that this client does not offer;
                    // any other code is unknown.
                    case 1:
                    case 2:
                    case 6:
                        {
                            throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("Auth_Method_NotSupported"));
                        }

                    default:
                        {
                            throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("Unexpected_Auth_Method"));
                        }
                }

            }
        }
        while (authCode != 0);
    }

    public void Execute(Command command, bool isQuery)
    {
        Execute(command, isQuery, false);
    }

    public void Execute(Command command, bool isQuery, bool fetchRows)
    {
        Execute(command, isQuery, fetchRows, true);
    }

    /// <summary>
    /// When wait is false the command is only sent, and the caller must later call Sync or
    /// WaitForReady to read the reply.
    /// </summary>
    public void Execute(Command command, bool isQuery, bool fetchRows, bool wait)
    {
        GetTransport().SetAsync(false);
        SendCommand(command);
        if (wait)
            Sync(fetchRows);
    }

    public void Sync(bool fetchRows)
    {
        WaitForReady(fetchRows, false);
    }

    public void WaitForReady(bool fetchRows, bool noFlush)
    {
        ReadUntilReady(fetchRows, noFlush, '\0', false);
    }

    /// <summary>
    /// Reads messages until ProcessMessage returns false. When noFlush is false, it also stops once
    /// the message read equals stopMessage (whileMatches false) or differs from it (whileMatches
    /// true). Notices are raised first, then a timeout or a pending error is thrown.
    /// </summary>
    public void ReadUntilReady(bool fetchRows, bool noFlush, char stopMessage, bool whileMatches)
    {
        // A start value no server message uses, so with whileMatches false the first read always
        // takes place; with whileMatches true, starting at stopMessage does the same.
        char message = '\u0255';
        if (whileMatches)
            message = stopMessage;
        if (!noFlush)
            Flush();
        TimeoutException timeout = null;
        // With noFlush set, only ProcessMessage can end the loop, so the stop message has no
        // effect.
        while (noFlush || (stopMessage == message) == whileMatches)
        {
            try
            {
                message = GetTransport().ReadChar();
            }
            catch (TimeoutException e)
            {
                // The command ran past its timeout: the server is asked to cancel it and its reply
                // is read on, so the session stays in step; the timeout is raised at the end.
                if (timeout != null)
                    throw;
                timeout = e;
                Cancel();
                continue;
            }
            if (!ProcessMessage(message, fetchRows, noFlush))
                break;
        }

        // Notices are raised before any error is thrown, and the collection is cleared even if a
        // handler throws.
        if (pendingNotices != null && pendingNotices.Count > 0)
        {
            try
            {
                Connection().RaiseInfoMessage(pendingNotices);
            }
            finally
            {
                pendingNotices.Clear();
            }
        }

        // A timeout outranks a server error, such as the one caused by the cancel, and that error
        // is dropped.
        if (timeout != null)
        {
            pendingError = null;
            throw timeout;
        }

        if (pendingError != null)
        {
            try
            {
                // The field is cleared in finally so the same error is not thrown again by the
                // next exchange.
                throw pendingError;
            }
            finally
            {
                pendingError = null;
            }
        }
    }

    public virtual void Finish(Command command)
    {
        ChangeState(MessageType.Idle, null);
    }

    protected virtual void BeginMessage(char message)
    {
    }

    /// <summary>
    /// Cancel is sent on a separate connection opened with the current timeout, no keep-alive and
    /// no IPv4 forcing; SSL is used only if the main transport uses it.
    /// </summary>
    public void Cancel()
    {
        PgSqlTransport cancelTransport;
        if (sshOptions != null)
        {
            cancelTransport = new PgSqlTransport(host, port, GetTimeout(), null, sshOptions, GetSshPromptCallback(), GetSshHostKeyCallback(), proxyOptions, 0, false);
        }
        else
        {
            cancelTransport = new PgSqlTransport(host, port, GetTimeout(), GetTransport().IsSsl() ? sslOptions : null, null, null, null, proxyOptions, 0, false);
        }
        try
        {
            // Four Int32 fields: a length of 16 that covers all of them, the request code, then
            // the process id and secret key taken from the 'K' message.
            cancelTransport.WriteInt32(16);
            cancelTransport.WriteInt32(80877102);
            cancelTransport.WriteInt32(processId);
            cancelTransport.WriteInt32(secretKey);
            cancelTransport.Flush();
        }
        finally
        {
            // The command is marked cancelled even if the request could not be sent, so
            // ProcessMessage can stop early on the error that follows.
            cancelTransport.Close();
            if (currentCommand != null)
                currentCommand.SetCancelled(true);
        }
    }

    /// <summary>
    /// Sends Sync and waits for ReadyForQuery; false when the session no longer answers.
    /// </summary>
    public bool SynchronizeState(bool wait)
    {
        try
        {
            // noFlush is passed as true; when wait is set, the state must also have reached
            // ReadyForQuery, and any exception counts as false.
            return RequestSync(wait, true) && (!wait || State() == MessageType.ReadyForQuery);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Drops the output not yet sent and a pending error, after a failed exchange.
    /// </summary>
    public void Reset()
    {
        if (transport != null)
            transport.Reset();
        pendingError = null;
    }

    public void AddNotice(string notice)
    {
        lock (notices)
        {
            notices.Add(notice);
        }
    }

    public void Flush()
    {
        GetTransport().Flush();
    }

    /// <summary>
    /// Reads at most count bytes, and never more than remain in the current column value. It returns 0
    /// when either of those is zero. remaining reports how many bytes of the value are still
    /// unread.
    /// </summary>
    public int ReadBytes(byte[] buffer, int offset, int count, out int remaining)
    {
        // For example, with 10 bytes left and count 4, four bytes are read and remaining becomes
        // 6; a further call with count 8 reads 6 and leaves 0.
        if (columnBytesLeft == 0 || count == 0)
        {
            remaining = columnBytesLeft;
            return 0;
        }

        int len = Math.Min(count, columnBytesLeft);
        GetTransport().Read(buffer, offset, len);
        columnBytesLeft -= len;
        remaining = columnBytesLeft;
        return len;
    }

    /// <summary>
    /// Like ReadBytes but discards the data and reports no remainder; the return value is the
    /// number of bytes skipped, capped by what is left in the value.
    /// </summary>
    public int SkipBytes(int count)
    {
        if (columnBytesLeft == 0 || count == 0)
        {
            return 0;
        }

        int len = Math.Min(columnBytesLeft, count);
        GetTransport().ReadBytes(len);
        columnBytesLeft -= len;
        return len;
    }

    /// <summary>
    /// Moves to the next column value. Any unread bytes of the current value are discarded first so the
    /// stream stays aligned. Returns -2 once columnsLeft has reached zero; otherwise it returns the
    /// new value's byte count.
    /// </summary>
    public int ReadNextColumnLength()
    {
        if (columnBytesLeft > 0)
            SkipColumnRest();
        if (columnsLeft == 0)
            return -2;
        // The subclass reads the length field of the next value; the count is decremented only
        // after a length has been read.
        columnBytesLeft = ReadValueLength();
        columnsLeft--;
        return columnBytesLeft;
    }

    /// <summary>
    /// Always returns 0, as any remainder has been read and dropped.
    /// </summary>
    public int SkipColumnRest()
    {
        if (columnBytesLeft > 0)
        {
            GetTransport().ReadBytes(columnBytesLeft);
            columnBytesLeft = 0;
        }

        return columnBytesLeft;
    }

    protected abstract int ReadValueLength();

    /// <summary>
    /// Reads and discards every remaining column value until ReadNextColumnLength signals -2.
    /// </summary>
    public void SkipRemainingColumns()
    {
        do
        {
        }
        while (ReadNextColumnLength() != -2);
    }

    internal abstract int CallFunction(int count, byte[][] arguments, int[] offsets, int[] lengths, byte[] buffer, int bufferOffset);
    protected abstract void SendCleartextPassword(string password);
    protected abstract void SendCryptPassword(string password);
    protected abstract void SendMd5Password(string user, string password);
    protected abstract void SendSaslResponse(byte[] data);
    protected abstract void SendStartupMessage(string database, string user);
    protected abstract void SelectSaslMechanism(List<string> mechanisms, string user, string password);
    protected abstract int ReadMessageLength();
    protected abstract void HandleNotification();
    protected abstract void ReadRowDescription();
    protected abstract void SendCommand(Command command);
    protected abstract Devart.Data.PostgreSql.PgSqlError ReadError(char message);
    protected virtual void EndMessage()
    {
    }

    /// <summary>
    /// Builds the MD5 reply: the hex of md5(password followed by user), then the hex of md5(that
    /// hex followed by the 4-byte salt), prefixed with "md5". The string is 35 bytes, so the buffer
    /// is 40: a 4-byte big-endian length that counts itself, the string, and a trailing zero byte
    /// left from array initialization.
    /// </summary>
    protected byte[] ComputeMd5Password(string user, string password, byte[] salt)
    {
        System.Security.Cryptography.HashAlgorithm md5 = HashProvider.CreateMd5();
        var passwordAndUser = new byte[GetTransport().GetEncoding().GetByteCount(user) + GetTransport().GetEncoding().GetByteCount(password)];
        GetTransport().GetEncoding().GetBytes(password, 0, password.Length, passwordAndUser, 0);
        GetTransport().GetEncoding().GetBytes(user, 0, user.Length, passwordAndUser, GetTransport().GetEncoding().GetByteCount(password));
        var hash = md5.ComputeHash(passwordAndUser);
        var hex = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            hex.Append(hash[i].ToString("x2"));
        }

        var hexAndSalt = new byte[GetTransport().GetEncoding().GetByteCount(hex.ToString()) + salt.Length];
        GetTransport().GetEncoding().GetBytes(hex.ToString(), 0, hex.Length, hexAndSalt, 0);
        Buffer.BlockCopy(salt, 0, hexAndSalt, GetTransport().GetEncoding().GetByteCount(hex.ToString()), salt.Length);
        hash = md5.ComputeHash(hexAndSalt);
        hex = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            hex.Append(hash[i].ToString("x2"));
        }

        var s = "md5" + hex.ToString();
        var result = new byte[GetTransport().GetEncoding().GetByteCount(s) + 4 + 1];
        // IPAddress.HostToNetworkOrder puts the length in big-endian order, as the protocol
        // expects; the message type byte is not part of this buffer.
        Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(result.Length)), 0, result, 0, 4);
        GetTransport().GetEncoding().GetBytes(s, 0, s.Length, result, 4);
        return result;
    }

    /// <summary>
    /// Handles one message whose type byte has already been read; true asks ReadUntilReady to read
    /// on, false ends the loop.
    /// </summary>
    protected virtual bool ProcessMessage(char message, bool fetchRows, bool noFlush)
    {
        switch (message)
        {
            case 'K':
                {
                    // Stored for Cancel, which must present both values on its separate
                    // connection.
                    processId = GetTransport().ReadInt32();
                    secretKey = GetTransport().ReadInt32();
                    return true;
                }

            case 'A':
                {
                    HandleNotification();
                    return true;
                }

            // A notice is raised at once unless the owner is reading, in which case it waits in
            // pendingNotices until the loop ends.
            case 'N':
                {
                    var err = ReadError(message);
                    if (Connection() != null && !Connection().GetOwner().IsReading())
                        Connection().RaiseInfoMessage(new Devart.Data.PostgreSql.PgSqlErrorCollection() { err });
                    else
                        pendingNotices.Add(err);
                    return true;
                }

            case 'E':
                {
                    // The error is kept, not thrown, so the remaining messages up to ReadyForQuery
                    // are still consumed; a later error replaces an earlier one.
                    pendingError = new Devart.Data.PostgreSql.PgSqlException(ReadError(message));
                    // Under the legacy protocol, reading stops at once for a cancelled or closing
                    // command that does not ignore errors; otherwise only a fatal error stops the
                    // loop.
                    if (UsesLegacyProtocol() && currentCommand != null && !currentCommand.IgnoresErrors())
                    {
                        if (currentCommand.IsCancelled() || currentCommand.IsClosing())
                            return false;
                    }

                    return !PgSqlUtils.IsFatalError(pendingError);
                }

            case 'S':
                {
                    // ParameterStatus carries a name and a value string; both are read to keep the
                    // stream aligned and then dropped.
                    GetTransport().ReadString();
                    GetTransport().ReadString();
                    return true;
                }

            case 'Z':
                {
                    // Passing null clears the current command, since ReadyForQuery is one of the
                    // states in which ChangeState replaces it.
                    ChangeState(MessageType.ReadyForQuery, null);
                    return false;
                }

            case 'T':
                {
                    ReadRowDescription();
                    return true;
                }

            case 'D':
                {
                    // The subclass decides whether the loop goes on, which lets row fetching pause
                    // with the row still unread.
                    return ReadDataRow(fetchRows);
                }

            case 'C':
                {
                    ReadCommandComplete();
                    return true;
                }

            case 'n':
                {
                    GetTransport().ReadInt32();
                    if (CurrentCommand() != null)
                        CurrentCommand().SetNoData(true);
                    return true;
                }

            case 'I':
                {
                    // An empty query ends the loop without reaching ReadyForQuery.
                    return false;
                }

            case 's':
                {
                    // PortalSuspended keeps its command as current and marks it suspended, so more
                    // rows can be fetched later.
                    GetTransport().ReadInt32();
                    ChangeState(MessageType.PortalSuspended, CurrentCommand());
                    CurrentCommand().SetSuspended(true);
                    return false;
                }

            // CopyIn and FunctionResult hand control back to the caller, which carries on the
            // exchange outside this loop.
            case 'G':
                {
                    ChangeState(MessageType.CopyIn, null);
                    return false;
                }

            case 'V':
                {
                    ChangeState(MessageType.FunctionResult, null);
                    return false;
                }

            case 'B':
                {
                    throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("Bin_Fetch_Not_Supported"));
                }

            default:
                {
                    throw new Devart.Data.PostgreSql.PgSqlException(PgSqlResources.GetString("Unexpected_Server_Response"));
                }
        }

    }

    protected abstract bool ReadDataRow(bool fetchRows);

    /// <summary>
    /// Only Executing, Fetching and ReadyForQuery replace the current command; other states keep
    /// whichever command was set before.
    /// </summary>
    protected void ChangeState(MessageType newState, Command command)
    {
        state = newState;
        switch (newState)
        {
            case MessageType.Executing:
            case MessageType.Fetching:
            case MessageType.ReadyForQuery:
                {
                    SetCurrentCommand(command);
                    break;
                }
        }
    }

    /// <summary>
    /// Parses the command tag. The row count is the last word for INSERT, UPDATE, DELETE, MOVE, MERGE, COPY and FETCH.
    /// For INSERT the OID is the middle word, for example "INSERT 0 5" gives OID 0 and 5 rows. A
    /// tag that cannot be parsed becomes a server-status exception.
    /// </summary>
    private void ReadCommandComplete()
    {
        ReadMessageLength();
        var status = GetTransport().ReadString();
        try
        {
            // Tags such as "UPDATE 3" yield 3 from the text after the last space; other tags, such
            // as SELECT, leave the row count untouched.
            if (status.StartsWith("INSERT") || status.StartsWith("UPDATE") || status.StartsWith("DELETE") || status.StartsWith("MOVE") || status.StartsWith("MERGE") || status.StartsWith("COPY") || status.StartsWith("FETCH"))
                CurrentCommand().SetRowsAffected(int.Parse(status.Substring(1 + status.LastIndexOf(' '))));

            // For "INSERT 0 5" the first space is at 6 and the last at 8, so the substring is "0 "
            // and parses to 0, because long.Parse allows trailing white space.
            if (status.StartsWith("INSERT"))
                CurrentCommand().SetLastInsertedOid(long.Parse(status.Substring(1 + status.IndexOf(' '), status.LastIndexOf(' ') - status.IndexOf(' '))));
        }
        catch (FormatException ex)
        {
            throw new Devart.Data.PostgreSql.PgSqlException(string.Format(PgSqlResources.GetString("Invald_Update_Status"), status), ex);
        }
    }

    public ProxyConfig GetSshPromptCallback()
    {
        return sshPromptCallback;
    }

    public void SetSshPromptCallback(ProxyConfig value)
    {
        sshPromptCallback = value;
    }

    public ConnectionKind GetSshHostKeyCallback()
    {
        return sshHostKeyCallback;
    }

    public void SetSshHostKeyCallback(ConnectionKind value)
    {
        sshHostKeyCallback = value;
    }
}
