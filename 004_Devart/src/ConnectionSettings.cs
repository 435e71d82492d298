using Devart.Security;

internal class ConnectionSettings
{
    private ProxyConfig owner;
    private ConnectionKind kind;
    private string name;
    private int port;
    private string host;
    private string user;
    private CipherAlgorithm[] entries;
    private string certificatePath;
    private string keyPath;
    private AuthenticationMode secret;
    private StorageType certStorage;
    private string password;
    private bool enabled;
    private StorageType keyStorage;
    private int timeout;
    private string hostKey;
    private bool strictHostKeyChecking;

    public ConnectionSettings(
        ProxyConfig aOwner,
        ConnectionKind aKind,
        string aName,
        int aPort,
        string aHost,
        string aUser,
        CipherAlgorithm[] aEntries,
        string aCertificatePath,
        string aKeyPath,
        AuthenticationMode aSecret,
        StorageType aCertStorage,
        string aPassword,
        bool aEnabled,
        StorageType aKeyStorage,
        int aTimeout,
        string aHostKey,
        bool aStrictHostKeyChecking)
    {
        owner = aOwner;
        kind = aKind;
        name = aName;
        port = aPort;
        host = aHost;
        user = aUser;
        entries = aEntries;
        certificatePath = aCertificatePath;
        keyPath = aKeyPath;
        secret = aSecret;
        certStorage = aCertStorage;
        password = aPassword;
        enabled = aEnabled;
        keyStorage = aKeyStorage;
        timeout = aTimeout;
        hostKey = aHostKey;
        strictHostKeyChecking = aStrictHostKeyChecking;
    }

    public ConnectionKind GetKind() { return kind; }

    public ProxyConfig GetOwner() { return owner; }

    public string GetName() { return name; }

    public int GetPort() { return port; }

    public string GetHost() { return host; }

    public string GetUser() { return user; }

    public CipherAlgorithm[] GetEntries() { return entries; }

    public string GetCertificatePath() { return certificatePath; }

    public string GetKeyPath() { return keyPath; }

    public AuthenticationMode GetSecret() { return secret; }

    public StorageType GetCertStorage() { return certStorage; }

    public string GetPassword() { return password; }

    public bool IsEnabled() { return enabled; }

    public StorageType GetKeyStorage() { return keyStorage; }

    public int GetTimeout() { return timeout; }

    public string GetHostKey() { return hostKey; }

    public bool IsStrictHostKeyChecking() { return strictHostKeyChecking; }
}
