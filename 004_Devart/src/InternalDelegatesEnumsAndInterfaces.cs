/*
 * Declares assembly-internal delegates, enums, interfaces and native-layout structs in the global
 * namespace. They include socket, file and stream option flags, TLS and SSH protocol codes and
 * algorithm choices, callback interfaces for sessions, channels and protocol handlers, and
 * pointer-bearing structs. Several interfaces build on IVersionReader, so every such handler also
 * receives OnComplete and OnError. Most flag enums use distinct bits meant for combining, while
 * StreamFlags composes values from bits without FlagsAttribute.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using Devart.Common;
using System.Windows.Forms.Design;
using Devart.Security;
using Devart.Cryptography.PKI;
using System.Windows.Forms.ComponentModel;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Both option-change delegates share the (name, value) shape of ProxyOptionsPropertyChanged.
/// </summary>
internal delegate void SshOptionChangedHandler(string name, object value);
internal delegate void SslOptionChangedHandler(string name, object value);
/// <summary>
/// Default and Connected are both 3, so Default is an alias and Enum.ToString on 3 may give either
/// name; default(ConnectionState2), which is 0, has no name.
/// </summary>
internal enum ConnectionState2
{
    Connected = 3,
    Disconnected = 4,
    Default = 3,
}
/// <summary>
/// Each member is a separate bit from 2 to 128, so options combine by OR; for example, KeepAlive |
/// NoDelay = 20.
/// </summary>
[FlagsAttribute]
internal enum ConnectionFlags
{
    KeepAlive = 16,
    Broadcast = 128,
    ReuseAddress = 8,
    NoDelay = 4,
    Linger = 32,
    OutOfBand = 64,
    Blocking = 2,
}
internal enum ReadMode
{
    Blocking = 1,
    NonBlocking = 2,
}
internal enum WriteMode
{
    Blocking = 1,
    NonBlocking = 2,
}
[FlagsAttribute]
internal enum OpenFlags
{
    None = 0,
    All = 0x10000000,
    Execute = 0x20000000,
    Write = 0x40000000,
    ReadData = 1,
    /// <summary>
    /// -2147483648 is 0x80000000, the sign bit, so any combination containing Read is a negative
    /// int. All, Execute, Write and Read take the four high bits, and the rest use low bits.
    /// </summary>
    Read = -2147483648,
    AppendData = 4,
    DeleteChild = 64,
    ReadAttributes = 128,
    WriteAttributes = 256,
}
[FlagsAttribute]
internal enum ChannelOptions
{
    None = 0,
    Read = 1,
    Write = 2,
    Execute = 4,
    Append = 8,
    /// <summary>
    /// Access is Read | Write | Execute (1 | 2 | 4 = 7), so masking with it isolates the three
    /// access bits.
    /// </summary>
    Access = 7,
    Create = 16,
    Truncate = 32,
    Exclusive = 64,
    Text = 128,
    Binary = 256,
    Lock = 512,
    Unlock = 1024,
    Sync = 2048,
    /// <summary>
    /// ModeMask 0xF00 covers Binary, Lock, Unlock and Sync (0x100 to 0x800), while Text at 0x80
    /// falls outside it.
    /// </summary>
    ModeMask = 0xF00,
    Directory = 0x8000,
    Symlink = 0x4000,
}
/// <summary>
/// No member is 0 or 3, so neither default(CompressionLevel) nor the value 3 has a name.
/// </summary>
internal enum CompressionLevel
{
    Fastest = 1,
    Fast = 2,
    Normal = 4,
    Good = 5,
    Best = 6,
}
internal enum SessionState
{
    None = 0,
    Connecting = 1,
    Connected = 2,
    Authenticating = 3,
    Authenticated = 4,
    Closed = 5,
}
/// <summary>
/// IWriter and IReader mirror each other member for member: byte, Int32 and string.
/// </summary>
internal interface IWriter
{
    void WriteByte(byte value);
    void WriteInt32(int value);
    void WriteString(string value);
}
internal interface IReader
{
    byte ReadByte();
    int ReadInt32();
    string ReadString();
}
/// <summary>
/// Not marked with FlagsAttribute, yet its values are built from bits. DirectionMask 0x70000 is
/// Input | Error | Output, Duplex 0x50000 is Input | Output, Combined 0x90000 is Extended | Output,
/// and Default equals Output.
/// </summary>
internal enum StreamFlags
{
    Input = 262144,
    Output = 65536,
    DirectionMask = 458752,
    Error = 131072,
    Combined = 589824,
    Extended = 524288,
    Duplex = 327680,
    None = 0,
    Default = 65536,
}
internal enum ShareMode
{
    None = 0,
    Read = 32,
    Write = 4096,
}
/// <summary>
/// The nint fields are pointer-sized, so these structs change size between 32-bit and 64-bit
/// processes; C# lays struct fields out sequentially by default.
/// </summary>
internal struct NativeBuffer
{
    public nint Handle;
    public int Length;
    public int Capacity;
    public nint Data;
}
internal struct NativeRecord
{
    public int Type;
    public int Length;
    public nint Data;
}
internal struct NativeHeader
{
    public int Count;
    public nint Pointer;
}
internal struct NativeTrailer
{
    public int Count;
    public nint Pointer;
}
internal struct NativeEntry
{
    public nint Handle;
    public int Type;
    public int Length;
    public nint Data;
}
internal struct NativeStat
{
    public int Size;
    public int Type;
    public int Count;
    public nint Data;
}
internal struct NativeHeaderInfo
{
    public byte Major;
    public byte Minor;
    public short Flags;
    public int Size;
    public int Offset;
    public int Count;
    public int Reserved;
}
internal struct NativeDescriptor
{
    public nint Handle;
    public int Flags;
    public int Length;
    public nint Buffer;
}
[FlagsAttribute]
internal enum CipherMode2
{
    None = 0,
    Cbc = 2,
    Ctr = 4,
}
[FlagsAttribute]
internal enum TlsVersion
{
    /// <summary>
    /// Each version is its own bit, so several can be combined; for example, Tls10 | Tls11 = 6.
    /// </summary>
    Ssl3 = 1,
    Tls10 = 2,
    Tls11 = 4,
}
[FlagsAttribute]
internal enum HandshakeStage
{
    None = 0,
    Hello = 1,
    KeyExchange = 2,
    Finished = 4,
}
internal enum HashAlgorithm2
{
    Md5 = 0,
    Sha1 = 1,
}
[FlagsAttribute]
internal enum CipherSuite
{
    None = 0,
    Rc4 = 1,
    Des = 2,
    TripleDes = 4,
    Aes128 = 8,
    Aes256 = 16,
    Md5 = 32,
    Sha1 = 64,
    Rsa = 128,
    DiffieHellman = 256,
    /// <summary>
    /// 0x1001A6 is Export (0x100000) plus 0x1A6, which is Des | TripleDes | Md5 | Rsa |
    /// DiffieHellman (2+4+32+128+256). It leaves out Rc4, Aes128, Aes256 and Sha1.
    /// </summary>
    Default = 0x1001A6,
    Export = 0x100000,
    /// <summary>
    /// 0x7FFFFFFF sets every bit except the sign bit, so it includes every member above.
    /// </summary>
    All = 0x7FFFFFFF,
}
/// <summary>
/// Certificate through ServerHelloDone are 3 to 6 here but 11 to 14 in CommandCode, so casting
/// between the two enums mismatches those members.
/// </summary>
internal enum PacketType
{
    HelloRequest = 0,
    ClientHello = 1,
    ServerHello = 2,
    Certificate = 3,
    ServerKeyExchange = 4,
    CertificateRequest = 5,
    ServerHelloDone = 6,
}
internal enum VerifyMode
{
    None = 0,
    Peer = 1,
    FailIfNoPeerCertificate = 2,
    ClientOnce = 3,
}
internal enum ExtensionKind
{
    RenegotiationInfo = 0xFF01,
}
/// <summary>
/// Backed by byte, so a byte value casts directly to this type; only 20 to 23 are named.
/// </summary>
internal enum ServerMessageType : byte
{
    ChangeCipherSpec = 20,
    Alert = 21,
    Handshake = 22,
    ApplicationData = 23,
}
internal enum ToggleState
{
    Off = 0,
    On = 1,
}
internal enum ClientMessageType : byte
{
    Warning = 1,
    Fatal = 2,
}
internal enum CommandCode : byte
{
    HelloRequest = 0,
    ClientHello = (byte)1,
    ServerHello = (byte)2,
    Certificate = (byte)11,
    ServerKeyExchange = (byte)12,
    CertificateRequest = (byte)13,
    ServerHelloDone = (byte)14,
    CertificateVerify = (byte)15,
    ClientKeyExchange = (byte)16,
    Finished = (byte)20,
    Reserved1 = (byte)253,
    Reserved2 = (byte)254,
    /// <summary>
    /// 255 is the largest byte value and differs from every other code here.
    /// </summary>
    None = (byte)255,
}
internal enum AlertDescription : byte
{
    CloseNotify = 0,
    UnexpectedMessage = (byte)10,
    BadRecordMac = (byte)20,
    DecryptionFailed = (byte)21,
    RecordOverflow = (byte)22,
    DecompressionFailure = (byte)30,
    HandshakeFailure = (byte)40,
    BadCertificate = (byte)42,
    UnsupportedCertificate = (byte)43,
    CertificateRevoked = (byte)44,
    CertificateExpired = (byte)45,
    CertificateUnknown = (byte)46,
    IllegalParameter = (byte)47,
    UnknownCa = (byte)48,
    AccessDenied = (byte)49,
    DecodeError = (byte)50,
    DecryptError = (byte)51,
    ExportRestriction = (byte)60,
    ProtocolVersion = (byte)70,
    InsufficientSecurity = (byte)71,
    InternalError = (byte)80,
    UserCanceled = (byte)90,
    NoRenegotiation = (byte)100,
}
internal enum LogLevel
{
    None = 0,
    Error = 1,
    Warning = 2,
    Info = 3,
}
/// <summary>
/// Extends IVersionReader, so implementers must also provide OnComplete and OnError.
/// </summary>
internal interface IChannelSink : IVersionReader
{
    void Attach(object channel);
}
internal enum FetchMode
{
    None = 0,
    Next = 1,
    All = 2,
}
internal enum MessageAuthenticator
{
    None = 0,
    Hmac = 1,
}
internal enum PublicKey2
{
    None = 0,
    Rsa = 1,
    Dsa = 2,
    Ed25519 = 3,
}
internal delegate bool AuthenticationMethod(object args);
internal interface ISessionHandler
{
    void OnAuthenticationResult(bool success, byte[] data);
    void OnData(byte[] data);
    void OnMessage(byte type, byte[] data);
    void OnError(Exception error, string message);
    void OnDisconnected();
    /// <summary>
    /// Takes the same parameters as the ProxyConfig delegate below: a name, an instruction, and
    /// prompts and responses arrays.
    /// </summary>
    void OnPrompt(string name, string instruction, string[] prompts, string[] responses);
    ChannelEntry OpenChannel(string host, int port, string originatorHost, int originatorPort);
    void OnChannelOpened(IChannelEvents events, SshChannel channel);
}
internal interface IChannelEvents
{
    /// <summary>
    /// The (buffer, offset, count) triple marks a slice of buffer, as in Stream.Write, rather than
    /// the whole array.
    /// </summary>
    void OnData(byte[] buffer, int offset, int count);
    void OnExtendedData(byte dataType, byte[] data, int offset, int length);
    void OnEof();
    void OnReady();
    void OnError(Exception error, string message);
    void OnClose();
    void OnChannelRequest(int requestType, byte[] data);
}
internal enum OperationState
{
    Idle = 0,
    Running = 1,
    Completed = 2,
    Closed = 3,
    Failed = 4,
    Success = 5,
}
internal interface IVersionReader
{
    void OnComplete();
    void OnError(Exception error, string message);
}
internal interface IProtocolHandler : IVersionReader
{
    /// <summary>
    /// Because consumed is an out parameter, every implementation must assign it before returning.
    /// </summary>
    void ProcessInput(PacketBuffer packet, out int consumed);
}
/// <summary>
/// IProtocolHandler already extends IVersionReader, so implementers supply OnComplete, OnError,
/// ProcessInput and Close.
/// </summary>
internal interface ICloseHandler : IProtocolHandler, IVersionReader
{
    void Close();
}
internal interface IMessageHandler : IVersionReader
{
    void HandleMessage(string message);
}
internal enum TlsVersion2
{
    Default = 1,
    Extended = 24,
}
internal enum TlsState
{
    Open = 0,
    Closed = 1,
}
internal enum AlertLevel
{
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4,
}
internal enum KeyExchangeAlgorithm
{
    diffie_hellman_group1_sha1 = 1,
    diffie_hellman_group14_sha1 = 2,
    diffie_hellman_group14_sha256 = 3,
    diffie_hellman_group_exchange_sha1 = 4,
    diffie_hellman_group_exchange_sha256 = 5,
}
internal enum ProxyType
{
    None = 0,
    Http = 1,
    Socks4 = 2,
    Socks5 = 3,
}
internal enum SshVersion
{
    Ssh1 = 0,
    Ssh2 = 1,
}
/// <summary>
/// Values have gaps (3, 6, then 10 to 15) and no member is 0, so default(CipherAlgorithm) has no
/// name.
/// </summary>
internal enum CipherAlgorithm
{
    tripledes_cbc = 3,
    blowfish_cbc = 6,
    aes128_cbc = 10,
    aes192_cbc = 11,
    aes256_cbc = 12,
    aes128_ctr = 13,
    aes192_ctr = 14,
    aes256_ctr = 15,
}
internal enum AuthenticationMode
{
    none = 0,
    PublicKey = 2,
    Password = 3,
    KeyboardInteractive = 4,
}
internal enum ChecksumKind
{
    None = 0,
    Md5 = 1,
    Sha1 = 2,
}
internal enum HmacAlgorithm
{
    hmac_sha1 = 1,
    hmac_sha256 = 2,
    hmac_sha512 = 3,
}
internal enum PaddingMode
{
    Zeros = 0,
    Random = 1,
}
internal enum Endianness
{
    BigEndian = 1,
    /// <summary>
    /// LittleEndian is 0, so an unset Endianness reads as LittleEndian.
    /// </summary>
    LittleEndian = 0,
}
internal struct NativeHandle
{
    public int Size;
    public nint Handle;
}
internal struct NativeContext
{
    public int Size;
    public nint Handle;
    public int Flags;
    public nint Data;
    public nint Callback;
}
internal struct NativeCursor
{
    public int Position;
    public nint Pointer;
}
internal struct NativeSocketInfo
{
    public int Family;
    public int Type;
    public int Protocol;
    public int Flags;
    public nint Address;
}
internal struct NativeTimer
{
    public int Interval;
    public int Flags;
    public nint Handle;
}
internal struct NativeFileInfo
{
    public int Size;
    public int Attributes;
    public int Flags;
    public nint Name;
}
internal struct NativePacket
{
    public byte Type;
    public byte Version;
    public short Flags;
    public int Length;
}
internal interface Hmac
{
    void Reset();
    byte[] ComputeHash(byte[] data);
    int HashSize { get; }
}
internal interface ISigner
{
    byte[] Sign(byte[] data);
}
internal interface IKeyEncodable
{
    void Verify(byte[] signature, byte[] data);
}
internal interface IKeyWriter
{
    void WriteMpInt(BigNumber value);
    void WriteBlob(byte[] value);
}
internal enum ByteOrderMark
{
    None = 0,
    Utf8 = 1,
    Utf16LittleEndian = 2,
    Utf16BigEndian = 3,
}
internal delegate void ObjectIntHandler(object sender, int value);
internal delegate void ProxyConfig(string name, string instruction, string[] prompts, string[] responses);
/// <summary>
/// Carries the same fields as the SshHostKeyConfirmationEventArgs constructor, but confirmation is
/// passed by ref, so a change the callee makes is visible to the caller after the call.
/// </summary>
internal delegate void ConnectionKind(string warning, string host, int port, string keyType, string md5Fingerprint, string sha1Fingerprint, ref SshHostKeyConfirmation confirmation);
