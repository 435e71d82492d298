/*
 * Holds the data carried through an SSH session. Small value types cover a protocol version,
 * exchanged key material, host key bytes and a packet cursor with its cipher and MAC.
 * SessionSettings holds connection, authentication, terminal and algorithm preferences. It starts
 * with SSH2 defaults for localhost port 22. Cloning gives each copy its own scalar settings while
 * the algorithm arrays and random source stay shared.
 */
using System;
using Devart.Cryptography.PKI;
using Devart.Security;

internal struct ProtocolVersion2
{
    public byte Major;
    public byte Minor;

    public ProtocolVersion2(byte major, byte minor)
    {
        Major = major;
        Minor = minor;
    }

    /// <summary>
    /// Packs the version into one number: 3.1 gives 31 and 2.0 gives 20.
    /// </summary>
    public int ToNumber()
    {
        return Major * 10 + Minor;
    }

    public override string ToString()
    {
        return Major + "." + Minor;
    }
}

/// <summary>
/// Groups a public key with shared-secret and signature bytes so they travel as one value.
/// </summary>
internal struct KeyBlock
{
    public PublicKey2 Key;
    public byte[] SharedSecret;
    public byte[] Signature;

    public KeyBlock(PublicKey2 key, byte[] sharedSecret, byte[] signature)
    {
        Key = key;
        SharedSecret = sharedSecret;
        Signature = signature;
    }
}

internal struct HostKeyInfo
{
    public PublicKey2 Key;
    public byte[] Data;

    public HostKeyInfo(PublicKey2 key, byte[] data)
    {
        Key = key;
        Data = data;
    }
}

/// <summary>
/// Pairs a key exchange method with a KeyBlock.
/// </summary>
internal struct KeyExchangeContext
{
    public KeyExchangeMethod Exchange;
    public KeyBlock Keys;

    public KeyExchangeContext(KeyExchangeMethod exchange, KeyBlock keys)
    {
        Exchange = exchange;
        Keys = keys;
    }
}

/// <summary>
/// Describes one packet in a buffer, together with the cipher and MAC to apply. Position starts at
/// 0 and Limit at Length, so a fresh state spans the whole packet.
/// </summary>
internal class PacketState
{
    public byte[] Buffer;
    public int Offset;
    public int Length;
    public int Position;
    public int Limit;
    public SymmetricCipher Cipher;
    public MessageAuthenticator Mac;

    public PacketState(byte[] buffer, int offset, int length, SymmetricCipher cipher, MessageAuthenticator mac)
    {
        this.Buffer = buffer;
        this.Offset = offset;
        this.Length = length;
        this.Cipher = cipher;
        this.Position = 0;
        this.Mac = mac;
        this.Limit = length;
    }
}

internal class SessionSettings : ICloneable
{
    /// <summary>
    /// The constructor defaults this to Ssh2. VersionExchange checks the server banner against this
    /// value.
    /// </summary>
    SshVersion m_version;
    // array of client supported ciphers
    CipherAlgorithm[] m_ciphers;
    // array of client supported PublicKeyAlgorithm
    PublicKeyAlgorithm[] m_hostKeyAlgorithms;
    KeyExchangeAlgorithm[] m_kexAlgorithms;
    // array of client supported MAC algorithms
    HmacAlgorithm[] m_macAlgorithms;
    AuthenticationMode m_compression;

    string m_userName;
    string m_password;
    string m_keyFile;
    AuthenticationMethod m_authentication;

    string m_terminalType;
    int m_terminalWidth;
    int m_terminalHeight;

    /// <summary>
    /// The constructor leaves these unset, so they stay 0 unless assigned.
    /// </summary>
    int m_timeout;
    int m_retryCount;

    /// <summary>
    /// Shared by reference between a settings object and its clones.
    /// </summary>
    System.Random m_random;
    int m_bufferSize;
    bool m_keepAlive;
    int m_maxPacketSize;
    string m_newLine;

    StorageType m_storageType;
    string m_host;
    int m_port;

    public SshVersion Version
    {
        get { return m_version; }
        set { m_version = value; }
    }

    public CipherAlgorithm[] Ciphers
    {
        get { return m_ciphers; }
        set { m_ciphers = value; }
    }

    public PublicKeyAlgorithm[] HostKeyAlgorithms
    {
        get { return m_hostKeyAlgorithms; }
        set { m_hostKeyAlgorithms = value; }
    }

    public KeyExchangeAlgorithm[] KeyExchangeAlgorithms
    {
        get { return m_kexAlgorithms; }
        set { m_kexAlgorithms = value; }
    }

    public HmacAlgorithm[] MacAlgorithms
    {
        get { return m_macAlgorithms; }
        set { m_macAlgorithms = value; }
    }

    public AuthenticationMode Compression
    {
        get { return m_compression; }
        set { m_compression = value; }
    }

    public string UserName
    {
        get { return m_userName; }
        set { m_userName = value; }
    }

    public string Password
    {
        get { return m_password; }
        set { m_password = value; }
    }

    public string KeyFile
    {
        get { return m_keyFile; }
        set { m_keyFile = value; }
    }

    public AuthenticationMethod Authentication
    {
        get { return m_authentication; }
        set { m_authentication = value; }
    }

    public string TerminalType
    {
        get { return m_terminalType; }
        set { m_terminalType = value; }
    }

    public int TerminalWidth
    {
        get { return m_terminalWidth; }
        set { m_terminalWidth = value; }
    }

    public int TerminalHeight
    {
        get { return m_terminalHeight; }
        set { m_terminalHeight = value; }
    }

    public int Timeout
    {
        get { return m_timeout; }
        set { m_timeout = value; }
    }

    public int RetryCount
    {
        get { return m_retryCount; }
        set { m_retryCount = value; }
    }

    public System.Random RandomSource
    {
        get { return m_random; }
        set { m_random = value; }
    }

    public bool KeepAlive
    {
        get { return m_keepAlive; }
        set { m_keepAlive = value; }
    }

    public int BufferSize
    {
        get { return m_bufferSize; }
        set { m_bufferSize = value; }
    }

    public int MaxPacketSize
    {
        get { return m_maxPacketSize; }
        set { m_maxPacketSize = value; }
    }

    public string LineTerminator
    {
        get { return m_newLine; }
        set { m_newLine = value; }
    }

    public StorageType KeyStorage
    {
        get { return m_storageType; }
        set { m_storageType = value; }
    }

    public string Host
    {
        get { return m_host; }
        set { m_host = value; }
    }

    public int Port
    {
        get { return m_port; }
        set { m_port = value; }
    }

    /// <summary>
    /// Other defaults are a vt100 80x25 terminal, no compression, keep-alive on, file key storage
    /// and localhost:22. Credentials and the key file stay null.
    /// </summary>
    public SessionSettings()
    {
        m_random = new System.Random();
        m_compression = AuthenticationMode.none;
        m_terminalType = "vt100";
        m_terminalWidth = 80;
        m_terminalHeight = 25;
        m_version = SshVersion.Ssh2;
        m_ciphers = new CipherAlgorithm[] {
            CipherAlgorithm.aes128_cbc,
            CipherAlgorithm.blowfish_cbc,
            CipherAlgorithm.tripledes_cbc};
        m_hostKeyAlgorithms = new PublicKeyAlgorithm[]{
            PublicKeyAlgorithm.RSA,
            PublicKeyAlgorithm.DSA,
            PublicKeyAlgorithm.ED25519};
        m_kexAlgorithms = new KeyExchangeAlgorithm[] {
            KeyExchangeAlgorithm.diffie_hellman_group_exchange_sha256,
            KeyExchangeAlgorithm.diffie_hellman_group_exchange_sha1,
            KeyExchangeAlgorithm.diffie_hellman_group14_sha1,
            KeyExchangeAlgorithm.diffie_hellman_group1_sha1,
            KeyExchangeAlgorithm.diffie_hellman_group14_sha256};

        m_macAlgorithms = new HmacAlgorithm[] {
            HmacAlgorithm.hmac_sha1,
            HmacAlgorithm.hmac_sha512,
            HmacAlgorithm.hmac_sha256};
        m_bufferSize = 4096;
        m_maxPacketSize = 65536;
        m_keepAlive = true;
        // LineTerminator defaults to a bare newline. VersionExchange detects the server's own line
        // ending separately.
        m_newLine = "\n";
        m_storageType = StorageType.File;
        m_host = "localhost";
        m_port = 22;
    }

    /// <summary>
    /// Copies every field into a fresh instance. Value fields and strings become independent, but
    /// the algorithm arrays and the Random are the same objects. Changing an array element through
    /// the clone therefore also changes the original. The Random made by the new instance's
    /// constructor is replaced by the shared one.
    /// </summary>
    public object Clone()
    {
        SessionSettings p = new SessionSettings();
        p.m_compression = m_compression;
        p.m_ciphers = m_ciphers;
        p.m_terminalHeight = m_terminalHeight;
        p.m_hostKeyAlgorithms = m_hostKeyAlgorithms;
        p.m_kexAlgorithms = m_kexAlgorithms;
        p.m_macAlgorithms = m_macAlgorithms;
        p.m_keyFile = m_keyFile;
        p.m_authentication = m_authentication;
        p.m_maxPacketSize = m_maxPacketSize;
        p.m_password = m_password;
        p.m_version = m_version;
        p.m_random = m_random;
        p.m_terminalType = m_terminalType;
        p.m_userName = m_userName;
        p.m_terminalWidth = m_terminalWidth;
        p.m_bufferSize = m_bufferSize;
        p.m_keepAlive = m_keepAlive;
        p.m_storageType = m_storageType;
        p.m_host = m_host;
        p.m_port = m_port;
        p.m_timeout = m_timeout;
        p.m_retryCount = m_retryCount;
        p.m_newLine = m_newLine;

        return p;
    }
}
