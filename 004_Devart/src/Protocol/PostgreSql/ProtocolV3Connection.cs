using System;
using System.Collections;
using System.Security.Cryptography;
using Devart.Data.PostgreSql;

namespace Protocol.PostgreSql {
    /// <summary>
    /// Protocol 3.0 messages: a one-byte type, then a 4-byte big-endian length that counts itself.
    /// The startup message is the only one with no type byte.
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ExecutePrepared(ExecuteRequest request)
        {
            // The state is set before any bytes are written. Replies read inside Sync are then
            // matched to this request.
            dew6iYt1fu(ProtocolState.Preparing, request);
            string statementName;
            try
            {
                statementName = GetStatementName(request.Nu5KxcrLfG());
                // Parse and Describe(statement) go out together in one Sync, so the server's
                // parameter and row descriptions arrive before the statement is used.
                WriteParseAndDescribe(statementName, request.vVsUD4I3Xh());
                Sync(true);
            }
            catch (Exception)
            {
                // If prepare fails, the server-side statement is closed on a best-effort basis. A
                // failure while closing is swallowed so the original exception is the one
                // rethrown.
                try
                {
                    DeallocateStatement(request);
                }
                catch
                {
                }
                throw;
            }
            dew6iYt1fu(ProtocolState.Prepared, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CloseStatement(ExecuteRequest request)
        {
            try
            {
                // Closing is skipped when EbR60umspE() is true. Any failure is ignored so closing
                // never throws.
                if (!EbR60umspE())
                {
                    DeallocateStatement(request);
                }
            }
            catch
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ExecuteFetch(ExecuteRequest request)
        {
            dew6iYt1fu(ProtocolState.Executing, request);
            int fetchSize = request.FIMUQcgbJk();
            // A fetch size of 0 would mean "all rows" in Execute. Here it is replaced by a batch
            // of 100.
            if (fetchSize == 0)
            {
                fetchSize = 100;
            }

            string portalName = GetPortalName(request.Nu5KxcrLfG());

            // Flush is used instead of Sync so the unnamed portal stays open and later calls can
            // fetch the next batch. A Sync would end the implicit transaction and close the
            // portal.
            WriteExecute(portalName, fetchSize);
            SendFlush();
            // Any state other than Suspended or Executing means the portal is exhausted or
            // finished. Only then is the cycle ended, with Sync or by deallocating the statement.
            if ((FlG6Nmq3UY() != ProtocolState.Suspended) && (FlG6Nmq3UY() != ProtocolState.Executing))
            {
                uaW6wJUcl5().voxKDVM7B2(false);
                if (request.wHbUcIsKUK())
                {
                    DeallocateStatement(request);
                    return;
                }
                Sync(true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void mVFUeamTRmd(ExecuteRequest request)
        {
            dew6iYt1fu(ProtocolState.Executing, request);
            int fetchSize = request.FIMUQcgbJk();
            byte[][] portals = request.xAKUi8qShr();
            // The 100-row default applies only when sSFUaFGVhL() is false. Otherwise a size of 0
            // is sent as is, asking for every row.
            if (!request.sSFUaFGVhL() && (fetchSize == 0))
            {
                fetchSize = 100;
            }

            WriteBind(request, portals);

            WriteExecute("", fetchSize);
            // In this mode the result is not fetched in batches, so the exchange is closed right
            // away. Deallocating the statement also sends a Sync.
            if (request.sSFUaFGVhL())
            {
                if (request.wHbUcIsKUK())
                {
                    DeallocateStatement(request);
                    return;
                }
                Sync(true);
                return;
            }
            SendFlush();
            VEC6aYnk1u(request);
            // The statement is released only after a completed run that returned no rows, and only
            // when the request asks for it.
            if ((request.xS6Um3LsoP() && (request.PkuKHhWDQI() == 0)) && request.wHbUcIsKUK())
            {
                DeallocateStatement(request);
            }
        }
       
        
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
                // Errors are swallowed only when throwOnError is false. Callers then see false
                // instead of an exception.
                if (throwOnError)
                {
                    throw;
                }
                return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CloseSilently()
        {
            try
            {
                Sync(true);
            }
            catch
            {
                // A failed Sync leaves the stream in an unknown state, so the owner is told to
                // give up the connection.
                if (Owner != null)
                {
                    Owner.vmg9c7JFH2();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Sync(bool complete)
        {
            // Sync ends the extended-query cycle. The server answers with ReadyForQuery, which the
            // complete=true path waits for.
            WriteSyncMessage();
            g6W6eZrh64();
            if (complete)
            {
                EyX6PvuLOT(false);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ClearPendingStatements(ExecuteRequest request)
        {
            base.ClearPendingStatements(request);
            // The request's own statement is released first. Then the shared list is cleared under
            // its lock so other threads never see it half emptied.
            if (!EbR60umspE())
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
            pendingStatements = eLrTyH621D;
            System.Threading.Monitor.Enter(pendingStatements);
            try
            {
                foreach (string statementName in eLrTyH621D)
                {
                    try
                    {
                        if (!request.EbYUMj0eBQ())
                        {
                            WriteCloseStatement(GetStatementName(statementName));
                            Sync(true);
                        }
                    }
                    catch
                    {
                    }
                }
                eLrTyH621D.Clear();
            }
            finally { System.Threading.Monitor.Exit(pendingStatements); }
            // Runs after the lock is released, so this call does not run while the list is held.
            VEC6aYnk1u(null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetPortalName(string name) {
            // Always the unnamed portal. A new Bind replaces it, so only one open cursor exists at
            // a time.
            return "";
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override int CallFunction(int functionId, byte[][] arguments, int[] offsets, int[] lengths, byte[] result, int resultOffset)
        {
            // FunctionCall: one format code of 1 makes every argument binary. The last int16 asks
            // for a binary result.
            BeginMessage('F');
            jlm6njHCLK().euW7D9aPfj(functionId);
            jlm6njHCLK().i8b7IeFIXN(1);
            jlm6njHCLK().i8b7IeFIXN(1);
            jlm6njHCLK().i8b7IeFIXN((short)arguments.Length);
            int length;
            for (int i = 0; i < arguments.Length; i++)
            {
                // A null argument is sent as length -1, the protocol's NULL.
                if (arguments[i] == null)
                {
                    jlm6njHCLK().euW7D9aPfj(-1);
                    continue;
                }
                int offset = 0;
                length = arguments[i].Length;
                // Offsets and lengths are optional and taken per index. When given, they select a
                // slice of each argument array.
                if (offsets != null)
                {
                    offset = offsets[i];
                }
                if (lengths != null)
                {
                    length = lengths[i];
                }
                jlm6njHCLK().euW7D9aPfj(length);
                jlm6njHCLK().eJR7lV84j3(arguments[i], offset, length);
            }
            jlm6njHCLK().i8b7IeFIXN(1);
            EndMessage();
            SendFlush();
            // The first Int32 read here is skipped. The next is the result length, and that many
            // bytes are copied into result at resultOffset.
            jlm6njHCLK().eYc77pqcJN();
            int resultLength = jlm6njHCLK().eYc77pqcJN();
            jlm6njHCLK().plB7PaMHfn(result, resultOffset, resultLength);
            // Reads on to ReadyForQuery before returning. The connection is then free for the next
            // request.
            EyX6PvuLOT(true);
            return resultLength;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendPassword(string password) {
            BeginMessage('p');
            jlm6njHCLK().Ggm7oo2ZgC(password);
            EndMessage();
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendHashedPassword(string password) {
            byte[] salt = new byte[2];
            // Crypt authentication carries a two-character salt, which is read straight from the
            // request.
            salt[0] = (byte)jlm6njHCLK().X7i7T8Agfk();
            salt[1] = (byte)jlm6njHCLK().X7i7T8Agfk();
            BeginMessage('p');
            jlm6njHCLK().Ggm7oo2ZgC(CredentialHelper.YDkvMKKgdK(System.Text.Encoding.ASCII.GetString(salt, 0, 2), password));
            EndMessage();
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendEncryptedPassword(string user, string password) {
            // MD5 authentication carries a 4-byte salt. This message is written raw, because the
            // encrypted bytes already include their own type and length framing.
            byte[] salt = new byte[4];
            salt[0] = (byte)jlm6njHCLK().X7i7T8Agfk();
            salt[1] = (byte)jlm6njHCLK().X7i7T8Agfk();
            salt[2] = (byte)jlm6njHCLK().X7i7T8Agfk();
            salt[3] = (byte)jlm6njHCLK().X7i7T8Agfk();
            byte[] encryptedPassword = geT6p87lED(user, password, salt);
            jlm6njHCLK().eni7gdWcUM('p');
            jlm6njHCLK().hqb78dT5eW(encryptedPassword);
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendAuthData(byte[] data) {
            BeginMessage('p');
            jlm6njHCLK().hqb78dT5eW(data);
            EndMessage();
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void AuthenticateScram(string mechanism, string user, string password)
        {
            // The nonce is 24 hex characters taken from a new GUID with dashes removed. The user
            // name is left empty ("n=") because the server takes it from the startup message.
            // clientFirstBare is kept so it can be repeated byte for byte in the AuthMessage
            // later.
            byte[] clientFirstBare = System.Text.Encoding.ASCII.GetBytes("n=,r=" + Guid.NewGuid().ToString().Replace("-", "").Substring(1, 24));
            BeginMessage('p');
            jlm6njHCLK().hqb78dT5eW(System.Text.Encoding.ASCII.GetBytes(mechanism));
            jlm6njHCLK().hqb78dT5eW(new byte[4]);
            // " n,," is the GS2 header for no channel binding. It goes before the
            // client-first-bare part, so the server sees the full client-first message.
            jlm6njHCLK().hqb78dT5eW(System.Text.Encoding.ASCII.GetBytes(" n,,"));
            jlm6njHCLK().hqb78dT5eW(clientFirstBare);
            EndMessage();
            g6W6eZrh64();
            char messageType;
            // Zero bytes before the next message type are skipped. An 'E' here means the server
            // rejected the SASL start, and it becomes a PgSqlException with the server's fields.
            do
            {
                messageType = jlm6njHCLK().X7i7T8Agfk();
                if (messageType == 'E')
                {
                    throw new PgSqlException(CreateError(messageType));
                }
            }
            while (messageType == '\0');
            // The length counts itself and the 4-byte auth code, so the SASL payload is length - 8
            // bytes. For example, a length of 92 gives an 84-byte server-first message.
            int length = ReadInt32();
            // Code 11 is SASLContinue. Any other code means the server did not follow the SCRAM
            // exchange.
            if (jlm6njHCLK().eYc77pqcJN() != 11)
            {
                throw new PgSqlException(ErrorMessages.u8HsGcfheSC("Unexpected_Auth_Method"));
            }
            byte[] serverFirst = jlm6njHCLK().NEO7HPp7IE(length - 8);
            string serverFirstText = jlm6njHCLK().Encoding.GetString(serverFirst);
            // The server-first message must have at least r=, s= and i= parts, in that order.
            // Substring(2) strips each two-character "x=" prefix. An empty nonce, salt or
            // iteration count is rejected.
            if (serverFirstText.Split(',').Length < 3)
            {
                throw new PgSqlException(ErrorMessages.u8HsGcfheSC("Unexpected_Server_Response"));
            }
            string serverNonce = serverFirstText.Split(',')[0].Substring(2);
            string salt = serverFirstText.Split(',')[1].Substring(2);
            string iterations = serverFirstText.Split(',')[2].Substring(2);
            if (((System.String.IsNullOrEmpty(serverNonce) || System.String.IsNullOrEmpty(salt)) || System.String.IsNullOrEmpty(iterations)))
            {
                throw new PgSqlException(ErrorMessages.u8HsGcfheSC("Unexpected_Server_Response"));
            }
            byte[] nonceBytes = jlm6njHCLK().Encoding.GetBytes(serverNonce);
            byte[] saltedPassword;
            // Runs PBKDF2-HMAC-SHA256 with the base64-decoded salt and the server's iteration
            // count. A count that is not an integer makes Int32.Parse throw before anything more
            // is sent.
            saltedPassword = DeriveKey(32, jlm6njHCLK().Encoding.GetBytes(password), Convert.FromBase64String(salt), Int32.Parse(iterations));
            byte[] clientKey;
            using (System.Security.Cryptography.HMACSHA256 clientKeyHmac = new System.Security.Cryptography.HMACSHA256(saltedPassword))
            {
                clientKey = clientKeyHmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes("Client Key"));
            }
            byte[] storedKey;
            using (SHA256 sha256 = SHA256.Create())
            {
                storedKey = sha256.ComputeHash(clientKey);
            }
            // AuthMessage = client-first-bare + "," + server-first + ",c=biws,r=" + server nonce.
            // Its bytes must match what the server builds exactly, or both signatures come out
            // different.
            byte[] separator = System.Text.Encoding.ASCII.GetBytes(",c=biws,r=");
            byte[] authMessage = new byte[clientFirstBare.Length + 1 + serverFirst.Length + separator.Length + nonceBytes.Length];
            clientFirstBare.CopyTo(authMessage, 0);
            // 44 is the ASCII comma between client-first-bare and server-first.
            authMessage[clientFirstBare.Length] = 44;
            serverFirst.CopyTo(authMessage, clientFirstBare.Length + 1);
            separator.CopyTo(authMessage, (clientFirstBare.Length + 1) + serverFirst.Length);
            nonceBytes.CopyTo(authMessage, ((clientFirstBare.Length + 1) + serverFirst.Length) + separator.Length);
            byte[] clientSignature;
            using (System.Security.Cryptography.HMACSHA256 signatureHmac = new System.Security.Cryptography.HMACSHA256(storedKey))
            {
                clientSignature = signatureHmac.ComputeHash(authMessage);
            }
            // The proof is ClientKey XOR ClientSignature. Both are 32-byte SHA-256 outputs, so the
            // loop runs over their full length. clientKey is changed in place and from here on
            // holds the proof.
            for (int i = 0; i < 32; i++)
            {
                clientKey[i] = (byte)(clientKey[i] ^ clientSignature[i]);
            }
            BeginMessage('p');
            // The client-final message repeats the channel-binding value and the server's full
            // nonce, then adds the base64 proof after ",p=".
            jlm6njHCLK().hqb78dT5eW(System.Text.Encoding.ASCII.GetBytes("c=biws,r="));
            jlm6njHCLK().hqb78dT5eW(nonceBytes);
            jlm6njHCLK().hqb78dT5eW(System.Text.Encoding.ASCII.GetBytes(",p="));
            jlm6njHCLK().hqb78dT5eW(jlm6njHCLK().Encoding.GetBytes(Convert.ToBase64String(clientKey)));
            EndMessage();
            g6W6eZrh64();
            do
            {
                messageType = jlm6njHCLK().X7i7T8Agfk();
                if (messageType == 'E')
                {
                    throw new PgSqlException(CreateError(messageType));
                }
            }
            while (messageType == '\0');
            length = ReadInt32();
            // Code 12 is SASLFinal. Its payload must be "v=" followed by the base64
            // ServerSignature. If it does not match, the server did not prove it knows the salted
            // password, and the login fails.
            if (jlm6njHCLK().eYc77pqcJN() != 12)
            {
                throw new PgSqlException(ErrorMessages.u8HsGcfheSC("Unexpected_Auth_Method"));
            }
            byte[] serverFinal = jlm6njHCLK().NEO7HPp7IE(length - 8);
            byte[] serverKey;
            // ServerKey comes from the same salted password as ClientKey, so the server's
            // signature can be checked here without another round trip.
            using (System.Security.Cryptography.HMACSHA256 serverKeyHmac = new System.Security.Cryptography.HMACSHA256(saltedPassword))
            {
                serverKey = serverKeyHmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes("Server Key"));
            }
            byte[] serverSignature;
            using (System.Security.Cryptography.HMACSHA256 serverSignatureHmac = new System.Security.Cryptography.HMACSHA256(serverKey))
            {
                serverSignature = serverSignatureHmac.ComputeHash(authMessage);
            }
            if (jlm6njHCLK().Encoding.GetString(serverFinal) != ("v=" + Convert.ToBase64String(serverSignature)))
            {
                throw new PgSqlException("Authentication failed.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] DeriveKey(int keyLength, byte[] password, byte[] salt, int iterations)
        {
            using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(password))
            {
                int hashLength = hmac.HashSize / 8;

                // Rounds the hash length up to whole bytes when HashSize is not a multiple of 8.
                // For SHA-256 (256 bits) this never adds a byte.
                if ((hmac.HashSize & 7) != 0)
                {
                    hashLength++;
                }

                int blockCount = keyLength / hashLength;
                // A key longer than (2^32 - 1) blocks cannot be numbered with a 4-byte block
                // index, and a negative length is meaningless. Both are rejected.
                if (keyLength > (0xFFFFFFFFL * hashLength) || keyLength < 0)
                {
                    throw new ArgumentOutOfRangeException("dklen");
                }
                // A partial last block still needs a whole HMAC. For example, keyLength 40 with
                // 32-byte hashes needs 2 blocks, and only 8 bytes of the second are used.
                if ((keyLength % hashLength) != 0)
                {
                    blockCount++;
                }
                byte[] block = new byte[salt.Length + 4];
                System.Buffer.BlockCopy(salt, 0, block, 0, salt.Length);
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    for (int i = 0; i < blockCount; i++)
                    {
                        // The block index is appended to the salt as a 1-based big-endian 32-bit
                        // integer. The first block uses 00 00 00 01.
                        block[salt.Length] = (byte)((((i + 1) >> 24) & 0xFF));
                        block[salt.Length + 1] = (byte)((((i + 1) >> 16) & 0xFF));
                        block[salt.Length + 2] = (byte)((((i + 1) >> 8) & 0xFF));
                        block[salt.Length + 3] = (byte)(((i + 1) & 0xFF));
                        byte[] hash = hmac.ComputeHash(block);
                        System.Array.Clear(block, salt.Length, 4);
                        byte[] accumulated = hash;

                        // An iteration count of 1 or less leaves just U1. The first HMAC always
                        // runs, so at least one round is always done.
                        for (int iteration = 1; iteration < iterations; iteration++)
                        {
                            hash = hmac.ComputeHash(hash);
                            for (int j = 0; j < accumulated.Length; j++)
                            {
                                accumulated[j] = (byte)(accumulated[j] ^ hash[j]);
                            }
                        }
                        stream.Write(accumulated, 0, accumulated.Length);
                        System.Array.Clear(hash, 0, hash.Length);
                        System.Array.Clear(accumulated, 0, accumulated.Length);
                    }
                   
                    byte[] key = new byte[keyLength];
                    stream.Position = 0;
                    stream.Read(key, 0, keyLength);
                    
                    // The buffered blocks are overwritten with zeros before the stream is
                    // disposed. This keeps intermediate key material from staying in the stream's
                    // buffer.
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void BeginMessage(char messageType) {
            jlm6njHCLK().eni7gdWcUM(messageType);
            jlm6njHCLK().gG47wL8Bv0();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void EndMessage() {
            jlm6njHCLK().yWA7aSx6sE();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void JxOUepaeTi5(string database, string user) {
            jlm6njHCLK().gG47wL8Bv0();
            // 196608 is 3 << 16, protocol major version 3, minor version 0.
            jlm6njHCLK().euW7D9aPfj(196608);
            jlm6njHCLK().Ggm7oo2ZgC("user");
            jlm6njHCLK().Ggm7oo2ZgC(user);
            jlm6njHCLK().Ggm7oo2ZgC("database");
            jlm6njHCLK().Ggm7oo2ZgC(database);
            // A zero byte ends the list of name/value parameters.
            jlm6njHCLK().eni7gdWcUM('\0');
            jlm6njHCLK().yWA7aSx6sE();
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool HandleMessageType(char messageType, bool handleData, bool raiseErrors) {
            switch (messageType)
            {
                // Once a command completes outside the sSFUaFGVhL mode, the request is marked
                // Completed and false stops further reading for this call.
                case 'C':
                    bool result = base.HandleMessageType(messageType, handleData, raiseErrors);
                    if (EbR60umspE())
                    {
                        return result;
                    }
                    if ((uaW6wJUcl5() != null) && (!((uaW6wJUcl5().sSFUaFGVhL()))))
                    {
                        dew6iYt1fu(ProtocolState.Completed, uaW6wJUcl5());
                        return false;
                    }
                    return result;
                // PortalSuspended: the row limit was reached and more rows are left. Returning
                // false pauses reading until the next Execute.
                case 's':
                    if (EbR60umspE())
                    {
                        return base.HandleMessageType(messageType, handleData, raiseErrors);
                    }
                    base.HandleMessageType(messageType, handleData, raiseErrors);
                    return false;

                case 'I':
                case 'K':
                case 'S':
                    // These messages start with a length that the base handler does not expect, so
                    // it is read here first.
                    jlm6njHCLK().eYc77pqcJN();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                case 'Z':
                    // ReadyForQuery has a length and a one-byte transaction status, and both are
                    // consumed here.
                    jlm6njHCLK().eYc77pqcJN();
                    jlm6njHCLK().X7i7T8Agfk();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                case 't':
                    ReadParameterDescription();
                    return true;

                case 'G':
                    ReadCopyInResponse();
                    return base.HandleMessageType(messageType, handleData, raiseErrors);

                // BindComplete, CloseComplete and ParseComplete carry only a length, so reading it
                // is enough.
                case '2':
                    jlm6njHCLK().eYc77pqcJN();
                    return true;

                case '3':
                    jlm6njHCLK().eYc77pqcJN();
                    return true;

                case '1':
                    jlm6njHCLK().eYc77pqcJN();
                    return true;

                default:
                    return base.HandleMessageType(messageType, handleData, raiseErrors);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override int ReadInt32() {
            return jlm6njHCLK().eYc77pqcJN();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void ReadNotification() {
            ReadInt32();
            int severity = jlm6njHCLK().eYc77pqcJN();
            string message = jlm6njHCLK().leL7KoUrjH();
            string text = jlm6njHCLK().leL7KoUrjH();
            Owner.ndm1q8LXCO(severity, message, text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool ReadDataRow(bool readAll) {
            // The length minus 6 (4 for the length, 2 for the column count) leaves the bytes of
            // the column values.
            int num = ReadInt32() - 6;
            jlm6njHCLK().AZx76qSROV();
            // When x0WURZwxdu() is true, only the field count is recorded and the row is not
            // stored.
            if (uaW6wJUcl5().x0WURZwxdu())
            {
                ua7T1L86VK = uaW6wJUcl5().FieldCount;
                return false;
            }
            if (uaW6wJUcl5().oNSUrXlmeD())
            {
                byte[] rowData = jlm6njHCLK().NEO7HPp7IE(num);
                uaW6wJUcl5().fjjUXPI0x4(rowData, uaW6wJUcl5().FieldCount, uaW6wJUcl5().BhDK1ZWpm7());
            }
            else
            {
                for (int i = 0; i < uaW6wJUcl5().FieldCount; i++)
                {
                    int val = jlm6njHCLK().eYc77pqcJN();
                    byte[] array = null;
                    // Length -1 marks a SQL NULL, which is stored as a null entry so column
                    // positions still line up.
                    if (val == -1)
                    {
                        uaW6wJUcl5().BhDK1ZWpm7().Add(array);
                        continue;
                    }
                    array = jlm6njHCLK().NEO7HPp7IE(val);
                    uaW6wJUcl5().BhDK1ZWpm7().Add(array);
                }
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void ReadRowDescription() {
            int a = ReadInt32();
            // Without a current request the description is skipped by its length, which keeps the
            // stream aligned.
            if (uaW6wJUcl5() == null)
            {
                jlm6njHCLK().NEO7HPp7IE(a);
                return;
            }
            uaW6wJUcl5().FieldCount = jlm6njHCLK().AZx76qSROV();
            uaW6wJUcl5().yVuUoYByPj(new FieldDescriptor[uaW6wJUcl5().FieldCount]);
            // One bit per field, rounded up to whole bytes. For example, 10 fields take 2 bytes.
            uaW6wJUcl5().sTcK6KZKAS(new byte[(uaW6wJUcl5().FieldCount + 7) / 8]);
            uaW6wJUcl5().Y7iKGHVgCI(new System.Collections.ArrayList());
            int unnamedColumnIndex = 0;
            for (int i = 0; i < uaW6wJUcl5().FieldCount; i++)
            {
                FieldDescriptor descriptor = new FieldDescriptor();
                descriptor.DWLTGwPKm1 = jlm6njHCLK().leL7KoUrjH();
                // Unnamed expressions all arrive as "?column?". They are numbered ?column0?,
                // ?column1? and so on so the names stay unique.
                if (descriptor.DWLTGwPKm1 == "?column?")
                {
                    descriptor.DWLTGwPKm1 = string.Format("?column{0}?", unnamedColumnIndex++);
                }
                descriptor.xTxTAgQlpb = jlm6njHCLK().eYc77pqcJN();
                descriptor.FOvT7dSdKZ = jlm6njHCLK().AZx76qSROV();
                descriptor.Br8TTv5eGE = jlm6njHCLK().eYc77pqcJN();
                descriptor.K1fTUoTKhe = jlm6njHCLK().AZx76qSROV();
                descriptor.UGgTKrJh8L = jlm6njHCLK().eYc77pqcJN();
                descriptor.Aj2TEadhQQ = jlm6njHCLK().AZx76qSROV();
                // Types matching either owner-supplied id are forced to type code 17 before the
                // general mapping runs.
                if (Owner != null && (Owner.vrWGGog2DX() == descriptor.Br8TTv5eGE || Owner.kE8G7Cm7sv() == descriptor.Br8TTv5eGE))
                {
                    descriptor.G1TT6odwlX = 17;
                }
                else
                {
                    descriptor.G1TT6odwlX = (int)TypeMapper.fYbT8FK7CC(descriptor.Br8TTv5eGE, true);
                }
                // The requested result format is replaced: 0 (text) when TypeMapper says the type
                // needs text, otherwise 1 (binary).
                if (!EbR60umspE() && !Owner.M3oGPAhtkS())
                {
                    descriptor.Aj2TEadhQQ = (short)(TypeMapper.mdJT3OyXO9(descriptor.G1TT6odwlX) ? 0 : 1);
                }
                uaW6wJUcl5().PvZUHaHHWW()[i] = descriptor;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void SendQuery(ExecuteRequest request)
        {
            dew6iYt1fu(ProtocolState.Executing, request);
            BeginMessage('Q');
            jlm6njHCLK().Ggm7oo2ZgC(request.vVsUD4I3Xh());
            EndMessage();
            g6W6eZrh64();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override PgSqlError CreateError(char messageType)
        {
            string text = string.Empty;
            string severity = PgSqlLocalization.ServerMessageSeverityError;
            // These four bytes are normally the message length. This value marks an old-style
            // error sent as plain text, whose first four characters were consumed as the length.
            // They are put back before the text is split into severity and message at the first
            // colon.
            if (ReadInt32() == 1178686529)
            {
                string[] array = ("FATA" + jlm6njHCLK().leL7KoUrjH()).Split(new char[]
				{
					':'
				}, 2);
                // Without a colon, the whole text becomes the message and the default error
                // severity is kept.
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
            // Each field is a one-byte code and a null-terminated string, and a zero code ends the
            // list. Unknown codes are still read, so the stream stays aligned, but they are
            // dropped.
            while (true)
            {
                messageType = jlm6njHCLK().X7i7T8Agfk();
                if (messageType == '\0')
                {
                    break;
                }
                string value = jlm6njHCLK().leL7KoUrjH();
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
                    case 'P':
                        // P and L hold decimal integers. A non-numeric value makes int.Parse throw
                        // while the error is being built.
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
            // When the request's qBYKUva5d2 flag is set, server positions are moved back by 15 to
            // point into the caller's command text. Positions below 15 are left unchanged so they
            // never go negative.
            if (uaW6wJUcl5() != null && uaW6wJUcl5().qBYKUva5d2() && position >= 15)
            {
                position -= 15;
            }
            return new PgSqlError(severity, sqlstate, text, detail, hint, position, where, file, line, routine, internalPosition, internalQuery, schemaName, tableName, columnName, dataTypeName, constraintName, (uaW6wJUcl5() != null) ? uaW6wJUcl5().vVsUD4I3Xh() : string.Empty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override int ReadBackendPid() {
            return jlm6njHCLK().eYc77pqcJN();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendFlush()
        {
            WriteFlushMessage();
            g6W6eZrh64();
            EyX6PvuLOT(false);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeallocateStatement(ExecuteRequest request)
        {
            // Does nothing when the request has no statement name. The name is cleared after the
            // close so the statement is never closed twice.
            if (!string.IsNullOrEmpty(request.Nu5KxcrLfG()))
            {
                WriteCloseStatement(GetStatementName(request.Nu5KxcrLfG()));
                Sync(true);
                request.VFIKskt8cA(string.Empty);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteFormatCodes(FieldDescriptor[] descriptors)
        {
            bool allBinary = true;
            if (descriptors != null)
            {
                for (int i = 0; i < descriptors.Length; i++)
                {
                    if (descriptors[i].Aj2TEadhQQ == 0)
                    {
                        allBinary = false;
                        break;
                    }
                }
            }

            // When every column is binary, one format code of 1 applies to all of them. This
            // covers an empty or null list too.
            if (allBinary)
            {
                jlm6njHCLK().i8b7IeFIXN(1);
                jlm6njHCLK().i8b7IeFIXN(1);
                return;
            }
            if (descriptors == null)
            {
                throw new PgSqlException("Error: SendFormatCodes");
            }
            jlm6njHCLK().i8b7IeFIXN((short)descriptors.Length);
            for (int i = 0; i < descriptors.Length; i++)
            {
                jlm6njHCLK().i8b7IeFIXN(descriptors[i].Aj2TEadhQQ);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadCopyInResponse()
        {
            // The CopyInResponse body is read and thrown away so the next message starts at the
            // right byte.
            ReadInt32();
            jlm6njHCLK().X7i7T8Agfk();
            int num = jlm6njHCLK().AZx76qSROV();
            short[] array = new short[num];
            for (int i = 0; i < num; i++)
            {
                array[i] = jlm6njHCLK().AZx76qSROV();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadParameterDescription()
        {
            int num = ReadInt32();
            if (uaW6wJUcl5() == null)
            {
                jlm6njHCLK().NEO7HPp7IE(num);
                return;
            }
            // Parameter types are kept per request and used by WriteBind to choose each
            // parameter's format code.
            uaW6wJUcl5().QwgK5iqTsA(jlm6njHCLK().AZx76qSROV());
            uaW6wJUcl5().G70Ky9JFgB(new FieldDescriptor[uaW6wJUcl5().oHZKObvnBw()]);
            for (int i = 0; i < uaW6wJUcl5().oHZKObvnBw(); i++)
            {
                uaW6wJUcl5().fsgKB3ecwd()[i] = new FieldDescriptor();
                int num2 = jlm6njHCLK().eYc77pqcJN();
                if (Owner != null && (Owner.vrWGGog2DX() == num2 || Owner.kE8G7Cm7sv() == num2))
                {
                    uaW6wJUcl5().fsgKB3ecwd()[i].G1TT6odwlX = 17;
                }
                else
                {
                    uaW6wJUcl5().fsgKB3ecwd()[i].G1TT6odwlX = (int)TypeMapper.fYbT8FK7CC(num2, true);
                }
                if (!EbR60umspE())
                {
                    uaW6wJUcl5().fsgKB3ecwd()[i].Aj2TEadhQQ = (short)(TypeMapper.mdJT3OyXO9(uaW6wJUcl5().fsgKB3ecwd()[i].G1TT6odwlX) ? 0 : 1);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetStatementName(string name) {
            // Adds the PRSTMT prefix, so the same name always maps to the same server-side
            // statement.
            return "PRSTMT" + name;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteFlushMessage()
        {
            // Flush and Sync have no body, so their length is always 4.
            jlm6njHCLK().eni7gdWcUM('H');
            jlm6njHCLK().euW7D9aPfj(4);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteSyncMessage()
        {
            jlm6njHCLK().eni7gdWcUM('S');
            jlm6njHCLK().euW7D9aPfj(4);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteCloseStatement(string statementName) {
            BeginMessage('C');
            jlm6njHCLK().eni7gdWcUM('S');
            jlm6njHCLK().Ggm7oo2ZgC(statementName);
            EndMessage();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteParseAndDescribe(string statementName, string commandText) {
            BeginMessage('P');
            jlm6njHCLK().Ggm7oo2ZgC(statementName);
            jlm6njHCLK().Ggm7oo2ZgC(commandText);
            // Zero parameter types leaves the server to infer every parameter type. Describe then
            // reports them.
            jlm6njHCLK().i8b7IeFIXN(0);
            EndMessage();
            BeginMessage('D');
            jlm6njHCLK().eni7gdWcUM('S');
            jlm6njHCLK().Ggm7oo2ZgC(statementName);
            EndMessage();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteBind(ExecuteRequest request, byte[][] portals)
        {
            int num = (portals != null) ? portals.Length : 0;
            BeginMessage('B');
            jlm6njHCLK().Ggm7oo2ZgC(GetPortalName(request.Nu5KxcrLfG()));
            jlm6njHCLK().Ggm7oo2ZgC(GetStatementName(request.Nu5KxcrLfG()));
            // Parameter format codes come before the values, and result format codes follow them,
            // as Bind requires.
            WriteFormatCodes(uaW6wJUcl5().fsgKB3ecwd());
            jlm6njHCLK().i8b7IeFIXN((short)num);
            for (int i = 0; i < num; i++)
            {
                byte[] array = portals[i];
                if (array != null)
                {
                    jlm6njHCLK().euW7D9aPfj(array.Length);
                    jlm6njHCLK().hqb78dT5eW(array);
                    continue;
                }
                // A null parameter value is sent as length -1, the protocol's NULL.
                jlm6njHCLK().euW7D9aPfj(-1);
            }
            WriteFormatCodes(uaW6wJUcl5().PvZUHaHHWW());
            EndMessage();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteExecute(string portalName, int maxRows) {
            BeginMessage('E');
            jlm6njHCLK().Ggm7oo2ZgC(portalName);
            // maxRows 0 means no limit. A positive value suspends the portal after that many rows.
            jlm6njHCLK().euW7D9aPfj(maxRows);
            EndMessage();
        }
    }
}
