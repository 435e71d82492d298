/*
 * Implements the version 3 PostgreSQL wire protocol on top of a shared connection base:
 * authentication (cleartext, crypt, MD5, SASL/SCRAM-SHA-256), the startup message, simple queries,
 * the extended Parse/Bind/Execute flow, fast-path function calls and parsing of incoming backend
 * messages. Writers frame each message through BeginMessage/EndMessage on the transport. Flush or
 * Sync pushes the buffered bytes, and WaitForReady in the base drains replies through
 * HandleMessageType and the Read* overrides, which fill the current request. A prepared statement
 * goes through ExecutePrepared, then BindAndExecute, then optionally repeated ExecuteFetch calls
 * on the unnamed portal, and is finally closed by DeallocateStatement, CloseStatement or
 * ClearPendingStatements.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using Devart.Data.PostgreSql;

namespace Protocol.PostgreSql {
    /// <summary>
    /// Protocol 3.0 connection; most public operations move the shared ProtocolState through
    /// ChangeState, and message handlers decide from that state and from CurrentRequest how far
    /// reading goes.
    /// </summary>
    internal class ProtocolV3Connection : ProtocolConnectionBase {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProtocolV3Connection(ConnectionContext context)
            : base(context) {
        }

        public override ProtocolVersion Version {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return ProtocolVersion.Ver30;
            }
        }

        /// <summary>
        /// Parses and describes the request's command under a prefixed statement name, then syncs
        /// and waits for ReadyForQuery so the parameter and row descriptions are stored on the
        /// request before state becomes Prepared.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ExecutePrepared(ExecuteRequest request)
        {
            ChangeState(ProtocolState.Preparing, request);
            string statementName;
            try
            {
                // A request name "7" becomes server statement "PRSTMT7"; the same mapping is used
                // when binding and closing, so every step refers to one server-side statement.
                statementName = GetStatementName(request.GetStatementName());
                WriteParseAndDescribe(statementName, request.GetCommandText());
                // With complete set to true, Sync blocks until ReadyForQuery arrives, so any parse
                // error is raised here and caught below.
                Sync(true);
            }
            catch (Exception)
            {
                // Attempts cleanup of the half-created statement while swallowing its own failure,
                // so the caller still sees the original exception from the rethrow.
                try
                {
                    DeallocateStatement(request);
                }
                catch
                {
                }
                throw;
            }
            // Reached only if parse, describe and sync all succeeded; the null request clears the
            // request tied to the state.
            ChangeState(ProtocolState.Prepared, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CloseStatement(ExecuteRequest request)
        {
            try
            {
                // Closing is skipped when UsesLegacyProtocol() is true. Any failure is ignored so closing
                // never throws.
                if (!UsesLegacyProtocol())
                {
                    DeallocateStatement(request);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fetches the next batch from the unnamed portal left open by BindAndExecute when it did
        /// not fetch all rows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ExecuteFetch(ExecuteRequest request)
        {
            ChangeState(ProtocolState.Executing, request);
            // A fetch size of 0 is replaced by 100 here, so this path never asks for all remaining
            // rows in one Execute.
            int fetchSize = request.GetFetchSize();
            if (fetchSize == 0)
            {
                fetchSize = 100;
            }

            // Always the empty name, so this continues the single unnamed portal that WriteBind
            // created.
            string portalName = GetPortalName(request.GetStatementName());

            WriteExecute(portalName, fetchSize);
            // Flush instead of Sync keeps the portal alive; WaitForReady(false) reads replies
            // until a handler stops it, for example at PortalSuspended or CommandComplete.
            SendFlush();
            // Still Suspended or Executing means more rows may follow and the portal must stay
            // open; any other state means the command finished and the transaction block is closed
            // below.
            if ((State() != ProtocolState.Suspended) && (State() != ProtocolState.Executing))
            {
                CurrentRequest().SetHasMoreRows(false);
                // DeallocateStatement already sends Sync, so returning here avoids a second Sync.
                if (request.GetAutoUnprepare())
                {
                    DeallocateStatement(request);
                    return;
                }
                Sync(true);
            }
        }

        /// <summary>
        /// Binds the parameter values to the prepared statement and executes the unnamed portal,
        /// either draining every row with a final Sync or leaving the portal suspended for later
        /// ExecuteFetch calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void BindAndExecute(ExecuteRequest request)
        {
            ChangeState(ProtocolState.Executing, request);
            int fetchSize = request.GetFetchSize();
            byte[][] portals = request.GetParameterValues();
            // The 100-row default applies only when GetFetchAll() is false. Otherwise a size of 0
            // is sent as is, asking for every row.
            if (!request.GetFetchAll() && (fetchSize == 0))
            {
                fetchSize = 100;
            }

            // Parameter and result format codes come from the descriptions that ExecutePrepared
            // stored on the current request, so the request must be prepared first.
            WriteBind(request, portals);

            WriteExecute("", fetchSize);
            // In fetch-all mode the closing Sync, or the one inside DeallocateStatement, ends the
            // transaction block and waits until all rows and ReadyForQuery are read.
            if (request.GetFetchAll())
            {
                if (request.GetAutoUnprepare())
                {
                    DeallocateStatement(request);
                    return;
                }
                Sync(true);
                return;
            }
            // Only a Flush is sent, so the portal survives; the handlers stop reading at
            // PortalSuspended or CommandComplete.
            SendFlush();
            SetCurrentRequest(request);
            // A command that completed with no rows has nothing left to fetch, so an
            // auto-unprepare request releases its statement right away.
            if ((request.GetIsCompleted() && (request.GetRowCount() == 0)) && request.GetAutoUnprepare())
            {
                DeallocateStatement(request);
            }
        }
       
        
        /// <summary>
        /// Wraps Sync so callers can choose between an exception and a false return when the sync
        /// or the wait for ReadyForQuery fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool TrySync(bool complete, bool throwOnError)
        {
            try
            {
                Sync(complete);
                return true;
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Tries to bring the session back to ReadyForQuery; if even that fails, the owner's
        /// internals are closed, because the stream state can no longer be trusted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CloseSilently()
        {
            try
            {
                Sync(true);
            }
            catch
            {
                if (Owner != null)
                {
                    Owner.CloseInternals();
                }
            }
        }

        /// <summary>
        /// Sends a Sync message, which ends the current extended-query sequence; when complete is
        /// true it also reads replies until ReadyForQuery.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Sync(bool complete)
        {
            // The message is written to the buffer first and sent by Flush; skipping Flush would
            // leave the server waiting for it.
            WriteSyncMessage();
            Flush();
            if (complete)
            {
                WaitForReady(false);
            }
        }

        /// <summary>
        /// Releases the request's statement and every name queued in statementsToClose, then
        /// detaches the current request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ClearPendingStatements(ExecuteRequest request)
        {
            base.ClearPendingStatements(request);
            // Legacy-protocol sessions skip server-side closing here, in the same way as
            // CloseStatement.
            if (!UsesLegacyProtocol())
            {
                try
                {
                    DeallocateStatement(request);
                }
                catch
                {
                }
            }
            ArrayList pendingStatements;
            pendingStatements = statementsToClose;
            // The list is locked for the whole loop because statementsToClose is shared with other
            // code that queues names; each close is sent and synced before the next.
            System.Threading.Monitor.Enter(pendingStatements);
            try
            {
                foreach (string statementName in statementsToClose)
                {
                    try
                    {
                        // With GetKeepPrepared() set, no Close is sent, but the names are still
                        // dropped from the list below.
                        if (!request.GetKeepPrepared())
                        {
                            WriteCloseStatement(GetStatementName(statementName));
                            Sync(true);
                        }
                    }
                    catch
                    {
                    }
                }
                // The list is cleared even if some closes failed, because their exceptions are
                // swallowed one by one.
                statementsToClose.Clear();
            }
            finally { System.Threading.Monitor.Exit(pendingStatements); }
            SetCurrentRequest(null);
        }

        /// <summary>
        /// Ignores its argument and returns the unnamed portal, so a new Bind replaces any earlier
        /// portal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetPortalName(string name) {
            return "";
        }
        
        /// <summary>
        /// Sends a fast-path FunctionCall ('F') with every argument in binary format, then copies
        /// the result bytes into result at resultOffset and returns their count.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override int CallFunction(int functionId, byte[][] arguments, int[] offsets, int[] lengths, byte[] result, int resultOffset)
        {
            BeginMessage('F');
            GetTransport().WriteInt32(functionId);
            // One argument format code follows, and it is 1, so all arguments are sent as binary.
            GetTransport().WriteInt16(1);
            GetTransport().WriteInt16(1);
            GetTransport().WriteInt16((short)arguments.Length);
            int length;
            for (int i = 0; i < arguments.Length; i++)
            {
                // A null argument is sent as length -1, which the protocol reads as SQL NULL, and
                // no bytes follow.
                if (arguments[i] == null)
                {
                    GetTransport().WriteInt32(-1);
                    continue;
                }
                int offset = 0;
                length = arguments[i].Length;
                // offsets and lengths are optional parallel arrays; when given they pick a slice,
                // so argument i sends lengths[i] bytes starting at offsets[i].
                if (offsets != null)
                {
                    offset = offsets[i];
                }
                if (lengths != null)
                {
                    length = lengths[i];
                }
                GetTransport().WriteInt32(length);
                GetTransport().WriteBytes(arguments[i], offset, length);
            }
            // The result format code is 1, so the returned value arrives in binary.
            GetTransport().WriteInt16(1);
            EndMessage();
            SendFlush();
            // The first int32 of the reply is skipped and the next one gives the byte count of the
            // result that is read into the caller's buffer.
            GetTransport().ReadInt32();
            int resultLength = GetTransport().ReadInt32();
            GetTransport().ReadBytes(result, resultOffset, resultLength);
            // Reads on to ReadyForQuery so the connection is idle before the length is returned.
            WaitForReady(true);
            return resultLength;
        }

        /// <summary>
        /// Cleartext password reply: the password string is wrapped in a 'p' message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendPassword(string password) {
            BeginMessage('p');
            GetTransport().WriteString(password);
            EndMessage();
            Flush();
        }

        /// <summary>
        /// Crypt-based reply: the two salt characters are read from the server's request and passed
        /// to CredentialHelper.Crypt with the password.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendHashedPassword(string password) {
            byte[] salt = new byte[2];
            salt[0] = (byte)GetTransport().ReadChar();
            salt[1] = (byte)GetTransport().ReadChar();
            BeginMessage('p');
            GetTransport().WriteString(CredentialHelper.Crypt(System.Text.Encoding.ASCII.GetString(salt, 0, 2), password));
            EndMessage();
            Flush();
        }

        /// <summary>
        /// MD5 reply: the four salt bytes are read from the server's request and ComputeMd5Password
        /// builds the bytes that follow the 'p' type byte.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendEncryptedPassword(string user, string password) {
            byte[] salt = new byte[4];
            salt[0] = (byte)GetTransport().ReadChar();
            salt[1] = (byte)GetTransport().ReadChar();
            salt[2] = (byte)GetTransport().ReadChar();
            salt[3] = (byte)GetTransport().ReadChar();
            byte[] encryptedPassword = ComputeMd5Password(user, password, salt);
            // BeginMessage/EndMessage are not used here, so the bytes from ComputeMd5Password are
            // written after the type byte exactly as returned.
            GetTransport().WriteChar('p');
            GetTransport().WriteBytes(encryptedPassword);
            Flush();
        }

        /// <summary>
        /// Sends opaque authentication bytes in a 'p' message without altering them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendAuthData(byte[] data) {
            BeginMessage('p');
            GetTransport().WriteBytes(data);
            EndMessage();
            Flush();
        }

        /// <summary>
        /// Client side of a SCRAM-SHA-256 exchange: sends the client-first message, reads the
        /// server-first reply, sends a proof derived from the password, and checks the server's
        /// signature in the final reply.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void AuthenticateScram(string mechanism, string user, string password)
        {
            // The client nonce is 24 hex characters taken from a new Guid; this exact byte string
            // must be reused in authMessage below.
            byte[] clientFirstBare = System.Text.Encoding.ASCII.GetBytes("n=,r=" + Guid.NewGuid().ToString().Replace("-", "").Substring(1, 24));
            BeginMessage('p');
            GetTransport().WriteBytes(System.Text.Encoding.ASCII.GetBytes(mechanism));
            GetTransport().WriteBytes(new byte[4]);
            // The client-first message is written as the bytes " n,,", then the bare part, as one
            // body after the mechanism name and four zero bytes.
            GetTransport().WriteBytes(System.Text.Encoding.ASCII.GetBytes(" n,,"));
            GetTransport().WriteBytes(clientFirstBare);
            EndMessage();
            Flush();
            char messageType;
            // Zero bytes before the reply are skipped; an 'E' reply is turned into the server's
            // error.
            do
            {
                messageType = GetTransport().ReadChar();
                if (messageType == 'E')
                {
                    throw new PgSqlException(CreateError(messageType));
                }
            }
            while (messageType == '\0');
            // The length counts itself and the four-byte auth code, so length - 8 bytes of
            // server-first data remain; for example 92 gives 84.
            int length = ReadInt32();
            if (GetTransport().ReadInt32() != 11)
            {
                throw new PgSqlException(ErrorMessages.GetString("Unexpected_Auth_Method"));
            }
            byte[] serverFirst = GetTransport().ReadBytes(length - 8);
            string serverFirstText = GetTransport().Encoding.GetString(serverFirst);
            // Server-first must have at least three comma-separated fields, read as nonce, salt
            // and iteration count with their two-character prefixes cut off.
            if (serverFirstText.Split(',').Length < 3)
            {
                throw new PgSqlException(ErrorMessages.GetString("Unexpected_Server_Response"));
            }
            // For "r=xyz,s=AAAA,i=4096" this gives nonce "xyz", salt "AAAA" and iterations "4096".
            string serverNonce = serverFirstText.Split(',')[0].Substring(2);
            string salt = serverFirstText.Split(',')[1].Substring(2);
            string iterations = serverFirstText.Split(',')[2].Substring(2);
            if (((System.String.IsNullOrEmpty(serverNonce) || System.String.IsNullOrEmpty(salt)) || System.String.IsNullOrEmpty(iterations)))
            {
                throw new PgSqlException(ErrorMessages.GetString("Unexpected_Server_Response"));
            }
            byte[] nonceBytes = GetTransport().Encoding.GetBytes(serverNonce);
            byte[] saltedPassword;
            // SaltedPassword is 32 bytes of PBKDF2-HMAC-SHA256 over the password, the decoded salt
            // and the parsed iteration count; a non-numeric count makes Int32.Parse throw.
            saltedPassword = DeriveKey(32, GetTransport().Encoding.GetBytes(password), Convert.FromBase64String(salt), Int32.Parse(iterations));
            byte[] clientKey;
            // ClientKey = HMAC(SaltedPassword, "Client Key") and StoredKey = SHA256(ClientKey);
            // both are needed for the proof.
            using (System.Security.Cryptography.HMACSHA256 clientKeyHmac = new System.Security.Cryptography.HMACSHA256(saltedPassword))
            {
                clientKey = clientKeyHmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes("Client Key"));
            }
            byte[] storedKey;
            using (SHA256 sha256 = SHA256.Create())
            {
                storedKey = sha256.ComputeHash(clientKey);
            }
            byte[] separator = System.Text.Encoding.ASCII.GetBytes(",c=biws,r=");
            // authMessage = client-first-bare + ',' + server-first + ",c=biws,r=" + server nonce;
            // the offsets below are running sums of those part lengths, and the server must build
            // the same bytes for the proof to match.
            byte[] authMessage = new byte[clientFirstBare.Length + 1 + serverFirst.Length + separator.Length + nonceBytes.Length];
            clientFirstBare.CopyTo(authMessage, 0);
            authMessage[clientFirstBare.Length] = 44;
            serverFirst.CopyTo(authMessage, clientFirstBare.Length + 1);
            separator.CopyTo(authMessage, (clientFirstBare.Length + 1) + serverFirst.Length);
            nonceBytes.CopyTo(authMessage, ((clientFirstBare.Length + 1) + serverFirst.Length) + separator.Length);
            byte[] clientSignature;
            using (System.Security.Cryptography.HMACSHA256 signatureHmac = new System.Security.Cryptography.HMACSHA256(storedKey))
            {
                clientSignature = signatureHmac.ComputeHash(authMessage);
            }
            // ClientProof = ClientKey XOR ClientSignature, reusing the clientKey array; both are
            // 32-byte SHA-256 values.
            for (int i = 0; i < 32; i++)
            {
                clientKey[i] = (byte)(clientKey[i] ^ clientSignature[i]);
            }
            // The client-final message carries the same channel-binding text, the server nonce and
            // the base64 proof.
            BeginMessage('p');
            GetTransport().WriteBytes(System.Text.Encoding.ASCII.GetBytes("c=biws,r="));
            GetTransport().WriteBytes(nonceBytes);
            GetTransport().WriteBytes(System.Text.Encoding.ASCII.GetBytes(",p="));
            GetTransport().WriteBytes(GetTransport().Encoding.GetBytes(Convert.ToBase64String(clientKey)));
            EndMessage();
            Flush();
            // The final reply is read like the first one, with zero bytes skipped and 'E' raised
            // as an error.
            do
            {
                messageType = GetTransport().ReadChar();
                if (messageType == 'E')
                {
                    throw new PgSqlException(CreateError(messageType));
                }
            }
            while (messageType == '\0');
            length = ReadInt32();
            // Only auth code 12 is accepted for the final reply, as only code 11 was accepted for
            // the first one.
            if (GetTransport().ReadInt32() != 12)
            {
                throw new PgSqlException(ErrorMessages.GetString("Unexpected_Auth_Method"));
            }
            // ServerSignature = HMAC(HMAC(SaltedPassword, "Server Key"), authMessage); the reply
            // must equal "v=" plus its base64, or authentication fails even though the server
            // accepted the proof.
            byte[] serverFinal = GetTransport().ReadBytes(length - 8);
            byte[] serverKey;
            using (System.Security.Cryptography.HMACSHA256 serverKeyHmac = new System.Security.Cryptography.HMACSHA256(saltedPassword))
            {
                serverKey = serverKeyHmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes("Server Key"));
            }
            byte[] serverSignature;
            using (System.Security.Cryptography.HMACSHA256 serverSignatureHmac = new System.Security.Cryptography.HMACSHA256(serverKey))
            {
                serverSignature = serverSignatureHmac.ComputeHash(authMessage);
            }
            if (GetTransport().Encoding.GetString(serverFinal) != ("v=" + Convert.ToBase64String(serverSignature)))
            {
                throw new PgSqlException("Authentication failed.");
            }
        }

        /// <summary>
        /// PBKDF2 with HMAC-SHA256 keyed by the password: each output block is U1 XOR U2 XOR ...
        /// XOR Un, where U1 = HMAC(salt + block index) and each later U is the HMAC of the one
        /// before it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] DeriveKey(int keyLength, byte[] password, byte[] salt, int iterations)
        {
            using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(password))
            {
                // Hash length in bytes, rounded up when HashSize is not a multiple of 8; for
                // SHA-256 this is 32.
                int hashLength = hmac.HashSize / 8;

                if ((hmac.HashSize & 7) != 0)
                {
                    hashLength++;
                }

                // Block count is keyLength divided by hashLength, rounded up; keyLength 32 gives
                // one block and keyLength 40 gives two.
                int blockCount = keyLength / hashLength;
                if (keyLength > (0xFFFFFFFFL * hashLength) || keyLength < 0)
                {
                    throw new ArgumentOutOfRangeException("dklen");
                }
                if ((keyLength % hashLength) != 0)
                {
                    blockCount++;
                }
                // The block buffer holds the salt followed by a four-byte big-endian block index
                // starting at 1.
                byte[] block = new byte[salt.Length + 4];
                System.Buffer.BlockCopy(salt, 0, block, 0, salt.Length);
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    for (int i = 0; i < blockCount; i++)
                    {
                        // Block 1 writes bytes 00 00 00 01 after the salt, as PBKDF2 requires.
                        block[salt.Length] = (byte)((((i + 1) >> 24) & 0xFF));
                        block[salt.Length + 1] = (byte)((((i + 1) >> 16) & 0xFF));
                        block[salt.Length + 2] = (byte)((((i + 1) >> 8) & 0xFF));
                        block[salt.Length + 3] = (byte)(((i + 1) & 0xFF));
                        byte[] hash = hmac.ComputeHash(block);
                        System.Array.Clear(block, salt.Length, 4);
                        // accumulated starts as U1; each hmac.ComputeHash returns a new array, so
                        // later U values are XORed into it without replacing it.
                        byte[] accumulated = hash;

                        // With iterations = 1 the loop does not run and the block is just U1.
                        for (int iteration = 1; iteration < iterations; iteration++)
                        {
                            hash = hmac.ComputeHash(hash);
                            for (int j = 0; j < accumulated.Length; j++)
                            {
                                accumulated[j] = (byte)(accumulated[j] ^ hash[j]);
                            }
                        }
                        // The finished block is copied into the stream before both arrays are
                        // zeroed.
                        stream.Write(accumulated, 0, accumulated.Length);
                        System.Array.Clear(hash, 0, hash.Length);
                        System.Array.Clear(accumulated, 0, accumulated.Length);
                    }
                   
                    // The first keyLength bytes of the concatenated blocks form the key; any extra
                    // bytes of the last block are dropped.
                    byte[] key = new byte[keyLength];
                    stream.Position = 0;
                    stream.Read(key, 0, keyLength);
                    
                    // The stream contents are overwritten with zeros and the block buffer cleared
                    // before returning, so intermediate values do not stay in memory buffers.
                    stream.Position = 0;
                    for (long remaining = stream.Length; remaining > 0; remaining--)
                    {
                        stream.WriteByte(0);
                    }
                    System.Array.Clear(block, 0, block.Length);
                    return key;
                }
            }
        }

        /// <summary>
        /// Writes the one-byte message type and then opens a framed body on the transport, so the
        /// type byte is outside that body; EndMessage closes it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void BeginMessage(char messageType) {
            GetTransport().WriteChar(messageType);
            GetTransport().BeginMessage();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void EndMessage() {
            GetTransport().EndMessage();
        }

        /// <summary>
        /// The startup message has no type byte: a version code, then "user"/"database" name–value
        /// string pairs, then a zero byte that ends the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendStartupMessage(string database, string user) {
            GetTransport().BeginMessage();
            GetTransport().WriteInt32(196608);
            GetTransport().WriteString("user");
            GetTransport().WriteString(user);
            GetTransport().WriteString("database");
            GetTransport().WriteString(database);
            GetTransport().WriteChar('\0');
            GetTransport().EndMessage();
            Flush();
        }

        /// <summary>
        /// Handles the v3-specific backend messages and hands the rest to the base; a false return
        /// is used to stop the current reading loop.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool HandleMessageType(char messageType, bool handleData, bool raiseErrors) {
            switch (messageType)
            {
                // Once a command completes outside the GetFetchAll mode, the request is marked
                // Completed and false stops further reading for this call.
                case 'C':
                    bool result = base.HandleMessageType(messageType, handleData, raiseErrors);
                    if (UsesLegacyProtocol())
                    {
                        return result;
                    }
                    if ((CurrentRequest() != null) && (!((CurrentRequest().GetFetchAll()))))
                    {
                        ChangeState(ProtocolState.Completed, CurrentRequest());
                        return false;
                    }
                    return result;
                case 's':
                    // On PortalSuspended in v3, reading stops after the base handles it, leaving
                    // the portal open for the next ExecuteFetch.
                    if (UsesLegacyProtocol())
                    {
                        return base.HandleMessageType(messageType, handleData, raiseErrors);
                    }
                    base.HandleMessageType(messageType, handleData, raiseErrors);
                    return false;

                // For these messages only the length word is consumed here; the base reads what
                // follows.
                case 'I':
                case 'K':
                case 'S':
                    GetTransport().ReadInt32();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                // ReadyForQuery: the length and the transaction-status byte are consumed before
                // the base is called.
                case 'Z':
                    GetTransport().ReadInt32();
                    GetTransport().ReadChar();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                // ParameterDescription is parsed into the current request, and reading continues.
                case 't':
                    ReadParameterDescription();
                    return true;

                // CopyInResponse: the header is consumed here, and the base then handles the
                // message type.
                case 'G':
                    ReadCopyInResponse();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                // ParseComplete, BindComplete and CloseComplete have no body beyond the length, so
                // only that is consumed and reading continues.
                case '2':
                    GetTransport().ReadInt32();
                    return true;

                case '3':
                    GetTransport().ReadInt32();
                    return true;

                case '1':
                    GetTransport().ReadInt32();
                    return true;

                default:
                    return base.HandleMessageType(messageType, handleData, raiseErrors);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override int ReadInt32() {
            return GetTransport().ReadInt32();
        }

        /// <summary>
        /// Consumes the length, then passes one int32 and two strings, in that order, to
        /// Owner.RaiseNotification.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void ReadNotification() {
            ReadInt32();
            int severity = GetTransport().ReadInt32();
            string message = GetTransport().ReadString();
            string text = GetTransport().ReadString();
            Owner.RaiseNotification(severity, message, text);
        }

        /// <summary>
        /// Reads one DataRow into the current request, either as raw bytes or as one list entry per
        /// column; returns true when a row was stored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool ReadDataRow(bool readAll) {
            // The length counts itself (4 bytes) and the column count (2 bytes), so num is the
            // size of the column data; a length of 26 leaves 20 bytes.
            int num = ReadInt32() - 6;
            GetTransport().ReadInt16();
            // When GetSkipRows() is true, only the field count is recorded and the row is not
            // stored.
            if (CurrentRequest().GetSkipRows())
            {
                packetsLeft = CurrentRequest().FieldCount;
                return false;
            }
            // Raw mode reads the whole column block in one call and hands it to AddRawRow with the
            // field count and the rows list.
            if (CurrentRequest().GetRawMode())
            {
                byte[] rowData = GetTransport().ReadBytes(num);
                CurrentRequest().AddRawRow(rowData, CurrentRequest().FieldCount, CurrentRequest().GetRows());
            }
            else
            {
                for (int i = 0; i < CurrentRequest().FieldCount; i++)
                {
                    int val = GetTransport().ReadInt32();
                    byte[] array = null;
                    // A column length of -1 is SQL NULL and is stored as a null entry, so every
                    // row adds exactly FieldCount entries.
                    if (val == -1)
                    {
                        CurrentRequest().GetRows().Add(array);
                        continue;
                    }
                    array = GetTransport().ReadBytes(val);
                    CurrentRequest().GetRows().Add(array);
                }
            }
            return true;
        }

        /// <summary>
        /// Parses RowDescription into FieldDescriptor entries on the current request and resets its
        /// rows list and null mask.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void ReadRowDescription() {
            int a = ReadInt32();
            // With no current request the body is skipped by its length (read into a discarded
            // buffer) so the stream stays aligned.
            if (CurrentRequest() == null)
            {
                GetTransport().ReadBytes(a);
                return;
            }
            CurrentRequest().FieldCount = GetTransport().ReadInt16();
            CurrentRequest().SetFields(new FieldDescriptor[CurrentRequest().FieldCount]);
            // One null-mask bit per field, rounded up to whole bytes: 10 fields give (10 + 7) / 8
            // = 2 bytes.
            CurrentRequest().SetNullMask(new byte[(CurrentRequest().FieldCount + 7) / 8]);
            CurrentRequest().SetRows(new System.Collections.ArrayList());
            int unnamedColumnIndex = 0;
            for (int i = 0; i < CurrentRequest().FieldCount; i++)
            {
                FieldDescriptor descriptor = new FieldDescriptor();
                descriptor.Name = GetTransport().ReadString();
                // Columns the server names "?column?" get a running index so names stay distinct:
                // the first becomes "?column0?", the second "?column1?".
                if (descriptor.Name == "?column?")
                {
                    descriptor.Name = string.Format("?column{0}?", unnamedColumnIndex++);
                }
                descriptor.TableOid = GetTransport().ReadInt32();
                descriptor.ColumnNumber = GetTransport().ReadInt16();
                descriptor.TypeOid = GetTransport().ReadInt32();
                descriptor.TypeSize = GetTransport().ReadInt16();
                descriptor.TypeModifier = GetTransport().ReadInt32();
                descriptor.FormatCode = GetTransport().ReadInt16();
                // Columns whose type OID matches the owner's geometry or geography OID get a fixed
                // DbType instead of the TypeMapper lookup.
                if (Owner != null && (Owner.GetGeometryOid() == descriptor.TypeOid || Owner.GetGeographyOid() == descriptor.TypeOid))
                {
                    descriptor.DbType = 17;
                }
                else
                {
                    descriptor.DbType = (int)TypeMapper.GetDbType(descriptor.TypeOid, true);
                }
                // Unless server formats are requested, the format the client will ask for in Bind
                // is derived from the type: 0 (text) for text types, 1 (binary) otherwise.
                if (!UsesLegacyProtocol() && !Owner.GetUseServerFormats())
                {
                    descriptor.FormatCode = (short)(TypeMapper.IsTextType(descriptor.DbType) ? 0 : 1);
                }
                CurrentRequest().GetFields()[i] = descriptor;
            }
        }

        /// <summary>
        /// Simple-query path: the whole command text goes out in one 'Q' message, and replies are
        /// read later by the base.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendQuery(ExecuteRequest request)
        {
            ChangeState(ProtocolState.Executing, request);
            BeginMessage('Q');
            GetTransport().WriteString(request.GetCommandText());
            EndMessage();
            Flush();
        }

        /// <summary>
        /// Builds a PgSqlError from an ErrorResponse: field entries are read until a zero type
        /// byte, and unknown field codes are read and ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override PgSqlError CreateError(char messageType)
        {
            string text = string.Empty;
            string severity = PgSqlLocalization.ServerMessageSeverityError;
            // When the first int32 equals this constant, the message is treated as plain text:
            // "FATA" is prepended to the rest and the result split at its first colon, so "AB: c:
            // d" gives severity "AB" and text "c: d".
            if (ReadInt32() == 1178686529)
            {
                string[] array = ("FATA" + GetTransport().ReadString()).Split(new char[]
				{
					':'
				}, 2);
                if (array.Length == 2)
                {
                    severity = array[0].Trim();
                    text = array[1].Trim();
                }
                else
                {
                    text = array[0].Trim();
                }
                return new PgSqlError(severity, text);
            }
            // Fields the server omits keep empty strings or zero.
            string sqlstate = string.Empty;
            string detail = string.Empty;
            string hint = string.Empty;
            int position = 0;
            string where = string.Empty;
            string file = string.Empty;
            int line = 0;
            string routine = string.Empty;
            string internalPosition = string.Empty;
            string internalQuery = string.Empty;
            string schemaName = string.Empty;
            string tableName = string.Empty;
            string columnName = string.Empty;
            string dataTypeName = string.Empty;
            string constraintName = string.Empty;
            while (true)
            {
                messageType = GetTransport().ReadChar();
                if (messageType == '\0')
                {
                    break;
                }
                string value = GetTransport().ReadString();
                switch (messageType)
                {
                    case 'S':
                        severity = value;
                        break;
                    case 'C':
                        sqlstate = value;
                        break;
                    case 'M':
                        text = value;
                        break;
                    case 'D':
                        detail = value;
                        break;
                    case 'H':
                        hint = value;
                        break;
                    // Position and line arrive as decimal strings and are parsed; a non-numeric
                    // value makes int.Parse throw.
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
                    case 'c':
                        columnName = value;
                        break;
                    case 'd':
                        dataTypeName = value;
                        break;
                    case 'n':
                        constraintName = value;
                        break;
                }
            }
            // When the request's GetAdjustErrorPosition flag is set, server positions are moved back by 15 to
            // point into the caller's command text. Positions below 15 are left unchanged so they
            // never go negative.
            if (CurrentRequest() != null && CurrentRequest().GetAdjustErrorPosition() && position >= 15)
            {
                position -= 15;
            }
            return new PgSqlError(severity, sqlstate, text, detail, hint, position, where, file, line, routine, internalPosition, internalQuery, schemaName, tableName, columnName, dataTypeName, constraintName, (CurrentRequest() != null) ? CurrentRequest().GetCommandText() : string.Empty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override int ReadBackendPid() {
            return GetTransport().ReadInt32();
        }

        /// <summary>
        /// Sends Flush instead of Sync: the server sends pending replies without closing the
        /// transaction block, and WaitForReady(false) reads them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendFlush()
        {
            WriteFlushMessage();
            Flush();
            WaitForReady(false);
        }

        /// <summary>
        /// Closes the request's server statement and syncs; the name is then cleared, so a later
        /// call on the same request does nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeallocateStatement(ExecuteRequest request)
        {
            if (!string.IsNullOrEmpty(request.GetStatementName()))
            {
                WriteCloseStatement(GetStatementName(request.GetStatementName()));
                Sync(true);
                request.SetStatementName(string.Empty);
            }
        }

        /// <summary>
        /// Writes a format-code list: when no descriptor asks for text (including a null or empty
        /// array), a single code 1 is sent, meaning binary for every column; otherwise one code per
        /// descriptor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteFormatCodes(FieldDescriptor[] descriptors)
        {
            bool allBinary = true;
            if (descriptors != null)
            {
                for (int i = 0; i < descriptors.Length; i++)
                {
                    if (descriptors[i].FormatCode == 0)
                    {
                        allBinary = false;
                        break;
                    }
                }
            }

            // Count 1 followed by code 1 tells the server to apply binary to all columns.
            if (allBinary)
            {
                GetTransport().WriteInt16(1);
                GetTransport().WriteInt16(1);
                return;
            }
            if (descriptors == null)
            {
                throw new PgSqlException("Error: SendFormatCodes");
            }
            GetTransport().WriteInt16((short)descriptors.Length);
            for (int i = 0; i < descriptors.Length; i++)
            {
                GetTransport().WriteInt16(descriptors[i].FormatCode);
            }
        }

        /// <summary>
        /// Consumes a CopyInResponse body: length, overall format byte, column count and one int16
        /// per column; the values are read and not kept.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadCopyInResponse()
        {
            ReadInt32();
            GetTransport().ReadChar();
            int num = GetTransport().ReadInt16();
            short[] array = new short[num];
            for (int i = 0; i < num; i++)
            {
                array[i] = GetTransport().ReadInt16();
            }
        }

        /// <summary>
        /// Parses ParameterDescription into parameter descriptors on the current request, choosing
        /// each parameter's format with the same rules as ReadRowDescription.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadParameterDescription()
        {
            int num = ReadInt32();
            // With no current request the body is skipped by its length to keep the stream
            // aligned.
            if (CurrentRequest() == null)
            {
                GetTransport().ReadBytes(num);
                return;
            }
            CurrentRequest().SetParameterCount(GetTransport().ReadInt16());
            CurrentRequest().SetParameterFields(new FieldDescriptor[CurrentRequest().GetParameterCount()]);
            for (int i = 0; i < CurrentRequest().GetParameterCount(); i++)
            {
                CurrentRequest().GetParameterFields()[i] = new FieldDescriptor();
                int num2 = GetTransport().ReadInt32();
                if (Owner != null && (Owner.GetGeometryOid() == num2 || Owner.GetGeographyOid() == num2))
                {
                    CurrentRequest().GetParameterFields()[i].DbType = 17;
                }
                else
                {
                    CurrentRequest().GetParameterFields()[i].DbType = (int)TypeMapper.GetDbType(num2, true);
                }
                // Unlike ReadRowDescription, this step does not check GetUseServerFormats.
                if (!UsesLegacyProtocol())
                {
                    CurrentRequest().GetParameterFields()[i].FormatCode = (short)(TypeMapper.IsTextType(CurrentRequest().GetParameterFields()[i].DbType) ? 0 : 1);
                }
            }
        }

        /// <summary>
        /// Adds a fixed prefix to the request's name: "" gives "PRSTMT" and "3" gives "PRSTMT3".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetStatementName(string name) {
            return "PRSTMT" + name;
        }

        /// <summary>
        /// Flush message: type 'H' and length 4, which counts only the length word itself because
        /// the body is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteFlushMessage()
        {
            GetTransport().WriteChar('H');
            GetTransport().WriteInt32(4);
        }

        /// <summary>
        /// Sync message: type 'S' and length 4, with no body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteSyncMessage()
        {
            GetTransport().WriteChar('S');
            GetTransport().WriteInt32(4);
        }

        /// <summary>
        /// Close message; the 'S' that follows the type selects a prepared statement rather than a
        /// portal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteCloseStatement(string statementName) {
            BeginMessage('C');
            GetTransport().WriteChar('S');
            GetTransport().WriteString(statementName);
            EndMessage();
        }

        /// <summary>
        /// Writes Parse and Describe together without sending them; the caller's Sync pushes both,
        /// and the replies fill parameter and row descriptions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteParseAndDescribe(string statementName, string commandText) {
            BeginMessage('P');
            GetTransport().WriteString(statementName);
            GetTransport().WriteString(commandText);
            // Zero parameter type OIDs are given, so the server infers every parameter type; the
            // actual types come back in ParameterDescription.
            GetTransport().WriteInt16(0);
            EndMessage();
            BeginMessage('D');
            GetTransport().WriteChar('S');
            GetTransport().WriteString(statementName);
            EndMessage();
        }

        /// <summary>
        /// Writes Bind: portal name, statement name, parameter formats, the values, then
        /// result-column formats taken from the current request's descriptions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteBind(ExecuteRequest request, byte[][] portals)
        {
            // A null value array is bound as zero parameters.
            int num = (portals != null) ? portals.Length : 0;
            BeginMessage('B');
            GetTransport().WriteString(GetPortalName(request.GetStatementName()));
            GetTransport().WriteString(GetStatementName(request.GetStatementName()));
            // Parameter format codes come from ParameterDescription, so they line up with the
            // values written below.
            WriteFormatCodes(CurrentRequest().GetParameterFields());
            GetTransport().WriteInt16((short)num);
            for (int i = 0; i < num; i++)
            {
                byte[] array = portals[i];
                if (array != null)
                {
                    GetTransport().WriteInt32(array.Length);
                    GetTransport().WriteBytes(array);
                    continue;
                }
                // A null value is written as length -1, which the server reads as SQL NULL.
                GetTransport().WriteInt32(-1);
            }
            // Result format codes come from the row description, so DataRow columns arrive in the
            // formats ReadRowDescription chose.
            WriteFormatCodes(CurrentRequest().GetFields());
            EndMessage();
        }

        /// <summary>
        /// Execute message: a maxRows of 0 asks for all rows, and a positive value makes the server
        /// suspend the portal after that many.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteExecute(string portalName, int maxRows) {
            BeginMessage('E');
            GetTransport().WriteString(portalName);
            GetTransport().WriteInt32(maxRows);
            EndMessage();
        }
    }
}
