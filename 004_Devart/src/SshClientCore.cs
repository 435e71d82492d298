using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Devart.Common;
using Devart.Cryptography.PKI;
using Devart.Security;

/// <summary>
/// SSH 2 message numbers (RFC 4250).
/// </summary>
internal enum PacketTypeSsh2 : byte
{
    Disconnect = 1,
    Ignore = 2,
    Unimplemented = 3,
    Debug = 4,
    ServiceRequest = 5,
    ServiceAccept = 6,
    KexInit = 20,
    NewKeys = 21,
    KexDhInit = 30,
    KexDhReply = 31,
    KexDhGexGroup = 31,
    KexDhGexInit = 32,
    KexDhGexReply = 33,
    KexDhGexRequest = 34,
    UserAuthRequest = 50,
    UserAuthFailure = 51,
    UserAuthSuccess = 52,
    UserAuthBanner = 53,
    UserAuthInfoRequest = 60,
    UserAuthInfoResponse = 61,
    GlobalRequest = 80,
    RequestSuccess = 81,
    RequestFailure = 82,
    ChannelOpen = 90,
    ChannelOpenConfirmation = 91,
    ChannelOpenFailure = 92,
    ChannelWindowAdjust = 93,
    ChannelData = 94,
    ChannelExtendedData = 95,
    ChannelEof = 96,
    ChannelClose = 97,
    ChannelRequest = 98,
    ChannelSuccess = 99,
    ChannelFailure = 100,
}

/// <summary>
/// The negotiated key exchange: the algorithm and the hash of the exchange.
/// </summary>
internal class KeyExchangeMethod
{
    public KeyExchangeAlgorithm Algorithm;

    public KeyExchangeMethod(KeyExchangeAlgorithm algorithm)
    {
        Algorithm = algorithm;
    }

    public static string GetName(KeyExchangeAlgorithm algorithm)
    {
        return algorithm.ToString().Replace('_', '-');
    }

    public bool IsGroupExchange
    {
        get { return Algorithm == KeyExchangeAlgorithm.diffie_hellman_group_exchange_sha1 || Algorithm == KeyExchangeAlgorithm.diffie_hellman_group_exchange_sha256; }
    }

    public HashAlgorithm CreateHash()
    {
        if (Algorithm == KeyExchangeAlgorithm.diffie_hellman_group_exchange_sha256 || Algorithm == KeyExchangeAlgorithm.diffie_hellman_group14_sha256)
            return SHA256.Create();
        return SHA1.Create();
    }

    /// <summary>The fixed group of the group1/group14 methods (RFC 2409 group 2, RFC 3526 group 14), generator 2.</summary>
    public BigNumber FixedPrime()
    {
        const string group1 = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";
        const string group14 = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";
        string hex = Algorithm == KeyExchangeAlgorithm.diffie_hellman_group1_sha1 ? group1 : group14;
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return new BigNumber(bytes);
    }
}

/// <summary>
/// Negotiated cipher and MAC of one direction of the connection.
/// </summary>
internal class SymmetricCipher
{
    public ICryptoTransform Transform;
    public int BlockSize;
    public Hmac Mac;
    public int MacSize;

    public SymmetricCipher(ICryptoTransform transform, int blockSize, Hmac mac, int macSize)
    {
        Transform = transform;
        BlockSize = blockSize;
        Mac = mac;
        MacSize = macSize;
    }
}

/// <summary>
/// Raised for SSH failures (protocol, negotiation, authentication).
/// </summary>
internal class CipherNotSupportedException : Exception
{
    public CipherNotSupportedException(string message) : base(message)
    {
    }
}

/// <summary>
/// Growable input buffer: bytes from Position to Count are unread.
/// </summary>
internal class PacketBuffer
{
    public byte[] Buffer = new byte[4096];
    public int Count;
    public int Position;

    /// <summary>Drops the bytes already read.</summary>
    public void Shrink()
    {
        if (Position == 0)
            return;
        System.Buffer.BlockCopy(Buffer, Position, Buffer, 0, Count - Position);
        Count -= Position;
        Position = 0;
    }

    /// <summary>Makes room for count more bytes after Count.</summary>
    public void MakeRoom(int count)
    {
        Shrink();
        if (Buffer.Length - Count < count)
        {
            byte[] bigger = new byte[Math.Max(Buffer.Length * 2, Count + count)];
            System.Buffer.BlockCopy(Buffer, 0, bigger, 0, Count);
            Buffer = bigger;
        }
    }
}

internal static class AesFactory
{
    public static SymmetricAlgorithm Create()
    {
        return Aes.Create();
    }
}

/// <summary>
/// Counter mode (RFC 4344) over the block cipher it is given.
/// </summary>
internal class CtrModeTransform : SymmetricAlgorithm
{
    private readonly SymmetricAlgorithm cipher;
    private readonly byte[] counter;

    public CtrModeTransform(SymmetricAlgorithm cipher, byte[] iv)
    {
        this.cipher = cipher;
        cipher.Mode = CipherMode.ECB;
        cipher.Padding = System.Security.Cryptography.PaddingMode.None;
        counter = (byte[])iv.Clone();
        BlockSizeValue = cipher.BlockSize;
        LegalBlockSizesValue = cipher.LegalBlockSizes;
        LegalKeySizesValue = cipher.LegalKeySizes;
    }

    public override byte[] Key
    {
        get { return cipher.Key; }
        set { cipher.Key = value; }
    }

    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
    {
        return new Transform(cipher.CreateEncryptor(rgbKey, new byte[cipher.BlockSize / 8]), rgbIV);
    }

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
    {
        return CreateEncryptor(rgbKey, rgbIV);
    }

    public override ICryptoTransform CreateEncryptor()
    {
        return CreateEncryptor(cipher.Key, counter);
    }

    public override ICryptoTransform CreateDecryptor()
    {
        return CreateEncryptor(cipher.Key, counter);
    }

    public override void GenerateIV()
    {
        throw new NotSupportedException();
    }

    public override void GenerateKey()
    {
        cipher.GenerateKey();
    }

    private class Transform : ICryptoTransform
    {
        private readonly ICryptoTransform block;
        private readonly byte[] counter;
        private readonly byte[] stream;
        private int used;

        public Transform(ICryptoTransform block, byte[] iv)
        {
            this.block = block;
            counter = (byte[])iv.Clone();
            stream = new byte[iv.Length];
            used = stream.Length;
        }

        public int InputBlockSize { get { return stream.Length; } }
        public int OutputBlockSize { get { return stream.Length; } }
        public bool CanTransformMultipleBlocks { get { return true; } }
        public bool CanReuseTransform { get { return false; } }

        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            for (int i = 0; i < count; i++)
            {
                if (used == stream.Length)
                {
                    block.TransformBlock(counter, 0, counter.Length, stream, 0);
                    for (int j = counter.Length - 1; j >= 0 && ++counter[j] == 0; j--)
                    {
                    }
                    used = 0;
                }
                output[outputOffset + i] = (byte)(input[inputOffset + i] ^ stream[used++]);
            }
            return count;
        }

        public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
        {
            byte[] result = new byte[count];
            TransformBlock(input, inputOffset, count, result, 0);
            return result;
        }

        public void Dispose()
        {
            block.Dispose();
        }
    }
}

/// <summary>
/// HMAC (RFC 2104) over the hash algorithm it is given.
/// </summary>
internal class KeyedHash : KeyedHashAlgorithm
{
    private readonly HashAlgorithm hash;
    private readonly byte[] inner = new byte[64];
    private readonly byte[] outer = new byte[64];
    private bool started;

    public KeyedHash(HashAlgorithm hash, byte[] key)
    {
        this.hash = hash;
        if (key.Length > 64)
            key = hash.ComputeHash(key);
        KeyValue = (byte[])key.Clone();
        for (int i = 0; i < 64; i++)
        {
            byte k = i < key.Length ? key[i] : (byte)0;
            inner[i] = (byte)(k ^ 0x36);
            outer[i] = (byte)(k ^ 0x5c);
        }
        HashSizeValue = hash.HashSize;
    }

    public override void Initialize()
    {
        hash.Initialize();
        started = false;
    }

    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        if (!started)
        {
            hash.TransformBlock(inner, 0, 64, null, 0);
            started = true;
        }
        hash.TransformBlock(array, ibStart, cbSize, null, 0);
    }

    protected override byte[] HashFinal()
    {
        if (!started)
            hash.TransformBlock(inner, 0, 64, null, 0);
        hash.TransformFinalBlock(new byte[0], 0, 0);
        byte[] innerHash = hash.Hash;
        hash.Initialize();
        hash.TransformBlock(outer, 0, 64, null, 0);
        hash.TransformFinalBlock(innerHash, 0, innerHash.Length);
        byte[] result = hash.Hash;
        hash.Initialize();
        started = false;
        return result;
    }
}

/// <summary>
/// Hmac over a BCL keyed hash; HashSize is in bytes.
/// </summary>
internal class HmacAdapter : Hmac
{
    private readonly KeyedHashAlgorithm hash;

    public HmacAdapter(KeyedHashAlgorithm hash)
    {
        this.hash = hash;
    }

    public void Reset()
    {
        hash.Initialize();
    }

    public byte[] ComputeHash(byte[] data)
    {
        return hash.ComputeHash(data);
    }

    public int HashSize
    {
        get { return hash.HashSize / 8; }
    }
}

internal static class Pkcs1Constants
{
    /// <summary>DER DigestInfo prefix of a SHA-1 hash (RFC 8017, 9.2).</summary>
    public static readonly byte[] Sha1DigestInfoPrefix = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
}

internal static class ConstantTimeComparer
{
    /// <summary>Compares in constant time; 0 means equal.</summary>
    public static int Compare(byte[] x, byte[] y)
    {
        if (x.Length != y.Length)
            return 1;
        int diff = 0;
        for (int i = 0; i < x.Length; i++)
            diff |= x[i] ^ y[i];
        return diff;
    }
}

/// <summary>
/// Creates an SSH client connected and authenticated with the settings.
/// </summary>
internal static class SshClientFactory
{
    public static SshClient Connect(ConnectionSettings settings)
    {
        SshClient client = new SshClient(settings);
        try
        {
            client.Connect();
        }
        catch
        {
            client.Close();
            throw;
        }
        return client;
    }
}

/// <summary>
/// An SSH 2 connection: version exchange, key exchange, user authentication and direct-tcpip channels.
/// Packets are read on the caller's thread.
/// </summary>
internal class SshClient
{
    /// <summary>Default SSH port.</summary>
    public static int DefaultPort = 22;

    private const int LocalWindow = 0x200000;
    private const int LocalMaxPacket = 0x8000;

    private readonly ConnectionSettings settings;
    private readonly SessionSettings session;
    private Socket socket;
    private readonly PacketBuffer input = new PacketBuffer();
    private byte[] pendingBlock;
    private readonly object sendLock = new object();
    private readonly object receiveLock = new object();
    private SymmetricCipher encryptor;
    private SymmetricCipher decryptor;
    private uint sendSequence;
    private uint receiveSequence;
    private byte[] sessionId;
    private byte[] serverHostKey;
    private readonly string clientVersion = "SSH-2.0-PgSqlTunnel_1.0";
    private string serverVersion;
    private readonly Dictionary<int, SshChannel> channels = new Dictionary<int, SshChannel>();
    private int nextChannelId;
    private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

    internal SshClient(ConnectionSettings settings)
    {
        this.settings = settings;
        session = new SessionSettings();
        session.Host = settings.GetHost();
        session.Port = settings.GetPort() != 0 ? settings.GetPort() : DefaultPort;
        session.UserName = settings.GetUserName();
        session.Password = settings.GetPassword();
        session.KeyFile = settings.GetPrivateKeyPath();
        session.KeyStorage = settings.GetKeyStorage();
        if (settings.GetCiphers() != null && settings.GetCiphers().Length > 0)
            session.Ciphers = settings.GetCiphers();
    }

    internal void Connect()
    {
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        if (System.Net.IPAddress.TryParse(session.Host, out System.Net.IPAddress address))
            socket.Connect(address, session.Port);
        else
            socket.Connect(session.Host, session.Port);
        socket.NoDelay = true;
        if (settings.GetKeepAliveInterval() > 0)
            SocketOptions.SetKeepAlive(socket, settings.GetKeepAliveInterval());

        ExchangeVersions();
        ExchangeKeys(null);
        Authenticate();
    }

    internal void Close()
    {
        if (socket != null)
        {
            try
            {
                socket.Close();
            }
            catch
            {
            }
        }
        socket = null;
    }

    internal bool IsConnected
    {
        get { return socket != null; }
    }

    internal int ReceiveTimeout
    {
        set
        {
            if (socket != null)
                socket.ReceiveTimeout = value;
        }
    }

    /// <summary>Opens a direct-tcpip channel to host:port as seen from the SSH server.</summary>
    public SshTransport OpenDirectTcpIp(string host, int port)
    {
        SshChannel channel;
        lock (channels)
        {
            channel = new SshChannel(this, nextChannelId++, LocalWindow);
            channels[channel.LocalId] = channel;
        }
        MpIntBufferWriter w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.ChannelOpen);
        w.WriteString("direct-tcpip");
        w.WriteInt(channel.LocalId);
        w.WriteInt(LocalWindow);
        w.WriteInt(LocalMaxPacket);
        w.WriteString(host);
        w.WriteInt(port);
        w.WriteString("127.0.0.1");
        w.WriteInt(0);
        SendPacket(w.ToArray());
        while (!channel.IsOpen && !channel.IsClosed)
            Pump();
        if (!channel.IsOpen)
            throw new CipherNotSupportedException("The SSH server refused the channel to " + host + ":" + port + ". " + channel.FailureMessage);
        return new SshTransport(this, channel);
    }

    #region Version and key exchange

    private void ExchangeVersions()
    {
        byte[] hello = Encoding.ASCII.GetBytes(clientVersion + "\r\n");
        socket.Send(hello);
        VersionExchange exchange = new VersionExchange(session);
        while (true)
        {
            // one line at a time; lines before the version line are allowed (RFC 4253, 4.2)
            PacketBuffer line = new PacketBuffer();
            while (line.Count == 0 || line.Buffer[line.Count - 1] != '\n')
            {
                line.MakeRoom(1);
                line.Buffer[line.Count++] = ReadByteRaw();
                if (line.Count > 8192)
                    throw new CipherNotSupportedException(PgSqlResources.GetString("NotSSHServer"));
            }
            if (line.Count < 4 || Encoding.ASCII.GetString(line.Buffer, 0, 4) != "SSH-")
                continue;
            int consumed;
            exchange.ProcessInput(line, out consumed);
            if (exchange.State != OperationState.Success)
                throw new CipherNotSupportedException(exchange.Error);
            serverVersion = exchange.ServerVersion;
            return;
        }
    }

    private byte ReadByteRaw()
    {
        byte[] one = new byte[1];
        if (socket.Receive(one, 0, 1, SocketFlags.None) != 1)
            throw new CipherNotSupportedException(PgSqlResources.GetString("NotSSHServer"));
        return one[0];
    }

    private static string NameList<T>(IEnumerable<T> items, Func<T, string> name)
    {
        List<string> names = new List<string>();
        foreach (T item in items)
        {
            string n = name(item);
            if (n != null && !names.Contains(n))
                names.Add(n);
        }
        return string.Join(",", names.ToArray());
    }

    private static string HostKeyName(PublicKeyAlgorithm algorithm)
    {
        // RSA (RsaPublicKey) and Ed25519 (Ed25519PublicKey) host keys are verified; DSA is not offered
        if (algorithm == PublicKeyAlgorithm.RSA)
            return "ssh-rsa";
        if (algorithm == PublicKeyAlgorithm.ED25519)
            return "ssh-ed25519";
        return null;
    }

    private static string MacName(HmacAlgorithm mac)
    {
        return mac.ToString().Replace('_', '-').Replace("sha256", "sha2-256").Replace("sha512", "sha2-512");
    }

    private static string Choose(string client, string server, string what)
    {
        List<string> offered = new List<string>(server.Split(','));
        foreach (string name in client.Split(','))
        {
            if (offered.Contains(name))
                return name;
        }
        throw new CipherNotSupportedException(string.Format("No common {0} algorithm with the SSH server (client: {1}; server: {2}).", what, client, server));
    }

    /// <summary>Runs a key exchange; serverKexInit is the server's KEXINIT when the server started it (re-keying).</summary>
    private void ExchangeKeys(byte[] serverKexInit)
    {
        string kexList = NameList(session.KeyExchangeAlgorithms, KeyExchangeMethod.GetName);
        string hostKeyList = NameList(session.HostKeyAlgorithms, HostKeyName);
        string cipherList = NameList(session.Ciphers, c => CipherFactory.GetName(c));
        string macList = NameList(session.MacAlgorithms, MacName);

        MpIntBufferWriter w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.KexInit);
        byte[] cookie = new byte[16];
        random.GetBytes(cookie);
        w.Write(cookie);
        w.WriteString(kexList);
        w.WriteString(hostKeyList);
        w.WriteString(cipherList);
        w.WriteString(cipherList);
        w.WriteString(macList);
        w.WriteString(macList);
        w.WriteString("none");
        w.WriteString("none");
        w.WriteString("");
        w.WriteString("");
        w.WriteBool(false);
        w.WriteInt(0);
        byte[] clientKexInit = w.ToArray();
        SendPacket(clientKexInit);

        if (serverKexInit == null)
            serverKexInit = ReceivePacket(PacketTypeSsh2.KexInit);
        Asn1Reader r = new Asn1Reader(serverKexInit);
        r.ReadByte();
        r.ReadBytes(16);
        string kexName = Choose(kexList, ReadString(r), "key exchange");
        string hostKeyName = Choose(hostKeyList, ReadString(r), "host key");
        string cipherCs = Choose(cipherList, ReadString(r), "cipher");
        string cipherSc = Choose(cipherList, ReadString(r), "cipher");
        string macCs = Choose(macList, ReadString(r), "MAC");
        string macSc = Choose(macList, ReadString(r), "MAC");

        KeyExchangeAlgorithm kexAlgorithm = KeyExchangeAlgorithm.diffie_hellman_group14_sha1;
        foreach (KeyExchangeAlgorithm candidate in session.KeyExchangeAlgorithms)
        {
            if (KeyExchangeMethod.GetName(candidate) == kexName)
                kexAlgorithm = candidate;
        }
        KeyExchangeMethod method = new KeyExchangeMethod(kexAlgorithm);

        // Diffie-Hellman (RFC 4253, 8; group exchange RFC 4419)
        MpIntBufferWriter exchangeHash = new MpIntBufferWriter();
        exchangeHash.WriteString(clientVersion);
        exchangeHash.WriteString(serverVersion);
        exchangeHash.WriteBlob(clientKexInit);
        exchangeHash.WriteBlob(serverKexInit);

        BigNumber prime, generator;
        const int minBits = 1024, preferredBits = 2048, maxBits = 8192;
        if (method.IsGroupExchange)
        {
            w = new MpIntBufferWriter();
            w.WriteType(PacketTypeSsh2.KexDhGexRequest);
            w.WriteInt(minBits);
            w.WriteInt(preferredBits);
            w.WriteInt(maxBits);
            SendPacket(w.ToArray());
            r = new Asn1Reader(ReceivePacket(PacketTypeSsh2.KexDhGexGroup));
            r.ReadByte();
            prime = r.ReadMpInt();
            generator = r.ReadMpInt();
        }
        else
        {
            prime = method.FixedPrime();
            generator = new BigNumber(2L);
        }

        byte[] xBytes = new byte[64];
        random.GetBytes(xBytes);
        BigNumber x = new BigNumber(xBytes);
        BigNumber e = generator.ModPow(x, prime);
        w = new MpIntBufferWriter();
        w.WriteType(method.IsGroupExchange ? PacketTypeSsh2.KexDhGexInit : PacketTypeSsh2.KexDhInit);
        w.WriteMpInt(e);
        SendPacket(w.ToArray());

        r = new Asn1Reader(ReceivePacket(method.IsGroupExchange ? PacketTypeSsh2.KexDhGexReply : PacketTypeSsh2.KexDhReply));
        r.ReadByte();
        byte[] hostKey = r.ReadBlob();
        BigNumber f = r.ReadMpInt();
        byte[] signature = r.ReadBlob();
        BigNumber sharedSecret = f.ModPow(x, prime);

        exchangeHash.WriteBlob(hostKey);
        if (method.IsGroupExchange)
        {
            exchangeHash.WriteInt(minBits);
            exchangeHash.WriteInt(preferredBits);
            exchangeHash.WriteInt(maxBits);
            exchangeHash.WriteMpInt(prime);
            exchangeHash.WriteMpInt(generator);
        }
        exchangeHash.WriteMpInt(e);
        exchangeHash.WriteMpInt(f);
        exchangeHash.WriteMpInt(sharedSecret);
        byte[] h;
        using (HashAlgorithm hash = method.CreateHash())
            h = hash.ComputeHash(exchangeHash.ToArray());

        VerifyHostKey(hostKeyName, hostKey, signature, h);

        if (sessionId == null)
            sessionId = h;

        w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.NewKeys);
        SendPacket(w.ToArray());
        ReceivePacket(PacketTypeSsh2.NewKeys);

        MpIntBufferWriter secret = new MpIntBufferWriter();
        secret.WriteMpInt(sharedSecret);
        byte[] k = secret.ToArray();
        CipherAlgorithm cs = CipherFactory.ParseAlgorithm(cipherCs);
        CipherAlgorithm sc = CipherFactory.ParseAlgorithm(cipherSc);
        HmacAlgorithm mcs = ParseMac(macCs), msc = ParseMac(macSc);
        SymmetricAlgorithm encrypt = CipherFactory.CreateCipher(SshVersion.Ssh2, cs,
            DeriveKey(method, k, h, 'C', CipherFactory.GetKeySize(cs)), DeriveKey(method, k, h, 'A', CipherFactory.GetBlockSize(cs)));
        SymmetricAlgorithm decrypt = CipherFactory.CreateCipher(SshVersion.Ssh2, sc,
            DeriveKey(method, k, h, 'D', CipherFactory.GetKeySize(sc)), DeriveKey(method, k, h, 'B', CipherFactory.GetBlockSize(sc)));
        encrypt.Padding = System.Security.Cryptography.PaddingMode.None;
        decrypt.Padding = System.Security.Cryptography.PaddingMode.None;
        encryptor = new SymmetricCipher(encrypt.CreateEncryptor(), CipherFactory.GetBlockSize(cs),
            HmacFactory.CreateHmac(mcs, DeriveKey(method, k, h, 'E', HmacFactory.GetHashSize(mcs))), HmacFactory.GetHashSize(mcs));
        decryptor = new SymmetricCipher(decrypt.CreateDecryptor(), CipherFactory.GetBlockSize(sc),
            HmacFactory.CreateHmac(msc, DeriveKey(method, k, h, 'F', HmacFactory.GetHashSize(msc))), HmacFactory.GetHashSize(msc));
    }

    private static HmacAlgorithm ParseMac(string name)
    {
        foreach (HmacAlgorithm mac in Enum.GetValues(typeof(HmacAlgorithm)))
        {
            if (MacName(mac) == name)
                return mac;
        }
        throw new CipherNotSupportedException("Unknown MAC " + name);
    }

    private byte[] DeriveKey(KeyExchangeMethod method, byte[] k, byte[] h, char letter, int size)
    {
        using (HashAlgorithm hash = method.CreateHash())
        {
            MemoryStream first = new MemoryStream();
            first.Write(k, 0, k.Length);
            first.Write(h, 0, h.Length);
            first.WriteByte((byte)letter);
            first.Write(sessionId, 0, sessionId.Length);
            byte[] key = hash.ComputeHash(first.ToArray());
            while (key.Length < size)
            {
                MemoryStream next = new MemoryStream();
                next.Write(k, 0, k.Length);
                next.Write(h, 0, h.Length);
                next.Write(key, 0, key.Length);
                byte[] more = hash.ComputeHash(next.ToArray());
                byte[] longer = new byte[key.Length + more.Length];
                Buffer.BlockCopy(key, 0, longer, 0, key.Length);
                Buffer.BlockCopy(more, 0, longer, key.Length, more.Length);
                key = longer;
            }
            byte[] result = new byte[size];
            Buffer.BlockCopy(key, 0, result, 0, size);
            return result;
        }
    }

    private void VerifyHostKey(string hostKeyName, byte[] hostKey, byte[] signature, byte[] h)
    {
        Asn1Reader keyReader = new Asn1Reader(hostKey);
        string keyType = ReadString(keyReader);
        if (keyType != hostKeyName)
            throw new CipherNotSupportedException("Unsupported host key type " + keyType);
        Asn1Reader sigReader = new Asn1Reader(signature);
        string sigType = ReadString(sigReader);
        if (sigType != hostKeyName)
            throw new CipherNotSupportedException("Unexpected host key signature " + sigType);
        byte[] sig = sigReader.ReadBlob();
        try
        {
            if (keyType == "ssh-ed25519")
            {
                new Ed25519PublicKey(keyReader.ReadBlob()).Verify(sig, h);
            }
            else
            {
                BigNumber exponent = keyReader.ReadMpInt();
                BigNumber modulus = keyReader.ReadMpInt();
                RsaPublicKey key = new RsaPublicKey(exponent, modulus);
                byte[] hash;
                using (SHA1 sha1 = SHA1.Create())
                    hash = sha1.ComputeHash(h);
                key.VerifyPkcs1(sig, hash);
            }
        }
        catch (Exception ex)
        {
            throw new CipherNotSupportedException("The SSH server's host key signature is invalid: " + ex.Message);
        }

        if (serverHostKey != null)
        {
            // re-keying: the server must keep its host key
            if (ConstantTimeComparer.Compare(serverHostKey, hostKey) != 0)
                throw new CipherNotSupportedException("The SSH server's host key changed during the session.");
            return;
        }
        serverHostKey = hostKey;
        string md5Fingerprint, sha1Fingerprint;
        using (MD5 hash = MD5.Create())
            md5Fingerprint = BitConverter.ToString(hash.ComputeHash(hostKey)).Replace('-', ':').ToLowerInvariant();
        using (SHA1 hash = SHA1.Create())
            sha1Fingerprint = BitConverter.ToString(hash.ComputeHash(hostKey)).Replace('-', ':').ToLowerInvariant();
        string warning = string.Format("Confirm the {2} host key of the SSH server {0}:{1}.", session.Host, session.Port, keyType);
        if (!string.IsNullOrEmpty(settings.GetHostKey()))
        {
            // the SSH Host Key option: MD5 or SHA-1 fingerprints as the SshHostKeyConfirmation event shows them
            foreach (string known in settings.GetHostKey().Split(','))
            {
                if (string.Equals(known.Trim(), md5Fingerprint, StringComparison.OrdinalIgnoreCase) || string.Equals(known.Trim(), sha1Fingerprint, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            warning = string.Format("The {2} host key of the SSH server {0}:{1} (MD5 {3}) is not the SSH Host Key given.", session.Host, session.Port, keyType, md5Fingerprint);
            if (settings.IsStrictHostKeyChecking())
                throw new CipherNotSupportedException(warning);
        }
        ConnectionKind confirm = settings.GetHostKeyConfirmation();
        if (confirm != null)
        {
            SshHostKeyConfirmation confirmation = SshHostKeyConfirmation.Confirm;
            confirm(warning, session.Host, session.Port, keyType, md5Fingerprint, sha1Fingerprint, ref confirmation);
            if (confirmation != SshHostKeyConfirmation.Confirm)
                throw new CipherNotSupportedException("The SSH host key was not confirmed.");
        }
    }

    #endregion

    #region Authentication

    private void Authenticate()
    {
        MpIntBufferWriter w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.ServiceRequest);
        w.WriteString("ssh-userauth");
        SendPacket(w.ToArray());
        ReceivePacket(PacketTypeSsh2.ServiceAccept);

        AuthenticationMode mode = settings.GetAuthenticationMode();
        w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.UserAuthRequest);
        w.WriteString(session.UserName ?? "");
        w.WriteString("ssh-connection");
        if (mode == AuthenticationMode.PublicKey)
        {
            RsaPrivateKey key = LoadPrivateKey();
            MpIntBufferWriter blob = new MpIntBufferWriter();
            blob.WriteString("ssh-rsa");
            key.PublicKey().WriteTo(blob);
            byte[] publicBlob = blob.ToArray();
            w.WriteString("publickey");
            w.WriteBool(true);
            w.WriteString("ssh-rsa");
            w.WriteBlob(publicBlob);
            byte[] request = w.ToArray();
            MpIntBufferWriter signed = new MpIntBufferWriter();
            signed.WriteBlob(sessionId);
            signed.Write(request);
            MpIntBufferWriter sig = new MpIntBufferWriter();
            sig.WriteString("ssh-rsa");
            sig.WriteBlob(key.SignPkcs1Sha1(signed.ToArray()));
            w.WriteBlob(sig.ToArray());
        }
        else if (mode == AuthenticationMode.KeyboardInteractive)
        {
            w.WriteString("keyboard-interactive");
            w.WriteString("");
            w.WriteString("");
        }
        else
        {
            w.WriteString("password");
            w.WriteBool(false);
            w.WriteString(session.Password ?? "");
        }
        SendPacket(w.ToArray());

        while (true)
        {
            byte[] reply = ReceivePacket(0);
            Asn1Reader r = new Asn1Reader(reply);
            PacketTypeSsh2 type = r.ReadPacketType();
            if (type == PacketTypeSsh2.UserAuthSuccess)
                return;
            if (type == PacketTypeSsh2.UserAuthBanner)
                continue;
            if (type == PacketTypeSsh2.UserAuthFailure)
                throw new CipherNotSupportedException(string.Format("SSH authentication failed for user '{0}' ({1}).", session.UserName, mode));
            if (type == PacketTypeSsh2.UserAuthInfoRequest && mode == AuthenticationMode.KeyboardInteractive)
            {
                string name = ReadString(r);
                string instruction = ReadString(r);
                ReadString(r);
                int count = r.ReadInt();
                string[] prompts = new string[count];
                string[] responses = new string[count];
                for (int i = 0; i < count; i++)
                {
                    prompts[i] = ReadString(r);
                    r.ReadBool();
                }
                ProxyConfig prompt = settings.GetKeyboardInteractivePrompt();
                if (prompt != null && count > 0)
                    prompt(name, instruction, prompts, responses);
                // prompts the callback left unanswered get the SSH password
                for (int i = 0; i < count; i++)
                {
                    if (responses[i] == null)
                        responses[i] = session.Password ?? "";
                }
                w = new MpIntBufferWriter();
                w.WriteType(PacketTypeSsh2.UserAuthInfoResponse);
                w.WriteInt(count);
                foreach (string response in responses)
                    w.WriteString(response ?? "");
                SendPacket(w.ToArray());
                continue;
            }
            throw new CipherNotSupportedException("Unexpected SSH message " + type);
        }
    }

    private RsaPrivateKey LoadPrivateKey()
    {
        string path = session.KeyFile;
        byte[] pem;
        switch (session.KeyStorage)
        {
            case StorageType.File:
                pem = File.ReadAllBytes(path);
                break;
            case StorageType.Binary:
                pem = Encoding.ASCII.GetBytes(path);
                break;
            case StorageType.Memory:
                pem = KeyStorage.CertificateStorage.GetPrivateKey(path);
                break;
            default:
                throw new CipherNotSupportedException(string.Format("Key storage {0} is not supported.", session.KeyStorage));
        }
        RSAParameters p;
        try
        {
            p = RsaKeyLoading.RsaKeyReader.ParsePrivateKey(pem, settings.GetPassphrase());
        }
        catch (Exception ex)
        {
            throw new CipherNotSupportedException("Cannot load the SSH private key: " + ex.Message);
        }
        // RsaPrivateKey takes (e, d, n, coefficient, ...) and combines the CRT halves as p2 + h*p1 with
        // coefficient = p1^-1 mod p2, so PKCS#1's q goes first.
        return new RsaPrivateKey(new BigNumber(p.Exponent), new BigNumber(p.D), new BigNumber(p.Modulus),
            new BigNumber(p.InverseQ), new BigNumber(p.Q), new BigNumber(p.P));
    }

    #endregion

    #region Packets

    private static string ReadString(BufferReader r)
    {
        return Encoding.UTF8.GetString(r.ReadBlob());
    }

    internal void SendPacket(byte[] payload)
    {
        lock (sendLock)
        {
            if (socket == null)
                throw new CipherNotSupportedException("SSH connection is closed.");
            int blockSize = encryptor != null ? Math.Max(8, encryptor.BlockSize) : 8;
            int padding = blockSize - (payload.Length + 5) % blockSize;
            if (padding < 4)
                padding += blockSize;
            byte[] packet = new byte[payload.Length + 5 + padding];
            int length = packet.Length - 4;
            packet[0] = (byte)(length >> 24);
            packet[1] = (byte)(length >> 16);
            packet[2] = (byte)(length >> 8);
            packet[3] = (byte)length;
            packet[4] = (byte)padding;
            Buffer.BlockCopy(payload, 0, packet, 5, payload.Length);
            byte[] pad = new byte[padding];
            random.GetBytes(pad);
            Buffer.BlockCopy(pad, 0, packet, 5 + payload.Length, padding);

            byte[] wire = packet;
            if (encryptor != null)
            {
                byte[] mac = ComputeMac(encryptor, sendSequence, packet, packet.Length);
                wire = new byte[packet.Length + mac.Length];
                encryptor.Transform.TransformBlock(packet, 0, packet.Length, wire, 0);
                Buffer.BlockCopy(mac, 0, wire, packet.Length, mac.Length);
            }
            socket.Send(wire, 0, wire.Length, SocketFlags.None);
            sendSequence++;
        }
    }

    private static byte[] ComputeMac(SymmetricCipher cipher, uint sequence, byte[] packet, int length)
    {
        byte[] data = new byte[length + 4];
        data[0] = (byte)(sequence >> 24);
        data[1] = (byte)(sequence >> 16);
        data[2] = (byte)(sequence >> 8);
        data[3] = (byte)sequence;
        Buffer.BlockCopy(packet, 0, data, 4, length);
        cipher.Mac.Reset();
        return cipher.Mac.ComputeHash(data);
    }

    private void Fill(int count)
    {
        input.MakeRoom(count);
        while (input.Count - input.Position < count)
        {
            int read = socket.Receive(input.Buffer, input.Count, input.Buffer.Length - input.Count, SocketFlags.None);
            if (read <= 0)
                throw new CipherNotSupportedException("The SSH server closed the connection.");
            input.Count += read;
        }
    }

    /// <summary>Reads one packet; IGNORE, DEBUG and UNIMPLEMENTED are skipped, a re-keying is run, DISCONNECT throws.</summary>
    private byte[] ReadPacket()
    {
        while (true)
        {
            if (socket == null)
                throw new CipherNotSupportedException("SSH connection is closed.");
            int blockSize = decryptor != null ? Math.Max(8, decryptor.BlockSize) : 8;
            // the first block stays decrypted when a read timeout interrupts the rest of the packet
            byte[] first = pendingBlock;
            if (first == null)
            {
                Fill(blockSize);
                first = new byte[blockSize];
                if (decryptor != null)
                    decryptor.Transform.TransformBlock(input.Buffer, input.Position, blockSize, first, 0);
                else
                    Buffer.BlockCopy(input.Buffer, input.Position, first, 0, blockSize);
                pendingBlock = first;
            }
            int length = (first[0] << 24) | (first[1] << 16) | (first[2] << 8) | first[3];
            if (length < 5 || length > 35000 * 8 || (length + 4) % blockSize != 0)
                throw new CipherNotSupportedException(string.Format("Invalid SSH packet length {0}.", length));
            int macSize = decryptor != null ? decryptor.MacSize : 0;
            Fill(length + 4 + macSize);
            byte[] packet = new byte[length + 4];
            Buffer.BlockCopy(first, 0, packet, 0, blockSize);
            int rest = length + 4 - blockSize;
            if (rest > 0)
            {
                if (decryptor != null)
                    decryptor.Transform.TransformBlock(input.Buffer, input.Position + blockSize, rest, packet, blockSize);
                else
                    Buffer.BlockCopy(input.Buffer, input.Position + blockSize, packet, blockSize, rest);
            }
            if (decryptor != null)
            {
                byte[] mac = ComputeMac(decryptor, receiveSequence, packet, packet.Length);
                byte[] received = new byte[macSize];
                Buffer.BlockCopy(input.Buffer, input.Position + packet.Length, received, 0, macSize);
                if (ConstantTimeComparer.Compare(mac, received) != 0)
                    throw new CipherNotSupportedException("SSH packet MAC is invalid.");
            }
            pendingBlock = null;
            input.Position += packet.Length + macSize;
            input.Shrink();
            receiveSequence++;

            int paddingLength = packet[4];
            byte[] payload = new byte[length - paddingLength - 1];
            Buffer.BlockCopy(packet, 5, payload, 0, payload.Length);
            PacketTypeSsh2 type = (PacketTypeSsh2)payload[0];
            if (type == PacketTypeSsh2.Ignore || type == PacketTypeSsh2.Debug || type == PacketTypeSsh2.Unimplemented)
                continue;
            if (type == PacketTypeSsh2.KexInit && sessionId != null)
            {
                // the server re-keys (RFC 4253, 9)
                ExchangeKeys(payload);
                continue;
            }
            if (type == PacketTypeSsh2.Disconnect)
            {
                Asn1Reader r = new Asn1Reader(payload);
                r.ReadByte();
                r.ReadInt();
                string reason = ReadString(r);
                Close();
                throw new CipherNotSupportedException("The SSH server disconnected: " + reason);
            }
            return payload;
        }
    }

    /// <summary>Reads the next packet of the handshake, which must be of the expected type (0: any).</summary>
    private byte[] ReceivePacket(PacketTypeSsh2 expected)
    {
        byte[] payload = ReadPacket();
        if (expected != 0 && (PacketTypeSsh2)payload[0] != expected)
            throw new CipherNotSupportedException(string.Format("Unexpected SSH message {0}, {1} expected.", (PacketTypeSsh2)payload[0], expected));
        return payload;
    }

    /// <summary>Reads one packet and hands it to its channel.</summary>
    internal void Pump()
    {
        lock (receiveLock)
        {
            byte[] payload = ReadPacket();
            Asn1Reader r = new Asn1Reader(payload);
            PacketTypeSsh2 type = r.ReadPacketType();
            switch (type)
            {
                case PacketTypeSsh2.GlobalRequest:
                    ReadString(r);
                    if (r.ReadBool())
                        SendPacket(new byte[] { (byte)PacketTypeSsh2.RequestFailure });
                    return;
                case PacketTypeSsh2.RequestSuccess:
                case PacketTypeSsh2.RequestFailure:
                    return;
                case PacketTypeSsh2.ChannelOpen:
                    {
                        ReadString(r);
                        int sender = r.ReadInt();
                        MpIntBufferWriter w = new MpIntBufferWriter();
                        w.WriteType(PacketTypeSsh2.ChannelOpenFailure);
                        w.WriteInt(sender);
                        w.WriteInt(1);
                        w.WriteString("prohibited");
                        w.WriteString("");
                        SendPacket(w.ToArray());
                        return;
                    }
            }
            int id = r.ReadInt();
            SshChannel channel;
            lock (channels)
            {
                if (!channels.TryGetValue(id, out channel))
                    return;
            }
            channel.Dispatch(type, r);
        }
    }

    internal void RemoveChannel(SshChannel channel)
    {
        lock (channels)
            channels.Remove(channel.LocalId);
    }

    #endregion
}

/// <summary>
/// Data received on a channel and not read yet.
/// </summary>
internal class ChannelStream
{
    private readonly PacketBuffer buffer = new PacketBuffer();
    private int packets;

    public bool DataAvailable
    {
        get { return buffer.Count > buffer.Position; }
    }

    /// <summary>Number of data packets whose bytes are (partly) unread.</summary>
    public int SshPacketsOnStream
    {
        get { return packets; }
    }

    public void Shrink()
    {
        buffer.Shrink();
    }

    internal void Append(byte[] data)
    {
        buffer.MakeRoom(data.Length);
        Buffer.BlockCopy(data, 0, buffer.Buffer, buffer.Count, data.Length);
        buffer.Count += data.Length;
        packets++;
    }

    internal int Read(byte[] target, int offset, int count)
    {
        int n = Math.Min(count, buffer.Count - buffer.Position);
        Buffer.BlockCopy(buffer.Buffer, buffer.Position, target, offset, n);
        buffer.Position += n;
        if (buffer.Position == buffer.Count)
        {
            buffer.Position = buffer.Count = 0;
            packets = 0;
        }
        return n;
    }
}

/// <summary>
/// One SSH channel: flow control, data, EOF and close.
/// </summary>
internal class SshChannel
{
    private readonly SshClient client;
    internal readonly int LocalId;
    private int remoteId;
    private long remoteWindow;
    private int remoteMaxPacket;
    private int consumed;
    private readonly int localWindow;
    internal bool IsOpen;
    internal bool IsClosed;
    internal bool IsEof;
    internal string FailureMessage;
    private bool closeSent;
    private readonly object windowLock = new object();

    public ChannelStream Stream = new ChannelStream();

    internal SshChannel(SshClient client, int localId, int localWindow)
    {
        this.client = client;
        LocalId = localId;
        this.localWindow = localWindow;
    }

    internal void Dispatch(PacketTypeSsh2 type, BufferReader r)
    {
        switch (type)
        {
            case PacketTypeSsh2.ChannelOpenConfirmation:
                remoteId = r.ReadInt();
                remoteWindow = (uint)r.ReadInt();
                remoteMaxPacket = r.ReadInt();
                IsOpen = true;
                break;
            case PacketTypeSsh2.ChannelOpenFailure:
                r.ReadInt();
                FailureMessage = Encoding.UTF8.GetString(r.ReadBlob());
                IsClosed = true;
                client.RemoveChannel(this);
                break;
            case PacketTypeSsh2.ChannelWindowAdjust:
                lock (windowLock)
                    remoteWindow += (uint)r.ReadInt();
                break;
            case PacketTypeSsh2.ChannelData:
                {
                    byte[] data = r.ReadBlob();
                    Stream.Append(data);
                    consumed += data.Length;
                    if (consumed > localWindow / 2)
                    {
                        MpIntBufferWriter w = new MpIntBufferWriter();
                        w.WriteType(PacketTypeSsh2.ChannelWindowAdjust);
                        w.WriteInt(remoteId);
                        w.WriteInt(consumed);
                        client.SendPacket(w.ToArray());
                        consumed = 0;
                    }
                    break;
                }
            case PacketTypeSsh2.ChannelExtendedData:
                r.ReadInt();
                consumed += r.ReadBlob().Length;
                break;
            case PacketTypeSsh2.ChannelEof:
                IsEof = true;
                break;
            case PacketTypeSsh2.ChannelClose:
                IsEof = true;
                IsClosed = true;
                SendClose();
                client.RemoveChannel(this);
                break;
            case PacketTypeSsh2.ChannelRequest:
                {
                    Encoding.UTF8.GetString(r.ReadBlob());
                    if (r.ReadBool())
                    {
                        MpIntBufferWriter w = new MpIntBufferWriter();
                        w.WriteType(PacketTypeSsh2.ChannelFailure);
                        w.WriteInt(remoteId);
                        client.SendPacket(w.ToArray());
                    }
                    break;
                }
        }
    }

    /// <summary>Sends data, waiting for window space when the server's window is used up.</summary>
    public void Send(byte[] bytes, int start, int length)
    {
        while (length > 0)
        {
            if (IsClosed)
                throw new CipherNotSupportedException("SSH channel is closed.");
            int chunk;
            lock (windowLock)
                chunk = (int)Math.Min(Math.Min(length, remoteWindow), remoteMaxPacket - 64);
            if (chunk <= 0)
            {
                client.Pump();
                continue;
            }
            MpIntBufferWriter w = new MpIntBufferWriter();
            w.WriteType(PacketTypeSsh2.ChannelData);
            w.WriteInt(remoteId);
            w.WriteBlob(bytes, start, chunk);
            client.SendPacket(w.ToArray());
            lock (windowLock)
                remoteWindow -= chunk;
            start += chunk;
            length -= chunk;
        }
    }

    public void Write(byte[] bytes)
    {
        Send(bytes, 0, bytes.Length);
    }

    public void SendClose()
    {
        if (closeSent || !IsOpen)
            return;
        closeSent = true;
        MpIntBufferWriter w = new MpIntBufferWriter();
        w.WriteType(PacketTypeSsh2.ChannelClose);
        w.WriteInt(remoteId);
        client.SendPacket(w.ToArray());
    }
}

/// <summary>
/// A forwarded TCP connection (direct-tcpip channel) used as the stream of a Vio.
/// </summary>
internal class SshTransport
{
    private readonly SshClient client;
    private readonly SshChannel channel;

    internal SshTransport(SshClient client, SshChannel channel)
    {
        this.client = client;
        this.channel = channel;
    }

    /// <summary>Sets the read timeout (ms, 0 = none).</summary>
    public void d(int timeout)
    {
        client.ReceiveTimeout = timeout;
    }

    /// <summary>Closes the channel and the SSH connection.</summary>
    public void d()
    {
        try
        {
            if (client.IsConnected && !channel.IsClosed)
                channel.SendClose();
        }
        catch
        {
        }
        client.Close();
    }

    /// <summary>Reads at least one byte, or 0 at the end of the stream.</summary>
    public int d(byte[] buffer, int offset, int count)
    {
        while (!channel.Stream.DataAvailable)
        {
            if (channel.IsEof || channel.IsClosed)
                return 0;
            client.Pump();
        }
        return channel.Stream.Read(buffer, offset, count);
    }

    public void e(byte[] buffer, int offset, int count)
    {
        channel.Send(buffer, offset, count);
    }

    /// <summary>Whether the channel is open.</summary>
    public bool e()
    {
        return channel.IsOpen && !channel.IsClosed && client.IsConnected;
    }
}
